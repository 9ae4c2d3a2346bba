/*
 * Builds the chart content of every scene and switches which of it is visible. Init reads each
 * scene's "chart" XML element and data table, then creates graph, bar and pie prefabs and info
 * stands. On each scene change, OnChangeScene selects that scene's ChartData through
 * chartDataIndex, which most other methods read through GetChartData. Content is switched by label
 * in three ways: FadeObjects animates the switch as a coroutine, FadeObjectsByPoint samples it at
 * a given time, and FadeObjectsImmediate jumps to the end state. Each hides the current cluster or
 * carousel and shows the named one, and the label "None" shows nothing. The ScorePlay and
 * InstantPlay methods animate info-stand heights between a minimum value and each stand's value.
 */
using BelneTec;
using IVE_Settings;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.Timeline;

public class ChartDataManager : MonoBehaviour
{

    /// <summary>
    /// Invoked with the new label after a switch ends on "None" or a carousel, and in
    /// FadeObjectsImmediate also after a switch to a cluster. Callers use ?.Invoke because it may
    /// have no handlers.
    /// </summary>
    public delegate void OnFadeCallback(string obj);
    public static OnFadeCallback OnFadeObject;

    public delegate void OnInizializedCallback();
    /// <summary>
    /// Starts with an empty handler, so OnInizialized() can be called without a null check. The
    /// field is static, so every instance shares its subscribers.
    /// </summary>
    public static OnInizializedCallback OnInizialized = new OnInizializedCallback(InizializedCallback);
    /// <summary>
    /// False while Init rebuilds the data. Init sets it true only when it runs to the end, so its
    /// early exits leave it false.
    /// </summary>
    public bool Inizialized { get; protected set; }
    /// <summary>
    /// Static and set in Start; UpdateTextController writes the current scene's 3D text through it.
    /// </summary>
    public static SimpleHelveticaController TextController = null;
    /// <summary>
    /// Holds one entry per scene whose data loaded. A scene whose data table failed is skipped, so
    /// positions here need not match the scene order. Entries are found by Scene.id.
    /// </summary>
    public List<ChartData> ChartData = new List<ChartData>();

    /// <summary>
    /// Label of the empty selection. Content() always lists it last, and switching to it leaves no
    /// cluster or carousel shown.
    /// </summary>
    public const string None = "None";

    /// <summary>
    /// Divisor passed to InfoStand.SetHeight. GetAlive recomputes it before every height update.
    /// </summary>
    float RelativeMaxValue = 100;

    /// <summary>
    /// Index into ChartData for the current scene; -1 when that scene has no entry, so GetChartData
    /// returns null.
    /// </summary>
    private int chartDataIndex = -1;
    Scene CurrentScene;
    /// <summary>
    /// Pairs of scene id and the content label shown when that scene was last left; a scene not yet
    /// left keeps an empty label.
    /// </summary>
    private List<(string id, string enabledLabel)> sceneChartShowed = new List<(string id, string enabledLabel)>();

    static void InizializedCallback() { }

    void Start()
    {
        // Every later scene change runs OnChangeScene, which either switches the current ChartData
        // or rebuilds everything.
        ManagerBase.OnChangeScene += OnChangeScene;
        // Needs a GameObject named "TextController" that carries a SimpleHelveticaController.
        TextController = GameObject.Find("TextController").GetComponent<SimpleHelveticaController>();
    }

    void OnChangeScene(Scene s)
    {
        // Registers each newly seen scene once, with an empty label.
        if (sceneChartShowed.FindIndex(x => x.id == s.id) < 0)
            sceneChartShowed.Add((s.id, ""));

        // The current scene's object is gone, which happens when another environment replaced the
        // scenes. Init rebuilds every ChartData and selects the current scene itself, so the
        // switching steps below are skipped.
        if (CurrentScene != null && CurrentScene.Go == null)
        {
            StartCoroutine(Init());
            return;
        }
        // The same scene object again needs no switch.
        if (CurrentScene == s)
            return;

        // The ChartData here still belongs to the scene being left, because SetCurrentChartData
        // has not yet run, so only that scene's clusters are disabled.
        var chartData = GetChartData();
        chartData?.DisableAll();

        if (CurrentScene != null)
        {
            var i = sceneChartShowed.FindIndex(x => x.id == CurrentScene.id);
            // A scene renamed since it was entered has no entry under its new id yet.
            if (i < 0)
            {
                sceneChartShowed.Add((CurrentScene.id, ""));
                i = sceneChartShowed.Count - 1;
            }
            // Stores the label shown in the scene being left, or an empty label when that scene
            // had no chart data.
            sceneChartShowed[i] = chartData == null ? (CurrentScene.id, "") : (CurrentScene.id, chartData.CurrentContent.Label);
        }

        // Only after this call does GetChartData return the new scene's data, so the menu bar and
        // the OnInizialized listeners below see the new scene.
        SetCurrentChartData(s);
        ActionManager.Instance?.MenuBarAction.OnChartDataManagerInit();
        OnInizialized();
    }

    /// <summary>
    /// Coroutine that rebuilds ChartData for all scenes while the loading indicator shows. Chart
    /// prefabs are created across frames, so a scene change can happen during it.
    /// </summary>
    public IEnumerator Init()
    {
        Engine.ShowLoading(true);
        Inizialized = false;
        foreach (ChartData Cd in ChartData)
        {
            // Lets each old ChartData release its own content before the list is emptied.
            Cd.Clear();
        }
        ChartData.Clear();

        foreach (Scene s in IVE_Main.manager.GetScenes())
        {
            ChartData Gd = new ChartData();
            XElement chartElement = IVE_Main.manager.GetSceneElement(s.id).Element("chart");
            Gd.Option.SetFromElement(chartElement);
            // An empty DataTable means the scene has no table, and Gd.Cluster keeps whatever
            // ChartData itself gives it.
            if (Gd.Option.DataTable.Length > 0)
            {
                Gd.Cluster = Utils.Load(Gd.Option.DataTable);
                if (Utils.Error.Length > 0)
                {
                    // A load error shows a message and skips the scene, so it gets no ChartData
                    // entry and SetCurrentChartData finds no index for it.
                    Engine.Message(Utils.Error);
                    continue;
                }
            }
            Gd.Init(s);
            foreach (Cluster c in Gd.Cluster)
            {
                // Info stands are loaded in the same frame. Graph, bar and pie charts are awaited
                // as coroutines because reading the CSV and building the chart take frames.
                switch (c.Type)
                {
                    case DataSetType.InfoStand:
                        LoadInfoStand(c, Gd);
                       break;
                    case DataSetType.Graph: yield return StartCoroutine(InstantiateChart<IVE_Graph>(c)); break;
                    case DataSetType.Bar: yield return StartCoroutine(InstantiateChart<IVE_Bar>(c)); break;
                    case DataSetType.Pie: yield return StartCoroutine(InstantiateChart<IVE_Pie>(c)); break;
                }
                // Another environment opened meanwhile: its scenes get their charts from the Init they start.
                if (s.Go == null) yield break;
                // Runs after the chart is created and parented, so the cluster sets its position
                // once its children exist.
                c.SetPosition();
                //scale out
                yield return StartCoroutine(Scale(c.Go.transform, true, 0));
                if (s.Go == null) yield break;
            }
            // Content is built only after all clusters exist. DisableAll then leaves the scene
            // hidden until some content is shown.
            Gd.InitContent();
            Gd.DisableAll();
            ChartData.Add(Gd);
        }
        // Selection happens once all scenes are built, so GetChartData and the menu bar see the
        // complete list.
        SetCurrentChartData(IVE_Main.manager.GetCurrentScene());
        ActionManager.Instance?.MenuBarAction.OnChartDataManagerInit();
        Inizialized = true;
        OnInizialized();
        Engine.ShowLoading(false);
    }

