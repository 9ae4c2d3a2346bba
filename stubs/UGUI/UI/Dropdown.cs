// Stand-in for Unity's UnityEngine.UI.Dropdown: a list of options and the chosen index; a change raises onValueChanged.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityStandIn.UI;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable, IShownControl
    {
        [System.Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        readonly List<string> options = new List<string>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        int index;

        // Kept inside the options; setting another index raises onValueChanged.
        public int value
        {
            get => index;
            set
            {
                // Clamps before comparing. Unity compares the raw value first, so an out-of-range
                // set that clamps to the current index invokes onValueChanged there but not here.
                int v = options.Count == 0 ? 0 : Mathf.Clamp(value, 0, options.Count - 1);
                if (v == index) return;
                index = v;
                onValueChanged.Invoke(index);
            }
        }

        public void AddOptions(List<string> texts)
        {
            options.AddRange(texts);
        }

        public void ClearOptions()
        {
            options.Clear();
            index = 0;
        }

        string Caption => index < options.Count ? options[index] : "";

        string IShownControl.Shown
        {
            get
            {
                return "Dropdown \"" + Caption + "\" [" + string.Join(" | ", options) + "]" + (IsInteractable() ? "" : " (disabled)");
            }
        }

        // By option text (case-insensitive), else by index.
        bool IShownControl.Choose(string choice)
        {
            if (!IsInteractable()) return false;
            for (int i = 0; i < options.Count; i++)
            {
                if (string.Equals(options[i], choice, System.StringComparison.OrdinalIgnoreCase)) { value = i; return true; }
            }
            if (int.TryParse(choice, out int n) && n >= 0 && n < options.Count) { value = n; return true; }
            return false;
        }
    }
}
