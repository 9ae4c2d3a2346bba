/*
 * Helpers for switching a Standard-shader material between its four blend modes by setting blend
 * factors, depth writing, shader keywords and render queue directly. NextBlendMode gives a
 * different mode to pass through, which DbContent uses to force a material refresh. The extension
 * methods recognise Standard materials by their _ZWrite property.
 */
using UnityEngine;

namespace SyreTia
{
    public static class ShaderUtils
    {
        /// <summary>
        /// Values follow the order of a Standard material's _Mode float, which DbContent casts
        /// straight to this enum.
        /// </summary>
        public enum BlendMode
        {
            Opaque,
            Cutout,
            Fade,
            Transparent
        }

        /// <summary>
        /// Converts between the "Standard" shader blend modes.
        /// 
        /// Source: https://answers.unity.com/questions/1187557/change-rendering-mode-of-standardspecular-shader-a.html
        /// </summary>
        /// <param name="material">The material being changed.</param>
        /// <param name="blendMode">Selects which render mode is being set.</param>
        public static void ChangeRenderMode(Material material, BlendMode blendMode)
        {
            switch (blendMode)
            {
                case BlendMode.Opaque:
                    material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                    material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                    material.SetInt("_ZWrite", 1);
                    material.DisableKeyword("_ALPHATEST_ON");
                    material.DisableKeyword("_ALPHABLEND_ON");
                    material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    // -1 makes the material use its shader's own render queue.
                    material.renderQueue = -1;
                    break;
                case BlendMode.Cutout:
                    material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                    material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                    material.SetInt("_ZWrite", 1);
                    material.EnableKeyword("_ALPHATEST_ON");
                    material.DisableKeyword("_ALPHABLEND_ON");
                    material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    // 2450 is Unity's alpha-test queue, drawn after opaque geometry.
                    material.renderQueue = 2450;
                    break;
                case BlendMode.Fade:
                    material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                    // Classic alpha blending: colour times alpha plus background times one minus
                    // alpha, without writing depth.
                    material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                    material.SetInt("_ZWrite", 0);
                    material.DisableKeyword("_ALPHATEST_ON");
                    material.EnableKeyword("_ALPHABLEND_ON");
                    material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    // 3000 is Unity's transparent queue, drawn after opaque and alpha-tested
                    // objects.
                    material.renderQueue = 3000;
                    break;
                case BlendMode.Transparent:
                    // Premultiplied blending: source added at full weight, background scaled by
                    // one minus alpha.
                    material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                    material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                    material.SetInt("_ZWrite", 0);
                    material.DisableKeyword("_ALPHATEST_ON");
                    material.DisableKeyword("_ALPHABLEND_ON");
                    material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                    material.renderQueue = 3000;
                    break;
            }
        }

        /// <summary>
        /// Cycles Opaque, Cutout, Fade, Transparent and wraps back to Opaque, so the result always
        /// differs from the input.
        /// </summary>
        public static BlendMode NextBlendMode(BlendMode mode)
        {
            if (mode == BlendMode.Transparent)
            {
                return BlendMode.Opaque;
            }
            else
            {
                return (BlendMode)(mode + 1);
            }
        }

        public static bool IsStandard(this Material material)
        {
            // Any shader exposing _ZWrite counts as Standard here.
            return material.HasProperty("_ZWrite");
        }

        public static bool IsTransparent(this Material material)
        {
            if (!material.IsStandard())
            {
                return false;
            }
            // Depth writing off is what Fade and Transparent set, so both count as transparent
            // while Opaque and Cutout do not.
            if (material.GetInt("_ZWrite") != 0)
            {
                return false;
            }
            return true;
        }
    }
}
