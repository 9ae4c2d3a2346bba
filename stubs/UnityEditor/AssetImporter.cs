// Stand-in for Unity's UnityEditor.AssetImporter: the asset-bundle name and variant set on an asset path.
using System.Collections.Generic;
using System.Linq;

namespace UnityEditor
{
    public class AssetImporter
    {
        static readonly Dictionary<string, AssetImporter> importers = new Dictionary<string, AssetImporter>();

        public string assetPath { get; private set; }
        public string assetBundleName { get; set; } = "";
        public string assetBundleVariant { get; set; } = "";

        // Null for a path that is no asset.
        public static AssetImporter GetAtPath(string path)
        {
            if (string.IsNullOrEmpty(path) || !AssetDatabase.Contains(path)) return null;
            path = path.Replace('\\', '/');
            if (!importers.TryGetValue(path, out var imp)) importers[path] = imp = new AssetImporter { assetPath = path };
            return imp;
        }

        internal static void Clear() => importers.Clear();

        internal static IEnumerable<AssetImporter> Named() => importers.Values.Where(i => !string.IsNullOrEmpty(i.assetBundleName));
    }
}
