// Stand-in for Unity's UnityEngine.UI.Selectable: base of the interactive uGUI controls; tracks interactable, hover and press.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        public Transition transition { get; set; } = Transition.ColorTint;
        public bool interactable { get; set; } = true;

        bool isPointerInside, isPointerDown;

        protected SelectionState currentSelectionState
        {
            get
            {
                // Never gives Selected, because the stub tracks no selection.
                if (!IsInteractable()) return SelectionState.Disabled;
                if (isPointerDown) return SelectionState.Pressed;
                if (isPointerInside) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        // Interactable unless switched off here or by a CanvasGroup above it.
        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            // Walks every parent. Unity also stops at a CanvasGroup that has ignoreParentGroups
            // set, which this stub does not check.
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g != null && !g.interactable) return false;
            }
            return true;
        }

        // Forgets hover and press, back to the normal state.
        protected virtual void InstantClearState()
        {
            isPointerInside = false;
            isPointerDown = false;
        }

        public virtual void OnPointerDown(PointerEventData eventData) { isPointerDown = true; }
        public virtual void OnPointerUp(PointerEventData eventData) { isPointerDown = false; }
        public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; }
        public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; }
    }
}
