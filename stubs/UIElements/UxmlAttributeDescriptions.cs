// Stand-in for Unity's UI Toolkit UXML attribute descriptions (UnityEngine.UIElements): read a typed attribute from the bag, or its default.
using System;
using System.Globalization;

namespace UnityEngine.UIElements
{
    public enum Use { None, Optional, Prohibited, Required }

    public abstract class UxmlAttributeDescription
    {
        public string name { get; set; }
        public string[] obsoleteNames { get; set; }
        public Use use { get; set; } = Use.Optional;
        public abstract string defaultValueAsString { get; }

        protected bool TryGet(IUxmlAttributes bag, out string value)
        {
            value = null;
            if (bag == null || name == null) return false;
            if (bag.TryGetAttributeValue(name, out value)) return true;
            if (obsoleteNames != null) foreach (var n in obsoleteNames) if (bag.TryGetAttributeValue(n, out value)) return true;
            return false;
        }
    }

    public abstract class TypedUxmlAttributeDescription<T> : UxmlAttributeDescription
    {
        public T defaultValue { get; set; }
        public override string defaultValueAsString => defaultValue?.ToString();
        protected abstract bool Parse(string text, out T value);

        /// <summary>
        /// Both readers here ignore the CreationContext, so a value that a template's attribute
        /// overrides would set never applies; Unity consults cc for those overrides.
        /// </summary>
        public T GetValueFromBag(IUxmlAttributes bag, CreationContext cc)
            => TryGet(bag, out var s) && Parse(s, out var v) ? v : defaultValue;

        public bool TryGetValueFromBag(IUxmlAttributes bag, CreationContext cc, ref T value)
        {
            if (!TryGet(bag, out var s) || !Parse(s, out var v)) return false;
            value = v;
            return true;
        }
    }

    public class UxmlStringAttributeDescription : TypedUxmlAttributeDescription<string>
    {
        public UxmlStringAttributeDescription() { defaultValue = ""; }
        protected override bool Parse(string text, out string value) { value = text; return true; }
    }

    public class UxmlIntAttributeDescription : TypedUxmlAttributeDescription<int>
    {
        protected override bool Parse(string text, out int value) => int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
    }

    public class UxmlFloatAttributeDescription : TypedUxmlAttributeDescription<float>
    {
        protected override bool Parse(string text, out float value) => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    public class UxmlBoolAttributeDescription : TypedUxmlAttributeDescription<bool>
    {
        protected override bool Parse(string text, out bool value) => bool.TryParse(text, out value);
    }

    public class UxmlColorAttributeDescription : TypedUxmlAttributeDescription<Color>
    {
        protected override bool Parse(string text, out Color value) => InlineStyleParser.TryParseColor(text, out value);
    }

    public class UxmlEnumAttributeDescription<T> : TypedUxmlAttributeDescription<T> where T : struct, IConvertible
    {
        protected override bool Parse(string text, out T value) => Enum.TryParse(text.Replace("-", ""), true, out value);
    }
}
