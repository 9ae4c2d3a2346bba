/*
 * Wraps a world-space pie chart found on the child "Pie3D": Init configures the chart and its item
 * labels, then copies its geometry settings into public fields. Changes compares those copies with
 * the chart, copies back any difference and reports whether anything changed. Categories are
 * added, removed, renamed and recoloured through the chart's data source, each with its own
 * material. Percentage, center and direction queries read PieInfo components under a
 * "FixPositionPie" child, which are collected on first use.
 */
using ChartAndGraph;
using System.Collections.Generic;
using UnityEngine;

public class IVE_Pie : IVE_AnyChart
{
    public WorldSpacePieChart PieChart { get; protected set; }
    public List<GameObject> Prefabs = new List<GameObject>(); // pie prefabs
    public List<PieInfo> Info = new List<PieInfo>(); // pie information
    private Transform PiePrefab; // current pie prefab
    public PieAnimation Animation { get; protected set; } // external accees to animation target
    public Transform TextController { get; protected set; }
    private Transform FixPositionPie; // pie center

    #region property
    /// <summary>
    /// Copies of the chart's geometry settings; Changes uses them to detect edits made on the
    /// chart.
    /// </summary>
    private int MeshSegements;
    public float StartAngle;
    public float AngleSpan;
    public float SpacingAngle;
    public float Radius;
    public float TorusRadius;
    public float Extrusion;
    public float InnerDepth;
    public float OuterDepth;
    #endregion

    public void Init()
    {
        // Init must run before the other methods, since PiePrefab and PieChart are only set here;
        // Prefabs needs at least one entry.
        base.Init();
        Initialized = true;
        PiePrefab = transform.Find("Pie3D");
        // Puts the pie on the BelneTec layer.
        PiePrefab.gameObject.layer = LayerMask.NameToLayer("BelneTec");
        PieChart = PiePrefab.GetComponent<WorldSpacePieChart>();
        PieChart.MeshSegements = 50; // increment mesh resolution for pie (circle)
        PieChart.Prefab = Prefabs[0];
        Animation = PiePrefab.GetComponent<PieAnimation>();
        itemLabels = PiePrefab.GetComponent<ItemLabels>();
        itemLabels.Seperation = 0.1f;
        itemLabels.Location.Breadth = 0f;
        itemLabels.Location.Depth = -0.2f;
        itemLabels.FontSize = 8;
        itemLabels.FontSharpness = 3f;
        itemLabels.Alignment = ChartLabelAlignment.Top;

        // The copies are taken after MeshSegements is set to 50, so that change alone is not
        // reported by the first Changes call.
        MeshSegements = PieChart.MeshSegements;
        StartAngle = PieChart.StartAngle;
        AngleSpan = PieChart.AngleSpan;
        SpacingAngle = PieChart.SpacingAngle;
        Radius = PieChart.Radius;
        TorusRadius = PieChart.TorusRadius;
        Extrusion = PieChart.Extrusion;
        InnerDepth = PieChart.InnerDepth;
        OuterDepth = PieChart.OuterDepth;
    }

    // get child to obtain pie center
    private void GetChildren()
    {
        // Info is rebuilt on each call, taking the PieInfo on the first child of each child of
        // FixPositionPie.
        Info = new List<PieInfo>();
        TextController = PiePrefab.Find("textController");

        // pie center
        FixPositionPie = PiePrefab.Find("FixPositionPie");
        for (int i = 0; i < FixPositionPie.childCount; ++i)
        {
            PieInfo pieInfo = FixPositionPie.GetChild(i).GetChild(0).GetComponent<PieInfo>();
            Info.Add(pieInfo);
        }
    }

    public int TotalCategories()
    {
        Transform f = PiePrefab.Find("FixPositionPie");
        // Returns 0 when the chart has no FixPositionPie child, otherwise its child count.
        if (!f)
            return 0;
        return f.childCount;
    }

