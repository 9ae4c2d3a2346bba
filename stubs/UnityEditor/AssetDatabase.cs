// Stand-in for Unity's UnityEditor.AssetDatabase: project assets kept as path -> object (created in code by the
// start or found as files under ./Assets), each with a GUID.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEditor
{
    public static class AssetDatabase
    {
        static readonly Dictionary<string, UnityEngine.Object> assets = new Dictionary<string, UnityEngine.Object>();
        static readonly Dictionary<string, string> guids = new Dictionary<string, string>(); // guid -> path

        static string Add(string path)
        {
            path = path.Replace('\\', '/');
            if (!guids.ContainsValue(path)) guids[Guid.NewGuid().ToString("N")] = path;
            return path;
        }

        internal static void Clear()
        {
            assets.Clear();
            guids.Clear();
            AssetImporter.Clear();
            EditorUtility.Forget();
        }

        public static void CreateAsset(UnityEngine.Object asset, string path)
        {
            path = Add(path);
            assets[path] = asset;
            EditorUtility.Remember(asset);
        }

        public static string GetAssetPath(UnityEngine.Object asset) =>
            assets.FirstOrDefault(a => (object)a.Value == asset).Key ?? "";

        public static T LoadAssetAtPath<T>(string path) where T : UnityEngine.Object =>
            assets.TryGetValue(path.Replace('\\', '/'), out var o) ? o as T : null;

        internal static bool Contains(string path) => guids.ContainsValue(path.Replace('\\', '/'));

        // Picks up the files under ./Assets that are not known yet (no object for them).
        public static void Refresh()
        {
            if (!Directory.Exists("Assets")) return;
            foreach (var f in Directory.GetFiles("Assets", "*", SearchOption.AllDirectories))
                if (!f.EndsWith(".meta")) Add(f);
        }

        // filter: words the asset's file name must hold, and "t:Type" for the object's type; "" gives all.
        public static string[] FindAssets(string filter)
        {
            var words = (filter ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return guids.Where(g => words.All(w => Matches(g.Value, w))).Select(g => g.Key).ToArray();
        }

        static bool Matches(string path, string word)
        {
            if (word.StartsWith("t:"))
                return assets.TryGetValue(path, out var o) && (object)o != null && o.GetType().Name.Equals(word.Substring(2), StringComparison.OrdinalIgnoreCase);
            return Path.GetFileNameWithoutExtension(path).Contains(word, StringComparison.OrdinalIgnoreCase);
        }

        public static string GUIDToAssetPath(string guid) => guids.TryGetValue(guid, out var p) ? p : "";

        public static void RemoveUnusedAssetBundleNames() { }
    }
}
