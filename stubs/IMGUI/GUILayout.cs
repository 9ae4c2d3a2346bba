// Stand-in for Unity's UnityEngine.GUILayout (IMGUI): auto-laid-out controls, drawn into the recorder like GUI's.
using UnityStandIn;

namespace UnityEngine
{
    public static class GUILayout
    {
        static GUIContent C(string text) => new GUIContent(text);

        static void Place(GUIContent content, GUIStyle style, GUILayoutOption[] options) =>
            GUILayoutUtility.GetRect(content, style ?? GUI.skin.label, options);

        public static GUILayoutOption Width(float width) => new GUILayoutOption(GUILayoutOption.Kind.Width, width);
        public static GUILayoutOption Height(float height) => new GUILayoutOption(GUILayoutOption.Kind.Height, height);
        public static GUILayoutOption MinWidth(float minWidth) => new GUILayoutOption(GUILayoutOption.Kind.MinWidth, minWidth);
        public static GUILayoutOption MaxWidth(float maxWidth) => new GUILayoutOption(GUILayoutOption.Kind.MaxWidth, maxWidth);
        public static GUILayoutOption MinHeight(float minHeight) => new GUILayoutOption(GUILayoutOption.Kind.MinHeight, minHeight);
        public static GUILayoutOption MaxHeight(float maxHeight) => new GUILayoutOption(GUILayoutOption.Kind.MaxHeight, maxHeight);
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption(GUILayoutOption.Kind.ExpandWidth, expand ? 1 : 0);
        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption(GUILayoutOption.Kind.ExpandHeight, expand ? 1 : 0);

        public static void Space(float pixels) => GUILayoutUtility.Space(pixels);
        /// <summary>
        /// Does nothing here, whereas Unity inserts space that grows to take up the leftover room
        /// in the group.
        /// </summary>
        public static void FlexibleSpace() { }

        public static void BeginHorizontal(params GUILayoutOption[] options) => GUILayoutUtility.BeginGroup(true, options);
        /// <summary>
        /// The style is ignored here, whereas Unity draws it as the group's background; the
        /// overload below ignores its text as well.
        /// </summary>
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) => GUILayoutUtility.BeginGroup(true, options);
        public static void BeginHorizontal(string text, GUIStyle style, params GUILayoutOption[] options) => GUILayoutUtility.BeginGroup(true, options);
        public static void EndHorizontal() => GUILayoutUtility.EndGroup();
        public static void BeginVertical(params GUILayoutOption[] options) => GUILayoutUtility.BeginGroup(false, options);
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) => GUILayoutUtility.BeginGroup(false, options);
        public static void EndVertical() => GUILayoutUtility.EndGroup();

        public static void BeginArea(Rect screenRect) => GUILayoutUtility.BeginArea(screenRect);
        public static void EndArea() => GUILayoutUtility.EndArea();

        /// <summary>
        /// Here the position comes back unchanged and the view is only a vertical group with no
        /// clipping, whereas Unity returns the position after the user scrolls and clips the
        /// contents to the view.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            GUILayoutUtility.BeginGroup(false, options);
            return scrollPosition;
        }
        public static void EndScrollView() => GUILayoutUtility.EndGroup();

        public static bool Button(string text, params GUILayoutOption[] options) => Button(C(text), GUI.skin.button, options);
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => Button(C(text), style, options);
        public static bool Button(GUIContent content, params GUILayoutOption[] options) => Button(content, GUI.skin.button, options);
        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            Place(content, style, options);
            GUI.TakePress(GUILayoutUtility.GetLastRect());
            return GUIRecorder.Button("Button", content, null, GUILayoutUtility.GetLastRect());
        }

        public static void Label(string text, params GUILayoutOption[] options) => Label(C(text), GUI.skin.label, options);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => Label(C(text), style, options);
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            Place(content, style, options);
            GUIRecorder.Draw("Label", content);
        }

        public static void Box(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            Place(C(text), style, options);
            GUIRecorder.Draw("Box", C(text));
        }

        public static string TextField(string text, params GUILayoutOption[] options) => DoText("TextField", text, -1, '\0', GUI.skin.textField, options);
        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) => DoText("TextField", text, -1, '\0', style, options);
        public static string TextField(string text, int maxLength, GUIStyle style, params GUILayoutOption[] options) => DoText("TextField", text, maxLength, '\0', style, options);
        public static string TextArea(string text, params GUILayoutOption[] options) => DoText("TextArea", text, -1, '\0', GUI.skin.textArea, options);
        public static string TextArea(string text, GUIStyle style, params GUILayoutOption[] options) => DoText("TextArea", text, -1, '\0', style, options);
        public static string TextArea(string text, int maxLength, GUIStyle style, params GUILayoutOption[] options) => DoText("TextArea", text, maxLength, '\0', style, options);
        public static string PasswordField(string password, char maskChar, GUIStyle style, params GUILayoutOption[] options) => DoText("PasswordField", password, -1, maskChar, style, options);
        public static string PasswordField(string password, char maskChar, int maxLength, GUIStyle style, params GUILayoutOption[] options) => DoText("PasswordField", password, maxLength, maskChar, style, options);

        static string DoText(string type, string text, int maxLength, char mask, GUIStyle style, GUILayoutOption[] options)
        {
            Place(C(text), style, options);
            return GUIRecorder.Text(type, null, text, maxLength, mask);
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => Toggle(value, C(text), GUI.skin.toggle, options);
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) => Toggle(value, C(text), style, options);
        public static bool Toggle(bool value, GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            Place(content, style, options);
            return GUIRecorder.Toggle(content, value);
        }

        public static int SelectionGrid(int selected, string[] texts, int xCount, GUIStyle style, params GUILayoutOption[] options) =>
            SelectionGrid(selected, System.Array.ConvertAll(texts, C), xCount, style, options);
        /// <summary>
        /// xCount is ignored: the whole grid takes one rect sized for empty content, whereas Unity
        /// lays the items out in xCount columns.
        /// </summary>
        public static int SelectionGrid(int selected, GUIContent[] contents, int xCount, GUIStyle style, params GUILayoutOption[] options)
        {
            Place(C(""), style, options);
            return GUIRecorder.Selection("SelectionGrid", null, selected, contents);
        }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) =>
            HorizontalSlider(value, leftValue, rightValue, GUI.skin.horizontalSlider, GUI.skin.horizontalSliderThumb, options);
        public static float HorizontalSlider(float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb, params GUILayoutOption[] options)
        {
            Place(C(""), slider, options);
            return GUIRecorder.Slider(null, value, leftValue, rightValue);
        }

        /// <summary>
        /// style and options go unused here, whereas Unity's GUILayout.Window sizes the window to
        /// fit its contents.
        /// </summary>
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, GUIStyle style, params GUILayoutOption[] options)
        {
            return GUI.DoWindow("Window", id, screenRect, func, C(text));
        }
    }
}
