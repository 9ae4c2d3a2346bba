// Stand-in for Unity's UI Toolkit CallbackEventHandler and Focusable (UnityEngine.UIElements): callback lists, dispatch with trickle-down and bubble-up, focus.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public abstract class CallbackEventHandler : IEventHandler
    {
        class Registration
        {
            public Type eventType;
            public Delegate key;
            public object userArgs;
            public TrickleDown phase;
            public Action<EventBase> invoke;
        }

        readonly List<Registration> callbacks = new List<Registration>();

        void Add(Type type, Delegate key, object args, TrickleDown phase, Action<EventBase> invoke)
        {
            // Registering the same callback twice for the same phase keeps one registration, as in Unity.
            if (callbacks.Exists(r => r.eventType == type && r.phase == phase && Equals(r.key, key))) return;
            callbacks.Add(new Registration { eventType = type, key = key, userArgs = args, phase = phase, invoke = invoke });
        }

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
            => Add(typeof(TEventType), callback, null, useTrickleDown, e => callback((TEventType)e));

        public void RegisterCallback<TEventType, TUserArgsType>(EventCallback<TEventType, TUserArgsType> callback, TUserArgsType userArgs, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
            => Add(typeof(TEventType), callback, userArgs, useTrickleDown, e => callback((TEventType)e, userArgs));

        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
            => callbacks.RemoveAll(r => r.eventType == typeof(TEventType) && r.phase == useTrickleDown && Equals(r.key, callback));

        public void UnregisterCallback<TEventType, TUserArgsType>(EventCallback<TEventType, TUserArgsType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
            => callbacks.RemoveAll(r => r.eventType == typeof(TEventType) && r.phase == useTrickleDown && Equals(r.key, callback));

        internal bool HasCallback(Type eventType) => callbacks.Exists(r => r.eventType == eventType);

        // Runs this element's callbacks for one phase: trickle-down ones, bubble-up ones, or all (at target).
        internal void Invoke(EventBase e, PropagationPhase phase)
        {
            e.currentTarget = this;
            e.propagationPhase = phase;
            foreach (var r in callbacks.ToArray())
            {
                if (e.isImmediatePropagationStopped) break;
                if (r.eventType != e.GetType()) continue;
                if (phase == PropagationPhase.TrickleDown && r.phase != TrickleDown.TrickleDown) continue;
                if (phase == PropagationPhase.BubbleUp && r.phase != TrickleDown.NoTrickleDown) continue;
                // A callback that throws is logged and the dispatch goes on, as in Unity.
                try { r.invoke(e); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
        }

        // As Unity's dispatcher does, an event sent while another is being dispatched waits in a queue and is
        // dispatched, in order, once the current one is done.
        static readonly Queue<(CallbackEventHandler handler, EventBase e)> s_Queue = new Queue<(CallbackEventHandler, EventBase)>();
        static bool s_Dispatching;

        public virtual void SendEvent(EventBase e)
        {
            if (e.target == null) e.target = this;
            s_Queue.Enqueue((this, e));
            if (s_Dispatching) return;
            s_Dispatching = true;
            try { while (s_Queue.Count > 0) { var q = s_Queue.Dequeue(); q.handler.Dispatch(q.e); } }
            finally { s_Dispatching = false; s_Queue.Clear(); }
        }

        internal abstract void Dispatch(EventBase e);
    }

    public abstract class Focusable : CallbackEventHandler
    {
        internal static Focusable focused;
        public virtual bool focusable { get; set; }
        public int tabIndex { get; set; }
        public bool delegatesFocus { get; set; }

        /// <summary>
        /// Unlike Unity, which focuses only an element on a panel that can take focus, this stub
        /// ignores focusable and focuses any element. The focused element is one static field, not
        /// one per panel.
        /// </summary>
        public virtual void Focus()
        {
            if (focused == this) return;
            var old = focused;
            old?.Blur();
            focused = this;
            SendEvent(new FocusInEvent { target = this, relatedTarget = old });
            SendEvent(new FocusEvent { target = this, relatedTarget = old });
        }

        public virtual void Blur()
        {
            if (focused != this) return;
            focused = null;
            // FocusOut and Blur carry no relatedTarget here; in Unity they name the element
            // gaining focus.
            SendEvent(new FocusOutEvent { target = this });
            SendEvent(new BlurEvent { target = this });
        }
    }
}
