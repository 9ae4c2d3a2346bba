// Stand-in for Unity's UnityEngine.Texture, Texture2D and RenderTexture (engine core): sizes and pixels held in memory, nothing drawn.
using System;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, R8 = 63 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16, BGRA32 = 20, DefaultHDR = 9 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
        public int mipmapCount { get; protected set; } = 1;
        public virtual bool isReadable => true;
        public Vector2 texelSize => new Vector2(width == 0 ? 0 : 1f / width, height == 0 ? 0 : 1f / height);
        public GraphicsFormat graphicsFormat { get; protected set; } = GraphicsFormat.R8G8B8A8_UNorm;
        /// <summary>
        /// Always zero here, where Unity returns the texture's native graphics resource.
        /// </summary>
        public IntPtr GetNativeTexturePtr() => IntPtr.Zero;
    }

    public class Texture2D : Texture
    {
        Color[] m_Pixels;
        // The encoded file bytes given to LoadImage, kept until pixels are changed.
        internal byte[] m_Encoded;
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// mipChain is ignored, so mipmapCount stays 1 and every miplevel argument below reads or
        /// writes the one full-size level, where Unity keeps a full chain.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { Init(width, height, textureFormat); }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) { Init(width, height, textureFormat); }
        public Texture2D(int width, int height, GraphicsFormat format, TextureCreationFlags flags) { Init(width, height, TextureFormat.RGBA32); graphicsFormat = format; }
        void Init(int w, int h, TextureFormat f)
        {
            base.width = Math.Max(0, w); base.height = Math.Max(0, h); format = f;
            m_Pixels = new Color[base.width * base.height];
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = new Color(0.804f, 0.804f, 0.804f, 1f);
        }

        public override int width { get => base.width; set { } }
        public override int height { get => base.height; set { } }

        public bool Reinitialize(int w, int h) { Init(w, h, format); m_Encoded = null; return true; }
        public bool Reinitialize(int w, int h, TextureFormat f, bool mipChain) { Init(w, h, f); m_Encoded = null; return true; }
        public bool Resize(int w, int h) => Reinitialize(w, h);
        public bool Resize(int w, int h, TextureFormat f, bool mipChain) => Reinitialize(w, h, f, mipChain);

        int Index(int x, int y)
        {
            // Out-of-range coordinates are always clamped, whatever wrapMode says, while Unity
            // clamps or repeats them by the wrap mode.
            x = Math.Max(0, Math.Min(base.width - 1, x)); y = Math.Max(0, Math.Min(base.height - 1, y));
            return y * base.width + x;
        }
        public Color GetPixel(int x, int y) => m_Pixels.Length == 0 ? Color.clear : m_Pixels[Index(x, y)];
        public void SetPixel(int x, int y, Color c) { if (m_Pixels.Length > 0) { m_Pixels[Index(x, y)] = c; m_Encoded = null; } }
        public Color[] GetPixels() => (Color[])m_Pixels.Clone();
        public Color[] GetPixels(int miplevel) => GetPixels();
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = GetPixel(x + i, y + j);
            return r;
        }
        public void SetPixels(Color[] colors) { Array.Copy(colors, m_Pixels, Math.Min(colors.Length, m_Pixels.Length)); m_Encoded = null; }
        public void SetPixels(Color[] colors, int miplevel) => SetPixels(colors);
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        public Color32[] GetPixels32() { var r = new Color32[m_Pixels.Length]; for (int i = 0; i < r.Length; i++) r[i] = m_Pixels[i]; return r; }
        public Color32[] GetPixels32(int miplevel) => GetPixels32();
        public void SetPixels32(Color32[] colors) { for (int i = 0; i < Math.Min(colors.Length, m_Pixels.Length); i++) m_Pixels[i] = colors[i]; m_Encoded = null; }
        public void SetPixels32(Color32[] colors, int miplevel) => SetPixels32(colors);
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        /// <summary>
        /// Nothing is uploaded, and makeNoLongerReadable is ignored, so isReadable stays true.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        // Reads from the active render target: nothing is rendered, so the pixels stay as they are.
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }
        // Called by ImageConversion.LoadImage: size from the file header, bytes kept.
        internal bool Load(byte[] data)
        {
            if (!ImageConversion.ReadSize(data, out int w, out int h)) return false;
            Init(w, h, format);
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = Color.white;
            m_Encoded = data;
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth) { this.format = format; }
        public RenderTexture(int width, int height, int depth, GraphicsFormat format) : this(width, height, depth) { graphicsFormat = format; }
        public RenderTexture(int width, int height, int depth, GraphicsFormat format, int mipCount) : this(width, height, depth) { graphicsFormat = format; }
        public RenderTexture(RenderTexture other) : this(other.width, other.height, other.depth) { format = other.format; graphicsFormat = other.graphicsFormat; }

        public int depth { get; set; }
        /// <summary>
        /// Setting format leaves graphicsFormat as it was, while in Unity the two describe one
        /// format and change together.
        /// </summary>
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public bool enableRandomWrite { get; set; }
        public new GraphicsFormat graphicsFormat { get => base.graphicsFormat; set => base.graphicsFormat = value; }
        public GraphicsFormat depthStencilFormat { get; set; }
        bool m_Created;
        public bool Create() { m_Created = true; return true; }
        public void Release() { m_Created = false; }
        public bool IsCreated() => m_Created;
        public void DiscardContents() { }
        public static RenderTexture active { get; set; }
        // A pool is the GPU's business: each call hands out a new target, and release drops it.
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new RenderTexture(width, height, depthBuffer);
        public static void ReleaseTemporary(RenderTexture temp) => temp?.Release();
    }
}
