// Stand-in for Unity's UI Toolkit DropdownField (UnityEngine.UIElements): a string field with a list of choices and the chosen index.
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public class DropdownField : BaseField<string>
    {
        public new static readonly string ussClassName = "unity-base-popup-field";

        public DropdownField() : this(null) { }
        public DropdownField(string label) : base(label, new VisualElement { name = "unity-base-popup-field__input" })
        {
            AddToClassList(ussClassName);
            choices = new List<string>();
        }
        public DropdownField(List<string> choices, int defaultIndex) : this(null, choices, defaultIndex) { }
        public DropdownField(string label, List<string> choices, int defaultIndex) : this(label)
        {
            this.choices = choices ?? new List<string>();
            if (defaultIndex >= 0 && defaultIndex < this.choices.Count) SetValueWithoutNotify(this.choices[defaultIndex]);
        }

        public virtual List<string> choices { get; set; }

        // The value need not be one of the choices; the index is then -1.
        public int index
        {
            get => choices == null || value == null ? -1 : choices.IndexOf(value);
            set
            {
                if (choices != null && value >= 0 && value < choices.Count) this.value = choices[value];
                else this.value = null;
            }
        }

        internal override string ValueText() => $"{value} ({string.Join("|", choices ?? new List<string>())})";
    }
}
