// Stand-in for Unity's UnityEngine.Rendering and UnityEngine.Experimental.Rendering names (engine core): enums only.
namespace UnityEngine.Rendering
{
    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
    public enum CullMode { Off, Front, Back }
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum DefaultReflectionMode { Skybox, Custom }
    /// <summary>
    /// Only some of Unity's device types are listed.
    /// </summary>
    public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21, Metal = 16 }
}

namespace UnityEngine.Experimental.Rendering
{
    /// <summary>
    /// Only a few of Unity's formats are listed.
    /// </summary>
    public enum GraphicsFormat { None = 0, R8G8B8A8_SRGB = 8, R8G8B8A8_UNorm = 4, B8G8R8A8_UNorm = 88, R16G16B16A16_SFloat = 48, R32G32B32A32_SFloat = 52, D16_UNorm = 90, D24_UNorm_S8_UInt = 92, D32_SFloat = 93, D32_SFloat_S8_UInt = 94 }
    [System.Flags] public enum TextureCreationFlags { None = 0, MipChain = 1, Crunch = 64 }
}
