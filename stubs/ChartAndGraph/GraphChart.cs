// Stand-in for the Graph and Chart asset (ChartAndGraph): the 3D graph chart, its data source and path prefabs.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ChartAndGraph
{
    /// <summary>Prefab behaviours for the line and the fill of a graph category (held, not drawn).</summary>
    public class PathGenerator : MonoBehaviour { }

    public class FillPathGenerator : MonoBehaviour { }

    public class GraphData : ChartDataSource
    {
        public class CategoryData
        {
            public double Depth;
            public GameObject DotPrefab;
            public PathGenerator LinePrefab;
            public FillPathGenerator FillPrefab;
            public Material LineMaterial;
            public Material FillMaterial;
            public Material PointMaterial;
            public double LineThickness;
            public double PointSize;
            internal string Name;
            internal bool Enabled = true;
            internal bool IsCurve;
            internal List<DoubleVector2> Points = new List<DoubleVector2>();

            internal CategoryData Copy()
            {
                var c = (CategoryData)MemberwiseClone();
                c.Points = new List<DoubleVector2>(Points);
                return c;
            }
        }

        readonly List<CategoryData> categories = new List<CategoryData>();

        public bool AutomaticVerticallView = true;
        public bool AutomaticHorizontalView = true;
        public double VerticalViewOrigin;
        public double VerticalViewSize = 1;

        public GraphData(Action changed) : base(changed) { }

        public int TotalCategories => categories.Count;
        public bool HasCategory(string name) => categories.Any(c => c.Name == name);
        internal IEnumerable<CategoryData> Categories => categories;

        CategoryData Get(string name) =>
            categories.FirstOrDefault(c => c.Name == name) ?? throw new ArgumentException("no such category: " + name);

        public void Clear()
        {
            categories.Clear();
            Changed();
        }

        /// <summary>
        /// This stub keeps none of lineTiling, stretchFill or segmentsPerCurve, which the asset
        /// applies when it draws the category's line, fill and curve.
        /// </summary>
        public void AddCategory3DGraph(string category, PathGenerator linePrefab, Material lineMaterial, double lineThickness,
            MaterialTiling lineTiling, FillPathGenerator fillPrefab, Material fillMaterial, bool stretchFill, GameObject pointPrefab,
            Material pointMaterial, double pointSize, double depth, bool isCurve, int segmentsPerCurve)
        {
            if (HasCategory(category))
                throw new ArgumentException("category already exists: " + category);
            categories.Add(new CategoryData
            {
                Name = category, LinePrefab = linePrefab, LineMaterial = lineMaterial, LineThickness = lineThickness,
                FillPrefab = fillPrefab, FillMaterial = fillMaterial, DotPrefab = pointPrefab, PointMaterial = pointMaterial,
                PointSize = pointSize, Depth = depth, IsCurve = isCurve,
            });
            Changed();
        }

        public bool RemoveCategory(string name)
        {
            bool removed = categories.RemoveAll(c => c.Name == name) > 0;
            Changed();
            return removed;
        }

        public void RenameCategory(string oldName, string newName)
        {
            if (HasCategory(newName))
                throw new ArgumentException("category already exists: " + newName);
            Get(oldName).Name = newName;
            Changed();
        }

        public void ClearCategory(string name)
        {
            var c = Get(name);
            c.Points.Clear();
            c.IsCurve = false;
            Changed();
        }

        public void AddPointToCategory(string name, double x, double y)
        {
            Get(name).Points.Add(new DoubleVector2(x, y));
            Changed();
        }

        public void ClearAndMakeBezierCurve(string name)
        {
            var c = Get(name);
            c.Points.Clear();
            c.IsCurve = true;
            Changed();
        }

        public void SetCurveInitialPoint(string name, double x, double y)
        {
            var c = Get(name);
            c.Points.Clear();
            c.Points.Add(new DoubleVector2(x, y));
            Changed();
        }

        public void SetCurveInitialPoint(string name, double x, DateTime y) => SetCurveInitialPoint(name, x, ChartDateUtility.DateToValue(y));

        public void AddLinearCurveToCategory(string name, DoubleVector2 point)
        {
            Get(name).Points.Add(point);
            Changed();
        }

        /// <summary>The curve passes through its points either way; smoothing only changes the drawing.</summary>
        public void MakeCurveCategorySmooth(string name) => Changed();

        public int GetPointCount(string name) => Get(name).Points.Count;

        public object StoreCategory(string name) => Get(name).Copy();

        public void RestoreCategory(string name, object data)
        {
            var c = ((CategoryData)data).Copy();
            c.Name = name;
            categories[categories.IndexOf(Get(name))] = c;
            Changed();
        }

        public void Set3DCategoryDepth(string name, double depth)
        {
            Get(name).Depth = depth;
            Changed();
        }

        public void Set3DCategoryPrefabs(string name, PathGenerator linePrefab, FillPathGenerator fillPrefab, GameObject dotPrefab)
        {
            var c = Get(name);
            c.LinePrefab = linePrefab;
            c.FillPrefab = fillPrefab;
            c.DotPrefab = dotPrefab;
            Changed();
        }

        public void SetCategoryEnabled(string name, bool enabled)
        {
            Get(name).Enabled = enabled;
            Changed();
        }

        public bool isCategoryEnabled(string name) => Get(name).Enabled;

        public void RaiseDataChanged() => Changed();
    }

    /// <summary>
    /// Maps data to the chart's local space: x over the horizontal view to 0..WidthRatio, y over the
    /// vertical view to 0..HeightRatio, and the category's depth to z. Automatic views span the
    /// points of the enabled categories.
    /// </summary>
    public class WorldSpaceGraphChart : AnyChart
    {
        GraphData data;

        public GraphData DataSource => data ??= new GraphData(Invalidate);
        public Func<DateTime, string> CustomDateTimeFormat;
        public float HeightRatio = 5f;
        public float WidthRatio = 10f;

        /// <summary>
        /// Nothing is drawn in this stub, unlike the asset, which renders each category's line,
        /// fill and points; here only PointToWorldSpace reads the data.
        /// </summary>
        protected override void Generate() { }

        public bool PointToWorldSpace(out Vector3 result, double x, double y, string category)
        {
            result = Vector3.zero;
            var data = DataSource;
            var cat = data.Categories.FirstOrDefault(c => c.Name == category);
            if (cat == null)
                return false;
            var points = data.Categories.Where(c => c.Enabled).SelectMany(c => c.Points).ToList();
            View(points.Select(p => p.x), data.AutomaticHorizontalView, 0, 1, out double hOrigin, out double hSize);
            View(points.Select(p => p.y), data.AutomaticVerticallView, data.VerticalViewOrigin, data.VerticalViewSize, out double vOrigin, out double vSize);
            var local = new Vector3((float)((x - hOrigin) / hSize * WidthRatio), (float)((y - vOrigin) / vSize * HeightRatio), (float)cat.Depth);
            result = transform.TransformPoint(local);
            return true;
        }

        static void View(IEnumerable<double> values, bool automatic, double fixedOrigin, double fixedSize, out double origin, out double size)
        {
            origin = fixedOrigin;
            size = fixedSize;
            if (automatic && values.Any())
            {
                origin = values.Min();
                size = values.Max() - origin;
            }
            if (size == 0)
                size = 1;
        }
    }
}
