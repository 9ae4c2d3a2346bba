// Stand-in for Unity's UI Toolkit RadioButton and RadioButtonGroup (UnityEngine.UIElements): the group's value is the index of the chosen button.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public class RadioButton : BaseField<bool>
    {
        public new static readonly string ussClassName = "unity-radio-button";
        public RadioButton() : this(null) { }
        public RadioButton(string label) : base(label, new VisualElement { name = "unity-radio-button__input" }) { AddToClassList(ussClassName); }

        /// <summary>
        /// The text is only stored here; Unity shows it as a label beside the radio button.
        /// </summary>
        public string text { get; set; }

        protected override void ExecuteDefaultAction(EventBase evt)
        {
            if (!(evt is ClickEvent) || value) return;
            var group = GetFirstAncestorOfType<RadioButtonGroup>();
            if (group != null) group.value = group.IndexOfButton(this);
            else value = true;
        }

        internal override string Describe() => (text ?? label) + " = " + value;
    }

    public class RadioButtonGroup : BaseField<int>
    {
        public new static readonly string ussClassName = "unity-radio-button-group";
        readonly VisualElement container = new VisualElement { name = "unity-radio-button-group__container" };
        List<string> choiceList = new List<string>();

        public RadioButtonGroup() : this(null) { }
        public RadioButtonGroup(string label, List<string> radioButtonChoices = null) : base(label, null)
        {
            AddToClassList(ussClassName);
            hierarchy.Add(container);
            rawValue = -1;
            choices = radioButtonChoices;
        }

        public override VisualElement contentContainer => container;

        public IEnumerable<string> choices
        {
            get => choiceList;
            set
            {
                choiceList = value?.ToList() ?? new List<string>();
                container.Clear();
                foreach (var c in choiceList) container.Add(new RadioButton { text = c });
                SetValueWithoutNotify(rawValue);
            }
        }

        internal int IndexOfButton(RadioButton b) => Buttons().IndexOf(b);
        List<RadioButton> Buttons() => this.Query<RadioButton>().ToList();

        public override void SetValueWithoutNotify(int newValue)
        {
            base.SetValueWithoutNotify(newValue);
            var buttons = Buttons();
            for (int i = 0; i < buttons.Count; i++) buttons[i].SetValueWithoutNotify(i == newValue);
        }

        internal override string ValueText() => $"{value} ({string.Join("|", choiceList)})";
    }
}
