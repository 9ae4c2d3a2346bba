/*
 * Builds and drives a world-space pie chart from CSV columns, one slice per shown column taken
 * from its last percentage, with a legend and one callout label per slice. SetFromCluster copies
 * the cluster and pushes its pie settings onto the chart before the base class handles the rest.
 * Create is a coroutine that waits until the pie holds as many categories as stored values, then
 * builds the legend and labels. Each chart redraw recomputes every label's origin, at once when
 * UpdateFromEditor is set and otherwise one frame later. Two animations, an angle sweep and a date
 * walk, share the stored enumerator that tracks the one running.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class IVE_Pie_Manager : IVE_AnyChart_Manager
{
    /// <summary>
    /// Prefab index handed to Pie.SetPrefab as an int; SetChartMode replaces it and reloads the
    /// prefab only when the applied setting's type differs.
    /// </summary>
    public BelneTec.PieCategoryType Type = BelneTec.PieCategoryType.SMOOTH_EDGE;
    public IVE_Pie Pie;
    public ChartAndGraph.WorldSpacePieChart PieChart { get; protected set; }
    /// <summary>
    /// Angle that label directions are rotated from: GetOffsetDirection turns them by
    /// Pie.StartAngle minus this value.
    /// </summary>
    public float LastStartAngle;

    /// <summary>
    /// Pie.Init must run before itemLabels and PieChart are read from it; the Redraw listener is
    /// attached only once PieChart is known.
    /// </summary>
    protected new void Start()
    {
        base.Start();
        Pie.Init();
        ItemLabel = Pie.itemLabels;
        Pie.SetPrefab((int)Type);
        PieChart = Pie.PieChart;
        PieChart.OnRedraw.AddListener(Redraw);
    }

    public override void SetFromCluster(BelneTec.Cluster cluster, bool checkForEqual)
    {
        if (checkForEqual && cluster.Equals(CurrentCluster))
            return;
        // The copy must come first because SetChartMode reads its settings from CurrentCluster.
        CurrentCluster.CopyFrom(cluster);
        SetChartMode();
        base.SetFromCluster(cluster, checkForEqual);
    }
    private void SetChartMode()
    {
        ChartMode = CurrentCluster.PieSetting.Mode;
        // A fresh PieSetting keeps its default values unless the cluster is in CUSTOM mode, so
        // every other mode applies the defaults.
        BelneTec.PieSetting curMode = new BelneTec.PieSetting();
        if (ChartMode == BelneTec.SettingsMode.CUSTOM)
            curMode.CopyFrom(CurrentCluster.PieSetting);
        if (Type != curMode.Type)
        {
            Type = curMode.Type;
            Pie.SetPrefab((int)Type);
        }
        // In editor updates LastStartAngle takes the chart's current angle before the next line
        // overwrites it; otherwise it takes the new rounded angle.
        LastStartAngle = UpdateFromEditor ? LastStartAngle = PieChart.StartAngle : LastStartAngle = Mathf.RoundToInt(curMode.StartAngle);
        PieChart.StartAngle = Mathf.RoundToInt(curMode.StartAngle);
        PieChart.Radius = curMode.Radius;
        // The torus radius is capped at the outer radius, e.g. radius 2 with torus 3 is applied as
        // 2.
        if (curMode.TorusRadius > PieChart.Radius)
            curMode.TorusRadius = PieChart.Radius;
        PieChart.TorusRadius = curMode.TorusRadius;
        PieChart.Extrusion = curMode.Extrusion;
        PieChart.OuterDepth = curMode.OuterDepth;
        PieChart.InnerDepth = curMode.InnerDepth;
    }

    public void Clear()
    {
        base.Clear();
        Pie.Clear();
    }

    /// <summary>
    /// Runs as a coroutine and ends with CurrentDateIndex at MaxDateIndex, matching slices built
    /// from each column's last percentage. The legend sits above the pie at height 0.8 plus the pie
    /// radius.
    /// </summary>
    public IEnumerator Create(string title = "")
    {
        Clear();
        List<BelneTec.CsvColumn> cols = CreateCategory();
        // When no column was added there is no wait, and the legend and labels are still built.
        if (cols.Count > 0)
            yield return new WaitUntil(() => Pie.TotalCategories() == Values.Count);
        Title = title;
        CreateLegend();
        ChartLegend.WorldPosition = new Vector3(0, 0.8f + Pie.Radius, 0);
        CreateIveLabels(cols);
        SetAllDefaultIveLabel();
        CurrentDateIndex = MaxDateIndex;
    }

    /// <summary>
    /// When true, redraws update labels in the same frame and SetChartMode keeps the chart's angle
    /// in LastStartAngle; UpdateClusterIveLabelCategories sets it back to false.
    /// </summary>
    public bool UpdateFromEditor;
    protected void Redraw()
    {
        base.Redraw();
        if (UpdateFromEditor)
        {
            RedrawAction();
            return;
        }
        StartCoroutine(RedrawDelay());
    }

    IEnumerator RedrawDelay()
    {
        yield return null;
        RedrawAction();
    }

    private void RedrawAction()
    {
        // Each label keeps its own stored origin and its current segment lengths.
        foreach (var cl in IveLabelCategories)
            UpdateIveLabelOrigin(cl, cl.OriginOffset);
    }


    private void AddLegend(List<BelneTec.CsvColumn> cols)
    {
        foreach (var col in cols)
            ChartLegend.AddLegend(col.Category.Header, col.Category.Label, col.Category.Label, col.Category.GetColor());
    }

    /// <summary>
    /// GetData fills Columns, and nothing is added when GetChartPoints reports zero. A column
    /// becomes a slice only if it is shown, has percentages and Pie.AddCategory accepts it; its
    /// value entry holds a deep copy of the column. Slices are added inside one data-source batch.
    /// </summary>
    private List<BelneTec.CsvColumn> CreateCategory()
    {
        List<BelneTec.CsvColumn> addedCols = new List<BelneTec.CsvColumn>();
        GetData();
        if (GetChartPoints() == 0)
            return addedCols;
        Pie.PieChart.DataSource.StartBatch();
        foreach (BelneTec.CsvColumn c in Columns)
            if (c.Category.show && c.percentage.Count > 0 && Pie.AddCategory(c.Category.Label, c.percentage.Last(), c.Category.GetColor()))
            {
                IVE_AnyChart_Manager.CurrentValue v = new IVE_AnyChart_Manager.CurrentValue() { Category = c.Category.Label, Column = c.DeepCopy(), Value = c.percentage.Last() };
                Values.Add(v);
                addedCols.Add(c);
            }
        Pie.PieChart.DataSource.EndBatch();
        return addedCols;
    }

    /// <summary>
    /// Adds a legend entry and a label only for the columns this call added.
    /// </summary>
    private void AddCategory()
    {
        List<BelneTec.CsvColumn> addedCols = CreateCategory();
        if (addedCols.Count == 0)
            return;
        AddLegend(addedCols);
        CreateIveLabels(addedCols);
    }

    /// <summary>
    /// Stops at once if the pie refuses the removal. Legend and label are matched by column header,
    /// the slice by category label. Unless no labels are left, it waits one frame after
    /// regenerating the chart before IveLabelRemainder runs.
    /// </summary>
    private IEnumerator RemoveCategory(IVE_AnyChart_Manager.CurrentValue value)
    {
        if (!Pie.RemoveCategory(value.Category))
            yield break;
        ChartLegend.RemoveLegend(value.Column.Header);
        ChartLabel cl = IveLabelCategories.Find(x => x.Header == value.Column.Header);
        if (cl != null)
        {
            IveLabelCategories.Remove(cl);
            DestroyImmediate(cl.gameObject);
        }
        Values.Remove(value);
        Pie.PieChart.GenerateChart();
        if (IveLabelCategories.Count == 0)
            yield break;
        yield return null;
        IveLabelRemainder();
    }

    public void RenameCategory(string prevName, string newName)
    {
        // Only the first label with the old category name is renamed.
        foreach (var cl in IveLabelCategories)
            if (cl.Category == prevName)
            {
                cl.Category = newName;
                break;
            }
        ChartLegend.RenameCategory(prevName, newName);
        Pie.RenameCategory(prevName, newName);
    }

    /// <summary>
    /// Item label depth is zeroed while the chart is regenerated and labels are built, then put
    /// back. The pie's position and rotation are stored and restored around label creation.
    /// </summary>
    private void CreateIveLabels(List<BelneTec.CsvColumn> cols)
    {
        float depth = Pie.itemLabels.Location.Depth;
        Pie.itemLabels.Location.Depth = 0;
        Pie.PieChart.GenerateChart();
        StoreChartPosRot(Pie.transform);
        foreach (var col in cols)
        {
            var cl = CreateIveLabel(col);
            IveLabelCategories.Add(cl);
        }
        RestoreChartPosRot(Pie.transform);
        IveLabelRemainder();
        Pie.itemLabels.Location.Depth = depth;
    }

    /// <summary>
    /// The label takes the last abscissa time and the last numeric index. Origin y of 1 places its
    /// anchor at the slice's outer radius, and it is parented to this manager.
    /// </summary>
    private ChartLabel CreateIveLabel(BelneTec.CsvColumn cc)
    {
        BelneTec.ChartLabelParameter parameter = new BelneTec.ChartLabelParameter()
        {
            header = cc.Category.Header,
            label = cc.Category.Label,
            date = Abscissa.time[Abscissa.time.Count - 1],
            pointColor = cc.Category.GetColor(),
            lineColor = cc.Category.GetColor()
        };
        ChartLabel cl = BelneTec.Utils.AddIveLabel(parameter);
        SetIveLabelValue(cl, cc.numeric.Count - 1);
        cl.OriginOffset = new Vector3(0, 1, 0);
        cl.transform.SetParent(transform);
        return cl;
    }

    public override void UpdateClusterIveLabelCategories(BelneTec.Cluster cluster)
    {
        base.UpdateClusterIveLabelCategories(cluster);
        UpdateFromEditor = false;
    }

    public override void SetAllDefaultIveLabel()
    {
        foreach (var cl in IveLabelCategories)
            SetDefaultIveLabel(cl);
    }

    public override void SetDefaultIveLabel(ChartLabel cl)
    {
        // Show state is saved around Reset so the reset keeps the label's visibility.
        cl.StoreShow();
        cl.Reset();
        cl.RestoreShow();
        cl.OriginOffset.y = cl.LastOriginOffset.y = 1;
        cl.TextOffset = Vector3.zero;
        StoreChartPosRot(Pie.transform);
        Vector3 clDir = Pie.GetCategoryDirection(cl.Category);
        float r = Pie.GetCategoryRadius(cl.Category);
        // First segment runs from the centre along the slice, of length Extrusion plus r; e.g. r 2
        // and Extrusion 0.1 give 2.1. The second runs on in the same direction for r/3, here about
        // 0.67; the third is zero.
        Vector3 l1Dir = (PieChart.Extrusion + cl.OriginOffset.y * r) * clDir.normalized;
        Vector3 l2Dir = clDir.normalized * r / 3;
        Vector3 l3Dir = Vector3.zero;
        RestoreChartPosRot(Pie.transform);
        cl.SetPointOffset(l1Dir, l2Dir, l3Dir);
    }

    /// <summary>
    /// Rotates a direction about the z axis by the angle change; at 90 degrees, (1,0,0) becomes
    /// (0,1,0). The result is normalized.
    /// </summary>
    private Vector3 GetOffsetDirection(Vector3 clDir)
    {
        float angle = Mathf.Deg2Rad * (Pie.StartAngle - LastStartAngle);
        Vector3 rotatedDir = new Vector3(clDir.x * Mathf.Cos(angle) - clDir.y * Mathf.Sin(angle),
                                        clDir.x * Mathf.Sin(angle) + clDir.y * Mathf.Cos(angle),
                                        clDir.z).normalized;
        return rotatedDir;
    }

    /// <summary>
    /// Keeps the first segment and rescales the second and third to the given lengths along the
    /// rotated directions.
    /// </summary>
    public override void UpdateIveLabelPoint(ChartLabel cl, float l2, float l3)
    {
        if (cl == null)
            return;
        Vector3 attachOriginDir, l2Dir, l3Dir, l1Dir, l2Offset, l3Offset;
        cl.GetOffsetDirection(out attachOriginDir, out l2Dir, out l3Dir);
        l2Dir = GetOffsetDirection(l2Dir);
        l3Dir = GetOffsetDirection(l3Dir);
        StoreChartPosRot(Pie.transform);
        l1Dir = cl.Point1Offset;
        l2Offset = l2Dir * l2;
        l3Offset = l3Dir * l3;
        RestoreChartPosRot(Pie.transform);
        cl.SetPointOffset(l1Dir, l2Offset, l3Offset);
    }

    private void UpdateIveLabelOrigin(ChartLabel cl, Vector3 origin)
    {
        float l2, l3;
        cl.GetOffsetLenght(out l2, out l3);
        UpdateIveLabelOrigin(cl, origin, l2, l3);
    }
    /// <summary>
    /// origin.y is a fraction of the slice radius. It is raised to at least torus radius over
    /// radius, e.g. torus 0.5 and radius 2 give 0.25.
    /// </summary>
    public override void UpdateIveLabelOrigin(ChartLabel cl, Vector3 origin, float l2, float l3)
    {
        if (cl == null)
            return;
        float r = Pie.GetCategoryRadius(cl.Category);
        float torusHeight = Pie.GetCategoryTorusRadius(cl.Category) / r;
        if (origin.y < torusHeight)
            origin.y = torusHeight;
        cl.OriginOffset = origin;
        Vector3 attachOriginDir, l2Dir, l3Dir, l2Offset, l3Offset;
        cl.GetOffsetDirection(out attachOriginDir, out l2Dir, out l3Dir);
        l2Dir = GetOffsetDirection(l2Dir);
        l3Dir = GetOffsetDirection(l3Dir);
        StoreChartPosRot(Pie.transform);
        Vector3 clDir = Pie.GetCategoryDirection(cl.Category);
        Vector3 l1Dir_ = (PieChart.Extrusion + cl.OriginOffset.y * r) * clDir.normalized;
        // Below the rim the anchor's z moves to minus half the scaled outer depth.
        if (cl.OriginOffset.y < 1)
            l1Dir_.z = -(Pie.PieChart.OuterDepth * Pie.transform.localScale.z) / 2;
        // When an origin first drops below 1, the second segment points along minus z. When it
        // returns to 1 from below, it uses the attach direction. In every other case it follows
        // the rotated direction.
        if (cl.OriginOffset.y < 1 && Mathf.Approximately(cl.LastOriginOffset.y, 1))
        {
            l2Offset = Vector3.zero;
            l2Offset.z -= l2;
        }
        else if (Mathf.Approximately(cl.OriginOffset.y, 1) && cl.LastOriginOffset.y < 1)
            l2Offset = attachOriginDir * l2;
        else
            l2Offset = l2Dir * l2;
        l3Offset = l3Dir * l3;
        RestoreChartPosRot(Pie.transform);
        cl.SetPointOffset(l1Dir_, l2Offset, l3Offset);
        // Stored so the next call can detect those crossings of y equal to 1.
        cl.LastOriginOffset = cl.OriginOffset;
    }

    private void ItemLabelsStatus()
    {
        // The item label object is toggled only when its active state differs from ShowItemLabels.
        if (Pie && Pie.TextController && Pie.TextController.gameObject.activeInHierarchy != ShowItemLabels)
            Pie.TextController.gameObject.SetActive(ShowItemLabels);
    }

    public enum AnimationMode
    {
        AngleSpan,
        OverTime
    };

    /// <summary>
    /// The running animation enumerator, null when none runs; each animation clears it when it
    /// finishes.
    /// </summary>
    private IEnumerator animate;
    public AnimationMode currentAnimation;

    /// <summary>
    /// Yields on the started animation, so a caller waiting on Play resumes only after the
    /// animation ends.
    /// </summary>
    public IEnumerator Play(float duration, float labelInDuration, float labelOutDuration, AnimationMode mode)
    {
        // A running animation is stopped first; an interrupted sweep leaves labels scaled, so they
        // are reset, and its redraw listener detached, so it is attached again.
        if (animate != null)
        {
            StopCoroutine(animate);
            if (currentAnimation == AnimationMode.AngleSpan)
            {
                ResetIveLabels();
                PieChart.OnRedraw.AddListener(Redraw);
            }
            animate = null;
        }
        currentAnimation = mode;
        switch (currentAnimation)
        {
            case AnimationMode.AngleSpan:
                animate = AngleSpanAnimation(duration, labelInDuration, labelOutDuration);
                break;
            case AnimationMode.OverTime:
                animate = OverTimeAnimation(duration);
                break;
        }
        if (animate != null)
        {
            currentAnimation = mode;
            yield return StartCoroutine(animate);
        }

    }

    /// <summary>
    /// Sets the animation state for a given time. AngleSpan interpolates from 0 to 360 degrees, so
    /// 0.5 gives 180. OverTime rounds time times MaxDateIndex plus one, so MaxDateIndex 9 with time
    /// 0.5 gives index 5.
    /// </summary>
    public void Play(float time, AnimationMode mode)
    {
        currentAnimation = mode;
        switch (mode)
        {
            case AnimationMode.AngleSpan:
                Pie.PieChart.AngleSpan = Mathf.Lerp(0, 360, time);
                break;
            case AnimationMode.OverTime:
                int _maxDateIndex = MaxDateIndex + 1;
                int index = Mathf.RoundToInt(time * _maxDateIndex);
                SetDateIndex(index);
                break;
        }
    }

    public void Stop()
    {
        if (animate != null)
        {
            StopCoroutine(animate);
            if (currentAnimation == AnimationMode.AngleSpan)
            {
                ResetIveLabels();
                PieChart.OnRedraw.AddListener(Redraw);
            }
            animate = null;
        }
        // Runs even when nothing is playing, jumping to the final state of currentAnimation.
        EndAnimation();
    }

    public void EndAnimation()
    {
        switch (currentAnimation)
        {
            case AnimationMode.AngleSpan:
                Pie.PieChart.AngleSpan = 360;
                break;
            case AnimationMode.OverTime:
                SetLastDate();
                break;
        }
    }
    IEnumerator OverTimeAnimation(float duration)
    {
        // A non-positive duration ends the animation without changing the date.
        if (duration <= 0)
        {
            animate = null;
            yield break;
        }
        SetFirstDate();
        // E.g. 10 seconds with MaxDateIndex 4 shows 5 dates for 2 seconds each.
        for (int i = 0; i <= MaxDateIndex; i++)
        {
            SetDateIndex(i);
            // The duration is shared over the MaxDateIndex plus one dates shown.
            yield return new WaitForSeconds(duration / (MaxDateIndex + 1));
        }
        animate = null;
    }

    IEnumerator AngleSpanAnimation(float spanDuration, float labelInDuration, float labelOutDuration)
    {
        if (spanDuration <= 0)
        {
            animate = null;
            yield break;
        }
        // Redraw is detached during the sweep so label origins are not recalculated every animated
        // frame; it is attached again when the sweep completes or is stopped.
        PieChart.OnRedraw.RemoveListener(Redraw);
        // Visible labels are stored at the current date and scaled out before the sweep.
        if (IveLabel.Show)
        {
            IveLabelClearStored();
            StoreIveLabel(CurrentDateIndex);
            yield return StartCoroutine(ScaleIveLabel(labelOutDuration, CurrentDateIndex, false));
        }
        Pie.PieChart.AngleSpan = 360;
        Pie.Animation.AnimationTime = spanDuration;
        Pie.Animation.Animate();
        // Waits until the chart's AngleSpan is back at 360 before the labels scale in again.
        yield return new WaitWhile(() => Pie.PieChart.AngleSpan < 360);
        if (IveLabel.Show)
            yield return StartCoroutine(ScaleIveLabel(labelInDuration, CurrentDateIndex, true));
        PieChart.OnRedraw.AddListener(Redraw);
        animate = null;
    }

    protected override void SetValue()
    {
        LegendTitle(CurrentDateIndex);
        // Only values whose column has a percentage at CurrentDateIndex are updated; the others
        // keep their previous slice value.
        foreach (IVE_AnyChart_Manager.CurrentValue cv in Values)
            if (cv.Column.percentage.Count > CurrentDateIndex)
            {
                Pie.PieChart.DataSource.SetValue(cv.Column.Category.Label, cv.Column.percentage[CurrentDateIndex]);
                LegendCategoryText(cv.Column, CurrentDateIndex);
            }
    }

    public void UpdateColor(BelneTec.Category c)
    {
        if (c == null)
            return;
        // Slice and legend entry are both matched by the category's label.
        Pie.SetCategoryColor(c.Label, c.color);
        LegendLabelColor(c);
    }

    private void LateUpdate()
    {
        // Item label visibility is not synced while an animation runs.
        if (animate != null)
            return;
        ItemLabelsStatus();
    }
}
