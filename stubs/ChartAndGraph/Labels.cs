// Stand-in for the Graph and Chart asset (ChartAndGraph): item, category and group label settings (held, not drawn).
using UnityEngine;

namespace ChartAndGraph
{
    public class TextFormatting
    {
        public string Prefix = "";
        public string Suffix = "";
        public string CustomFormat = "";
    }

    public class ItemLabels : MonoBehaviour
    {
        public float Seperation = 1f;
        public ChartOrientedSize Location = new ChartOrientedSize(0f, 0f);
        public int FontSize = 14;
        public float FontSharpness = 1f;
        public ChartLabelAlignment Alignment = ChartLabelAlignment.Base;
        public TextFormatting TextFormat = new TextFormatting();
    }

    public class CategoryLabels : MonoBehaviour { }

    public class GroupLabels : MonoBehaviour { }
}
