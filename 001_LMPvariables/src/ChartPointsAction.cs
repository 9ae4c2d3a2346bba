/*
 * Edits the individual points of an InfoStand chart cluster in the ChartPointsController window.
 * Open validates the current cluster, and SetCluster and InitPointList then build working copies:
 * EditedCluster copies the cluster, and EditedPoint copies the selected point while OriginalPoint
 * stays the list entry. Controller events change only EditedPoint or the point order. On each
 * LateUpdate the subtype is rebuilt from the dropdowns, the point is pushed onto its InfoStand as
 * a live preview, and the title is marked when there are unsaved edits. ApplyChanges writes to the
 * chart's data table and may start Reload, Reset copies the originals back, and the applyingCanges
 * and reloading flags pause LateUpdate and AddPoint.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BelneTec;
using SFB;
using TMPro;
using UnityEngine;
using UnityEngine.UIElements;

public class ChartPointsAction : BaseAction
{
    /// <summary>
    /// Fetched in Start, which also hooks every window event, so nothing here works before Start
    /// has run.
    /// </summary>
    private ChartPointsController controller;

    public override bool MouseOver => controller.MouseOver;
    public override bool GlobalCoordinate => controller.positionVectorController.GlobalCoordinate;

    /// <summary>
    /// Cluster as loaded from the chart data; Reset(true) copies it back over EditedCluster, and
    /// Remove deletes from it as well so a later reset does not bring a removed point back.
    /// </summary>
    private Cluster OriginalCluster;
    /// <summary>
    /// Working copy changed by moves and adds; it is null after SetCluster fails or meets a
    /// non-InfoStand cluster, which stops LateUpdate.
    /// </summary>
    public Cluster EditedCluster { get; protected set; }

    /// <summary>
    /// The selected entry of EditedCluster.Point itself, not a copy, so CopyFrom into it commits
    /// edits into the cluster list.
    /// </summary>
    private StandPoint OriginalPoint;
    /// <summary>
    /// Copy of OriginalPoint that all controls write to; null when the cluster has no points.
    /// </summary>
    public StandPoint EditedPoint { get; protected set; }

    /// <summary>
    /// Set after a point is moved left or right; it makes ApplyChanges rewrite every row of the
    /// cluster and makes Remove look up the row in OriginalCluster order. Only Reset(true),
    /// ApplyChanges and Remove clear it.
    /// </summary>
    private bool MoveLeftRight = false;

    private void Start()
    {
        base.Start();
        controller = UIManager.GetWindowController<ChartPointsController>();
        InitWindowController(controller.WindowController);

        controller.OnOpenFSBtn += OnImageBrowser;
        // Adding runs as a coroutine because it may have to wait for a pending save or reload to
        // finish.
        controller.OnAddPointBtn += () => StartCoroutine(AddPoint());
        controller.OnPointDrop += OnPointDrop;
        controller.OnClusterDrop += OnClusterDrop;

        // Color and score change only the copy; LateUpdate shows them on the stand in the next
        // frame.
        controller.OnDataColorChanged += (Color value) =>
        {
            EditedPoint.Color = value;
        };

        controller.OnValueSlider += (value) =>
        {
            EditedPoint.Score = value;
        };

        controller.OnResetBtn += Reset;
        controller.OnApplyBtn += ApplyChanges;

        // The confirmation dialog calls Remove with the pressed button; nothing is removed before
        // that.
        controller.OnRemoveBtn += () => Engine.window.AttivaMessaggio(WindowType.Richiesta, Remove, $"Vuoi rimuovere il punto {EditedPoint.Title}?");

        controller.OnPositionChanged += Position;

        controller.OnCoordinateButtonClicked += OnCoordinateButtonClicked;

        controller.OnFontSizeSliderChanged += value => EditedPoint.Font.Size = value;
        controller.OnChartSpacingSliderChanged += value => EditedPoint.Font.CharacterSpacing = value;
        controller.OnWorldSpacingSliderChanged += value => EditedPoint.Font.WordSpacing = value;

        // All six style buttons pass their style flag and on/off state to the same FontStyle
        // helper, which edits the copy's font by reference.
        controller.OnFontStyleBBtn += (style, value) => FontStyle(ref EditedPoint.Font, style, value);
        controller.OnFontStyleIBtn += (style, value) => FontStyle(ref EditedPoint.Font, style, value);
        controller.OnFontStyleUBtn += (style, value) => FontStyle(ref EditedPoint.Font, style, value);
        controller.OnFontStyleSCBtn += (style, value) => FontStyle(ref EditedPoint.Font, style, value);
        controller.OnFontStyleABBtn += (style, value) => FontStyle(ref EditedPoint.Font, style, value);
        controller.OnFontStyleABLowerBtn += (style, value) => FontStyle(ref EditedPoint.Font, style, value);

        controller.OnFontPickerChanged += (Color value) => EditedPoint.Font.Color = value;

        // Switching the gradient changes the font's VertexGradient, so the four corner pickers are
        // refreshed from it.
        controller.OnGradientToggleValueChanged += (value) =>
        {
            EditedPoint.Font.EnableGradient(value);
            controller.SetGradient(EditedPoint.Font.VertexGradient);
        };
        controller.OnTopLeftGradientPickerChanged += (Color value) => EditedPoint.Font.VertexGradient.topLeft = value;
        controller.OnTopRightGradientPickerChanged += (Color value) => EditedPoint.Font.VertexGradient.topRight = value;
        controller.OnBottonLeftGradientPickerChanged += (Color value) => EditedPoint.Font.VertexGradient.bottomLeft = value;
        controller.OnBottonRightGradientPickerChanged += (Color value) => EditedPoint.Font.VertexGradient.bottomRight = value;
        controller.OnOutlineToggleValueChanged += (value) => EditedPoint.Font.OutlineOn = value;
        controller.OnOutlinePickerChanged += (Color value) => EditedPoint.Font.OutlineColor = value;
        controller.OnOutlineThicknessSliderChanged += (value) => EditedPoint.Font.OutlineThickness = value;
        controller.OnUnderlayToggleValueChanged += (value) => EditedPoint.Font.UnderlayOn = value;
        controller.OnUnderlayPickerChanged += (Color value) => EditedPoint.Font.UnderlayColor = value;
        controller.OnUnderlaySoftnessSliderChanged += (value) => EditedPoint.Font.UnderlaySoftness = value;
        // A negative index from MoveStand leaves everything unchanged; only an actual move marks
        // the order as changed and reselects the moved point at its new index.
        controller.OnMoveLeftBtn += () =>
        {
            int index = EditedCluster.MoveStand(EditedPoint.Title, true);
            if (index >= 0)
            {
                MoveLeftRight = true;
                InitPointList(index);
            }
        };

        controller.OnMoveRightBtn += () =>
        {
            int index = EditedCluster.MoveStand(EditedPoint.Title, false);
            if (index >= 0)
            {
                MoveLeftRight = true;
                InitPointList(index);
            }
        };
    }

    /// <summary>
    /// SetCluster returns -1 when validation fails (ValidateCluster shows its own message), 0 for a
    /// cluster that is not InfoStand and 1 when the copies are ready; the window opens only on 1.
    /// </summary>
    public override void Open()
    {
        int result = SetCluster(true);
        if (result < 0)
            return;

        if (result == 0)
        {
            Engine.Message("Operazioni applicabili solo a cluster di tipo InfoStand");
            return;
        }

        UIManager.ShowWindow<ChartPointsController>(false);
    }

    /// <summary>
    /// The button path restores both the cluster order and the point.
    /// </summary>
    protected override void Reset() => Reset(true);

    /// <summary>
    /// With false, the cluster order and any pending move are kept, as after selecting another
    /// point or a failed save; true also restores EditedCluster from OriginalCluster and
    /// repositions it.
    /// </summary>
    private void Reset(bool resetMoveLeftRight)
    {
        if (resetMoveLeftRight)
        {
            MoveLeftRight = false;
            EditedCluster.CopyFrom(OriginalCluster);
            EditedCluster.UpdatePosition();
        }

        // With no points there is nothing to load into the controls.
        if (EditedPoint == null)
            return;

        EditedPoint.CopyFrom(OriginalPoint);

        SetSubType(EditedPoint.SubType);

        saveMsg = $"Vuoi salvare le modifiche del punto {EditedPoint?.Title}?";

        // The stand's StandFormat MinValue and MaxValue are passed to InitValue before the
        // controls are filled from EditedPoint.
        InfoStand stand = EditedCluster.GetStand(EditedPoint.Title);

        controller.InitValue(stand.StandFormat.MinValue, stand.StandFormat.MaxValue);
        controller.Initialize(EditedPoint);
    }

    /// <summary>
    /// Rebuilds the working copies from the chart's current cluster and returns -1, 0 or 1;
    /// EditedCluster is cleared first, so it stays null on -1 and 0.
    /// </summary>
    public int SetCluster(bool showMessage)
    {
        EditedCluster = null;
        (bool valid, ChartData chartData) = ValidateCluster(showMessage);

        if (!valid)
            return -1;

        OriginalCluster = chartData.GetCurrentCluster();

        if (OriginalCluster.Type != DataSetType.InfoStand)
            return 0;

        EditedCluster = new Cluster();
        EditedCluster.CopyFrom(OriginalCluster);

        // The subtype-cluster dropdown has the placeholder '-----' at index 0 and lists only the
        // other InfoStand clusters, leaving out the edited cluster's own name.
        controller.ClusterDrop.choices.Clear();
        controller.ClusterDrop.choices.Add("-----");
        foreach (BelneTec.Cluster c in chartData.Cluster)
        {
            if (c.Type != DataSetType.InfoStand)
                continue;
            if (EditedCluster.Name != c.Name)
                controller.ClusterDrop.choices.Add(c.Name);
        }

        controller.ClusterDrop.index = 0;
        controller.SubTypesDrop.index = 0;

        // Selects the first point and loads it into the controls through Reset(false).
        InitPointList(0);
        return 1;
    }

    /// <summary>
    /// Refills the point dropdown from EditedCluster, selects the entry at selected and loads the
    /// controls through Reset(false).
    /// </summary>
    private void InitPointList(int selected)
    {
        controller.PointDrop.choices.Clear();

        foreach (StandPoint p in EditedCluster.Point)
        {
            controller.PointDrop.choices.Add(p.TitleLine);
        }

        // When the cluster has no points, EditedPoint becomes null and Reset(false) stops before
        // touching the controls.
        if (controller.PointDrop.choices.Count > 0)
        {
            // Callers must pass an index inside the point list; 0 is used after loading or
            // removing, Count - 1 after adding.
            // As in OnPointDrop, the original is the list entry and the edits go to a copy, so
            // ApplyChanges finds the row by the original title and Reset restores from it.
            OriginalPoint = EditedCluster.Point[selected];
            controller.PointDrop.SetValueWithoutNotify(OriginalPoint.TitleLine);
            EditedPoint = new StandPoint();
            EditedPoint.CopyFrom(OriginalPoint);

            SetSubType(EditedPoint.SubType);
        }
        else
            EditedPoint = null;

        Reset(false);
    }

    /// <summary>
    /// Shows a saved subtype in the two dropdowns; an empty cluster name means none, and both
    /// return to the '-----' placeholder.
    /// </summary>
    private void SetSubType(BelneTec.SubType subtype)
    {
        if (subtype.cluster.Length > 0)
        {
            // The cluster is set without notify and the point list is filled by calling
            // OnClusterDrop directly, so the choices exist before subtype.point is selected.
            controller.ClusterDrop.SetValueWithoutNotify(subtype.cluster);
            OnClusterDrop(subtype.cluster);
            controller.SubTypesDrop.value = subtype.point;
        }
        else
        {
            controller.ClusterDrop.index = 0;
            controller.SubTypesDrop.index = 0;
        }
    }

    /// <summary>
    /// Rebuilds the subtype point list for the chosen cluster, always with '-----' first and
    /// selected, so entry n of the list is point n - 1 of that cluster; LateUpdate relies on this
    /// offset.
    /// </summary>
    private void OnClusterDrop(string name)
    {
        controller.SubTypesDrop.choices.Clear();
        controller.SubTypesDrop.choices.Add("-----");
        controller.SubTypesDrop.index = 0;

        (bool valid, ChartData chartData) = ValidateCluster(false);

        if (!valid)
            return;

        // When GetClusterFromName finds nothing, only the placeholder remains.
        Cluster subCluster = chartData.GetClusterFromName(name);
        if (subCluster == null)
            return;

        foreach (StandPoint sp in subCluster.Point)
        {
            controller.SubTypesDrop.choices.Add(sp.TitleLine);
        }
    }

    /// <summary>
    /// Creates a new point and its InfoStand object and saves it, undoing both when loading or
    /// saving fails.
    /// </summary>
    private IEnumerator AddPoint()
    {
        // Pending edits are offered for saving first, and the wait lets a started save or reload
        // finish before the list changes.
        SaveQuestion(true);

        yield return new WaitWhile(() => applyingCanges || reloading);

        // The title is the current time to the second, so a second add within the same second
        // finds a case-insensitive duplicate and quits without adding.
        StandPoint standPoint = new StandPoint()
        {
            Title = System.DateTime.Now.ToString("dd/MM/yy H:mm:ss")
        };

        if (EditedCluster.Point.Find(x => x.Title.ToUpper() == standPoint.Title.ToUpper()) != null)
            yield break;

        EditedCluster.Point.Add(standPoint);

        // The stand object is loaded from the InfoStand database file under StreamingAssets and
        // placed at the cluster's position with uniform scale.
        IVE_Settings.Item item = new IVE_Settings.Item()
        {
            id = standPoint.Title,
            type = IVE_Settings.ItemType.DATABASE,
            path = Path.Combine(Application.dataPath, "StreamingAssets", "InfoStand", "InfoStand.xml")
        };
        item.place.pos = EditedCluster.Position;
        item.place.scale = EditedCluster.Scale * Vector3.one;
        IVE_Main.IVE_Loader.Load(item, null);

        // No GameObject means the load failed; the point added above is the last entry, so it is
        // removed again.
        if (!item.go)
        {
            EditedCluster.Point.RemoveAt(EditedCluster.Point.Count - 1);
            yield break;
        }

        // The current selection is kept to return to if the save fails.
        int selected = controller.PointDrop.index;

        // The new object is parented to the cluster with identity local rotation and unit local
        // scale before InitChart sets it up for this point.
        InfoStand infoStand = item.go.AddComponent<InfoStand>();
        item.go.transform.SetParent(EditedCluster.Go.transform);
        item.go.transform.localRotation = Quaternion.identity;
        item.go.transform.localScale = Vector3.one;
        EditedCluster.InitChart(infoStand, standPoint, IVE_MainChart.ChartDataManager.GetChartData().Option.LookAtCamera);

        // The new point, last in the list, is selected so ApplyChanges writes it.
        InitPointList(EditedCluster.Point.Count - 1);

        // The save runs without a message, and AddPoint starts a reload itself unless ApplyChanges
        // has already started one for a changed subtype, so only one reload runs.
        if (ApplyChanges(false, out bool reloaded))
        {
            if (!reloaded)
            {
                StartCoroutine(Reload());
            }

            yield break;
        }

        // The save failed, so the stand and point are dropped again and the earlier selection
        // returns.
        InfoStand infoStandToDestroy = EditedCluster.Stands.Find(x => x.Title == EditedPoint.Title);
        EditedCluster.Stands.Remove(infoStandToDestroy);
        EditedCluster.Point.Remove(EditedPoint);
        GameObject.Destroy(infoStandToDestroy.gameObject);

        InitPointList(selected);
    }

    /// <summary>
    /// Lets the user pick one image for the point; the panel opens in the folder of the current
    /// link, or in the working directory when there is none.
    /// </summary>
    private void OnImageBrowser()
    {
        string path = EditedPoint.FromLink();

        string dir = path.Length > 0 ? System.IO.Path.GetDirectoryName(path) : System.IO.Directory.GetCurrentDirectory();

        var extensions = new[]
        {
            new ExtensionFilter("Image Files", Constants.ImageExt)
        };

        string[] paths = StandaloneFileBrowser.OpenFilePanel("Choose an image", dir, extensions, false);

        // Cancelling returns no paths and clears the image: the link becomes about:blank, and the
        // stand and the path field get an empty string.
        if (paths.Length > 0)
        {
            EditedPoint.ImageLink = new System.Uri(paths[0]);
            EditedCluster.GetStand(EditedPoint.Title).SetImage(paths[0]);
            controller.SetPathField(paths[0]);
        }
        else
        {
            EditedPoint.ImageLink = new System.Uri("about:blank");
            EditedCluster.GetStand(EditedPoint.Title).SetImage("");
            controller.SetPathField("");
        }
    }

    /// <summary>
    /// Switching points first offers to save the current edits, then copies the chosen entry,
    /// matched by its TitleLine.
    /// </summary>
    private void OnPointDrop(string value)
    {
        SaveQuestion(true);

        OriginalPoint = EditedCluster.Point.Find(x => x.TitleLine == value);
        EditedPoint = new StandPoint();
        EditedPoint.CopyFrom(OriginalPoint);

        SetSubType(EditedPoint.SubType);

        Reset(false);
    }

    /// <summary>
    /// Offset stored when camera-relative entry was turned on; Position adds camera-axis moves to
    /// it.
    /// </summary>
    private Vector3 cameraCoordinateStartPos;
    /// <summary>
    /// Global mode shows the absolute offset; camera mode makes the current offset the origin and
    /// shows zero, so the field then holds a displacement.
    /// </summary>
    private void OnCoordinateButtonClicked(bool global)
    {
        if (global)
        {
            controller.positionVectorController.SetValue(EditedPoint.Offset);
        }
        else
        {
            cameraCoordinateStartPos = EditedPoint.Offset;
            controller.positionVectorController.SetValue(Vector3.zero);
        }
    }

    /// <summary>
    /// In camera mode the values move the point along the main camera's right, up and forward
    /// directions from the stored start; for example, start (1, 0, 0) with the camera's right along
    /// world X and value (2, 0, 0) gives offset (3, 0, 0).
    /// </summary>
    private void Position(Vector3 value)
    {
        if (GlobalCoordinate)
        {
            EditedPoint.Offset = value;
        }
        else
        {
            Vector3 a = cameraCoordinateStartPos +
                        Camera.main.transform.right.normalized * value.x +
                        Camera.main.transform.up.normalized * value.y +
                        Camera.main.transform.forward.normalized * value.z;
            EditedPoint.Offset = a;
        }
    }

    /// <summary>
    /// Dialog callback that deletes the point's row from the data table, then its stand and its
    /// list entries.
    /// </summary>
    private void Remove(WindowButton button, int key, string value)
    {
        if (button == WindowButton.No)
            return;

        // A chart keeps at least one point; for the last one the user is sent to Edit Chart
        // instead.
        if (EditedCluster.Point.Count == 1)
        {
            Engine.Message($"Non e' possibile rimuovere l'unico punto del grafico{System.Environment.NewLine}Eventualmente rimuovere tutto il grafico attraverso la voce di menu 'Edit Chart'");
            Reset(false);
            return;
        }

        ChartData chartData = IVE_MainChart.ChartDataManager.GetChartData();

        string cluster = EditedCluster.Name;
        // The row index is taken from the point's place in the cluster; while a move is unsaved
        // the table rows still follow the original cluster's order.
        int index = MoveLeftRight
            ? OriginalCluster.Point.FindIndex(x => x.Title == EditedPoint.Title)
            : EditedCluster.Point.FindIndex(x => x.Title == EditedPoint.Title);

        // Utils reports failure through its Error text, not a return value; a non-empty Error
        // leaves the lists and the scene untouched.
        BelneTec.Utils.RemoveInfoStand(chartData.Option.DataTable, cluster, index);

        if (BelneTec.Utils.Error.Length > 0)
        {
            Engine.Message(BelneTec.Utils.Error);
            Reset(false);
            return;
        }

        // The stand and point are removed from both clusters so a later Reset(true) does not
        // restore them.
        InfoStand foundInfoStand = EditedCluster.Stands.Find(x => x.Title == EditedPoint.Title);

        EditedCluster.Stands.Remove(foundInfoStand);
        EditedCluster.Point.Remove(EditedPoint);

        OriginalCluster.Stands.Remove(foundInfoStand);
        OriginalCluster.Point.Remove(EditedPoint);

        GameObject.Destroy(foundInfoStand.gameObject);

        // A point that had a subtype triggers a full reload of the chart.
        if (EditedPoint.SubType.Is())
        {
            StartCoroutine(Reload());
        }

        InitPointList(0);

        // With one point left, no order change can remain, so the move flag is cleared.
        if (EditedCluster.Point.Count == 1)
            MoveLeftRight = false;

        Engine.Message("Rimozione effettuata!");
    }

    /// <summary>
    /// True while a save runs; it pauses LateUpdate and AddPoint, and every return of ApplyChanges
    /// clears it.
    /// </summary>
    bool applyingCanges = false;
    /// <summary>
    /// The button path saves and shows a confirmation message.
    /// </summary>
    protected override void ApplyChanges()
    {
        ApplyChanges(true, out bool _);
    }

    /// <summary>
    /// Writes the edited point to the chart's data table. It returns false on a duplicate title,
    /// where only the title field is put back, or on a save error, where Reset(false) runs;
    /// reloaded tells whether Reload was started.
    /// </summary>
    private bool ApplyChanges(bool showMessage, out bool reloaded)
    {
        reloaded = false;
        applyingCanges = true;
        InfoStand infoStand = EditedCluster.GetStand(EditedPoint.Title);

        // Titles are compared without case, so 'Stand A' and 'STAND A' count as duplicates.
        if (controller.TitleField.text != OriginalPoint.Title)
        {
            if (EditedCluster.Point.Find(x => x.Title.ToUpper() == controller.TitleField.text.ToUpper()) != null)
            {
                Engine.Message("Esiste gia' un punto con il titolo " + controller.TitleField.text);
                controller.TitleField.SetValueWithoutNotify(infoStand.Title);
                applyingCanges = false;
                return false;
            }

            EditedPoint.Title = controller.TitleField.text;
        }
        ChartData chartData = IVE_MainChart.ChartDataManager.GetChartData();

        // After a move, every point is written in the new order; otherwise only the row at the
        // original point's position is saved.
        if (MoveLeftRight)
        {
            BelneTec.Utils.SaveAllInfoStand(chartData.Option.DataTable, EditedCluster.Name, EditedCluster.Point);
            MoveLeftRight = false;
        }
        else
        {
            int index = EditedCluster.Point.FindIndex(x => x.Title == OriginalPoint.Title);
            BelneTec.Utils.SaveInfoStand(chartData.Option.DataTable, EditedCluster.Name, index, EditedPoint);
        }

        if (BelneTec.Utils.Error.Length > 0)
        {
            Engine.Message(BelneTec.Utils.Error);
            Reset(false);
            applyingCanges = false;
            return false;
        }

        // On success the stand and the dropdown entry take the new title, and the choice is
        // replaced in place so the selection stays.
        if (controller.TitleField.text != OriginalPoint.Title)
        {
            infoStand.Title = controller.TitleField.text;
            controller.PointDrop.choices[controller.PointDrop.index] = EditedPoint.TitleLine;
            controller.PointDrop.SetValueWithoutNotify(EditedPoint.TitleLine);
        }

        // With the same subtype the edits are copied into the list entry and become the new
        // baseline; a changed subtype starts Reload, which rebuilds the clusters from the data.
        if (EditedPoint.SubType.Equals(OriginalPoint.SubType))
        {
            OriginalPoint.CopyFrom(EditedPoint);
        }
        else
        {
            reloaded = true;
            StartCoroutine(Reload());
        }

        if (showMessage)
            Engine.Message("Modifiche Effettuate!");
        applyingCanges = false;
        return true;
    }

    /// <summary>
    /// True while Reload runs; it pauses LateUpdate and AddPoint.
    /// </summary>
    bool reloading = false;
    /// <summary>
    /// Reinitializes the chart data, shows the content that was showing before, and rebuilds the
    /// working copies through SetCluster, which reselects the first point.
    /// </summary>
    private IEnumerator Reload()
    {
        reloading = true;
        ChartData chartData = IVE_MainChart.ChartDataManager.GetChartData();

        // The current content's label is kept so FadeObjectsImmediate can show it again after
        // Init.
        string content = chartData.CurrentContent.Label;
        yield return StartCoroutine(IVE_MainChart.ChartDataManager.Init());
        IVE_MainChart.ChartDataManager.FadeObjectsImmediate(content);

        SetCluster(true);

        OriginalPoint.CopyFrom(EditedPoint);

        reloading = false;
    }

    /// <summary>
    /// The window title names the point and the chart, with a (*) prefix while Changes reports
    /// unsaved edits.
    /// </summary>
    private void SetTitle()
    {
        string name = $"Point {EditedPoint.Title} of Chart {EditedCluster.Name}";

        if (Changes())
            name = $"(*){name}";

        controller.WindowController.SetTitleWindow(name);
    }

    /// <summary>
    /// The title field is checked on its own because the typed title reaches EditedPoint.Title only
    /// in ApplyChanges; a pending move also counts as a change.
    /// </summary>
    protected override bool Changes()
    {
        if (EditedPoint == null)
            return false;

        if (controller.TitleField.text != EditedPoint.Title)
            return true;

        if (!EditedPoint.Equals(OriginalPoint))
            return true;

        if (MoveLeftRight)
            return true;

        return false;
    }

    /// <summary>
    /// Pushes subtype, color, score, font and offset onto the point's InfoStand, repositions the
    /// cluster, then calls InstantPlay on the chart manager.
    /// </summary>
    private void UpdateInfoStand()
    {
        InfoStand infoStand = EditedCluster.GetStand(EditedPoint.Title);
        infoStand.SubType = EditedPoint.SubType;
        infoStand.Color = EditedPoint.Color;
        infoStand.ScoreText = EditedPoint.Score.ToString();
        infoStand.SetValue();
        infoStand.Font.CopyFrom(EditedPoint.Font);
        infoStand.UpdateFont();
        infoStand.Offset = EditedPoint.Offset;
        EditedCluster.UpdatePosition();

        IVE_MainChart.ChartDataManager.InstantPlay();
    }

    /// <summary>
    /// Runs each frame while the window may update, rebuilding the subtype from the dropdowns and
    /// refreshing the stand preview and the title.
    /// </summary>
    private void LateUpdate()
    {
        if (!CanUpdate)
            return;

        // Skipped while a save or reload is in progress.
        if (reloading || applyingCanges)
            return;

        // There is nothing to preview when SetCluster produced no InfoStand cluster.
        if (EditedCluster == null || EditedCluster.Type != DataSetType.InfoStand)
            return;

        if (EditedPoint != null)
        {
            // The subtype point index is the dropdown index minus one for '-----': the placeholder
            // gives -1 and the first listed point gives 0.
            int index = IVE_MainChart.ChartDataManager.GetChartData().ClusterIndexFromName(controller.ClusterDrop.value);
            EditedPoint.SubType = new SubType(controller.ClusterDrop.value, controller.SubTypesDrop.value, index, controller.SubTypesDrop.index - 1);

            UpdateInfoStand();

            SetTitle();
        }
    }
}
