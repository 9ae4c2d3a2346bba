// The start's input: one command a line (shared/DESIGN.md, "How a user drives the start").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Klak.Ndi;
using RenderHeads.Media.AVProLiveCamera;
using UnityStandIn;
using UnityEngine;

namespace IveStart
{
    public static class Commands
    {
        /// <summary>Runs one command line; returns false on quit.</summary>
        public static bool Run(string line, TextWriter output)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return true;
            string[] words = line.Split(' ', 2);
            string verb = words[0].ToLowerInvariant();
            string rest = words.Length > 1 ? words[1].Trim() : "";
            switch (verb)
            {
                case "quit":
                    return false;
                case "frames":
                    Runtime.Frames(rest.Length > 0 ? int.Parse(rest) : 1);
                    break;
                case "show":
                    foreach (IUISystem ui in UISystems.All) ui.Show(output);
                    ShowWorld(output);
                    break;
                case "click":
                    UISystems.Modifiers = Modifiers(ref rest);
                    try { Reach(output, rest, ui => ui.Click(rest)); }
                    finally { UISystems.Modifiers = EventModifiers.None; }
                    break;
                case "drag":
                    {
                        UISystems.Modifiers = Modifiers(ref rest);
                        string[] w = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        string name = string.Join(" ", w.Take(w.Length - 2));
                        try
                        {
                            if (w.Length < 3 || !Number(w[^2], out float dx) || !Number(w[^1], out float dy)) output.WriteLine("drag [ctrl|alt|shift] NAME DX DY");
                            else Reach(output, name, ui => ui.Drag(name, new Vector2(dx, dy)));
                        }
                        finally { UISystems.Modifiers = EventModifiers.None; }
                        break;
                    }
                case "pointer":
                    Pointer(rest, output);
                    break;
                case "wheel":
                    {
                        string[] w = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        List<KeyCode> keys = w.Skip(1).Select(ModifierKey).ToList();
                        if (w.Length < 1 || !Number(w[0], out float steps) || keys.Contains(KeyCode.None)) { output.WriteLine("wheel STEPS [ctrl|alt|shift]"); break; }
                        keys.ForEach(Runtime.HoldKey);
                        Runtime.WheelSteps = steps;
                        Runtime.Frame();
                        keys.ForEach(Runtime.ReleaseKey);
                        break;
                    }
                case "plug":
                case "unplug":
                    Plug(verb == "plug", rest, output);
                    break;
                case "hand":
                    {
                        string[] w = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        if (w.Length < 3 || !Number(w[0], out float x) || !Number(w[1], out float y)
                            || !Enum.TryParse(w[2], true, out InteractionManager.HandEventType state) || w.Length > 3 && w[3] != "left")
                        { output.WriteLine("hand X Y grip|release [left]"); break; }
                        InteractionManager.FeedHand(w.Length == 3, new Vector3(x / Screen.width, y / Screen.height, 0f), state);
                        Runtime.Frame();
                        break;
                    }
                case "type":
                case "choose":
                    {
                        string[] nv = rest.Split(' ', 2);
                        string value = nv.Length > 1 ? nv[1] : "";
                        Reach(output, nv[0], ui => verb == "type" ? ui.Type(nv[0], value) : ui.Choose(nv[0], value));
                        break;
                    }
                case "key":
                    if (Enum.TryParse(rest, true, out KeyCode key)) { Runtime.PressKey(key); Runtime.Frame(); }
                    else output.WriteLine("no key " + rest);
                    break;
                case "menu":
                    if (!EditorRunner.RunMenu(rest)) output.WriteLine("no menu " + rest);
                    break;
                case "answer":
                    Prompts.Answers.Enqueue(rest);
                    break;
                case "pick":
                    Prompts.Picks.Enqueue(rest);
                    break;
                case "say":
                    Prompts.Speech.Enqueue(rest);
                    Runtime.Frame();
                    break;
                default:
                    output.WriteLine("unknown command " + verb);
                    break;
            }
            return true;
        }

