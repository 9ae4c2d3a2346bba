// Stand-in for Unity's UI Toolkit manipulators (UnityEngine.UIElements): IManipulator, Manipulator, MouseManipulator with activators, Clickable, AddManipulator.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum MouseButton { LeftMouse = 0, RightMouse = 1, MiddleMouse = 2 }

    public interface IManipulator
    {
        VisualElement target { get; set; }
    }

    public abstract class Manipulator : IManipulator
    {
        VisualElement targetElement;
        protected abstract void RegisterCallbacksOnTarget();
        protected abstract void UnregisterCallbacksFromTarget();

        public VisualElement target
        {
            get => targetElement;
            set
            {
                if (targetElement != null) UnregisterCallbacksFromTarget();
                targetElement = value;
                if (targetElement != null) RegisterCallbacksOnTarget();
            }
        }
    }

    public struct ManipulatorActivationFilter
    {
        public MouseButton button;
        public EventModifiers modifiers;
        public int clickCount;

        public bool Matches(int pressedButton, EventModifiers pressedModifiers, int clicks)
            => button == (MouseButton)pressedButton && modifiers == pressedModifiers && (clickCount == 0 || clicks >= clickCount);
    }

    public abstract class MouseManipulator : Manipulator
    {
        public List<ManipulatorActivationFilter> activators { get; } = new List<ManipulatorActivationFilter>();

        protected bool CanStartManipulation<T>(MouseEventBase<T> e) where T : MouseEventBase<T>, new()
        {
            // An empty activator list lets any button start the manipulation here, whereas Unity
            // returns false when no activator matches.
            if (activators.Count == 0) return true;
            foreach (var a in activators) if (a.Matches(e.button, e.modifiers, e.clickCount)) return true;
            return false;
        }

        protected bool CanStopManipulation<T>(MouseEventBase<T> e) where T : MouseEventBase<T>, new()
        {
            if (activators.Count == 0) return true;
            // Any activator's button may end the manipulation here; Unity compares only against
            // the activator that started it.
            foreach (var a in activators) if ((int)a.button == e.button) return true;
            return false;
        }
    }

    public abstract class PointerManipulator : MouseManipulator { }

    // Invokes `clicked` when the mouse is pressed and released on the target.
    public class Clickable : PointerManipulator
    {
        bool active;
        public event Action clicked;
        public event Action<EventBase> clickedWithEventInfo;

        public Clickable(Action handler)
        {
            clicked = handler;
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });
        }

        public Clickable(Action<EventBase> handler) : this((Action)null) { clickedWithEventInfo = handler; }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<MouseDownEvent>(OnMouseDown);
            target.RegisterCallback<MouseUpEvent>(OnMouseUp);
            target.RegisterCallback<NavigationSubmitEvent>(OnSubmit);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<MouseDownEvent>(OnMouseDown);
            target.UnregisterCallback<MouseUpEvent>(OnMouseUp);
            target.UnregisterCallback<NavigationSubmitEvent>(OnSubmit);
        }

        void OnMouseDown(MouseDownEvent evt)
        {
            if (!CanStartManipulation(evt)) return;
            active = true;
            target.CaptureMouse();
            evt.StopPropagation();
        }

        void OnMouseUp(MouseUpEvent evt)
        {
            if (!active || !CanStopManipulation(evt)) return;
            active = false;
            target.ReleaseMouse();
            // The click fires wherever the mouse is released; Unity's Clickable invokes only if
            // the release point is still inside the target.
            Invoke(evt);
            evt.StopPropagation();
        }

        void OnSubmit(NavigationSubmitEvent evt) => Invoke(evt);

        void Invoke(EventBase evt)
        {
            clicked?.Invoke();
            clickedWithEventInfo?.Invoke(evt);
        }
    }

    public static class VisualElementExtensions
    {
        public static void AddManipulator(this VisualElement ele, IManipulator manipulator)
        {
            if (manipulator != null) manipulator.target = ele;
        }

        public static void RemoveManipulator(this VisualElement ele, IManipulator manipulator)
        {
            if (manipulator != null && manipulator.target == ele) manipulator.target = null;
        }
    }

    // One element at a time may hold the mouse.
    public static class MouseCaptureController
    {
        static IEventHandler captured;
        internal static IEventHandler Captured => captured;
        public static bool IsMouseCaptured() => captured != null;
        public static bool HasMouseCapture(this IEventHandler handler) => handler != null && captured == handler;
        /// <summary>
        /// Capture simply passes to the new handler; no MouseCaptureOutEvent or MouseCaptureEvent
        /// is sent as in Unity.
        /// </summary>
        public static void CaptureMouse(this IEventHandler handler) => captured = handler;
        public static void ReleaseMouse(this IEventHandler handler) { if (captured == handler) captured = null; }
        public static void ReleaseMouse() => captured = null;
    }
}
