/*
 * Builds and drives a 3D world-space graph of lines, fills or dots on a chart component found
 * under a child transform, and animates how it appears. Init must run first: it finds the child,
 * sets its layer and caches the chart that every other method reaches through GraphChart.
 * AddCategory turns a pair of CSV columns into one series. It picks prefabs from the setting's
 * type, then dispatches on the two column types to a typed overload that fills in points or a
 * curve. Restyling copies a category's data out with StoreCategory, edits the copy and writes it
 * back with RestoreCategory. Animation runs two coroutines, one dissolving line and fill materials
 * and one switching on dot meshes, tracked in two fields so StopAnimate can cancel both.
 */
using UnityEngine;
using ChartAndGraph;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System;

// Chart 추가 메소드가 있는 클래스
public class IVE_Graph : IVE_AnyChart
{
    /// <summary>
    /// Assigned in Init and null until then; only Clear checks it, so every other method needs Init
    /// to have run.
    /// </summary>
    public WorldSpaceGraphChart GraphChart { get; protected set; }

    /// <summary>
    /// Prefabs handed to the chart per category type. GetMaterials finds line and fill objects by
    /// matching chart children against these names, so the names must stay distinct.
    /// </summary>
    public PathGenerator BOX_LINE;
    public PathGenerator CYLINDER_LINE;
    public PathGenerator FLAT_LINE;
    public PathGenerator RENDERER_LINE;
    public GameObject ROUNDED_DOT;
    public GameObject BOXED_DOT;
    public FillPathGenerator FILL;
    public FillPathGenerator DENSE_FILL;
    /// <summary>
    /// Spacing between consecutive categories along z, already multiplied by the child's z scale in
    /// SetDepth.
    /// </summary>
    private float Depth = 0;
    /// <summary>
    /// Handles of the running coroutines, kept so StopAnimate can stop them and cleared when they
    /// finish.
    /// </summary>
    private IEnumerator animating = null;
    private IEnumerator animatingPoint = null;

    #region Method
    // 초기화
    public void Init()
    {
        base.Init();
        // Prefab is the chart child that the layout, lookup and animation methods all work on;
        // Find searches by child path, so the child must be named exactly this.
        Prefab = transform.Find("3DGraph");
        Prefab.gameObject.layer = LayerMask.NameToLayer("BelneTec");
        GraphChart = Prefab.GetComponent<WorldSpaceGraphChart>();
    }

    // 그래프의 축과 보기 범위를 설정하는 메소드
    public void InitDataGraph(string format, float vOrigin, float vSize, float vUPD, int hDivision)
    {
        InitDataChart(vUPD);

        // The formatter captures format and builds a fixed culture each time a label is drawn, so
        // date labels do not follow the machine's locale.
        GraphChart.CustomDateTimeFormat = (date) => { return date.ToString(format, CultureInfo.CreateSpecificCulture("it-IT")); };
        // The vertical range is fixed by the caller while the horizontal range follows the data;
        // e.g. vOrigin 0 and vSize 100 show values 0 to 100.
        GraphChart.DataSource.AutomaticVerticallView = false;
        GraphChart.DataSource.VerticalViewOrigin = vOrigin;
        GraphChart.DataSource.VerticalViewSize = vSize;
        GraphChart.DataSource.AutomaticHorizontalView = true;
        var horizontal = Prefab.GetComponent<HorizontalAxis>();
        // TotalDivisions makes hDivision a count over the whole axis rather than a spacing; e.g. 5
        // gives five main divisions whatever time span the data covers, with sub divisions turned
        // off.
        horizontal.MainDivisions.Messure = ChartDivisionInfo.DivisionMessure.TotalDivisions;
        horizontal.MainDivisions.Total = hDivision;
        horizontal.SubDivisions.Total = 0;
        horizontal.Format = AxisFormat.DateTime;
    }

    /// <summary>
    /// Only swaps the date label formatter; the axis range and divisions are left as they are.
    /// </summary>
    public void AxisDateFormat(string format)
    {
        GraphChart.CustomDateTimeFormat = (date) => { return date.ToString(format, CultureInfo.CreateSpecificCulture("it-IT")); };
    }
	#endregion

