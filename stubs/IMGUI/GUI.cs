// Stand-in for Unity's UnityEngine.GUI (IMGUI): fixed-rect controls, drawn into the recorder and answering the start's input.
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
    public static class GUI
    {
        public delegate void WindowFunction(int id);

        static GUISkin s_Skin;
        public static GUISkin skin { get => s_Skin ??= new GUISkin(); set => s_Skin = value; }
        public static Color color = Color.white, backgroundColor = Color.white, contentColor = Color.white;
        public static bool enabled = true, changed;
        public static int depth;

        internal static void BeginPass()
        {
            enabled = true;
            changed = false;
            GUILayoutUtility.BeginPass();
            GUIUtility.BeginPass();
            s_Windows.Clear();
        }

        public static bool Button(Rect position, string text) => Button(position, new GUIContent(text), skin.button);
        public static bool Button(Rect position, string text, GUIStyle style) => Button(position, new GUIContent(text), style);
        public static bool Button(Rect position, GUIContent content) => Button(position, content, skin.button);
        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            TakePress(position);
            return GUIRecorder.Button("Button", content, null, position);
        }

        // A button takes a mouse press inside it, so the window under it does not see it.
        internal static void TakePress(Rect position)
        {
            if (Event.current != null && Event.current.type == EventType.MouseDown && position.Contains(Event.current.mousePosition)) Event.current.Use();
        }

        public static void Label(Rect position, string text) => Label(position, new GUIContent(text), skin.label);
        public static void Label(Rect position, string text, GUIStyle style) => Label(position, new GUIContent(text), style);
        /// <summary>
        /// Position and style are ignored and only the content is recorded, whereas Unity draws the
        /// text inside the given rect.
        /// </summary>
        public static void Label(Rect position, GUIContent content, GUIStyle style) => GUIRecorder.Draw("Label", content);

        public static void Box(Rect position, string text) => Box(position, new GUIContent(text), skin.box);
        public static void Box(Rect position, string text, GUIStyle style) => Box(position, new GUIContent(text), style);
        public static void Box(Rect position, GUIContent content, GUIStyle style) => GUIRecorder.Draw("Box", content);

        public static string TextField(Rect position, string text) => TextField(position, text, skin.textField);
        public static string TextField(Rect position, string text, GUIStyle style) => GUIRecorder.Text("TextField", null, text);

        public static bool Toggle(Rect position, bool value, string text) => Toggle(position, value, new GUIContent(text), skin.toggle);
        public static bool Toggle(Rect position, bool value, string text, GUIStyle style) => Toggle(position, value, new GUIContent(text), style);
        public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style) => GUIRecorder.Toggle(content, value);

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) =>
            GUIRecorder.Slider(null, value, leftValue, rightValue);
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb) =>
            GUIRecorder.Slider(null, value, leftValue, rightValue);

        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount) =>
            SelectionGrid(position, selected, System.Array.ConvertAll(texts, t => new GUIContent(t)), xCount, skin.button);
        /// <summary>
        /// Position, xCount and style are ignored here, whereas Unity lays the choices out as
        /// buttons in xCount columns.
        /// </summary>
        public static int SelectionGrid(Rect position, int selected, GUIContent[] content, int xCount, GUIStyle style) =>
            GUIRecorder.Selection("SelectionGrid", null, selected, content);

        public static void DrawTexture(Rect position, Texture image) => DrawTexture(position, image, ScaleMode.StretchToFill);
        /// <summary>
        /// Only the texture's name is recorded; position and scaleMode are ignored, whereas Unity
        /// draws the image scaled by that mode.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) =>
            GUIRecorder.Draw("Texture", new GUIContent(image != null ? image.name : "(none)"));

        // A window's function runs after the OnGUI that called it (as in Unity, so the caller's own assignment of the
        // returned rect comes first): it records its title, then its contents laid out from its own corner, with the
        // mouse in the window's coordinates. The rect returned is the one given, moved by DragWindow since the last call.
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) => Window(id, clientRect, func, new GUIContent(text), skin.window);
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style) => Window(id, clientRect, func, new GUIContent(text), style);
        public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content, GUIStyle style) =>
            DoWindow("Window", id, clientRect, func, content);
        /// <summary>
        /// This stub queues a modal window like any other window, while Unity's modal window keeps
        /// other GUI controls from taking input while it is shown.
        /// </summary>
        public static Rect ModalWindow(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style) =>
            DoWindow("ModalWindow", id, clientRect, func, new GUIContent(text));

        static readonly List<(string type, int id, Rect rect, WindowFunction func, GUIContent content)> s_Windows =
            new List<(string, int, Rect, WindowFunction, GUIContent)>();
        static readonly Dictionary<int, Vector2> s_Moved = new Dictionary<int, Vector2>();
        static Rect s_Window;
        static int s_WindowId;

        internal static Rect DoWindow(string type, int id, Rect rect, WindowFunction func, GUIContent content)
        {
            if (s_Moved.Remove(id, out Vector2 by)) rect.position += by;
            s_Windows.Add((type, id, rect, func, content));
            return rect;
        }

        internal static void RunWindows()
        {
            while (s_Windows.Count > 0)
            {
                var (type, id, rect, func, content) = s_Windows[0];
                s_Windows.RemoveAt(0);
                GUIRecorder.Draw(type, content, "#" + id + " " + rect.ToString("F0"));
                GUIRecorder.Indent(1);
                GUILayoutUtility.BeginArea(new Rect(0, 0, rect.width, rect.height));
                Event e = Event.current;
                if (e != null) e.mousePosition -= rect.position;
                GUIUtility.s_Origin = rect.position;
                (s_Window, s_WindowId) = (rect, id);
                try { func?.Invoke(id); }
                catch (System.Exception ex) { Debug.LogException(ex); }
                finally
                {
                    if (e != null) e.mousePosition += rect.position;
                    GUIUtility.s_Origin = Vector2.zero;
                    GUILayoutUtility.EndArea();
                    GUIRecorder.Indent(-1);
                }
            }
        }

        internal static void ResetWindows()
        {
            s_Windows.Clear();
            s_Moved.Clear();
        }

        // A press in the window takes the hot control; while it is held, the pointer's drag moves the window.
        public static void DragWindow()
        {
            int id = GUIUtility.GetControlID(FocusType.Passive);
            Event e = Event.current;
            if (e == null) return;
            if (e.type == EventType.MouseDown && new Rect(0, 0, s_Window.width, s_Window.height).Contains(e.mousePosition))
            {
                GUIUtility.hotControl = id;
                e.Use();
            }
            else if (e.type == EventType.MouseDrag && GUIUtility.hotControl == id)
            {
                s_Moved[s_WindowId] = (s_Moved.TryGetValue(s_WindowId, out Vector2 by) ? by : Vector2.zero) + e.delta;
                e.Use();
            }
            else if (e.type == EventType.MouseUp && GUIUtility.hotControl == id)
                GUIUtility.hotControl = 0;
        }
        /// <summary>
        /// Does nothing here, whereas Unity brings the window to the front and gives it focus.
        /// </summary>
        public static void FocusWindow(int windowID) { }

        /// <summary>
        /// Returns scrollPosition unchanged and clips nothing, whereas Unity draws the scrollbars,
        /// handles their input and the scroll wheel, and returns the new position.
        /// </summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical) => scrollPosition;
        public static void EndScrollView() { }

        public static void SetNextControlName(string name) => GUIRecorder.SetNextControlName(name);
        public static string GetNameOfFocusedControl() => GUIRecorder.FocusedName;
        public static void FocusControl(string name) { GUIRecorder.FocusedName = name ?? ""; }
    }
}
