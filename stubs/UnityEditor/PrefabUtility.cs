// Stand-in for Unity's UnityEditor.PrefabUtility: a prefab asset is a GameObject stored in the AssetDatabase
// stand-in at a `.prefab` path.
using UnityEngine;

namespace UnityEditor
{
    public static class PrefabUtility
    {
        static string PrefabPath(UnityEngine.Object o)
        {
            var go = o as GameObject ?? (o as Component)?.gameObject;
            if (go == null) return "";
            string path = AssetDatabase.GetAssetPath(go.transform.root.gameObject);
            return path.EndsWith(".prefab") ? path : "";
        }

        public static bool IsPartOfPrefabAsset(UnityEngine.Object componentOrGameObject) => PrefabPath(componentOrGameObject).Length > 0;

        public static string GetPrefabAssetPathOfNearestInstanceRoot(UnityEngine.Object instanceComponentOrGameObject) =>
            PrefabPath(instanceComponentOrGameObject);
    }
}
