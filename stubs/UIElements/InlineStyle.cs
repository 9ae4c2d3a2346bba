// Stand-in for the inline style of a UI Toolkit element (behind VisualElement.style): keeps what is set; unset reads as keyword Null.
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Only a subset of Unity's IStyle properties exists in this stub; properties such as fonts,
    /// transforms, transitions or text outlines have no member here, so code that sets them will
    /// not compile against it.
    /// </summary>
    public class InlineStyle : IStyle
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        T Get<T>(string key, T unset) => values.TryGetValue(key, out var v) ? (T)v : unset;
        void Set(string key, object value, StyleKeyword keyword)
        {
            if (keyword == StyleKeyword.Null) values.Remove(key); else values[key] = value;
        }
        internal bool IsSet(string key) => values.ContainsKey(key);

        public StyleEnum<DisplayStyle> display { get => Get(nameof(display), new StyleEnum<DisplayStyle>(StyleKeyword.Null)); set => Set(nameof(display), value, value.keyword); }
        public StyleEnum<Visibility> visibility { get => Get(nameof(visibility), new StyleEnum<Visibility>(StyleKeyword.Null)); set => Set(nameof(visibility), value, value.keyword); }
        public StyleEnum<Position> position { get => Get(nameof(position), new StyleEnum<Position>(StyleKeyword.Null)); set => Set(nameof(position), value, value.keyword); }
        public StyleEnum<FlexDirection> flexDirection { get => Get(nameof(flexDirection), new StyleEnum<FlexDirection>(StyleKeyword.Null)); set => Set(nameof(flexDirection), value, value.keyword); }
        public StyleEnum<Justify> justifyContent { get => Get(nameof(justifyContent), new StyleEnum<Justify>(StyleKeyword.Null)); set => Set(nameof(justifyContent), value, value.keyword); }
        public StyleEnum<Align> alignContent { get => Get(nameof(alignContent), new StyleEnum<Align>(StyleKeyword.Null)); set => Set(nameof(alignContent), value, value.keyword); }
        public StyleEnum<Align> alignItems { get => Get(nameof(alignItems), new StyleEnum<Align>(StyleKeyword.Null)); set => Set(nameof(alignItems), value, value.keyword); }
        public StyleEnum<Align> alignSelf { get => Get(nameof(alignSelf), new StyleEnum<Align>(StyleKeyword.Null)); set => Set(nameof(alignSelf), value, value.keyword); }
        public StyleEnum<Wrap> flexWrap { get => Get(nameof(flexWrap), new StyleEnum<Wrap>(StyleKeyword.Null)); set => Set(nameof(flexWrap), value, value.keyword); }
        public StyleEnum<Overflow> overflow { get => Get(nameof(overflow), new StyleEnum<Overflow>(StyleKeyword.Null)); set => Set(nameof(overflow), value, value.keyword); }
        public StyleEnum<WhiteSpace> whiteSpace { get => Get(nameof(whiteSpace), new StyleEnum<WhiteSpace>(StyleKeyword.Null)); set => Set(nameof(whiteSpace), value, value.keyword); }
        public StyleFloat flexGrow { get => Get(nameof(flexGrow), new StyleFloat(StyleKeyword.Null)); set => Set(nameof(flexGrow), value, value.keyword); }
        public StyleFloat flexShrink { get => Get(nameof(flexShrink), new StyleFloat(StyleKeyword.Null)); set => Set(nameof(flexShrink), value, value.keyword); }
        public StyleFloat opacity { get => Get(nameof(opacity), new StyleFloat(StyleKeyword.Null)); set => Set(nameof(opacity), value, value.keyword); }
        public StyleLength left { get => Get(nameof(left), new StyleLength(StyleKeyword.Null)); set => Set(nameof(left), value, value.keyword); }
        public StyleLength top { get => Get(nameof(top), new StyleLength(StyleKeyword.Null)); set => Set(nameof(top), value, value.keyword); }
        public StyleLength right { get => Get(nameof(right), new StyleLength(StyleKeyword.Null)); set => Set(nameof(right), value, value.keyword); }
        public StyleLength bottom { get => Get(nameof(bottom), new StyleLength(StyleKeyword.Null)); set => Set(nameof(bottom), value, value.keyword); }
        public StyleLength width { get => Get(nameof(width), new StyleLength(StyleKeyword.Null)); set => Set(nameof(width), value, value.keyword); }
        public StyleLength height { get => Get(nameof(height), new StyleLength(StyleKeyword.Null)); set => Set(nameof(height), value, value.keyword); }
        public StyleLength minWidth { get => Get(nameof(minWidth), new StyleLength(StyleKeyword.Null)); set => Set(nameof(minWidth), value, value.keyword); }
        public StyleLength minHeight { get => Get(nameof(minHeight), new StyleLength(StyleKeyword.Null)); set => Set(nameof(minHeight), value, value.keyword); }
        public StyleLength maxWidth { get => Get(nameof(maxWidth), new StyleLength(StyleKeyword.Null)); set => Set(nameof(maxWidth), value, value.keyword); }
        public StyleLength maxHeight { get => Get(nameof(maxHeight), new StyleLength(StyleKeyword.Null)); set => Set(nameof(maxHeight), value, value.keyword); }
        public StyleLength marginLeft { get => Get(nameof(marginLeft), new StyleLength(StyleKeyword.Null)); set => Set(nameof(marginLeft), value, value.keyword); }
        public StyleLength marginTop { get => Get(nameof(marginTop), new StyleLength(StyleKeyword.Null)); set => Set(nameof(marginTop), value, value.keyword); }
        public StyleLength marginRight { get => Get(nameof(marginRight), new StyleLength(StyleKeyword.Null)); set => Set(nameof(marginRight), value, value.keyword); }
        public StyleLength marginBottom { get => Get(nameof(marginBottom), new StyleLength(StyleKeyword.Null)); set => Set(nameof(marginBottom), value, value.keyword); }
        public StyleLength paddingLeft { get => Get(nameof(paddingLeft), new StyleLength(StyleKeyword.Null)); set => Set(nameof(paddingLeft), value, value.keyword); }
        public StyleLength paddingTop { get => Get(nameof(paddingTop), new StyleLength(StyleKeyword.Null)); set => Set(nameof(paddingTop), value, value.keyword); }
        public StyleLength paddingRight { get => Get(nameof(paddingRight), new StyleLength(StyleKeyword.Null)); set => Set(nameof(paddingRight), value, value.keyword); }
        public StyleLength paddingBottom { get => Get(nameof(paddingBottom), new StyleLength(StyleKeyword.Null)); set => Set(nameof(paddingBottom), value, value.keyword); }
        public StyleFloat borderLeftWidth { get => Get(nameof(borderLeftWidth), new StyleFloat(StyleKeyword.Null)); set => Set(nameof(borderLeftWidth), value, value.keyword); }
        public StyleFloat borderTopWidth { get => Get(nameof(borderTopWidth), new StyleFloat(StyleKeyword.Null)); set => Set(nameof(borderTopWidth), value, value.keyword); }
        public StyleFloat borderRightWidth { get => Get(nameof(borderRightWidth), new StyleFloat(StyleKeyword.Null)); set => Set(nameof(borderRightWidth), value, value.keyword); }
        public StyleFloat borderBottomWidth { get => Get(nameof(borderBottomWidth), new StyleFloat(StyleKeyword.Null)); set => Set(nameof(borderBottomWidth), value, value.keyword); }
        public StyleColor borderLeftColor { get => Get(nameof(borderLeftColor), new StyleColor(StyleKeyword.Null)); set => Set(nameof(borderLeftColor), value, value.keyword); }
        public StyleColor borderTopColor { get => Get(nameof(borderTopColor), new StyleColor(StyleKeyword.Null)); set => Set(nameof(borderTopColor), value, value.keyword); }
        public StyleColor borderRightColor { get => Get(nameof(borderRightColor), new StyleColor(StyleKeyword.Null)); set => Set(nameof(borderRightColor), value, value.keyword); }
        public StyleColor borderBottomColor { get => Get(nameof(borderBottomColor), new StyleColor(StyleKeyword.Null)); set => Set(nameof(borderBottomColor), value, value.keyword); }
        public StyleLength borderTopLeftRadius { get => Get(nameof(borderTopLeftRadius), new StyleLength(StyleKeyword.Null)); set => Set(nameof(borderTopLeftRadius), value, value.keyword); }
        public StyleLength borderTopRightRadius { get => Get(nameof(borderTopRightRadius), new StyleLength(StyleKeyword.Null)); set => Set(nameof(borderTopRightRadius), value, value.keyword); }
        public StyleLength borderBottomLeftRadius { get => Get(nameof(borderBottomLeftRadius), new StyleLength(StyleKeyword.Null)); set => Set(nameof(borderBottomLeftRadius), value, value.keyword); }
        public StyleLength borderBottomRightRadius { get => Get(nameof(borderBottomRightRadius), new StyleLength(StyleKeyword.Null)); set => Set(nameof(borderBottomRightRadius), value, value.keyword); }
        public StyleLength fontSize { get => Get(nameof(fontSize), new StyleLength(StyleKeyword.Null)); set => Set(nameof(fontSize), value, value.keyword); }
        public StyleColor color { get => Get(nameof(color), new StyleColor(StyleKeyword.Null)); set => Set(nameof(color), value, value.keyword); }
        public StyleColor backgroundColor { get => Get(nameof(backgroundColor), new StyleColor(StyleKeyword.Null)); set => Set(nameof(backgroundColor), value, value.keyword); }
        public StyleBackground backgroundImage { get => Get(nameof(backgroundImage), new StyleBackground(StyleKeyword.Null)); set => Set(nameof(backgroundImage), value, value.keyword); }
        public StyleColor unityBackgroundImageTintColor { get => Get(nameof(unityBackgroundImageTintColor), new StyleColor(StyleKeyword.Null)); set => Set(nameof(unityBackgroundImageTintColor), value, value.keyword); }
        public StyleEnum<TextAnchor> unityTextAlign { get => Get(nameof(unityTextAlign), new StyleEnum<TextAnchor>(StyleKeyword.Null)); set => Set(nameof(unityTextAlign), value, value.keyword); }
        public StyleEnum<FontStyle> unityFontStyleAndWeight { get => Get(nameof(unityFontStyleAndWeight), new StyleEnum<FontStyle>(StyleKeyword.Null)); set => Set(nameof(unityFontStyleAndWeight), value, value.keyword); }
    }
}
