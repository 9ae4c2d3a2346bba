// Stand-in for Unity's UnityEngine.UI.Button: a click raises onClick.
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityStandIn.UI;

namespace UnityEngine.UI
{
    public class Button : Selectable, IPointerClickHandler, IShownControl
    {
        [System.Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>
        /// Ignores eventData, so a click with any button raises onClick; Unity acts only on a
        /// left-button click.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }

        string IShownControl.Shown => IsInteractable() ? "Button" : "Button (disabled)";
    }
}
