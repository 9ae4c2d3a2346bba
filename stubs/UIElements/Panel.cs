// Stand-in for Unity's UI Toolkit panel (IPanel) and PanelSettings (UnityEngine.UIElements): the surface a UIDocument's tree lives on; nothing is drawn.
namespace UnityEngine.UIElements
{
    public enum ContextType { Player, Editor }
    public enum PanelScaleMode { ConstantPixelSize, ConstantPhysicalSize, ScaleWithScreenSize }

    public interface IPanel
    {
        VisualElement visualTree { get; }
        ContextType contextType { get; }
    }

    internal class Panel : IPanel
    {
        readonly UIDocument document;
        internal Panel(UIDocument document, VisualElement root) { this.document = document; visualTree = root; }
        public VisualElement visualTree { get; }
        public ContextType contextType => ContextType.Player;

        public Vector2 size
        {
            get
            {
                // The panel size here is the PanelSettings reference resolution (1920 by 1080 by
                // default); in Unity that resolution only drives scaling.
                var s = document != null && document.panelSettings != null ? document.panelSettings.referenceResolution : Vector2Int.zero;
                return s.x > 0 && s.y > 0 ? new Vector2(s.x, s.y) : VisualElement.DefaultPanelSize;
            }
        }
    }

    public class PanelSettings : ScriptableObject
    {
        public ThemeStyleSheet themeStyleSheet;
        public RenderTexture targetTexture;
        public int targetDisplay;
        public float sortingOrder;
        public PanelScaleMode scaleMode = PanelScaleMode.ScaleWithScreenSize;
        public float scale = 1f;
        public Vector2Int referenceResolution = new Vector2Int(1920, 1080);
        public float match;
        public Color clearColor;
        public bool clearColorBuffer = true;
    }

    public class ThemeStyleSheet : StyleSheet { }
}
