// Stand-in for Unity's UI Toolkit value fields (UnityEngine.UIElements): INotifyValueChanged<T>, RegisterValueChangedCallback, BaseField<T> with its label.
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (!(control is CallbackEventHandler handler)) return false;
            handler.RegisterCallback(callback);
            return true;
        }

        public static bool UnregisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            if (!(control is CallbackEventHandler handler)) return false;
            handler.UnregisterCallback(callback);
            return true;
        }
    }

    public abstract class BaseField<TValueType> : VisualElement, INotifyValueChanged<TValueType>
    {
        public static readonly string ussClassName = "unity-base-field";
        TValueType rawValueField;

        protected BaseField(string label, VisualElement visualInput)
        {
            AddToClassList(ussClassName);
            focusable = true;
            labelElement = new Label(label ?? "") { name = "unity-label", isPart = true };
            hierarchy.Add(labelElement);
            // Here an empty label, in the constructor and in the label setter, only hides the
            // label element with display None. Unity removes it from the hierarchy and adds a
            // no-label class.
            if (string.IsNullOrEmpty(label)) labelElement.style.display = DisplayStyle.None;
            if (visualInput != null) { visualInput.isPart = true; hierarchy.Add(visualInput); }
        }

        public Label labelElement { get; }
        public string label
        {
            get => labelElement.text;
            set
            {
                labelElement.text = value;
                labelElement.style.display = string.IsNullOrEmpty(value) ? DisplayStyle.None : DisplayStyle.Flex;
            }
        }

        protected TValueType rawValue { get => rawValueField; set => rawValueField = value; }

        public virtual TValueType value
        {
            get => rawValueField;
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(rawValueField, value)) return;
                var previous = rawValueField;
                SetValueWithoutNotify(value);
                // As in Unity, the change event is sent only to elements that are on a panel.
                if (panel == null) return;
                using (var evt = ChangeEvent<TValueType>.GetPooled(previous, rawValueField))
                {
                    evt.target = this;
                    SendEvent(evt);
                }
            }
        }

        public virtual void SetValueWithoutNotify(TValueType newValue) => rawValueField = newValue;

        internal override string Describe() => (string.IsNullOrEmpty(label) ? "" : label + " = ") + ValueText();
        internal virtual string ValueText() => rawValueField?.ToString() ?? "";
    }
}
