// Part of the engine stand-in: web requests run on worker tasks and are completed on the frame loop.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityStandIn
{
    internal static class Net
    {
        static readonly List<Func<bool>> s_Pending = new List<Func<bool>>();
        static readonly List<System.Threading.Tasks.Task> s_Running = new List<System.Threading.Tasks.Task>();
        static readonly object s_Lock = new object();
        // A frame waits this long at most for the requests already under way, so that a quick server (the site
        // stand-in on this machine) answers by the next frame whether frames are run by a user or by a script.
        static readonly TimeSpan Settle = TimeSpan.FromSeconds(2);
        // poll returns true once the operation has been completed on the main thread.
        internal static void Track(Func<bool> poll, System.Threading.Tasks.Task running = null)
        {
            lock (s_Lock) { s_Pending.Add(poll); if (running != null) s_Running.Add(running); }
        }
        internal static void CompleteFinished()
        {
            System.Threading.Tasks.Task[] running;
            lock (s_Lock) { running = s_Running.ToArray(); s_Running.Clear(); }
            if (running.Length > 0) System.Threading.Tasks.Task.WaitAny(new[] { System.Threading.Tasks.Task.WhenAll(running) }, Settle);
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
        internal static void Clear() { lock (s_Lock) { s_Pending.Clear(); s_Running.Clear(); } }
    }
}
