// Part of the engine stand-in: the scene's object registry (roots in order, hierarchy walks, Find).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    internal static class Registry
    {
        // Root GameObjects of the loaded scenes, in hierarchy order.
        internal static readonly List<GameObject> Roots = new List<GameObject>();
        // Live objects that are not GameObjects or components (ScriptableObjects), for FindObjectOfType.
        internal static readonly List<Object> Others = new List<Object>();

        internal static void SetRoot(GameObject go, bool isRoot)
        {
            if (isRoot && !go.m_IsAsset && !go.m_Destroyed) { if (!Roots.Contains(go)) Roots.Add(go); }
            else Roots.Remove(go);
        }
        internal static int RootIndex(GameObject go) => Roots.IndexOf(go);
        internal static void SetRootIndex(GameObject go, int index)
        {
            if (!Roots.Remove(go)) return;
            Roots.Insert(Math.Max(0, Math.Min(index, Roots.Count)), go);
        }

        // Every GameObject of the scene, depth first, in hierarchy order.
        internal static List<GameObject> AllGameObjects(bool includeInactive)
        {
            var list = new List<GameObject>();
            foreach (var r in Roots.ToArray()) Walk(r, includeInactive, list);
            return list;
        }
        static void Walk(GameObject g, bool includeInactive, List<GameObject> list)
        {
            if (g.m_Destroyed || (!includeInactive && !g.m_ActiveSelf)) return;
            list.Add(g);
            foreach (var c in g.m_Transform.m_Children) Walk(c.m_GameObject, includeInactive, list);
        }
        internal static List<GameObject> ActiveGameObjects() => AllGameObjects(false);

        internal static IEnumerable<Object> Find(Type type, bool includeInactive)
        {
            var gos = AllGameObjects(includeInactive);
            if (type.IsAssignableFrom(typeof(GameObject)))
                foreach (var g in gos) yield return g;
            if (type.IsInterface || typeof(Component).IsAssignableFrom(type) || type.IsAssignableFrom(typeof(Component)))
                foreach (var g in gos)
                    foreach (var c in g.m_Components.ToArray())
                        if (type.IsInstanceOfType(c) && !c.m_Destroyed) yield return c;
            foreach (var o in Others.ToArray())
                if (type.IsInstanceOfType(o) && !o.m_Destroyed) yield return o;
        }

        static string PathOf(GameObject g) => g.m_Transform.m_Parent == null ? "/" + g.name : PathOf(g.m_Transform.m_Parent.m_GameObject) + "/" + g.name;

        // GameObject.Find: an active object by name, or by a path ("a/b", "/root/a") matching the end of its path.
        internal static GameObject FindByPath(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            var all = ActiveGameObjects();
            if (!name.Contains("/")) return all.FirstOrDefault(g => g.name == name);
            if (name.StartsWith("/")) return all.FirstOrDefault(g => PathOf(g) == name);
            return all.FirstOrDefault(g => PathOf(g).EndsWith("/" + name));
        }
    }
}
