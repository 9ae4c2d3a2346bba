// Stand-in for Unity's UnityEngine.GUIUtility (IMGUI): control ids, hot/keyboard control, GUI/screen coordinates.
namespace UnityEngine
{
    public static class GUIUtility
    {
        static int nextControlID;

        public static int hotControl { get; set; }
        public static int keyboardControl { get; set; }

        internal static void BeginPass() { nextControlID = 1; }

        // Ids count up through a pass, so the same control gets the same id in every pass.
        public static int GetControlID(FocusType focus) => nextControlID++;

        // GUI space is screen space here, but inside a window, which is offset by its corner (no group offsets are kept).
        internal static Vector2 s_Origin;
        public static Vector2 ScreenToGUIPoint(Vector2 screenPoint) => screenPoint - s_Origin;
        public static Rect GUIToScreenRect(Rect guiRect) => new Rect(guiRect.position + s_Origin, guiRect.size);
    }
}