	#region Graph
	// Chart Object의 Datasource를 초기화하는 메소드
	public void Clear()
    {
        // Unity's object test is false for a missing or destroyed component, so Clear does nothing
        // before Init.
        if (GraphChart)
        {
            GraphChart.DataSource.Clear();
        }
    }

    // Chart Object의 Scale을 반환하는 메소드
    public float GetScale()
    {
        // Only the x scales of this object and the chart child are multiplied, and that one factor
        // is used for width, height and depth; e.g. 0.5 × 0.02 = 0.01.
        return transform.localScale.x * Prefab.localScale.x;
    }

    public float GetHeight()
    {
        // Chart ratio in world units; e.g. scale 0.01 × HeightRatio 300 = 3.
        return GetScale() * GraphChart.HeightRatio;
    }

    public float GetWidth()
    {
        return GetScale() * GraphChart.WidthRatio;
    }

    public void SetDepth(float depth)
    {
        Depth = depth * Prefab.localScale.z;
    }

    public float GetDepth()
    {
        // The first category sits at depth 0, so n categories span n−1 gaps; e.g. 4 categories
        // with Depth 0.5 give 1.5.
        return Depth * (GraphChart.DataSource.TotalCategories - 1);
    }

    // Chart Object의 중점이 원점이 되도록 Local Position 설정
    public void SetLocalPosition()
    {
        // Shifts the chart by half its extents so its centre lands on the local origin; e.g. width
        // 3, height 2, depth 1.5 give (−1.5, −1, −0.75). Depth depends on the category count, so
        // call this after categories are added.
        Prefab.transform.localPosition = new Vector3(-GetWidth() / 2, -GetHeight() / 2, -GetDepth() / 2);
    }

