// Stand-in for Unity's UnityEditor.BuildPipeline, BuildAssetBundleOptions and BuildTarget: writes each named
// bundle as a stand-in bundle file (the asset names, one a line) with a `.manifest` text file beside it.
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityStandIn;

namespace UnityEditor
{
    [Flags]
    public enum BuildAssetBundleOptions { None = 0, UncompressedAssetBundle = 1, ChunkBasedCompression = 256 }

    public enum BuildTarget { StandaloneOSX = 2, StandaloneWindows = 5, StandaloneWindows64 = 19, StandaloneLinux64 = 24 }

    public static class BuildPipeline
    {
        const string Header = "UnityStandIn AssetBundle";

        public static void BuildAssetBundles(string outputPath, BuildAssetBundleOptions options, BuildTarget targetPlatform)
        {
            Directory.CreateDirectory(outputPath);
            var bundles = AssetImporter.Named()
                .GroupBy(i => i.assetBundleName + (string.IsNullOrEmpty(i.assetBundleVariant) ? "" : "." + i.assetBundleVariant))
                .OrderBy(g => g.Key).ToList();
            foreach (var b in bundles)
            {
                var names = b.Select(i => AssetName(i.assetPath)).ToList();
                File.WriteAllText(Path.Combine(outputPath, b.Key), Header + "\n" + string.Join("\n", names) + "\n");
                var manifest = new StringBuilder("ManifestFileVersion: 0\nAssetBundleName: " + b.Key + "\nBuildTarget: " + targetPlatform + "\nAssets:\n");
                foreach (var i in b) manifest.Append("- ").Append(i.assetPath).Append('\n');
                File.WriteAllText(Path.Combine(outputPath, b.Key + ".manifest"), manifest.ToString());
                Runtime.Log("BuildPipeline: bundle " + b.Key + " (" + string.Join(", ", names) + ")");
            }
            // The output folder's own bundle lists the bundles built, as Unity's manifest bundle does.
            string folder = Path.GetFileName(Path.GetFullPath(outputPath).TrimEnd(Path.DirectorySeparatorChar));
            File.WriteAllText(Path.Combine(outputPath, folder), Header + "\nAssetBundleManifest\n");
            File.WriteAllText(Path.Combine(outputPath, folder + ".manifest"),
                "ManifestFileVersion: 0\nAssetBundleManifest:\n" + string.Concat(bundles.Select(b => "  - " + b.Key + "\n")));
        }

        // The asset's object name, or its file name when no object is known for the path.
        static string AssetName(string path)
        {
            var o = AssetDatabase.LoadAssetAtPath<UnityEngine.Object>(path);
            return (object)o != null ? o.name : Path.GetFileNameWithoutExtension(path);
        }
    }
}
