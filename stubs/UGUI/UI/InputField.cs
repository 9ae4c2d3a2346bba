// Stand-in for Unity's UnityEngine.UI.InputField: a text box; a new text raises onValueChanged, ending an edit raises onEndEdit.
using UnityEngine.Events;
using UnityStandIn.UI;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IShownControl
    {
        [System.Serializable]
        public class OnChangeEvent : UnityEvent<string> { }
        [System.Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        string value = "";

        public string text
        {
            get => value;
            set
            {
                string v = value ?? "";
                if (this.value == v) return;
                this.value = v;
                onValueChanged.Invoke(v);
            }
        }

        string IShownControl.Shown => "InputField \"" + value + "\"" + (IsInteractable() ? "" : " (read-only)");

        // The user types the whole text, then leaves the field.
        bool IShownControl.Type(string typed)
        {
            if (!IsInteractable()) return false;
            text = typed;
            onEndEdit.Invoke(value);
            return true;
        }
    }
}
