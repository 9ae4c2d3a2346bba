// Stand-in for Unity's UI Toolkit event base (UnityEngine.UIElements): EventBase, EventBase<T>, callbacks, IEventHandler.
using System;

namespace UnityEngine.UIElements
{
    public delegate void EventCallback<in TEventType>(TEventType evt);
    public delegate void EventCallback<in TEventType, in TCallbackArgs>(TEventType evt, TCallbackArgs userArgs);

    public enum TrickleDown { NoTrickleDown, TrickleDown }
    public enum PropagationPhase { None, TrickleDown, AtTarget, BubbleUp }

    public interface IEventHandler
    {
        void SendEvent(EventBase e);
    }

    public abstract class EventBase : IDisposable
    {
        public IEventHandler target { get; set; }
        public IEventHandler currentTarget { get; internal set; }
        public PropagationPhase propagationPhase { get; internal set; }
        public bool bubbles { get; protected set; }
        public bool tricklesDown { get; protected set; }
        /// <summary>
        /// Wall-clock milliseconds from DateTime.Now, not time since startup as in Unity.
        /// </summary>
        public long timestamp { get; } = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
        public bool isPropagationStopped { get; private set; }
        public bool isImmediatePropagationStopped { get; private set; }
        public bool isDefaultPrevented { get; private set; }
        // Pointer, mouse and key events do not reach disabled elements.
        internal bool skipDisabled;

        public void StopPropagation() => isPropagationStopped = true;
        public void StopImmediatePropagation() { isPropagationStopped = true; isImmediatePropagationStopped = true; }
        public void PreventDefault() => isDefaultPrevented = true;
        public void Dispose() { }
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        /// <summary>
        /// Always builds a new event. Unlike Unity, nothing is pooled, so Dispose releases nothing.
        /// </summary>
        public static T GetPooled() => new T();
        public static T GetPooled(IEventHandler target) { var e = new T(); e.target = target; return e; }
    }
}
