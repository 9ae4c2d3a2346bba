// Stand-in for Unity's UI Toolkit VisualTreeAsset and TemplateContainer (UnityEngine.UIElements): a .uxml file read as XML and cloned into elements.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public class TemplateContainer : VisualElement
    {
        public TemplateContainer() : this(null) { }
        public TemplateContainer(string templateId) { this.templateId = templateId; }
        public string templateId { get; }
        public VisualTreeAsset templateSource { get; set; }
    }

    public class VisualTreeAsset : ScriptableObject
    {
        XElement root;
        string file;

        public static VisualTreeAsset LoadFromFile(string path)
        {
            var asset = CreateInstance<VisualTreeAsset>();
            asset.file = Path.GetFullPath(path);
            asset.root = XDocument.Load(path).Root;
            asset.name = Path.GetFileNameWithoutExtension(path);
            return asset;
        }

        public static VisualTreeAsset FromText(string uxml, string name = "uxml")
        {
            var asset = CreateInstance<VisualTreeAsset>();
            asset.root = XDocument.Parse(uxml).Root;
            asset.name = name;
            return asset;
        }

        public TemplateContainer Instantiate()
        {
            var container = new TemplateContainer(name) { templateSource = this };
            CloneTree(container);
            return container;
        }

        public TemplateContainer CloneTree() => Instantiate();

        public void CloneTree(VisualElement target)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            if (root == null) return;
            var templates = new Dictionary<string, VisualTreeAsset>();
            foreach (var x in root.Elements()) Build(x, target, templates);
        }

        void Build(XElement x, VisualElement parent, Dictionary<string, VisualTreeAsset> templates)
        {
            string tag = x.Name.LocalName;
            switch (tag)
            {
                case "Template":
                    var src = Attr(x, "src") ?? Attr(x, "path");
                    var t = ResolveTemplate(src);
                    if (t != null) templates[Attr(x, "name") ?? t.name] = t;
                    return;
                case "Style":
                    var sheet = StyleSheet.Resolve(Attr(x, "src") ?? Attr(x, "path"), file);
                    if (sheet != null) parent.styleSheets.Add(sheet);
                    return;
                // Attribute overrides are dropped, so an Instance keeps the template's own values;
                // Unity applies them to the cloned template.
                case "AttributeOverrides":
                    return;
            }

            var bag = new AttributeBag(x);
            var cc = new CreationContext { target = parent, visualTreeAsset = this };
            VisualElement ve;
            if (tag == "Instance" || tag == "TemplateContainer")
            {
                string templateName = Attr(x, "template");
                var container = new TemplateContainer(templateName);
                new VisualElement.UxmlTraits().Init(container, bag, cc);
                if (templateName != null && templates.TryGetValue(templateName, out var template))
                {
                    container.templateSource = template;
                    template.CloneTree(container);
                }
                else Debug.LogWarning($"UXML {name}: template '{templateName}' not found");
                ve = container;
            }
            else ve = Create(x, bag, cc);

            parent.Add(ve);
            foreach (var child in x.Elements()) Build(child, ve, templates);
        }

        static string Attr(XElement x, string n) => x.Attribute(n)?.Value;

        VisualTreeAsset ResolveTemplate(string src)
        {
            string path = ResolvePath(src, file, ".uxml");
            if (path == null) { Debug.LogWarning($"UXML {name}: template file '{src}' not found"); return null; }
            return LoadFromFile(path);
        }

        // "project://database/Assets/.../X.uxml?fileID=..", "../X.uxml", "X.uxml": beside this file, or by file name under Resources.
        internal static string ResolvePath(string src, string relativeTo, string extension)
        {
            // Unity resolves src through the asset database; this stub looks on disk, first beside
            // this file or as given, then by bare file name through this file's folder and the
            // Resources roots, and takes the first file found.
            if (string.IsNullOrEmpty(src)) return null;
            src = Uri.UnescapeDataString(src.Split('?')[0]).Replace("project://database/", "");
            var candidates = new List<string>();
            if (relativeTo != null) candidates.Add(Path.Combine(Path.GetDirectoryName(relativeTo), src));
            candidates.Add(src);
            foreach (var c in candidates) if (File.Exists(c)) return c;
            string fileName = Path.GetFileName(src);
            if (!fileName.EndsWith(extension)) fileName += extension;
            var dirs = new List<string>();
            if (relativeTo != null) dirs.Add(Path.GetDirectoryName(relativeTo));
            dirs.AddRange(Resources.Roots);
            foreach (var d in dirs.Where(Directory.Exists))
            {
                var found = Directory.GetFiles(d, fileName, SearchOption.AllDirectories).FirstOrDefault();
                if (found != null) return found;
            }
            return null;
        }

        // Element tags: `ui:Label`, `UnityEngine.UIElements.Label`, or the project's own element types by full or simple name.
        static VisualElement Create(XElement x, AttributeBag bag, CreationContext cc)
        {
            var type = FindType(x.Name);
            if (type == null)
            {
                Debug.LogWarning($"UXML: unknown element <{x.Name.LocalName}>, made a VisualElement");
                type = typeof(VisualElement);
            }
            var factoryType = type.GetNestedType("UxmlFactory", BindingFlags.Public | BindingFlags.NonPublic);
            if (factoryType != null && type != typeof(VisualElement) && typeof(IUxmlFactory).IsAssignableFrom(factoryType) && !factoryType.ContainsGenericParameters)
            {
                var factory = (IUxmlFactory)Activator.CreateInstance(factoryType, true);
                if (factory.uxmlType == type) return factory.Create(bag, cc);
            }
            var ve = (VisualElement)Activator.CreateInstance(type, true);
            new VisualElement.UxmlTraits().Init(ve, bag, cc);
            if (type.Assembly == typeof(VisualElement).Assembly) ApplyControlAttributes(ve, x);
            return ve;
        }

        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        static Type FindType(XName xname)
        {
            // Unity maps tags through its registered factories; this stub searches all loaded
            // VisualElement types, by full name (the tag's namespace plus the name, then
            // UnityEngine.UIElements) and else by simple name in any namespace, and caches each
            // result, a miss included.
            string local = xname.LocalName;
            string ns = xname.NamespaceName;
            string key = ns + "|" + local;
            if (typeCache.TryGetValue(key, out var cached)) return cached;
            var names = new List<string>();
            if (local.Contains('.')) names.Add(local);
            else
            {
                if (!string.IsNullOrEmpty(ns) && !ns.Contains("/")) names.Add(ns + "." + local);
                names.Add("UnityEngine.UIElements." + local);
            }
            string simple = local.Substring(local.LastIndexOf('.') + 1);
            var all = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .Where(t => typeof(VisualElement).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters).ToList();
            var found = names.Select(n => all.FirstOrDefault(t => t.FullName == n)).FirstOrDefault(t => t != null)
                        ?? all.FirstOrDefault(t => t.Name == simple);
            return typeCache[key] = found;
        }

        // Attributes of the built-in controls (text, label, value, low-value, choices, ...) go to the property of that name.
        static void ApplyControlAttributes(VisualElement ve, XElement x)
        {
            // Unity sets control attributes through each control's UxmlTraits; here, only for
            // types in VisualElement's assembly, each other attribute goes to the writable
            // property of the camel-cased name (low-value to lowValue, readonly to isReadOnly),
            // with value and index set last; a missing property or an unparsable value leaves it
            // unset.
            var skip = new[] { "name", "class", "style", "tooltip", "view-data-key", "picking-mode", "focusable", "tabindex", "binding-path", "template" };
            var attrs = x.Attributes().Where(a => !a.IsNamespaceDeclaration && !skip.Contains(a.Name.LocalName))
                .OrderBy(a => a.Name.LocalName == "value" || a.Name.LocalName == "index" ? 1 : 0);
            foreach (var a in attrs)
            {
                string prop = a.Name.LocalName == "readonly" ? "isReadOnly" : a.Name.LocalName == "password" ? "isPasswordField"
                    : string.Concat(a.Name.LocalName.Split('-').Select((s, i) => i == 0 || s.Length == 0 ? s : char.ToUpperInvariant(s[0]) + s.Substring(1)));
                var p = ve.GetType().GetProperties().FirstOrDefault(pi => pi.Name == prop && pi.CanWrite);
                if (p == null) continue;
                var value = Convert(a.Value, p.PropertyType);
                if (value != null) p.SetValue(ve, value);
            }
        }

        static object Convert(string s, Type t)
        {
            var inv = CultureInfo.InvariantCulture;
            if (t == typeof(string)) return s;
            if (t == typeof(bool)) return bool.TryParse(s, out var b) ? b : (object)null;
            if (t == typeof(int)) return int.TryParse(s, NumberStyles.Integer, inv, out var i) ? i : (object)null;
            if (t == typeof(float)) return float.TryParse(s, NumberStyles.Float, inv, out var f) ? f : (object)null;
            if (t == typeof(double)) return double.TryParse(s, NumberStyles.Float, inv, out var d) ? d : (object)null;
            if (t == typeof(char)) return s.Length > 0 ? s[0] : (object)null;
            if (t.IsEnum) return Enum.GetNames(t).Where(n => string.Equals(n, s.Replace("-", ""), StringComparison.OrdinalIgnoreCase)).Select(n => Enum.Parse(t, n)).FirstOrDefault();
            if (t.IsAssignableFrom(typeof(List<string>))) return s.Split(',').Select(c => c.Trim()).ToList();
            return null;
        }

        class AttributeBag : IUxmlAttributes
        {
            readonly XElement x;
            public AttributeBag(XElement x) { this.x = x; }
            public bool TryGetAttributeValue(string attributeName, out string value)
            {
                value = x.Attribute(attributeName)?.Value;
                return value != null;
            }
        }
    }
}
