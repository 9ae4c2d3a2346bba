/*
 * Drives an IVE_Bar from cluster settings and CSV columns. SetFromCluster copies the cluster and
 * SetChartMode applies its bar settings. Create clears the chart, adds one data group, waits a
 * frame, then builds the legend and one label per shown category anchored on the first group's
 * bar. Values holds one CurrentValue per group-and-category pair, and both date changes and the
 * animations iterate over it. Play runs one of three coroutines chosen by AnimationMode and keeps
 * it in animate so a new Play stops the old one, and LateUpdate re-anchors the labels to their
 * bars every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using ChartAndGraph;
using System.Linq;

public class IVE_Bar_Manager : IVE_AnyChart_Manager
{
    public enum AnimationMode
    {
        Simple,                     // Simple Bar Height Animation
        SimpleWithLabelScale,       // Simple Bar Height Animation with Premanimated Ive Label Offset
        OverTime                    // Bar Real Values Over Time
    }

    /** access to the bar chart structure **/
    public IVE_Bar Bar;

    /** access to the chart structure manger **/
    public WorldSpaceBarChart BarChart { get; protected set; }

    /** get the chart type **/
    private BelneTec.BarCategoryType Type = BelneTec.BarCategoryType.SMOOTH;

    /** the group names encountered **/
    private readonly List<string> Groups = new List<string>();

    public AnimationMode currentAnimation;

    /// <summary>
    /// The running animation coroutine, kept so Play can stop it before starting another. Each
    /// animation sets it back to null when it ends.
    /// </summary>
    private IEnumerator animate;

    ///** show group labels **/
    private bool ShowGroupLabels;

    ///** show the category names **/
    private bool ShowCategoryLabels;

    /// <summary>
    /// Bar.Init has to run before BarChart is read from it. Redraw is subscribed to the chart's
    /// OnRedraw event.
    /// </summary>
    protected new void Start()
    {
        base.Start();
        Bar.Init();
        // link to the parent
        ItemLabel = Bar.itemLabels;
        BarChart = Bar.BarChart;
        BarChart.OnRedraw.AddListener(Redraw);
        EnableLegend(ShowLegend);
    }

    /** set this chart from the parameters **/
    public override void SetFromCluster(BelneTec.Cluster cluster, bool checkForEqual)
    {
        // When checkForEqual is set, an equal cluster returns early so nothing is re-applied.
        if (checkForEqual && cluster.Equals(CurrentCluster))
        {
            return;
        }

        // CurrentCluster must be updated before SetChartMode, which reads its mode and settings.
        CurrentCluster.CopyFrom(cluster);
        SetChartMode();
        base.SetFromCluster(cluster, checkForEqual);
    }

    /// <summary>
    /// In any mode other than CUSTOM, the settings come from a newly constructed Cluster, so only
    /// CUSTOM applies the stored bar settings. A type change swaps the bar prefab once for each
    /// shown column, each time with the same prefab. With no shown columns, Type is updated but the
    /// prefab is not.
    /// </summary>
    private void SetChartMode()
    {
        ChartMode = CurrentCluster.BarSetting.Mode;
        BelneTec.Cluster cluster = new BelneTec.Cluster();

        if (ChartMode == BelneTec.SettingsMode.CUSTOM)
        {
            cluster.CopyFrom(CurrentCluster);
        }

        if (Type != cluster.BarSetting.Type)
        {
            Type = cluster.BarSetting.Type;
            foreach (BelneTec.CsvColumn cc in Columns)
            {
                if (cc.Category.show)
                {
                    Bar.SetPrefab(Type);
                }
            }
        }

        ShowGroupLabels = cluster.BarSetting.ShowGroupLabels;
        ShowCategoryLabels = cluster.BarSetting.ShowCategoryLabels;
        EnableGroupLabels(ShowGroupLabels);
        EnableCategoryLabels(ShowCategoryLabels);

        // IVE_Bar.Changes compares these layout values with its cached copies and re-centres the
        // chart on its next call.
        BarChart.axisSeperation = cluster.BarSetting.AxisSeperation;
        BarChart.BarSeperation = cluster.BarSetting.BarSeperation;
        BarChart.GroupSeperation = cluster.BarSetting.GroupSeperation;
        BarChart.BarSize = cluster.BarSetting.BarSize;
        BarChart.HeightRatio = cluster.BarSetting.Height;

        Bar.CommonAxis = cluster.CommonAxis;
        Bar.VerticalCurrent = cluster.Vertical;
    }

    /** clear all the items on the bar **/
    public new void Clear()
    {
        base.Clear();
        Groups.Clear();
        Bar.Clear();
    }

    /// <summary>
    /// Coroutine. It waits one frame after AddGroup before placing the legend and creating labels,
    /// so the chart generated by AddGroup can produce bars and report its height and depth.
    /// </summary>
    public IEnumerator Create(string title = "")
    {
        Clear();
        AddGroup();
        Title = title;

        yield return null;

        CreateLegend();
        // The legend sits above the chart's top at its back edge. For example, height 2 and depth
        // 3 give (-0.5, 1.8, 1.5).
        ChartLegend.WorldPosition = new Vector3(-0.5f, 0.8f + Bar.GetHeight() / 2, Bar.GetDepth() / 2);

        // create ive_label for every category and important date
        // do this after the chart has been created
        yield return StartCoroutine(CreateIveLabels());

        // set the last date
        CurrentDateIndex = MaxDateIndex;
    }

    /** remove a group **/
    public void RemoveGroup(string group)
    {
        // Removes the group from the name list, from the chart and from every stored value of that
        // group.
        Groups.Remove(group);
        Bar.RemoveGroup(group);
        Values.RemoveAll(x => x.Group == group);
    }

    /** add the data group to the chart **/
    public void AddGroup()
    {
        // GetData supplies the group name. If it yields no chart points, nothing is added. A group
        // name that already exists is removed first, so its data is replaced rather than
        // duplicated.
        string group = GetData(BarChartMaterial);

        if (GetChartPoints() == 0)
        {
            return;
        }

        if (Groups.Contains(group))
        {
            RemoveGroup(group);
        }

        Groups.Add(group);
        // Batching holds back chart updates until EndBatch, so the group, categories and values
        // are applied together before GenerateChart.
        BarChart.DataSource.StartBatch();
        Bar.AddGroup(group);

        uint numOfDate = 0;
        foreach (BelneTec.CsvColumn cc in Columns)
        {
            if (cc.Category.show)
            {
                // Categories are added only with the first group, and later groups reuse them.
                if (Groups.Count == 1)
                {
                    Bar.AddCategory(cc.Category.Header, cc.Category.Label, cc.Category.material);
                }

                CurrentValue c = new CurrentValue()
                {
                    Group = group,
                    Category = cc.Category.Header,
                    Column = cc.DeepCopy()
                };

                Values.Add(c);

                if (cc.numeric.Count > 0)
                {
                    // A column with 12 values uses index 11, its last date. numOfDate ends as the
                    // last index of the last shown column that has data, and it sets the vertical
                    // axis range.
                    numOfDate = (uint)cc.numeric.Count - 1;
                    SetValue(cc, group, (int)numOfDate, true);
                }
            }
        }

        float vUPD, max, min;
        VerticalAxisDimension(out vUPD, out max, out min, (int)numOfDate);
        Bar.InitDataGraph(vUPD, max, min);
        BarChart.DataSource.EndBatch();
        BarChart.GenerateChart();
    }

    /** remove a category from the chart **/
    private void RemoveCategory(CurrentValue value)
    {
        if (value == null)
        {
            return;
        }

        if (!Bar.RemoveCategory(value.Category))
        {
            return;
        }

        ChartLegend.RemoveLegend(value.Column.Header);

        ChartLabel cl = IveLabelCategories.Find(x => x.Header == value.Column.Header);
        if (cl != null)
        {
            IveLabelCategories.Remove(cl);
            DestroyImmediate(cl.gameObject);
        }

        Values.Remove(value);
    }

    /** set a value to the chart for specific groups and category **/
    private void SetValue(BelneTec.CsvColumn cc, string group, int index, bool setValues = false)
    {
        Bar.SetValue(cc.Category.Header, group, cc.numeric[index]);
        LegendCategoryText(cc, index);
        SetDateIndex(index);

        if (setValues)
        {
            CurrentValue value = Values.Find(x => x.Group == group && x.Category == cc.Category.Header);
            if (value != null)
            {
                value.Value = cc.numeric[index];
            }
        }
    }

    /** update the vertical axis for selected date index **/
    public override void UpdateVerticalAxis(int index)
    {
        // Returns early when the index matches lastVeticalAxisIndex. AnimateOverTime and Play pass
        // -1.
        if (index == lastVeticalAxisIndex)
        {
            return;
        }

        float vUPD, max, min;
        VerticalAxisDimension(out vUPD, out max, out min, index);
        Bar.UpdateDataGraph(vUPD, max, min);
    }

    /** create all the iveLabels **/
    private IEnumerator CreateIveLabels()
    {
        // Waits until every bar's BarInfo exists, because CreateIveLabel looks bars up through
        // GetBar.
        yield return StartCoroutine(Bar.GetInfo());
        foreach (BelneTec.CsvColumn cc in Columns)
        {
            if (cc.Category.show)
            {
                ChartLabel ive = CreateIveLabel(cc);
                if (ive != null)
                {
                    IveLabelCategories.Add(ive);
                }
            }
        }

        IveLabelRemainder();
        EnableLables();
    }

    /** create a new iveLabel **/
    private ChartLabel CreateIveLabel(BelneTec.CsvColumn cc)
    {
        // Labels anchor on the first group's bar, so with no groups, or no bar for this header, no
        // label is made.
        if (Groups.Count == 0)
        {
            return null;
        }

        GameObject barObject = Bar.GetBar(Groups.First(), cc.Category.Header);
        if (barObject == null)
        {
            return null;
        }

        // store the chart position
        StoreChartPosRot(Bar.transform);

        // Top of the bar, found by adding half its world height. A bar at y = 1 with lossy y scale
        // 2 gives y = 2.
        Vector3 p1 = barObject.transform.position + new Vector3(0, barObject.transform.lossyScale.y / 2, 0);
        Vector3 p2 = -Bar.transform.forward * standardLabelLenght2;
        Vector3 p3 = Bar.transform.up * standardLabelLenght3;

        BelneTec.ChartLabelParameter para = new BelneTec.ChartLabelParameter()
        {
            header = cc.Category.Header,
            label = cc.Category.Label,
            date = Abscissa.time[Abscissa.time.Count - 1],
            pointColor = cc.Category.GetColor(),
            lineColor = cc.Category.GetColor(),
            p1pos = p1,
            p2pos = p2,
            p3pos = p3,
            origin = barObject.transform.position,
        };
        ChartLabel iveLabel = BelneTec.Utils.AddIveLabel(para);
        SetIveLabelValue(iveLabel, cc.numeric.Count - 1);
        // Reparented to the manager after creation, and the chart's stored position and rotation
        // are restored once the points have been computed.
        iveLabel.transform.SetParent(transform);
        RestoreChartPosRot(Bar.transform);
        SetDefaultIveLabel(iveLabel);

        return iveLabel;
    }

    public override void SetAllDefaultIveLabel()
    {
        foreach (ChartLabel cl in IveLabelCategories)
        {
            SetDefaultIveLabel(cl);
        }
    }

    private Vector3 GetP1(Transform t, Vector3 origin)
    {
        // Offsets the bar position by the origin, scaled in y by the chart and bar y scales. The
        // position is divided by the parent's scale when the parent's scale isn't all zero.
        Vector3 scale = new Vector3(1, BarChart.transform.localScale.y * t.localScale.y, 1);
        Vector3 p1;
        if (transform.parent && transform.parent.localScale != Vector3.zero)
        {
            p1 = Vector3.Scale(t.position, new Vector3(1.0f / transform.parent.localScale.x, 1.0f / transform.parent.localScale.y, 1.0f / transform.parent.localScale.z)) + Vector3.Scale(origin, scale);
        }
        else
        {
            p1 = t.position + Vector3.Scale(origin, scale);
        }

        // Pulls the point forward by half the scaled bar depth. For example, chart z scale 2 and
        // depth 0.5 give -0.5.
        p1.z -= BarChart.transform.localScale.z * BarChart.BarSize.Depth / 2;

        return p1;
    }

    /// <summary>
    /// Resets the label while keeping its show state by wrapping Reset in StoreShow and
    /// RestoreShow. It then sets a 0.5 upward origin and standard p2 and p3 lengths. p1 is set to
    /// the raw offset here, and LateUpdate replaces it with the bar-relative point from GetP1.
    /// </summary>
    public override void SetDefaultIveLabel(ChartLabel cl)
    {
        GameObject barObject = GetIveLabelObject(cl);
        if (barObject == null)
        {
            return;
        }

        cl.StoreShow();
        cl.Reset();
        cl.RestoreShow();
        cl.OriginOffset = new Vector3(0, 0.5f, 0);
        cl.TextOffset = Vector3.zero;

        // store the chart position
        StoreChartPosRot(Bar.transform);

        Vector3 p1 = cl.OriginOffset;
        Vector3 p2 = -Bar.transform.forward * standardLabelLenght2;
        Vector3 p3 = Bar.transform.up * standardLabelLenght3;

        // restore the chart position
        RestoreChartPosRot(Bar.transform);

        cl.SetPointOffset(p1, p2, p3);
    }

    /// <summary>
    /// Recomputes p1 from the bar's current transform and keeps p2 and p3 as they are, so labels
    /// follow bars as they grow or move.
    /// </summary>
    public override void UpdateIveLabelOrigin(ChartLabel cl, Vector3 origin, float l2 = 0, float l3 = 0) 
    {
        GameObject barObject = GetIveLabelObject(cl);
        if (barObject == null)
        {
            return;
        }

        cl.OriginOffset = origin;

        // store the chart position
        StoreChartPosRot(Bar.transform);

        Vector3 p1 = GetP1(barObject.transform, cl.OriginOffset);
        Vector3 p2 = cl.Point2Offset;
        Vector3 p3 = cl.Point3Offset;

        // restore the chart position
        RestoreChartPosRot(Bar.transform);

        cl.SetPointOffset(p1, p2, p3);
    }

    public void UpdateAllIveLabelOrigin()
    {
        // Skipped while the manager is inactive or disabled.
        if (!isActiveAndEnabled)
        {
            return;
        }

        foreach (ChartLabel cl in IveLabelCategories)
        {
            UpdateIveLabelOrigin(cl, cl.OriginOffset);
        }
    }

    /// <summary>
    /// Keeps p1 and rescales the current p2 and p3 directions to lengths l2 and l3.
    /// </summary>
    public override void UpdateIveLabelPoint(ChartLabel cl, float l2, float l3)
    {
        if (cl == null)
        {
            return;
        }

        Vector3 p2Normalized, p3Normalized, lineNormalized;
        cl.GetOffsetDirection(out lineNormalized, out p2Normalized, out p3Normalized);

        // save the chart orientation
        StoreChartPosRot(Bar.transform);

        Vector3 p1 = cl.Point1Offset;
        Vector3 p2 = p2Normalized * l2;
        Vector3 p3 = p3Normalized * l3;

        // restore the chart orientation
        RestoreChartPosRot(Bar.transform);

        // update the point position
        cl.SetPointOffset(p1, p2, p3);
    }

    /// <summary>
    /// Groups must not be empty, because First throws on an empty list.
    /// </summary>
    protected GameObject GetIveLabelObject(ChartLabel cl)
    {
        return Bar.GetBar(Groups.First(), cl.Header);
    }

    protected override void EnableLables()
    {
        base.EnableLables();

        // Only the flag is cleared here. The category label component is toggled in SetChartMode.
        if (ShowItemLabels || IveLabel.Show)
        {
            ShowCategoryLabels = false;
        }
        Bar.HideItem(!ShowItemLabels);
    }

    public void Stop()
    {
        // Coroutines are stopped before the sliders are removed, so no running animation sets new
        // values afterwards.
        StopAllCoroutines();
        Bar.StopAnimate();
    }

    /// <summary>
    /// The simple modes put every bar at its current-date value without changing the legend.
    /// OverTime jumps to the last or the first date and updates the legend and date index.
    /// </summary>
    public void EndAnimation(bool setLastDate)
    {
        switch(currentAnimation)
        {
            case AnimationMode.Simple:
            case AnimationMode.SimpleWithLabelScale:
                foreach (CurrentValue c in Values)
                {
                    if (c.Column.numeric.Count > CurrentDateIndex)
                    {
                        Bar.SetValue(c.Column.Category.Header, c.Group, c.Column.numeric[CurrentDateIndex]);
                    }
                }
                break;
            case AnimationMode.OverTime:
                int index = setLastDate ? MaxDateIndex : 0;
                LegendTitle(index);
                foreach (CurrentValue c in Values)
                {
                    if (c.Column.numeric.Count > index)
                    {
                        SetValue(c.Column, c.Group, index, false);
                    }
                }
                break;
        } 
    }

    /* play the chart */
    public IEnumerator Play(float duration, float labelInDuration, float labelOutDuration, AnimationMode mode)
    {
        // Labels are reset and any running animation is stopped before the new one starts. The
        // mode is recorded only when a coroutine was created.
        ResetIveLabels();
        if (animate != null)
        {
            StopCoroutine(animate);
            animate = null;
        }

        switch (mode)
        {
            case AnimationMode.Simple:
                animate = Animate(duration);
                break;
            case AnimationMode.SimpleWithLabelScale:
                animate = Animate(duration, labelInDuration, labelOutDuration);
                break;
            case AnimationMode.OverTime:
                animate = AnimateOverTime(duration, labelInDuration, labelOutDuration);
                break;
        }       
        if (animate != null)
        {
            currentAnimation = mode; // mark the mode of the animation
            yield return StartCoroutine(animate);
        }
    }

    /// <summary>
    /// A negative duration does nothing. The remaining time is shared among the remaining dates, so
    /// a slow step shortens the later ones. For example, duration 10 with MaxDateIndex 4 gives 5
    /// steps and a first step of 2 s. If that step takes 2.5 s, the 7.5 s left is spread over 4
    /// steps of 1.875 s each.
    /// </summary>
    private IEnumerator AnimateOverTime(float duration, float labelInDuration, float labelOutDuration)
    {
        if (duration < 0)
        {
            yield break;
        }

        // update the vertical axis
        UpdateVerticalAxis(-1);
        yield return new WaitForEndOfFrame();

        // scale out the labels, keep for 1 frame
        if (IveLabel.Show)
        {
            IveLabelClearStored();

            // Label states are stored for the last date and for the current date before the labels
            // scale out from the current date.
            uint currentStep = (uint)CurrentDateIndex;
            SetLastDate();
            StoreIveLabel(MaxDateIndex);

            SetDateIndex((int)currentStep);
            StoreIveLabel((int)currentStep);

            yield return StartCoroutine(ScaleIveLabel(labelOutDuration, (int)currentStep, false));
        }

        bool executedInTime = true;
        float estimatedMinDuration = duration;

        for (uint stepToTake = (uint)(MaxDateIndex + 1), index = 0; index <= MaxDateIndex; stepToTake--)
        {
            LegendTitle((int)index);
            foreach (CurrentValue c in Values)
            {
                if (c.Column.numeric.Count > index)
                {
                    SetValue(c.Column, c.Group, (int)index, false);
                }
            }

            float stepRequestDuration = duration / stepToTake;
            float stepStartTime = Time.time;

            // Advances by each frame's deltaTime, so any positive request waits at least one
            // frame.
            for (float t = 0f; t < stepRequestDuration; t += Time.deltaTime)
            {
                yield return null;
            }

            float stepActualDuration = Time.time - stepStartTime;
            // Only a non-final step that took longer than the whole remaining duration marks the
            // run as late. It adds that step time for each remaining date, plus the overshoot, to
            // the estimate.
            if (stepToTake > 1 && stepActualDuration > duration)
            {
                executedInTime = false;
                estimatedMinDuration += stepActualDuration * ((uint)MaxDateIndex - index);
                estimatedMinDuration += stepActualDuration - duration;
            }

            index++;
            duration -= stepActualDuration;            
        }

        // set the last date and scale in
        if (IveLabel.Show)
        {
            yield return StartCoroutine(ScaleIveLabel(labelInDuration, MaxDateIndex, true));
        }

        animate = null;

        if (!executedInTime)
        {
            // Reports the estimate together with the forced render rate.
            Engine.Message(string.Format("Estimated Min Duration at {0} fps = {1}", IVE_Main.ForceRenderRate.Rate, estimatedMinDuration));
        }
    }

    /** animation for simple play **/
    private IEnumerator Animate(float duration)
    {
        if (duration < 0)
        {
            yield break;
        }

        // update the vertical axis
        UpdateVerticalAxis(CurrentDateIndex);
        yield return null;

        // play the bar chart
        Bar.Animate(duration);
        yield return new WaitForSeconds(duration);

        animate = null;
    }

    /** animation for play with labels **/
    private IEnumerator Animate(float duration, float labelInDuration, float labelOutDuration)
    {
        if (duration < 0)
        {
            yield break;
        }

        // update the vertical axis
        UpdateVerticalAxis(CurrentDateIndex);
        yield return null;

        // scale out the labels, keep for 1 frame
        if (IveLabel.Show)
        {
            IveLabelClearStored();
            StoreIveLabel(CurrentDateIndex);
            yield return StartCoroutine(ScaleIveLabel(labelOutDuration, CurrentDateIndex, false));
        }       

        // play the bar chart
        Bar.Animate(duration);
        yield return new WaitForSeconds(duration);

        // scale in the labels
        if (IveLabel.Show)
        {
            yield return StartCoroutine(ScaleIveLabel(labelInDuration, CurrentDateIndex, true));
        }
        
        animate = null;
    }

    /** play one frame of the animation **/
    public void Play(float time, AnimationMode mode)
    {
        currentAnimation = mode; // mark the mode of the animation
        switch(mode)
        {
            case AnimationMode.Simple:
            case AnimationMode.SimpleWithLabelScale:
                double min = Bar.GetMinValue();
                foreach (CurrentValue c in Values)
                {
                    if (c.Column.numeric.Count > CurrentDateIndex)
                    {
                        double value = (c.Column.numeric[CurrentDateIndex] - min);
                        Bar.SetValue(c.Column.Category.Header, c.Group, (float)value * time);
                    }
                }
                break;
            case AnimationMode.OverTime:
                ScaleIveLabel(0);
                UpdateVerticalAxis(-1);
                int index = Mathf.RoundToInt(time * MaxDateIndex);
                LegendTitle(index);
                foreach (CurrentValue c in Values)
                {
                    if (c.Column.numeric.Count > index)
                    {
                        SetValue(c.Column, c.Group, index, false);
                    }
                }
                break;
        }      
    }

    /// <summary>
    /// Shows the current date on every bar and in the legend without updating the stored values or
    /// the date index.
    /// </summary>
    protected override void SetValue()
    {
        LegendTitle(CurrentDateIndex);
        foreach (CurrentValue c in Values)
        {
            if (c.Column.numeric.Count > CurrentDateIndex)
            {
                Bar.SetValue(c.Column.Category.Header, c.Group, c.Column.numeric[CurrentDateIndex]);
                LegendCategoryText(c.Column, CurrentDateIndex);
            }
        }
    }

    /** enable group labels **/
    private void EnableGroupLabels(bool mode)
    {
        Bar.HideGroup(!mode);
    }

    /** enable category labels **/
    private void EnableCategoryLabels(bool mode)
    {
        Bar.HideCategory(!mode);
    }

    /// <summary>
    /// A null category is ignored. Otherwise it recolours both the bars and the legend entry.
    /// </summary>
    public void UpdateColor(BelneTec.Category c)
    {
        if (c == null)
        {
            return;
        }

        Bar.SetCategoryColor(c.Header, c.color);
        LegendLabelColor(c);
    }

    private void LateUpdate()
    {
        // called every frame, update IVE_Label with p2 and p3
        UpdateAllIveLabelOrigin();
    }
}
