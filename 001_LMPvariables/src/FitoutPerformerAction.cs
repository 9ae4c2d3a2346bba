/*
 * Edits the performer attached to the current view: a placed game object driven by a live camera
 * or by one of its silhouettes, with its position, scale and camera mode. UI events from the
 * window controller write into EditedPerformer and straight into the shared Performer object.
 * OriginalPerformer holds the last saved state, Changes compares the two, and Reset copies the
 * original back. ApplyChanges writes the edits into the scene's performer list and the scene and
 * view XML, saves, then makes them the new original. LateUpdate follows view switches and offers
 * to save pending edits before loading the next view's performer.
 */
using RenderHeads.Media.AVProLiveCamera;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using IVE_Settings;
using Camera = UnityEngine.Camera;
using Environment = System.Environment;

public class FitoutPerformerAction : BaseAction
{
    private FitoutPerformerController controller;
    /// <summary>
    /// Working copy bound to the UI; it is compared with OriginalPerformer to detect unsaved edits.
    /// </summary>
    private PerformerSettings EditedPerformer = new PerformerSettings();
    /// <summary>
    /// Last saved state for CurrentView; Reset and the save prompt measure the edits against it.
    /// </summary>
    private PerformerSettings OriginalPerformer = new PerformerSettings();
    /// <summary>
    /// View whose performer is being edited; LateUpdate compares it with the manager's current view
    /// every frame.
    /// </summary>
    private View CurrentView;

    public override bool MouseOver { get => controller.MouseOver; }

    public override bool GlobalCoordinate => controller.positionV3Controller.GlobalCoordinate;
    /// <summary>
    /// World position recorded on switching to camera-relative coordinates; local position values
    /// are offsets from it.
    /// </summary>
    private Vector3 cameraCoordinateStartPos;

    protected void Start()
    {
        base.Start();

        // The controller is fetched before any handler is subscribed, since each handler reads or
        // writes it.
        controller = UIManager.GetWindowController<FitoutPerformerController>();
        InitWindowController(controller.WindowController);

        controller.OnAddNewPerformerBtn += AddNewPerformer;
        controller.OnAddExistingPerformerBtn += AddExistingPerformer;

        controller.OnPerformerName += (value) => EditedPerformer.name = value;
        controller.OnSelectPerformerDrop += SelectPerformer;
        // The live camera dropdown lists silhouettes first and devices after them, so the device
        // index is the dropdown index minus the silhouette count. With 2 silhouettes, choice 3
        // gives device 1 and choice 0 gives -2; a negative index marks a silhouette.
        controller.OnSelectLiveCameraDrop += (value) =>
        {
            EditedPerformer.camera.LiveCameraName = value;
            EditedPerformer.camera.LiveCameraIndex = controller.SelectLiveCameraDrop.index - Performer.Play.Silhouette.Count;
            UpdateCamera();
        };
        // A value such as "1920x1080" splits into width 1920 and height 1080, and a part that
        // fails to parse writes 0. The first frame rate the device reports for that size becomes
        // the new rate. Values without an x are ignored.
        controller.OnSelectResolutionDrop += (value) =>
        {
            string[] parts = value.Trim().Split('x');
            if (parts.Length >= 2)
            {
                int.TryParse(parts[0].Trim(), out EditedPerformer.camera.Width);
                int.TryParse(parts[1].Trim(), out EditedPerformer.camera.Height);
                var fps = Performer.Play.GetDeviceFPS(EditedPerformer.camera.LiveCameraName, EditedPerformer.camera.Width, EditedPerformer.camera.Height);
                if (fps.Count > 0)
                    float.TryParse(fps[0], out EditedPerformer.camera.FrameRate);
                UpdateCamera();
            }
        };
        controller.OnFPSDrop += (value) =>
        {
            // Changing the rate picks the first format the device offers for the current size and
            // rate.
            float.TryParse(value, out EditedPerformer.camera.FrameRate);
            var format = Performer.Play.GetDeviceFormat(EditedPerformer.camera.LiveCameraName, EditedPerformer.camera.Width, EditedPerformer.camera.Height, EditedPerformer.camera.FrameRate);
            if (format.Count > 0)
                EditedPerformer.camera.Format = format[0];
            UpdateCamera();
        };
        controller.OnCameraFormatDrop += (value) =>
        {
            EditedPerformer.camera.Format = value;
            UpdateCamera();
        };
        controller.OnDeinterlaceToggle += (value) =>
        {
            EditedPerformer.camera.Deinterlace = value;
            Performer.Play.Deinterlace(value);
        };

        controller.OnPositionChanged += Position;
        controller.OnScaleChanged += (value) =>
        {
            // Scale goes straight to the scene object and the edited settings; nothing is saved
            // until ApplyChanges.
            Performer.Go.transform.localScale = value;
            EditedPerformer.place.scale = value;
        };
        controller.OnCoordinateButtonClicked += OnCoordinateButtonClicked;

        controller.OnFlipHorizontalToggle += (value) =>
        {
            EditedPerformer.camera.LiveCameraFlip = value;
            Performer.Play.Flip(value);
        };

        controller.OnRemovePerformerBtn += () =>
        {
            // Removal asks first; RemoveConfirm does the work on Yes.
            Engine.window.AttivaMessaggio(WindowType.Richiesta, RemoveConfirm, "Vuoi rimuovere il Performer di Vista " + CurrentView?.id + "?");
        };

        controller.OnResetBtn += Reset;
        controller.OnApplyChangesBtn += () => ApplyChanges(false);
    }

