/*
 * Animates a Vector3 between two values over a duration with a quadratic ease-out, sending each
 * frame's value to a callback. ValueTo reuses or adds one Tween component on the GameObject and
 * restarts it, so a new call replaces any tween already running there. Update advances the tween
 * and disables the component when it finishes.
 */
using UnityEngine;
using System;

public class Tween : MonoBehaviour
{
    private Vector3 from, to;
    private float duration;
    private Action<Vector3> update;
    private Action finish;
    private float elapsedtime;
    private bool working;

    /// <summary>
    /// Always returns Vector3.zero; the animated value reaches callers only through update.
    /// </summary>
    public static Vector3 ValueTo(GameObject obj, Vector3 from, Vector3 to, float duration, Action<Vector3> update = null, Action finish = null)
    {
        Tween tween = obj.GetComponent<Tween>();
        if (!tween)
        {
            tween = obj.AddComponent<Tween>();
        }

        tween.elapsedtime = 0f;
        tween.working = true;
        tween.enabled = true;
        tween.from = from;
        tween.to = to;
        tween.duration = duration;
        tween.update = update;
        tween.finish = finish;
        return Vector3.zero;
    }

    static Vector3 QuadOut(Vector3 start, Vector3 end, float duration, float elapsedTime)
    {
        if (elapsedTime >= duration) return end;
        // Covers 2t − t² of the distance with t = elapsed/duration; t 0.5 gives 75% of the way.
        return (elapsedTime / duration) * ((elapsedTime / duration) - 2) * -(end - start) + start;
    }

    void Update()
    {
        if (working)
        {
            this.elapsedtime += Time.deltaTime;
            Vector3 pos = QuadOut(from, to, duration, this.elapsedtime);
            this.update?.Invoke(pos);
            // finish runs once, after a last update with the exact end value; disabling stops
            // Update until the next ValueTo.
            if (this.elapsedtime >= this.duration)
            {
                this.working = false;
                this.enabled = false;
                this.finish?.Invoke();
            }
        }
    }
}
