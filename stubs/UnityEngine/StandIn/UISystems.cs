// Part of the engine stand-in: the registry through which the start reaches every UI system, and the start's answers.
using System.Collections.Generic;
using System.IO;

namespace UnityStandIn
{
    public interface IUISystem
    {
        void Show(TextWriter w);
        bool Click(string name);
        bool Type(string name, string text);
        bool Choose(string name, string value);
        // Presses NAME, moves the pointer BY pixels (right, down) and lets go; only UI Toolkit elements take a drag.
        bool Drag(string name, UnityEngine.Vector2 by) => false;
    }

    public static class UISystems
    {
        // UI Toolkit first, then uGUI, then IMGUI (rank 0, 1, 2), whichever of their assemblies loads first.
        public static readonly List<IUISystem> All = new List<IUISystem>();
        static readonly List<int> s_Ranks = new List<int>();
        // The modifier keys held through the start's click or drag.
        public static UnityEngine.EventModifiers Modifiers;
        public static void Register(IUISystem s, int rank)
        {
            if (All.Contains(s)) return;
            int at = s_Ranks.FindIndex(r => r > rank);
            if (at < 0) at = All.Count;
            All.Insert(at, s);
            s_Ranks.Insert(at, rank);
        }
    }

    // Answers from the start's input for dialogs and devices; an empty queue means the user cancels or says nothing.
    public static class Prompts
    {
        public static readonly Queue<string> Answers = new Queue<string>();
        public static readonly Queue<string> Picks = new Queue<string>();
        public static readonly Queue<string> Speech = new Queue<string>();
        public static string NextAnswer(string fallback) => Answers.Count > 0 ? Answers.Dequeue() : fallback;
        public static string NextPick() => Picks.Count > 0 ? Picks.Dequeue() : null;
    }
}
