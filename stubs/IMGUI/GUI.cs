// Stand-in for Unity's UnityEngine.GUI (IMGUI): fixed-rect controls, drawn into the recorder and answering the start's input.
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
        }

        public static bool Button(Rect position, string text) => Button(position, new GUIContent(text), skin.button);
        public static bool Button(Rect position, string text, GUIStyle style) => Button(position, new GUIContent(text), style);
        public static bool Button(Rect position, GUIContent content) => Button(position, content, skin.button);
        public static bool Button(Rect position, GUIContent content, GUIStyle style) => GUIRecorder.Button("Button", content);

        public static void Label(Rect position, string text) => Label(position, new GUIContent(text), skin.label);
        public static void Label(Rect position, string text, GUIStyle style) => Label(position, new GUIContent(text), style);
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
        public static int SelectionGrid(Rect position, int selected, GUIContent[] content, int xCount, GUIStyle style) =>
            GUIRecorder.Selection("SelectionGrid", null, selected, content);

        public static void DrawTexture(Rect position, Texture image) => DrawTexture(position, image, ScaleMode.StretchToFill);
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) =>
            GUIRecorder.Draw("Texture", new GUIContent(image != null ? image.name : "(none)"));

        // A window records its title, then its contents are drawn in the same pass, laid out from its own corner.
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) => Window(id, clientRect, func, new GUIContent(text), skin.window);
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style) => Window(id, clientRect, func, new GUIContent(text), style);
        public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content, GUIStyle style)
        {
            DoWindow("Window", id, clientRect, func, content);
            return clientRect;
        }
        public static Rect ModalWindow(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
        {
            DoWindow("ModalWindow", id, clientRect, func, new GUIContent(text));
            return clientRect;
        }

        internal static void DoWindow(string type, int id, Rect rect, WindowFunction func, GUIContent content)
        {
            GUIRecorder.Draw(type, content, "#" + id);
            GUIRecorder.Indent(1);
            GUILayoutUtility.BeginArea(new Rect(0, 0, rect.width, rect.height));
            try { func?.Invoke(id); }
            finally
            {
                GUILayoutUtility.EndArea();
                GUIRecorder.Indent(-1);
            }
        }

        public static void DragWindow() { }
        public static void FocusWindow(int windowID) { }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical) => scrollPosition;
        public static void EndScrollView() { }

        public static void SetNextControlName(string name) => GUIRecorder.SetNextControlName(name);
        public static string GetNameOfFocusedControl() => GUIRecorder.FocusedName;
        public static void FocusControl(string name) { GUIRecorder.FocusedName = name ?? ""; }
    }
}
