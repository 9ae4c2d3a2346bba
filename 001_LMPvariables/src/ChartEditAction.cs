/*
 * Runs the chart edit window. Each control event of ChartEditController writes straight into
 * EditedCluster, which is the cluster object held by the chart data, so edits show at once. A
 * separate snapshot taken in SetCluster keeps the last applied state: Reset copies it back, and
 * Changes compares against it to mark the window title. LateUpdate redraws the chart every frame
 * unless changes are being applied. ApplyChangesCoroutine checks a rename, normalizes the data
 * link and saves the cluster, and when the link changed it reloads all chart data and finds the
 * cluster again by name. Removal asks for confirmation, deletes the cluster, reloads, then points
 * the window at whichever cluster is now current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UIElements;
using BelneTec;
using static WindowManager;

public class ChartEditAction : BaseAction
{
    private ChartEditController controller;

    public override bool MouseOver => controller.MouseOver;
    public override bool GlobalCoordinate => controller.positionVectorController.GlobalCoordinate;

    public Cluster EditedCluster { get; protected set; }
    /// <summary>
    /// Snapshot of the last applied state. It is a separate Cluster filled by CopyFrom, so edits to
    /// EditedCluster do not reach it.
    /// </summary>
    private BelneTec.Cluster OriginalCluster;

    private IVE_Pie_Manager PieManager;
    private IVE_Bar_Manager BarManager;
    private IVE_Graph_Manager GraphManager;
    /// <summary>
    /// Set by Reset to the Graph, Bar or Pie manager found under the cluster's GameObject.
    /// ChartUpdate uses it to scale non-graph charts and to style the legend title.
    /// </summary>
    private IVE_AnyChart_Manager BaseManager;

    /// <summary>
    /// True while ApplyChangesCoroutine runs, so LateUpdate stops redrawing while the data may be
    /// saved or reloaded and EditedCluster may be replaced.
    /// </summary>
    bool applyingChanges = false;

    /// <summary>
    /// Data link text as typed in the field. It is normalized and written to the cluster only when
    /// changes are applied.
    /// </summary>
    string DataLink;

    /// <summary>
    /// Cluster position at the moment the user switched to camera coordinates. Camera-relative
    /// offsets from the position field are added to it.
    /// </summary>
    Vector3 cameraCoordinateStartPos;



    void Start()
    {
        base.Start();

        controller = UIManager.GetWindowController<ChartEditController>();
        InitWindowController(controller.WindowController);

        // Names are upper-cased and written back without firing the event again. The duplicate
        // check in ApplyChangesCoroutine relies on edited names being upper-case.
        controller.OnNameFieldChanged += (string value) => { EditedCluster.Name = value.ToUpper(); controller.NameField.SetValueWithoutNotify(EditedCluster.Name); };
        controller.OnTitleFieldChanged += (string value) => EditedCluster.Title = value;
        controller.OnDataLinkFieldChanged += (string value) => DataLink = value;
        controller.OnRowStepSliderChanged += (int value) => EditedCluster.RowStep = value;
        controller.OnMinValueSliderChanged += (float value) => EditedCluster.StandFormat.MinValue = value;
        controller.OnMaxValueSliderChanged += (float value) => EditedCluster.StandFormat.MaxValue = value;
        controller.OnAccuracySliderChanged += (float value) => EditedCluster.StandFormat.Accuracy = (int)value;
        controller.OnRelativeToggleValueChanged += (bool value) => EditedCluster.StandFormat.Relative = value;
        controller.OnPercentageToggleValueChanged += (bool value) => EditedCluster.StandFormat.Percentage = value;

        controller.OnPositionV3ValueChanged += Position;
        controller.OnCoordinateButtonClicked += OnCoordinateButtonClicked;
        controller.OnRotationV3ValueChanged += (Vector3 value) => EditedCluster.Rotation = value;
        controller.OnScaleSliderChanged += (float value) => { EditedCluster.Scale = value; };
        controller.OnStepSliderChanged += (float value) => EditedCluster.StandFormat.Step = value;
        controller.OnEccentricitySliderChanged += (float value) => EditedCluster.StandFormat.Eccentricity = value;
        controller.OnFontSizeSliderChanged += (int value) => EditedCluster.Font.Size = value;
        controller.OnChartSpacingSliderChanged += (int value) => EditedCluster.Font.CharacterSpacing = value;
        controller.OnWorldSpacingSliderChanged += (int value) => EditedCluster.Font.WordSpacing = value;

        // All six style buttons share the same handler; each button passes its own TMP style flag
        // and on/off state.
        controller.OnFontStyleBBtn += (TMPro.FontStyles style, bool value) => FontStyle(ref EditedCluster.Font, style, value);
        controller.OnFontStyleIBtn += (TMPro.FontStyles style, bool value) => FontStyle(ref EditedCluster.Font, style, value);
        controller.OnFontStyleUBtn += (TMPro.FontStyles style, bool value) => FontStyle(ref EditedCluster.Font, style, value);
        controller.OnFontStyleSCBtn += (TMPro.FontStyles style, bool value) => FontStyle(ref EditedCluster.Font, style, value);
        controller.OnFontStyleABBtn += (TMPro.FontStyles style, bool value) => FontStyle(ref EditedCluster.Font, style, value);
        controller.OnFontStyleABLowerBtn += (TMPro.FontStyles style, bool value) => FontStyle(ref EditedCluster.Font, style, value);
        controller.OnFontPickerChanged += (Color value) => EditedCluster.Font.Color = value;

        // After the gradient is toggled, the corner pickers are reloaded from the font's current
        // VertexGradient.
        controller.OnGradientToggleValueChanged += (bool value) => { EditedCluster.Font.EnableGradient(value); controller.SetGradient(EditedCluster.Font.VertexGradient); };
        controller.OnTopLeftGradientPickerChanged += (Color value) => EditedCluster.Font.VertexGradient.topLeft = value;
        controller.OnTopRightGradientPickerChanged += (Color value) => EditedCluster.Font.VertexGradient.topRight = value;
        controller.OnBottonLeftGradientPickerChanged += (Color value) => EditedCluster.Font.VertexGradient.bottomLeft = value;
        controller.OnBottonRightGradientPickerChanged += (Color value) => EditedCluster.Font.VertexGradient.bottomRight = value;

        controller.OnOutlineToggleValueChanged += (bool value) => EditedCluster.Font.OutlineOn = value;
        controller.OnOutlinePickerChanged += (Color value) => EditedCluster.Font.OutlineColor = value;
        controller.OnOutlineThicknessSliderChanged += (float value) => EditedCluster.Font.OutlineThickness = value;

        controller.OnUnderlayToggleValueChanged += (bool value) => EditedCluster.Font.UnderlayOn = value;
        controller.OnUnderlayPickerChanged += (Color value) => EditedCluster.Font.UnderlayColor = value;
        controller.OnUnderlaySoftnessSliderChanged += (float value) => EditedCluster.Font.UnderlaySoftness = value;

        controller.OnApplytBtn += ApplyChanges;
        controller.OnResetBtn += Reset;
        // The confirmation dialog calls Remove with the button the user picked.
        controller.OnRemoveBtn += () => Engine.window.AttivaMessaggio(WindowType.Richiesta, Remove, "Vuoi rimuovere il grafico " + EditedCluster.Name + "?");

    }
    /// <summary>
    /// If validation finds no usable cluster, the window is not shown; passing true lets
    /// ValidateCluster show a message.
    /// </summary>
    public override void Open()
    {
        if (!SetCluster(true))
            return;

        UIManager.ShowWindow<ChartEditController>(false);
    }

    /// <summary>
    /// Copies the snapshot back into the live cluster and reloads the controls. It then fetches the
    /// type-specific manager from the cluster's GameObject and redraws at once rather than waiting
    /// for LateUpdate.
    /// </summary>
    protected override void Reset()
    {
        this.EditedCluster.CopyFrom(this.OriginalCluster);
        controller.Initialize(EditedCluster);

        switch (EditedCluster.Type)
        {
            case DataSetType.Graph:
                GraphManager = EditedCluster.Go.GetComponentInChildren<IVE_Graph_Manager>();
                BaseManager = GraphManager;
                break;
            case DataSetType.Bar:
                BarManager = EditedCluster.Go.GetComponentInChildren<IVE_Bar_Manager>();
                BaseManager = BarManager;
                break;
            case DataSetType.Pie:
                PieManager = EditedCluster.Go.GetComponentInChildren<IVE_Pie_Manager>();
                BaseManager = PieManager;
                break;
        }

        ChartUpdate();
    }

    /// <summary>
    /// Clears both references first, so after a failed validation nothing is being edited and
    /// Changes returns false. Returns whether a cluster is now being edited.
    /// </summary>
    public bool SetCluster(bool showMessage)
    {
        EditedCluster = OriginalCluster = null;

        (bool valid, ChartData data) = ValidateCluster(showMessage);
        if (!valid)
            return false;

        EditedCluster = data.GetCurrentCluster();
        saveMsg = "Vuoi salvare le modifiche del grafico " + EditedCluster.Name + "?";

        OriginalCluster = new Cluster();
        OriginalCluster.CopyFrom(EditedCluster);

        Reset();

        return true;
    }

    protected override void ApplyChanges()
    {
        StartCoroutine(ApplyChangesCoroutine());
    }

    /// <summary>
    /// Runs in order: rename check, sheet rename, link normalization, save, then reload or refresh.
    /// After any failure it shows the message, reverts the edits with Reset, clears applyingChanges
    /// and stops.
    /// </summary>
    IEnumerator ApplyChangesCoroutine()
    {
        applyingChanges = true;

        var data = IVE_MainChart.ChartDataManager.GetChartData();

        if (EditedCluster.Name != OriginalCluster.Name)
        {
            // Skips the cluster with the same GameObject, which is the edited one itself, and
            // upper-cases the other names because edited names are always upper-case.
            var test = data.Cluster.Find((x) => x.Go != EditedCluster.Go && x.Name.ToUpper() == EditedCluster.Name);
            if (test != null)
            {
                Engine.canvas.text = "";
                Engine.Message("Esiste gia' un grafico di nome " + EditedCluster.Name);
                Reset();
                applyingChanges = false;
                yield break;
            }

            // The data table sheet is renamed from the old name to the new one before the cluster
            // is saved.
            Utils.ChangeSheetName(data.Option.DataTable, OriginalCluster.Name, EditedCluster.Name);
            if (Utils.Error.Length > 0)
            {
                Engine.Message(Utils.Error);
                Reset();
                applyingChanges = false;
                yield break;
            }
        }

        EditedCluster.Title = EditedCluster.Title.Trim();

        // Normalize DataLink
        if (DataLink != null && DataLink.Length > 0)
        {
            // Text that is not an absolute http or https URI is treated as a file path and made
            // absolute against the current directory, e.g. "data.xlsx" becomes a full path.
            if (!Uri.TryCreate(DataLink, UriKind.Absolute, out Uri uriResult) || (uriResult.Scheme != Uri.UriSchemeHttp && uriResult.Scheme != Uri.UriSchemeHttps))
                DataLink = Path.GetFullPath(DataLink);
        }
        else DataLink = "";

        var reinit = false;
        // Only a link different from the one FromLink returns for the cluster triggers a reload.
        // An empty link is stored as about:blank.
        if (EditedCluster.FromLink() != DataLink)
        {
            if (DataLink == null || DataLink.Length == 0)
                EditedCluster.DataLink = new System.Uri("about:blank");
            else
                EditedCluster.DataLink = new System.Uri(DataLink);

            reinit = true;
        }

        // Writes the edited cluster into the data table at the current cluster index.
        Utils.SaveCluster(data.Option.DataTable, data.ClusterIndex, EditedCluster, false);
        if (Utils.Error.Length > 0)
        {
            Engine.Message(Utils.Error);
            Reset();
            applyingChanges = false;
            yield break;
        }

        // A reload rebuilds the clusters, so the edited cluster is found again by name. If no
        // cluster matches, both references become null, and the cluster is not shown afterwards.
        if (reinit)
        {
            yield return StartCoroutine(IVE_MainChart.ChartDataManager.Init());

            data = IVE_MainChart.ChartDataManager.GetChartData();
            EditedCluster = data.Cluster.Find((x) => x.Name == EditedCluster.Name);
            if (EditedCluster != null)
                OriginalCluster.CopyFrom(EditedCluster);
            else OriginalCluster = null;
        }
        else
        {
            // A rename without a reload still rebuilds the content and refreshes the menu bar, so
            // the new name appears there.
            if (EditedCluster.Name != OriginalCluster.Name)
            {
                data.InitContent();
                ActionManager.Instance.MenuBarAction.OnChartDataManagerInit();
            }

            OriginalCluster.CopyFrom(EditedCluster);
            // The chart keeps its own copy of the title (the legend's): it takes the edited one.
            EditedCluster.Go.GetComponentInChildren<IVE_AnyChart_Manager>()?.SetFromCluster(EditedCluster, true);
        }

        // EditedCluster is null here if the reload found no cluster with its name.
        if (EditedCluster != null)
            ActionManager.Instance.MenuBarAction.ShowCluster(EditedCluster.Name);
        Engine.Message("Modifiche Effettuate!");
        applyingChanges = false;
    }

    void Remove(WindowButton button, int key, string value)
    {
        if (button == WindowButton.No)
            return;

        StartCoroutine(RemoveCluster());
    }

    /// <summary>
    /// The first yield lets the wait text be drawn for one frame before the removal work begins.
    /// </summary>
    IEnumerator RemoveCluster()
    {
        Engine.canvas.text = "Operazione in corso ..." + Environment.NewLine + "... Attendere prego.";
        yield return null;

        var data = IVE_MainChart.ChartDataManager.GetChartData();

        Utils.RemoveCluster(data.Option.DataTable, EditedCluster);
        if (Utils.Error.Length > 0)
        {
            Engine.canvas.text = "";
            Engine.Message(Utils.Error);
            yield break;
        }

        // Both references are cleared before the reload, so LateUpdate stops redrawing the removed
        // cluster while Init runs.
        EditedCluster = OriginalCluster = null;
        yield return StartCoroutine(IVE_MainChart.ChartDataManager.Init());

        Engine.canvas.text = "";
        Engine.Message("Rimozione effettuata!");

        // Passing false picks the now-current cluster without showing a message when none is
        // valid.
        SetCluster(false);
    }

    /// <summary>
    /// Switching to global shows the absolute position. Switching to camera records the current
    /// position as the origin and zeroes the field, so later values are offsets from it.
    /// </summary>
    void OnCoordinateButtonClicked(bool global)
    {
        if (global)
        {
            controller.positionVectorController.SetValue(EditedCluster.Position);
        }
        else
        {
            cameraCoordinateStartPos = EditedCluster.Position;
            controller.positionVectorController.SetValue(Vector3.zero);
        }
    }

    void Position(Vector3 value)
    {
        if (GlobalCoordinate)
        {
            EditedCluster.Position = value;
        }
        else
        {
            // Offsets follow the camera's axes. With origin (0,0,0) and value (2,0,0), an
            // unrotated camera gives (2,0,0); a camera turned 90° about y has right = (0,0,-1),
            // giving (0,0,-2).
            Vector3 pos = cameraCoordinateStartPos +
                Camera.main.transform.right.normalized * value.x +
                Camera.main.transform.up.normalized * value.y +
                Camera.main.transform.forward.normalized * value.z;
            EditedCluster.Position = pos;
        }
    }

    void SetTitle()
    {
        // E.g. "Chart SALES", or "(*)Chart SALES" while there are unapplied edits.
        string title = EditedCluster.Name.Length > 0 ? "Chart " + EditedCluster.Name : "Chart";
        if (Changes())
            title = "(*)" + title;

        controller.WindowController.SetTitleWindow(title);
    }

    /// <summary>
    /// Relies on Cluster.Equals against the snapshot; with no cluster being edited it reports no
    /// changes.
    /// </summary>
    protected override bool Changes()
    {
        if (EditedCluster == null)
            return false;

        if (!EditedCluster.Equals(OriginalCluster))
            return true;

        return false;
    }

    /// <summary>
    /// Each frame, unless BaseAction's CanUpdate is false or changes are being applied, the chart
    /// is redrawn and the title change mark refreshed.
    /// </summary>
    void LateUpdate()
    {
        if (!CanUpdate)
            return;

        if (!applyingChanges)
        {
            if (EditedCluster != null)
            {
                ChartUpdate();
                SetTitle();
            }
        }
    }

    void ChartUpdate()
    {
        EditedCluster.Update();

        // Graphs skip the scale and legend styling; other types need a manager picked by Reset.
        if (EditedCluster.Type != DataSetType.Graph)
            if (BaseManager)
            {
                BaseManager.transform.localScale = EditedCluster.Scale * Vector3.one;

                Utils.TMPstyle(BaseManager.ChartLegend.Title, EditedCluster.Font);
            }

        IVE_MainChart.ChartDataManager.InstantPlay();
    }

}
