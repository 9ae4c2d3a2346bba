/*
 * Wraps a world-space bar chart from ChartAndGraph. Init finds the "Bar3D" child, caches its
 * chart, animation and label components, then empties the chart. Each category is added under a
 * caller-chosen header that CategoryHeader maps to the chart's category label, so setting values,
 * changing colour, removing and looking up bars all go through that header. Changes compares
 * cached layout settings with the chart and re-centres the chart child when any of them differ.
 * GetInfo fills the BarInfo cache that GetBar searches, and MoveCategory and MoveGroup shift one
 * entry forward on each call using stored indices.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ChartAndGraph;

public class IVE_Bar : IVE_AnyChart
{
    /** prefabs for all the bar categories to show **/
    public GameObject CircleBar;
    public GameObject HardEdgeBar;
    public GameObject SmoothBar;

    /** the parent chart object **/
    public WorldSpaceBarChart BarChart { get; protected set; }

    private BarAnimation barAnimation;
    private CategoryLabels categoryLabels;
    private GroupLabels groupLabels;

    /** keep encounterd headers and categories **/
    public Dictionary<string, string> CategoryHeader = new Dictionary<string, string>();

    /** the last settings for the chart **/
    private int TotalGroups;
    private int TotalCategories;
    private float AxisSeperationBreadth;
    private float AxisSeperationDepth;
    private float BarSizeBreadth;
    private float BarSizeDepth;
    private float BarSeperationBreadth;
    private float GroupSeperationDepth;
    /** the barInfo prefabs of the chart **/
    private BarInfo[] barInfo;

    // index of the category to move
    private int moveCategoryIndex;
    // index of the group to move
    private int moveGroupIndex;

    /// <summary>
    /// Must run before any other member, because it sets BarChart, barAnimation and the label
    /// components that the rest of the class uses without null checks.
    /// </summary>
    public void Init()
    {
        base.Init();
        Prefab = transform.Find("Bar3D");
        Prefab.gameObject.layer = LayerMask.NameToLayer("BelneTec");
        BarChart = Prefab.GetComponent<WorldSpaceBarChart>();
        barAnimation = Prefab.GetComponent<BarAnimation>();
        itemLabels = Prefab.GetComponent<ItemLabels>();
        categoryLabels = Prefab.GetComponent<CategoryLabels>();
        groupLabels = Prefab.GetComponent<GroupLabels>();
        // Runs after BarChart is cached so that Clear empties this chart's categories and groups
        // as well as the header map.
        Clear();
    }

    /// <summary>
    /// Each check updates its cached copy when it differs, so a given change is reported only once.
    /// For example, adding a third group moves TotalGroups from 2 to 3, re-centres the chart and
    /// returns true even if the base reported nothing.
    /// </summary>
    protected override bool Changes()
    {
        bool res = base.Changes();
        bool reposition = false;
        if (TotalGroups != BarChart.DataSource.TotalGroups)
        {
            TotalGroups = BarChart.DataSource.TotalGroups;
            reposition = true;
        }

        if (TotalCategories != BarChart.DataSource.TotalCategories)
        {
            TotalCategories = BarChart.DataSource.TotalCategories;
            reposition = true;
        }

        if (AxisSeperationBreadth != BarChart.axisSeperation.Breadth)
        {
            AxisSeperationBreadth = BarChart.axisSeperation.Breadth;
            reposition = true;
        }

        if (AxisSeperationDepth != BarChart.axisSeperation.Depth)
        {
            AxisSeperationDepth = BarChart.axisSeperation.Depth;
            reposition = true;
        }

        if (BarSizeBreadth != BarChart.BarSize.Breadth)
        {
            BarSizeBreadth = BarChart.BarSize.Breadth;
            reposition = true;
        }

        if (BarSizeDepth != BarChart.BarSize.Depth)
        {
            BarSizeDepth = BarChart.BarSize.Depth;
            reposition = true;
        }

        if (BarSeperationBreadth != BarChart.BarSeperation.Breadth)
        {
            BarSeperationBreadth = BarChart.BarSeperation.Breadth;
            reposition = true;
        }

        if (GroupSeperationDepth != BarChart.GroupSeperation.Depth)
        {
            GroupSeperationDepth = BarChart.GroupSeperation.Depth;
            reposition = true;
        }

        // Several settings can change in one call, but the chart is re-centred only once.
        if (reposition)
        {
            SetLocalPosition();
        }

        return res || reposition;
    }

    /// <summary>
    /// Coroutine that yields before each check, so the first check runs on the next frame. It
    /// finishes once the BarInfo components, inactive ones included, number at least groups ×
    /// categories and none of them has been destroyed. The target is computed once at the start.
    /// With 0 groups or 0 categories the target is 0, so it finishes after one frame.
    /// </summary>
    public IEnumerator GetInfo()
    {
        int bars = BarChart.DataSource.TotalGroups * BarChart.DataSource.TotalCategories;
        bool done = false;
        while (!done)
        {
            yield return null;
            done = true;
            barInfo = Prefab.GetComponentsInChildren<BarInfo>(true);
            if (barInfo.Length < bars)
            {
                done = false;
            }
            else
            {
                foreach (BarInfo bi in barInfo)
                {
                    // Unity's overloaded equality treats destroyed components as null, so a bar
                    // that was removed while the chart was regenerating keeps the loop waiting.
                    if (bi == null)
                    {
                        done = false;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Expects barInfo to have been filled by GetInfo. It counts live entries, and if there are
    /// fewer than categories × groups it fetches the components again.
    /// </summary>
    private void ValidateInfo()
    {
        int bars = BarChart.DataSource.TotalCategories * BarChart.DataSource.TotalGroups;
        int i = 0;
        foreach (BarInfo bi in barInfo)
        {
            if (bi == null)
            {
                continue;
            }
            i++;
        }

        if (i < bars)
        {
            barInfo = Prefab.GetComponentsInChildren<BarInfo>(true);
        }
    }

    /// <summary>
    /// Returns null for an unknown header or when no bar matches. Otherwise it returns the first
    /// cached bar whose group and category label match, after refreshing a stale cache.
    /// </summary>
    public GameObject GetBar(string group, string header)
    {
        if (!CategoryHeader.ContainsKey(header))
        {
            return null;
        }

        string category = CategoryHeader[header];

        ValidateInfo();
        foreach (BarInfo bi in barInfo)
        {
            if (bi == null)
            {
                continue;
            }

            if (bi.BarObject.Group == group && bi.BarObject.Category == category)
            {
                return bi.gameObject;
            }
        }

        return null;
    }

    /// <summary>
    /// Passing true disables the label component and false enables it. A component missing from the
    /// chart is skipped, and the two methods below work the same way.
    /// </summary>
    public void HideGroup(bool mode = true)
    {
        if (groupLabels)
        {
            groupLabels.enabled = !mode;
        }
    }

    public void HideCategory(bool mode = true)
    {
        if (categoryLabels)
        {
            categoryLabels.enabled = !mode;
        }
    }

    public void HideItem(bool mode = true)
    {
        if (itemLabels)
        {
            itemLabels.enabled = !mode;
        }
    }

    /// <summary>
    /// Turns off automatic scaling so the axis keeps the given min and max until UpdateDataGraph
    /// replaces them.
    /// </summary>
    public void InitDataGraph(float vUPD, float max, float min)
    {
        InitDataChart(vUPD);

        BarChart.DataSource.AutomaticMaxValue = false;
        BarChart.DataSource.MaxValue = max;
        BarChart.DataSource.MinValue = min;
    }

    /// <summary>
    /// Divisions are measured in data units, so with max 100, min 0 and vUPD 20 the axis gets a
    /// main division every 20 values. This leaves AutomaticMaxValue as InitDataGraph set it.
    /// </summary>
    public void UpdateDataGraph(float vUPD, float max, float min)
    {
        if (VerticalAxis)
        {
            VerticalAxis.MainDivisions.Messure = ChartDivisionInfo.DivisionMessure.DataUnits;
            VerticalAxis.MainDivisions.UnitsPerDivision = vUPD;
        }

        BarChart.DataSource.MaxValue = max;
        BarChart.DataSource.MinValue = min;
    }

    /// <summary>
    /// Uses only the y scales, for example 0.5 × 2 = 1, and the width, height and depth getters
    /// below apply this one factor to all three extents.
    /// </summary>
    public float GetScale()
    {
        return transform.localScale.y * Prefab.localScale.y;
    }

    public float GetHeight()
    {
        return GetScale() * BarChart.HeightRatio;
    }

    public float GetWidth()
    {
        // Two axis margins, one bar, and one bar spacing between each pair of neighbouring
        // categories. For example, margin 1, bar 0.5, spacing 1 and 4 categories give (2 + 0.5 +
        // 3) × scale = 5.5 × scale.
        return GetScale() * (BarChart.axisSeperation.Breadth * 2 + BarChart.BarSize.Breadth + BarChart.BarSeperation.Breadth * (BarChart.DataSource.TotalCategories - 1));
    }

    public float GetDepth()
    {
        // Same formula along depth, counting groups: margin 1, bar 0.5, spacing 1 and 2 groups
        // give 3.5 × scale.
        return GetScale() * (BarChart.axisSeperation.Depth * 2 + BarChart.BarSize.Depth + BarChart.GroupSeperation.Depth * (BarChart.DataSource.TotalGroups - 1));
    }

    public Vector3 GetWorldCenter()
    {
        // Adds the local centre as a plain vector, so this transform's rotation isn't applied to
        // it.
        return transform.position + GetLocalCenter();
    }

    public Vector3 GetLocalCenter()
    {
        return new Vector3(GetWidth() / 2, GetHeight() / 2, 0);
    }

    /// <summary>
    /// Moves the chart child back by half of each extent so this transform sits at the chart's
    /// centre. For example, width 5.5, height 2 and depth 3.5 give (-2.75, -1, -1.75).
    /// </summary>
    private void SetLocalPosition()
    {
        Prefab.transform.localPosition = new Vector3(-GetWidth() / 2, -GetHeight() / 2, -GetDepth() / 2);
    }

    public void Clear()
    {
        // Skipped when Init found no chart component, but the header map and move indices are
        // still reset.
        if (BarChart)
        {
            BarChart.DataSource.ClearCategories();
            BarChart.DataSource.ClearGroups();
        }

        CategoryHeader.Clear();
        moveCategoryIndex = moveGroupIndex = 0;
    }

    public void AddGroup(string group)
    {
        BarChart.DataSource.AddGroup(group);
    }

    public void RemoveGroup(string group)
    {
        BarChart.DataSource.RemoveGroup(group);
    }

    /// <summary>
    /// Moves the category at the stored index one place on, wrapping to 0. With 3 categories, the
    /// first call moves index 0 to 1, the second moves 1 to 2, and because 2 is the last index the
    /// stored index resets to 0. With 1 category the category is "moved" to 0 and the index stays
    /// 0.
    /// </summary>
    public void MoveCategory()
    {
        if (BarChart.DataSource.TotalCategories <= 0)
        {
            return;
        }

        int pos = moveCategoryIndex + 1;
        if (pos >= BarChart.DataSource.TotalCategories)
        {
            pos = 0;
        }

        BarChart.DataSource.MoveCategory(BarChart.DataSource.GetCategoryName(moveCategoryIndex), pos);
        moveCategoryIndex = pos;

        if (moveCategoryIndex == BarChart.DataSource.TotalCategories - 1)
        {
            moveCategoryIndex = 0;
        }
    }

    /// <summary>
    /// Same rotation as MoveCategory, applied to groups.
    /// </summary>
    public void MoveGroup()
    {
        if (BarChart.DataSource.TotalGroups <= 0)
        {
            return;
        }

        int pos = moveGroupIndex + 1;
        if (pos >= BarChart.DataSource.TotalGroups)
        {
            pos = 0;
        }

        BarChart.DataSource.MoveGroup(BarChart.DataSource.GetGroupName(moveGroupIndex), pos);
        moveGroupIndex = pos;

        if (moveGroupIndex == BarChart.DataSource.TotalGroups - 1)
        {
            moveGroupIndex = 0;
        }
    }

    /// <summary>
    /// Returns false if the chart already has a category with this label. Otherwise it adds the
    /// category to the chart first, then adds the mapping with Dictionary.Add, which throws if the
    /// header is already mapped.
    /// </summary>
    public bool AddCategory(string header, string label, Material material)
    {
        if (BarChart.DataSource.HasCategory(label))
        {
            return false;
        }

        BarChart.DataSource.AddCategory(label, material);
        CategoryHeader.Add(header, label);

        return true;
    }

    /// <summary>
    /// Returns false for an unknown header. It also returns false, keeping the mapping, when the
    /// chart no longer has the mapped label.
    /// </summary>
    public bool RemoveCategory(string header)
    {
        if (!CategoryHeader.ContainsKey(header))
        {
            return false;
        }

        string label = CategoryHeader[header];
        if (!BarChart.DataSource.HasCategory(label))
        {
            return false;
        }

        BarChart.DataSource.RemoveCategory(label);
        CategoryHeader.Remove(header);

        return true;
    }

    /// <summary>
    /// Values for headers that were never added are dropped without notice.
    /// </summary>
    public void SetValue(string header, string group, float value)
    {
        if (!CategoryHeader.ContainsKey(header))
        {
            return;
        }

        string label = CategoryHeader[header];
        BarChart.DataSource.SetValue(label, group, value);
    }

    /// <summary>
    /// The duration must be set before Animate so the animation component plays over that time.
    /// </summary>
    public void Animate(float duration)
    {
        barAnimation.AnimationTime = duration;
        barAnimation.Animate();
    }

    /// <summary>
    /// Removes the value slider for every category-and-group pair, stopping animated interpolation
    /// where the library uses sliders.
    /// </summary>
    public void StopAnimate()
    {
        for (int c = 0; c < barAnimation.barChart.DataSource.TotalCategories; c++)
        {
            for (int g = 0; g < barAnimation.barChart.DataSource.TotalGroups; g++)
            {
                string cat = barAnimation.barChart.DataSource.GetCategoryName(c);
                string grp = barAnimation.barChart.DataSource.GetGroupName(g);
                barAnimation.barChart.DataSource.RemoveSlider(cat, grp);
            }
        }
    }

    /// <summary>
    /// Returns 0 when the animation component has no chart reference.
    /// </summary>
    public double GetMinValue()
    {
        if (barAnimation.barChart != null)
        {
            return barAnimation.barChart.DataSource.GetMinValue();
        }

        return 0;
    }

    /// <summary>
    /// Enum values other than the three listed leave the current bar prefab in place.
    /// </summary>
    public void SetPrefab(BelneTec.BarCategoryType type)
    {
        switch (type)
        {
            case BelneTec.BarCategoryType.CIRCLE:
                BarChart.BarPrefab = CircleBar;
                break;
            case BelneTec.BarCategoryType.HARD:
                BarChart.BarPrefab = HardEdgeBar;
                break;
            case BelneTec.BarCategoryType.SMOOTH:
                BarChart.BarPrefab = SmoothBar;
                break;
        }
    }

    /// <summary>
    /// Ignores unknown headers and labels missing from the chart. It reads the category's material,
    /// changes its normal colour and stores it back with SetMaterial.
    /// </summary>
    public void SetCategoryColor(string header, Color color)
    {
        if (!CategoryHeader.ContainsKey(header))
        {
            return;
        }

        string label = CategoryHeader[header];
        if (!BarChart.DataSource.HasCategory(label))
        {
            return;
        }

        ChartDynamicMaterial mat = BarChart.DataSource.GetMaterial(label);
        mat.Normal.color = color;
        BarChart.DataSource.SetMaterial(label, mat);
    }

    /// <summary>
    /// Names come back in the chart's category order, which MoveCategory changes.
    /// </summary>
    public List<string> Categories()
    {
        List<string> list = new List<string>();
        for (int i = 0; i < BarChart.DataSource.TotalCategories; i++)
        {
            list.Add(BarChart.DataSource.GetCategoryName(i));
        }
        return list;
    }

    /// <summary>
    /// Any exception from the rename is caught and discarded, so callers get no sign of failure.
    /// </summary>
    public void RenameCategory(string prevName, string newName)
    {
        try
        {
            BarChart.DataSource.RenameCategory(prevName, newName);
        }
        catch (System.Exception)
        {
        }
    }
}
