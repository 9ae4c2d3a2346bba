/*
 * Builds the data, legend and per-category labels for a Unity chart from a CSV reader. GetData
 * copies the columns marked as abscissa, shown or filtered, keeps only the rows that pass every
 * filter, and colours and sizes the shown series. CreateLegend and SetFromCluster then turn Values
 * and a cluster's settings into legend text, item-label styling and ChartLabel geometry. A current
 * date index picks one abscissa point. Every date setter clamps it and calls the SetValue hook,
 * then refreshes label values, whose rounded percentages are nudged so they sum to 100. The
 * vertical-axis helpers round the data range out to tidy bounds and a tick unit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Globalization;
using ChartAndGraph;
using System.Linq;
using BelneTec;
using UnityEngine.UI;

public class IVE_AnyChart_Manager : MonoBehaviour
{
    public CSVReader Reader;
    protected string Title = "";
    public string ChartLegendTitle = "";
    public bool ShowLegend = true;
    public bool ShowItemLabels = false;
    public IveLabel IveLabel = new IveLabel();
    protected readonly float standardLabelLenght1;
    protected readonly float standardLabelLenght2 = 0.5f;
    protected readonly float standardLabelLenght3 = 0.3f;
    protected CsvColumn Abscissa;
    protected SettingsMode ChartMode;
    protected List<CsvColumn> Columns = new List<CsvColumn>();
    public ChartLegend ChartLegend;
    protected ItemLabels ItemLabel;
    public ChartLabel CurrentIveLabelCategory;
    public List<ChartLabel> IveLabelCategories { get; protected set; } = new List<ChartLabel>();
    private Vector3 ChartPosition;
    private Quaternion ChartRotation;
    /// <summary>
    /// Sentinel start values: any real maximum beats float.MinValue and any real minimum beats
    /// float.MaxValue. Clear restores both.
    /// </summary>
    protected float vSize = float.MinValue;
    protected float vOrigin = float.MaxValue;
    public float AnimationDuration = 2f;
    public float ScaleInIveLabelsDuration = 1f;
    public float ScaleOutIveLabelsDuration = 1f;
    protected Material BarChartMaterial;

    protected void Start()
    {
        // If the asset is missing or is not a Material, the field is left null.
        BarChartMaterial = Resources.Load("BarChartMaterial") as Material;
        // Assigning here replaces any value set in the inspector. LegendTitle(int) later swaps the
        // <?cluster> and <?abscissa> tokens for the title and the current abscissa date.
        ChartLegendTitle = "<?cluster>: situazione al\n<?abscissa>";
    }

    protected void Clear()
    {
        // DestroyImmediate removes the objects at once rather than at the end of the frame. The
        // list is cleared afterwards so it holds no destroyed labels.
        if (ChartLegend) DestroyImmediate(ChartLegend.gameObject);
        foreach (ChartLabel cl in IveLabelCategories)
        {
            DestroyImmediate(cl.gameObject);
        }
        IveLabelCategories.Clear();
        Values.Clear();
        vSize = float.MinValue;
        vOrigin = float.MaxValue;
    }

    /// <summary>
    /// With index &lt; 0, the range comes from each shown column's Size, where Size[0] is the
    /// minimum and Size[1] the maximum. With index &gt;= 0, only that row's values are used.
    /// Columns with no numeric data are skipped. If no column qualifies, max stays float.MinValue,
    /// and SetVerticalAxis returns a tick unit of 0.
    /// </summary>
    protected void VerticalAxisDimension(out float vUPD, out float verticalSize, out float verticalOrigin, int index = -1)
    {
        float max = float.MinValue;
        float min = float.MaxValue;

        foreach (CsvColumn cc in Columns)
        {
            if (cc.Category.show && cc.numeric.Count > 0)
            {
                if (index < 0)
                {
                    max = Mathf.Max(max, cc.Size[1]);
                    min = Mathf.Min(min, cc.Size[0]);
                    
                }
                else
                {
                    if (index < cc.numeric.Count)
                    {
                        max = Mathf.Max(max, cc.numeric[index]);
                        min = Mathf.Min(min, cc.numeric[index]);
                    }
                }

            }
        }
        verticalSize = max;
        verticalOrigin = min;
        SetVerticalAxis(out vUPD, ref verticalSize, ref verticalOrigin);
        // Records which row the axis was last fitted to; -1 means the whole range.
        lastVeticalAxisIndex = index;
    }

    /// <summary>
    /// These parameters hide the fields of the same name, so only the caller's variables change.
    /// Example: size 837, origin 12. The origin becomes 0 and i = 100. Size becomes 837 - 37 + 100
    /// = 900, so X = 9 &gt;= 6. Since 900 % 200 = 100, size grows to 1000 and the tick unit is 200.
    /// </summary>
    protected void SetVerticalAxis(out float vUPD, ref float vSize, ref float vOrigin)
    {
        if (vSize <= 0)
        {
            vUPD = 0f;
            return;
        }

        float i;
        if (vOrigin >= 0)
        {
            vOrigin = 0;
        }
        else
        {
            // Rounds a negative origin down past the next power-of-ten step. For -37, i = 10 and
            // the origin becomes -37 + 7 - 10 = -40. An exact multiple such as -40 still moves one
            // step further, to -50.
            i = Mathf.Pow(10, Mathf.Floor(Mathf.Log(-vOrigin, 10)));
            vOrigin = vOrigin + -vOrigin % i - i;
        }
        i = Mathf.Pow(10, Mathf.Floor(Mathf.Log(vSize, 10)));
        // Even an exact multiple gains one step: 800 becomes 900. The origin's magnitude is then
        // added so the span covers both signs.
        vSize = vSize - vSize % i + i;
        vSize = vSize + Mathf.Abs(vOrigin);

        float X = vSize / i;
        if (X >= 6)
        {
            if (vSize % (i * 2) > 0) vSize = vSize + i;
            vUPD = i * 2;
        }
        else if (X <= 2)
        {
            // Few steps get a half-size tick unit. For example, size 150 becomes 200 with i = 100,
            // so X = 2 and the tick unit is 50.
            vUPD = i / 2;
        }
        else
        {
            vUPD = i;
        }
    }

    public virtual void UpdateVerticalAxis(int index)
    {

    }

    /// <summary>
    /// Only one pose is kept, so each call must be matched by RestoreChartPosRot before the next
    /// store. Otherwise the first pose is lost.
    /// </summary>
    protected void StoreChartPosRot(Transform chart)
    {
        ChartPosition = chart.position;
        ChartRotation = chart.rotation;
        chart.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
    }

    protected void RestoreChartPosRot(Transform chart)
    {
        chart.SetPositionAndRotation(ChartPosition, ChartRotation);
    }

    /// <summary>
    /// Joins the filterValue of every EQUAL-filtered reader column with ", ". For values A and B
    /// this gives "A, B, ", which is trimmed to "A, B". With no such columns the result is an empty
    /// string.
    /// </summary>
    protected string GetFilter()
    {
        List<CsvColumn> cflist = Reader.Current.Columns.FindAll(x => x.Category.filterOperator == FilterOperator.EQUAL);
        string ret = "";
        foreach(CsvColumn cc in cflist)
        {
            ret += cc.Category.filterValue + ", ";
        }
            
        if (ret.Length < 2) return ret;

        return ret.Substring(0, ret.Length - 2);    
    }

    
    /// <summary>
    /// Returns the last filter column's filterValue, or if that is empty, the label of the first
    /// shown column. Columns and Abscissa are rebuilt on every call.
    /// </summary>
    protected string GetData(Material material = null)
    {
        string filterValue = "";

        Columns = new List<CsvColumn>();
        Abscissa = null;

        if (Reader.Current.Columns.Count == 0) return filterValue;

        // Reverses the reader's own lists in place before they are copied, so the change persists
        // in the reader.
        DataOrder();

        foreach (CsvColumn cc in Reader.Current.Columns)
        {
            if (cc.Category.abscissa || cc.Category.show || cc.Category.filterOperator != FilterOperator.NONE)
            {
                // Deep copies keep the filtering below from altering the reader's columns.
                CsvColumn cc1 = cc.DeepCopy();
                Columns.Add(cc1);
                if (cc.Category.abscissa) Abscissa = cc1;
            }
        }

        if (GetChartPoints() == 0) return filterValue;

        // Hiding the abscissa keeps it out of the shown-series loop below and out of
        // VerticalAxisDimension, even when it is also marked to show.
        Abscissa.Category.show = false;

        // Intersects row indices across filters. For example, abscissa {0,1,2,3}, filter A {1,2,3}
        // and filter B {2,3,5} leave {2,3}. Each pass keeps the order of the current filter
        // column's selection.
        List<int> shared = new List<int>(Abscissa.selected);

        foreach (CsvColumn cc in Columns)
        {
            if (cc.Category.filterOperator != FilterOperator.NONE)
            {
                filterValue = cc.Category.filterValue;
                cc.FilterBy();
                List<int> thisFilter = new List<int>();
                foreach (int i in cc.selected) { if (shared.Contains(i)) thisFilter.Add(i); }
                shared = new List<int>(thisFilter);
            }
        }

        Abscissa.FilterBy(shared);

        foreach (CsvColumn cc in Columns)
        {
            if (cc.Category.show)
            {
                if (filterValue.Length == 0) filterValue = cc.Category.Label;
                cc.FilterBy(shared);
                // A colour with zero alpha counts as unset, so one is taken from
                // BelneTec.Utils.GetColor.
                Color color = (cc.Category.color.a == 0) ? BelneTec.Utils.GetColor() : cc.Category.color;
                if (material != null)
                    cc.Category.SetMaterial(material, color);
                else
                    cc.Category.SetColor(color);
                // Called after FilterBy, so the size is computed on the filtered rows.
                cc.CalcSize();
            }
        }

        return filterValue;
    }

    /// <summary>
    /// Only the abscissa's first and last times are compared. If the last is earlier, the time,
    /// numeric and alphanumeric lists of every reader column are reversed together so rows stay
    /// aligned. A second call finds the order ascending and does nothing.
    /// </summary>
    private void DataOrder()
    {
        
        CsvColumn cc = Reader.Current.Columns.Find(x => x.Category.abscissa);

        if (cc == null) return;

        if (cc.time.Count == 0) return;

        if (cc.time[cc.time.Count - 1] >= cc.time[0]) return;

        foreach(CsvColumn cc1 in Reader.Current.Columns)
        {
            cc1.time.Reverse();
            cc1.numeric.Reverse();
            cc1.alphanumeric.Reverse();
        }

    }
    
    protected int GetChartPoints()
    {
        if (Columns.Count == 0 || Abscissa == null) return 0;

        return Abscissa.time.Count;
    }

    protected virtual void EnableLables()
    {
        EnableItemLabels(ShowItemLabels);
        EnableIveLabels();
    }

    protected void CreateLegend()
    {
        // With no abscissa or no points, the legend is created with no category entries.
        ChartLegend = Utils.AddLegend();

        int index = -1;
        if (Abscissa != null) index = Abscissa.time.Count - 1;
        if (index >= 0)
        {
            foreach (CurrentValue cv in Values)
            {
                // Each entry's text reflects the last abscissa point.
                ChartLegend.AddLegend(cv.Column.Category.Header, cv.Column.Category.Label, GetLegendCategoryText(cv.Column, index, ChartLegend.ShowValue, ChartLegend.ShowPercentage), cv.Column.Category.GetColor());
            }
        }

        ChartLegend.transform.rotation = transform.rotation;
        // SetParent keeps world pose by default, so the legend keeps the rotation copied on the
        // line above.
        ChartLegend.transform.SetParent(transform);

        Utils.TMPstyle(ChartLegend.Title, new BelneTec.Font());
        ChartLegend.gameObject.SetActive(ShowLegend);
        LegendTitle();
    }

    protected string GetLegendCategoryText(CsvColumn cc, int index, bool showValue, bool showPercentage)
    {
        // Value takes precedence over percentage. If neither is wanted, or the index is beyond the
        // list in use, the plain label is returned.
        if (showValue) showPercentage = false;

        if (showValue && cc.numeric.Count <= index) return cc.Category.Label;
        if (showPercentage && cc.percentage.Count <= index) return cc.Category.Label;

        string ret = cc.Category.Label;
        // it-IT uses "." for thousands, so label Rome with 12345.6 gives "Rome: 12.346". A
        // percentage of 7.5 gives "7,50%".
        if (showValue) ret += ": " + cc.numeric[index].ToString("N0", CultureInfo.CreateSpecificCulture("it-IT"));
        if (showPercentage) ret += ": " + cc.percentage[index].ToString("N2", CultureInfo.CreateSpecificCulture("it-IT")) + "%";

        return ret;        
    }

    protected void LegendCategoryText(CsvColumn cc, int index)
    {
        if (ChartLegend)
            ChartLegend.CategoryText(cc.Category.Header, GetLegendCategoryText(cc, index, ChartLegend.ShowValue, ChartLegend.ShowPercentage));
    }

    public void LegendTitle()
    {
        // With no abscissa, index 0 leads LegendTitle(int) to the plain Title branch.
        if (Abscissa == null)
            LegendTitle(0);
        else
            LegendTitle(Abscissa.time.Count - 1);
    }

    protected void LegendTitle(int index)
    {
        if (ChartLegend == null) return;
        // When there is no abscissa or the index is out of range, the title is the bare Title with
        // no template applied.
        if (Abscissa == null || index < 0 || index >= Abscissa.time.Count)
        {
            ChartLegend.Title.text = Title;
            return;
        }

        ChartLegend.Title.text = ChartLegendTitle
            .Replace("\\n", System.Environment.NewLine)
            .Replace("<?cluster>", Title)
            .Replace("<?filter>", GetFilter())
            .Replace("<?abscissa>", Abscissa.time[index].ToString(ChartLegend.DateFormat,
                CultureInfo.CreateSpecificCulture("it-IT")));

    }

    /// <summary>
    /// Pushes a category colour to its legend entry and to the matching label's line and point.
    /// </summary>
    protected void LegendLabelColor(Category C)
    {
        ChartLegend.CategoryColor(C.Header, C.color);

        ChartLabel cl = IveLabelCategories.Find(x => x.Header == C.Header);
        if (cl != null)
        {
            cl.LineColor(C.color);
            cl.PointColor(C.color);      
        }
    }

    protected void EnableLegend(bool enable = true)
    {
        if (ChartLegend && ChartLegend.gameObject)
            ChartLegend.gameObject.SetActive(enable);
    }


    public void UpdateCurrentCluster(Cluster cluster)
    {
        // The same CurrentCluster instance is kept and filled by CopyFrom, rather than storing the
        // caller's object.
        CurrentCluster.CopyFrom(cluster);
    }

    /// <summary>
    /// Pairs one shown column with its current value. Lookups in this file find entries by column
    /// header.
    /// </summary>
    protected class CurrentValue
    {
        public float Value;
        public CsvColumn Column;
        public string Group = "";
        public string Category = "";
    }

    protected List<CurrentValue> Values = new List<CurrentValue>();

    public Cluster CurrentCluster { get; protected set; } = new Cluster();

    /// <summary>
    /// Reverses the direction of ResetIveLabels by writing each label's current offsets and line
    /// lengths back into the cluster. This happens only in BASIC mode. Categories without a
    /// matching label are left as they were.
    /// </summary>
    public virtual void UpdateClusterIveLabelCategories(Cluster cluster)
    {
        if (cluster.IveLabel.Mode == SettingsMode.BASIC)
        {
            foreach(ChartLabel cl in IveLabelCategories)
            {
                IveLabelCategory ivelCat = cluster.IveLabelCategories.Find(x => x.Header == cl.Header);
                if (ivelCat != null)
                {
                    cl.GetOffsetLenght(out ivelCat.LineLenght2, out ivelCat.LineLenght3);
                    ivelCat.Point1Offset = cl.Point1Offset;
                    ivelCat.Point2Offset = cl.Point2Offset;
                    ivelCat.Point3Offset = cl.Point3Offset;
                }
            }
        }
    }

    public virtual void SetFromCluster(Cluster cluster, bool checkForEqual)
    {
        UpdateCurrentCluster(cluster);
        Title = cluster.Title;

        Legend legend = new Legend();
        // Non-custom legends use a default Legend, and a title is applied only when that legend's
        // title is non-empty.
        if (cluster.Legend.Mode == SettingsMode.CUSTOM)
            legend.CopyFrom(cluster.Legend);
        if (legend.Title.Length > 0)
            ChartLegendTitle = legend.Title;

        if (ChartLegend)
        {
            BelneTec.Utils.TMPstyle(ChartLegend.Title, cluster.Font);
            ChartLegend.DateFormat = legend.DateFormat;
            ChartLegend.ShowValue = legend.ShowValue;
            ChartLegend.ShowPercentage = legend.ShowPercentage;
            ChartLegend.FontDecrease = legend.FontDecrease;
            ChartLegend.WorldPos = legend.WorldPos;
            ChartLegend.LookAtCamera = legend.LookAtCamera;
            ChartLegend.ScreenPosition = legend.ScreenPosition;
            ChartLegend.OffsetPosition = legend.OffsetPosition;
            ChartLegend.Scale(legend.Scale);
            ChartLegend.MainHorizontalSpacing = legend.MainHorizontalSpacing;
            ChartLegend.LegendHorizontalSpacing = legend.LegendHorizontalSpacing;
            ChartLegend.LegendVerticalSpacing = legend.LegendVerticalSpacing;
        }

        ShowLegend = legend.Show;
        ChartLegend.gameObject.SetActive(ShowLegend);
        LegendTitle();
        // Only non-abscissa categories that already have a Values entry are relabelled. Their text
        // uses the last abscissa point.
        foreach(Category lc in cluster.LegendCategories)
        {
            if (!lc.abscissa)
            {
                CurrentValue cv = Values.Find(x => x.Column.Category.Header == lc.Header);
                if (cv != null)
                {
                    cv.Column.Category.Label = lc.Label;
                    ChartLegend.CategoryText(lc.Header, GetLegendCategoryText(cv.Column, Abscissa.time.Count-1, ChartLegend.ShowValue, ChartLegend.ShowPercentage));
                }
            }
        }

        // Labels are rebuilt when equality is not checked or the settings differ. In non-custom
        // mode, only the Show flag is taken from the cluster.
        if (!checkForEqual || !IveLabel.Equals(cluster.IveLabel))
        {
            IveLabel = new IveLabel();
            if (cluster.IveLabel.Mode == SettingsMode.CUSTOM)
            {
                IveLabel.CopyFrom(cluster.IveLabel);
            }
            else
            {
                IveLabel.Show = cluster.IveLabel.Show;
            }
            
            ResetIveLabels();
        }

        ShowItemLabels = cluster.ItemLabel.Show;
        if (cluster.ItemLabel.Mode == SettingsMode.CUSTOM)
        {
            UpdateItemLabels(cluster.ItemLabel);
        }
        else
        {
            // Non-custom item labels use the defaults for the cluster's chart type, with only Show
            // carried over.
            ItemLabel itemLabel = new ItemLabel(cluster.Type) { Show = cluster.ItemLabel.Show };
            UpdateItemLabels(itemLabel);
        }

        EnableLables();
        ChartLegend.Update();
    }

    /// <summary>
    /// Writes each column's current colour back to the cluster's matching legend category, so
    /// colours chosen in GetData can be kept in the cluster.
    /// </summary>
    public void ColumnColor(Cluster cluster)
    {
        foreach (CsvColumn cc in Columns)
        {
            Category c = cluster.LegendCategories.Find(x => x.Header == cc.Header);
            if (c != null) c.SetColor(cc.Category.GetColor());
        }

    }

    public void Redraw()
    {
        OnRedrawItemLabels();
    }

    protected void UpdateItemLabels(ItemLabel itemLabel)
    {
        ItemLabel.Alignment = itemLabel.Alignment;
        ItemLabel.Seperation = itemLabel.Seperation;
        ItemLabel.Location = new ChartAndGraph.ChartOrientedSize(itemLabel.Breadth, itemLabel.Depth);
        ItemLabel.TextFormat.Suffix = itemLabel.Suffix;
        ItemLabel.TextFormat.Prefix = itemLabel.Prefix;
        ItemLabel.TextFormat.CustomFormat = itemLabel.Format;
        // The cast to int drops any fractional font size.
        ItemLabel.FontSize = (int)itemLabel.Font.Size;
    }
    
    protected void OnRedrawItemLabels()
    {
        if (ItemLabel == null) return;

        BelneTec.Font cluster = CurrentCluster.ItemLabel.Font;
        FontStyle fst = FontStyle.Normal;
        // The combined Bold and Italic case is tested first, because either single test would also
        // match it.
        if (cluster.Styles.HasFlag(FontStyles.Bold) && cluster.Styles.HasFlag(FontStyles.Italic)) fst = FontStyle.BoldAndItalic;
        else if (cluster.Styles.HasFlag(FontStyles.Bold)) fst = FontStyle.Bold;
        else if (cluster.Styles.HasFlag(FontStyles.Italic)) fst = FontStyle.Italic;

        // Passing true includes inactive children. Only Text objects whose names start with
        // ItemLabelText are styled, and their font size is doubled.
        Text[] texts = ItemLabel.GetComponentsInChildren<Text>(true);
        foreach (Text t in texts)
        {
            
            if (t.name.StartsWith("ItemLabelText"))
            {
                t.color = cluster.Color;
                t.fontStyle = fst;
                t.fontSize = cluster.Size * 2;
            }
        }

        Shadow[] shadows = ItemLabel.GetComponentsInChildren<Shadow>(true);

        foreach (Shadow s in shadows)
        {

            if (s.name.StartsWith("ItemLabelText"))
            {
                if (cluster.UnderlayOn)
                {
                    s.effectColor = cluster.UnderlayColor;
                }
                else
                {
                    // With underlay off, the shadow is made fully transparent rather than removed.
                    s.effectColor = new Color(1, 1, 1, 0);
                }
                
            }
        }
    }

    protected void EnableItemLabels(bool mode)
    {
        if (ItemLabel == null) return;

        Text[] texts = ItemLabel.GetComponentsInChildren<Text>(true);
        foreach (Text t in texts)
        {
            // Only the Text component is toggled; the GameObject stays active.
            if (t.name.StartsWith("ItemLabelText")) t.GetComponent<Text>().enabled = mode;
        }
    }

    /// <summary>
    /// Order matters. Scales are reset and stored poses cleared first. ScaleIveLabel(1) then stores
    /// and applies a fresh pose for the current index. Values are refreshed, and last the cluster's
    /// geometry is applied to each label that Exist reports.
    /// </summary>
    public void ResetIveLabels()
    {
        foreach (ChartLabel cl in IveLabelCategories)
        {
            cl.transform.localScale = Vector3.one;
        }

        IveLabelClearStored();
        ScaleIveLabel(1);
        SetIveLabelValue();

        foreach (ChartLabel cl in IveLabelCategories)
        {
            if (cl.Exist())
            {
                IveLabelCategory iveLabel = CurrentCluster.IveLabelCategories.Find(x => x.Header == cl.Header);
                if (iveLabel != null)
                {
                    UpdateIveLabelOrigin(cl, iveLabel.Point1Offset, iveLabel.LineLenght2, iveLabel.LineLenght3);
                    UpdateIveLabelPoint(cl, iveLabel.LineLenght2, iveLabel.LineLenght3);
                    // Keeps the label's own Point1Offset, which UpdateIveLabelOrigin may have just
                    // set, while taking points 2 and 3 from the cluster.
                    cl.SetPointOffset(cl.Point1Offset, iveLabel.Point2Offset, iveLabel.Point3Offset);
                    cl.TextOffset = iveLabel.TextOffset;
                }

            }
        }
    }

    public virtual void SetAllDefaultIveLabel()
    {

    }

    public virtual void SetDefaultIveLabel(ChartLabel cl)
    {

    }

    public virtual void UpdateIveLabelOrigin(ChartLabel cl, Vector3 origin, float l2, float l3)
    {

    }

    public virtual void UpdateIveLabelPoint(ChartLabel cl, float l2, float l3)
    {

    }

    public Vector3 ClampIveLabelOriginOffset(Vector3 v)
    {
        // Restricts x and z to [-0.5, 0.5] and y to [0, 1]. For example, (0.8, -0.2, 0.1) becomes
        // (0.5, 0, 0.1).
        return new Vector3(Mathf.Clamp(v.x, -0.5f, 0.5f), Mathf.Clamp01(v.y), Mathf.Clamp(v.z, -0.5f, 0.5f));
    }

    protected void EnableIveLabels(bool mode)
    {
        foreach (ChartLabel cl in IveLabelCategories)
        {
            // Unity's bool conversion also skips labels whose objects were destroyed.
            if (cl && cl.gameObject)
                cl.gameObject.SetActive(mode);
        }
    }

    /// <summary>
    /// Shows or hides every label according to IveLabel.Show, instead of an explicit flag.
    /// </summary>
    public void EnableIveLabels()
    {
        foreach (ChartLabel cl in IveLabelCategories)
        {
            if (cl && cl.gameObject)
                cl.gameObject.SetActive(IveLabel.Show);
        }
    }

    protected void SetIveLabelValue()
    {
        foreach (ChartLabel cl in IveLabelCategories)
        {
            SetIveLabelValue(cl, CurrentDateIndex);
        }
        IveLabelRemainder();
    }

    protected void SetIveLabelValue(ChartLabel cl, int index)
    {
        // A graph manager reads each label's own Index instead of the current date index.
        if (GetType() == typeof(IVE_Graph_Manager))
        {
            index = cl.Index;
        }
        if (index < 0) return;
        CurrentValue cv = Values.Find(x => x.Column.Header == cl.Header);
        if (index < cv.Column.numeric.Count)
            cl.Value = cv.Column.numeric[index];
        if (index < cv.Column.percentage.Count)
        {
            cl.Percentage = cv.Column.percentage[index];
            // Rounds to two decimals and keeps the rounding error. For example, 33.3333 gives
            // 33.33 with a remainder of 0.0033.
            cl.RoundedPercentage = Mathf.Round(cl.Percentage * 100) / 100;
            cl.Remainder = cl.Percentage - cl.RoundedPercentage;
        }
    }

    protected void IveLabelRemainder()
    {
        float TotalPerc = 0;
        foreach (ChartLabel cl in IveLabelCategories)
        {
            TotalPerc += cl.RoundedPercentage;
        }
        // The exact float comparison means any mismatch, however small, goes on to RemainderCalc.
        if (TotalPerc != 100f)
        {
            RemainderCalc(TotalPerc);
        }
    }

    protected void RemainderCalc(float percentage)
    {
        // Counts how many hundredths the rounded total is off. Three labels at 33.33 sum to 99.99,
        // which gives count 1.
        int count = Mathf.RoundToInt(Mathf.Abs(percentage * 100 - 10000));
        // A total that misses 100 by float error alone needs no label changed.
        if (count == 0)
            return;
        List<ChartLabel> lst = new List<ChartLabel>();
        foreach (ChartLabel cl in IveLabelCategories)
        {
            // For a shortfall, only labels that were rounded down (positive remainder) are
            // candidates. For an excess, only those rounded up are. At most count labels are
            // picked.
            if (percentage < 100f && cl.Remainder > 0)
            {
                if (lst.Count < count)
                {
                    lst.Add(cl);
                    lst = lst.OrderByDescending(x => x.Remainder).ToList();
                }
                else
                {
                    if (cl.Remainder > lst[0].Remainder)
                    {
                        lst[0] = cl;
                    }
                }
            }
            if (percentage > 100f && cl.Remainder < 0)
            {
                if (lst.Count < count)
                {
                    lst.Add(cl);
                    lst = lst.OrderBy(x => x.Remainder).ToList();
                }
                else
                {
                    if (cl.Remainder < lst[0].Remainder)
                    {
                        lst[0] = cl;
                    }
                }
            }
        }

        // Each picked label moves by 0.01 toward the total and its remainder is recomputed. In the
        // three-label example, the first label becomes 33.34 and the sum reaches 100.00. If no
        // label has a remainder of the right sign, nothing changes.
        foreach (ChartLabel cl in lst)
        {
            if (percentage < 100f)
            {
                cl.RoundedPercentage += 0.01f;
            }
            else
            {
                cl.RoundedPercentage -= 0.01f;
            }
            cl.Remainder = cl.Percentage - cl.RoundedPercentage;
        }
    }


    public int CurrentDateIndex { get; protected set; }

    /// <summary>
    /// Returns -1 when there is no abscissa, which the date setters treat as no data.
    /// </summary>
    public int MaxDateIndex
    {
        get
        {
            if (Abscissa == null) return -1;
            return Abscissa.time.Count - 1;
        }
    }

    /// <summary>
    /// An integer is matched against abscissa numeric values and mapped to its position among the
    /// selected rows, as GetDate does. The text is also tried as an it-IT date, matched by day
    /// through ToShortDateString so the time of day is ignored.
    /// </summary>
    public void SetDate(string date)
    {
        int index;
        if (int.TryParse(date, out index))
        {
            int pos = Abscissa.numeric.FindIndex(x => x == index);
            if (pos >= 0)
            {
                pos = Abscissa.selected.FindIndex(x => Abscissa.numeric[x] == index);
                if (pos >= 0)
                {
                    SetDateIndex(pos);
                }
            }
        }

        DateTime d;
        if (DateTime.TryParse(date, CultureInfo.GetCultureInfo("it-IT"), DateTimeStyles.None, out d))
        {
            int pos = Abscissa.time.FindIndex(x => x.ToShortDateString() == d.ToShortDateString());

            if (pos >= 0)
            {
                SetDateIndex(pos);
            }
        }
    }

    public string GetDate(int index)
    {
        if (index < 0 || index > MaxDateIndex) return "";
        // A numeric abscissa reports the value behind the selected row. Otherwise the time is
        // formatted as d/M/yyyy.
        if (Abscissa.numeric.Count > index) return Abscissa.numeric[Abscissa.selected[index]].ToString();
        return Abscissa.time[index].ToString("d/M/yyyy");
    }

    public string GetCurrentDate()
    {
        return GetDate(CurrentDateIndex);
    }

    public void SetDateIndex(int index)
    {
        // Setting the same index again does nothing, and so does having no points. Other indices
        // are clamped to the valid range.
        if (index == CurrentDateIndex) return;
        if (MaxDateIndex < 0) return;
        CurrentDateIndex = Mathf.Clamp(index, 0, MaxDateIndex);
        SetValueAndLabel();
    }

    public void SetFirstDate()
    {
        if (MaxDateIndex < 0) return;
        CurrentDateIndex = 0;
        SetValueAndLabel();
    }

    public void SetLastDate()
    {
        if (MaxDateIndex < 0) return;
        CurrentDateIndex = MaxDateIndex;
        SetValueAndLabel();
    }

    public void SetNextDate()
    {
        // Stops at the last point. Unlike SetDateIndex, it refreshes even when the index did not
        // change.
        CurrentDateIndex++;
        if (CurrentDateIndex >= MaxDateIndex) CurrentDateIndex = MaxDateIndex;
        SetValueAndLabel();
    }

    public void SetPreviousDate()
    {
        CurrentDateIndex--;
        if (CurrentDateIndex <= 0) CurrentDateIndex = 0;
        SetValueAndLabel();
    }

    public void SetValueAndLabel()
    {
        // SetValue, which is empty here, runs before the label values are read.
        SetValue();
        SetIveLabelValue();
    }

    protected virtual void SetValue()
    {
    }

    
    /// <summary>
    /// Starts every label's animation at once, then waits on each in turn, so the coroutine ends
    /// when the slowest label finishes.
    /// </summary>
    protected IEnumerator ScaleIveLabel(float duration, int index, bool animationIn)
    {
        foreach (ChartLabel cl in IveLabelCategories)
        {
            StartCoroutine(cl.Animation(duration, index, animationIn));
        }

        foreach (ChartLabel cl in IveLabelCategories)
        {
            yield return new WaitWhile(() => cl.Animating);
        }
    }


    public void ScaleIveLabel(float time)
    {
        // A pose is stored only the first time an index is seen, so later calls reapply that
        // stored pose.
        if (!StoredPositionExist(CurrentDateIndex)) StoreIveLabel(CurrentDateIndex);
        SetStoredPosition(CurrentDateIndex);
        foreach (ChartLabel cl in IveLabelCategories)
        {
            cl.AnimationStep(time);
        }
    }

    /// <summary>
    /// Returns true only when every label has a pose stored for the index; an empty label list also
    /// gives true.
    /// </summary>
    public bool StoredPositionExist(int index)
    {
        bool ret = true;
        foreach (ChartLabel cl in IveLabelCategories)
        {
            ret = ret && cl.StoredPositionExist(index);
        }
        return ret;
    }

    public void StoreIveLabel(int index)
    {
        foreach (ChartLabel cl in IveLabelCategories)
        {
            cl.AddPosition(index);
        }
    }

    public void SetStoredPosition(int index)
    {
        foreach (ChartLabel cl in IveLabelCategories)
        {
            cl.SetStoredPosition(index);
        }
    }

    public void IveLabelClearStored()
    {
        foreach (ChartLabel cl in IveLabelCategories)
        {
            cl.ClearPosition();
        }
    }

    public void IveLabelUpdate(IveLabel ivelabel)
    {
        foreach (ChartLabel cl in IveLabelCategories)
        {
            cl.SetFromIveLabel(ivelabel);
        }
    }

    /// <summary>
    /// Starts at -1, which VerticalAxisDimension uses for the whole data range.
    /// </summary>
    protected int lastVeticalAxisIndex = -1;
}
