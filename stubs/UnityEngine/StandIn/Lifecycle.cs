// Part of the engine stand-in: Unity's script messages (Awake, OnEnable, Start, OnDisable, OnDestroy, SendMessage) and destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    internal static class Lifecycle
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static readonly List<Component> StartQueue = new List<Component>();
        static readonly List<(Object obj, float due)> s_DestroyQueue = new List<(Object, float)>();

        // A message method declared on the type or a base type, any visibility, with argc parameters.
        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            var key = (type, name, argc);
            if (s_Methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && t != typeof(object) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argc && !x.IsGenericMethodDefinition);
            return s_Methods[key] = m;
        }
        internal static bool Has(Object o, string name) => FindMethod(o.GetType(), name, 0) != null;

        // Calls a message on a script; an exception is logged and the frame goes on, as in Unity.
        internal static object Call(Object o, string name)
        {
            var m = FindMethod(o.GetType(), name, 0);
            return m == null ? null : Invoke(o, m, null);
        }
        internal static object Invoke(Object o, MethodInfo m, object[] args)
        {
            try { return m.Invoke(o, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }
        internal static bool Send(Component c, string name, object value)
        {
            var m = value != null ? FindMethod(c.GetType(), name, 1) ?? FindMethod(c.GetType(), name, 0) : FindMethod(c.GetType(), name, 0) ?? FindMethod(c.GetType(), name, 1);
            if (m == null) return false;
            Invoke(c, m, m.GetParameters().Length == 1 ? new[] { value } : null);
            return true;
        }

        static bool IsEnabled(Component c) => !(c is Behaviour b) || b.m_Enabled;
        internal static bool IsLive(Component c) => !c.m_Destroyed && c.m_GameObject != null && !c.m_GameObject.m_IsAsset && c.m_GameObject.activeInHierarchy && IsEnabled(c);

        // While a scene is being built, Awake and OnEnable wait until it is complete, as in Unity's scene load.
        internal static int DeferDepth;
        internal static void ActivateAll()
        {
            foreach (var g in Registry.ActiveGameObjects())
                foreach (var c in g.m_Components.ToArray())
                    if (g.activeInHierarchy) Activate(c);
        }

        // The component's object became active (or it was added to an active object, or enabled).
        internal static void Activate(Component c)
        {
            if (c.m_Destroyed || c.m_GameObject.m_IsAsset || DeferDepth > 0) return;
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                Call(c, "Awake");
                if (c.m_Destroyed || !c.m_GameObject.activeInHierarchy) return;
            }
            if (IsEnabled(c) && !c.m_EnableCalled)
            {
                c.m_EnableCalled = true;
                Call(c, "OnEnable");
                if (!c.m_Started && !StartQueue.Contains(c)) StartQueue.Add(c);
            }
        }
        internal static void Deactivate(Component c)
        {
            if (!c.m_EnableCalled) return;
            c.m_EnableCalled = false;
            Call(c, "OnDisable");
        }

        // SetActive / SetParent changed whether the object is active in the hierarchy.
        internal static void ActivityChanged(GameObject go, bool wasActive)
        {
            if (go.m_IsAsset || go.m_Destroyed) return;
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            var gos = new List<GameObject> { go };
            foreach (var c in go.m_Transform.m_Children.ToArray()) Collect(c.m_GameObject, gos);
            foreach (var g in gos)
                foreach (var c in g.m_Components.ToArray())
                {
                    if (now) Activate(c);
                    else { Deactivate(c); if (c is MonoBehaviour mb) Scheduler.Stop(co => co.m_Owner == mb); }
                }
        }
        static void Collect(GameObject g, List<GameObject> list)
        {
            if (!g.m_ActiveSelf) return;
            list.Add(g);
            foreach (var c in g.m_Transform.m_Children.ToArray()) Collect(c.m_GameObject, list);
        }

        // Frame step: Start for scripts enabled since the last frame.
        internal static void RunStarts()
        {
            var batch = StartQueue.ToArray();
            StartQueue.Clear();
            foreach (var c in batch)
            {
                if (c.m_Started || !IsLive(c)) continue;
                c.m_Started = true;
                if (Call(c, "Start") is IEnumerator e && c is MonoBehaviour mb && mb.gameObject.activeInHierarchy) Scheduler.Start(mb, e, "Start");
            }
        }

        // ---- destruction ----
        internal static void QueueDestroy(Object obj, float delay) => s_DestroyQueue.Add((obj, Time.time + Math.Max(0f, delay)));
        internal static void FlushDestroyed(bool all)
        {
            for (int i = 0; i < s_DestroyQueue.Count; i++)
            {
                var (obj, due) = s_DestroyQueue[i];
                if (!all && due > Time.time) continue;
                s_DestroyQueue.RemoveAt(i--);
                DestroyNow(obj);
            }
        }
        internal static void ClearQueues() { s_DestroyQueue.Clear(); StartQueue.Clear(); }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.m_Destroyed || obj.m_Destroying) return;
            obj.m_Destroying = true;
            switch (obj)
            {
                case GameObject go:
                    var t = go.m_Transform;
                    if (go.activeInHierarchy && !go.m_IsAsset)
                    {
                        go.m_ActiveSelf = false;
                        ActivityChanged(go, true);
                        go.m_ActiveSelf = true;
                    }
                    DestroyTree(go);
                    t.m_Parent?.m_Children.Remove(t);
                    Registry.SetRoot(go, false);
                    break;
                case Transform tr:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c.m_GameObject != null && c.m_GameObject.activeInHierarchy) Deactivate(c);
                    if (c is MonoBehaviour mb) { Scheduler.Stop(co => co.m_Owner == mb); Scheduler.CancelInvoke(mb, null); }
                    if (c.m_Awoken) Call(c, "OnDestroy");
                    c.m_Destroyed = true;
                    c.m_GameObject?.m_Components.Remove(c);
                    break;
                default:
                    if (obj is ScriptableObject) { Call(obj, "OnDisable"); Call(obj, "OnDestroy"); }
                    obj.m_Destroyed = true;
                    Registry.Others.Remove(obj);
                    break;
            }
        }
        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb) { Scheduler.Stop(co => co.m_Owner == mb); Scheduler.CancelInvoke(mb, null); }
                if (c.m_Awoken && !(c is Transform)) Call(c, "OnDestroy");
            }
            foreach (var child in go.m_Transform.m_Children.ToArray()) DestroyTree(child.m_GameObject);
            foreach (var c in go.m_Components) c.m_Destroyed = true;
            go.m_Destroyed = true;
        }
    }
}
