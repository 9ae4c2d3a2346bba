// Stand-in for the Pro Infinite Wheel asset (namespace InfiniteWheel): turning the wheel with the mouse wheel.
using UnityEngine;

namespace InfiniteWheel
{
    /// <summary>Each notch of the mouse wheel turns the wheel one step; scrolling lasts while the wheel moves.</summary>
    public class InfiniteWheelMouseScroll : MonoBehaviour
    {
        public InfiniteWheelController wheelController;

        protected void Awake()
        {
            if (wheelController == null)
                wheelController = GetComponent<InfiniteWheelController>();
        }

        protected void Update()
        {
            float scroll = Input.mouseScrollDelta.y;
            if (scroll != 0f && wheelController != null)
                wheelController.offset_destination += Mathf.Sign(scroll) * wheelController.StepSpace();
        }

        public bool IsScrolling() => wheelController != null && wheelController.offset != wheelController.offset_destination;
    }
}
