// Stand-in for Unity's UnityEngine.UI.Text: a legacy uGUI text label; holds its text and style, shown by the start's `show`.
using UnityStandIn.UI;

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic, IShownControl
    {
        public virtual string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }

        string IShownControl.Shown => "Text \"" + text + "\"";
    }
}