        static bool Number(string word, out float value) => float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        // The key that a modifier word holds down (None for any other word).
        static KeyCode ModifierKey(string word) => word.ToLowerInvariant() switch
        {
            "ctrl" => KeyCode.LeftControl,
            "alt" => KeyCode.LeftAlt,
            "shift" => KeyCode.LeftShift,
            _ => KeyCode.None,
        };

        // Takes the leading modifier words (ctrl, alt, shift) off a click or drag.
        static EventModifiers Modifiers(ref string rest)
        {
            var mods = EventModifiers.None;
            for (string[] w = rest.Split(' ', 2); w.Length > 1 && ModifierKey(w[0]) != KeyCode.None; w = rest.Split(' ', 2))
            {
                mods |= ModifierKey(w[0]) == KeyCode.LeftControl ? EventModifiers.Control : ModifierKey(w[0]) == KeyCode.LeftAlt ? EventModifiers.Alt : EventModifiers.Shift;
                rest = w[1].Trim();
            }
            return mods;
        }

        // pointer X Y [FRAMES] [left|right|middle|touch] [ctrl|alt|shift]: the pointer moves to X Y (screen pixels, from
        // the bottom left) over FRAMES frames, the axes giving each frame's move. With a button (or a finger), it goes
        // down where the pointer is, a frame before the move, and up a frame after; the modifier keys are held through.
        static void Pointer(string rest, TextWriter output)
        {
            var numbers = new List<float>();
            var keys = new List<KeyCode>();
            KeyCode button = KeyCode.None;
            bool touch = false;
            foreach (string w in rest.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                int b = Array.IndexOf(new[] { "left", "right", "middle" }, w.ToLowerInvariant());
                if (Number(w, out float n)) numbers.Add(n);
                else if (b >= 0) button = KeyCode.Mouse0 + b;
                else if (w.ToLowerInvariant() == "touch") touch = true;
                else if (ModifierKey(w) != KeyCode.None) keys.Add(ModifierKey(w));
                else numbers.Clear();
            }
            if (numbers.Count < 2 || numbers.Count > 3)
            {
                output.WriteLine("pointer X Y [FRAMES] [left|right|middle|touch] [ctrl|alt|shift]");
                return;
            }
            int frames = numbers.Count > 2 ? Math.Max(1, (int)numbers[2]) : 1;
            Vector3 from = Runtime.MousePosition, to = new Vector3(numbers[0], numbers[1], 0f);
            bool press = button != KeyCode.None || touch;
            keys.ForEach(Runtime.HoldKey);
            if (button != KeyCode.None) Runtime.HoldKey(button);
            if (press)
            {
                if (touch) Runtime.TouchNow = TouchPhase.Began;
                Runtime.Frame();
            }
            for (int i = 1; i <= frames; i++)
            {
                Vector3 at = Vector3.Lerp(from, to, (float)i / frames);
                Runtime.MouseDelta = at - Runtime.MousePosition;
                Runtime.MousePosition = at;
                if (touch) Runtime.TouchNow = Runtime.MouseDelta == Vector2.zero ? TouchPhase.Stationary : TouchPhase.Moved;
                Runtime.Frame();
            }
            keys.ForEach(Runtime.ReleaseKey);
            if (button != KeyCode.None) Runtime.ReleaseKey(button);
            if (press)
            {
                if (touch) Runtime.TouchNow = TouchPhase.Ended;
                Runtime.Frame();
                Runtime.TouchNow = null;
            }
        }

