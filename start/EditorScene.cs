// The `editor` scene: the 002_SyreTia editor tool (its [InitializeOnLoad] classes, then menu items).
// What the Unity project holds for it: a database DATABASE in the working folder (a bundle of each type, as the
// tool leaves them) and a second database ARCHIVE to browse to (made in a new working folder); three prefab assets, one
// for each type of bundle, and a tree asset (IVE_TreeAsset), all selected as in the Project window. Below are the
// Unity editor's own menu items that the jobs need: Edit/Play, Edit/Select All, Edit/Deselect All, Assets/Open.
using System.IO;
using UnityEditor;
using UnityEngine;
using UnityStandIn;

namespace IveStart
{
    public static partial class Scenes
    {
        static Object[] projectAssets = new Object[0];

        private static void Editor()
        {
            if (!Directory.Exists("ARCHIVE")) // a new working folder (its DATABASE may hold the player's items from example/)
            {
                DbItem("DATABASE", "Scene", "showroom", "The showroom");
                DbItem("DATABASE", "Object3d", "chair", "A chair");
                DbItem("DATABASE", "Animation", "door", "A sliding door");
                DbItem("ARCHIVE", "Object3d", "table", "A table");
            }
            System.Reflection.Assembly ive = typeof(SyreTia.Startup).Assembly;
            EditorRunner.RunInitializeOnLoad(ive, typeof(Scenes).Assembly);

            // Scene bundles lose their root collider (the tool asks first); every prefab has a light, so that none
            // is refused as a scene without one.
            GameObject gallery = Prefab("gallery", "Sun");
            gallery.AddComponent<BoxCollider>();
            var tree = ScriptableObject.CreateInstance(ive.GetType("SyreTia.IVE_TreeAsset"));
            tree.name = "Database";
            AssetDatabase.CreateAsset(tree, "Assets/Database.asset");
            projectAssets = new Object[] { tree, gallery, Prefab("lamp", "Bulb"), Prefab("fan", "Light") };
            Selection.objects = projectAssets;
        }

        // A prefab asset NAME with a child LIGHT holding a Light. Registered with Resources too, which takes it out
        // of the scene and makes the stand-in bundle of that name load back a copy of it.
        static GameObject Prefab(string name, string light)
        {
            var go = new GameObject(name);
            Go(light, go.transform).AddComponent<Light>();
            Resources.Register(name, go);
            AssetDatabase.CreateAsset(go, "Assets/Prefabs/" + name + ".prefab");
            return go;
        }

        // A bundle as the tool leaves it in database DB: TYPE/NAME.xml (written by the tool's own BaseAsset), the
        // bundle NAME and NAME.manifest (as the BuildPipeline stand-in writes them).
        static void DbItem(string db, string type, string name, string description)
        {
            string folder = Path.Combine(db, type);
            Directory.CreateDirectory(folder);
            new SyreTia.BaseAsset { id = name, type = type, descrizione = description }.CreateXml(folder);
            File.WriteAllText(Path.Combine(folder, name), "UnityStandIn AssetBundle\n" + name + "\n");
            File.WriteAllText(Path.Combine(folder, name + ".manifest"), "ManifestFileVersion: 0\nAssetBundleName: " + name + "\n");
        }

        // ---- the Unity editor's own menu items ----

        [MenuItem("Edit/Play")]
        static void Play()
        {
            EditorApplication.isPlaying = !EditorApplication.isPlaying;
            Runtime.Log("play mode " + (EditorApplication.isPlaying ? "on" : "off"));
        }

        [MenuItem("Edit/Select All")]
        static void SelectAll() { Selection.objects = projectAssets; }

        [MenuItem("Edit/Deselect All")]
        static void DeselectAll() { Selection.objects = new Object[0]; }

        // Opens the active selected asset, as a double click in the Project window does.
        [MenuItem("Assets/Open")]
        static void Open()
        {
            if (Selection.activeObject != null) EditorRunner.OpenAsset(Selection.activeObject);
        }
    }
}