    /// <summary>
    /// Creates one info-stand object per data point of the cluster, all from the same InfoStand.xml
    /// database.
    /// </summary>
    private void LoadInfoStand(Cluster cluster, ChartData Gd)
    {
        foreach (var standPoint in cluster.Point)
        {
            Item item = new Item
            {
                id = standPoint.Title.Replace(System.Environment.NewLine, " ").Replace('\r', ' ').Replace('\n', ' '),
                type = ItemType.DATABASE,
                path = Path.Combine(Application.dataPath, "StreamingAssets", "InfoStand", "InfoStand.xml")
            };
            // Each stand sits at the cluster position plus its own offset and uses the cluster's
            // scale on all three axes.
            item.place.pos = cluster.Position + standPoint.Offset;
            item.place.scale = cluster.Scale * Vector3.one;
            IVE_Main.IVE_Loader.Load(item);
            // Only a loaded object gets an InfoStand component and is handed to the cluster.
            if (item.go)
            {
                InfoStand infoStand = item.go.AddComponent<InfoStand>();
                if (infoStand)
                {
                    cluster.InitChart(infoStand, standPoint, Gd.Option.LookAtCamera);
                }
            }
        }
    }

    private IEnumerator InstantiateChart<T>(Cluster cluster)
    {
        // The prefab is loaded from a Resources entry named after the chart type, for example
        // "IVE_Bar" for IVE_Bar.
        GameObject BelneTec = GameObject.Instantiate(Resources.Load(typeof(T).Name) as GameObject);
        // Data is filled in before the chart is moved and parented.
        yield return StartCoroutine(LoadData<T>(cluster, BelneTec, true));
        // The cluster went with its scene when another environment opened: so does the chart.
        if (cluster.Go == null) { Destroy(BelneTec); yield break; }
        // Placement is set in world space before parenting, so the cluster's transform does not
        // change the chosen position or rotation.
        BelneTec.transform.SetPositionAndRotation(cluster.Position, Quaternion.Euler(cluster.Rotation));
        BelneTec.transform.SetParent(cluster.Go.transform);
    }

    /// <summary>
    /// Picks the chart manager by the name of T and runs the same order for each type: optionally
    /// read the CSV, apply the categories, create the chart, then push labels and settings from the
    /// cluster. Any other T does nothing. With readCSV false, the reader's loaded data is used
    /// again.
    /// </summary>
    public IEnumerator LoadData<T>(Cluster cluster, GameObject parent, bool readCSV)
    {
        switch (typeof(T).Name)
        {
            case "IVE_Graph":
                {
                    IVE_Graph_Manager graphManager = parent.GetComponentInChildren<IVE_Graph_Manager>();
                    if (readCSV)
                        yield return StartCoroutine(ReadCSV(graphManager.Reader, cluster));
                    // Only graphs use the result of SetCategories. A true result means an abscissa
                    // column holds numbers, which SetAbscissa turned into year-end dates, so the
                    // axis shows the year alone.
                    if (SetCategories(graphManager.Reader, cluster))
                        graphManager.AxisDateFormat = "yyyy";
                    yield return StartCoroutine(graphManager.Create(cluster.Title));
                    graphManager.UpdateClusterIveLabelCategories(cluster);
                    graphManager.SetFromCluster(cluster, false);
                }
                break;
            case "IVE_Bar":
                {
                    IVE_Bar_Manager barManager = parent.GetComponentInChildren<IVE_Bar_Manager>();
                    if (readCSV)
                        yield return StartCoroutine(ReadCSV(barManager.Reader, cluster));
                    SetCategories(barManager.Reader, cluster);
                    yield return StartCoroutine(barManager.Create(cluster.Title));
                    barManager.UpdateClusterIveLabelCategories(cluster);
                    barManager.SetFromCluster(cluster, false);
                }
                break;
            case "IVE_Pie":
                {
                    IVE_Pie_Manager pieManager = parent.GetComponentInChildren<IVE_Pie_Manager>();
                    if (readCSV)
                        yield return StartCoroutine(ReadCSV(pieManager.Reader, cluster));
                    SetCategories(pieManager.Reader, cluster);
                    yield return StartCoroutine(pieManager.Create(cluster.Title));
                    pieManager.UpdateClusterIveLabelCategories(cluster);
                    pieManager.SetFromCluster(cluster, false);
                }
                break;
            default: break;
        }
    }

    /// <summary>
    /// The column whose legend category is marked abscissa becomes the reader's x header. With none
    /// marked, the header is empty.
    /// </summary>
    private IEnumerator ReadCSV(CSVReader reader, Cluster cluster)
    {
        Category category = cluster.LegendCategories.Find(x => x.abscissa);
        if (category == null)
            reader.AbscissaHeader = "";
        else
            reader.AbscissaHeader = category.Header;
        // RowStep comes from the cluster before the download starts, so the reader applies it
        // while parsing.
        reader.RowStep = cluster.RowStep;
        // Waits until the reader has fetched and parsed the data at the cluster's link.
        yield return StartCoroutine(reader.DataFromUrl(cluster.FromLink()));
    }

