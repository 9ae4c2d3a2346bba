// Stand-in for Unity's UnityEngine.Physics, colliders, Rigidbody, RaycastHit and LayerMask (engine core): ray casts against collider boxes and spheres.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider?.transform;
        public Rigidbody rigidbody => collider?.attachedRigidbody;
        /// <summary>
        /// Always zero, whereas Unity returns the UV coordinate at the hit point for mesh
        /// colliders.
        /// </summary>
        public Vector2 textureCoord => Vector2.zero;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        // The collider's shape as a box in its local space (spheres override the test).
        internal virtual Bounds LocalBox => new Bounds(Vector3.zero, Vector3.zero);
        public Bounds bounds
        {
            get
            {
                var lb = LocalBox; var t = transform;
                var b = new Bounds(t.TransformPoint(lb.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(t.TransformPoint(lb.center + Vector3.Scale(lb.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return b;
            }
        }
        internal virtual bool Hit(Ray ray, float max, out RaycastHit hit)
        {
            hit = default;
            var t = transform;
            var o = t.InverseTransformPoint(ray.origin);
            var d = t.InverseTransformDirection(ray.direction);
            var s = t.lossyScale;
            d = new Vector3(s.x == 0 ? 0 : d.x / s.x, s.y == 0 ? 0 : d.y / s.y, s.z == 0 ? 0 : d.z / s.z);
            if (!LocalBox.IntersectRay(new Ray(o, d), out _)) return false;
            // distance along the normalized local ray, back to world space
            var dn = d.normalized;
            LocalBox.IntersectRay(new Ray(o, dn), out float ld);
            var wp = t.TransformPoint(o + dn * ld);
            float dist = Vector3.Distance(ray.origin, wp);
            if (dist > max) return false;
            var lp = o + dn * ld - LocalBox.center; var e = LocalBox.extents;
            Vector3 n = Vector3.zero; float best = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float diff = Math.Abs(Math.Abs(lp[i]) - e[i]);
                if (diff < best) { best = diff; n = Vector3.zero; n[i] = Math.Sign(lp[i]); }
            }
            hit = new RaycastHit { point = wp, distance = dist, normal = t.TransformDirection(n).normalized, collider = this };
            return true;
        }
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Hit(ray, maxDistance, out hitInfo) | false;
        /// <summary>
        /// Clamps to the axis-aligned world bounds, whereas Unity finds the nearest point on the
        /// collider's real shape. A sphere's result can therefore lie on a box corner outside the
        /// sphere.
        /// </summary>
        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBox => new Bounds(center, size);
    }
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Bounds LocalBox => new Bounds(center, Vector3.one * radius * 2f);
        internal override bool Hit(Ray ray, float max, out RaycastHit hit)
        {
            hit = default;
            var s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            var c = transform.TransformPoint(center);
            var oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction), q = oc.sqrMagnitude - r * r, disc = b * b - q;
            if (disc < 0) return false;
            float dist = -b - (float)Math.Sqrt(disc);
            if (dist < 0) dist = -b + (float)Math.Sqrt(disc);
            if (dist < 0 || dist > max) return false;
            var p = ray.GetPoint(dist);
            hit = new RaycastHit { point = p, distance = dist, normal = (p - c).normalized, collider = this };
            return true;
        }
    }
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
        /// <summary>
        /// Ray tests use the mesh's bounding box rather than its triangles, unlike Unity. A ray
        /// that passes through an empty part of the box still counts as a hit, and the convex flag
        /// makes no difference.
        /// </summary>
        internal override Bounds LocalBox
        {
            get
            {
                var m = sharedMesh ?? GetComponent<MeshFilter>()?.sharedMesh;
                if (m == null) return new Bounds(Vector3.zero, Vector3.zero);
                if (m.bounds.size == Vector3.zero && m.vertexCount > 0) m.RecalculateBounds();
                return m.bounds;
            }
        }
    }
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public float mass { get; set; } = 1f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        public const int IgnoreRaycastLayer = 4;
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        public static bool queriesHitTriggers { get; set; } = true;

        static IEnumerable<RaycastHit> Hits(Ray ray, float max, int mask, QueryTriggerInteraction q)
        {
            foreach (var g in Registry.ActiveGameObjects())
            {
                if ((mask & (1 << g.layer)) == 0) continue;
                foreach (var c in g.m_Components.OfType<Collider>())
                {
                    if (!c.enabled) continue;
                    if (c.isTrigger && (q == QueryTriggerInteraction.Ignore || (q == QueryTriggerInteraction.UseGlobal && !queriesHitTriggers))) continue;
                    if (c.Hit(ray, max, out var h)) yield return h;
                }
            }
        }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Hits(ray, maxDistance, layerMask, q).OrderBy(h => h.distance).ToArray();
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            RaycastAll(new Ray(origin, direction), maxDistance, layerMask);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var all = RaycastAll(ray, maxDistance, layerMask, q);
            hitInfo = all.FirstOrDefault();
            return all.Length > 0;
        }
        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) => Raycast(ray, out _, maxDistance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(new Ray(origin, direction), out _, maxDistance, layerMask);
    }

    [Serializable]
    public struct LayerMask
    {
        // The project's layer table: Unity's built-in layers, then the project's own.
        static readonly string[] s_Names = BuildNames();
        static string[] BuildNames()
        {
            var n = new string[32];
            n[0] = "Default"; n[1] = "TransparentFX"; n[2] = "Ignore Raycast"; n[4] = "Water"; n[5] = "UI";
            n[8] = "IVE_Item"; n[9] = "BelneTec"; n[10] = "IVE_Spline";
            return n;
        }
        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask m) => m.m_Mask;
        public static implicit operator LayerMask(int i) => new LayerMask { m_Mask = i };
        public static int NameToLayer(string layerName) => Array.IndexOf(s_Names, layerName);
        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? s_Names[layer] ?? "" : "";
        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }
}
