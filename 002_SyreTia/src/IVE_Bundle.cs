/*
 * Wraps a GameObject with the asset path of its nearest prefab instance root, read once at
 * construction; Fullname drops ".prefab", so "Assets/Chair.prefab" gives "Assets/Chair".
 */
using System;
using UnityEditor;
using UnityEngine;



namespace SyreTia
{
    class IVE_Bundle
    {
        private GameObject gameObject;
        private string path;

        public IVE_Bundle(GameObject go)
        {
            gameObject = go;
            path = PrefabUtility.GetPrefabAssetPathOfNearestInstanceRoot(go);
        }

        public string Path() { return path; }
        public string Name() { return gameObject.name.ToLower(); }


        public string Fullname() { return path.Replace(".prefab", ""); }
        public GameObject GameObject() { return gameObject; }
    }
}
