using UnityEngine;

/// <summary>
/// Measures the frames per second actually rendered, over half-second spans.
/// </summary>
public class UpdateStats : MonoBehaviour
{
    public float FPS { get; protected set; }
    private int frames;
    private float elapsed;

    void Update()
    {
        frames++;
        elapsed += Time.unscaledDeltaTime;
        if (elapsed >= 0.5f)
        {
            FPS = frames / elapsed;
            frames = 0;
            elapsed = 0f;
        }
    }
}
