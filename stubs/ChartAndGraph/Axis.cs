// Stand-in for the Graph and Chart asset (ChartAndGraph): chart axes and their division settings (held, not drawn).
using UnityEngine;

namespace ChartAndGraph
{
    public class ChartDivisionInfo
    {
        public enum DivisionMessure { DataUnits, TotalDivisions }

        public DivisionMessure Messure = DivisionMessure.TotalDivisions;
        public float UnitsPerDivision = 1f;
        public int Total = 3;
        public float MarkThickness = 0.1f;
        public AutoFloat MarkLength = new AutoFloat(true, 0.5f);
        public int FontSize = 12;
        public string TextPrefix = "";
        public string TextSuffix = "";
        public int FractionDigits = 2;
        public float TextDepth;
        public float TextSeperation = 0.5f;
        public ChartDivisionAligment Alignment = ChartDivisionAligment.Standard;
        /// <summary>The line material; the scene or prefab sets it.</summary>
        public Material Material;
        /// <summary>The label text prefab (with Text and Shadow); the scene or prefab sets it.</summary>
        public UnityEngine.UI.Text TextPrefab;
    }

    public abstract class AxisBase : MonoBehaviour
    {
        public bool WithEdges = true;
        public AxisFormat Format = AxisFormat.Number;
        public ChartDivisionInfo MainDivisions = new ChartDivisionInfo();
        public ChartDivisionInfo SubDivisions = new ChartDivisionInfo();
    }

    public class VerticalAxis : AxisBase { }

    public class HorizontalAxis : AxisBase { }
}
