// The chart part of the player's scene: the chart manager, the 3D title, the chart editor windows and the prefabs
// and materials that the chart code loads from Resources.
using ChartAndGraph;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UIElements;

namespace IveStart
{
    public static partial class Scenes
    {
        static partial void ChartWindows(Transform ui, PanelSettings panel)
        {
            // The chart data manager gets a root object of its own, separate from the windows
            // built below.
            Go("ChartDataManager").AddComponent<ChartDataManager>();
            // The 3D title's text component and its controller share one object.
            GameObject title = Go("TextController");
            title.AddComponent<SimpleHelvetica>();
            title.AddComponent<SimpleHelveticaController>();

            // Every chart window is parented under ui, uses the shared panel, and takes a document
            // path of "UI/" plus the window's name.
            Window<ChartAddController>(ui, "UI/ChartAdd", panel);
            Window<ChartEditController>(ui, "UI/ChartEdit", panel);
            Window<ChartCategoriesController>(ui, "UI/ChartCategories", panel);
            Window<ChartPointsController>(ui, "UI/ChartPoints", panel);
            Window<ChartOptionsController>(ui, "UI/ChartOptions", panel);

            // This runs after the windows. It builds and registers the objects that the chart code
            // loads from Resources by name.
            ChartPrefabs();
        }

        /// <summary>
        /// Creates a Standard-shader material and registers it under the same string it is named
        /// with, so a lookup by its name finds it. Both callers ignore the returned material.
        /// </summary>
        static Material ChartMaterial(string name)
        {
            var m = new Material(Shader.Find("Standard")) { name = name };
            Resources.Register(name, m);
            return m;
        }

        /// <summary>
        /// Returns the component rather than the object, so callers can chain .material or assign
        /// the part straight to a field.
        /// </summary>
        static T Part<T>(string name, Transform parent) where T : Component => Go(name, parent).AddComponent<T>();

