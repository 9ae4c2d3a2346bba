// Stand-in for Unity's UnityEngine.Resources (engine core): objects registered in code, then files under Resources.Roots.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
    public static class Resources
    {
        public static readonly List<string> Roots = new List<string>();
        static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Func<string, Type, Object>> s_Loaders = new Dictionary<string, Func<string, Type, Object>>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<(string, Type), Object> s_Cache = new Dictionary<(string, Type), Object>();
        /// <summary>
        /// .fnt is absent here, though Unity also loads it as a TextAsset.
        /// </summary>
        static readonly string[] TextExtensions = { ".txt", ".xml", ".json", ".bytes", ".csv", ".html", ".htm", ".yaml" };
        static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg" };

        static string Norm(string path) => (path ?? "").Replace('\\', '/').Trim('/');

        // Code-built assets (prefabs); a GameObject registered here is taken out of the scene.
        public static void Register(string path, Object obj)
        {
            s_Registered[Norm(path)] = obj;
            if (obj is GameObject go) go.MarkAsset();
        }
        public static void AddLoader(string extension, Func<string, Type, Object> loader) => s_Loaders[extension.StartsWith(".") ? extension : "." + extension] = loader;
        internal static void ClearRegistered() { s_Registered.Clear(); s_Cache.Clear(); }

        static Object Fit(Object o, Type type)
        {
            if (o == null) return null;
            if (type.IsInstanceOfType(o)) return o;
            // A GameObject asked for as a component or interface type yields that component, or
            // null when it has none.
            if (o is GameObject g && (typeof(Component).IsAssignableFrom(type) || type.IsInterface)) return g.GetComponent(type);
            return null;
        }

        static Object LoadFile(string file, Type type)
        {
            var key = (Path.GetFullPath(file), type);
            if (s_Cache.TryGetValue(key, out var cached) && cached) return cached;
            string ext = Path.GetExtension(file).ToLowerInvariant();
            string name = Path.GetFileNameWithoutExtension(file);
            Object o = null;
            if (s_Loaders.TryGetValue(ext, out var loader)) o = loader(file, type);
            else if (TextExtensions.Contains(ext) && type.IsAssignableFrom(typeof(TextAsset))) o = new TextAsset(File.ReadAllBytes(file), name);
            else if (ImageExtensions.Contains(ext))
            {
                // An image loads with the header's size and white pixels, not the file's colors,
                // because LoadImage here does not decode.
                var tex = new Texture2D(2, 2) { name = name };
                tex.LoadImage(File.ReadAllBytes(file));
                if (type == typeof(Sprite)) o = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                else if (type.IsAssignableFrom(typeof(Texture2D))) o = tex;
            }
            o = Fit(o, type);
            if (o != null) { if (string.IsNullOrEmpty(o.name)) o.name = name; s_Cache[key] = o; }
            return o;
        }

        static IEnumerable<string> Files(string path)
        {
            string dir = Path.GetDirectoryName(path) ?? "", file = Path.GetFileName(path);
            foreach (var root in Roots)
            {
                var d = Path.Combine(root, dir);
                if (!Directory.Exists(d)) continue;
                foreach (var f in Directory.GetFiles(d).OrderBy(x => x, StringComparer.Ordinal))
                    if (!f.EndsWith(".meta") && string.Equals(Path.GetFileNameWithoutExtension(f), file, StringComparison.OrdinalIgnoreCase)) yield return f;
            }
        }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            path = Norm(path);
            if (s_Registered.TryGetValue(path, out var reg) && Fit(reg, systemTypeInstance) is Object r && r) return r;
            foreach (var f in Files(path)) if (LoadFile(f, systemTypeInstance) is Object o) return o;
            return null;
        }
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            path = Norm(path);
            var result = new List<Object>();
            foreach (var kv in s_Registered)
                if ((path == "" || kv.Key.Equals(path, StringComparison.OrdinalIgnoreCase) || kv.Key.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase))
                    && Fit(kv.Value, systemTypeInstance) is Object o && o) result.Add(o);
            foreach (var root in Roots)
            {
                var d = Path.Combine(root, path);
                if (Directory.Exists(d))
                {
                    foreach (var f in Directory.GetFiles(d, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta")).OrderBy(x => x, StringComparer.Ordinal))
                        if (LoadFile(f, systemTypeInstance) is Object o) result.Add(o);
                }
            }
            if (result.Count == 0 && Load(path, systemTypeInstance) is Object single) result.Add(single);
            return result.ToArray();
        }

    }
}
