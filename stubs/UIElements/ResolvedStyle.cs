// Stand-in for Unity's UI Toolkit IResolvedStyle (VisualElement.resolvedStyle): reads the inline style back, sizes from the layout.
namespace UnityEngine.UIElements
{
    public interface IResolvedStyle
    {
        float width { get; }
        float height { get; }
        float left { get; }
        float top { get; }
        float marginLeft { get; }
        float marginTop { get; }
        float marginRight { get; }
        float marginBottom { get; }
        float flexGrow { get; }
        float opacity { get; }
        DisplayStyle display { get; }
        Visibility visibility { get; }
        FlexDirection flexDirection { get; }
        Color color { get; }
        Color backgroundColor { get; }
    }

    public class ResolvedStyle : IResolvedStyle
    {
        readonly VisualElement owner;
        internal ResolvedStyle(VisualElement owner) { this.owner = owner; }
        IStyle s => owner.style;

        static float Px(StyleLength v) => v.keyword == StyleKeyword.Undefined ? v.value.value : 0;
        // As in Unity, an element not laid out yet (before its first layout pass) has no width or height: NaN.
        public float width => owner.reportedLayout == null ? float.NaN : owner.layout.width;
        public float height => owner.reportedLayout == null ? float.NaN : owner.layout.height;
        public float left => owner.layout.x;
        public float top => owner.layout.y;
        public float marginLeft => Px(s.marginLeft);
        public float marginTop => Px(s.marginTop);
        public float marginRight => Px(s.marginRight);
        public float marginBottom => Px(s.marginBottom);
        public float flexGrow => s.flexGrow.keyword == StyleKeyword.Undefined ? s.flexGrow.value : 0;
        public float opacity => s.opacity.keyword == StyleKeyword.Undefined ? s.opacity.value : 1;
        public DisplayStyle display => owner.resolvedDisplay;
        // Visibility is inherited from the parent unless set on the element.
        public Visibility visibility => s.visibility.keyword == StyleKeyword.Undefined ? s.visibility.value
            : owner.parent?.resolvedStyle.visibility ?? Visibility.Visible;
        public FlexDirection flexDirection => s.flexDirection.keyword == StyleKeyword.Undefined ? s.flexDirection.value : FlexDirection.Column;
        public Color color => s.color.keyword == StyleKeyword.Undefined ? s.color.value : owner.parent?.resolvedStyle.color ?? Color.black;
        public Color backgroundColor => s.backgroundColor.keyword == StyleKeyword.Undefined ? s.backgroundColor.value : default;
    }
}