    public bool AddCategory(BelneTec.CsvColumn X, BelneTec.CsvColumn Y, BelneTec.GraphSetting setting)
    {
        // The series is keyed only by the Y column's label, so two series that share a Y label
        // count as duplicates.
        var category = Y.Category.Label;
        // A duplicate or an UNKNOWN column returns false before StartBatch, so no batch is left
        // open and the chart is unchanged.
        if (GraphChart.DataSource.HasCategory(category))
        {
            return false;
        }
        else if (X.Type == BelneTec.CsvColumnType.UNKNOWN || Y.Type == BelneTec.CsvColumnType.UNKNOWN)
        {
            return false;
        }

        // Batching makes the chart rebuild once at EndBatch instead of once per added point.
        GraphChart.DataSource.StartBatch();

        MaterialTiling matTiling = new MaterialTiling(false, 1);
        // Each type fills exactly one of the line, fill or dot prefab slots and passes null for
        // the other two; one material serves all three. An unmatched type adds no category, yet
        // the point filling below still runs.
        switch (setting.Type)
        {
            case BelneTec.GraphCategoryType.BOX_LINE:
                GraphChart.DataSource.AddCategory3DGraph(category, BOX_LINE, Y.Category.material, setting.LineThickness, matTiling, null, Y.Category.material, setting.StretchFill, null, Y.Category.material, setting.PointSize, setting.Depth, setting.IsCurve, setting.SegmentsPerCurve);
                break;
            case BelneTec.GraphCategoryType.CYLINDER_LINE:
                GraphChart.DataSource.AddCategory3DGraph(category, CYLINDER_LINE, Y.Category.material, setting.LineThickness, matTiling, null, Y.Category.material, setting.StretchFill, null, Y.Category.material, setting.PointSize, setting.Depth, setting.IsCurve, setting.SegmentsPerCurve);
                break;
            case BelneTec.GraphCategoryType.FLAT_LINE:
                GraphChart.DataSource.AddCategory3DGraph(category, FLAT_LINE, Y.Category.material, setting.LineThickness, matTiling, null, Y.Category.material, setting.StretchFill, null, Y.Category.material, setting.PointSize, setting.Depth, setting.IsCurve, setting.SegmentsPerCurve);
                break;
            case BelneTec.GraphCategoryType.FILL:
                GraphChart.DataSource.AddCategory3DGraph(category, null, Y.Category.material, setting.LineThickness, matTiling, FILL, Y.Category.material, setting.StretchFill, null, Y.Category.material, setting.PointSize, setting.Depth, setting.IsCurve, setting.SegmentsPerCurve);
                break;
            case BelneTec.GraphCategoryType.ROUNDED_DOT:
                GraphChart.DataSource.AddCategory3DGraph(category, null, Y.Category.material, setting.LineThickness, matTiling, null, Y.Category.material, setting.StretchFill, ROUNDED_DOT, Y.Category.material, setting.PointSize, setting.Depth, setting.IsCurve, setting.SegmentsPerCurve);
                break;
            case BelneTec.GraphCategoryType.BOXED_DOT:
                GraphChart.DataSource.AddCategory3DGraph(category, null, Y.Category.material, setting.LineThickness, matTiling, null, Y.Category.material, setting.StretchFill, BOXED_DOT, Y.Category.material, setting.PointSize, setting.Depth, setting.IsCurve, setting.SegmentsPerCurve);
                break;
            default:
                break;
        }

        // Each CSV column exposes time, numeric and alphanumeric lists, and its Type decides which
        // list is read; the pair selects the typed overload.
        switch (X.Type)
        {
            case BelneTec.CsvColumnType.TIME:
                switch (Y.Type)
                {
                    case BelneTec.CsvColumnType.TIME:
                        AddCategory(category, X.time, Y.time, setting.IsCurve);
                        break;
                    case BelneTec.CsvColumnType.FLOAT:
                        AddCategory(category, X.time, Y.numeric, setting.IsCurve);
                        break;
                    case BelneTec.CsvColumnType.STRING:
                        AddCategory(category, X.time, Y.alphanumeric, setting.IsCurve);
                        break;
                }
                break;
            case BelneTec.CsvColumnType.FLOAT:
                switch (Y.Type)
                {
                    case BelneTec.CsvColumnType.TIME:
                        AddCategory(category, X.numeric, Y.time, setting.IsCurve);
                        break;
                    case BelneTec.CsvColumnType.FLOAT:
                        AddCategory(category, X.numeric, Y.numeric, setting.IsCurve);
                        break;
                    case BelneTec.CsvColumnType.STRING:
                        AddCategory(category, X.numeric, Y.alphanumeric, setting.IsCurve);
                        break;
                }
                break;
            case BelneTec.CsvColumnType.STRING:
                switch (Y.Type)
                {
                    case BelneTec.CsvColumnType.TIME:
                        AddCategory(category, X.alphanumeric, Y.time, setting.IsCurve);
                        break;
                    case BelneTec.CsvColumnType.FLOAT:
                        AddCategory(category, X.alphanumeric, Y.numeric, setting.IsCurve);
                        break;
                    case BelneTec.CsvColumnType.STRING:
                        AddCategory(category, X.alphanumeric, Y.alphanumeric, setting.IsCurve);
                        break;
                }
                break;
        }

        // Closes the batch opened above and reports success, whatever branch the type switches
        // took.
        GraphChart.DataSource.EndBatch();
        return true;
    }

    /// <summary>
    /// X and Y are read by the same index and X.Count sets the length, so Y needs at least as many
    /// entries; the curve branch also needs at least one point for X[0].
    /// </summary>
    private void AddCategory(string category, List<DateTime> X, List<DateTime> Y, bool isCurve)
    {
        if (isCurve)
        {
            // Order matters: the curve is reset, given its start point, extended with linear
            // segments, and only then smoothed over the segments already added.
            GraphChart.DataSource.ClearAndMakeBezierCurve(category);
            GraphChart.DataSource.SetCurveInitialPoint(category, ChartDateUtility.DateToValue(X[0]), Y[0]);
            for (int i = 1; i < X.Count; ++i)
            {
                // DateToValue maps each DateTime onto the chart's numeric axis value.
                GraphChart.DataSource.AddLinearCurveToCategory(category, new DoubleVector2(ChartDateUtility.DateToValue(X[i]), ChartDateUtility.DateToValue(Y[i])));
            }
            GraphChart.DataSource.MakeCurveCategorySmooth(category);
        }
        else
        {
            // Clearing first makes a repeated call replace the points instead of appending a
            // second copy.
            GraphChart.DataSource.ClearCategory(category);
            for (int i = 0; i < X.Count; ++i)
            {
                GraphChart.DataSource.AddPointToCategory(category, ChartDateUtility.DateToValue(X[i]), ChartDateUtility.DateToValue(Y[i]));
            }
        }
    }

