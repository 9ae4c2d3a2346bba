// Stand-in for UniTask's player-loop hook (Cysharp.Threading.Tasks): continuations for the main thread, run before each frame.
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using UnityStandIn;

namespace Cysharp.Threading.Tasks
{
    static class MainThread
    {
        static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        static int id = -1;

        /// <summary>The thread that loads this library (the start's) is the main thread until a frame says otherwise.</summary>
        [ModuleInitializer]
        internal static void Hook()
        {
            id = Environment.CurrentManagedThreadId;
            Runtime.BeforeFrame += Run;
            Runtime.OnReset += () => queue.Clear();
        }

        internal static bool IsCurrent => Environment.CurrentManagedThreadId == id;

        internal static void Post(Action continuation) => queue.Enqueue(continuation);

        /// <summary>Runs what was queued before this frame; what those post again waits for the next one.</summary>
        static void Run()
        {
            id = Environment.CurrentManagedThreadId;
            for (int n = queue.Count; n > 0 && queue.TryDequeue(out Action a); n--)
                a();
        }
    }
}
