// Stand-in for the Graph and Chart asset (ChartAndGraph): the 3D pie chart, its data source, slice info and animation.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ChartAndGraph
{
    public class PieData : ChartDataSource
    {
        public class CategoryData
        {
            public ChartDynamicMaterial Materials;
            public float RadiusScale = 1f;
            internal string Name;
            internal double Value;

            internal CategoryData Copy() => (CategoryData)MemberwiseClone();
        }

        readonly List<CategoryData> categories = new List<CategoryData>();

        public PieData(Action changed) : base(changed) { }

        internal IEnumerable<CategoryData> Categories => categories;
        public bool HasCategory(string name) => categories.Any(c => c.Name == name);

        CategoryData Get(string name) =>
            categories.FirstOrDefault(c => c.Name == name) ?? throw new ArgumentException("no such category: " + name);

        public void Clear()
        {
            categories.Clear();
            Changed();
        }

        public void AddCategory(string name, Material material)
        {
            if (HasCategory(name))
                throw new ArgumentException("category already exists: " + name);
            categories.Add(new CategoryData { Name = name, Materials = new ChartDynamicMaterial(material) });
            Changed();
        }

        public void RemoveCategory(string name)
        {
            categories.RemoveAll(c => c.Name == name);
            Changed();
        }

        public void RenameCategory(string oldName, string newName)
        {
            if (HasCategory(newName))
                throw new ArgumentException("category already exists: " + newName);
            Get(oldName).Name = newName;
            Changed();
        }

        public void SetValue(string name, double value)
        {
            Get(name).Value = value;
            Changed();
        }

        public object StoreCategory(string name) => Get(name).Copy();

        public void RestoreCategory(string name, object data)
        {
            var c = ((CategoryData)data).Copy();
            c.Name = name;
            categories[categories.IndexOf(Get(name))] = c;
            Changed();
        }
    }

    /// <summary>Names the category a slice shows, with the slice's angle and its item label object.</summary>
    public class PieInfo : MonoBehaviour
    {
        public class PieObject
        {
            public float AngleSpan;
            public GameObject ItemLabel;
        }

        public string Category;
        public PieObject pieObject = new PieObject();
    }

    /// <summary>
    /// Slices share AngleSpan (less SpacingAngle after each) in proportion to their values, going
    /// counter-clockwise from StartAngle (degrees from the x axis). Under the child "FixPositionPie"
    /// (the centre) each category has a child whose first child carries PieInfo; the slice's item
    /// label object sits on the slice's middle direction at its radius.
    /// </summary>
    public class WorldSpacePieChart : AnyChart
    {
        PieData data;
        float startAngle, angleSpan = 360f, spacingAngle, radius = 2f, torusRadius, extrusion, innerDepth, outerDepth = 0.5f;
        readonly Dictionary<string, PieInfo> slices = new Dictionary<string, PieInfo>();

        public PieData DataSource => data ??= new PieData(Invalidate);
        public int MeshSegements = 20;
        public GameObject Prefab;
        public float StartAngle { get => startAngle; set { startAngle = value; Invalidate(); } }
        public float AngleSpan { get => angleSpan; set { angleSpan = value; Invalidate(); } }
        public float SpacingAngle { get => spacingAngle; set { spacingAngle = value; Invalidate(); } }
        public float Radius { get => radius; set { radius = value; Invalidate(); } }
        public float TorusRadius { get => torusRadius; set { torusRadius = value; Invalidate(); } }
        public float Extrusion { get => extrusion; set { extrusion = value; Invalidate(); } }
        public float InnerDepth { get => innerDepth; set { innerDepth = value; Invalidate(); } }
        public float OuterDepth { get => outerDepth; set { outerDepth = value; Invalidate(); } }

        void Awake() => Child(transform, "FixPositionPie");

        /// <summary>
        /// No mesh is built in this stub: each slice is an empty object holding PieInfo and its
        /// label object. MeshSegements, Prefab, TorusRadius, InnerDepth and OuterDepth are stored
        /// but have no effect, unlike the asset, which draws each slice as a mesh.
        /// </summary>
        protected override void Generate()
        {
            Transform centre = Child(transform, "FixPositionPie");
            var labels = GetComponent<ItemLabels>();
            var cats = DataSource.Categories.ToList();
            double total = cats.Sum(c => Math.Max(0, c.Value));
            float usable = Mathf.Max(0f, AngleSpan - SpacingAngle * cats.Count);
            float angle = StartAngle;
            foreach (var c in cats)
            {
                if (!slices.TryGetValue(c.Name, out PieInfo info) || info == null)
                {
                    var holder = new GameObject(c.Name).transform;
                    holder.SetParent(centre, false);
                    var slice = new GameObject("slice");
                    slice.transform.SetParent(holder, false);
                    info = slice.AddComponent<PieInfo>();
                    info.Category = c.Name;
                    info.pieObject.ItemLabel = new GameObject("ItemLabel");
                    info.pieObject.ItemLabel.transform.SetParent(slice.transform, false);
                    slices[c.Name] = info;
                }
                float span = total > 0 ? (float)(Math.Max(0, c.Value) / total) * usable : 0f;
                info.pieObject.AngleSpan = span;
                float mid = (angle + span / 2) * Mathf.Deg2Rad;
                float r = Radius * c.RadiusScale + Extrusion + (labels != null ? labels.Seperation : 0f);
                float z = labels != null ? labels.Location.Depth : 0f;
                info.pieObject.ItemLabel.transform.localPosition = new Vector3(Mathf.Cos(mid) * r, Mathf.Sin(mid) * r, z);
                angle += span + SpacingAngle;
            }
            foreach (var name in slices.Keys.Where(n => !cats.Any(c => c.Name == n)).ToList())
            {
                if (slices[name] != null)
                    DestroyImmediate(slices[name].transform.parent.gameObject);
                slices.Remove(name);
            }
        }
    }

    /// <summary>Sweeps the chart's AngleSpan from 0 up to 360 over AnimationTime seconds.</summary>
    public class PieAnimation : MonoBehaviour
    {
        public float AnimationTime = 1f;
        float elapsed = -1f;

        public void Animate()
        {
            elapsed = 0f;
            GetComponent<WorldSpacePieChart>().AngleSpan = 0f;
        }

        void Update()
        {
            if (elapsed < 0f)
                return;
            elapsed += Time.deltaTime;
            float t = AnimationTime > 0 ? Mathf.Clamp01(elapsed / AnimationTime) : 1f;
            GetComponent<WorldSpacePieChart>().AngleSpan = 360f * t;
            if (t >= 1f)
                elapsed = -1f;
        }
    }
}
