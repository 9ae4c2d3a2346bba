using ChartAndGraph;
using UnityEngine;

namespace BelneTec
{
    /// <summary>
    /// Base for the chart-type settings. It holds only Mode, which each subclass copies and
    /// compares through base.
    /// </summary>
    public class Settings
    {
        // Base Settings
        public SettingsMode Mode;

        /// <summary>
        /// Copies onto this instance; other must not be null.
        /// </summary>
        public void CopyFrom(Settings other)
        {
            Mode = other.Mode;
        }

        /// <summary>
        /// Subclass overrides call this first, so Mode must match before any of their own fields
        /// are looked at.
        /// </summary>
        public override bool Equals(System.Object obj)
        {
            // If parameter is null return false.
            if (obj == null)
                return false;

            // If parameter cannot be cast to Settings return false.
            Settings p = obj as Settings;
            if ((System.Object)p == null)
                return false;

            // Return true if the fields match:
            if (!Mode.Equals(p.Mode))
                return false;
            return true;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// Control all values associated with a graph type in the chart to match\lines the required values.<br />
    /// Extended for BelneTec
    /// </summary>
    public class GraphSetting : Settings
    {
        // Graph Settings
        public GraphCategoryType Type = GraphCategoryType.BOX_LINE;
        /// <summary>
        /// LineThickness and PointSize are doubles while Depth is a float; Equals narrows the
        /// doubles to float before comparing.
        /// </summary>
        public double LineThickness = 0.2;
        public double PointSize = 0.3;
        public bool StretchFill = false;
        public bool IsCurve = false;
        public int SegmentsPerCurve = 1;
        public float Depth = 1f;


        /// <summary>
        /// This is an overload, not an override. Called through a Settings reference it copies only
        /// Mode.
        /// </summary>
        public void CopyFrom(GraphSetting other)
        {
            base.CopyFrom(other);
            this.Type = other.Type;
            this.LineThickness = other.LineThickness;
            this.PointSize = other.PointSize;
            StretchFill = other.StretchFill;
            this.IsCurve = other.IsCurve;
            this.SegmentsPerCurve = other.SegmentsPerCurve;
            this.Depth = other.Depth;
        }

        public override bool Equals(System.Object obj)
        {
            // If parameter is null return false.
            if (obj == null)
                return false;

            // If parameter cannot be cast to GraphSetting return false.
            GraphSetting p = obj as GraphSetting;
            if ((System.Object)p == null)
                return false;
            // Return true if the fields match:
            if (!base.Equals(p))
                return false;
            // Sizes and Depth use Mathf.Approximately, so tiny differences count as equal; for
            // example LineThickness 0.2 and 0.2000001 match. SegmentsPerCurve is compared exactly.
            if (!(Type.Equals(p.Type)
                && Mathf.Approximately((float)PointSize, (float)p.PointSize)
                && Mathf.Approximately((float)LineThickness, (float)p.LineThickness)
                && StretchFill.Equals(p.StretchFill)
                && IsCurve.Equals(p.IsCurve)
                && SegmentsPerCurve == p.SegmentsPerCurve
                && Mathf.Approximately(Depth, p.Depth)))
                return false;
            return true;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
    /// <summary>
    /// Control all values associated with a pie type in the chart to match lines the required values.<br />
    /// Extended for BelneTeco.
    /// </summary>
    public class PieSetting : Settings
    {
        // Pie Settings
        public PieCategoryType Type = PieCategoryType.SMOOTH_EDGE;
        public float StartAngle = 0f;
        public float Radius = 1f;
        public float TorusRadius = 0f;
        public float Extrusion = 0f;
        public float OuterDepth = 0.25f;
        public float InnerDepth = 0f;

        /// <summary>
        /// Overload of Settings.CopyFrom; a call through a Settings reference copies only Mode.
        /// </summary>
        public void CopyFrom(PieSetting other)
        {
            base.CopyFrom(other);

            this.Type = other.Type;
            this.StartAngle = other.StartAngle;
            this.Radius = other.Radius;
            this.TorusRadius = other.TorusRadius;
            this.Extrusion = other.Extrusion;
            this.OuterDepth = other.OuterDepth;
            this.InnerDepth = other.InnerDepth;
        }

        /// <summary>
        /// Floats are compared exactly here, unlike GraphSetting, so an OuterDepth of 0.25 and one
        /// of 0.2500001 are not equal.
        /// </summary>
        public override bool Equals(System.Object obj)
        {
            // If parameter is null return false.
            if (obj == null)
                return false;

            // If parameter cannot be cast to PieSetting return false.
            PieSetting p = obj as PieSetting;
            if ((System.Object)p == null)
                return false;
            // Return true if the fields match:
            if (!base.Equals(p)
                || !(Type.Equals(p.Type)
                && StartAngle.Equals(p.StartAngle)
                && Radius.Equals(p.Radius)
                && TorusRadius.Equals(p.TorusRadius)
                && Extrusion.Equals(p.Extrusion)
                && OuterDepth.Equals(p.OuterDepth)
                && InnerDepth.Equals(p.InnerDepth)))
                return false;
            return true;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
    /// <summary>
    /// Control all values associated with a bar type in the chart to match lines the required values.<br />
    /// Extended for BelneTec.
    /// </summary>
    public class BarSetting : Settings
    {
        // Bar Settings
        public BarCategoryType Type = BarCategoryType.SMOOTH;
        public float Height = 5f;
        public ChartOrientedSize AxisSeperation = new ChartOrientedSize(1, 0.6f);
        public ChartOrientedSize BarSeperation = new ChartOrientedSize(1.6f, 0);
        public ChartOrientedSize GroupSeperation = new ChartOrientedSize(0, 2);
        public ChartOrientedSize BarSize = new ChartOrientedSize(0.8f, 0.8f);
        public bool ShowGroupLabels = false;
        public bool ShowCategoryLabels = false;

        /// <summary>
        /// Overload of Settings.CopyFrom; a call through a Settings reference copies only Mode.
        /// </summary>
        public void CopyFrom(BarSetting other)
        {
            base.CopyFrom(other);
            this.Type = other.Type;
            ShowGroupLabels = other.ShowGroupLabels;
            ShowCategoryLabels = other.ShowCategoryLabels;
            Height = other.Height;
            // Each size is rebuilt from Breadth and Depth, so the copy holds its own objects and
            // later edits to other's sizes do not carry over.
            AxisSeperation = new ChartOrientedSize(other.AxisSeperation.Breadth, other.AxisSeperation.Depth);
            BarSeperation = new ChartOrientedSize(other.BarSeperation.Breadth, other.BarSeperation.Depth);
            GroupSeperation = new ChartOrientedSize(other.GroupSeperation.Breadth, other.GroupSeperation.Depth);
            BarSize = new ChartOrientedSize(other.BarSize.Breadth, other.BarSize.Depth);
        }

        /// <summary>
        /// Sizes are compared with ChartOrientedSize.Equals, not by reference; Height uses exact
        /// float equality.
        /// </summary>
        public override bool Equals(System.Object obj)
        {
            // If parameter is null return false.
            if (obj == null)
                return false;

            // If parameter cannot be cast to BarSetting return false.
            BarSetting p = obj as BarSetting;
            if ((System.Object)p == null)
                return false;
            // Return true if the fields match:
            if (!base.Equals(p)
                || !(Type.Equals(p.Type)
                && ShowGroupLabels.Equals(p.ShowGroupLabels)
                && ShowCategoryLabels.Equals(p.ShowCategoryLabels)
                && Height.Equals(p.Height)
                && AxisSeperation.Equals(p.AxisSeperation)
                && BarSeperation.Equals(p.BarSeperation)
                && GroupSeperation.Equals(p.GroupSeperation)
                && BarSize.Equals(p.BarSize)))
                return false;
            return true;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
    /// <summary>
    /// Control all values associated with a legend in the chart to match lines the required values.<br />
    /// Extended for BelneTec.
    /// </summary>
    public class Legend
    {
        #region CREATED FOR THE SOFTWARE
        // Set Values;
        public bool Show = true;
        public SettingsMode Mode;
        public string Title = "";
        public string DateFormat = "dd/MM/yyyy";
        public bool ShowValue = true;
        public bool ShowPercentage = false;
        public bool WorldPos = true;
        public bool LookAtCamera = false;
        public float Scale = 1;
        public float MainHorizontalSpacing = 18;
        public float LegendHorizontalSpacing = 5f;
        public float LegendVerticalSpacing = 5f;
        public Vector3 ScreenPosition = new Vector3(960, 1000, 0);
        public Vector3 OffsetPosition = Vector3.zero;
        public float FontDecrease = 1.2f;

        #endregion
        /// <summary>
        /// Copies the same fields that Equals compares, including positions and spacing.
        /// </summary>
        public void CopyFrom(Legend other)
        {
            //Update the value of IVe-Chart legend
            this.Show = other.Show;
            this.Mode = other.Mode;
            this.Title = other.Title;
            this.DateFormat = other.DateFormat;
            this.ShowValue = other.ShowValue;
            this.ShowPercentage = other.ShowPercentage;
            this.WorldPos = other.WorldPos;
            this.LookAtCamera = other.LookAtCamera;
            this.Scale = other.Scale;
            this.MainHorizontalSpacing = other.MainHorizontalSpacing;
            this.LegendHorizontalSpacing = other.LegendHorizontalSpacing;
            this.LegendVerticalSpacing = other.LegendVerticalSpacing;
            this.ScreenPosition = other.ScreenPosition;
            this.OffsetPosition = other.OffsetPosition;
            this.FontDecrease = other.FontDecrease;
        }

        /// <summary>
        /// Vector3 == is Unity's approximate comparison, while the float fields here use exact ==.
        /// </summary>
        public override bool Equals(System.Object obj)
        {
            // If parameter is null return false.
            if (obj == null)
                return false;

            // If parameter cannot be cast to Legend return false.
            Legend p = obj as Legend;
            if ((System.Object)p == null)
                return false;

            // Return true if the fields match:
            if (!(Show == p.Show
                && Mode == p.Mode
                && Title == p.Title
                && WorldPos == p.WorldPos
                && LookAtCamera == p.LookAtCamera
                && Scale == p.Scale
                && MainHorizontalSpacing == p.MainHorizontalSpacing
                && LegendHorizontalSpacing == p.LegendHorizontalSpacing
                && LegendVerticalSpacing == p.LegendVerticalSpacing
                && ScreenPosition == p.ScreenPosition
                && OffsetPosition == p.OffsetPosition
                && FontDecrease == p.FontDecrease
                && DateFormat == p.DateFormat
                && ShowValue == p.ShowValue
                && ShowPercentage == p.ShowPercentage))
                return false;

            return true;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
    /// <summary>
    /// Control all values associated with the ive_label that will be attached to the pies, graphs and bars.<br />
    /// Extended for BelneTec.
    /// </summary>
    [System.Serializable]
    public class IveLabel
    {
        // Zone
        public bool Show;
        public SettingsMode Mode;

        // Line Settings
        public float LineThickness = 0.025f;

        // Point Settings
        public float PointSize = 0.1f;

        /// <summary>
        /// Always five flags; CopyFrom and Equals index 0 to 4, so any array assigned here needs at
        /// least five entries.
        /// </summary>
        public bool[] ShowElement = { true, true, true, true, true };

        // Text Settings
        public string Prefix = "<?category>";
        public string Interfix = " ";
        public string Suffix = "";
        public string ValueFormat = "";
        public string DateFormat = "dd/MM/yyyy";
        public Font Font = new Font();
        public bool WrapLabel = false;

        public bool AddValue;
        public bool AddPercentage;
        public bool AddDate;

        /// <summary>
        /// Labels start with font size 10; the other assignments set the same values as the field
        /// initializers.
        /// </summary>
        public IveLabel()
        {
            this.Font.Size = 10;
            Prefix = "<?category>";
            Interfix = " ";
            DateFormat = "dd/MM/yyyy";
        }

        public void CopyFrom(IveLabel other)
        {
            this.Show = other.Show;
            this.Mode = other.Mode;
            this.LineThickness = other.LineThickness;
            this.PointSize = other.PointSize;
            this.WrapLabel = other.WrapLabel;

            this.Prefix = other.Prefix;
            this.Interfix = other.Interfix;
            this.Suffix = other.Suffix;
            this.DateFormat = other.DateFormat;
            this.ValueFormat = other.ValueFormat;

            this.AddValue = other.AddValue;
            this.AddPercentage = other.AddPercentage;
            this.AddDate = other.AddDate;

            // Copied element by element into this label's own array, so the two labels never share
            // one array; other.ShowElement needs at least five entries.
            for (int n = 0; n < 5; n++)
                this.ShowElement[n] = other.ShowElement[n];

            // The font is copied into the existing Font object instead of taking other's instance.
            this.Font.CopyFrom(other.Font);
        }

        public override bool Equals(System.Object obj)
        {
            // If parameter is null return false.
            if (obj == null)
                return false;

            // If parameter cannot be cast to IveLabel return false.
            IveLabel p = obj as IveLabel;
            if ((System.Object)p == null)
                return false;

            // Font is compared first; a mismatch there ends the comparison early.
            if (!Font.Equals(p.Font))
                return false;

            // Return true if the fields match:
            if (!(Show == p.Show
                && Mode == p.Mode
                && LineThickness == p.LineThickness
                && PointSize == p.PointSize
                && WrapLabel == p.WrapLabel
                && Prefix == p.Prefix
                && Interfix == p.Interfix
                && Suffix == p.Suffix
                && ValueFormat == p.ValueFormat
                && AddValue == p.AddValue
                && AddPercentage == p.AddPercentage
                && AddDate == p.AddDate
                && DateFormat == p.DateFormat))
                return false;


            // Only the first five flags take part in equality.
            for (int n = 0; n < 5; n++)
                if (ShowElement[n] != p.ShowElement[n])
                    return false;

            return true;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
    /// <summary>
    /// Stores the display values of the category into the IveLabel
    /// </summary>
    public class IveLabelCategory
    {
        public string Header = "";
        public string Text = "";
        public float LineLenght2 = 0.5f;    // Vertical line lenght
        public float LineLenght3 = 0.3f;    // Angled line lenght
        public Vector3 Point1Offset;        // Point in graph
        public Vector3 Point2Offset;        // Point at vertical line end
        public Vector3 Point3Offset;        // Point at text
        public Vector3 TextOffset;          // Text alignment
        public float Value = 0;             // Used for sorting the lables by a certain aspect (test, value, etc)

        /// <summary>
        /// MemberwiseClone already copies every field, Header included. Strings are immutable and
        /// Vector3 is a struct, so the clone holds no reference it could change in the source.
        /// </summary>
        public IveLabelCategory DeepCopy()
        {
            var newLabelCategory = (IveLabelCategory)this.MemberwiseClone();

            newLabelCategory.Text = newLabelCategory.Text;
            newLabelCategory.Value = newLabelCategory.Value;
            newLabelCategory.Point1Offset = newLabelCategory.Point1Offset;
            newLabelCategory.Point2Offset = newLabelCategory.Point2Offset;
            newLabelCategory.Point3Offset = newLabelCategory.Point3Offset;
            newLabelCategory.LineLenght2 = newLabelCategory.LineLenght2;
            newLabelCategory.LineLenght3 = newLabelCategory.LineLenght3;
            newLabelCategory.TextOffset = newLabelCategory.TextOffset;

            return newLabelCategory;
        }

        /// <summary>
        /// Header is not compared. Points use Utils.Vector3Equals, line lengths use
        /// Mathf.Approximately, Text and Value are exact, and TextOffset uses Unity's approximate
        /// Vector3 ==.
        /// </summary>
        public override bool Equals(System.Object obj)
        {
            // If parameter is null return false.
            if (obj == null)
                return false;

            // If parameter cannot be cast to IveLabelCategory return false.
            IveLabelCategory p = obj as IveLabelCategory;
            if ((System.Object)p == null)
                return false;

            // Return true if the fields match:
            if (!(Text == p.Text
                && Value == p.Value
                && TextOffset == p.TextOffset
                && Utils.Vector3Equals(Point1Offset, p.Point1Offset)
                && Utils.Vector3Equals(Point2Offset, p.Point2Offset)
                && Utils.Vector3Equals(Point3Offset, p.Point3Offset)
                && Mathf.Approximately(LineLenght2, p.LineLenght2)
                 && Mathf.Approximately(LineLenght3, p.LineLenght3)))
                return false;

            return true;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
    /// <summary>
    /// Control all values associated with the default label that will be attached to the bars.<br />
    /// Extended for BelneTeco.
    /// </summary>
    public class ItemLabel
    {
        // Zone
        public bool Show;
        public SettingsMode Mode;

        // Placement
        public ChartLabelAlignment Alignment = ChartLabelAlignment.Base;
        public float Seperation = 1;
        public float Breadth; // Horizontal offset
        public float Depth; // Vertical offset

        // Text Settings
        public string Prefix = "<?category>\n";
        public string Suffix = "";
        public string Format = "";
        public Font Font = new Font();

        /// <summary>
        /// Only Pie changes the defaults, to font size 12 and a "%" suffix; Bar, Graph and any
        /// other type keep the field initializers.
        /// </summary>
        public ItemLabel(DataSetType type)
        {
            switch (type)
            {
                case DataSetType.Bar:
                case DataSetType.Graph:
                    break;
                case DataSetType.Pie:
                    Font.Size = 12;
                    Suffix = "%";
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Font is copied into the existing instance; other and other.Font must not be null.
        /// </summary>
        public void CopyFrom(ItemLabel other)
        {
            this.Show = other.Show;
            this.Mode = other.Mode;
            this.Alignment = other.Alignment;
            this.Seperation = other.Seperation;
            this.Breadth = other.Breadth;
            this.Depth = other.Depth;

            this.Prefix = other.Prefix;
            this.Suffix = other.Suffix;
            this.Format = other.Format;

            this.Font.CopyFrom(other.Font);
        }

        public override bool Equals(System.Object obj)
        {
            // If parameter is null return false.
            if (obj == null)
                return false;

            // If parameter cannot be cast to ItemLabel return false.
            ItemLabel p = obj as ItemLabel;
            if ((System.Object)p == null)
                return false;
            // Font is compared first; a mismatch there ends the comparison early.
            if (!Font.Equals(p.Font))
                return false;

            // Return true if the fields match:
            if (!(Show == p.Show
            && Mode == p.Mode
            && Alignment == p.Alignment
             && Seperation == p.Seperation
            && Breadth == p.Breadth
            && Depth == p.Depth
            && Prefix == p.Prefix
            && Suffix == p.Suffix
            && Format == p.Format))
                return false;
            return true;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// Allows editing of chart settings appearance of it's axis.
    /// </summary>
    [System.Serializable]
    public class CommonAxis
    {
        /// <summary>
        /// Colors are RGBA in the 0 to 1 range; the shadow and line defaults have alpha 0.5.
        /// </summary>
        public Color TextColor = Color.white;
        public Color ShadowColor = new Color(0f, 0f, 0f, 0.5f);
        public Color LineColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        public float MarkThickness = 0.1f; //Mark = Line
    }

    /// <summary>
    /// Allows editing of chart settings for all visual axes in the chart.
    /// </summary>
    [System.Serializable]
    public class Axis
    {
        public SettingsMode Mode;

        public bool Show = true;
        public float MarkLength = -0.2f;

        public string TextPrefix = "";
        public string TextSuffix = "";
        public int FractionDigits = 0;

        public int FontSize = 22;
        public float TextSeperation = -0.7f;
        public float TextDepth = 0;

        public bool WithEdges = true;

        public ChartDivisionAligment Alignment = ChartDivisionAligment.Standard;
    }
}