    /// <summary>
    /// Same flow as the DateTime overload, with the float Y values used as they are.
    /// </summary>
    private void AddCategory(string category, List<DateTime> X, List<float> Y, bool isCurve)
    {
        if (isCurve)
        {
            GraphChart.DataSource.ClearAndMakeBezierCurve(category);
            GraphChart.DataSource.SetCurveInitialPoint(category, ChartDateUtility.DateToValue(X[0]), Y[0]);
            for (int i = 1; i < X.Count; ++i)
            {
                GraphChart.DataSource.AddLinearCurveToCategory(category, new DoubleVector2(ChartDateUtility.DateToValue(X[i]), Y[i]));
            }
            GraphChart.DataSource.MakeCurveCategorySmooth(category);
        }
        else
        {
            GraphChart.DataSource.ClearCategory(category);
            for (int i = 0; i < X.Count; ++i)
            {
                GraphChart.DataSource.AddPointToCategory(category, ChartDateUtility.DateToValue(X[i]), Y[i]);
            }
        }
    }

    private void AddCategory(string category, List<DateTime> X, List<string> Y, bool isCurve)
    {

    }

    private void AddCategory(string category, List<float> X, List<float> Y, bool isCurve)
    {

    }

    private void AddCategory(string category, List<float> X, List<DateTime> Y, bool isCurve)
    {

    }

    private void AddCategory(string category, List<float> X, List<string> Y, bool isCurve)
    {

    }

    private void AddCategory(string category, List<string> X, List<float> Y, bool isCurve)
    {

    }

    private void AddCategory(string category, List<string> X, List<DateTime> Y, bool isCurve)
    {

    }

    private void AddCategory(string category, List<string> X, List<string> Y, bool isCurve)
    {

    }

    // 카테고리의 depth를 반환
    public double GetCategoryDepth(string category)
    {
        // StoreCategory returns the category data, cast here to the graph type; only its Depth is
        // read, and nothing is written back.
        return (GraphChart.DataSource.StoreCategory(category) as GraphData.CategoryData).Depth;
    }

    // 카테고리의 depth를 설정
    public void SetCategoryDepth(string category, double depth)
    {
        GraphChart.DataSource.Set3DCategoryDepth(category, depth);
    }

    // 카테고리의 색상을 설정
    public void SetCategoryColor(string category, Color color)
    {
        // An unknown category is ignored here, whereas the line and point setters below go ahead
        // without checking.
        if (!GraphChart.DataSource.HasCategory(category))
        {
            return;
        }
        GraphData.CategoryData tmp = GraphChart.DataSource.StoreCategory(category) as GraphData.CategoryData;
        // The chained assignment gives the fill, line and point materials the same colour.
        tmp.FillMaterial.color = tmp.LineMaterial.color = tmp.PointMaterial.color = color;
        GraphChart.DataSource.RestoreCategory(category, tmp);
    }

    // 카테고리의 선 굵기를 설정
    public void SetCategoryLine(string category, double size)
    {
        GraphData.CategoryData tmp = GraphChart.DataSource.StoreCategory(category) as GraphData.CategoryData;
        tmp.LineThickness = size;
        GraphChart.DataSource.RestoreCategory(category, tmp);
        // Raising the change makes the chart rebuild its geometry with the new value stored by
        // RestoreCategory.
        GraphChart.DataSource.RaiseDataChanged();
    }

    // 카테고리의 점 크기를 설정
    public void SetCategoryPoint(string category, double size)
    {
        GraphData.CategoryData tmp = GraphChart.DataSource.StoreCategory(category) as GraphData.CategoryData;
        tmp.PointSize = size;
        GraphChart.DataSource.RestoreCategory(category, tmp);
        GraphChart.DataSource.RaiseDataChanged();
    }

