using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using UnityEngine;

namespace IVE_Settings
{
    /// <summary>
    /// Position, rotation (euler) and scale of an object, read from and written to the XML as the
    /// position, rotation and scale children.
    /// </summary>
    [Serializable]
    public class Place
    {
        public Vector3 pos = Vector3.zero;
        public Vector3 rot = Vector3.zero;
        public Vector3 scale = Vector3.one;

        public void SetFrom(Transform t)
        {
            pos = t.position;
            rot = t.eulerAngles;
            scale = t.localScale;
        }

        public void SetTransform(Transform t)
        {
            t.position = pos;
            t.eulerAngles = rot;
            t.localScale = scale;
        }

        public void CopyFrom(Place other)
        {
            pos = other.pos;
            rot = other.rot;
            scale = other.scale;
        }

        /// <summary>
        /// Writes the position, and the rotation and scale when asked, as children of e.
        /// </summary>
        public void GetElement(XElement e, bool rotation = true, bool scaling = true)
        {
            e.Add(new XElement("position", pos.ToString("F3")));
            if (rotation)
            {
                e.Add(new XElement("rotation", rot.ToString("F3")));
            }
            if (scaling)
            {
                e.Add(new XElement("scale", scale.ToString("F3")));
            }
        }

        public override bool Equals(object obj)
        {
            Place other = obj as Place;
            return other != null && pos == other.pos && rot == other.rot && scale == other.scale;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// One step of the move of a carousel item to the front: offsets from the front pose, the arc
    /// of the path and the time the step takes.
    /// </summary>
    [Serializable]
    public class Foreground
    {
        public Vector3 offsetPos = Vector3.zero;
        public Vector3 offsetRot = Vector3.zero;
        public Vector3 offsetScale = Vector3.one;
        public Vector3 arc = Vector3.zero;
        public float animationTime = 1f;

        public void CopyFrom(Foreground other)
        {
            offsetPos = other.offsetPos;
            offsetRot = other.offsetRot;
            offsetScale = other.offsetScale;
            arc = other.arc;
            animationTime = other.animationTime;
        }

        public XElement GetElement()
        {
            return new XElement("foreground",
                new XAttribute("offsetPos", offsetPos.ToString("F3")),
                new XAttribute("offsetRot", offsetRot.ToString("F3")),
                new XAttribute("offsetScale", offsetScale.ToString("F3")),
                new XAttribute("arc", arc.ToString("F3")),
                new XAttribute("time", animationTime.ToString()));
        }

        public override bool Equals(object obj)
        {
            Foreground other = obj as Foreground;
            return other != null && offsetPos == other.offsetPos && offsetRot == other.offsetRot &&
                offsetScale == other.offsetScale && arc == other.arc && Mathf.Approximately(animationTime, other.animationTime);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// Movie options of an item. With playOnObject the movie is drawn on the material
    /// materialIndex of another object of the scene (path), whose original materials are kept to be
    /// put back.
    /// </summary>
    [Serializable]
    public class Movie
    {
        public bool playOnAwake = true;
        public bool playOnObject;
        public string path = "";
        public int materialIndex;
        public bool flipHorizontal;
        public bool flipVertical;
        public Vector3 ratio = Vector3.one;
        public Material[] materials;
        public List<Component> movieComponents;
        public GameObject objectToPlayRoot;
        public Renderer originalRenderer;
        private Material[] originalMaterials;

        public string[] PathSplit
        {
            get { return path.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries); }
        }

        /// <summary>
        /// Keeps the target renderer and its materials, then applies the flips.
        /// </summary>
        public void CreatePlayOnObject(Renderer renderer)
        {
            originalRenderer = renderer;
            originalMaterials = renderer.sharedMaterials;
            UpdatePlayOnObject(materialIndex);
        }

        public void UpdatePlayOnObject(int index)
        {
            materialIndex = index;
            if (materials == null || materialIndex < 0 || materialIndex >= materials.Length)
            {
                return;
            }
            materials[materialIndex].SetInt("_Flip_Horizontal", flipHorizontal ? 1 : 0);
            materials[materialIndex].SetInt("_Flip_Vertical", flipVertical ? 1 : 0);
        }

        /// <summary>
        /// Removes the components added to the target object and gives the renderer its materials
        /// back.
        /// </summary>
        public void DestroyPlayOnObject()
        {
            if (movieComponents != null)
            {
                for (int i = movieComponents.Count - 1; i >= 0; i--)
                {
                    UnityEngine.Object.DestroyImmediate(movieComponents[i]);
                }
                movieComponents = null;
            }
            if (originalRenderer && originalMaterials != null)
            {
                originalRenderer.sharedMaterials = originalMaterials;
            }
            objectToPlayRoot = null;
        }

        public void Reset()
        {
            playOnObject = false;
            path = "";
            materialIndex = 0;
            flipHorizontal = flipVertical = false;
            ratio = Vector3.one;
            materials = null;
            movieComponents = null;
            objectToPlayRoot = null;
            originalRenderer = null;
            originalMaterials = null;
        }

        public void CopyFrom(Movie other)
        {
            playOnAwake = other.playOnAwake;
            playOnObject = other.playOnObject;
            path = other.path;
            materialIndex = other.materialIndex;
            flipHorizontal = other.flipHorizontal;
            flipVertical = other.flipVertical;
            ratio = other.ratio;
            materials = other.materials;
            movieComponents = other.movieComponents;
            objectToPlayRoot = other.objectToPlayRoot;
            originalRenderer = other.originalRenderer;
            originalMaterials = other.originalMaterials;
        }

        public XElement GetElement()
        {
            XElement e = new XElement("movie",
                new XAttribute("playOnAwake", playOnAwake),
                new XAttribute("playOnObject", playOnObject));
            if (playOnObject)
            {
                e.Add(new XAttribute("path", path),
                    new XAttribute("materialIndex", materialIndex),
                    new XAttribute("flipHorizontal", flipHorizontal),
                    new XAttribute("flipVertical", flipVertical));
            }
            return e;
        }

        public override bool Equals(object obj)
        {
            Movie other = obj as Movie;
            return other != null && playOnAwake == other.playOnAwake && playOnObject == other.playOnObject &&
                path == other.path && materialIndex == other.materialIndex &&
                flipHorizontal == other.flipHorizontal && flipVertical == other.flipVertical;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// An object of a scene or of a carousel as the project XML describes it (object3d/item or
    /// carousel/item), with the GameObject the loader built for it.
    /// </summary>
    [Serializable]
    public class Item
    {
        public string id = "";
        public ItemType type = ItemType.NONE;
        public ParentType parentType = ParentType.OBJECT3D;
        public string path = "";
        public string description = "";
        public string error = "";
        public int carouselControllerIndex = -1;
        public GameObject go;
        public Movie movie = new Movie();
        public Place place = new Place();
        public Vector3 ratio = Vector3.one;
        public List<Foreground> step = new List<Foreground>();

        public string Description()
        {
            return "Item " + id + " (" + type + ") " + path;
        }

        /// <summary>
        /// Takes the built GameObject; it is named after the item, as the carousel finds items by
        /// name.
        /// </summary>
        public void InitGo(GameObject g)
        {
            go = g;
            go.name = id;
        }

        /// <summary>
        /// Puts the GameObject at the item's place. A carousel moves its own items, so there only
        /// the scale is set.
        /// </summary>
        public void Place()
        {
            if (!go)
            {
                return;
            }
            if (parentType == ParentType.OBJECT3D)
            {
                go.transform.position = place.pos;
                go.transform.eulerAngles = place.rot;
            }
            SetLocalScale();
        }

        /// <summary>
        /// Places the item 2 units in front of the main camera, facing it, and keeps that place.
        /// </summary>
        public void PlaceOnCameraFront()
        {
            Transform cam = UnityEngine.Camera.main.transform;
            place.pos = cam.position + cam.forward * 2f;
            place.rot = cam.eulerAngles;
            if (go)
            {
                go.transform.position = place.pos;
                go.transform.eulerAngles = place.rot;
            }
        }

        public Vector3 GetLocalScale()
        {
            return Vector3.Scale(place.scale, ratio);
        }

        public void SetLocalScale()
        {
            if (go)
            {
                go.transform.localScale = GetLocalScale();
            }
        }

        /// <summary>
        /// Makes a file path relative to the folder of the project file, as the loader resolves it.
        /// Devices, streams and URLs keep their path.
        /// </summary>
        public void SetRelativePath()
        {
            if (type == ItemType.VIDEO || type == ItemType.NDI || type == ItemType.URL || !Path.IsPathRooted(path))
            {
                return;
            }
            string dir = Path.GetDirectoryName(Path.GetFullPath(IVE_Main.IveSceneManager));
            path = Path.GetRelativePath(dir, path);
        }

        public string GetDirectory()
        {
            return Path.GetDirectoryName(path);
        }

        /// <summary>
        /// Name of the folder holding the item's file; for a DB item it is its type folder (Scene,
        /// Object3d, Animation).
        /// </summary>
        public string GetDirectoryName()
        {
            return Path.GetFileName(GetDirectory());
        }

        /// <summary>
        /// Copies everything, GameObject included; the foreground steps are copied one by one
        /// only when asked.
        /// </summary>
        public void CopyFrom(Item other, bool copyStep = true)
        {
            id = other.id;
            type = other.type;
            parentType = other.parentType;
            path = other.path;
            description = other.description;
            error = other.error;
            carouselControllerIndex = other.carouselControllerIndex;
            go = other.go;
            ratio = other.ratio;
            place.CopyFrom(other.place);
            movie.CopyFrom(other.movie);
            if (copyStep)
            {
                step.Clear();
                foreach (Foreground f in other.step)
                {
                    Foreground n = new Foreground();
                    n.CopyFrom(f);
                    step.Add(n);
                }
            }
        }

        /// <summary>
        /// The item element; a carousel item also writes its foreground steps.
        /// </summary>
        public XElement GetElement(bool withStep)
        {
            XElement e = new XElement("item",
                new XAttribute("id", id),
                new XAttribute("type", type.ToString()),
                new XAttribute("path", path),
                new XAttribute("description", description));
            place.GetElement(e);
            if (type == ItemType.MOVIE)
            {
                e.Add(movie.GetElement());
            }
            if (withStep)
            {
                foreach (Foreground f in step)
                {
                    e.Add(f.GetElement());
                }
            }
            return e;
        }

        public override bool Equals(object obj)
        {
            Item other = obj as Item;
            if (other == null || id != other.id || type != other.type || parentType != other.parentType ||
                path != other.path || description != other.description || !place.Equals(other.place) ||
                !movie.Equals(other.movie) || step.Count != other.step.Count)
            {
                return false;
            }
            for (int i = 0; i < step.Count; i++)
            {
                if (!step[i].Equals(other.step[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
