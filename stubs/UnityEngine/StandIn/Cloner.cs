// Part of the engine stand-in: Instantiate, copying an object tree and the fields that Unity would copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    internal static class Cloner
    {
        sealed class Map : Dictionary<object, object> { public Map() : base(ReferenceEqualityComparer.Instance) { } }

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? pos, Quaternion? rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Map();
            if (original is GameObject || original is Component)
            {
                var src = original as GameObject ?? ((Component)original).gameObject;
                var root = Shell(src, map);
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component c) CopyFields(c, pair.Value, map);
                var rt = root.m_Transform;
                if (parent != null)
                {
                    rt.m_Parent = parent;
                    parent.m_Children.Add(rt);
                    if (parent.gameObject.m_IsAsset) root.MarkAsset();
                    if (worldSpace && pos == null) { rt.rotation = src.transform.rotation; rt.position = src.transform.position; }
                }
                else Registry.SetRoot(root, true);
                if (pos != null) { rt.position = pos.Value; rt.rotation = rot.Value; }
                root.m_Name = src.name + "(Clone)";
                if (root.activeInHierarchy && !root.m_IsAsset)
                    foreach (var g in root.SelfAndDescendants(false).ToArray())
                        foreach (var c in g.m_Components.ToArray()) Lifecycle.Activate(c);
                return (Object)map[original];
            }
            var o = (Object)NewInstance(original.GetType());
            map[original] = o;
            CopyFields(original, o, map);
            o.m_Name = original.name + "(Clone)";
            if (o is ScriptableObject) { Registry.Others.Add(o); Lifecycle.Call(o, "Awake"); Lifecycle.Call(o, "OnEnable"); }
            return o;
        }

        // New GameObjects and components for the tree, linked, fields not yet copied.
        static GameObject Shell(GameObject src, Map map)
        {
            var g = new GameObject(src.m_Name, false)
            {
                m_Tag = src.m_Tag, m_Layer = src.m_Layer, m_ActiveSelf = src.m_ActiveSelf, hideFlags = src.hideFlags, isStatic = src.isStatic
            };
            map[src] = g;
            foreach (var c in src.m_Components)
            {
                var n = (Component)NewInstance(c.GetType());
                n.m_GameObject = g;
                g.m_Components.Add(n);
                map[c] = n;
                if (c is Transform) g.m_Transform = (Transform)n;
            }
            foreach (var child in src.m_Transform.m_Children)
            {
                var cg = Shell(child.m_GameObject, map);
                cg.m_Transform.m_Parent = g.m_Transform;
                g.m_Transform.m_Children.Add(cg.m_Transform);
            }
            return g;
        }

        static object NewInstance(Type t)
        {
            if (t.IsValueType) return RuntimeHelpers.GetUninitializedObject(t);
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
        }

        static readonly string[] StandInAssemblies = { "UnityEngine", "UnityEditor", "TMPro", "ThirdParty" };
        // Stand-in types keep all their state in fields: copy all of them. The project's own types: what Unity serializes.
        static bool IsStandIn(Type t)
        {
            var n = t.Assembly.GetName().Name;
            return StandInAssemblies.Any(a => n == a || n.StartsWith(a + "."));
        }
        static bool Copies(FieldInfo f)
        {
            if (f.IsStatic || f.IsLiteral || f.IsNotSerialized) return false;
            if (IsStandIn(f.DeclaringType)) return true;
            return !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true))
                && Serializable(f.FieldType, true);
        }
        static bool Serializable(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (allowCollection && t.IsArray && t.GetArrayRank() == 1) return Serializable(t.GetElementType(), false);
            if (allowCollection && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0], false);
            if (t.Assembly == typeof(Object).Assembly && t.IsValueType) return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t);
        }

        static void CopyFields(object src, object dst, Map map)
        {
            for (var t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Copies(f)) f.SetValue(dst, CopyValue(f.GetValue(src), map));
        }

        static object CopyValue(object v, Map map)
        {
            if (v == null) return null;
            if (map.TryGetValue(v, out var mapped)) return mapped;
            var t = v.GetType();
            if (v is Object || t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
            if (v is Delegate d) return Rebind(d, map);
            if (v is Array a)
            {
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = n;
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                map[v] = n;
                foreach (var e in (IList)v) n.Add(CopyValue(e, map));
                return n;
            }
            if (t.Assembly == typeof(object).Assembly || t.Assembly == typeof(Object).Assembly && t.IsValueType) return v;
            if (t.IsDefined(typeof(SerializableAttribute), false))
            {
                var n = NewInstance(t);
                // This stub maps plain Serializable objects by reference, so two fields that share
                // one object also share its copy, while Unity's default serialization gives each
                // field its own copy unless the field is marked SerializeReference.
                if (!t.IsValueType) map[v] = n;
                CopyFields(v, n, map);
                return n;
            }
            return v;
        }

        // A listener whose target is in the copied tree is bound to the copy, as Unity does with persistent calls.
        static Delegate Rebind(Delegate d, Map map)
        {
            Delegate result = null;
            foreach (var part in d.GetInvocationList())
            {
                var p = part;
                if (part.Target != null && map.TryGetValue(part.Target, out var nt))
                    p = Delegate.CreateDelegate(part.GetType(), nt, part.Method, false) ?? part;
                result = Delegate.Combine(result, p);
            }
            return result;
        }
    }
}
