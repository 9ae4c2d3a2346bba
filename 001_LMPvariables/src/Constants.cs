/*
 * Groups shared enums, serializable menu-description types and string constants in one static
 * class that holds no state to initialise.
 */
using System ;
using UnityEngine ;
using UnityEngine.Events ;

public static class Constants
{
    #region Enums

    public enum WindowType
    {
        NORMAL,
        COLOR,
        TIMELINE
    }

    public enum MarginOverlap
    {
        LEFT,
        RIGHT,
        COMPLETE,
        NONE,
    }

    public enum VectorElement
    {
        none,
        x,
        y,
        z
    }
    
    /// <summary>
    /// A concrete, serializable UnityEvent with no arguments; the class adds no members of its own.
    /// </summary>
    [Serializable]
    public class OnClickEvent : UnityEvent
    {
        // Stub for Event Creation
    }

    #endregion

    /// <summary>
    /// An Element has an id, a path, a disabled flag and its SubElements. Each SubElement adds
    /// checkable, checked and submenu flags, plus a click event that receives a SubElement value.
    /// </summary>
    [Serializable]
    public struct Element
    {
        public string id;
        public string path;
        public bool isDisabled;
        public SubElement[] subElements;
    }

    [Serializable]
    public struct SubElement
    {
        public string id;
        public string path;
        public bool isDisabled;
        public bool isCheckable;
        public bool hasSubMenu;
        public bool isChecked;
        public UnityEvent<SubElement> eventOnClick;
    }

    #region Constant Values

    public const string Scene = "Scene";
    public const string View = "View";
    public const string Object3D = "Object3D";
    public const string Carousels = "Carousels";
    public const string Chart = "Chart";
    public const string Spline = "Spline";
    
    /// <summary>
    /// The extensions are lowercase and have no leading dot.
    /// </summary>
    public static readonly string[] ImageExt = { "psd", "tiff", "jpg", "tga", "png", "gif", "bmp", "iff", "pict" };
    public static readonly string[] VideoExt = { "asf", "avi", "dv", "m4v", "mov", "mp4", "mpg", "mpeg", "ogv", "vp8", "webm", "wmv" };
    public static readonly string[] AudioExt = { "mp3", "wav", "aif", "ogg" };
    #endregion
}
