// Stand-in for Unity's UnityEngine.UI.Toggle: an on/off box; a click flips isOn and a change raises onValueChanged.
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityStandIn.UI;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler, IShownControl
    {
        [System.Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        bool on;

        public bool isOn
        {
            get => on;
            set
            {
                // Unlike Unity, no ToggleGroup is updated here.
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(on);
            }
        }

        /// <summary>
        /// Ignores eventData; Unity flips isOn only on a left-button click.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }

        string IShownControl.Shown => "Toggle " + (on ? "[x]" : "[ ]") + (IsInteractable() ? "" : " (disabled)");

        bool IShownControl.Choose(string value)
        {
            if (!IsInteractable()) return false;
            string v = value.Trim().ToLowerInvariant();
            if (v == "true" || v == "on" || v == "1" || v == "yes") isOn = true;
            else if (v == "false" || v == "off" || v == "0" || v == "no") isOn = false;
            else return false;
            return true;
        }
    }
}
