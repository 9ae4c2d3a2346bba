// Stand-in for Unity's UI Toolkit Image (UnityEngine.UIElements): holds the texture or sprite it would draw.
namespace UnityEngine.UIElements
{
    public class Image : VisualElement
    {
        public static readonly string ussClassName = "unity-image";
        public Image() { AddToClassList(ussClassName); }

        public Texture image { get; set; }
        public Sprite sprite { get; set; }
        public ScaleMode scaleMode { get; set; } = ScaleMode.ScaleToFit;
        public Color tintColor { get; set; } = Color.white;

        internal override string Describe() => image != null ? "image " + image.name : sprite != null ? "sprite " + sprite.name : "";
    }
}