    // 카테고리를 지우는 메소드
    public bool RemoveCategory(string category)
    {
        return GraphChart.DataSource.RemoveCategory(category);
    }

    public void RenameCategory(string prevName, string newName)
    {
        // If the data rename throws, the method returns before touching scene objects, so child
        // names keep matching the category names.
        try
        {
            GraphChart.DataSource.RenameCategory(prevName, newName);
        }
        catch (System.Exception)
        {
            return;
        }
        // Chart children carry their category's name, and GetPoints finds dot meshes by that name,
        // so they are renamed to keep the animation lookup working.
        for (int i = 0; i < Prefab.childCount; ++i)
        {
            Transform child = Prefab.GetChild(i);
            if (child.name == prevName)
            {
                child.name = newName;
            }
        }
    }

    // 카테고리의 표시 여부를 설정
    public void SetCategoryEnabled(string category, bool enabled)
    {
        GraphChart.DataSource.SetCategoryEnabled(category, enabled);
    }

    public void SwitchCategoryEnabled(string category)
    {
        if (GraphChart.DataSource.isCategoryEnabled(category))
        {
            SetCategoryEnabled(category, false);
        }
        else
        {
            SetCategoryEnabled(category, true);
        }
    }
    #endregion

    #region Animation
    /// <summary>
    /// Stopping first means only one animation pair runs at a time. The callback receives each
    /// category and the index of the point reached so far.
    /// </summary>
    public void Animate(List<string> category, float duration, Action<string, int> callback = null)
    {
        StopAnimate();
        animating = MainAnimation(category, duration, callback);
        StartCoroutine(animating);
    }

    public void StopAnimate()
    {
        // The dot coroutine is stopped before the main one; each handle is nulled so a second call
        // does nothing.
        if (animatingPoint != null)
        {
            StopCoroutine(animatingPoint);
            animatingPoint = null;
        }
        if (animating != null)
        {
            StopCoroutine(animating);
            animating = null;
        }
    }

    private IEnumerator MainAnimation(List<string> category, float duration, Action<string, int> callback)
    {
        // GetPoints hides every dot mesh at once, then AnimatePoint shows them again over the same
        // duration, running alongside this loop.
        animatingPoint = AnimatePoint(GetPoints(category), duration);
        StartCoroutine(animatingPoint);
        yield return null;
        // t falls from 1 towards 0 by deltaTime/duration per frame; e.g. 2 s at 60 fps is a step
        // of about 0.0083, roughly 240 frames. The loop exits once t drops below 0, so the last
        // value applied can sit just above 0.
        for (float t = 1; t >= 0; t -= Time.deltaTime / duration)
        {
            // Materials are collected again each frame, so line and fill objects rebuilt by the
            // chart during the animation are included.
            var material = GetMaterials();
            foreach (var item in material)
            {
                item.SetFloat("_DissolveScale", t);
            }
            foreach (var item in category)
            {
                var point = GraphChart.DataSource.GetPointCount(item);
                // Index = round((1−t)·(count−1)); e.g. t 0.25 with 101 points gives 75.
                callback?.Invoke(item, Mathf.RoundToInt((1 - t) * (point - 1)));
            }

            yield return null;
        }
        // Cleared so a later StopAnimate does not try to stop a finished coroutine.
        animating = null;
    }

    /// <summary>
    /// Holds the dot renderers of one category in the order its children appear under the chart.
    /// </summary>
    private class PointMesh
    {
        public string category;
        public List<MeshRenderer> meshList = new List<MeshRenderer>();

        public PointMesh(string c)
        {
            category = c;
        }
    };

    /// <summary>
    /// Collects direct children named after the category that have a MeshRenderer and hides each
    /// one as a side effect, so reveal order follows sibling order.
    /// </summary>
    private PointMesh GetPoints(string category)
    {
        PointMesh pointMesh = new PointMesh(category);
        for (int i = 0; i < Prefab.childCount; ++i)
        {
            Transform child = Prefab.GetChild(i);
            if (child.name == category)
            {
                var meshRenderer = child.GetComponent<MeshRenderer>();
                if (meshRenderer)
                {
                    meshRenderer.gameObject.SetActive(false);
                    pointMesh.meshList.Add(meshRenderer);
                }
            }
        }

        return pointMesh;
    }

