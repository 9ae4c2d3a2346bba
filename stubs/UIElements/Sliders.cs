// Stand-in for Unity's UI Toolkit sliders (UnityEngine.UIElements): BaseSlider<T>, Slider and SliderInt, with the value kept within lowValue..highValue.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum SliderDirection { Horizontal, Vertical }

    public abstract class BaseSlider<TValueType> : BaseField<TValueType> where TValueType : IComparable<TValueType>
    {
        TValueType low, high;

        protected BaseSlider(string label, TValueType start, TValueType end, SliderDirection direction)
            : base(label, new VisualElement { name = "unity-drag-container" })
        {
            low = start;
            high = end;
            this.direction = direction;
            var dragContainer = this.Q("unity-drag-container");
            dragContainer.hierarchy.Add(new VisualElement { name = "unity-tracker" });
            dragContainer.hierarchy.Add(new VisualElement { name = "unity-dragger" });
            rawValue = Clamp(rawValue);
        }

        public SliderDirection direction { get; set; }
        /// <summary>
        /// showInputField and inverted are only stored here, while in Unity the first adds a text
        /// field for the value and the second flips the slider's direction.
        /// </summary>
        public bool showInputField { get; set; }
        public bool inverted { get; set; }
        /// <summary>
        /// Only stored here, while Unity uses it when the tracker is clicked.
        /// </summary>
        public virtual float pageSize { get; set; }

        public TValueType lowValue { get => low; set { if (EqualityComparer<TValueType>.Default.Equals(low, value)) return; low = value; this.value = rawValue; } }
        public TValueType highValue { get => high; set { if (EqualityComparer<TValueType>.Default.Equals(high, value)) return; high = value; this.value = rawValue; } }
        /// <summary>
        /// This is negative here when highValue is below lowValue, while Unity's sliders report the
        /// absolute difference.
        /// </summary>
        public TValueType range => Subtract(high, low);

        protected abstract TValueType Subtract(TValueType a, TValueType b);

        TValueType Clamp(TValueType v)
        {
            var min = low.CompareTo(high) <= 0 ? low : high;
            var max = low.CompareTo(high) <= 0 ? high : low;
            return v.CompareTo(min) < 0 ? min : v.CompareTo(max) > 0 ? max : v;
        }

        public override TValueType value { get => base.value; set => base.value = Clamp(value); }
        public override void SetValueWithoutNotify(TValueType newValue) => base.SetValueWithoutNotify(Clamp(newValue));

        internal override string ValueText() => $"{value} [{low}..{high}]";
    }

    public class Slider : BaseSlider<float>
    {
        public new static readonly string ussClassName = "unity-slider";
        public Slider() : this(null) { }
        public Slider(float start, float end, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0) : this(null, start, end, direction, pageSize) { }
        public Slider(string label, float start = 0, float end = 10, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0)
            : base(label, start, end, direction) { this.pageSize = pageSize; AddToClassList(ussClassName); }
        protected override float Subtract(float a, float b) => a - b;
    }

    public class SliderInt : BaseSlider<int>
    {
        public new static readonly string ussClassName = "unity-slider-int";
        public SliderInt() : this(null) { }
        public SliderInt(int start, int end, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0) : this(null, start, end, direction, pageSize) { }
        public SliderInt(string label, int start = 0, int end = 10, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0)
            : base(label, start, end, direction) { this.pageSize = pageSize; AddToClassList(ussClassName); }
        protected override int Subtract(int a, int b) => a - b;
    }
}
