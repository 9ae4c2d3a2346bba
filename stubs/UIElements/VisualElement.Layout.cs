// Stand-in for Unity's UI Toolkit layout results (VisualElement.layout, worldBound, resolvedStyle, transform): a plain layout from the inline style, no flexbox.
using System.Linq;

namespace UnityEngine.UIElements
{
    public interface ITransform
    {
        Vector3 position { get; set; }
        Quaternion rotation { get; set; }
        Vector3 scale { get; set; }
    }

    public class ElementTransform : ITransform
    {
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 scale { get; set; } = Vector3.one;
    }

    public partial class VisualElement
    {
        // Default panel size when no PanelSettings says otherwise.
        internal static readonly Vector2 DefaultPanelSize = new Vector2(1920, 1080);

        // left/top from the style; width from the style (px or % of the parent), else the parent's width (in a row: the
        // content's, text unmeasured); height from the style, else the children's heights (summed in a column, the largest
        // in a row).
        public Rect layout
        {
            get
            {
                if (resolvedDisplay == DisplayStyle.None) return new Rect(Length(style.left, 0, true), Length(style.top, 0, false), 0, 0);
                return new Rect(Length(style.left, 0, true), Length(style.top, 0, false), LayoutWidth(), LayoutHeight());
            }
        }

        float ParentSize(bool horizontal)
        {
            // A percentage of a parent whose height comes from its children is taken as 0 (no cycle).
            if (hierarchyParent != null && !horizontal && hierarchyParent.style.height.keyword != StyleKeyword.Undefined
                && !(hierarchyParent.hierarchyParent == null && hierarchyParent.elementPanel != null)) return 0;
            if (hierarchyParent != null) return horizontal ? hierarchyParent.LayoutWidth() : hierarchyParent.LayoutHeight();
            var size = (panel as Panel)?.size ?? DefaultPanelSize;
            return horizontal ? size.x : size.y;
        }

        float Length(StyleLength s, float auto, bool horizontal)
        {
            if (s.keyword != StyleKeyword.Undefined) return auto;
            return s.value.unit == LengthUnit.Percent ? ParentSize(horizontal) * s.value.value / 100f : s.value.value;
        }

        float LayoutWidth()
        {
            if (resolvedDisplay == DisplayStyle.None) return 0;
            float w = Length(style.width, hierarchyParent == null ? ParentSize(true) : float.NaN, true);
            if (float.IsNaN(w)) w = Row(hierarchyParent) ? ContentWidth() : hierarchyParent.LayoutWidth();
            if (style.minWidth.keyword == StyleKeyword.Undefined) w = Mathf.Max(w, Length(style.minWidth, 0, true));
            if (style.maxWidth.keyword == StyleKeyword.Undefined) w = Mathf.Min(w, Length(style.maxWidth, w, true));
            return w;
        }

        static bool Row(VisualElement e) => e.resolvedStyle.flexDirection == FlexDirection.Row || e.resolvedStyle.flexDirection == FlexDirection.RowReverse;

        // The width that the element's own content asks for: a px width, else its children's (side by side in a row).
        float ContentWidth()
        {
            if (resolvedDisplay == DisplayStyle.None) return 0;
            if (style.width.keyword == StyleKeyword.Undefined && style.width.value.unit != LengthUnit.Percent) return style.width.value.value;
            var widths = children.Select(c => c.ContentWidth()).DefaultIfEmpty(0);
            return Row(this) ? widths.Sum() : widths.Max();
        }

        float LayoutHeight()
        {
            if (resolvedDisplay == DisplayStyle.None) return 0;
            float h = Length(style.height, float.NaN, false);
            if (float.IsNaN(h))
            {
                if (hierarchyParent == null && elementPanel != null) h = ParentSize(false);
                else
                {
                    var heights = children.Select(c => c.LayoutHeight());
                    bool row = resolvedStyle.flexDirection == FlexDirection.Row || resolvedStyle.flexDirection == FlexDirection.RowReverse;
                    h = !heights.Any() ? 0 : row ? heights.Max() : heights.Sum();
                }
            }
            if (style.minHeight.keyword == StyleKeyword.Undefined) h = Mathf.Max(h, Length(style.minHeight, 0, false));
            if (style.maxHeight.keyword == StyleKeyword.Undefined) h = Mathf.Min(h, Length(style.maxHeight, h, false));
            return h;
        }

        internal DisplayStyle resolvedDisplay => style.display.keyword == StyleKeyword.Undefined ? style.display.value : DisplayStyle.Flex;

        public Rect localBound { get { var l = layout; return new Rect(l.x + transform.position.x, l.y + transform.position.y, l.width, l.height); } }
        public Rect contentRect { get { var l = layout; return new Rect(0, 0, l.width, l.height); } }

        public Rect worldBound
        {
            get
            {
                var b = localBound;
                if (hierarchyParent != null) b.position += hierarchyParent.worldBound.position;
                return b;
            }
        }

        public Matrix4x4 worldTransform
        {
            get
            {
                var p = worldBound.position;
                return Matrix4x4.TRS(new Vector3(p.x, p.y, 0), transform.rotation, transform.scale);
            }
        }
    }
}
