// Stand-in for Unity's UnityEngine.GUISkin (IMGUI): the named default styles of the controls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUISkin
    {
        public GUIStyle box = Make("box", TextAnchor.UpperCenter, true);
        public GUIStyle button = Make("button", TextAnchor.MiddleCenter, true);
        public GUIStyle toggle = Make("toggle", TextAnchor.UpperLeft, false);
        public GUIStyle label = Make("label", TextAnchor.UpperLeft, false);
        public GUIStyle textField = Make("textfield", TextAnchor.UpperLeft, true);
        public GUIStyle textArea = Make("textarea", TextAnchor.UpperLeft, true);
        public GUIStyle window = Make("window", TextAnchor.UpperCenter, true);
        public GUIStyle horizontalSlider = Make("horizontalslider", TextAnchor.UpperLeft, true);
        public GUIStyle horizontalSliderThumb = Make("horizontalsliderthumb", TextAnchor.UpperLeft, false);
        public GUIStyle verticalSlider = Make("verticalslider", TextAnchor.UpperLeft, false);
        public GUIStyle verticalSliderThumb = Make("verticalsliderthumb", TextAnchor.UpperLeft, false);
        public GUIStyle scrollView = Make("scrollview", TextAnchor.UpperLeft, true);
        public GUIStyle[] customStyles = new GUIStyle[0];

        static GUIStyle Make(string name, TextAnchor alignment, bool stretch)
        {
            var s = new GUIStyle { name = name, alignment = alignment, stretchWidth = stretch };
            s.padding = new RectOffset(3, 3, 2, 2);
            s.normal.textColor = Color.white;
            return s;
        }

        IEnumerable<GUIStyle> All()
        {
            yield return box; yield return button; yield return toggle; yield return label; yield return textField;
            yield return textArea; yield return window; yield return horizontalSlider; yield return horizontalSliderThumb;
            yield return verticalSlider; yield return verticalSliderThumb; yield return scrollView;
            foreach (var s in customStyles) yield return s;
        }

        GUIStyle FindStyle(string styleName)
        {
            foreach (var s in All())
                if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            return null;
        }

        // An unknown name gives a plain style of that name, as the project only reads values from it.
        public GUIStyle GetStyle(string styleName) => FindStyle(styleName) ?? new GUIStyle(label) { name = styleName ?? "" };
    }
}