    /// <summary>
    /// Only categories with a dot prefab are collected; the stored copy is written back unchanged.
    /// </summary>
    private List<PointMesh> GetPoints(List<string> category)
    {
        List<PointMesh> pointMeshes = new List<PointMesh>();
        foreach (var item in category)
        {
            GraphData.CategoryData tmp = GraphChart.DataSource.StoreCategory(item) as GraphData.CategoryData;
            if (tmp.DotPrefab)
            {
                pointMeshes.Add(GetPoints(item));
            }
            GraphChart.DataSource.RestoreCategory(item, tmp);
        }
        return pointMeshes;
    }

    /// <summary>
    /// Instantiated objects carry a "(Clone)" suffix, so it is stripped before the name match. Dot
    /// prefabs are left out, so dots are revealed and not dissolved.
    /// </summary>
    private List<Material> GetMaterials()
    {
        List<string> prefabList = new List<string>();
        prefabList.Add(BOX_LINE.name);
        prefabList.Add(CYLINDER_LINE.name);
        prefabList.Add(FLAT_LINE.name);
        prefabList.Add(FILL.name);
        prefabList.Add(DENSE_FILL.name);
        
        List<Material> materials = new List<Material>();
        foreach (Transform child in GraphChart.transform)
        {
            string childName = child.name.Replace("(Clone)", "");
            if (prefabList.Contains(childName))
            {
                // Renderer.material gives this renderer its own material instance, so the dissolve
                // value does not reach the shared prefab material.
                materials.Add(child.GetComponent<Renderer>().material);
            }
        }
        return materials;
    }

    private IEnumerator AnimatePoint(List<PointMesh> points, float duration)
    {
        if (points.Count == 0)
        {
            yield break;
        }

        // The category with the most dots sets the pace; e.g. 2 s and 40 dots give 0.05 s per dot,
        // and shorter categories finish early.
        int maxMesh = 0;
        foreach (var item in points)
        {
            maxMesh = Mathf.Max(maxMesh, item.meshList.Count);
        }
        float timeForPoint = duration / maxMesh;

        for (int i = 0; i < maxMesh; ++i)
        {
            foreach (var item in points)
            {
                if (item.meshList.Count > i)
                {
                    item.meshList[i].gameObject.SetActive(true);
                }
            }
            // Waits 93% of each slot in real time, so the dots finish a little before the whole
            // duration. Real time ignores Time.timeScale, while the dissolve loop uses deltaTime,
            // which follows it.
            yield return new WaitForSecondsRealtime(timeForPoint * 0.93f);
        }

        animatingPoint = null;
    }

