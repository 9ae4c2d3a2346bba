// Stand-in for Unity's UI Toolkit ScrollView and Scroller (UnityEngine.UIElements): children go into a content container; the offset is kept and reported.
using System;

namespace UnityEngine.UIElements
{
    public enum ScrollViewMode { Vertical, Horizontal, VerticalAndHorizontal }
    public enum ScrollerVisibility { Auto, AlwaysVisible, Hidden }

    public class Scroller : VisualElement
    {
        float current;
        public Scroller() : this(0, 100, null) { }
        public Scroller(float lowValue, float highValue, Action<float> valueChanged, SliderDirection direction = SliderDirection.Vertical)
        {
            slider = new Slider(lowValue, highValue, direction) { name = "unity-slider" };
            hierarchy.Add(slider);
            if (valueChanged != null) this.valueChanged += valueChanged;
        }

        public Slider slider { get; }
        public float lowValue { get => slider.lowValue; set => slider.lowValue = value; }
        public float highValue { get => slider.highValue; set => slider.highValue = value; }
        public event Action<float> valueChanged;

        // Unlike the slider, the scroller reports any offset it is given (the content has no real size here).
        public float value
        {
            // Unity's Scroller.value is the slider's value, so it stays within
            // lowValue..highValue.
            get => current;
            set
            {
                if (current == value) return;
                current = value;
                slider.SetValueWithoutNotify(value);
                valueChanged?.Invoke(value);
            }
        }
    }

    public class ScrollView : VisualElement
    {
        public static readonly string ussClassName = "unity-scroll-view";
        readonly VisualElement content = new VisualElement { name = "unity-content-container" };

        public ScrollView() : this(ScrollViewMode.Vertical) { }
        public ScrollView(ScrollViewMode scrollViewMode)
        {
            AddToClassList(ussClassName);
            mode = scrollViewMode;
            contentViewport = new VisualElement { name = "unity-content-viewport" };
            hierarchy.Add(contentViewport);
            contentViewport.hierarchy.Add(content);
            horizontalScroller = new Scroller(0, 100, null, SliderDirection.Horizontal) { name = "unity-horizontal-scroller" };
            verticalScroller = new Scroller(0, 100, null, SliderDirection.Vertical) { name = "unity-vertical-scroller" };
            hierarchy.Add(horizontalScroller);
            hierarchy.Add(verticalScroller);
            // Both scrollers stay hidden here whatever the visibility settings, while Unity shows
            // them as those settings and the content size decide.
            horizontalScroller.style.display = DisplayStyle.None;
            verticalScroller.style.display = DisplayStyle.None;
        }

        public override VisualElement contentContainer => content;
        public VisualElement contentViewport { get; }
        public Scroller horizontalScroller { get; }
        public Scroller verticalScroller { get; }
        public ScrollViewMode mode { get; set; }
        public ScrollerVisibility horizontalScrollerVisibility { get; set; }
        public ScrollerVisibility verticalScrollerVisibility { get; set; }
        public float scrollDecelerationRate { get; set; }
        public float elasticity { get; set; }

        public Vector2 scrollOffset
        {
            get => new Vector2(horizontalScroller.value, verticalScroller.value);
            set
            {
                horizontalScroller.value = value.x;
                verticalScroller.value = value.y;
            }
        }

        public void ScrollTo(VisualElement child)
        {
            if (child == null || !content.Contains(child)) throw new ArgumentException("Cannot scroll to an element outside the scroll view");
            // The offset becomes the child's distance from the content's corner, unclamped, even
            // if the child is already in view, while Unity scrolls only as far as needed to show
            // it.
            scrollOffset = child.worldBound.position - content.worldBound.position;
        }
    }
}
