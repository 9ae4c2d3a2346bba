// Stand-in for Unity's UI Toolkit Toggle (UnityEngine.UIElements): a bool field that flips when clicked.
namespace UnityEngine.UIElements
{
    public class Toggle : BaseField<bool>
    {
        public new static readonly string ussClassName = "unity-toggle";

        public Toggle() : this(null) { }
        public Toggle(string label) : base(label, new VisualElement { name = "unity-checkmark" })
        {
            AddToClassList(ussClassName);
        }

        /// <summary>
        /// Only stored, while Unity shows this text in a label by the checkmark.
        /// </summary>
        public string text { get; set; }

        protected override void ExecuteDefaultAction(EventBase evt)
        {
            if (evt is ClickEvent || evt is NavigationSubmitEvent) value = !value;
        }

        internal override string Describe() => (string.IsNullOrEmpty(label) ? "" : label + " ") + (string.IsNullOrEmpty(text) ? "" : text + " ") + "= " + value;
    }
}
