// Stand-in for Unity's UnityEngine.GUIStyleState (IMGUI): text colour and background of one style state.
namespace UnityEngine
{
    public class GUIStyleState
    {
        public Color textColor = Color.black;
        public Texture2D background;

        public GUIStyleState() { }
        internal GUIStyleState Copy() => new GUIStyleState { textColor = textColor, background = background };
    }
}
