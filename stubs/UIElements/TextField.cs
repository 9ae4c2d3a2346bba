// Stand-in for Unity's UI Toolkit TextField (UnityEngine.UIElements): a string field; the text the user types comes from the start's `type` command.
namespace UnityEngine.UIElements
{
    public class TextField : BaseField<string>
    {
        public new static readonly string ussClassName = "unity-text-field";

        public TextField() : this(null) { }
        public TextField(string label) : this(label, -1, false, false, '*') { }
        public TextField(int maxLength, bool multiline, bool isPasswordField, char maskChar) : this(null, maxLength, multiline, isPasswordField, maskChar) { }
        public TextField(string label, int maxLength, bool multiline, bool isPasswordField, char maskChar)
            : base(label, new VisualElement { name = "unity-text-input" })
        {
            AddToClassList(ussClassName);
            this.maxLength = maxLength;
            this.multiline = multiline;
            this.isPasswordField = isPasswordField;
            this.maskChar = maskChar;
            rawValue = "";
        }

        public bool isReadOnly { get; set; }
        public bool isDelayed { get; set; }
        public bool multiline { get; set; }
        public bool isPasswordField { get; set; }
        public char maskChar { get; set; }
        public int maxLength { get; set; }
        public string text { get => value; set => this.value = value; }

        public override void SetValueWithoutNotify(string newValue)
        {
            newValue = newValue ?? "";
            if (maxLength >= 0 && newValue.Length > maxLength) newValue = newValue.Substring(0, maxLength);
            base.SetValueWithoutNotify(newValue);
        }

        /// <summary>
        /// Does nothing here; in Unity it selects all of the field's text.
        /// </summary>
        public void SelectAll() { }

        internal override string ValueText() => isPasswordField ? new string(maskChar, value.Length) : value;
    }
}