    public override void Open()
    {
        // Reloads from the current view each time the window opens, discarding unsaved edits.
        InitPerformerIstance();
        UIManager.ShowWindow<FitoutPerformerController>();
    }

    protected override void Reset()
    {
        // Copies the saved state over the edits and puts the object back where it was saved. It
        // then rebuilds the camera dropdowns and the performer list before the controller
        // refreshes its fields from EditedPerformer.
        EditedPerformer.CopyFrom(OriginalPerformer);
        Performer.Go.transform.position = EditedPerformer.place.pos;
        Performer.Go.transform.localScale = EditedPerformer.place.scale;

        PerformerActivate();
        InitCameraMode();
        InitPerformerList();

        controller.Initialize(EditedPerformer);
    }

    /// <summary>
    /// Runs every frame from LateUpdate. The title gains a (*) prefix while edits are unsaved, and
    /// saveMsg keeps naming the current view.
    /// </summary>
    private void SetTitle()
    {
        string title = "";
        saveMsg = "Vuoi salvare le modifiche del Performer di Vista " + CurrentView?.id + "?";

        if (Performer.Go != null)
            title += "Performer: " + controller.SelectPerformerDrop.value;
        if (Changes())
            title = "(*)" + title;

        controller.WindowController.SetTitleWindow(title);
    }

    private void InitPerformerIstance()
    {
        CurrentView = IVE_Main.manager.GetCurrentView();
        OriginalPerformer.CopyFrom(CurrentView.GetPerformer());
        // The camera parameters are parsed from the stored description before the mode is derived
        // from them, so both are set before the edited copy is taken.
        OriginalPerformer.camera.GetParameterFromDescription();
        OriginalPerformer.camera.GetModeFromParameter();

        // A new object, so the edited copy never shares an instance with the original.
        EditedPerformer = new PerformerSettings();
        EditedPerformer.CopyFrom(OriginalPerformer);
        InitCameraList();
        Reset();
    }

    private void InitCameraList()
    {
        // Silhouettes take the first choices; the index mapping in the live camera handler and in
        // SelectPerformer depends on this order.
        controller.SelectLiveCameraDrop.choices.Clear();
        for (int i = 0; i < Performer.Play.Silhouette.Count; i++)
            controller.SelectLiveCameraDrop.choices.Add(Performer.Play.Silhouette[i].name);
        foreach (var name in Performer.Play.GetDeviceName())
            controller.SelectLiveCameraDrop.choices.Add(name);

        InitCameraMode();
    }

