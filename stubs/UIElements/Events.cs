// Stand-in for Unity's UI Toolkit event types (UnityEngine.UIElements): mouse, pointer, click, wheel, key, focus, change, geometry, panel events.
using UnityEngine;

namespace UnityEngine.UIElements
{
    public abstract class MouseEventBase<T> : EventBase<T> where T : MouseEventBase<T>, new()
    {
        protected MouseEventBase() { bubbles = true; tricklesDown = true; skipDisabled = true; }
        public EventModifiers modifiers { get; set; }
        public Vector2 mousePosition { get; set; }
        public Vector2 mouseDelta { get; set; }
        public int clickCount { get; set; }
        public int button { get; set; }
        public int pressedButtons { get; set; }
        // Relative to the element whose callback runs, as in Unity.
        public Vector2 localMousePosition => currentTarget is VisualElement ve ? mousePosition - ve.worldBound.position : mousePosition;
        public bool shiftKey => (modifiers & EventModifiers.Shift) != 0;
        public bool ctrlKey => (modifiers & EventModifiers.Control) != 0;
        public bool altKey => (modifiers & EventModifiers.Alt) != 0;
        public bool commandKey => (modifiers & EventModifiers.Command) != 0;
        public bool actionKey => ctrlKey || commandKey;
    }

    public class MouseDownEvent : MouseEventBase<MouseDownEvent> { }
    public class MouseUpEvent : MouseEventBase<MouseUpEvent> { }
    public class MouseMoveEvent : MouseEventBase<MouseMoveEvent> { }
    public class MouseOverEvent : MouseEventBase<MouseOverEvent> { }
    public class MouseOutEvent : MouseEventBase<MouseOutEvent> { }
    public class MouseEnterEvent : MouseEventBase<MouseEnterEvent> { public MouseEnterEvent() { bubbles = false; } }
    public class MouseLeaveEvent : MouseEventBase<MouseLeaveEvent> { public MouseLeaveEvent() { bubbles = false; } }
    public class WheelEvent : MouseEventBase<WheelEvent> { public Vector3 delta { get; set; } }

    public abstract class PointerEventBase<T> : EventBase<T> where T : PointerEventBase<T>, new()
    {
        protected PointerEventBase() { bubbles = true; tricklesDown = true; skipDisabled = true; }
        public int pointerId { get; set; }
        public EventModifiers modifiers { get; set; }
        public Vector3 position { get; set; }
        public Vector3 deltaPosition { get; set; }
        public int clickCount { get; set; }
        public int button { get; set; }
        public int pressedButtons { get; set; }
        /// <summary>
        /// Offset-only mapping, as for mouse events, rather than Unity's WorldToLocal.
        /// </summary>
        public Vector3 localPosition => currentTarget is VisualElement ve ? position - (Vector3)ve.worldBound.position : position;
        public bool shiftKey => (modifiers & EventModifiers.Shift) != 0;
        public bool ctrlKey => (modifiers & EventModifiers.Control) != 0;
        public bool altKey => (modifiers & EventModifiers.Alt) != 0;
    }

    public class ClickEvent : PointerEventBase<ClickEvent> { }
    public class PointerDownEvent : PointerEventBase<PointerDownEvent> { }
    public class PointerUpEvent : PointerEventBase<PointerUpEvent> { }
    public class PointerMoveEvent : PointerEventBase<PointerMoveEvent> { }
    public class PointerEnterEvent : PointerEventBase<PointerEnterEvent> { public PointerEnterEvent() { bubbles = false; } }
    public class PointerLeaveEvent : PointerEventBase<PointerLeaveEvent> { public PointerLeaveEvent() { bubbles = false; } }

    public abstract class KeyboardEventBase<T> : EventBase<T> where T : KeyboardEventBase<T>, new()
    {
        protected KeyboardEventBase() { bubbles = true; tricklesDown = true; skipDisabled = true; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public EventModifiers modifiers { get; set; }
    }
    public class KeyDownEvent : KeyboardEventBase<KeyDownEvent> { }
    public class KeyUpEvent : KeyboardEventBase<KeyUpEvent> { }

    public abstract class FocusEventBase<T> : EventBase<T> where T : FocusEventBase<T>, new()
    {
        protected FocusEventBase() { tricklesDown = true; }
        public Focusable relatedTarget { get; set; }
    }
    public class FocusEvent : FocusEventBase<FocusEvent> { }
    public class BlurEvent : FocusEventBase<BlurEvent> { }
    public class FocusInEvent : FocusEventBase<FocusInEvent> { public FocusInEvent() { bubbles = true; } }
    public class FocusOutEvent : FocusEventBase<FocusOutEvent> { public FocusOutEvent() { bubbles = true; } }

    public class ChangeEvent<T> : EventBase<ChangeEvent<T>>
    {
        public ChangeEvent() { bubbles = true; tricklesDown = true; }
        public T previousValue { get; protected set; }
        public T newValue { get; protected set; }
        public static ChangeEvent<T> GetPooled(T previousValue, T newValue)
        {
            var e = GetPooled();
            e.previousValue = previousValue;
            e.newValue = newValue;
            return e;
        }
    }

    public class InputEvent : EventBase<InputEvent>
    {
        public InputEvent() { bubbles = true; tricklesDown = true; }
        public string previousData { get; set; }
        public string newData { get; set; }
    }

    public class NavigationSubmitEvent : EventBase<NavigationSubmitEvent>
    {
        public NavigationSubmitEvent() { bubbles = true; tricklesDown = true; }
    }

    public class GeometryChangedEvent : EventBase<GeometryChangedEvent>
    {
        public Rect oldRect { get; set; }
        public Rect newRect { get; set; }
        public static GeometryChangedEvent GetPooled(Rect oldRect, Rect newRect)
        {
            var e = GetPooled();
            e.oldRect = oldRect;
            e.newRect = newRect;
            return e;
        }
    }

    public class AttachToPanelEvent : EventBase<AttachToPanelEvent> { public IPanel destinationPanel { get; set; } }
    public class DetachFromPanelEvent : EventBase<DetachFromPanelEvent> { public IPanel originPanel { get; set; } }
}