    /// <summary>
    /// Static counterpart of AnimatePoint: it shows the first round(time·maxMesh) dots of every
    /// category at once; e.g. time 0.5 with 40 dots shows 20.
    /// </summary>
    private void AnimatePointPoint(List<PointMesh> points, float time)
    {
        if (points.Count == 0)
        {
            return;
        }

        int maxMesh = 0;
        foreach (var item in points)
        {
            maxMesh = Mathf.Max(maxMesh, item.meshList.Count);
        }
        int meshCount = Mathf.RoundToInt(time * maxMesh);
        for (int i = 0; i < meshCount; ++i)
        {
            foreach (var item in points)
            {
                if (item.meshList.Count > i)
                {
                    item.meshList[i].gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Sets a single frame of the animation for progress time in 0..1 without coroutines. Dots are
    /// hidden and the first share shown again, and the dissolve gets 1−time, matching MainAnimation
    /// where t is 1 minus progress.
    /// </summary>
    public void MainAnimationPoint(List<string> category, float time, Action<string, int> callback)
    {
        AnimatePointPoint(GetPoints(category), time);
        foreach (var item in category)
        {
            var point = GraphChart.DataSource.GetPointCount(item);
            // Same index formula as MainAnimation, with time in place of 1−t.
            callback?.Invoke(item, Mathf.RoundToInt(time * (point - 1)));
        }
        foreach (var item in GetMaterials())
        {
            item.SetFloat("_DissolveScale", 1 - time);
        }
    }

    /// <summary>
    /// Fills the slot for the type and clears the other two on the stored copy. An unmatched type
    /// leaves the copy as it is, but it is still restored and a change is still raised.
    /// </summary>
    public void SetPrefab(string category, BelneTec.GraphCategoryType type)
    {
        GraphData.CategoryData tmp = GraphChart.DataSource.StoreCategory(category) as GraphData.CategoryData;
        switch (type)
        {
            case BelneTec.GraphCategoryType.BOX_LINE:
                tmp.LinePrefab = BOX_LINE;
                tmp.FillPrefab = null;
                tmp.DotPrefab = null;
                break;
            case BelneTec.GraphCategoryType.CYLINDER_LINE:
                tmp.LinePrefab = CYLINDER_LINE;
                tmp.FillPrefab = null;
                tmp.DotPrefab = null;
                break;
            case BelneTec.GraphCategoryType.FLAT_LINE:
                tmp.LinePrefab = FLAT_LINE;
                tmp.FillPrefab = null;
                tmp.DotPrefab = null;
                break;
            case BelneTec.GraphCategoryType.FILL:
                tmp.FillPrefab = FILL;
                tmp.LinePrefab = null;
                tmp.DotPrefab = null;
                break;
            case BelneTec.GraphCategoryType.ROUNDED_DOT:
                tmp.DotPrefab = ROUNDED_DOT;
                tmp.FillPrefab = null;
                tmp.LinePrefab = null;
                break;
            case BelneTec.GraphCategoryType.BOXED_DOT:
                tmp.DotPrefab = BOXED_DOT;
                tmp.FillPrefab = null;
                tmp.LinePrefab = null;
                break;
        }
        GraphChart.DataSource.RestoreCategory(category, tmp);
        GraphChart.DataSource.RaiseDataChanged();
    }

    /// <summary>
    /// Same prefab choice through the chart's setter, with the slots in line, fill, dot order; an
    /// unmatched type returns without any call.
    /// </summary>
    public void UpdatePrefab(string category, BelneTec.GraphCategoryType type)
    {
        switch (type)
        {
            case BelneTec.GraphCategoryType.BOX_LINE:
                GraphChart.DataSource.Set3DCategoryPrefabs(category, BOX_LINE, null, null);
                break;
            case BelneTec.GraphCategoryType.CYLINDER_LINE:
                GraphChart.DataSource.Set3DCategoryPrefabs(category, CYLINDER_LINE, null, null);
                break;
            case BelneTec.GraphCategoryType.FLAT_LINE:
                GraphChart.DataSource.Set3DCategoryPrefabs(category, FLAT_LINE, null, null);
                break;
            case BelneTec.GraphCategoryType.FILL:
                GraphChart.DataSource.Set3DCategoryPrefabs(category, null, FILL, null);
                break;
            case BelneTec.GraphCategoryType.ROUNDED_DOT:
                GraphChart.DataSource.Set3DCategoryPrefabs(category, null, null, ROUNDED_DOT);
                break;
            case BelneTec.GraphCategoryType.BOXED_DOT:
                GraphChart.DataSource.Set3DCategoryPrefabs(category, null, null, BOXED_DOT);
                break;
            default:
                return;
        }
    }
    #endregion

    // Graph 위의 찍힌 Point 들을 World Position으로 변환
    public Vector3 GetPointWorldPos(string category, DateTime x, float y)
    {
        Vector3 worldPos;
        // The chart computes the world position of value (x, y) within the category's depth plane.
        GraphChart.PointToWorldSpace(out worldPos, ChartDateUtility.DateToValue(x), y, category);
        // Dividing by the parent's scale per axis undoes it; e.g. a parent scale of (2, 2, 2)
        // halves the position. Only an all-zero scale skips the step.
        if (transform.parent && transform.parent.localScale != Vector3.zero)
        {
            worldPos = Vector3.Scale(worldPos, new Vector3(1 / transform.parent.localScale.x, 1 / transform.parent.localScale.y, 1 / transform.parent.localScale.z));
        }
        return worldPos;
    }
}