    /// <summary>
    /// Each dropdown depends on the one before: resolutions come from the device name, rates from
    /// the name and size, formats from the name, size and rate. Values are set without notify so
    /// that rebuilding does not fire the handlers, and an empty list blanks its dropdown.
    /// </summary>
    private void InitCameraMode()
    {
        InitParameters(ref EditedPerformer.camera);

        var resolutionChoices = Performer.Play.GetDeviceResolution(EditedPerformer.camera.LiveCameraName);
        controller.SelectResolutionDrop.choices.Clear();
        foreach (var resolution in resolutionChoices)
            controller.SelectResolutionDrop.choices.Add(resolution);
        if (resolutionChoices.Count > 0)
            controller.SelectResolutionDrop.SetValueWithoutNotify(string.Format("{0}x{1}", EditedPerformer.camera.Width, EditedPerformer.camera.Height));
        else
            controller.SelectResolutionDrop.SetValueWithoutNotify("");

        var FPSChoices = Performer.Play.GetDeviceFPS(EditedPerformer.camera.LiveCameraName, EditedPerformer.camera.Width, EditedPerformer.camera.Height);
        controller.FPSDrop.choices.Clear();
        foreach (var fps in FPSChoices)
            controller.FPSDrop.choices.Add(fps);
        if (FPSChoices.Count > 0)
            controller.FPSDrop.SetValueWithoutNotify(EditedPerformer.camera.FrameRate.ToString("F2"));
        else
            controller.FPSDrop.SetValueWithoutNotify("");

        var formatChoices = Performer.Play.GetDeviceFormat(EditedPerformer.camera.LiveCameraName, EditedPerformer.camera.Width, EditedPerformer.camera.Height, EditedPerformer.camera.FrameRate);
        controller.CameraFormatDrop.choices.Clear();
        foreach (var format in formatChoices)
            controller.CameraFormatDrop.choices.Add(format);
        if (formatChoices.Count > 0)
            controller.CameraFormatDrop.SetValueWithoutNotify(EditedPerformer.camera.Format);
        else
            controller.CameraFormatDrop.SetValueWithoutNotify("");
    }

    /// <summary>
    /// Skipped for silhouettes (negative index). For a device, the name, index and mode are read
    /// from the running live camera, then the description is rebuilt and parsed back so the
    /// parameters match it.
    /// </summary>
    private void InitParameters(ref VirtualCamera vc)
    {
        if (vc.LiveCameraIndex < 0) return;
        AVProLiveCameraDevice device = Performer.Play._liveCamera.Device;
        if (device != null)
        {
            vc.LiveCameraName = device.Name;
            vc.LiveCameraIndex = device.DeviceIndex;
            vc.LiveCameraMode = Performer.Play._liveCamera._desiredModeIndex;
        }
        vc.Description = vc.GetDescriptionFromParameter();
        vc.GetParameterFromDescription();
    }

    private void InitPerformerList()
    {
        // Lists scene performers by name; SelectPerformer looks them up by that name.
        controller.SelectPerformerDrop.choices.Clear();
        foreach (var player in IVE_Main.manager.GetCurrentScene().performer)
            controller.SelectPerformerDrop.choices.Add(player.name);
    }

    /// <summary>
    /// A negative index means the view has no performer, so the object is hidden. Otherwise it is
    /// shown and its camera is set from the edited settings.
    /// </summary>
    private void PerformerActivate()
    {
        if (Performer.Go == null) return;

        if (EditedPerformer.index >= 0)
        {
            Performer.Go.SetActive(true);
            if (Performer.Play != null)
                Performer.Play.SetWebCam(EditedPerformer.camera);
        }
        else
            Performer.Go.SetActive(false);
    }

    /// <summary>
    /// Replaces the edits with "no performer" settings and applies them at once, so ApplyChanges
    /// takes its removal path.
    /// </summary>
    private void RemoveConfirm(WindowButton button, int key, string value)
    {
        if (button == WindowButton.No) return;

        EditedPerformer = new PerformerSettings();
        EditedPerformer.Init();
        PerformerActivate();
        InitPerformerList();

        ApplyChanges(false);
    }

    /// <summary>
    /// Drops a performer from the scene XML and the scene list only when no view still uses it.
    /// ApplyChanges sets the current view's index to -1 before calling this, so the view being
    /// cleared no longer counts.
    /// </summary>
    private void RemovePerformer(int viewPerformerIndex)
    {
        IVE_Settings.Scene scene = IVE_Main.manager.GetCurrentScene();
        if (PerformerOnView(scene, viewPerformerIndex)) return;

        XElement performer = IVE_Main.manager.GetSceneElement(scene.id).Elements("performer")
            .Where(x => x.Attribute("index").Value == viewPerformerIndex.ToString())
            .FirstOrDefault();
        if (performer != null)
            performer.Remove();

        int index = scene.performer.FindIndex(x => x.index == viewPerformerIndex);
        if (index >= 0)
            scene.performer.RemoveAt(index);
    }

