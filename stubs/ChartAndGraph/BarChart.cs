// Stand-in for the Graph and Chart asset (ChartAndGraph): the 3D bar chart, its data source, bar info and animation.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ChartAndGraph
{
    public class BarData : ChartDataSource
    {
        readonly List<string> categories = new List<string>();
        readonly List<string> groups = new List<string>();
        readonly Dictionary<string, ChartDynamicMaterial> materials = new Dictionary<string, ChartDynamicMaterial>();
        readonly Dictionary<(string, string), double> values = new Dictionary<(string, string), double>();
        /// <summary>Bars still growing under a BarAnimation, with the share of their value shown.</summary>
        internal readonly HashSet<(string, string)> Sliders = new HashSet<(string, string)>();
        internal float SliderProgress = 1f;

        public bool AutomaticMaxValue = true;
        public double MaxValue = 10;
        public double MinValue = 0;

        public BarData(System.Action changed) : base(changed) { }

        public int TotalCategories => categories.Count;
        public int TotalGroups => groups.Count;
        public string GetCategoryName(int index) => categories[index];
        public string GetGroupName(int index) => groups[index];
        public bool HasCategory(string name) => categories.Contains(name);

        public void AddCategory(string name, Material material)
        {
            if (HasCategory(name))
                throw new System.ArgumentException("category already exists: " + name);
            categories.Add(name);
            materials[name] = new ChartDynamicMaterial(material);
            Changed();
        }

        public void RemoveCategory(string name)
        {
            categories.Remove(name);
            materials.Remove(name);
            foreach (var key in values.Keys.Where(k => k.Item1 == name).ToList())
                values.Remove(key);
            Changed();
        }

        public void RenameCategory(string oldName, string newName)
        {
            if (!HasCategory(oldName) || HasCategory(newName))
                throw new System.ArgumentException("cannot rename " + oldName + " to " + newName);
            categories[categories.IndexOf(oldName)] = newName;
            materials[newName] = materials[oldName];
            materials.Remove(oldName);
            foreach (var key in values.Keys.Where(k => k.Item1 == oldName).ToList())
            {
                values[(newName, key.Item2)] = values[key];
                values.Remove(key);
            }
            Changed();
        }

        public void ClearCategories()
        {
            categories.Clear();
            materials.Clear();
            values.Clear();
            Changed();
        }

        public void AddGroup(string name)
        {
            if (!groups.Contains(name))
                groups.Add(name);
            Changed();
        }

        public void RemoveGroup(string name)
        {
            groups.Remove(name);
            foreach (var key in values.Keys.Where(k => k.Item2 == name).ToList())
                values.Remove(key);
            Changed();
        }

        public void ClearGroups()
        {
            groups.Clear();
            values.Clear();
            Changed();
        }

        public void MoveCategory(string name, int position) { Move(categories, name, position); Changed(); }
        public void MoveGroup(string name, int position) { Move(groups, name, position); Changed(); }

        public void SetValue(string category, string group, double value)
        {
            values[(category, group)] = value;
            Changed();
        }

        internal double GetValue(string category, string group) => values.TryGetValue((category, group), out double v) ? v : 0;

        public ChartDynamicMaterial GetMaterial(string category) => materials[category];

        public void SetMaterial(string category, ChartDynamicMaterial material)
        {
            materials[category] = material;
            Changed();
        }

        public void RemoveSlider(string category, string group)
        {
            Sliders.Remove((category, group));
            Changed();
        }

        public double GetMinValue() => MinValue;

        internal double EffectiveMax()
        {
            if (!AutomaticMaxValue || values.Count == 0)
                return MaxValue;
            return values.Values.Max();
        }
    }

    /// <summary>Names the category and group a bar object shows.</summary>
    public class BarInfo : MonoBehaviour
    {
        public class BarObjectInfo
        {
            public string Category;
            public string Group;
        }

        public BarObjectInfo BarObject = new BarObjectInfo();
    }

    /// <summary>
    /// Bars stand along the breadth by category and along the depth by group; a bar's height is its
    /// value between MinValue and the maximum, times HeightRatio. Each bar is a child object
    /// carrying BarInfo, centred on its middle and scaled to its size.
    /// </summary>
    public class WorldSpaceBarChart : AnyChart
    {
        BarData data;
        readonly Dictionary<(string, string), BarInfo> bars = new Dictionary<(string, string), BarInfo>();

        public BarData DataSource => data ??= new BarData(Invalidate);
        public ChartOrientedSize axisSeperation = new ChartOrientedSize(1f, 0.6f);
        public ChartOrientedSize BarSeperation = new ChartOrientedSize(1.6f, 0f);
        public ChartOrientedSize GroupSeperation = new ChartOrientedSize(0f, 2f);
        public ChartOrientedSize BarSize = new ChartOrientedSize(0.8f, 0.8f);
        public float HeightRatio = 5f;
        public GameObject BarPrefab;

        protected override void Generate()
        {
            var data = DataSource;
            double min = data.MinValue, max = data.EffectiveMax();
            double range = max - min;
            var keep = new HashSet<(string, string)>();
            for (int c = 0; c < data.TotalCategories; c++)
            {
                for (int g = 0; g < data.TotalGroups; g++)
                {
                    string cat = data.GetCategoryName(c), grp = data.GetGroupName(g);
                    var key = (cat, grp);
                    keep.Add(key);
                    if (!bars.TryGetValue(key, out BarInfo bar) || bar == null)
                    {
                        // Each bar here is a bare object holding only BarInfo, with no mesh or
                        // renderer. The asset draws every bar as a visible object.
                        var go = new GameObject(cat + " " + grp);
                        go.transform.SetParent(transform, false);
                        bar = go.AddComponent<BarInfo>();
                        bar.BarObject.Category = cat;
                        bar.BarObject.Group = grp;
                        bars[key] = bar;
                    }
                    double value = data.GetValue(cat, grp);
                    if (data.Sliders.Contains(key))
                        value = min + (value - min) * data.SliderProgress;
                    float height = range > 0 ? (float)((value - min) / range) * HeightRatio : 0f;
                    float x = axisSeperation.Breadth + BarSize.Breadth / 2 + c * BarSeperation.Breadth;
                    float z = axisSeperation.Depth + BarSize.Depth / 2 + g * GroupSeperation.Depth;
                    bar.transform.localPosition = new Vector3(x, height / 2, z);
                    bar.transform.localScale = new Vector3(BarSize.Breadth, height, BarSize.Depth);
                }
            }
            foreach (var key in bars.Keys.Where(k => !keep.Contains(k)).ToList())
            {
                if (bars[key] != null)
                    DestroyImmediate(bars[key].gameObject);
                bars.Remove(key);
            }
        }
    }

    /// <summary>Grows every bar from the minimum to its value over AnimationTime seconds.</summary>
    public class BarAnimation : MonoBehaviour
    {
        public WorldSpaceBarChart barChart;
        public float AnimationTime = 1f;
        float elapsed = -1f;

        void Awake()
        {
            if (barChart == null)
                barChart = GetComponent<WorldSpaceBarChart>();
        }

        public void Animate()
        {
            var data = barChart.DataSource;
            data.Sliders.Clear();
            for (int c = 0; c < data.TotalCategories; c++)
                for (int g = 0; g < data.TotalGroups; g++)
                    data.Sliders.Add((data.GetCategoryName(c), data.GetGroupName(g)));
            elapsed = 0f;
            data.SliderProgress = 0f;
            barChart.GenerateChart();
        }

        void Update()
        {
            if (elapsed < 0f)
                return;
            var data = barChart.DataSource;
            elapsed += Time.deltaTime;
            data.SliderProgress = AnimationTime > 0 ? Mathf.Clamp01(elapsed / AnimationTime) : 1f;
            if (data.SliderProgress >= 1f || data.Sliders.Count == 0)
            {
                data.Sliders.Clear();
                data.SliderProgress = 1f;
                elapsed = -1f;
            }
            barChart.GenerateChart();
        }
    }
}
