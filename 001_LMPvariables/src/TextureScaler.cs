using UnityEngine;

public class TextureScaler
{
    /// <summary>
    /// Returns a scaled copy of given texture. 
    /// Uses simle copy because we won't be only resizing down.
    /// </summary>
    /// <param name="src"></param>
    /// <param name="width"></param>
    /// <param name="height"></param>
    /// <param name="mode"></param>
    /// <returns></returns>
    public static Texture2D scaled(Texture2D src, int width, int height, FilterMode mode = FilterMode.Trilinear)
    {
        Rect texR = new Rect(0, 0, width, height);
        _gpu_scale(src, width, height, mode);

        //Get rendered data back to a new texture
        Texture2D result = new Texture2D(width, height, TextureFormat.ARGB32, true);
        // The result is resized to the target size before reading the render target into it.
        result.Reinitialize(width, height);
        result.ReadPixels(texR, 0, 0, true);
        result.Apply(true);
        RenderTexture rt = RenderTexture.active;
        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(rt);
        return result;
    }

    /// <summary>
    /// Scales the texture data of the given texture.
    /// </summary>
    /// <param name="tex"></param>
    /// <param name="width"></param>
    /// <param name="height"></param>
    /// <param name="mode"></param>
    public static void scale(Texture2D tex, int width, int height, FilterMode mode = FilterMode.Trilinear)
    {
        Rect texR = new Rect(0, 0, width, height);
        _gpu_scale(tex, width, height, mode);
        // Update new texture
        tex.Reinitialize(width, height);
        // ReadPixels reads from the active render target that _gpu_scale left set, so it must
        // follow that call directly.
        tex.ReadPixels(texR, 0, 0, true);
        RenderTexture rt = RenderTexture.active;
        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(rt);
        tex.Apply(true);
    }

    static void _gpu_scale(Texture2D src, int width, int height, FilterMode fmode)
    {
        src.filterMode = fmode;
        src.Apply(true);

        // The source is drawn into a temporary render target of the target size.
        Graphics.SetRenderTarget(RenderTexture.GetTemporary(width, height, 32));
        // Maps the unit square to the whole target, so drawing Rect(0,0,1,1) stretches the source
        // over it.
        GL.LoadPixelMatrix(0, 1, 1, 0);
        GL.Clear(true, true, new Color(0, 0, 0, 0));
        Graphics.DrawTexture(new Rect(0, 0, 1, 1), src);
    }
}
