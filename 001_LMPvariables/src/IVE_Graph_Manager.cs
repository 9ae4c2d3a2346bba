/*
 * Drives a 3D graph chart through an IVE_Graph: it loads columns, sorts them, sizes the vertical
 * axis from the visible ones and adds each as a category stacked one Depth step behind the
 * previous. Cluster settings are applied by comparing each value with the current field and
 * pushing only changed values to every category already in Values. Create is a coroutine that
 * builds the graph, waits a frame, then adds the legend and one label per value at the last date.
 * Labels are moved on every graph redraw and date change, and animation either swaps category
 * depths or plays graph animations whose callback rewrites the legend.
 */
using ChartAndGraph;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class IVE_Graph_Manager : IVE_AnyChart_Manager
{
    #region Animation
    /// <summary>
    /// Index into Values of the category that MoveCategory swaps next; Clear puts it back to 0.
    /// </summary>
    private int moveCategoryIndex = 0;
    #endregion
    public BelneTec.GraphCategoryType Type = BelneTec.GraphCategoryType.BOX_LINE;
    public bool IsCurve = false;
    [Range(0.01f, 1f)]
    public double LineThickness = 0.2;
    [Range(0.01f, 1f)]
    public double PointSize = 0.3;
    [Range(0.0f, 2f)]
    public float Depth = 0.5f;
    public IVE_Graph Graph;
    public string AxisDateFormat = "dd/MM/yyyy";

    protected void Start()
    {
        // Graph.Init runs before SetDepth and before Redraw is subscribed, so every later graph
        // redraw also moves the labels.
        base.Start();
        ItemLabel = transform.Find("3DGraph").GetComponent<ItemLabels>();
        Graph.Init();
        Graph.SetDepth(Depth);
        Graph.GraphChart.OnRedraw.AddListener(Redraw);
        EnableLegend(ShowLegend);
    }

    // clear chart
    public void Clear()
    {
        base.Clear();
        Graph.Clear();
        moveCategoryIndex = 0;
    }

    public override void SetFromCluster(BelneTec.Cluster cluster, bool checkForEqual)
    {
        // The early exit needs both a true checkForEqual and an equal cluster; otherwise the
        // cluster is always reapplied.
        if (checkForEqual &&
            cluster.Equals(CurrentCluster))
            return;

        // The copy must come first because SetChartMode reads its settings from CurrentCluster.
        CurrentCluster.CopyFrom(cluster);
        SetChartMode();
        base.SetFromCluster(cluster, checkForEqual);
    }

    private void SetChartMode()
    {
        ChartMode = CurrentCluster.GraphSetting.Mode;
        BelneTec.Cluster graphSettings = new BelneTec.Cluster();
        // When the mode is not CUSTOM, graphSettings stays a new Cluster, so its default
        // GraphSetting values are applied instead of the cluster's own.
        if (ChartMode == BelneTec.SettingsMode.CUSTOM)
            graphSettings.CopyFrom(CurrentCluster);

        if (Type != graphSettings.GraphSetting.Type)
        {
            Type = graphSettings.GraphSetting.Type;
            foreach(var data in Values)
                Graph.UpdatePrefab(data.Category, Type);
        }
        // IsCurve is only stored here; it reaches the graph through CreateCategory when categories
        // are next built.
        IsCurve = graphSettings.GraphSetting.IsCurve;
        if (LineThickness != graphSettings.GraphSetting.LineThickness)
        {
            LineThickness = graphSettings.GraphSetting.LineThickness;
            foreach (var data in Values)
                Graph.SetCategoryLine(data.Category, LineThickness);
        }
        if (PointSize != graphSettings.GraphSetting.PointSize)
        {
            PointSize = graphSettings.GraphSetting.PointSize;
            foreach (var data in Values)
                Graph.SetCategoryPoint(data.Category, PointSize);
        }
        if (Depth != graphSettings.GraphSetting.Depth)
        {
            Depth = graphSettings.GraphSetting.Depth;
            double d = 0f;
            // Categories are restacked at cumulative depths in Values order: with Depth 0.5 and
            // three values they get 0, 0.5 and 1.0.
            foreach (var data in Values)
            {
                Graph.SetCategoryDepth(data.Column.Category.Label, d);
                d += Depth;
            }
            Graph.SetDepth(Depth);
            Graph.SetLocalPosition();
            Redraw();
        }
        // The axis settings are copied on every call, changed or not.
        Graph.CommonAxis = graphSettings.CommonAxis;
        Graph.HorizontalCurrent = graphSettings.Horizontal;
        Graph.VerticalCurrent = graphSettings.Vertical;
    }

    public void Redraw()
    {
        base.Redraw();

        // Each label is matched to its column by category label and moved to that column's value
        // at CurrentDateIndex; labels without a column are left alone.
        for (int i = 0; i < IveLabelCategories.Count; ++i)
        {
            var col = Columns.Find((x) => x.Category.Label == IveLabelCategories[i].Category);
            if (col != null)
            {
                UpdateIveLabelPoint(IveLabelCategories[i], Abscissa.time[CurrentDateIndex], col.numeric[CurrentDateIndex]);
            }
        }
    }

    // create graph
    public IEnumerator Create(string title = "")
    {
        // The legend and labels are created only after one frame has passed; the legend sits above
        // the graph at y = 1 + height/2, so a height of 2 gives y = 2.
        Clear();
        CreateGraph();
        Title = title;

        yield return null;

        CreateLegend();
        ChartLegend.WorldPosition = new Vector3(-0.5f, 1f + Graph.GetHeight()/2f, 0f);
        CreateIveLabels();
    }

    // CreateGraph
    public void CreateGraph()
    {
        GetData(BarChartMaterial);
        // Without an abscissa after loading there is nothing to plot, so no axis or category is
        // built.
        if (Abscissa == null)
            return;

        // Sorting by Size[1] ascending puts the column with the smallest Size[1] first, so it gets
        // depth 0 in CreateCategory.
        Columns = Columns.OrderBy(x => x.Size[1]).ToList();
        // set axis size
        SetAxisSize();

        // create category
        CreateCategory();
    }

    // set axis size
    private void SetAxisSize()
    {
        // Starting from the extreme float values lets the first visible column set both bounds;
        // the range is the lowest Size[0] and highest Size[1] over visible columns.
        vOrigin = float.MaxValue;
        vSize = float.MinValue;
        int count = 0;
        float step;
        int horizontalSteps;
        foreach (var item in Columns)
        {
            // skip hidden category
            if (!item.Category.show)
                continue;

            vOrigin = Mathf.Min(vOrigin, item.Size[0]);
            vSize = Mathf.Max(vSize, item.Size[1]);
            ++count;
        }
        // With no visible column the graph data is not initialised at all.
        if (count == 0)
            return;

        // SetVerticalAxis may widen vOrigin and vSize and gives the step; the horizontal axis
        // always uses 5 steps.
        SetVerticalAxis(out step, ref vSize, ref vOrigin);
        horizontalSteps = 5;
        Graph.InitDataGraph(AxisDateFormat, vOrigin, vSize, step, horizontalSteps);
    }

    // create category
    private void CreateCategory()
    {
        BelneTec.GraphSetting setting = new BelneTec.GraphSetting
        {
            Type = Type,
            IsCurve = IsCurve,
            SegmentsPerCurve = IsCurve ? 4 : 1,
            LineThickness = LineThickness,
            PointSize = PointSize
        };

        float depth = 0f;
        // Depth only advances when AddCategory succeeds, so hidden, empty or rejected columns
        // leave no gap; each added column also yields a value holding a deep copy of the column
        // and its last number.
        foreach (var col in Columns)
        {
            // skip hidden category
            if (!col.Category.show || col.numeric.Count <= 0)
                continue;

            setting.Depth = depth;
            if (Graph.AddCategory(Abscissa, col, setting))
            {
                depth += Depth;
                CurrentValue cv = new CurrentValue()
                {
                    Category = col.Category.Label,
                    Value = col.numeric[col.numeric.Count - 1],
                    Column = col.DeepCopy()
                };
                Values.Add(cv);
            }
        }

        Graph.SetLocalPosition();
    }

    #region IveLabels
    private void CreateIveLabels()
    {
        // Labels start at MaxDateIndex; a negative index means no dates, and no label is made.
        CurrentDateIndex = MaxDateIndex;
        if (CurrentDateIndex < 0)
            return;

        foreach (var value in Values)
        {
            IveLabelCategories.Add(CreateIveLabel(value.Column, CurrentDateIndex));
        }
        EnableLables();
    }

    private ChartLabel CreateIveLabel(BelneTec.CsvColumn cc, int index)
    {
        // A negative index is raised to 0; past either the time axis or the column's data, a label
        // built from default parameters is returned without placing it.
        if (index < 0)
            index = 0;

        if (index >= Abscissa.time.Count || index >= cc.numeric.Count)
            return BelneTec.Utils.AddIveLabel(new BelneTec.ChartLabelParameter());

        // Point positions are computed between StoreChartPosRot and RestoreChartPosRot on
        // Graph.transform; each method here keeps that pairing around its position math.
        StoreChartPosRot(Graph.transform);
        Vector3 wp = Graph.GetPointWorldPos(cc.Category.Label, Abscissa.time[index], cc.numeric[index]);
        // The second point of the leader line runs against the graph's forward direction and the
        // third runs up, with the standard lengths.
        Vector3 l2 = -Graph.transform.forward * standardLabelLenght2;
        Vector3 l3 = Graph.transform.up * standardLabelLenght3;
        ChartLabel icl = BelneTec.Utils.AddIveLabel(
            new BelneTec.ChartLabelParameter {
                header = cc.Category.Header,
                label = cc.Category.Label,
                date = Abscissa.time[index],
                pointColor = cc.Category.GetColor(),
                lineColor = cc.Category.GetColor(),
                p1pos = wp,
                p2pos = l2,
                p3pos = l3
            }
        );
        icl.Index = index;
        SetIveLabelValue(icl, index);
        icl.transform.SetParent(transform);
        RestoreChartPosRot(Graph.transform);
        return icl;
    }

    /// <summary>
    /// Moves only the first point of each label to the column's value at index, keeping its current
    /// second and third offsets; columns are found by Header, and labels whose column is shorter
    /// than index keep their position.
    /// </summary>
    private void SetIveLabelIndex(int index)
    {
        if (index < 0)
            index = 0;

        if (index >= Abscissa.time.Count)
            return;

        StoreChartPosRot(Graph.transform);
        foreach (var ilc in IveLabelCategories)
        {
            BelneTec.CsvColumn cc = Columns.Find((x) => x.Header == ilc.Header);
            if(index < cc.numeric.Count)
            {
                Vector3 point1Position = Graph.GetPointWorldPos(cc.Category.Label, Abscissa.time[index], cc.numeric[index]);
                Vector3 point2Offset = ilc.Point2Offset;
                Vector3 point3Offset = ilc.Point3Offset;
                ilc.SetPointOffset(point1Position, point2Offset, point3Offset);
            }
        }
        RestoreChartPosRot(Graph.transform);
    }

    // 현재 정보를 이용해 기본 IveLabel 설정
    public override void SetDefaultIveLabel(ChartLabel cl)
    {
        // A label whose index is past the time axis is left as it is; otherwise Reset runs with
        // the show state saved and restored around it.
        if (cl.Index >= Abscissa.time.Count)
            return;
        cl.StoreShow();
        cl.Reset();
        cl.RestoreShow();
        cl.TextOffset = Vector3.zero;

        StoreChartPosRot(Graph.transform);
        Vector3 wp = Graph.GetPointWorldPos(cl.Category, Abscissa.time[cl.Index], cl.Value);
        Vector3 l2 = -Graph.transform.forward * standardLabelLenght2;
        Vector3 l3 = Graph.transform.up * standardLabelLenght3;
        RestoreChartPosRot(Graph.transform);

        cl.SetPointOffset(wp, l2, l3);
    }

    // 모든 IveLabel을 기본 설정으로 설정
    public override void SetAllDefaultIveLabel()
    {
        // Every label is reset; its date is set to the current date only when its column is found.
        for (int j = 0; j < IveLabelCategories.Count; ++j)
        {
            ChartLabel cl = IveLabelCategories[j];
            SetDefaultIveLabel(cl);

            var col = Columns.Find((x) => x.Category.Label == cl.Category);
            if (col != null)
                cl.Date = Abscissa.time[CurrentDateIndex];
        }

    }

    // IveLabel 의 포인트 업데이트
    public override void UpdateIveLabelPoint(ChartLabel cl, float l2, float l3)
    {
        if (cl == null)
            return;

        Vector3 df, l2d, l3d, prevL2, prevL3, prevL1;
        cl.GetOffsetDirection(out df, out l2d, out l3d);

        StoreChartPosRot(Graph.transform);
        prevL1 = cl.Point1Offset;
        prevL2 = l2d * l2;
        prevL3 = l3d * l3;
        RestoreChartPosRot(Graph.transform);

        cl.SetPointOffset(prevL1, prevL2, prevL3);
    }

    /// <summary>
    /// Keeps the current offset lengths and directions but moves the first point to the position of
    /// time and value on the graph.
    /// </summary>
    private void UpdateIveLabelPoint(ChartLabel cl, System.DateTime time, float value)
    {
        float prevOriginLen, prevDivergenceLen;
        cl.GetOffsetLenght(out prevOriginLen, out prevDivergenceLen);

        Vector3 _, l2d, l3d;
        Transform parent;
        cl.GetOffsetDirection(out _, out l2d, out l3d);

        StoreChartPosRot(Graph.transform);
        Vector3 prevL1 = Graph.GetPointWorldPos(cl.Category, time, value);
        Vector3 prevL2 = l2d * prevOriginLen;
        Vector3 prevL3 = l3d * prevDivergenceLen;
        RestoreChartPosRot(Graph.transform);
        parent = cl.transform.parent;
        // The label is detached while its points are set and then put back under the same parent.
        cl.transform.parent = null;
        cl.SetPointOffset(prevL1, prevL2, prevL3);
        cl.transform.parent = parent;
    }
    #endregion
    #region Animation

    /// <summary>
    /// Swaps the depths of the current and next value, wrapping to 0. With three values the swaps
    /// go (0,1), then (1,2), after which the index returns to 0; with two values it always swaps 0
    /// and 1, and with one value the category swaps with itself.
    /// </summary>
    public void MoveCategory()
    {
        if (Values.Count <= 0)
            return;

        int nextIndex = moveCategoryIndex + 1;
        if (nextIndex >= Values.Count)
            nextIndex = 0;

        double preDepth = Graph.GetCategoryDepth(Values[moveCategoryIndex].Column.Category.Label);
        double nextDepth = Graph.GetCategoryDepth(Values[nextIndex].Column.Category.Label);
        Graph.SetCategoryDepth(Values[moveCategoryIndex].Column.Category.Label, nextDepth);
        Graph.SetCategoryDepth(Values[nextIndex].Column.Category.Label, preDepth);

        moveCategoryIndex = nextIndex;
        if (moveCategoryIndex == Values.Count - 1)
            moveCategoryIndex = 0;
    }

    /// <summary>
    /// Updates the legend title and that category's text for the animated index; categories not
    /// among Columns are ignored.
    /// </summary>
    private void AnimationCallback(string category, int index)
    {
        BelneTec.CsvColumn cc = Columns.Find((x) => x.Category.Label == category);
        if (cc == null)
            return;

        LegendTitle(index);
        LegendCategoryText(cc, index);
    }

    public IEnumerator Play(float duration, float labelInDuration, float labelOutDuration)
    {
        // Stop runs first so at most one Animate coroutine is held in animate.
        Stop();
        animate = Animate(duration, labelInDuration, labelOutDuration);
        yield return StartCoroutine(animate);
    }

    public void Play(float time)
    {
        List<string> categories = new List<string>();
        foreach(var v in Values)
        {
            categories.Add(v.Category);
        }
        // The same call with 1f is what EndAnimation uses to finish an animation.
        Graph.MainAnimationPoint(categories, time, AnimationCallback);
    }

    public void Stop()
    {
        // Labels are reset, graph and coroutine animations halted, and then EndAnimation sets
        // every category to point 1f.
        ResetIveLabels();
        Graph.StopAnimate();
        if (animate != null)
        {
            StopCoroutine(animate);
            animate = null;
        }
        EndAnimation();
    }

    public void EndAnimation()
    {
        List<string> categories = new List<string>();
        foreach (var v in Values)
        {
            categories.Add(v.Category);
        }
        Graph.MainAnimationPoint(categories, 1f,  AnimationCallback);
    }

    /// <summary>
    /// Holds the running Animate coroutine so Stop can halt it; Animate clears it when it ends.
    /// </summary>
    IEnumerator animate;
    public IEnumerator Animate(float duration, float scaleInDuration, float scaleOutDuration)
    {
        // When labels are shown they are stored at the current date and scaled out before the
        // graph moves, then scaled back in afterwards.
        if(IveLabel.Show)
        {
            IveLabelClearStored();
            StoreIveLabel(CurrentDateIndex);
            yield return StartCoroutine(ScaleIveLabel(scaleOutDuration, CurrentDateIndex, false));
        }
            

        List<string> categories = new List<string>();
        foreach (var v in Values)
        {
            categories.Add(v.Category);
        }
        // A duration of zero or less skips the graph animation and goes straight to the labels;
        // otherwise the coroutine waits the same duration the graph animation was given.
        if (duration > 0f)
        {
            Graph.Animate(categories, duration, AnimationCallback);
            yield return new WaitForSeconds(duration);
        }
        if (IveLabel.Show)
            yield return StartCoroutine(ScaleIveLabel(scaleInDuration, CurrentDateIndex, true));

        animate = null;
    }
    #endregion
    // update graph color on category color changed
    public void UpdateColor(BelneTec.Category c)
    {
        // A null category is ignored; the graph is recoloured first, then the legend.
        if (c == null)
            return;
        Graph.SetCategoryColor(c.Label, c.color);
        // change legend color
        LegendLabelColor(c);
    }

    protected override void SetValue()
    {
        // Category text is written only for columns with a value at CurrentDateIndex, but every
        // label is then moved to that index.
        LegendTitle(CurrentDateIndex);
        foreach (var v in Values)
        {
            BelneTec.CsvColumn cc = v.Column;
            if (cc.numeric.Count > CurrentDateIndex)
                LegendCategoryText(cc, CurrentDateIndex);
        }
        SetIveLabelIndex(CurrentDateIndex);
    }
}
