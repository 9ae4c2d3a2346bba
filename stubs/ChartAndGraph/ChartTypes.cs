// Stand-in for the Graph and Chart asset (ChartAndGraph): the small value types and enums that the charts use.
using System;

namespace ChartAndGraph
{
    public enum ChartLabelAlignment { Base, Top }
    public enum ChartDivisionAligment { Standard }
    public enum AxisFormat { Number, DateTime }

    /// <summary>A size along the chart's breadth and depth; compared by value.</summary>
    public class ChartOrientedSize
    {
        public float Breadth;
        public float Depth;

        public ChartOrientedSize(float breadth, float depth)
        {
            Breadth = breadth;
            Depth = depth;
        }

        public override bool Equals(object obj) => obj is ChartOrientedSize o && o.Breadth == Breadth && o.Depth == Depth;
        public override int GetHashCode() => HashCode.Combine(Breadth, Depth);
    }

    /// <summary>A value that is either computed by the chart (automatic) or fixed.</summary>
    public struct AutoFloat
    {
        public bool Automatic;
        public float Value;

        public AutoFloat(bool automatic, float value)
        {
            Automatic = automatic;
            Value = value;
        }
    }

    public struct MaterialTiling
    {
        public bool EnableTiling;
        public float TileFactor;

        public MaterialTiling(bool enableTiling, float tileFactor)
        {
            EnableTiling = enableTiling;
            TileFactor = tileFactor;
        }
    }

    public struct DoubleVector2
    {
        public double x;
        public double y;

        public DoubleVector2(double x, double y)
        {
            this.x = x;
            this.y = y;
        }
    }

    /// <summary>The material a category is drawn with.</summary>
    public class ChartDynamicMaterial
    {
        public UnityEngine.Material Normal;

        public ChartDynamicMaterial(UnityEngine.Material normal)
        {
            Normal = normal;
        }
    }

    /// <summary>Dates on a chart axis are plain numbers: seconds since 1 January 1970.</summary>
    public static class ChartDateUtility
    {
        static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static double DateToValue(DateTime date) =>
            (DateTime.SpecifyKind(date, DateTimeKind.Utc) - Epoch).TotalSeconds;
    }
}
