/*
 * Adds chart data tables and registers scene carousels with the chart settings, all from one
 * window. The add button picks a coroutine by the type dropdown: a DataSetType name creates a
 * named cluster in the chart data table, while "Carousel" adds the selected carousel id to the
 * chart options. Remove acts only on carousels. Both paths show a wait text on Engine.canvas,
 * yield a frame so it can draw, and reload chart data through ChartDataManager.Init. Carousel
 * changes are written into the current scene's xml and saved through the manager.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using BelneTec;
using UnityEngine;


public class ChartAddAction : BaseAction
{
    private ChartAddController controller;

    public override bool MouseOver { get { return controller.MouseOver; }}

    void Start()
    {
        base.Start();
        controller = UIManager.GetWindowController<ChartAddController>();
        InitWindowController(controller.WindowController);
        controller.OnAddChartBtn += () =>
        {
            if (controller.ChartTypeDrop.value == "Carousel")
                StartCoroutine(AddCarousel());
            else
                StartCoroutine(AddDataTable());
        };
        controller.OnRemoveChartBtn += RemoveCarousel;
        // A scene change refills the carousel dropdown, so it always lists the current scene.
        IVE_Settings.ManagerBase.OnChangeScene += OnChangeScene;
    }

    public override void Open()
    {
        InitList();
        UIManager.ShowAndInitializeWindow<ChartAddController, bool>(false);
    }

    void InitList()
    {
        // Offers every DataSetType name plus "Carousel", and selects InfoStand without raising a
        // change event.
        List<string> l = System.Enum.GetNames(typeof(DataSetType)).ToList();
        l.Add("Carousel");
        controller.ChartTypeDrop.choices.Clear();
        foreach (string n in l)
            controller.ChartTypeDrop.choices.Add(n);

        controller.ChartTypeDrop.SetValueWithoutNotify(DataSetType.InfoStand.ToString());

        OnChangeScene(IVE_Main.manager.GetCurrentScene());
    }

    void OnChangeScene(IVE_Settings.Scene s)
    {
        controller.SelectCarouselDrop.choices.Clear();
        foreach (var c in s.carouselList)
            controller.SelectCarouselDrop.choices.Add(c.id);
        // The index is set only when the scene has carousels; otherwise the dropdown stays empty.
        if (controller.SelectCarouselDrop.choices.Count > 0)
            controller.SelectCarouselDrop.index = 0;
    }

    IEnumerator AddDataTable()
    {
        Engine.canvas.text = "Operazione in corso ..." + System.Environment.NewLine + "... Attendere prego.";
        // Yielding one frame lets the wait text render before the work.
        yield return null;

        Cluster cluster = new Cluster();
        // The name is trimmed and upper-cased, and the duplicate check upper-cases existing names,
        // so "sales" clashes with "SALES".
        cluster.Name = controller.ChartNameField.value.Trim().ToUpper();
        cluster.Title = controller.ChartTitleField.value.Trim();


        if (cluster.Name.Length == 0)
        {
            Engine.canvas.text = "";
            Engine.Message("Specificare il nome del grafico");
            yield break;
        }

        ChartData data = IVE_MainChart.ChartDataManager.GetChartData();

        if (data != null && data.Cluster.Find(x => x.Name.ToUpper() == cluster.Name) != null)
        {
            Engine.canvas.text = "";
            Engine.Message("Esiste gia' un grafico di nome " + cluster.Name);
            yield break;
        }

        cluster.Type = (DataSetType)System.Enum.Parse(typeof(DataSetType), controller.ChartTypeDrop.value);
        // The new cluster is placed 6 units ahead of the camera, turned to the camera's yaw.
        cluster.Position = Camera.main.transform.position + (Camera.main.transform.forward * 6f);
        cluster.Rotation.y = Camera.main.transform.rotation.eulerAngles.y;


        if (cluster.Type == DataSetType.InfoStand)
        {
            StandPoint s = new StandPoint()
            {
                Title = cluster.Name + " " + controller.ChartTypeDrop.value
            };

            cluster.Point.Add(s);
        }

        // The first cluster creates the table; later ones go through SaveCluster with index -1.
        if (data == null || data.Cluster.Count == 0) Utils.CreateDataTable(cluster);
        else Utils.SaveCluster(data.Option.DataTable, -1, cluster, true);


        // A non-empty Utils.Error marks failure; the wait text is cleared and the error shown.
        if (Utils.Error.Length > 0)
        {
            cluster.Point.Clear();
            Engine.canvas.text = "";
            Engine.Message(Utils.Error);
            yield break;
        }

        yield return StartCoroutine(IVE_MainChart.ChartDataManager.Init());

        ActionManager.Instance.MenuBarAction.ShowCluster(cluster.Name);

        Engine.canvas.text = "";

        Engine.Message("Creato il nuovo grafico " + cluster.Name);
    }

    IEnumerator AddCarousel()
    {
        if (IVE_MainChart.ChartDataManager.GetChartData() == null)
        {
            Engine.Message("Non e' possibile aggiungere un Carousel quando non vi e' alcun grafico nella scena.");
            yield break;
        }
        else
        {
            // SaveCarousel is not awaited, so AddCarousel ends at once.
            StartCoroutine(SaveCarousel(true));
        }
    }

    void RemoveCarousel()
    {
        if (controller.ChartTypeDrop.value != "Carousel") return;
        StartCoroutine(SaveCarousel(false));  
    }

    IEnumerator SaveCarousel(bool adding) 
    {
        ChartData data = IVE_MainChart.ChartDataManager.GetChartData();
        if (data == null) yield break;

        if (adding)
        {
            // Adding refuses a carousel already in the list, and removing refuses one that is not
            // in it.
            if (data.Option.Carousels.Contains(controller.SelectCarouselDrop.value))
            {
                Engine.Message("Esiste gia' un Carousel di nome " + controller.SelectCarouselDrop.value + " nell'elenco dei Chart.");
                yield break;
            }
            data.Option.Carousels.Add(controller.SelectCarouselDrop.value);
        }
        else
        {
            if (!data.Option.Carousels.Contains(controller.SelectCarouselDrop.value))
            {
                Engine.Message("Non esiste un Carousel di nome " + controller.SelectCarouselDrop.value + " nell'elenco dei Chart.");
                yield break;
            }
            data.Option.Carousels.Remove(controller.SelectCarouselDrop.value);
        }

        

        Engine.canvas.text = "Operazione in corso ..." + System.Environment.NewLine + "... Attendere prego.";
        yield return null;

        // Any existing chart element is replaced by the new options. The new element goes right
        // after environment, or first in the scene when there is no environment.
        XElement currentScene = IVE_Main.manager.GetCurrentSceneElement();
        if (currentScene.Element("chart") != null)
            currentScene.Element("chart").Remove();
        XElement env = currentScene.Element("environment");
        if (env != null) env.AddAfterSelf(data.Option.GetElement());
        else currentScene.AddFirst(data.Option.GetElement());

        IVE_Main.manager.Save();
        yield return null;
        yield return StartCoroutine(IVE_MainChart.ChartDataManager.Init());
        if (adding) IVE_MainChart.ChartDataManager.FadeObjectsImmediate(controller.SelectCarouselDrop.value);
        Engine.canvas.text = "";
        if (adding)
            Engine.Message("Aggiunto il Carousel " + controller.SelectCarouselDrop.value + " all'elenco dei Chart");
        else
            Engine.Message("Rimosso il Carousel " + controller.SelectCarouselDrop.value + " dall'elenco dei Chart");
    }   
}
