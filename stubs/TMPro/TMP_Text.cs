// Stand-in for TextMeshPro's TMPro.TMP_Text: base of TMP texts; holds text and style, measures roughly, draws nothing.
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic, IShownControl
    {
        public virtual string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public TMP_FontAsset font { get; set; }
        public bool enableAutoSizing { get; set; }
        public float characterSpacing { get; set; }
        public float wordSpacing { get; set; }
        public VertexGradient colorGradient { get; set; } = new VertexGradient(Color.white, Color.white, Color.white, Color.white);
        public bool enableVertexGradient { get; set; }

        Material sharedMaterial;
        [System.NonSerialized] Material instanceMaterial;

        public Material fontSharedMaterial
        {
            get => sharedMaterial;
            set { sharedMaterial = value; instanceMaterial = null; }
        }

        // This text's own copy of the shared material, made on first use, so changes stay on this text.
        public Material fontMaterial
        {
            get
            {
                if (instanceMaterial == null)
                    instanceMaterial = sharedMaterial != null ? new Material(sharedMaterial) : new Material(Shader.Find("TextMeshPro/Distance Field"));
                return instanceMaterial;
            }
        }

        // Without glyph metrics a line is as high as the font size.
        public float preferredHeight
        {
            get
            {
                if (string.IsNullOrEmpty(text)) return 0f;
                return text.Split('\n').Length * fontSize;
            }
        }

        string IShownControl.Shown => GetType().Name + " \"" + text + "\"";
    }
}
