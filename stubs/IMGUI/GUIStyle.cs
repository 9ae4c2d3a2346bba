// Stand-in for Unity's UnityEngine.GUIStyle (IMGUI): style values, and text measuring from font size and padding.
using System;

namespace UnityEngine
{
    public class GUIStyle
    {
        // Measuring without fonts: a character is 0.6 of the font size wide, a line 1.25 of it high.
        const int DefaultFontSize = 13;

        public string name = "";
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(),
            focused = new GUIStyleState(), onNormal = new GUIStyleState(), onHover = new GUIStyleState(),
            onActive = new GUIStyleState(), onFocused = new GUIStyleState();
        public RectOffset padding = new RectOffset(), margin = new RectOffset(), border = new RectOffset(),
            overflow = new RectOffset();
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap, richText = true, stretchWidth = true, stretchHeight;
        public float fixedWidth, fixedHeight;
        public Vector2 contentOffset;

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name;
            normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy(); focused = other.focused.Copy();
            onNormal = other.onNormal.Copy(); onHover = other.onHover.Copy(); onActive = other.onActive.Copy(); onFocused = other.onFocused.Copy();
            padding = Copy(other.padding); margin = Copy(other.margin); border = Copy(other.border); overflow = Copy(other.overflow);
            fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
            wordWrap = other.wordWrap; richText = other.richText; stretchWidth = other.stretchWidth; stretchHeight = other.stretchHeight;
            fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight; contentOffset = other.contentOffset;
        }

        static RectOffset Copy(RectOffset r) => r == null ? new RectOffset() : new RectOffset(r.left, r.right, r.top, r.bottom);

        // A style named by a string is looked up in the current skin.
        public static implicit operator GUIStyle(string str) => GUI.skin.GetStyle(str);

        float CharWidth => (fontSize > 0 ? fontSize : DefaultFontSize) * 0.6f;
        float LineHeight => Mathf.Round((fontSize > 0 ? fontSize : DefaultFontSize) * 1.25f);

        public Vector2 CalcSize(GUIContent content)
        {
            string text = content?.text ?? "";
            string[] lines = text.Split('\n');
            int longest = 0;
            foreach (var l in lines) longest = Math.Max(longest, l.Length);
            float w = longest * CharWidth, h = lines.Length * LineHeight;
            var image = content?.image;
            if (image != null) { w += image.width; h = Math.Max(h, image.height); }
            w += padding.left + padding.right;
            h += padding.top + padding.bottom;
            return new Vector2(fixedWidth > 0 ? fixedWidth : w, fixedHeight > 0 ? fixedHeight : h);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            if (fixedHeight > 0) return fixedHeight;
            if (!wordWrap) return CalcSize(content).y;
            float inner = Math.Max(1f, width - padding.left - padding.right);
            int perLine = Math.Max(1, (int)(inner / CharWidth));
            int lines = 0;
            foreach (var l in (content?.text ?? "").Split('\n'))
                lines += Math.Max(1, (l.Length + perLine - 1) / perLine);
            return lines * LineHeight + padding.top + padding.bottom;
        }

        public override string ToString() => name;
    }
}
