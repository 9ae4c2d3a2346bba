// Stand-in for Unity's UnityEngine.UI.Image: shows a sprite (held, not drawn).
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }
}
