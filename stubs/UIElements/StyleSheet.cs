// Stand-in for Unity's UI Toolkit StyleSheet and VisualElement.styleSheets (UnityEngine.UIElements): a .uss file is loaded and kept, its rules are not applied.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.UIElements
{
    public class StyleSheet : ScriptableObject
    {
        public string text { get; private set; }

        public static StyleSheet LoadFromFile(string path)
        {
            var sheet = CreateInstance<StyleSheet>();
            sheet.name = Path.GetFileNameWithoutExtension(path);
            sheet.text = File.ReadAllText(path);
            return sheet;
        }

        internal static StyleSheet Resolve(string src, string relativeTo)
        {
            var path = VisualTreeAsset.ResolvePath(src, relativeTo, ".uss");
            return path == null ? null : LoadFromFile(path);
        }
    }

    public class VisualElementStyleSheetSet
    {
        readonly List<StyleSheet> sheets = new List<StyleSheet>();
        public int count => sheets.Count;
        public StyleSheet this[int index] => sheets[index];
        /// <summary>
        /// A null sheet is ignored here, while Unity throws ArgumentNullException.
        /// </summary>
        public void Add(StyleSheet styleSheet) { if (styleSheet != null && !sheets.Contains(styleSheet)) sheets.Add(styleSheet); }
        public bool Remove(StyleSheet styleSheet) => sheets.Remove(styleSheet);
        public bool Contains(StyleSheet styleSheet) => sheets.Contains(styleSheet);
        public void Clear() => sheets.Clear();
    }
}