    private bool PerformerOnView(IVE_Settings.Scene scene, int viewPerformerIndex)
    {
        // A negative index counts as not in use.
        if (viewPerformerIndex < 0) return false;

        foreach (var view in scene.viewList)
            if (view.performerIndex == viewPerformerIndex)
                return true;
        return false;
    }

    /// <summary>
    /// Reuses the scene's first performer if there is one; otherwise it creates a new one. For a
    /// reused performer, ApplyChanges finds the index already listed and updates that entry instead
    /// of adding it again.
    /// </summary>
    private void AddExistingPerformer()
    {
        IVE_Settings.Scene scene = IVE_Main.manager.GetCurrentScene();
        if (scene.performer.Count == 0)
            AddPerformerToScene(scene);
        else
            EditedPerformer.CopyFrom(scene.performer[0]);
        SetCurrentPerformer();
        ApplyChanges(true);
    }

    private void AddNewPerformer()
    {
        AddPerformerToScene();
        SetCurrentPerformer();
        ApplyChanges(true);
    }

    private void AddPerformerToScene(IVE_Settings.Scene scene = null)
    {
        if (scene == null)
            scene = IVE_Main.manager.GetCurrentScene();

        PerformerSettings player = new PerformerSettings();
        player.name = "New Performer";
        // Init marks "no performer" (index -1), so the free index is given after it.
        player.Init();
        player.index = PerformerFreeIndex(scene);
        // Places the new performer two units in front of the main camera.
        player.place.pos = Camera.main.transform.position + Camera.main.transform.forward * 2f;

        EditedPerformer.CopyFrom(player);
    }

    private void SetCurrentPerformer()
    {
        controller.positionV3Controller.SetValue(EditedPerformer.place.pos);
        controller.scaleV3Controller.SetValue(EditedPerformer.place.scale);

        PerformerActivate();
        InitPerformerList();
    }

    /// <summary>
    /// Returns the lowest index no performer uses, scanning 0 to Count-1 and falling back to Count.
    /// With indexes {0, 2} it returns 1; with {0, 1} it returns 2.
    /// </summary>
    private int PerformerFreeIndex(IVE_Settings.Scene scene)
    {
        for (int i = 0; i < scene.performer.Count; i++)
            if (scene.performer.FindIndex(x => x.index == i) < 0)
                return i;
        return scene.performer.Count;
    }

    private void SelectPerformer(string value)
    {
        // Switching is refused while edits are pending, and the dropdown is set back to the saved
        // name without firing this handler again.
        if (Changes())
        {
            Engine.Message(
                "Non puoi cambiare il Performer mentre vi sono modifiche in corso." + Environment.NewLine +
                "Bisogna prima applicare le modifiche (ApplyChanges)" + Environment.NewLine +
                "o tornare alla situazione precedente (Reset)"
                );
            controller.SelectPerformerDrop.SetValueWithoutNotify(OriginalPerformer.name);
            return;
        }

        // Loads the first performer with the chosen name. The live camera dropdown is set to
        // LiveCameraIndex plus the silhouette count, the inverse of the mapping in Start.
        int index = IVE_Main.manager.GetCurrentScene().performer.FindIndex(x => x.name == value);
        EditedPerformer.CopyFrom(CurrentView.GetPerformer(index));
        Performer.Play.SetWebCam(EditedPerformer.camera);
        controller.SelectLiveCameraDrop.index = EditedPerformer.camera.LiveCameraIndex + Performer.Play.Silhouette.Count;
        EditedPerformer.place.SetTransform(Performer.Go.transform);
        controller.positionV3Controller.SetValue(EditedPerformer.place.pos);
        controller.scaleV3Controller.SetValue(EditedPerformer.place.scale);
        controller.PerformerNameField.SetValueWithoutNotify(EditedPerformer.name);

        UpdateCamera();
    }

    private void UpdateCamera()
    {
        // Restarts the camera with the edited settings, then rebuilds the dependent dropdowns for
        // the new choice.
        Performer.Play.SetWebCam(EditedPerformer.camera);
        InitCameraMode();
    }

    /// <summary>
    /// Entering local mode records the current position as the origin and zeroes the fields; global
    /// mode shows the world position.
    /// </summary>
    private void OnCoordinateButtonClicked(bool global)
    {
        if (global)
            controller.positionV3Controller.SetValue(Performer.Go.transform.position);
        else
        {
            cameraCoordinateStartPos = Performer.Go.transform.position;
            controller.positionV3Controller.SetValue(Vector3.zero);
        }
    }

