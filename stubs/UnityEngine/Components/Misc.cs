// Stand-in for Unity's Plane, LightingSettings, AssetBundle, ScreenCapture, GL and Graphics (engine core).
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityStandIn;

namespace UnityEngine
{
    public struct Plane
    {
        Vector3 m_Normal;
        float m_Distance;
        public Plane(Vector3 inNormal, Vector3 inPoint) { m_Normal = inNormal.normalized; m_Distance = -Vector3.Dot(m_Normal, inPoint); }
        public Plane(Vector3 inNormal, float d) { m_Normal = inNormal.normalized; m_Distance = d; }
        public Plane(Vector3 a, Vector3 b, Vector3 c) { m_Normal = Vector3.Cross(b - a, c - a).normalized; m_Distance = -Vector3.Dot(m_Normal, a); }
        public Vector3 normal { get => m_Normal; set => m_Normal = value; }
        public float distance { get => m_Distance; set => m_Distance = value; }
        public Plane flipped => new Plane(-m_Normal, -m_Distance);
        public void Flip() { m_Normal = -m_Normal; m_Distance = -m_Distance; }
        public void SetNormalAndPosition(Vector3 inNormal, Vector3 inPoint) { m_Normal = inNormal.normalized; m_Distance = -Vector3.Dot(m_Normal, inPoint); }
        public float GetDistanceToPoint(Vector3 point) => Vector3.Dot(m_Normal, point) + m_Distance;
        public bool GetSide(Vector3 point) => GetDistanceToPoint(point) > 0f;
        public bool SameSide(Vector3 a, Vector3 b) => GetSide(a) == GetSide(b);
        public Vector3 ClosestPointOnPlane(Vector3 point) => point - m_Normal * GetDistanceToPoint(point);
        public bool Raycast(Ray ray, out float enter)
        {
            float vdot = Vector3.Dot(ray.direction, m_Normal), ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
            if (Mathf.Approximately(vdot, 0f)) { enter = 0f; return false; }
            enter = ndot / vdot;
            return enter > 0f;
        }
    }

    public sealed class LightingSettings : Object
    {
        public enum Lightmapper { Enlighten, ProgressiveCPU, ProgressiveGPU }
        public bool bakedGI { get; set; } = true;
        public bool realtimeGI { get; set; }
        public Lightmapper lightmapper { get; set; } = Lightmapper.ProgressiveCPU;
        public bool autoGenerate { get; set; }
        public float indirectScale { get; set; } = 1f;
        public float albedoBoost { get; set; } = 1f;
    }

    // A bundle file is UTF-8 text: the line "UnityStandIn AssetBundle", then one asset name a line.
    public sealed class AssetBundle : Object
    {
        internal const string Header = "UnityStandIn AssetBundle";
        string[] m_Assets = new string[0];
        /// <summary>
        /// Always false, so a file is never treated as a scene bundle, unlike Unity, which reports
        /// whether the bundle holds streamed scenes.
        /// </summary>
        public bool isStreamedSceneAssetBundle => false;

        public static AssetBundle LoadFromFile(string path) => LoadFromFile(path, 0, 0);
        public static AssetBundle LoadFromFile(string path, uint crc) => LoadFromFile(path, crc, 0);
        /// <summary>
        /// The crc and offset arguments are ignored here, whereas Unity checks the checksum and
        /// starts reading at the given byte offset.
        /// </summary>
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            if (!File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            var lines = File.ReadAllLines(path, Encoding.UTF8);
            if (lines.Length == 0 || lines[0].Trim() != Header) { Debug.LogError("Unable to read header from archive file: " + path); return null; }
            return new AssetBundle { name = Path.GetFileName(path), m_Assets = lines.Skip(1).Select(l => l.Trim()).Where(l => l != "").ToArray() };
        }
        public bool Contains(string name) => Find(name) != null;
        string Find(string name) => m_Assets.FirstOrDefault(a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase) || string.Equals(Path.GetFileNameWithoutExtension(a), name, StringComparison.OrdinalIgnoreCase));

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
        // A GameObject asset is a registered prefab of that name when there is one, else a new empty one; out of the scene,
        // active as a prefab is saved, so that its instances are.
        public Object LoadAsset(string name, Type type)
        {
            var asset = Find(name);
            if (asset == null) return null;
            string n = Path.GetFileNameWithoutExtension(asset);
            if (!type.IsAssignableFrom(typeof(GameObject))) return Resources.Load(n, type);
            GameObject go;
            if (Resources.Load(n, typeof(GameObject)) is GameObject reg)
            {
                bool was = reg.m_ActiveSelf;
                reg.m_ActiveSelf = false;
                go = (GameObject)Object.Instantiate(reg);
                reg.m_ActiveSelf = was;
                go.name = n;
            }
            else go = new GameObject(n);
            go.MarkAsset();
            go.m_ActiveSelf = true;
            return go;
        }
        /// <summary>
        /// Only marks the bundle destroyed, and the argument is ignored. In Unity, passing true
        /// also destroys the objects already loaded from the bundle.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { m_Destroyed = true; }
    }
    public static class ScreenCapture
    {
        // Nothing is rendered: the screenshot is a blank PNG of the screen's size.
        public static void CaptureScreenshot(string filename) => CaptureScreenshot(filename, 1);
        public static void CaptureScreenshot(string filename, int superSize)
        {
            int w = Screen.width * Math.Max(1, superSize), h = Screen.height * Math.Max(1, superSize);
            var dir = Path.GetDirectoryName(Path.GetFullPath(filename));
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(filename, ImageConversion.Png(w, h, new Color32[w * h]));
        }
    }

    // Drawing calls draw nothing.
    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth) { }
        public static void LoadPixelMatrix() { }
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
        public static void LoadOrtho() { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
    }
    public static class Graphics
    {
        public static void SetRenderTarget(RenderTexture rt) => RenderTexture.active = rt;
        public static void DrawTexture(Rect screenRect, Texture texture) { }
        public static void DrawTexture(Rect screenRect, Texture texture, Material mat) { }
        /// <summary>
        /// Copies no pixels, whereas Unity draws the source into the destination, through the
        /// material when one is given.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        /// <summary>
        /// Copies nothing, whereas Unity copies the source texture's pixel data into the
        /// destination.
        /// </summary>
        public static void CopyTexture(Texture src, Texture dst) { }
    }
}
