// Stand-in for Unity's UnityEngine.Input, Touch and Cursor (engine core): keys, mouse buttons, the pointer, the wheel and a
// finger come from the start's input (UnityStandIn.Runtime: PressKey, HoldKey, MousePosition, MouseDelta, WheelSteps, TouchNow).
using System;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public static class Input
    {
        static readonly Dictionary<string, KeyCode> s_Names = BuildNames();
        static Dictionary<string, KeyCode> BuildNames()
        {
            var d = new Dictionary<string, KeyCode>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyCode k in Enum.GetValues(typeof(KeyCode))) d[k.ToString()] = k;
            for (int i = 0; i < 10; i++) { d[i.ToString()] = KeyCode.Alpha0 + i; d[$"[{i}]"] = KeyCode.Keypad0 + i; }
            d["space"] = KeyCode.Space; d["enter"] = KeyCode.Return; d["return"] = KeyCode.Return; d["escape"] = KeyCode.Escape;
            d["up"] = KeyCode.UpArrow; d["down"] = KeyCode.DownArrow; d["left"] = KeyCode.LeftArrow; d["right"] = KeyCode.RightArrow;
            d["left shift"] = KeyCode.LeftShift; d["right shift"] = KeyCode.RightShift; d["left ctrl"] = KeyCode.LeftControl; d["right ctrl"] = KeyCode.RightControl;
            d["left alt"] = KeyCode.LeftAlt; d["right alt"] = KeyCode.RightAlt; d["page up"] = KeyCode.PageUp; d["page down"] = KeyCode.PageDown;
            return d;
        }
        static KeyCode Key(string name)
        {
            if (name != null && s_Names.TryGetValue(name.Trim(), out var k)) return k;
            throw new ArgumentException($"Input Key named: {name} is unknown");
        }

        public static bool GetKeyDown(KeyCode key) => ((ICollection<KeyCode>)Runtime.KeysDownThisFrame).Contains(key);
        public static bool GetKey(KeyCode key) => Runtime.IsHeld(key);
        public static bool GetKeyUp(KeyCode key) => ((ICollection<KeyCode>)Runtime.KeysUpThisFrame).Contains(key);
        public static bool GetKeyDown(string name) => GetKeyDown(Key(name));
        public static bool GetKey(string name) => GetKey(Key(name));
        public static bool GetKeyUp(string name) => GetKeyUp(Key(name));
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        /// <summary>
        /// Always false for any name here. Unity reads the buttons set up in the Input Manager and
        /// throws ArgumentException for a name that is not set up.
        /// </summary>
        public static bool GetButton(string name) => false;
        public static bool GetButtonDown(string name) => false;
        public static bool GetButtonUp(string name) => false;
        /// <summary>
        /// True only in a frame where a key went down. Unity's anyKey stays true while any key or
        /// mouse button is held.
        /// </summary>
        public static bool anyKey => Runtime.KeysDownThisFrame.Count > 0;
        public static bool anyKeyDown => Runtime.KeysDownThisFrame.Count > 0;
        /// <summary>
        /// Always empty here. Unity gives the characters typed this frame.
        /// </summary>
        public static string inputString => "";
        public static Vector3 mousePosition => Runtime.MousePosition;
        public static Vector2 mouseScrollDelta => new Vector2(0f, Runtime.WheelSteps);
        public static bool mousePresent => true;
        public static bool touchSupported => false;
        public static int touchCount => Runtime.TouchNow != null ? 1 : 0;
        public static Touch[] touches => Runtime.TouchNow is TouchPhase phase
            ? new[] { new Touch { position = Runtime.MousePosition, deltaPosition = Runtime.MouseDelta, phase = phase, tapCount = 1 } } : new Touch[0];
        public static Touch GetTouch(int index) => index < touchCount ? touches[index] : throw new ArgumentException("Index out of bounds.");
        public static bool multiTouchEnabled { get; set; }
        public static Vector3 acceleration => Vector3.zero;

        // The axes the project reads: keyboard arrows/WASD give -1, 0 or 1; the mouse axes give a tenth of the pixels
        // moved this frame, the wheel a tenth a step.
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);
        public static float GetAxisRaw(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return (GetKey(KeyCode.RightArrow) || GetKey(KeyCode.D) ? 1f : 0f) - (GetKey(KeyCode.LeftArrow) || GetKey(KeyCode.A) ? 1f : 0f);
                case "Vertical": return (GetKey(KeyCode.UpArrow) || GetKey(KeyCode.W) ? 1f : 0f) - (GetKey(KeyCode.DownArrow) || GetKey(KeyCode.S) ? 1f : 0f);
                case "Mouse X": return Runtime.MouseDelta.x * 0.1f;
                case "Mouse Y": return Runtime.MouseDelta.y * 0.1f;
                case "Mouse ScrollWheel": return Runtime.WheelSteps * 0.1f;
                default: throw new ArgumentException($"Input Axis {axisName} is not setup.");
            }
        }
        /// <summary>
        /// Does nothing here. Unity sets all axes and buttons back to zero for one frame.
        /// </summary>
        public static void ResetInputAxes() { }
    }

    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }
}