    private void Position(Vector3 value)
    {
        if (GlobalCoordinate)
        {
            EditedPerformer.place.pos = value;
            Performer.Go.transform.position = value;
        }
        else
        {
            // The value is an offset along the main camera's current right, up and forward axes.
            // With origin (1,0,0), an unrotated camera and value (0,0,2), the result is (1,0,2).
            Vector3 v = cameraCoordinateStartPos
                         + Camera.main.transform.right.normalized * value.x
                         + Camera.main.transform.up.normalized * value.y
                         + Camera.main.transform.forward.normalized * value.z;
            EditedPerformer.place.pos = v;
            Performer.Go.transform.position = v;
        }
    }

    // The save prompt's Yes applies the edits to the performer already in the scene.
    protected override void ApplyChanges() => ApplyChanges(false);

    private void ApplyChanges(bool added)
    {
        // The view's performer element is removed, and a new one carrying the index is added only
        // when a performer is kept.
        XElement viewEl = IVE_Main.manager.GetCurrentViewElement();

        XElement perfEl = viewEl.Element("performer");
        if (perfEl != null)
            perfEl.Remove();

        CurrentView.performerIndex = EditedPerformer.index;

        if (EditedPerformer.index < 0)
            RemovePerformer(OriginalPerformer.index);
        else
        {
            IVE_Settings.Scene scene = IVE_Main.manager.GetCurrentScene();
            // An existing performer added to the view is already in the scene list.
            if (added && !scene.performer.Exists(x => x.index == EditedPerformer.index))
            {
                // The scene keeps its own copy, so later edits reach it only through ApplyChanges.
                PerformerSettings scenePerformer = new PerformerSettings();
                scenePerformer.CopyFrom(EditedPerformer);
                scene.performer.Add(scenePerformer);
            }
            else
            {
                var v = scene.performer.Find(x => x.index == EditedPerformer.index);
                if (v != null)
                    v.CopyFrom(EditedPerformer);
            }

            perfEl = new XElement("performer");
            perfEl.Add(new XAttribute("index", EditedPerformer.index));
            viewEl.Add(perfEl);

            // The scene's performer element is replaced in place by inserting the new one before
            // the old one and then removing the old one. A performer with no element yet is
            // inserted before the Views element.
            XElement sceneEl = IVE_Main.manager.GetSceneElement(scene.id);
            XElement performer = sceneEl.Elements("performer")
                .Where(x => x.Attribute("index").Value == EditedPerformer.index.ToString())
                .FirstOrDefault();
            if (performer == null)
                sceneEl.Element("Views").AddBeforeSelf(EditedPerformer.GetElement());
            else
            {
                performer.AddBeforeSelf(EditedPerformer.GetElement());
                performer.Remove();
            }
        }

        IVE_Main.manager.Save();
        // After saving, the edits become the original, and the final Reset refreshes the object
        // and the UI from it.
        OriginalPerformer.CopyFrom(EditedPerformer);

        if (OriginalPerformer.index >= 0)
        {
            if (added)
                Engine.Message("Aggiunto il Performer alla Vista " + CurrentView.id);
            else
                Engine.Message("Salvate le modifiche del Performer di Vista " + CurrentView.id);
        }
        else
            Engine.Message("Eliminato il Performer dalla Vista " + CurrentView.id);

        Reset();
    }

    protected override bool Changes()
    {
        // Equality is decided by PerformerSettings.Equals over the two copies.
        if (OriginalPerformer.Equals(EditedPerformer))
            return false;
        else
            return true;
    }

    private void LateUpdate()
    {
        if (!CanUpdate) return;

        View view = IVE_Main.manager.GetCurrentView();
        // On a view switch, pending edits raise the save prompt before CurrentView moves on. The
        // new view's performer, or blank settings when it has none, becomes the original, and
        // Reset loads it.
        if (CurrentView != view)
        {
            if (Changes())
                SaveQuestion(true);

            CurrentView = view;
            if (CurrentView.performerIndex >= 0)
                OriginalPerformer.CopyFrom(CurrentView.GetPerformer());
            else
            {
                OriginalPerformer = new PerformerSettings();
                OriginalPerformer.Init();
            }
            Reset();
        }

        SetTitle();
    }
}
