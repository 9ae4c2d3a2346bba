// Stand-in for the Pro Infinite Wheel asset (namespace InfiniteWheel): the wheel's stepping and item layout.
using System.Collections.Generic;
using UnityEngine;

namespace InfiniteWheel
{
    /// <summary>
    /// The wheel turns by `offset`; one step (StepSpace, a 1/Count share of a turn) moves every item
    /// one place. The item at index i is in front when offset is StepSpace * (Count - i), so
    /// lowering the offset brings the next index forward. Update moves offset toward
    /// offset_destination at one step per SecondsPerStep and, once there, sets currentIndex to the
    /// item in front. Items sit on a closed curve scaled by the config's amplitudes, the front item
    /// at the wheel's origin.
    /// </summary>
    public class InfiniteWheelController : MonoBehaviour
    {
        public List<InfiniteWheelItem> items = new List<InfiniteWheelItem>();
        public CurveConfig premadeWheelConfig;
        public float offset;
        public float offset_destination;
        public int currentIndex;
        public float SecondsPerStep = 0.5f;
        public bool EvaluateCollider = true;

        public float StepSpace() => items.Count > 0 ? 1f / items.Count : 0f;

        // The items are laid out every frame, so a change of the config's amplitudes shows at once.
        void Update()
        {
            float speed = SecondsPerStep > 0 ? StepSpace() / SecondsPerStep : float.MaxValue;
            offset = Mathf.MoveTowards(offset, offset_destination, speed * Time.deltaTime);
            Move(false);
        }

        /// <summary>Lays the items out for the current offset; when settled, wraps the offset into one turn and updates currentIndex.</summary>
        public void Move(bool immediate)
        {
            int n = items.Count;
            if (n == 0)
                return;
            if (immediate)
                offset = offset_destination;
            if (offset == offset_destination)
            {
                float turns = Mathf.Floor(offset);
                offset -= turns;
                offset_destination = offset;
                currentIndex = ((Mathf.RoundToInt(n - offset * n) % n) + n) % n;
            }
            Vector3 a = premadeWheelConfig != null
                ? new Vector3(premadeWheelConfig.amplitud_x, premadeWheelConfig.amplitud_y, premadeWheelConfig.amplitud_z)
                : new Vector3(1f, 0f, 1f);
            for (int i = 0; i < n; i++)
            {
                if (items[i] == null)
                    continue;
                float angle = 2f * Mathf.PI * (offset + (float)i / n);
                float back = 1f - Mathf.Cos(angle);
                items[i].transform.localPosition = new Vector3(a.x * Mathf.Sin(angle), a.y * back, a.z * back);
            }
        }
    }
}
