// Part of the engine stand-in: coroutines (every yield the project uses) and Invoke/InvokeRepeating timers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityStandIn
{
    internal static class Scheduler
    {
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        sealed class InvokeEntry { public MonoBehaviour Owner; public string Method; public float Due, Repeat; public int Frame; }
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var co = new Coroutine { m_Owner = owner, m_Root = routine, m_MethodName = methodName };
            co.m_Stack.Push(routine);
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }
        internal static void Stop(Func<Coroutine, bool> match)
        {
            foreach (var co in s_Coroutines.Where(match).ToArray()) { co.m_Done = true; s_Coroutines.Remove(co); }
        }

        // Runs the coroutine until its next yield (nested IEnumerators run inside it).
        static void Step(Coroutine co)
        {
            while (!co.m_Done)
            {
                var top = co.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(co); return; }
                if (co.m_Done) return;
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested && !(y is Coroutine)) { co.m_Stack.Push(nested); continue; }
                co.m_Wait = y;
                co.m_WaitStart = Time.time;
                co.m_YieldFrame = Runtime.CurrentFrame;
                return;
            }
        }
        // As in Unity, a coroutine that waits on this one resumes as soon as it ends.
        static void Finish(Coroutine co)
        {
            co.m_Done = true;
            s_Coroutines.Remove(co);
            foreach (var waiter in s_Coroutines.Where(w => w.m_Wait == (object)co).ToArray())
                if (!waiter.m_Done && waiter.m_Owner != null && waiter.m_Owner.gameObject.activeInHierarchy) Step(waiter);
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            switch (co.m_Wait)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForSeconds w: return !endOfFrame && Runtime.FrameCount > co.m_YieldFrame && Time.time >= co.m_WaitStart + w.m_Seconds - 1e-5f;
                case Coroutine c: return !endOfFrame && c.m_Done;
                case AsyncOperation op: return !endOfFrame && op.isDone;
                default: return !endOfFrame && Runtime.FrameCount > co.m_YieldFrame;
            }
        }

        // Frame step: resume the coroutines whose wait is over.
        internal static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in s_Coroutines.ToArray())
            {
                if (co.m_Done) continue;
                // Unity stops a GameObject's coroutines as soon as it is deactivated, but this
                // stub only ends them when a resume pass finds the owner inactive, so a coroutine
                // whose object is deactivated and reactivated between two passes keeps running
                // here.
                if (co.m_Owner == null || !co.m_Owner.gameObject.activeInHierarchy) { Finish(co); continue; }
                if (Ready(co, endOfFrame)) Step(co);
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat) =>
            s_Invokes.Add(new InvokeEntry { Owner = owner, Method = method, Due = Time.time + Math.Max(0f, time), Repeat = repeat, Frame = Runtime.CurrentFrame });
        internal static void CancelInvoke(MonoBehaviour owner, string method) =>
            s_Invokes.RemoveAll(e => e.Owner == (object)owner && (method == null || e.Method == method));
        internal static bool IsInvoking(MonoBehaviour owner, string method) =>
            s_Invokes.Any(e => e.Owner == (object)owner && (method == null || e.Method == method));

        // Frame step: call the Invoke timers that are due.
        internal static void RunInvokes()
        {
            foreach (var e in s_Invokes.ToArray())
            {
                if (e.Owner == null) { s_Invokes.Remove(e); continue; }
                if (Runtime.FrameCount <= e.Frame || Time.time < e.Due - 1e-5f || !s_Invokes.Contains(e)) continue;
                if (e.Repeat >= 0f) e.Due += Math.Max(e.Repeat, Runtime.FrameStep * 0.5f); else s_Invokes.Remove(e);
                var m = Lifecycle.FindMethod(e.Owner.GetType(), e.Method, 0);
                if (m == null) { Debug.LogError($"Trying to Invoke method: {e.Owner.GetType().Name}.{e.Method} couldn't be called."); continue; }
                if (e.Owner.gameObject.activeInHierarchy) Lifecycle.Invoke(e.Owner, m, null);
            }
        }

        internal static void Clear() { s_Coroutines.Clear(); s_Invokes.Clear(); }
    }
}
