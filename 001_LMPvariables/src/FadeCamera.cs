using System.Collections;
using UnityEngine;

/// <summary>
/// Fades the picture of the camera on the same object to black and back: FadeOut darkens it over the given
/// seconds, FadeIn clears it. A new fade stops the one under way and starts from the current darkness.
/// </summary>
public class FadeCamera : MonoBehaviour
{
    public Color FadeColor = Color.black;
    /// <summary>
    /// 0 clear, 1 fully faded.
    /// </summary>
    public float Alpha { get; private set; }

    private Texture2D texture;
    private Coroutine fading;

    public void FadeOut(float duration) => Fade(1, duration);

    public void FadeIn(float duration) => Fade(0, duration);

    private void Fade(float target, float duration)
    {
        if (fading != null) StopCoroutine(fading);
        fading = StartCoroutine(FadeTo(target, duration));
    }

    private IEnumerator FadeTo(float target, float duration)
    {
        float start = Alpha, time = 0;
        while (time < duration)
        {
            Alpha = Mathf.Lerp(start, target, time / duration);
            yield return null;
            time += Time.deltaTime;
        }
        Alpha = target;
        fading = null;
    }

    private void OnGUI()
    {
        if (Alpha <= 0) return;
        if (!texture)
        {
            texture = new Texture2D(1, 1);
            texture.SetPixel(0, 0, Color.white);
            texture.Apply();
        }
        // The camera's viewport, turned into GUI coordinates (origin at the top left).
        Rect r = GetComponent<Camera>().rect;
        Color previous = GUI.color;
        GUI.color = new Color(FadeColor.r, FadeColor.g, FadeColor.b, Alpha);
        GUI.DrawTexture(new Rect(r.x * Screen.width, (1 - r.yMax) * Screen.height, r.width * Screen.width, r.height * Screen.height), texture);
        GUI.color = previous;
    }
}
