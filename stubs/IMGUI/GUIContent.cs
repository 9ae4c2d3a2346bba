// Stand-in for Unity's UnityEngine.GUIContent (IMGUI): the text, image and tooltip a control shows.
namespace UnityEngine
{
    public class GUIContent
    {
        public string text = "";
        public Texture image;
        public string tooltip = "";

        public GUIContent() { }
        public GUIContent(string text) { this.text = text ?? ""; }
        public GUIContent(string text, string tooltip) { this.text = text ?? ""; this.tooltip = tooltip ?? ""; }
        public GUIContent(Texture image) { this.image = image; }
    }
}
