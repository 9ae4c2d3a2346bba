/*
 * Holds the settings of a scene's views and performers as serializable objects that write
 * themselves to XML elements and read themselves back. A View keeps a camera pose, carousel ids
 * and a performer index. Show puts that pose on the main camera and asks the current scene to show
 * its carousels. It then places and shows the shared Performer object with the performer found by
 * GetPerformer, and passes that performer's VirtualCamera to Performer.Play. VirtualCamera keeps
 * its capture mode both as separate fields and as one Description string: GetElement writes the
 * string rebuilt from the fields, and SetFromElement parses the read string back into them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using UnityEngine;

namespace IVE_Settings
{
    /// <summary>
    /// Pose and field of view of the camera of a view (view/camera).
    /// </summary>
    [Serializable]
    public class Camera
    {
        /// <summary>
        /// Position and Euler angles in degrees, as read from and written to transform; fov is the
        /// Unity field of view in degrees.
        /// </summary>
        public Vector3 pos = Vector3.zero;
        public Vector3 rot = Vector3.zero;
        public float fov = 60f;

        /// <summary>
        /// Takes the pose and field of view of the main camera.
        /// </summary>
        public void SetCurrent()
        {
            // Needs a camera tagged MainCamera in the loaded scene, because Camera.main is
            // dereferenced without a check.
            UnityEngine.Camera c = UnityEngine.Camera.main;
            pos = c.transform.position;
            rot = c.transform.eulerAngles;
            fov = c.fieldOfView;
        }

        /// <summary>
        /// Inverse of SetCurrent; c must not be null.
        /// </summary>
        public void ApplyTo(UnityEngine.Camera c)
        {
            c.transform.position = pos;
            c.transform.eulerAngles = rot;
            c.fieldOfView = fov;
        }

        public XElement GetElement()
        {
            // Unity's Vector3.ToString("F3") writes three decimals in parentheses, e.g. "(1.000,
            // 2.500, 0.000)".
            return new XElement("camera",
                new XElement("position", pos.ToString("F3")),
                new XElement("rotation", rot.ToString("F3")),
                new XElement("fov", fov.ToString()));
        }
    }

    /// <summary>
    /// Live camera (or silhouette, when LiveCameraIndex is negative) of a performer and the mode it
    /// runs in. Description holds the mode as text: "WIDTHxHEIGHT FPS FORMAT".
    /// </summary>
    [Serializable]
    public class VirtualCamera
    {
        public string LiveCameraName = "";
        /// <summary>
        /// A negative index selects a silhouette in Performer.SetWebCam; -1 is the last one.
        /// </summary>
        public int LiveCameraIndex = -1;
        public int LiveCameraMode = -1;
        public bool LiveCameraFlip;
        public string Format = "";
        /// <summary>
        /// Width, Height, FrameRate and Format are the parsed form of Description; GetElement
        /// writes them back as text.
        /// </summary>
        public int Width;
        public int Height;
        public float FrameRate;
        public bool Deinterlace;
        public string Description = "";

        public string GetDescriptionFromParameter()
        {
            // Width 1920, Height 1080, FrameRate 30 and Format "YUY2" give "1920x1080 30.00 YUY2".
            // An empty Format leaves a trailing space, which Trim removes. Invariant culture keeps
            // the point decimal separator that GetParameterFromDescription parses.
            return string.Format(CultureInfo.InvariantCulture, "{0}x{1} {2:F2} {3}", Width, Height, FrameRate, Format).Trim();
        }

        public void GetParameterFromDescription()
        {
            // Runs of spaces count as one separator; an empty or blank Description leaves every
            // field as it was.
            string[] parts = Description.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return;
            }
            // "1920x1080" gives 1920 and 1080. A token without 'x' leaves Width and Height
            // unchanged, and a token that fails TryParse sets that field to 0.
            string[] res = parts[0].Split('x');
            if (res.Length >= 2)
            {
                int.TryParse(res[0], out Width);
                int.TryParse(res[1], out Height);
            }
            if (parts.Length > 1)
            {
                // A missing rate token keeps FrameRate; an unparsable one sets it to 0.
                float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out FrameRate);
            }
            // Every token after the rate is rejoined with single spaces, so a multi-word format
            // survives. With fewer than three tokens Format is cleared, while size and rate keep
            // their old values.
            Format = parts.Length > 2 ? string.Join(" ", parts, 2, parts.Length - 2) : "";
        }

        /// <summary>
        /// Finds the device mode that has the camera's size, rate and format.
        /// </summary>
        public void GetModeFromParameter()
        {
            // Silhouettes, and a missing Performer instance, leave LiveCameraMode unchanged.
            if (LiveCameraIndex >= 0 && Performer.Play != null)
            {
                LiveCameraMode = Performer.Play.GetModeIndex(LiveCameraName, Width, Height, FrameRate, Format);
            }
        }

        public void CopyFrom(VirtualCamera other)
        {
            LiveCameraName = other.LiveCameraName;
            LiveCameraIndex = other.LiveCameraIndex;
            LiveCameraMode = other.LiveCameraMode;
            LiveCameraFlip = other.LiveCameraFlip;
            Format = other.Format;
            Width = other.Width;
            Height = other.Height;
            FrameRate = other.FrameRate;
            Deinterlace = other.Deinterlace;
            Description = other.Description;
        }

        public XElement GetElement()
        {
            // LiveCameraMode is not written, and the description attribute is rebuilt from the
            // fields rather than taken from Description.
            return new XElement("camera",
                new XAttribute("name", LiveCameraName),
                new XAttribute("index", LiveCameraIndex),
                new XAttribute("flip", LiveCameraFlip),
                new XAttribute("deinterlace", Deinterlace),
                new XAttribute("description", GetDescriptionFromParameter()));
        }

        public void SetFromElement(XElement e)
        {
            // A null element, i.e. no camera child, keeps the current values, and so does each
            // missing attribute.
            if (e == null)
            {
                return;
            }
            XAttribute att = e.Attribute("name"); if (att != null) LiveCameraName = att.Value;
            att = e.Attribute("index"); if (att != null) int.TryParse(att.Value, out LiveCameraIndex);
            att = e.Attribute("flip"); if (att != null) LiveCameraFlip = SettingManager.ConvertToBool(att.Value);
            att = e.Attribute("deinterlace"); if (att != null) Deinterlace = SettingManager.ConvertToBool(att.Value);
            att = e.Attribute("description"); if (att != null) Description = att.Value;
            // Runs even without a description attribute, so the current Description is parsed
            // again.
            GetParameterFromDescription();
        }

        public override bool Equals(object obj)
        {
            VirtualCamera o = obj as VirtualCamera;
            // The frame rate compares approximately; LiveCameraMode and Description are left out
            // of the comparison.
            return o != null && LiveCameraName == o.LiveCameraName && LiveCameraIndex == o.LiveCameraIndex &&
                LiveCameraFlip == o.LiveCameraFlip && Format == o.Format && Width == o.Width && Height == o.Height &&
                Mathf.Approximately(FrameRate, o.FrameRate) && Deinterlace == o.Deinterlace;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// A performer of a scene (scene/performer[@index]): its name, where it stands and its camera.
    /// A negative index means no performer.
    /// </summary>
    [Serializable]
    public class PerformerSettings
    {
        public string name = "";
        /// <summary>
        /// Defaults to 0 until Init sets -1, the value for no performer.
        /// </summary>
        public int index;
        public VirtualCamera camera = new VirtualCamera();
        public Place place = new Place();

        public void Init()
        {
            index = -1;
        }

        public void CopyFrom(PerformerSettings other)
        {
            name = other.name;
            index = other.index;
            // Copies into the existing camera and place, so this object keeps its own instances.
            camera.CopyFrom(other.camera);
            place.CopyFrom(other.place);
        }

        public XElement GetElement()
        {
            XElement e = new XElement("performer",
                new XAttribute("index", index),
                new XAttribute("name", name));
            // Place.GetElement adds its data to e itself; the camera child follows it.
            place.GetElement(e);
            e.Add(camera.GetElement());
            return e;
        }

        public void SetFromElement(XElement e)
        {
            // e must not be null, unlike in VirtualCamera.SetFromElement; missing attributes keep
            // current values.
            XAttribute att = e.Attribute("index"); if (att != null) int.TryParse(att.Value, out index);
            att = e.Attribute("name"); if (att != null) name = att.Value;
            // place goes by ref, so the manager may fill it or replace the instance.
            IVE_Main.manager.LoadPosRotScale(e, ref place);
            // With no camera child, Element returns null and the camera keeps its values.
            camera.SetFromElement(e.Element("camera"));
        }

        public override bool Equals(object obj)
        {
            PerformerSettings o = obj as PerformerSettings;
            return o != null && name == o.name && index == o.index && camera.Equals(o.camera) && place.Equals(o.place);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// A view of a scene (Views/view[@id]): a camera pose, the carousels it shows and its performer.
    /// </summary>
    [Serializable]
    public class View
    {
        public string id = "";
        /// <summary>
        /// Set only by the constructor that takes a parent; null after the default constructor.
        /// </summary>
        public GameObject Go;
        public Camera camera = new Camera();
        public List<string> carousels = new List<string>();
        /// <summary>
        /// -1 means the view has no performer until one is assigned.
        /// </summary>
        public int performerIndex = -1;

        public View()
        {
        }

        public View(string id, Transform parent)
        {
            this.id = id;
            Go = new GameObject(id);
            Go.transform.SetParent(parent);
        }

        /// <summary>
        /// Puts the main camera at the view.
        /// </summary>
        public void SetCamera()
        {
            camera.ApplyTo(UnityEngine.Camera.main);
        }

        /// <summary>
        /// The scene's performer with the given index (the view's own by default); a new one with
        /// a negative index when there is none.
        /// </summary>
        public PerformerSettings GetPerformer(int? index = null)
        {
            // An explicit index overrides the view's own.
            int i = index ?? performerIndex;
            // The owning scene is the one whose viewList holds this very object, as View does not
            // override Equals. A view in no scene falls back to the current scene.
            Scene s = IVE_Main.manager.Scenes.Find(x => x.viewList.Contains(this)) ?? IVE_Main.manager.GetCurrentScene();
            // Matches the performer's index field, not its list position: i = 2 finds the
            // performer whose index is 2.
            PerformerSettings p = s != null && i >= 0 ? s.performer.Find(x => x.index == i) : null;
            if (p == null)
            {
                p = new PerformerSettings();
                p.Init();
            }
            return p;
        }

        /// <summary>
        /// Shows the view: camera, its carousel and its performer.
        /// </summary>
        public void Show(bool carouselAttach)
        {
            SetCamera();
            // Carousels come from the current scene, while GetPerformer looks first for the view's
            // owning scene.
            Scene s = IVE_Main.manager.GetCurrentScene();
            if (s != null)
            {
                s.ViewCarousel(carouselAttach);
            }
            // Without a Performer object only the camera and the carousels change.
            if (Performer.Go == null)
            {
                return;
            }
            PerformerSettings p = GetPerformer();
            // The shared performer is hidden for a view without one.
            Performer.Go.SetActive(p.index >= 0);
            if (p.index >= 0)
            {
                p.place.SetTransform(Performer.Go.transform);
                if (Performer.Play != null)
                {
                    Performer.Play.SetWebCam(p.camera);
                }
            }
        }
    }
}
