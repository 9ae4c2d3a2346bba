// Stand-in for the Pro Infinite Wheel asset (namespace InfiniteWheel): an item of the wheel, with the project's added itemIve.
using UnityEngine;

namespace InfiniteWheel
{
    public class InfiniteWheelItem : MonoBehaviour
    {
        public InfiniteWheelCollider itemCollider;
        public GameObject itemBody;
        /// <summary>The project's addition: the settings item this wheel item shows.</summary>
        public IVE_Settings.Item itemIve;
    }

    /// <summary>The clickable part of a wheel item.</summary>
    public class InfiniteWheelCollider : MonoBehaviour
    {
        public InfiniteWheelItem ruletaItem;
    }
}
