// Stand-in for the part of Unity's UI Toolkit that reads a UXML element's inline `style` attribute into its inline style.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine.UIElements
{
    internal static class InlineStyleParser
    {
        // "flex-direction: row; width: 50%" -> style.flexDirection = Row, style.width = 50%.
        public static void Apply(IStyle style, string text)
        {
            foreach (var decl in text.Split(';'))
            {
                int colon = decl.IndexOf(':');
                if (colon < 0) continue;
                // The CSS name is camel-cased by dropping dashes and capitalising each later part,
                // so "-unity-text-align" becomes "unityTextAlign" and matches; "-unity-font-style"
                // becomes "unityFontStyle", which no property matches, so it is skipped here,
                // while Unity's USS maps it to unityFontStyleAndWeight.
                string prop = Camel(decl.Substring(0, colon).Trim());
                string value = decl.Substring(colon + 1).Trim();
                var p = typeof(IStyle).GetProperty(prop);
                // An unknown property name or an empty value is silently skipped here.
                if (p == null || value.Length == 0) continue;
                var parsed = Parse(p.PropertyType, value);
                if (parsed != null) p.SetValue(style, parsed);
            }
        }

        static string Camel(string css)
        {
            var parts = css.Split('-').Where(s => s.Length > 0).ToArray();
            return string.Concat(parts.Select((s, i) => i == 0 ? s : char.ToUpperInvariant(s[0]) + s.Substring(1)));
        }

        static object Parse(Type t, string v)
        {
            StyleKeyword? kw = v == "auto" ? StyleKeyword.Auto : v == "initial" ? StyleKeyword.Initial : (StyleKeyword?)null;
            if (t == typeof(StyleLength))
            {
                if (kw != null) return new StyleLength(kw.Value);
                if (v == "none") return new StyleLength(StyleKeyword.None);
                return TryParseLength(v, out var len) ? new StyleLength(len) : (object)null;
            }
            if (t == typeof(StyleFloat)) return float.TryParse(v.Replace("px", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? new StyleFloat(f) : (object)null;
            if (t == typeof(StyleInt)) return int.TryParse(v, out var i) ? new StyleInt(i) : (object)null;
            if (t == typeof(StyleColor)) return TryParseColor(v, out var c) ? new StyleColor(c) : (object)null;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(StyleEnum<>))
            {
                var enumType = t.GetGenericArguments()[0];
                string name = v.Replace("-", "");
                var match = Enum.GetNames(enumType).FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
                if (match == null) return null;
                return Activator.CreateInstance(t, Enum.Parse(enumType, match));
            }
            return null;
        }

        static bool TryParseLength(string v, out Length len)
        {
            bool percent = v.EndsWith("%");
            string num = percent ? v.TrimEnd('%') : v.Replace("px", "");
            len = default;
            if (!float.TryParse(num, NumberStyles.Float, CultureInfo.InvariantCulture, out var f)) return false;
            len = new Length(f, percent ? LengthUnit.Percent : LengthUnit.Pixel);
            return true;
        }

        // #rgb, #rrggbb, #rrggbbaa, rgb(r, g, b), rgba(r, g, b, a) and a few names.
        public static bool TryParseColor(string v, out Color c)
        {
            c = default;
            v = v.Trim().ToLowerInvariant();
            if (v.StartsWith("#"))
            {
                string h = v.Substring(1);
                if (h.Length == 3) h = string.Concat(h.Select(ch => new string(ch, 2)));
                if (h.Length == 6) h += "ff";
                if (h.Length != 8 || !uint.TryParse(h, NumberStyles.HexNumber, null, out var x)) return false;
                c = new Color((x >> 24 & 255) / 255f, (x >> 16 & 255) / 255f, (x >> 8 & 255) / 255f, (x & 255) / 255f);
                return true;
            }
            if (v.StartsWith("rgb"))
            {
                var nums = v.Substring(v.IndexOf('(') + 1).TrimEnd(')').Split(',')
                    .Select(s => float.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToArray();
                if (nums.Length < 3) return false;
                c = new Color(nums[0] / 255f, nums[1] / 255f, nums[2] / 255f, nums.Length > 3 ? nums[3] : 1f);
                return true;
            }
            switch (v)
            {
                case "white": c = Color.white; return true;
                case "black": c = Color.black; return true;
                case "red": c = Color.red; return true;
                case "green": c = Color.green; return true;
                case "blue": c = Color.blue; return true;
                case "yellow": c = Color.yellow; return true;
                case "gray": case "grey": c = Color.gray; return true;
                case "transparent": c = Color.clear; return true;
            }
            return false;
        }
    }
}
