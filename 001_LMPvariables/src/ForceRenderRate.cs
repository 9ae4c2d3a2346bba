using System.Collections;
using UnityEngine;

/// <summary>
/// Holds the render rate the player asks for (frames per second).
/// </summary>
public class ForceRenderRate : MonoBehaviour
{
    public float Rate
    {
        get { return rate; }
        set
        {
            rate = value;
            Application.targetFrameRate = Mathf.RoundToInt(value);
        }
    }
    private float rate = 60f;

    /// <summary>
    /// Lets the player run free for a second and then keeps the rate it reached.
    /// </summary>
    public IEnumerator Reset()
    {
        Application.targetFrameRate = -1;
        yield return new WaitForSeconds(1f);
        Rate = Mathf.Round(IVE_Main.Stats.FPS);
    }
}
