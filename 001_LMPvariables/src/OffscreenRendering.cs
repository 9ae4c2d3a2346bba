using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A camera that sees only a Text, used to turn a string into a texture (book pages without an
/// image show their name).
/// </summary>
public class OffscreenRendering : MonoBehaviour
{
    public Text Text;
    public Camera Camera;

    /// <summary>
    /// Renders the camera into a width x height texture.
    /// </summary>
    public Texture2D GetTexture(int width, int height)
    {
        RenderTexture rt = new RenderTexture(width, height, 32);
        RenderTexture previous = RenderTexture.active;
        Camera.targetTexture = rt;
        Camera.Render();
        RenderTexture.active = rt;
        Texture2D tex = new Texture2D(width, height, TextureFormat.ARGB32, false);
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0, false);
        tex.Apply();
        Camera.targetTexture = null;
        RenderTexture.active = previous;
        Destroy(rt);
        return tex;
    }
}