    protected override bool Changes()
    {
        // Every setting is checked even after one differs, so all copies are brought up to date in
        // a single call.
        bool changed = base.Changes();
        if (MeshSegements != PieChart.MeshSegements)
        {
            MeshSegements = PieChart.MeshSegements;
            changed = true;
        }
        if (StartAngle != PieChart.StartAngle)
        {
            StartAngle = PieChart.StartAngle;
            changed = true;
        }
        if (AngleSpan != PieChart.AngleSpan)
        {
            AngleSpan = PieChart.AngleSpan;
            changed = true;
        }
        if (SpacingAngle != PieChart.SpacingAngle)
        {
            SpacingAngle = PieChart.SpacingAngle;
            changed = true;
        }
        if (Radius != PieChart.Radius)
        {
            Radius = PieChart.Radius;
            changed = true;
        }
        if (TorusRadius != PieChart.TorusRadius)
        {
            TorusRadius = PieChart.TorusRadius;
            changed = true;
        }
        if (Extrusion != PieChart.Extrusion)
        {
            Extrusion = PieChart.Extrusion;
            changed = true;
        }
        if (InnerDepth != PieChart.InnerDepth)
        {
            InnerDepth = PieChart.InnerDepth;
            changed = true;
        }
        if (OuterDepth != PieChart.OuterDepth)
        {
            OuterDepth = PieChart.OuterDepth;
            changed = true;
        }
        return changed;
    }

    public void Clear()
    {
        if (PieChart)
            PieChart.DataSource.Clear();
    }

    public void SetPrefab(int index)
    {
        if (index < 0 || index >= Prefabs.Count)
            return;
        PieChart.Prefab = Prefabs[index];
    }

    public bool AddCategory(string category, float value, Color color)
    {
        // A duplicate category name is rejected and nothing is changed.
        if (PieChart.DataSource.HasCategory(category))
        {
            return false;
        }
        // Each category gets its own copy of the PieMaterial resource, so recolouring one does not
        // recolour others.
        Material material = new Material(Resources.Load("PieMaterial") as Material);
        material.color = color;
        PieChart.DataSource.AddCategory(category, material);
        PieChart.DataSource.SetValue(category, value);
        return true;
    }

    public bool RemoveCategory(string category)
    {
        if(PieChart.DataSource.HasCategory(category))
        {
            PieChart.DataSource.RemoveCategory(category);
            return true;
        }

        return false;
    }
    public void RenameCategory(string prevName, string newName)
    {
        try
        {
            // Any exception thrown by the rename is caught and ignored; the method returns
            // normally either way.
            PieChart.DataSource.RenameCategory(prevName, newName);
        }
        catch (System.Exception)
        {
        }


    }

    public void SetCategoryColor(string category, Color color)
    {
        if (!PieChart.DataSource.HasCategory(category))
            return;
        // The colour is changed on a stored copy of the category data and then written back;
        // unknown categories are ignored.
        PieData.CategoryData cd = PieChart.DataSource.StoreCategory(category) as PieData.CategoryData;
        cd.Materials.Normal.color = color;
        PieChart.DataSource.RestoreCategory(category, cd);
    }

    private PieInfo GetInfo(string category)
    {
        // Info is collected only while FixPositionPie is unset, so after the first call it is not
        // refreshed; a category with no match gives null.
        if (!FixPositionPie)
            GetChildren();
        return Info.Find((x) => x.Category == category);
    }

    public float GetCategoryPercentage(string category, int accuracy = 2)
    {
        PieInfo info = GetInfo(category);
        if (info == null)
            return 0f;

        // A full 360 degree span is 100 percent, rounded to accuracy decimals: a span of 90.1234
        // gives 25.03428, which rounds to 25.03 with accuracy 2.
        float es = Mathf.Pow(10, accuracy);
        return Mathf.Round(info.pieObject.AngleSpan / 3.6f * es) / es;
    }

    public float GetCategoryRadius(string category)
    {
        PieData.CategoryData cd = PieChart.DataSource.StoreCategory(category) as PieData.CategoryData;
        // The radius is scaled by the object's x scale and the category's RadiusScale: scale 2,
        // radius 1.5 and RadiusScale 0.8 give 2.4.
        return transform.localScale.x * PieChart.Radius * cd.RadiusScale;
    }

    public float GetCategoryTorusRadius(string category)
    {
        PieData.CategoryData cd = PieChart.DataSource.StoreCategory(category) as PieData.CategoryData;
        return transform.localScale.x * PieChart.TorusRadius * cd.RadiusScale;
    }

    public Vector3 GetCenter()
    {
        if (!FixPositionPie)
            GetChildren();
        return FixPositionPie.position;
    }

    public Vector3 GetCategoryDirection(string category)
    {
        PieInfo info = GetInfo(category);
        if (info == null || info.pieObject == null || info.pieObject.ItemLabel == null)
            return Vector3.zero;
        // The label position loses its z before the center is subtracted, so the result's z is the
        // negated center z.
        return new Vector3(info.pieObject.ItemLabel.transform.position.x,info.pieObject.ItemLabel.transform.position.y,0f) - GetCenter();
    }
}
