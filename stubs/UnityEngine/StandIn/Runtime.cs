// Part of the engine stand-in: the frame loop in Unity's order, time, keys from the start's input, logging.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityStandIn
{
    public static class Runtime
    {
        public static float FrameStep = 1f / 30f;
        public static int FrameCount { get; private set; }
        // The frame that work belongs to: between frames, the one just run.
        internal static int CurrentFrame => InFrame ? FrameCount : FrameCount - 1;
        internal static float s_Time, s_UnscaledTime;
        internal static bool InFrame;

        public static Action<Action> GUIDriver;
        // Run after each OnGUI call: IMGUI runs there the window functions that the call asked for.
        public static Action AfterOnGUI;
        public static event Action ExtraGUI;
        public static event Action BeforeFrame, AfterFrame;
        // Raised by Reset after the objects are gone, so other modules can drop their state too.
        public static event Action OnReset;
        public static Dictionary<string, Action<LoadSceneMode>> SceneBuilders = new Dictionary<string, Action<LoadSceneMode>>();

        // ---- input from the start ----
        static readonly HashSet<KeyCode> s_Pending = new HashSet<KeyCode>(), s_Held = new HashSet<KeyCode>(), s_Released = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        public static void PressKey(KeyCode k) => s_Pending.Add(k);
        // A held key (or mouse button) goes down on the next frame and stays down until released.
        public static void HoldKey(KeyCode k) { if (s_Held.Add(k)) s_Pending.Add(k); }
        public static void ReleaseKey(KeyCode k) { if (s_Held.Remove(k)) s_Released.Add(k); }
        public static IReadOnlyCollection<KeyCode> KeysDownThisFrame => s_Down;
        public static IReadOnlyCollection<KeyCode> KeysUpThisFrame => s_Up;
        public static bool IsHeld(KeyCode k) => s_Held.Contains(k) || s_Down.Contains(k);
        // The pointer position in screen pixels (origin bottom left), set by the start or tests; the move and
        // the wheel steps of this frame (cleared after it); a finger on the screen at the pointer while TouchNow is set.
        public static Vector3 MousePosition = new Vector3(960f, 540f, 0f);
        public static Vector2 MouseDelta;
        public static float WheelSteps;
        public static TouchPhase? TouchNow;

        public static void Log(string line)
        {
            lock (s_LogLock) Console.Out.WriteLine(line);
        }
        static readonly object s_LogLock = new object();

        // Runs build with Awake and OnEnable held back until it returns, as Unity loads a scene: the objects
        // and their fields are all in place before the first Awake. SceneManager.LoadScene builds this way.
        public static void Build(Action build)
        {
            Lifecycle.DeferDepth++;
            try { build(); }
            finally { Lifecycle.DeferDepth--; }
            if (Lifecycle.DeferDepth == 0) Lifecycle.ActivateAll();
        }

        public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }

        public static void Frame()
        {
            BeforeFrame?.Invoke();
            InFrame = true;
            s_Up = new HashSet<KeyCode>(s_Down.Where(k => !s_Held.Contains(k)).Concat(s_Released));
            s_Released.Clear();
            s_Down = new HashSet<KeyCode>(s_Pending);
            s_Pending.Clear();
            try
            {
                Net.CompleteFinished();
                Lifecycle.RunStarts();
                CallAll("FixedUpdate");
                CallAll("Update");
                Scheduler.RunInvokes();
                Scheduler.RunCoroutines(false);
                CallAll("LateUpdate");
                Lifecycle.FlushDestroyed(false);
                GuiPhase();
                Scheduler.RunCoroutines(true);
                Lifecycle.FlushDestroyed(false);
                SceneManager.RunPending();
            }
            finally
            {
                InFrame = false;
                FrameCount++;
                s_Time += FrameStep * Time.timeScale;
                s_UnscaledTime += FrameStep;
                MouseDelta = Vector2.zero;
                WheelSteps = 0f;
            }
            AfterFrame?.Invoke();
        }

        static List<Component> Live(string method) =>
            Registry.ActiveGameObjects().SelectMany(g => g.m_Components.ToArray())
                .Where(c => Lifecycle.Has(c, method)).ToList();

        static void CallAll(string method)
        {
            foreach (var c in Live(method))
                if (c.m_Started && Lifecycle.IsLive(c)) Lifecycle.Call(c, method);
        }

        static void GuiPhase()
        {
            var list = Live("OnGUI");
            void CallAllGui()
            {
                foreach (var c in list)
                    if (Lifecycle.IsLive(c)) { Lifecycle.Call(c, "OnGUI"); AfterOnGUI?.Invoke(); }
                ExtraGUI?.Invoke();
            }
            if (list.Count == 0 && ExtraGUI == null) return;
            if (GUIDriver != null) GUIDriver(CallAllGui); else CallAllGui();
        }

        public static void Reset()
        {
            foreach (var go in Registry.Roots.ToArray()) Lifecycle.DestroyNow(go);
            foreach (var o in Registry.Others.ToArray()) Lifecycle.DestroyNow(o);
            Registry.Roots.Clear();
            Registry.Others.Clear();
            Lifecycle.ClearQueues();
            Lifecycle.DeferDepth = 0;
            Scheduler.Clear();
            Net.Clear();
            Resources.ClearRegistered();
            SceneManager.ResetScenes();
            s_Pending.Clear(); s_Down.Clear(); s_Up.Clear(); s_Held.Clear(); s_Released.Clear();
            MousePosition = new Vector3(960f, 540f, 0f); MouseDelta = Vector2.zero; WheelSteps = 0f; TouchNow = null;
            Prompts.Answers.Clear(); Prompts.Picks.Clear(); Prompts.Speech.Clear();
            FrameCount = 0; s_Time = 0f; s_UnscaledTime = 0f;
            Time.timeScale = 1f;
            OnReset?.Invoke();
        }
    }
}