        /// <summary>A uGUI part: a RectTransform object with component T.</summary>
        static T Ui<T>(string name, Transform parent) where T : Component
        {
            GameObject go = Go(name, parent);
            go.AddComponent<RectTransform>();
            // When T is RectTransform, as for "TitleCanvas", GetComponent finds the one just
            // added, so a second one is not added.
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        /// <summary>The chart prefabs: the objects and components the chart code looks up by name.</summary>
        static void ChartPrefabs()
        {
            ChartMaterial("BarChartMaterial");
            ChartMaterial("PieMaterial");
            // The axis material is not registered with Resources. It is passed to Chart for both
            // the graph and the bar, so their axes share this one instance.
            Material axis = new Material(Shader.Find("Standard")) { name = "AxisMaterial" };

            // A cluster's root, with its description text.
            GameObject cluster = Go("Cluster");
            Part<TextMeshPro>("Descrizione", cluster.transform);
            // Registration comes after the child is added, so the registered Cluster already holds
            // Descrizione.
            Resources.Register("Cluster", cluster);

            // The 3-point leader label.
            GameObject label = Go("Label");
            // Each of the five children gets a Standard material of its own; none is shared.
            foreach (string n in new[] { "Point1", "Point2", "Point3", "Line1", "Line2" })
                Part<MeshRenderer>(n, label.transform).material = new Material(Shader.Find("Standard"));
            // The resulting hierarchy is Label/Canvas/TMP.
            Ui<TextMeshProUGUI>("TMP", Ui<Canvas>("Canvas", label.transform).transform);
            label.AddComponent<ChartLabel>();
            Resources.Register("Label", label);

            // The legend and one of its rows.
            GameObject legend = Go("Legend");
            // The legend's hierarchy is Legend/Canvas/Rect, with TitleCanvas/Title and
            // LegendCanvas under Rect.
            Transform canvas = Ui<Canvas>("Canvas", legend.transform).transform;
            Transform rect = Ui<HorizontalLayoutGroup>("Rect", canvas).transform;
            Ui<TextMeshProUGUI>("Title", Ui<RectTransform>("TitleCanvas", rect).transform);
            Ui<VerticalLayoutGroup>("LegendCanvas", rect);
            legend.AddComponent<ChartLegend>();
            Resources.Register("Legend", legend);
            // A legend row is a separate registered prefab, holding an Image then a Text under a
            // horizontal layout.
            GameObject group = Go("LegendGroup");
            group.AddComponent<HorizontalLayoutGroup>();
            // Image is fully qualified because both UnityEngine.UI and UnityEngine.UIElements,
            // imported above, declare a type of that name.
            Ui<UnityEngine.UI.Image>("Image", group.transform);
            Ui<TextMeshProUGUI>("Text", group.transform);
            Resources.Register("LegendGroup", group);

            // The info stand (loaded through StreamingAssets/InfoStand/InfoStand.xml and its bundle).
            GameObject stand = Go("InfoStand");
            foreach (string n in new[] { "Cilindro", "Base", "Contenitore" })
                Part<MeshRenderer>(n, stand.transform).material = new Material(Shader.Find("Standard"));
            Part<TextMeshPro>("Risultato", stand.transform);
            Part<TextMeshPro>("Titolo", stand.transform);
            // Immagine is a plain grouping object that holds the Front and Back renderers.
            Transform image = Go("Immagine", stand.transform).transform;
            Part<MeshRenderer>("Front", image).material = new Material(Shader.Find("Standard"));
            Part<MeshRenderer>("Back", image).material = new Material(Shader.Find("Standard"));
            Resources.Register("InfoStand", stand);

            // The three charts: wrapper, manager and CSV reader on the root, the chart under the named child.
            GameObject graph = Go("IVE_Graph");
            // Chart returns the chart child's transform, so every graph part below is created
            // under 3DGraph rather than under the root.
            Transform graph3d = Chart<WorldSpaceGraphChart>("3DGraph", graph.transform, axis);
            IVE_Graph g = graph.AddComponent<IVE_Graph>();
            g.BOX_LINE = Part<PathGenerator>("BOX_LINE", graph3d);
            g.CYLINDER_LINE = Part<PathGenerator>("CYLINDER_LINE", graph3d);
            g.FLAT_LINE = Part<PathGenerator>("FLAT_LINE", graph3d);
            g.RENDERER_LINE = Part<PathGenerator>("RENDERER_LINE", graph3d);
            g.FILL = Part<FillPathGenerator>("FILL", graph3d);
            g.DENSE_FILL = Part<FillPathGenerator>("DENSE_FILL", graph3d);
            // The two dot parts are plain objects with no component added here.
            g.ROUNDED_DOT = Go("ROUNDED_DOT", graph3d);
            g.BOXED_DOT = Go("BOXED_DOT", graph3d);
            // Transform.Find looks up children by name, so these names must match the ones given
            // to Part and Go above. All eight parts end up inactive.
            foreach (string n in new[] { "BOX_LINE", "CYLINDER_LINE", "FLAT_LINE", "RENDERER_LINE", "FILL", "DENSE_FILL", "ROUNDED_DOT", "BOXED_DOT" })
                graph3d.Find(n).gameObject.SetActive(false);
            // The line and fill meshes carry the material that a graph's animation dissolves.
            foreach (string n in new[] { "BOX_LINE", "CYLINDER_LINE", "FLAT_LINE", "FILL", "DENSE_FILL" })
                graph3d.Find(n).gameObject.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
            // The manager holds the wrapper and a CSVReader, and all three sit on the same root
            // object.
            IVE_Graph_Manager gm = graph.AddComponent<IVE_Graph_Manager>();
            gm.Graph = g;
            gm.Reader = graph.AddComponent<CSVReader>();
            Resources.Register("IVE_Graph", graph);

            GameObject bar = Go("IVE_Bar");
            Transform bar3d = Chart<WorldSpaceBarChart>("Bar3D", bar.transform, axis);
            // The bar chart child gets animation and label components on top of the ItemLabels
            // that Chart has already added.
            bar3d.gameObject.AddComponent<BarAnimation>();
            bar3d.gameObject.AddComponent<CategoryLabels>();
            bar3d.gameObject.AddComponent<GroupLabels>();
            IVE_Bar b = bar.AddComponent<IVE_Bar>();
            // The three bar shapes are children of the root, not of Bar3D, and are deactivated
            // just after.
            b.CircleBar = Go("CircleBar", bar.transform);
            b.HardEdgeBar = Go("HardEdgeBar", bar.transform);
            b.SmoothBar = Go("SmoothBar", bar.transform);
            foreach (GameObject p in new[] { b.CircleBar, b.HardEdgeBar, b.SmoothBar }) p.SetActive(false);
            IVE_Bar_Manager bm = bar.AddComponent<IVE_Bar_Manager>();
            bm.Bar = b;
            bm.Reader = bar.AddComponent<CSVReader>();
            Resources.Register("IVE_Bar", bar);

            GameObject pie = Go("IVE_Pie");
            // The pie is not built through Chart, so it has no axes, and its ItemLabels is added
            // here instead.
            Transform pie3d = Go("Pie3D", pie.transform).transform;
            pie3d.gameObject.AddComponent<WorldSpacePieChart>();
            pie3d.gameObject.AddComponent<PieAnimation>();
            pie3d.gameObject.AddComponent<ItemLabels>();
            IVE_Pie pc = pie.AddComponent<IVE_Pie>();
            // FLAT and SMOOTH_EDGE are added to the pie's Prefabs list in this order, each already
            // inactive.
            foreach (string n in new[] { "FLAT", "SMOOTH_EDGE" })
            {
                GameObject p = Go(n, pie.transform);
                p.SetActive(false);
                pc.Prefabs.Add(p);
            }
            IVE_Pie_Manager pm = pie.AddComponent<IVE_Pie_Manager>();
            pm.Pie = pc;
            pm.Reader = pie.AddComponent<CSVReader>();
            Resources.Register("IVE_Pie", pie);
        }

        /// <summary>A chart child with its axes (label prefab and line material set) and item labels.</summary>
        static Transform Chart<T>(string name, Transform parent, Material axis) where T : Component
        {
            GameObject go = Go(name, parent);
            go.AddComponent<T>();
            go.AddComponent<ItemLabels>();
            // The loop runs twice: once for the vertical axis, then once for the horizontal one.
            foreach (AxisBase a in new AxisBase[] { go.AddComponent<VerticalAxis>(), go.AddComponent<HorizontalAxis>() })
            {
                // Each axis gets its own "AxisText" child, so the chart ends up with two children
                // of that name. They are left inactive and serve only as text prefabs.
                Text text = Part<Text>("AxisText", go.transform);
                text.gameObject.AddComponent<Shadow>();
                text.gameObject.SetActive(false);
                // The main and sub divisions of one axis share the same Text prefab and the shared
                // axis material.
                a.MainDivisions.TextPrefab = text;
                a.MainDivisions.Material = axis;
                a.SubDivisions.TextPrefab = text;
                a.SubDivisions.Material = axis;
            }
            // Callers use the returned transform as the parent for their chart-specific parts.
            return go.transform;
        }
    }
}
