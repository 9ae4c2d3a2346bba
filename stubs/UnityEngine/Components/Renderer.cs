// Stand-in for Unity's UnityEngine.Renderer family, MeshFilter and Light (engine core): they hold materials and settings, draw nothing.
using System;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        bool[] m_Instanced = new bool[0];
        /// <summary>
        /// Unity's isVisible is true only while some camera sees the renderer; this stub returns
        /// enabled and active-in-hierarchy, with no camera check.
        /// </summary>
        public bool enabled { get; set; } = true;
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public int rendererPriority { get; set; }
        public bool forceRenderingOff { get; set; }

        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set { m_Materials = (Material[])(value ?? new Material[0]).Clone(); m_Instanced = new bool[m_Materials.Length]; } }
        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { if (m_Materials.Length == 0) sharedMaterials = new[] { value }; else { m_Materials[0] = value; m_Instanced[0] = false; } }
        }
        // Reading material(s) gives this renderer its own copies, as in Unity.
        Material Instance(int i)
        {
            if (!m_Instanced[i] && m_Materials[i] != null) { m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" }; m_Instanced[i] = true; }
            return m_Materials[i];
        }
        public Material material
        {
            get => m_Materials.Length > 0 ? Instance(0) : null;
            set { sharedMaterial = value; if (m_Instanced.Length > 0) m_Instanced[0] = true; }
        }
        public Material[] materials
        {
            get { for (int i = 0; i < m_Materials.Length; i++) Instance(i); return (Material[])m_Materials.Clone(); }
            set { sharedMaterials = value; for (int i = 0; i < m_Instanced.Length; i++) m_Instanced[i] = true; }
        }
        /// <summary>
        /// Only a MeshFilter's mesh is used here, so a SkinnedMeshRenderer's own sharedMesh does
        /// not count, unlike Unity. Without a MeshFilter mesh the box has zero size at the object's
        /// position.
        /// </summary>
        public virtual Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                var t = transform;
                if (mesh == null) return new Bounds(t.position, Vector3.zero);
                var b = new Bounds(t.TransformPoint(mesh.bounds.min), Vector3.zero);
                var mn = mesh.bounds.min; var mx = mesh.bounds.max;
                for (int i = 0; i < 8; i++) b.Encapsulate(t.TransformPoint(new Vector3((i & 1) == 0 ? mn.x : mx.x, (i & 2) == 0 ? mn.y : mx.y, (i & 4) == 0 ? mn.z : mx.z)));
                return b;
            }
        }
        public Bounds localBounds => GetComponent<MeshFilter>()?.sharedMesh?.bounds ?? new Bounds();
        public void GetSharedMaterials(System.Collections.Generic.List<Material> m) { m.Clear(); m.AddRange(m_Materials); }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }
    public class LineRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        /// <summary>
        /// Unity gives this filter its own copy of the shared mesh on first read. This stub hands
        /// back the same mesh and makes a new one only when none is set.
        /// </summary>
        public Mesh mesh { get => m_Mesh ??= new Mesh(); set => m_Mesh = value; }
    }

    public enum LightType { Spot, Directional, Point, Area, Rectangle = 3, Disc }
    public enum LightShadows { None, Hard, Soft }
    public enum LightRenderMode { Auto, ForcePixel, ForceVertex }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float bounceIntensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
        public float shadowBias { get; set; } = 0.05f;
        public int cullingMask { get; set; } = -1;
        public LightRenderMode renderMode { get; set; }
        public float colorTemperature { get; set; } = 6570f;
        public Texture cookie { get; set; }
    }

    public enum FogMode { Linear = 1, Exponential, ExponentialSquared }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
        public static Color ambientLight { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
        public static Color ambientSkyColor { get => ambientLight; set => ambientLight = value; }
        public static Color ambientEquatorColor { get; set; } = new Color(0.114f, 0.125f, 0.133f, 1f);
        public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f, 1f);
        public static float ambientIntensity { get; set; } = 1f;
        public static Color subtractiveShadowColor { get; set; } = new Color(0.42f, 0.478f, 0.627f, 1f);
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = Color.gray;
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static DefaultReflectionMode defaultReflectionMode { get; set; }
        public static Cubemap customReflection { get; set; }
        public static Texture customReflectionTexture { get; set; }
        public static float reflectionIntensity { get; set; } = 1f;
        public static Light sun { get; set; }
    }

    public static class DynamicGI
    {
        // Lighting is not computed: nothing to refresh.
        public static void UpdateEnvironment() { }
    }

    public sealed class Cubemap : Texture
    {
        /// <summary>
        /// The format and mipChain arguments are ignored here, unlike Unity. Only the size is kept,
        /// with height set to width.
        /// </summary>
        public Cubemap(int width, TextureFormat format, bool mipChain) { this.width = width; height = width; }
    }
}
