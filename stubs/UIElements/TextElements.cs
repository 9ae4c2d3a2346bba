// Stand-in for Unity's UI Toolkit text elements (UnityEngine.UIElements): TextElement, Label and Button (clicked through its Clickable).
using System;

namespace UnityEngine.UIElements
{
    public class TextElement : VisualElement
    {
        public static readonly string ussClassName = "unity-text-element";
        public TextElement() { AddToClassList(ussClassName); }
        public virtual string text { get; set; } = "";
        public bool enableRichText { get; set; } = true;
        internal override string Describe() => text;
    }

    public class Label : TextElement
    {
        public new static readonly string ussClassName = "unity-label";
        public Label() : this(string.Empty) { }
        public Label(string text) { this.text = text; AddToClassList(ussClassName); }
    }

    public class Button : TextElement
    {
        public new static readonly string ussClassName = "unity-button";
        Clickable clickableValue;

        public Button() : this(null) { }
        public Button(Action clickEvent)
        {
            AddToClassList(ussClassName);
            clickable = new Clickable(clickEvent);
            focusable = true;
        }

        public Clickable clickable
        {
            get => clickableValue;
            set
            {
                if (clickableValue != null) this.RemoveManipulator(clickableValue);
                clickableValue = value;
                if (value != null) this.AddManipulator(value);
            }
        }

        public event Action clicked
        {
            add { if (clickableValue == null) clickable = new Clickable(value); else clickableValue.clicked += value; }
            remove { if (clickableValue != null) clickableValue.clicked -= value; }
        }
    }
}
