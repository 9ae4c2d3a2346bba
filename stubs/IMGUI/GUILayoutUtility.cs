// Stand-in for Unity's UnityEngine.GUILayoutUtility and GUILayoutOption (IMGUI): a one-pass layout that stacks
// controls in areas, horizontal and vertical groups, so GetRect/GetLastRect give plausible rects.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
        internal enum Kind { Width, Height, MinWidth, MaxWidth, MinHeight, MaxHeight, ExpandWidth, ExpandHeight }
        internal readonly Kind kind;
        internal readonly float value;
        internal GUILayoutOption(Kind kind, float value) { this.kind = kind; this.value = value; }
    }

    public static class GUILayoutUtility
    {
        const float Spacing = 4f;

        sealed class Group
        {
            public Rect rect;
            public bool horizontal;
            public float cursor, extent;
            public GUILayoutOption[] options;
        }

        static readonly Stack<Group> groups = new Stack<Group>();
        static Rect lastRect;

        internal static void BeginPass()
        {
            groups.Clear();
            groups.Push(new Group { rect = new Rect(0, 0, Screen.width, Screen.height) });
            lastRect = new Rect(0, 0, 1, 1);
        }

        static Group Top => groups.Count > 0 ? groups.Peek() : new Group { rect = new Rect(0, 0, Screen.width, Screen.height) };

        // Width: a fixed option, else the content size or the group's width for stretching styles, within min/max.
        internal static Rect Place(Vector2 size, bool stretchWidth, GUILayoutOption[] options)
        {
            float w = size.x, h = size.y, minW = 0, maxW = float.MaxValue, minH = 0, maxH = float.MaxValue;
            bool fixedW = false;
            if (options != null)
                foreach (var o in options)
                    switch (o.kind)
                    {
                        case GUILayoutOption.Kind.Width: w = o.value; fixedW = true; break;
                        case GUILayoutOption.Kind.Height: h = o.value; break;
                        case GUILayoutOption.Kind.MinWidth: minW = o.value; break;
                        case GUILayoutOption.Kind.MaxWidth: maxW = o.value; break;
                        case GUILayoutOption.Kind.MinHeight: minH = o.value; break;
                        case GUILayoutOption.Kind.MaxHeight: maxH = o.value; break;
                        case GUILayoutOption.Kind.ExpandWidth: stretchWidth = o.value != 0; break;
                    }
            var g = Top;
            // In a horizontal group a stretching control keeps its own width, unlike Unity, which
            // shares the group's spare width among expanding controls; ExpandHeight has no case
            // above and is ignored altogether.
            if (!fixedW && stretchWidth)
                w = Mathf.Max(w, g.horizontal ? w : g.rect.width);
            w = Mathf.Min(Mathf.Max(w, minW), maxW);
            h = Mathf.Min(Mathf.Max(h, minH), maxH);
            Rect r;
            if (g.horizontal)
            {
                r = new Rect(g.rect.x + g.cursor, g.rect.y, w, h);
                g.cursor += w + Spacing;
                g.extent = Mathf.Max(g.extent, h);
            }
            else
            {
                r = new Rect(g.rect.x, g.rect.y + g.cursor, w, h);
                g.cursor += h + Spacing;
                g.extent = Mathf.Max(g.extent, w);
            }
            lastRect = r;
            return r;
        }

        internal static void Space(float pixels)
        {
            var g = Top;
            g.cursor += pixels;
        }

        internal static void BeginGroup(bool horizontal, GUILayoutOption[] options)
        {
            var p = Top;
            var start = p.horizontal ? new Vector2(p.rect.x + p.cursor, p.rect.y) : new Vector2(p.rect.x, p.rect.y + p.cursor);
            float width = p.horizontal ? 0 : p.rect.width;
            if (options != null)
                foreach (var o in options)
                    if (o.kind == GUILayoutOption.Kind.Width) width = o.value;
            groups.Push(new Group { rect = new Rect(start.x, start.y, width, p.rect.height), horizontal = horizontal, options = options });
        }

        internal static void EndGroup()
        {
            // An unmatched end returns quietly here, whereas Unity reports an error for an end
            // without a begin.
            if (groups.Count <= 1) return;
            var g = groups.Pop();
            var size = g.horizontal ? new Vector2(Mathf.Max(0, g.cursor - Spacing), g.extent) : new Vector2(g.extent, Mathf.Max(0, g.cursor - Spacing));
            Place(size, false, g.options);
        }

        internal static void BeginArea(Rect screenRect) => groups.Push(new Group { rect = screenRect });

        internal static void EndArea()
        {
            if (groups.Count > 1) groups.Pop();
        }

        /// <summary>
        /// The rect is placed at once in a single pass, whereas Unity returns a dummy rect during
        /// its Layout event and the real one in the event that follows.
        /// </summary>
        public static Rect GetRect(GUIContent content, GUIStyle style, params GUILayoutOption[] options) =>
            Place(style.CalcSize(content), style.stretchWidth, options);

        public static Rect GetRect(float width, float height, params GUILayoutOption[] options) =>
            Place(new Vector2(width, height), false, options);

        public static Rect GetLastRect() => lastRect;
    }
}
