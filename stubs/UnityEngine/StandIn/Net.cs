// Part of the engine stand-in: web requests run on worker tasks and are completed on the frame loop.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityStandIn
{
    internal static class Net
    {
        static readonly List<Func<bool>> s_Pending = new List<Func<bool>>();
        static readonly object s_Lock = new object();
        // poll returns true once the operation has been completed on the main thread.
        internal static void Track(Func<bool> poll) { lock (s_Lock) s_Pending.Add(poll); }
        internal static void CompleteFinished()
        {
            Func<bool>[] list;
            lock (s_Lock) list = s_Pending.ToArray();
            foreach (var p in list)
            {
                bool done;
                try { done = p(); }
                catch (Exception e) { UnityEngine.Debug.LogException(e); done = true; }
                if (done) lock (s_Lock) s_Pending.Remove(p);
            }
        }
        internal static void Clear() { lock (s_Lock) s_Pending.Clear(); }
    }
}
