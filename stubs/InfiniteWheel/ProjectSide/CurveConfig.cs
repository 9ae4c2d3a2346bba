// Stand-in for the Pro Infinite Wheel asset (namespace InfiniteWheel): a preset of the curve the items sit on.
using UnityEngine;

namespace InfiniteWheel
{
    public class CurveConfig : MonoBehaviour
    {
        public float amplitud_x = 1f;
        public float amplitud_y;
        public float amplitud_z = 1f;

        /// <summary>Lays the wheel's items out again on this curve.</summary>
        public void Setting()
        {
            var wheel = GetComponentInParent<InfiniteWheelController>();
            if (wheel != null)
                wheel.Move(true);
        }
    }
}