        // plug|unplug camera NAME [WIDTHxHEIGHT] | ndi NAME | mic NAME | kinect [USER]: a device (or an NDI source) comes
        // or goes; the Kinect sensor is plugged with the id of a tracked user in front of it, or nobody.
        static void Plug(bool plug, string rest, TextWriter output)
        {
            string[] w = rest.Split(' ', 2);
            string kind = w[0].ToLowerInvariant(), name = w.Length > 1 ? w[1].Trim() : "";
            switch (kind)
            {
                case "camera":
                    {
                        int width = 1920, height = 1080;
                        string[] size = name.Split(' ').Last().Split('x');
                        if (name.Contains(' ') && size.Length == 2 && int.TryParse(size[0], out int sw) && int.TryParse(size[1], out int sh))
                        {
                            (width, height) = (sw, sh);
                            name = name.Substring(0, name.LastIndexOf(' '));
                        }
                        AVProLiveCameraManager.Devices.RemoveAll(d => d.Name == name);
                        if (plug) AVProLiveCameraManager.Devices.Add(new AVProLiveCameraDevice(name, width, height));
                        break;
                    }
                case "ndi":
                    NdiFinder.Sources.Remove(name);
                    if (plug) NdiFinder.Sources.Add(name);
                    break;
                case "mic":
                    Microphone.Plugged.Remove(name);
                    Microphone.End(name);
                    if (plug) Microphone.Plugged.Add(name);
                    break;
                case "kinect":
                    KinectManager.SensorConnected = plug;
                    KinectManager.TrackedUserId = plug && long.TryParse(name, out long user) ? user : 0;
                    break;
                default:
                    output.WriteLine("plug|unplug camera NAME [WIDTHxHEIGHT] | ndi NAME | mic NAME | kinect [USER]");
                    return;
            }
            Runtime.Frame();
        }

        // The renderer's part: what the main camera looks at, and the player's items that are shown.
        private static void ShowWorld(TextWriter output)
        {
            if (IVE_Main.IVE_ROOT == null || Camera.main == null) return;
            Transform cam = Camera.main.transform;
            output.WriteLine("[3D] camera " + cam.position + " rotation " + cam.eulerAngles + " fov " + Camera.main.fieldOfView);
            // The cameras drawn in a part of the screen (the desk's thumbnails), in screen pixels from the bottom left.
            foreach (Camera c in Camera.allCameras)
                if (c != Camera.main && c.targetTexture == null && c.rect != new Rect(0, 0, 1, 1))
                    output.WriteLine("  camera " + c.name + " on screen at " + c.pixelRect.ToString("F0"));
            // The project's items, then those taken out of it (an item brought to the foreground), by their full path.
            Transform root = IVE_Main.IVE_ROOT.transform;
            foreach (IVE_Item item in root.GetComponentsInChildren<IVE_Item>().Concat(UnityEngine.Object.FindObjectsOfType<IVE_Item>().Where(i => !i.transform.IsChildOf(root))))
            {
                string path = item.name;
                for (Transform t = item.transform.parent; t != null && t != root; t = t.parent)
                    path = t.name + "/" + path;
                // A live camera or NDI item shows its source.
                string source = item.GetComponentInChildren<AVProLiveCamera>()?.Device?.Name ?? item.GetComponentInChildren<NdiReceiver>()?.ndiName;
                // Where the item is on the screen (pixels from the bottom left), when the camera sees it.
                Vector3 screen = Camera.main.WorldToScreenPoint(item.transform.position);
                bool seen = screen.z > 0 && screen.x >= 0 && screen.x <= Screen.width && screen.y >= 0 && screen.y <= Screen.height;
                output.WriteLine("  " + path + " " + (item.Item != null ? item.Item.type.ToString() : "") + " at " + item.transform.position
                                 + (seen ? " on screen (" + Mathf.Round(screen.x) + ", " + Mathf.Round(screen.y) + ")" : "")
                                 + (string.IsNullOrEmpty(source) ? "" : " showing " + source));
            }
            // The Kinect's hand cursor, while a sensor is plugged in.
            if (KinectManager.SensorConnected && InteractionManager.Instance != null && InteractionManager.Instance.guiHandCursor != null)
                output.WriteLine("[Kinect] user " + KinectManager.TrackedUserId + ", hand cursor " + InteractionManager.Instance.guiHandCursor.color);
        }

        // Acts on the first UI system that has a visible NAME, then runs a frame so the handlers' effects show.
        private static void Reach(TextWriter output, string name, Func<IUISystem, bool> act)
        {
            foreach (IUISystem ui in UISystems.All)
            {
                if (act(ui)) { Runtime.Frame(); return; }
            }
            output.WriteLine("nothing visible is named " + name);
        }
    }
}