    /// <summary>
    /// Copies the cluster's legend settings onto the CSV columns with matching headers and computes
    /// each shown column's share of every row. Returns true if a copied category made an abscissa
    /// column that holds numbers.
    /// </summary>
    private bool SetCategories(CSVReader reader, Cluster cluster)
    {
        cluster.EnableTitle(false);
        foreach (var column in reader.Current.Columns)
        {
            // Every column starts hidden and not abscissa, so only columns named in the legend are
            // shown.
            column.Category.abscissa = false;
            column.Category.show = false;
        }

        bool ret = false;
        //show, color and type from ChartData.Cluster.LegendCategories to CsvReader.Current.Columns categories
        foreach (var category in cluster.LegendCategories)
        {
            var column = reader.Current.Columns.Find(x => x.Header == category.Header);
            if (column != null)
            {
                // Each column gets a deep copy, so later changes to the column leave the cluster's
                // legend unchanged.
                column.Category = category.DeepCopy();
                if (SetAbscissa(column))
                    ret = true;
            }
        }
        // Without an x column there are no rows to total, so no percentages are computed.
        if (reader.xColumn < 0)
            return ret;
        CsvColumn abscissa = reader.Current.Columns[reader.xColumn];
        //compute sum of numerical types
        List<float> sum = new List<float>();
        // One sum per abscissa row, all starting at zero.
        sum.AddRange(new float[abscissa.time.Count]);
        for (int i = 0; i < abscissa.time.Count; i++)
        {
            foreach (var column in reader.Current.Columns)
            {
                // Overall columns are left out of the total, since each already stands for the
                // whole.
                if (column.Category.show && !column.Category.overall && column.numeric.Count > i)
                    sum[i] += column.numeric[i];
            }
        }

        //compute percentage
        foreach (var column in reader.Current.Columns)
        {
            if (column.Category.show)
            {
                //init percentage
                column.percentage = new List<float>();
                // Rows past a column's numeric count keep a percentage of 0 from this zero fill.
                column.percentage.AddRange(new float[abscissa.time.Count]);
                for (int i = 0; i < column.numeric.Count && i < abscissa.time.Count; i++)
                {
                    // Example row: shown columns A=30 and B=10, and an overall column C=40. The
                    // sum is 40, so A gets 75, B gets 25 and C gets 100. A row whose sum is 0
                    // marks every non-overall column with -1.
                    if (column.Category.overall)
                        column.percentage[i] = 100;
                    else if (sum[i] > 0)
                        column.percentage[i] = column.numeric[i] * 100 / sum[i];
                    else
                        column.percentage[i] = -1;
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Turns an abscissa column into a time column. If it has numbers but no times, each number is
    /// read as a year, so 2015.0 becomes 31 December 2015.
    /// </summary>
    private bool SetAbscissa(CsvColumn col)
    {
        if (col.Category.abscissa)
        {
            col.Type = CsvColumnType.TIME;
            if (col.numeric.Count > 0)
            {
                if (col.time.Count == 0)
                {
                    for (int i = 0; i < col.numeric.Count; i++)
                    {
                        try
                        {
                            // The number is cast to int, so fractions are cut off. DateTime throws
                            // for years outside 1 to 9999, and the empty catch drops such values,
                            // so time can end up shorter than numeric.
                            DateTime dt = new DateTime((int)col.numeric[i], 12, 31);
                            col.time.Add(dt);
                        }
                        catch { }
                    }
                }
                // Returns true for any abscissa column that has numbers, even when its times were
                // already filled.
                return true;
            }
        }
        return false;
    }

    private void SetCurrentChartData(Scene s)
    {
        // The scene is recorded even when it has no ChartData. In that case chartDataIndex becomes
        // -1 and the 3D text keeps its previous state.
        CurrentScene = s;
        chartDataIndex = ChartData.FindIndex(x => x.Scene.id == CurrentScene.id);
        if (chartDataIndex < 0)
            return;
        UpdateTextController();
    }

    public void UpdateTextController()
    {
        // Reads the current ChartData without a null check. SetCurrentChartData calls this only
        // after finding an index.
        ChartData cd = GetChartData();
        // The text is reassigned only when it changed, but position, rotation and scale are
        // applied on every call.
        if (TextController.SimpleHelvetica.Text != cd.Option.Text3d)
            TextController.Text(cd.Option.Text3d);
        TextController.Position(cd.Option.Text3dPlace.pos);
        TextController.Rotation(cd.Option.Text3dPlace.rot);
        TextController.Scale(cd.Option.Text3dPlace.scale);
    }

    public ChartData GetChartData()
    {
        // The range check also covers a stale index after Init has emptied ChartData.
        if (chartDataIndex < 0 || chartDataIndex >= ChartData.Count)
            return null;
        return ChartData[chartDataIndex];
    }

    public List<Cluster> GetChartCluster()
    {
        if (chartDataIndex < 0 || chartDataIndex >= ChartData.Count)
            return null;
        return ChartData[chartDataIndex].Cluster;
    }

    /// <summary>
    /// When true, zero scale deactivates the object. When false, zero scale leaves the active state
    /// as it is. ResetCluster sets it back to true.
    /// </summary>
    public bool disableOnScaleZero = true;
    private void ResetObjectTransform(Transform t, Vector3 pos, Vector3 scale)
    {
        t.position = pos;
        t.localScale = scale;
        // Either way, a nonzero scale activates the object. The flag only decides whether a zero
        // scale deactivates it.
        if (disableOnScaleZero)
        {
            if (scale == Vector3.zero)
            {
                t.gameObject.SetActive(false);
                return;
            }
            t.gameObject.SetActive(true);
            return;
        }
        if (scale != Vector3.zero)
            t.gameObject.SetActive(true);
    }

    /// <summary>
    /// Shows a band of the current cluster's stands ranked by Value from largest to smallest. The
    /// band's 1-based ranks are the third-last and last space-separated tokens of listValue.
    /// </summary>
    private void SetRisingList(string listValue)
    {
        var Cd = GetChartData();
        var cluster = Cd.GetCurrentCluster();
        List<InfoStand> stands;
        // With a subtype, only that subtype's stands are ranked, and they are hidden first so only
        // the band reappears. Otherwise every stand of the cluster is hidden and ranked.
        if (Cd.CurrentContent.isSubType)
        {
            stands = cluster.EnableSubType(Cd.CurrentContent.SubType);
            foreach (var stand in stands)
                stand.gameObject.SetActive(false);
        }
        else
        {
            cluster.EnableAll(false);
            stands = cluster.Stands;
        }
        // OrderBy is ascending, so Reverse leaves the largest value at index 0.
        stands = stands.OrderBy(o => o.Value).ToList();
        stands.Reverse();
        var minMax = listValue.Split(' ');
        // For a label whose last tokens are "3", "-" and "5", ranks 2 to 4 are shown: the third to
        // fifth largest stands. Both ends of the band are included.
        int rank1 = int.Parse(minMax[minMax.Length - 3]) - 1;
        int rank10 = int.Parse(minMax[minMax.Length - 1]) - 1;
        for (int i = rank1; i <= rank10; i++)
            stands[i].gameObject.SetActive(true);
    }

    /// <summary>
    /// Lists content labels, then carousel names, then "None". CurrentContentIndex,
    /// NextContentIndex and FadeNext all use this same order.
    /// </summary>
    public List<string> Content()
    {
        List<string> contents = new List<string>();
        var Cd = GetChartData();
        if (Cd != null)
        {
            foreach (var content in Cd.Content)
            {
                contents.Add(content.Label);
            }
            foreach (var carousel in Cd.Option.Carousels)
            {
                contents.Add(carousel);
            }
        }
        // "None" is always present, so the list is never empty, even without a current ChartData.
        contents.Add(None);
        return contents;
    }

    public bool IsCarousel()
    {
        var cd = GetChartData();
        if (cd == null)
            return false;
        return cd.Option.Carousels.Contains(cd.CurrentContent.Label);
    }

    /// <summary>
    /// Gives the position of the current content in the Content() list, or -1 when there is no data
    /// or the label is not listed.
    /// </summary>
    public int CurrentContentIndex()
    {
        var cd = GetChartData();
        if (cd == null)
            return -1;
        Content content = cd.CurrentContent;

        // Example: with 3 contents and 2 carousels, "None" is at index 5.
        if (content.Label == None)
            return cd.Content.Count + cd.Option.Carousels.Count;

        // Contents come first, then carousels, as in the list built by Content().
        var index = cd.Content.FindIndex(x => x == content);
        if (index >= 0)
            return index;

        index = cd.Option.Carousels.FindIndex(x => x == content.Label);
        if (index >= 0)
            return index + cd.Content.Count;

        return -1;
    }

    public int NextContentIndex()
    {
        var cd = GetChartData();
        if (cd == null)
            return -1;

        // Indices run over contents first, then carousels, and then "None" as the last slot at
        // Content.Count + Carousels.Count, matching CurrentContentIndex; past that slot the cycle
        // wraps to 0.
        int ci = CurrentContentIndex() + 1;
        // Example: with 3 contents and 2 carousels, current index 5 ("None") gives 6, which wraps
        // to 0. An unknown current label gives -1 + 1 = 0.
        if (ci > cd.Content.Count + cd.Option.Carousels.Count)
            ci = 0;

        return ci;
    }

    /// <summary>
    /// Only graph clusters redraw after a scale change, and only when a graph manager was found.
    /// </summary>
    private void ChartRedraw(Cluster cluster, IVE_Graph_Manager GraphManager)
    {
        if (cluster == null)
            return;

        if (cluster.Type == DataSetType.Graph)
        {
            GraphManager?.Redraw();
        }
    }

    /// <summary>
    /// Both the returned object and the out cluster are null when there is no ChartData or no
    /// current cluster.
    /// </summary>
    private GameObject CurrentClusterGameobject(out Cluster cluster)
    {
        cluster = GetChartData()?.GetCurrentCluster();
        if (cluster == null) return null;
        return cluster.Go;
    }

    /// <summary>
    /// A valid index also becomes the ChartData's current cluster index. For an invalid index the
    /// out value is a new empty Cluster, not null, so callers check the returned object instead.
    /// </summary>
    private GameObject ClusterIndexGameobject(int index, out Cluster cluster)
    {
        cluster = new Cluster();
        var cd = GetChartData();
        // Unlike CurrentClusterGameobject, this reads the ChartData without a null check.
        if (!cd.IsClusterIndex(index))
            return null;

        cd.SetClusterIndex(index);
        cluster = cd.Cluster[index];
        return cluster.Go;
    }

    /// <summary>
    /// Makes the content labelled clusterName current and selects its cluster, or returns null with
    /// nothing changed when no content has that label.
    /// </summary>
    private Cluster SetClusterByName(string clusterName)
    {
        var cd = GetChartData();
        int ci = cd.Content.FindIndex(x => x.Label == clusterName);
        if (ci < 0)
            return null;

        // CurrentContent is set before the cluster lookup, so it stays changed even when no
        // cluster matches and null is returned.
        cd.CurrentContent = cd.Content[ci];

        Cluster ret = null;
        // An exact cluster name shows the whole cluster: rising and the slot extra space are off,
        // the offset is on, and every stand is enabled.
        int i = cd.ClusterIndexFromName(clusterName);
        if (i >= 0)
        {
            cd.SetClusterIndex(i);
            ret = cd.Cluster[i];
            ret.Rising = false;
            ret.Offset = true;
            ret.ExtraSpace = 0;
            ret.EnableAll(true);
            return ret;
        }

        // Otherwise the first cluster whose Name is a prefix of the label is used. For example,
        // cluster "Sales" serves the label "Sales North" and takes rising, the subtype and the
        // extra slot space from the content and options.
        i = cd.Cluster.FindIndex(x => clusterName.StartsWith(x.Name));
        if (i >= 0)
        {
            cd.SetClusterIndex(i);
            ret = cd.Cluster[i];
            ret.Rising = cd.CurrentContent.Rising;
            ret.Offset = false;
            ret.ExtraSpace = cd.Option.SlotExtraSpace;
            if (ret.Rising)
                SetRisingList(clusterName);
            else if (cd.CurrentContent.isSubType)
                ret.EnableSubType(cd.CurrentContent.SubType);
        }
        return ret;
    }
    /// <summary>
    /// Snaps the object to its end state: zero scale and inactive when fading out, or active at
    /// unit scale when fading in.
    /// </summary>
    private void ScaleImmediate(Transform scaleTransform, bool fadeOut)
    {
        if (fadeOut)
        {
            scaleTransform.localScale = Vector3.zero;
            if (scaleTransform.gameObject.activeSelf)
                scaleTransform.gameObject.SetActive(false);
        }
        else
        {
            if (!scaleTransform.gameObject.activeSelf)
                scaleTransform.gameObject.SetActive(true);
            scaleTransform.localScale = Vector3.one;
        }
    }
    private void ScaleOutImmediate()
    {
        var go = CurrentClusterGameobject(out Cluster cluster);
        if (go == null)
            return;
        // ResetObjectTransform also returns the cluster to its stored position, and zero scale
        // hides it while disableOnScaleZero is set.
        ResetObjectTransform(go.transform, cluster.Position, Vector3.zero);
    }

    private void ScaleInImmediate(int index)
    {
        var go = ClusterIndexGameobject(index, out Cluster cluster);
        if (go == null)
            return;

        // This also makes the cluster at index current, through ClusterIndexGameobject.
        ResetObjectTransform(go.transform, cluster.Position, Vector3.one);
    }

    /// <summary>
    /// With no transform, the current cluster is hidden. A given transform, such as a carousel's,
    /// is hidden in place.
    /// </summary>
    private void FadeOutImmediate(Transform transform = null)
    {
        if (transform == null)
            ScaleOutImmediate();
        else
            ScaleImmediate(transform, true);

    }

    private void FadeInImmediate(Transform transform = null, Place place = null, int index = -1)
    {
        if (transform == null)
            ScaleInImmediate(index);
        else
        {
            // The object is placed at place.pos, but ScaleImmediate then sets its scale to one, so
            // place.scale does not last.
            ResetObjectTransform(transform, place.pos, place.scale);
            ScaleImmediate(transform, false);
        }
    }

    /// <summary>
    /// Sets the object's scale for a normalized time from 0 to 1. Fading out, time 0.25 gives scale
    /// 0.75 and time 1 hides it. Fading in, time 0.25 gives scale 0.25 and time 0 hides it.
    /// </summary>
    private void ScalePoint(Transform scaleTransform, float time, bool fadeOut)
    {
        var BarManager = scaleTransform.GetComponentInChildren<IVE_Bar_Manager>();
        var GraphManager = scaleTransform.GetComponentInChildren<IVE_Graph_Manager>();
        // Reads the current ChartData without a null check. ChartRedraw uses the cluster only to
        // skip the redraw when it is not a graph.
        Cluster cluster = GetChartData().GetCurrentCluster();
        if (fadeOut)
        {
            scaleTransform.localScale = Vector3.one * (1f - time);
            ChartRedraw(cluster, GraphManager);
            if (time >= 1)
                scaleTransform.gameObject.SetActive(false);
            else
                scaleTransform.gameObject.SetActive(true);
        }
        else
        {
            scaleTransform.localScale = Vector3.one * time;
            ChartRedraw(cluster, GraphManager);
            if (time > 0)
                scaleTransform.gameObject.SetActive(true);
            else
                scaleTransform.gameObject.SetActive(false);
        }
    }
    private void ScaleInPoint(int index, float time)
    {
        var go = ClusterIndexGameobject(index, out Cluster cluster);
        if (go == null)
            return;
        // Starting from the stored position at zero scale, so the scale set next comes only from
        // time.
        ResetObjectTransform(go.transform, cluster.Position, Vector3.zero);

        ScalePoint(go.transform, time, false);
    }

    private void ScaleOutPoint(float time)
    {
        var go = CurrentClusterGameobject(out Cluster cluster);
        if (go == null)
            return;
        // Starting from the stored position at full scale before shrinking by time.
        ResetObjectTransform(go.transform, cluster.Position, Vector3.one);

        ScalePoint(go.transform, time, true);
    }

    /// <summary>
    /// Places the object along a slide for a normalized time. Directions use the current cluster's
    /// axes, or the slid object's own axes when there is no cluster. slideSpace[0] is the
    /// horizontal distance and slideSpace[1] the vertical one.
    /// </summary>
    private void SlidePoint(Transform slideTransform, float time, Vector3 defaultPosition, bool slideOut, FadeEffect fx, float[] slideSpace)
    {
        Cluster cluster = GetChartData().GetCurrentCluster();
        Transform chart = cluster == null ? slideTransform : cluster.Go.transform;

        Vector3 target = Vector3.zero;
        // The sign flips for sliding in, so the object enters from the opposite side. A slide-out
        // to the right ends right of its position, while a slide-in to the right starts at its
        // left.
        int i = slideOut ? 1 : -1;
        switch (fx)
        {
            case FadeEffect.SLIDE_RIGHT: target = slideSpace[0] * i * chart.right; break;
            case FadeEffect.SLIDE_LEFT: target = slideSpace[0] * -i * chart.right; break;
            case FadeEffect.SLIDE_UP: target = slideSpace[1] * i * chart.up; break;
            case FadeEffect.SLIDE_DOWN: target = slideSpace[1] * -i * chart.up; break;
        }
        if (slideOut)
        {
            ResetObjectTransform(slideTransform, defaultPosition, Vector3.one);
            // Example: SLIDE_UP with slideSpace {2, 3} at time 0.5 puts the object 1.5 units above
            // its position. At time 1 it is 3 units above and inactive.
            slideTransform.position = defaultPosition + time * target;
            if (time >= 1f)
                slideTransform.gameObject.SetActive(false);
            else
                slideTransform.gameObject.SetActive(true);
        }
        else
        {
            ResetObjectTransform(slideTransform, defaultPosition + target, Vector3.one);

            // Sliding in moves from the offset position at time 0 back to defaultPosition at time
            // 1.
            slideTransform.position = defaultPosition + (1f - time) * target;
            if (time > 0f)
                slideTransform.gameObject.SetActive(true);
            else
                slideTransform.gameObject.SetActive(false);
        }
    }

    private void SlideInPoint(int index, float time, FadeEffect fx, float[] slideSpace)
    {
        var go = ClusterIndexGameobject(index, out Cluster cluster);
        if (go == null)
            return;

        // The cluster's stored position is where the slide ends, so sliding in finishes exactly
        // there.
        SlidePoint(go.transform, time, cluster.Position, false, fx, slideSpace);
    }

    private void SlideOutPoint(float time, FadeEffect fx, float[] slideSpace)
    {
        var go = CurrentClusterGameobject(out Cluster cluster);
        if (go == null)
            return;

        SlidePoint(go.transform, time, cluster.Position, true, fx, slideSpace);
    }

    /// <summary>
    /// Timeline counterpart of FadeIn. With no transform, it shows the cluster at index. With a
    /// transform, it shows that object at the given place.
    /// </summary>
    private void FadeInPoint(float time, float[] slideSpace, FadeEffect fx = FadeEffect.SCALE, Transform transform = null, Place place = null, int index = -1)
    {
        if (transform == null)
        {
            if (fx == FadeEffect.SCALE)
                ScaleInPoint(index, time);
            else
                SlideInPoint(index, time, fx, slideSpace);

        }
        else
        {
            if (fx == FadeEffect.SCALE)
            {
                // The place is applied first, which activates the object unless place.scale is
                // zero. The scale is then overwritten by time, so only the position of the place
                // lasts.
                ResetObjectTransform(transform, place.pos, place.scale);
                if (time > 0f)
                    transform.localScale = Vector3.one * time;
                else
                    transform.gameObject.SetActive(false);
            }
            else
            {
                SlidePoint(transform, time, place.pos, false, fx, slideSpace);
            }
        }
    }

    private void FadeOutPoint(float time, float[] slideSpace, FadeEffect fx = FadeEffect.SCALE, Transform transform = null, Place place = null, int index = -1)
    {
        if (transform == null)
        {
            if (fx == FadeEffect.SCALE)
                ScaleOutPoint(time);
            else
                SlideOutPoint(time, fx, slideSpace);
        }
        else
        {

            if (fx == FadeEffect.SCALE)
            {
                // Below time 1 the scale shrinks to 1 - time. At 1 the object is deactivated.
                ResetObjectTransform(transform, place.pos, place.scale);
                if (time < 1f)
                    transform.localScale = Vector3.one * (1f - time);
                else
                    transform.gameObject.SetActive(false);
            }
            else
            {
                SlidePoint(transform, time, place.pos, true, fx, slideSpace);
            }
        }
    }

    /// <summary>
    /// Coroutine scaling between zero and one over duration seconds, where 0 snaps at once. Nothing
    /// happens without a current ChartData, even when the transform is a carousel.
    /// </summary>
    private IEnumerator Scale(Transform scaleTransform, bool fadeOut = true, float duration = 0f)
    {
        ChartData Cd = GetChartData();
        if (Cd == null)
            yield break;

        var BarManager = scaleTransform.GetComponentInChildren<IVE_Bar_Manager>();
        var GraphManager = scaleTransform.GetComponentInChildren<IVE_Graph_Manager>();
        Cluster cluster = Cd.GetCurrentCluster();
        if (fadeOut)
        {
            if (duration > 0f)
            {
                // Each frame t drops by deltaTime/duration. With duration 0.5 at 60 frames per
                // second the step is about 0.033, so the shrink takes about 30 frames.
                for (float t = 1f; t >= 0; t -= Time.deltaTime / duration)
                {
                    scaleTransform.localScale = Vector3.one * t;
                    yield return null;
                }
            }
            // The end state is set after the loop, because the last loop value of t is rarely
            // exactly 0.
            scaleTransform.gameObject.SetActive(false);
            scaleTransform.localScale = Vector3.zero;
        }
        else
        {
            if (duration > 0f)
            {
                // The object is activated before growing, since a hidden object would not show the
                // animation.
                scaleTransform.localScale = Vector3.one;
                if (!scaleTransform.gameObject.activeSelf)
                    scaleTransform.gameObject.SetActive(true);
                for (float t = 0.0001f; t < 1f; t += Time.deltaTime / duration)
                {
                    scaleTransform.localScale = Vector3.one * t;
                    yield return null;
                    // The graph redraws after each frame's yield, once the new scale has been set.
                    ChartRedraw(cluster, GraphManager);
                }
            }
            scaleTransform.localScale = Vector3.one;
            if (!scaleTransform.gameObject.activeSelf)
                scaleTransform.gameObject.SetActive(true);
            ChartRedraw(cluster, GraphManager);
        }
        // One more frame passes before the coroutine reports completion.
        yield return null;
    }

    private IEnumerator ScaleOut(float duration = 0f)
    {
        var go = CurrentClusterGameobject(out Cluster cluster);
        if (go == null)
            yield break;
        // The cluster returns to its stored position at full scale, so the shrink always starts
        // from full size.
        ResetObjectTransform(go.transform, cluster.Position, Vector3.one);


        yield return StartCoroutine(Scale(go.transform, true, duration));
    }

    private IEnumerator ScaleIn(int index, float duration = 1f)
    {
        var go = ClusterIndexGameobject(index, out Cluster cluster);
        if (go == null)
            yield break;

        // Zero scale here deactivates the cluster while disableOnScaleZero is set. Scale then
        // activates it again as it grows.
        ResetObjectTransform(go.transform, cluster.Position, Vector3.zero);

        yield return StartCoroutine(Scale(go.transform, false, duration));
    }

    /// <summary>
    /// Coroutine form of SlidePoint. It dereferences the current ChartData, so one must exist.
    /// Without slidingSpace, index 0 takes the option's out sliding space and index 1 its in
    /// sliding space, which feed the horizontal and vertical effects respectively.
    /// </summary>
    private IEnumerator Slide(Transform slideTransform, Vector3 defaultPosition, bool slideOut = true, float duration = 0f, FadeEffect fx = FadeEffect.SLIDE_UP, float[] slidingSpace = null)
    {
        ChartData Cd = GetChartData();
        Option option = Cd.Option;
        Cluster cluster = Cd.GetCurrentCluster();
        Transform chart = cluster == null ? slideTransform : cluster.Go.transform;
        if (slidingSpace == null)
            slidingSpace = new float[] { option.EffectOutSlidingSpace, option.EffectInSlidingSpace };

        Vector3 target = Vector3.zero;
        int i = slideOut ? 1 : -1;
        switch (fx)
        {
            case FadeEffect.SLIDE_RIGHT: target = slidingSpace[0] * i * chart.right; break;
            case FadeEffect.SLIDE_LEFT: target = slidingSpace[0] * -i * chart.right; break;
            case FadeEffect.SLIDE_UP: target = slidingSpace[1] * i * chart.up; break;
            case FadeEffect.SLIDE_DOWN: target = slidingSpace[1] * -i * chart.up; break;
        }
        if (slideOut)
        {
            ResetObjectTransform(slideTransform, defaultPosition, Vector3.one);
            if (duration > 0f)
            {
                for (float t = 0; t < 1; t += Time.deltaTime / duration)
                {
                    slideTransform.position = defaultPosition + t * target;
                    yield return null;
                }
            }
            // The end position is set after the loop, and the object is then hidden at its offset
            // position.
            slideTransform.position = defaultPosition + target;
            slideTransform.gameObject.SetActive(false);
        }
        else
        {
            // The object starts active at the offset position and moves back, so t counts down
            // from 1 to 0.
            ResetObjectTransform(slideTransform, defaultPosition + target, Vector3.one);
            slideTransform.gameObject.SetActive(true);
            if (duration > 0f)
            {
                for (float t = 1f; t >= 0; t -= Time.deltaTime / duration)
                {
                    slideTransform.position = defaultPosition + t * target;
                    yield return null;
                }
            }
            // The exact resting position is set after the loop.
            slideTransform.position = defaultPosition;
        }
    }

    private IEnumerator SlideOut(Transform slideTransform, Vector3 defaultPosition, float duration = 0f, FadeEffect fx = FadeEffect.SLIDE_UP, float[] slidingSpace = null)
    {
        // Only this overload checks the transform for null.
        if (slideTransform == null)
            yield break;

        yield return StartCoroutine(Slide(slideTransform, defaultPosition, true, duration, fx, slidingSpace));
    }
    private IEnumerator SlideIn(Transform slideTransform, Vector3 defaultPosition, float duration = 0f, FadeEffect fx = FadeEffect.SLIDE_UP, float[] slidingSpace = null)
    {
        yield return StartCoroutine(Slide(slideTransform, defaultPosition, false, duration, fx, slidingSpace));
    }
    /// <summary>
    /// Slides the current cluster out, using the cluster's stored position as the start.
    /// </summary>
    private IEnumerator SlideOut(float duration = 0f, FadeEffect fx = FadeEffect.SLIDE_UP, float[] slidingSpace = null)
    {
        var go = CurrentClusterGameobject(out Cluster cluster);
        if (go == null)
            yield break;

        yield return StartCoroutine(Slide(go.transform, cluster.Position, true, duration, fx, slidingSpace));

    }

    /// <summary>
    /// The slide-in also makes the cluster at index current.
    /// </summary>
    private IEnumerator SlideIn(int index, float duration = 0f, FadeEffect fx = FadeEffect.SLIDE_UP, float[] slidingSpace = null)
    {
        var go = ClusterIndexGameobject(index, out Cluster cluster);
        if (go == null)
            yield break;

        yield return StartCoroutine(Slide(go.transform, cluster.Position, false, duration, fx, slidingSpace));
    }

    /// <summary>
    /// Hides either the current cluster, when transform is null, or the given object. The object's
    /// place supplies the start of a slide.
    /// </summary>
    private IEnumerator FadeOut(float duration, FadeEffect fx = FadeEffect.SCALE, Transform transform = null, Place place = null, float[] slidingSpace = null)
    {
        if (transform == null)
        {
            if (fx == FadeEffect.SCALE)
                yield return StartCoroutine(ScaleOut(duration));
            else
                yield return StartCoroutine(SlideOut(duration, fx, slidingSpace));

        }
        else
        {
            if (fx == FadeEffect.SCALE)
                yield return StartCoroutine(Scale(transform, true, duration));
            else
                yield return StartCoroutine(SlideOut(transform, place.pos, duration, fx, slidingSpace));
        }
    }

    /// <summary>
    /// The type argument is a cluster index that is passed on to ScaleIn or SlideIn. It is used
    /// only when no transform is given.
    /// </summary>
    private IEnumerator FadeIn(float duration, FadeEffect fx = FadeEffect.SCALE, Transform transform = null, Place place = null, int type = -1, float[] slidingSpace = null)
    {
        if (transform == null)
        {
            if (fx == FadeEffect.SCALE)
                yield return StartCoroutine(ScaleIn(type, duration));
            else
                yield return StartCoroutine(SlideIn(type, duration, fx, slidingSpace));
        }
        else
        {
            if (fx == FadeEffect.SCALE)
            {
                // The place is applied first, so the object grows at place.pos.
                ResetObjectTransform(transform, place.pos, place.scale);
                yield return StartCoroutine(Scale(transform, false, duration));
            }
            else
                yield return StartCoroutine(SlideIn(transform, place.pos, duration, fx, slidingSpace));
        }
    }

    /// <summary>
    /// Uses the durations and effects from the current scene's options.
    /// </summary>
    public IEnumerator FadeObjects(string clusterName)
    {

        ChartData Cd = GetChartData();
        if (Cd == null)
            yield break;
        yield return StartCoroutine(FadeObjects(clusterName, Cd.Option.FadeTimeIn, Cd.Option.FadeTimeOut, Cd.Option.FadeEffectIn, Cd.Option.FadeEffectOut));
    }

    /// <summary>
    /// Coroutine that switches the shown content to clusterName. It first fades out the current
    /// cluster, then the current carousel, one after the other, and then fades in a carousel or a
    /// cluster. For a cluster the new content and its text are set only after the fade-in.
    /// </summary>
    public IEnumerator FadeObjects(string clusterName, float fadeInDuration, float fadeOutDuration, FadeEffect fxIn = FadeEffect.SCALE, FadeEffect fxOut = FadeEffect.SCALE, float[] slidingSpace = null)
    {
        ChartData Cd = GetChartData();
        if (Cd == null)
            yield break;

        // Asking for the content already current shows it again at once, with no fade-out.
        if (Cd.CurrentContent.Label == clusterName)
        {
            SetClusterAndFadeIn(clusterName);
            yield break;
        }

        // The current cluster fades out only when the current content is one of the listed
        // contents, not a carousel or "None".
        if (Cd.Content.Contains(Cd.CurrentContent))
            yield return StartCoroutine(FadeOut(fadeOutDuration, fxOut, null, null, slidingSpace));

        if (Cd.Option.Carousels.Contains(Cd.CurrentContent.Label))
        {
            Carousel carousel = IVE_Main.manager.GetCarouselById(Cd.Scene.id, Cd.CurrentContent.Label);
            if (carousel != null)
            {
                yield return StartCoroutine(FadeOut(fadeOutDuration, fxOut, carousel.go.transform, carousel.GetCurrentConfig().place, slidingSpace));
                // After the fade-out the carousel object is also deactivated.
                carousel.go.SetActive(false);
            }
        }

        if (clusterName == None)
        {
            Cd.CurrentContent = new Content(clusterName, false);
            OnFadeObject?.Invoke(clusterName);
            yield break;
        }

        if (Cd.Option.Carousels.Contains(clusterName))
        {
            Carousel NewCarousel = IVE_Main.manager.GetCarouselById(Cd.Scene.id, clusterName);
            if (NewCarousel != null)
            {
                NewCarousel.go.SetActive(true);
                // The scene records the carousel as active before it fades in.
                IVE_Main.manager.GetCurrentScene().SetCarousel(NewCarousel.id, true);
                yield return StartCoroutine(FadeIn(fadeInDuration, fxIn, NewCarousel.go.transform, NewCarousel.GetCurrentConfig().place, slidingSpace : slidingSpace));
            }
            Cd.CurrentContent = new Content(clusterName, false);
            OnFadeObject?.Invoke(clusterName);
            yield break;
        }

        Cluster cluster = SetClusterByName(clusterName);
        // A name that matches no content stops here. What was shown is already hidden, and no
        // listener is notified.
        if (cluster == null)
            yield break;

        // The cluster updates before its index is read, so the fade-in uses the index that
        // SetClusterByName selected.
        cluster.Update();

        yield return StartCoroutine(FadeIn(fadeInDuration, fxIn, slidingSpace: slidingSpace, type: Cd.ClusterIndex));
        cluster.UpdateText();
    }

    /// <summary>
    /// Shows the state of a switch at pointTime seconds. The first fadeInTime seconds animate the
    /// outgoing content, and the next fadeOutTime seconds animate the incoming one. A negative
    /// pointTime jumps straight to the end state.
    /// </summary>
    public void FadeObjectsByPoint(string clusterName, float pointTime, float fadeInTime, float fadeOutTime, FadeEffect fxIn, FadeEffect fxOut, float[] slidingSpace)
    {
        ChartData Cd = GetChartData();
        if (Cd == null)
            return;

        if (pointTime < 0f)
        {
            FadeObjectsImmediate(clusterName);
            return;
        }
        // Example: fadeInTime 1, fadeOutTime 2. At pointTime 0.5 the old content is half faded
        // out, and the method returns. At pointTime 2 this phase is skipped, the time becomes 1,
        // and the new content is shown at 1/2.
        if (pointTime <= fadeInTime)
        {
            if (Cd.Content.Contains(Cd.CurrentContent))
            {
                if (fadeInTime > 0f)
                    FadeOutPoint(pointTime / fadeInTime, slidingSpace, fxOut);
                else
                    FadeOutImmediate();
            }

            if (Cd.Option.Carousels.Contains(Cd.CurrentContent.Label))
            {
                Carousel carousel = IVE_Main.manager.GetCarouselById(Cd.Scene.id, Cd.CurrentContent.Label);
                if (carousel != null)
                {
                    if (fadeInTime > 0f)
                        FadeOutPoint(pointTime / fadeInTime, slidingSpace, fxOut, carousel.go.transform, carousel.GetCurrentConfig().place);
                    else
                        FadeOutImmediate(carousel.go.transform);
                }
            }
            // At exactly fadeInTime the old content has fully faded and the new one starts at time
            // 0.
            if (pointTime < fadeInTime)
                return;
        }

        if (clusterName == None)
        {
            Cd.CurrentContent = new Content(clusterName, false);
            return;
        }
        // Past the first phase, the object of the current cluster is hidden here before the new
        // content is shown.
        var go = CurrentClusterGameobject(out Cluster cluster);
        if (go)
            go.SetActive(false);
        // From here on, pointTime counts from the start of the second phase.
        pointTime -= fadeInTime;
        if (Cd.Option.Carousels.Contains(clusterName))
        {
            Carousel NewCarousel = IVE_Main.manager.GetCarouselById(Cd.Scene.id, clusterName);
            if (NewCarousel != null)
            {
                NewCarousel.go.SetActive(true);
                IVE_Main.manager.GetCurrentScene().SetCarousel(NewCarousel.id, true);
                if (fadeOutTime > 0f)
                    FadeInPoint(pointTime / fadeOutTime, slidingSpace, fxIn, NewCarousel.go.transform, NewCarousel.GetCurrentConfig().place);
                else
                    FadeInImmediate(NewCarousel.go.transform, NewCarousel.GetCurrentConfig().place);
            }
            // Unlike the coroutine, no OnFadeObject listener is notified on this path.
            Cd.CurrentContent = new Content(clusterName, false);
            return;
        }

        cluster = SetClusterByName(clusterName);
        if (cluster == null)
            return;
        if (fadeOutTime > 0)
            FadeInPoint(pointTime / fadeOutTime, slidingSpace, fxIn, index: Cd.ClusterIndex);
        else
            FadeInImmediate(index: Cd.ClusterIndex);
        cluster.UpdateText();
    }

    /// <summary>
    /// Switches to clusterName with no animation. It hides the current cluster and carousel, then
    /// shows the named content again or anew. Listeners are notified only when the label changes.
    /// </summary>
    public void FadeObjectsImmediate(string clusterName)
    {
        ChartData Cd = GetChartData();
        if (Cd == null)
            return;

        if (Cd.Content.Contains(Cd.CurrentContent))
            FadeOutImmediate();

        if (Cd.Option.Carousels.Contains(Cd.CurrentContent.Label))
        {
            Carousel carousel = IVE_Main.manager.GetCarouselById(Cd.Scene.id, Cd.CurrentContent.Label);
            if (carousel != null)
            {
                FadeOutImmediate(carousel.go.transform);
                carousel.go.SetActive(false);
            }
        }

        // The same label is shown again without notifying listeners, because the content itself
        // does not change.
        if (Cd.CurrentContent.Label == clusterName)
        {
            if (clusterName == None)
            {
                Cd.CurrentContent = new Content(clusterName, false);
                return;
            }
            if (Cd.Option.Carousels.Contains(clusterName))
            {
                Carousel carousel = IVE_Main.manager.GetCarouselById(Cd.Scene.id, clusterName);
                // This path looks up the carousel without a null check and does not register it
                // with the scene.
                FadeInImmediate(carousel.go.transform, carousel.GetCurrentConfig().place);
                return;
            }
            SetClusterAndFadeIn(clusterName);
            return;
        }

        if (clusterName == None)
        {
            Cd.CurrentContent = new Content(clusterName, false);
            OnFadeObject?.Invoke(clusterName);
            return;
        }

        if (Cd.Option.Carousels.Contains(clusterName))
        {
            Carousel NewCarousel = IVE_Main.manager.GetCarouselById(Cd.Scene.id, clusterName);
            if (NewCarousel != null)
            {
                NewCarousel.go.SetActive(true);
                IVE_Main.manager.GetCurrentScene().SetCarousel(NewCarousel.id, true);
                FadeInImmediate(NewCarousel.go.transform, NewCarousel.GetCurrentConfig().place);
            }
            Cd.CurrentContent = new Content(clusterName, false);
            OnFadeObject?.Invoke(clusterName);
            return;
        }

        // The cluster is selected and shown at once. If no content has this label,
        // SetClusterAndFadeIn shows nothing, but listeners are still notified.
        SetClusterAndFadeIn(clusterName);
        OnFadeObject?.Invoke(clusterName);
    }

    public void ResetCluster()
    {
        ResetCluster(GetChartData());
    }

    /// <summary>
    /// Restores hiding at zero scale, deactivates every cluster of Cd, and then shows Cd's current
    /// content again at once. A null Cd only restores the flag.
    /// </summary>
    public void ResetCluster(ChartData Cd)
    {
        disableOnScaleZero = true;
        if (Cd == null)
            return;
        foreach (Cluster cluster in Cd.Cluster)
        {
            cluster.Go.SetActive(false);
        }
        FadeObjectsImmediate(Cd.CurrentContent.Label);
    }

    /// <summary>
    /// Hides every carousel of the current scene, shows the current content again at once, and then
    /// calls Rotate on the ChartData.
    /// </summary>
    public void ResetFading(BelneTec.FadeEffect fxOut = FadeEffect.SCALE)
    {
        ChartData Cd = GetChartData();
        if (Cd == null)
            return;

        foreach (string carousel in Cd.Option.Carousels)
        {
            Carousel NewCarousel = IVE_Main.manager.GetCarouselById(Cd.Scene?.id, carousel);
            if (NewCarousel != null)
            {
                FadeOutImmediate(NewCarousel.go.transform);
                NewCarousel.go.SetActive(false);
            }
        }

        FadeObjectsImmediate(Cd.CurrentContent.Label);
        Cd.Rotate();
    }

    /// <summary>
    /// Handle of the running FadeNext switch; non-null while one is running.
    /// </summary>
    Coroutine FadeNextCoroutine = null;
    public IEnumerator FadeNext()
    {
        // A call made while another switch runs is ignored, so switches never overlap.
        if (FadeNextCoroutine != null)
            yield break;
        int ci = NextContentIndex();
        if (ci < 0)
            yield break;

        // The handle is stored and then awaited, so FadeNextCoroutine stays set until the fade
        // ends.
        yield return FadeNextCoroutine = StartCoroutine(FadeObjects(Content()[ci]));

        // The menu bar shows the label from the same Content() order as the index.
        ActionManager.Instance.MenuBarAction.ShowCluster(Content()[ci]);
        FadeNextCoroutine = null;
    }

    /// <summary>
    /// Selects the cluster by content label and shows it at once, with its data and text updated.
    /// </summary>
    private void SetClusterAndFadeIn(string name)
    {
        Cluster c = SetClusterByName(name);
        if (c == null)
            return;
        c.Update();
        FadeInImmediate(null, null, GetChartData().ClusterIndex);
        c.UpdateText();
    }

    /// <summary>
    /// Resets every stand of every cluster in the current ChartData. This reads the ChartData
    /// without a null check.
    /// </summary>
    public void Reset()
    {
        foreach (Cluster cluster in GetChartData().Cluster)
        {
            foreach (InfoStand stand in cluster.Stands)
            {
                stand.Reset();
            }
        }
    }

    /// <summary>
    /// Returns the current stands and sets RelativeMaxValue as a side effect. It is 100 with no
    /// stands, otherwise the first stand's MaxValue. With a relative format it becomes the largest
    /// of MinValue and all stand values.
    /// </summary>
    private List<InfoStand> GetAlive()
    {
        RelativeMaxValue = 100;
        List<InfoStand> stands = new List<InfoStand>();
        ChartData Cd = GetChartData();
        if (Cd == null)
            return stands;

        stands = Cd.GetCurrentStands();

        if (stands.Count == 0)
            return stands;

        // The format of the first stand applies to all of them.
        RelativeMaxValue = stands[0].StandFormat.MaxValue;
        if (stands[0].StandFormat.Relative)
        {
            RelativeMaxValue = stands[0].StandFormat.MinValue;
            foreach (InfoStand s in stands)
            {
                // Example: MinValue 0 and values 12, 40 and 25 give 40, so the tallest stand
                // reaches full height.
                RelativeMaxValue = Mathf.Max(RelativeMaxValue, s.Value);
            }
        }
        return stands;
    }

    public void InstantPlay()
    {
        List<InfoStand> stands = GetAlive();
        if (stands.Count == 0)
            return;
        foreach (InfoStand stand in stands)
        {
            // Sets every stand to its final height at once.
            stand.SetHeight(stand.Value, RelativeMaxValue);
        }
    }

    public void InstantPlay(float time)
    {
        List<InfoStand> stands = GetAlive();
        if (stands.Count == 0)
            return;

        float MinValue = stands[0].StandFormat.MinValue;

        foreach (InfoStand stand in stands)
        {
            // Interpolates from MinValue at time 0 to the stand's value at time 1. For example,
            // MinValue 0, value 40 and time 0.25 give 10.
            stand.SetHeight(time * stand.Value + (1f - time) * MinValue, RelativeMaxValue);
        }
    }

    /// <summary>
    /// Enumerator of the running height animation. Stop uses it, and ScorePlay clears it when
    /// finished.
    /// </summary>
    IEnumerator scorePlay;
    public IEnumerator Play(float duration)
    {
        // Any running animation stops first, so two never move the same stands.
        Stop();
        scorePlay = ScorePlay(duration);
        StartCoroutine(scorePlay);
        // Play returns at once. Awaiting it does not wait for the animation, which runs as its own
        // coroutine.
        yield break;
    }

    public void Stop()
    {
        if (scorePlay != null)
            StopCoroutine(scorePlay);
    }

    private IEnumerator ScorePlay(float duration)
    {
        List<InfoStand> stands = GetAlive();
        if (stands.Count == 0)
        {
            scorePlay = null;
            yield break;
        }
        float MinValue = stands[0].StandFormat.MinValue;

        if (duration > 0f)
        {
            // The same interpolation as InstantPlay(time), with t rising by deltaTime/duration
            // each frame. A duration of 0 skips straight to the final heights.
            for (float t = 0; t < 1f; t += Time.deltaTime / duration)
            {
                foreach (InfoStand stand in stands)
                {
                    stand.SetHeight(t * stand.Value + (1f - t) * MinValue, RelativeMaxValue);
                }
                yield return null;
            }
        }
        foreach (InfoStand stand in stands)
        {
            stand.SetHeight(stand.Value, RelativeMaxValue);
        }
        scorePlay = null;
    }

    public void Simulate()
    {
        // The null check uses the instance reached through IVE_MainChart.ChartDataManager, but the
        // stands are read from this instance.
        ChartData Cd = IVE_MainChart.ChartDataManager.GetChartData();
        if (Cd == null)
            return;
        List<InfoStand> stands = GetChartData().GetCurrentStands();
        if (stands.Count == 0)
            return;

        // For percentage stands, random scores summing to 100 are drawn. Each stand draws from 0
        // to twice its fair share of what remains, and the last stand takes the remainder.
        if (stands[0].StandFormat.Percentage)
        {
            float r = 100f;
            float max = r / stands.Count;
            int i = 0;
            for (; i < stands.Count - 1; i++)
            {
                stands[i].Reset();
                // With at least two stands left, the upper bound 2r/(n-i) is at most r. So r never
                // goes negative, and the last stand's score is at least 0.
                max = r / (stands.Count - i);
                stands[i].Score = UnityEngine.Random.Range(0, max * 2);
                r -= stands[i].Score;
            }
            stands[stands.Count - 1].Score = r;
        }
        else
        {
            foreach (InfoStand stand in stands)
            {
                stand.Reset();
                // Other stands get a uniform random score between their format's MinValue and
                // MaxValue.
                stand.Score = UnityEngine.Random.Range(stand.StandFormat.MinValue, stand.StandFormat.MaxValue);
            }
        }
        // The new scores are then animated over the option's AnimationTime.
        StartCoroutine(Play(Cd.Option.AnimationTime));
    }
}
