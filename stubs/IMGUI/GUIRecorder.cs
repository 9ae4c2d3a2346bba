// Stand-in machinery for Unity's IMGUI event loop: runs the OnGUI passes of a frame, records the controls
// drawn in the Repaint pass and hands the start's click/type/choose to those controls on the next frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace UnityStandIn
{
    // One control drawn in a pass: running index, kind, label (or control name), shown value, choices.
    public sealed class GUIControl
    {
        public int Index;
        public string Type, Label, Value;
        public string[] Items;
        public int Indent;
        public bool Enabled;
        // Where a button was drawn (GUI pixels on the screen), for the start's drag.
        public Rect? At;

        public override string ToString()
        {
            string s = "[" + Index + "] " + Type + " \"" + Label + "\"";
            if (Value != null) s += " = " + Value;
            if (Items != null) s += " {" + string.Join(" | ", Items) + "}";
            return Enabled ? s : s + " (disabled)";
        }
    }

    public static class GUIRecorder
    {
        // What the start asked for, aimed at a control of the last Repaint pass.
        sealed class Request
        {
            public string Kind, Type, Label, Value;
            public int Index;
            public bool Matches(GUIControl c) => c.Index == Index && c.Type == Type && c.Label == Label;
        }

        static List<GUIControl> drawing = new List<GUIControl>(), last = new List<GUIControl>();
        static readonly List<Request> requests = new List<Request>(), nextFrame = new List<Request>();
        static Request typed; // text held by the focused field until the code keeps it or focus moves
        static int indent;
        static string nextName;

        public static IReadOnlyList<GUIControl> LastFrame => last;
        public static string FocusedName { get; set; } = "";

        [ModuleInitializer]
        internal static void Init()
        {
            Runtime.GUIDriver = Drive;
            Runtime.AfterOnGUI = GUI.RunWindows;
            UISystems.Register(new IMGUISystem(), 2);
            Runtime.OnReset += () =>
            {
                last = new List<GUIControl>();
                requests.Clear();
                nextFrame.Clear();
                typed = null;
                FocusedName = "";
                GUIUtility.hotControl = 0;
                GUI.ResetWindows();
            };
        }

        // One frame of IMGUI: a KeyDown pass per key pressed (a MouseDown pass per mouse button), a MouseMove or,
        // with a button held, a MouseDrag pass when the pointer moved, a ScrollWheel pass when the wheel turned, a
        // MouseUp pass per button let go, a MouseUp pass when a click or choice is asked for (controls act on it,
        // as on a real click), then the Repaint pass that is recorded.
        public static void Drive(Action callAll)
        {
            requests.AddRange(nextFrame);
            nextFrame.Clear();
            var mouse = new Vector2(Runtime.MousePosition.x, Screen.height - Runtime.MousePosition.y);
            // No Layout pass comes before these events, whereas Unity runs an EventType.Layout
            // pass ahead of each event when GUILayout is used.
            foreach (var key in Runtime.KeysDownThisFrame)
                RunPass(IsMouse(key) ? new UnityEngine.Event { type = EventType.MouseDown, button = key - KeyCode.Mouse0, mousePosition = mouse }
                                     : new UnityEngine.Event { type = EventType.KeyDown, keyCode = key, mousePosition = mouse }, callAll);
            if (Runtime.MouseDelta != Vector2.zero)
            {
                int held = Array.FindIndex(new[] { 0, 1, 2 }, b => Runtime.IsHeld(KeyCode.Mouse0 + b));
                RunPass(new UnityEngine.Event { type = held >= 0 ? EventType.MouseDrag : EventType.MouseMove, button = Math.Max(held, 0),
                                                delta = new Vector2(Runtime.MouseDelta.x, -Runtime.MouseDelta.y), mousePosition = mouse }, callAll);
            }
            if (Runtime.WheelSteps != 0)
                RunPass(new UnityEngine.Event { type = EventType.ScrollWheel, mousePosition = mouse }, callAll);
            foreach (var key in Runtime.KeysUpThisFrame)
                if (IsMouse(key)) RunPass(new UnityEngine.Event { type = EventType.MouseUp, button = key - KeyCode.Mouse0, mousePosition = mouse }, callAll);
            if (requests.Count > 0)
            {
                RunPass(new UnityEngine.Event { type = EventType.MouseUp, button = 0, mousePosition = mouse }, callAll);
                foreach (var r in requests) Runtime.Log("IMGUI: control " + r.Index + " \"" + r.Label + "\" was not drawn again");
                requests.Clear();
            }
            RunPass(new UnityEngine.Event { type = EventType.Repaint, mousePosition = mouse }, callAll);
            last = drawing;
            if (typed != null && !last.Exists(typed.Matches)) typed = null;
        }

        static bool IsMouse(KeyCode key) => key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6;

        static void RunPass(UnityEngine.Event e, Action callAll)
        {
            UnityEngine.Event.current = e;
            drawing = new List<GUIControl>();
            indent = 0;
            nextName = null;
            GUI.BeginPass();
            try { callAll(); GUI.RunWindows(); }
            finally { UnityEngine.Event.current = null; }
        }

        internal static void SetNextControlName(string name) { nextName = name; }
        internal static void Indent(int by) { indent += by; }

        // Records a control; its label is the content text, else the tooltip, else the name set by SetNextControlName.
        internal static GUIControl Draw(string type, GUIContent content, string value = null, string[] items = null)
        {
            string label = content?.text ?? "";
            if (label.Length == 0) label = content?.tooltip ?? "";
            if (label.Length == 0 && nextName != null) label = nextName;
            nextName = null;
            var c = new GUIControl { Index = drawing.Count, Type = type, Label = label, Value = value, Items = items, Indent = indent, Enabled = GUI.enabled };
            drawing.Add(c);
            return c;
        }

        static Request Take(GUIControl c)
        {
            int i = requests.FindIndex(r => r.Matches(c));
            if (i < 0) return null;
            var r = requests[i];
            requests.RemoveAt(i);
            return c.Enabled ? r : null;
        }

        internal static bool Button(string type, GUIContent content, string value = null, Rect? at = null)
        {
            var c = Draw(type, content, value);
            if (at is Rect a) c.At = new Rect(a.position + GUIUtility.s_Origin, a.size);
            var r = Take(c);
            if (r == null) return false;
            GUI.changed = true;
            return true;
        }

        internal static bool Toggle(GUIContent content, bool value, string type = "Toggle")
        {
            var c = Draw(type, content);
            var r = Take(c);
            if (r != null)
            {
                bool v = r.Kind == "click" ? !value : ParseBool(r.Value, value);
                GUI.changed |= v != value;
                value = v;
            }
            c.Value = value ? "on" : "off";
            return value;
        }

        static bool ParseBool(string s, bool fallback)
        {
            s = s.Trim().ToLowerInvariant();
            if (s == "true" || s == "on" || s == "yes" || s == "1") return true;
            if (s == "false" || s == "off" || s == "no" || s == "0") return false;
            return fallback;
        }

        internal static string Text(string type, GUIContent content, string value, int maxLength = -1, char mask = '\0')
        {
            var c = Draw(type, content);
            if (typed != null && typed.Matches(c) && c.Enabled && value == typed.Value) typed = null; // the code kept it
            else if (typed != null && typed.Matches(c) && c.Enabled)
            {
                string t = maxLength >= 0 && typed.Value.Length > maxLength ? typed.Value.Substring(0, maxLength) : typed.Value;
                GUI.changed |= t != value;
                value = t;
            }
            value ??= "";
            c.Value = mask != '\0' ? new string(mask, value.Length) : value;
            return value;
        }

        internal static float Slider(GUIContent content, float value, float min, float max)
        {
            var c = Draw("Slider", content);
            var r = Take(c);
            if (r != null && r.Kind == "choose" && float.TryParse(r.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
            {
                v = Mathf.Clamp(v, Mathf.Min(min, max), Mathf.Max(min, max));
                GUI.changed |= v != value;
                value = v;
            }
            c.Value = value.ToString(CultureInfo.InvariantCulture) + " (" + min.ToString(CultureInfo.InvariantCulture) + ".." + max.ToString(CultureInfo.InvariantCulture) + ")";
            return value;
        }

        internal static int Selection(string type, GUIContent content, int selected, GUIContent[] items)
        {
            var names = Array.ConvertAll(items ?? new GUIContent[0], i => i?.text ?? "");
            var c = Draw(type, content, null, names);
            var r = Take(c);
            if (r != null)
            {
                int v = Array.IndexOf(names, r.Value);
                if (v < 0 && int.TryParse(r.Value, out int n) && n >= 0 && n < names.Length) v = n;
                if (v >= 0) { GUI.changed |= v != selected; selected = v; }
            }
            c.Value = selected >= 0 && selected < names.Length ? names[selected] : "(none)";
            return selected;
        }

        // --- the start's side ---

        static readonly string[] Clickable = { "Button", "Toggle", "SelectionGrid", "Foldout", "TreeRow", "HeaderColumn" };
        static readonly string[] Typeable = { "TextField", "TextArea", "PasswordField", "SearchField" };
        static readonly string[] Choosable = { "Slider", "SelectionGrid", "Toggle" };

        // By index, else by label among the wanted kinds (exact, then ignoring case); for grids also by item text.
        static GUIControl Find(string name, string[] kinds, bool byItem)
        {
            if (int.TryParse(name, out int i) && i >= 0 && i < last.Count) return last[i];
            foreach (var cmp in new[] { StringComparison.Ordinal, StringComparison.OrdinalIgnoreCase })
            {
                var c = last.Find(x => Array.IndexOf(kinds, x.Type) >= 0 && string.Equals(x.Label.Trim(), name, cmp));
                if (c == null && byItem)
                    c = last.Find(x => x.Items != null && Array.Exists(x.Items, it => string.Equals(it, name, cmp)));
                if (c != null) return c;
            }
            return null;
        }

        static void Ask(string kind, GUIControl c, string value)
        {
            nextFrame.Add(new Request { Kind = kind, Index = c.Index, Type = c.Type, Label = c.Label, Value = value });
        }

        public static bool Click(string name)
        {
            var c = Find(name, Clickable, true);
            if (c == null) return false;
            typed = null;
            string item = c.Items != null ? Array.Find(c.Items, it => string.Equals(it, name, StringComparison.OrdinalIgnoreCase)) : null;
            Ask(item != null ? "choose" : "click", c, item);
            return true;
        }

        // A text field by index or label; a label names the first field drawn after it.
        public static bool Type(string name, string text)
        {
            var c = Find(name, Typeable, false);
            if (c != null && Array.IndexOf(Typeable, c.Type) < 0)
                c = last.Find(x => x.Index > c.Index && Array.IndexOf(Typeable, x.Type) >= 0);
            if (c == null)
            {
                var before = last.Find(x => x.Label.Trim().TrimEnd(':').Equals(name.TrimEnd(':'), StringComparison.OrdinalIgnoreCase));
                if (before != null) c = last.Find(x => x.Index > before.Index && Array.IndexOf(Typeable, x.Type) >= 0);
            }
            if (c == null) return false;
            typed = new Request { Kind = "type", Index = c.Index, Type = c.Type, Label = c.Label, Value = text ?? "" };
            FocusedName = c.Label;
            return true;
        }

        // A button (a window's resize handle) pressed with the left button, dragged BY pixels (right, down) and let go.
        public static bool Drag(string name, Vector2 by)
        {
            var c = Find(name, Clickable, false);
            if (c?.At == null) return false;
            Vector2 at = c.At.Value.center;
            Runtime.MousePosition = new Vector3(at.x, Screen.height - at.y, 0f);
            Runtime.HoldKey(KeyCode.Mouse0);
            Runtime.Frame();
            Runtime.MouseDelta = new Vector2(by.x, -by.y);
            Runtime.MousePosition += (Vector3)Runtime.MouseDelta;
            Runtime.Frame();
            Runtime.ReleaseKey(KeyCode.Mouse0);
            return true;
        }

        public static bool Choose(string name, string value)
        {
            var c = Find(name, Choosable, false);
            if (c == null) return false;
            Ask("choose", c, value);
            return true;
        }

        public static void Show(TextWriter w)
        {
            if (last.Count == 0) return;
            w.WriteLine("IMGUI");
            foreach (var c in last) w.WriteLine(new string(' ', 2 + 2 * c.Indent) + c);
        }

        sealed class IMGUISystem : IUISystem
        {
            public void Show(TextWriter w) => GUIRecorder.Show(w);
            public bool Click(string name) => GUIRecorder.Click(name);
            public bool Type(string name, string text) => GUIRecorder.Type(name, text);
            public bool Choose(string name, string value) => GUIRecorder.Choose(name, value);
            public bool Drag(string name, Vector2 by) => GUIRecorder.Drag(name, by);
        }
    }
}
