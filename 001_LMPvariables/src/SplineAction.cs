/*
 * Drives a spline-editing window. Start binds it to its window controllers, and Init waits for the
 * main system before finding the cameras, line renderers and toolbar buttons the editor uses. Open
 * rebinds the window and dialog events each time and loads a spline of the current scene. `edited`
 * is the working spline that every handler changes, while `original` holds a copy taken on load or
 * save, so Changes, Reset and the title mark compare against it. Timeline events add, remove and
 * retime points, and the point dialog and the Ctrl-drag in LateUpdate move them, keeping Points,
 * the Bezier spline and the marker objects in step. ApplyChanges writes the spline into the scene
 * XML and saves it; hiding the window clears both splines.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using BezierSolution;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UIElements;
using IVE_Settings;
using Camera = UnityEngine.Camera;
using EventType = IVE_Settings.EventType;

using static WindowManager;

public class SplineAction : BaseAction {
    /// <summary>
    /// Point settings dialog opened from a timeline event; its Cancel restores the point from
    /// editedPoint.
    /// </summary>
    private TimelineDialogController dialogController;

    /// <summary>
    /// Name typed in the timeline name field. Differing from edited.id counts as a change, and
    /// ApplyChanges renames to it only if no spline already has that id.
    /// </summary>
    private string editedNewName = "";

    /// <summary>
    /// Copy taken from edited on load and after each save; Reset copies it back and Changes
    /// compares against it.
    /// </summary>
    public Spline original;

    /// <summary>
    /// Set from currentScene.Splines by id, so edits act on the scene's own spline object, the same
    /// one that is saved and listed.
    /// </summary>
    public Spline edited;

    /// <summary>
    /// Index of the marker being dragged, read from the marker's object name; -1 when nothing is
    /// picked.
    /// </summary>
    private int currentPoint;

    /// <summary>
    /// True while the window is hiding, so ShowBezierCurves only resets visibility; Open sets it
    /// back to false.
    /// </summary>
    private bool disabling = false;

    /// <summary>
    /// Copy of the point opened in the dialog, taken before any dialog edit, so Cancel can put the
    /// old values back.
    /// </summary>
    private Point editedPoint;

    /// <summary>
    /// Preview camera that a camera spline drives while its path is shown; Open copies the main
    /// camera's lens and clear settings onto it.
    /// </summary>
    private Camera SplineCamera;

    /// <summary>
    /// Placed at the camera spline's object during play and drag, so it shows where the filmed view
    /// is.
    /// </summary>
    private GameObject FilmCamera;

    /// <summary>
    /// Marker for the look-at point; shown only in FixedPoint look-at mode, and a Ctrl-drag on it
    /// moves lookAtPoint.
    /// </summary>
    public Transform VirtualTarget;

    private BezierLineRenderer bezierLineRed;

    private BezierLineRenderer bezierLineBlu;

    /// <summary>
    /// One marker per point of the path spline. A raycast hit is checked against this list to tell
    /// that a path point was picked, and UpdateCircleSpline indexes it by point index.
    /// </summary>
    private List<GameObject> bezierPointBlu = new List<GameObject>();

    /// <summary>
    /// Markers of the look-at spline, checked the same way to tell that a look-at point was picked.
    /// </summary>
    private List<GameObject> bezierPointRed = new List<GameObject>();

    /// <summary>
    /// Parent of the path markers; markers are named by their 0-based index, so
    /// Find(index.ToString()) reaches the marker of a point.
    /// </summary>
    Transform bezierBlu;

    Transform bezierRed;

    /// <summary>
    /// Marker or target sphere picked while Ctrl is held; null when nothing is being dragged.
    /// </summary>
    GameObject BezierPointEdited;

    /// <summary>
    /// Set when a path marker is picked. When it and BezierSplineEdited are both null, the picked
    /// object is the target sphere.
    /// </summary>
    Spline IVE_SettingsSplineEdited;

    /// <summary>
    /// Set when a look-at marker is picked; the drag then writes straight into this Bezier spline.
    /// </summary>
    BezierSpline BezierSplineEdited;

    /// <summary>
    /// Last seen position of the dragged marker; a difference from it is what makes the drag write
    /// back into the spline.
    /// </summary>
    public Vector3 lastPointPosition;

    public Quaternion lastPointRotation;

    /// <summary>
    /// Label colour before the picked marker was tinted, restored when Ctrl is released.
    /// </summary>
    Color currentColor;

    TextMeshPro textMeshPro;

    public SplineController controller {
        get;
        protected set;
    }

    public override bool MouseOver {
        get {
            return controller.MouseOver;
        }
    }

    public override bool GlobalCoordinate {
        get {
            return SplineOptionAction.Instance.GlobalCoordinate;
        }
    }

    public Scene currentScene {
        get;
        protected set;
    }

    /// <summary>
    /// base.Start runs first, then Init is started as a coroutine, so the scene objects are found
    /// only after IVE_Main is initialized and Open relies on that having happened. The hide handler
    /// sets disabling before calling ShowBezierCurves(false), so that call only hides things and
    /// gives a camera spline back to the main camera. It then destroys the original's objects and
    /// disposes the controllers, which drops the handlers InitAction added, and leaves both splines
    /// empty.
    /// </summary>
    void Start() {
        base.Start();
        controller = UIManager.GetWindowController<SplineController>();
        InitWindowController(controller.WindowController);
        dialogController = UIManager.GetWindowController<TimelineDialogController>();
        StartCoroutine(Init());
        CloseWindowController.OnHideWindow += delegate {
            disabling = true;
            ShowBezierCurves(false);
            original.Destroy();
            controller.Clear();
            controller.Dispose();
            dialogController.Dispose();
            SplineOptionAction.Instance.Controller.Dispose();
            edited = new Spline();
            original = new Spline();
            editedNewName = "";
        };
    }

    IEnumerator Init() {
        // Everything below reads IVE_Main.SplineObjects, which is usable only once initialization
        // is done.
        yield return new WaitUntil(() => IVE_Main.Initialized);
        original = new Spline();
        edited = new Spline();
        // Children are found by path under SplineObjects; both line renderers start disabled, so
        // no path is drawn until a spline is shown.
        VirtualTarget = IVE_Main.SplineObjects.Find("Sphere");
        SplineCamera = IVE_Main.SplineObjects.Find("SplineCamera").GetComponent<Camera>();
        FilmCamera = IVE_Main.SplineObjects.Find("FilmCamera").gameObject;
        bezierRed = IVE_Main.SplineObjects.Find("BezierLines/Red");
        bezierLineRed = bezierRed.GetComponent<BezierLineRenderer>();
        lineRed = bezierRed.GetComponent<LineRenderer>();
        lineRed.enabled = false;
        bezierBlu = IVE_Main.SplineObjects.Find("BezierLines/Blu");
        bezierLineBlu = bezierBlu.GetComponent<BezierLineRenderer>();
        lineBlu = bezierBlu.GetComponent<LineRenderer>();
        lineBlu.enabled = false;
        // The toolbar's handlers outlive the window's Dispose, so they are added once, as the
        // Timeline window does; pause and stop rewind like there.
        controller.ToolbarController.OnPreviousFrameButton += ToolbarController_OnPreviousFrame;
        controller.ToolbarController.OnNextFrameButton += ToolbarController_OnNextFrame;
        controller.ToolbarController.OnRewindButton += ToolbarController_OnRewind;
        controller.ToolbarController.OnPlayButton += ToolbarController_OnPlay;
        controller.ToolbarController.OnPauseButton += ToolbarController_OnRewind;
        controller.ToolbarController.OnStopButton += ToolbarController_OnRewind;
    }

    void InitAction() {
        // Hide disposes the windows, which drops these handlers, so every Open adds them again.
        // A new spline gets its object, path and duration in the options window, whose Apply adds it.
        controller.OnNewBtn += () => { if (NewSpline()) SplineOptionAction.Instance.Open(SplineOptionAction.Operation.NEW); };
        controller.OnOpenDrop += OnOpenSpline;
        controller.OnSaveBtn += ApplyChanges;
        controller.OnResetBtn += Reset;
        controller.OnClearBtn += Remove;
        controller.OnAddElement += OnAddElement;
        controller.OnElementRemove += OnElementRemove;
        controller.OnElementChanged += OnElementChanged;
        controller.OnEventSettings += OnEventSettings;
        // Both the tracker drag and a click on the timeline ignore the time argument, since
        // OnTrackerMoving reads controller.CurrentTime itself.
        controller.OnTrackerMoving += delegate(float _) { OnTrackerMoving(); };
        controller.OnTimelineContainerClicked += delegate(float _) { OnTrackerMoving(); };
        controller.OnShowSpline += OnShowSplinePath;
        // Only the name is stored here; the spline is renamed when changes are applied.
        controller.OnTimelineNameChanged += name => { editedNewName = name; };
        dialogController.OnApplyButton += DialogController_OnApplyButton;
        dialogController.OnCancelButton += DialogController_OnCancelButton;
        dialogController.OnObjToPointBtn += DialogController_OnObjToPointBtn;
        dialogController.OnPointToCurrentViewBtn += DialogController_OnPointToCurrentViewBtn;
        dialogController.OnPointViewBtn += DialogController_OnPointViewBtn;
        dialogController.OnPointPositionValueChanged += DialogController_OnPointPositionValueChanged;
        dialogController.OnPointRotationValueChanged += DialogController_OnPointRotationValueChanged;
    }

    /// <summary>
    /// Open loads no spline, then OnOpenSpline loads this id with the save question. The dropdown
    /// is set without notifying so OnOpenDrop does not load the spline a second time.
    /// </summary>
    public void Open(string id) {
        Open();
        OnOpenSpline(id);
        controller.OpenDrop.SetValueWithoutNotify(id);
    }

    /// <summary>
    /// Handlers are added here on every open because hiding disposes them. InitSplines("") loads no
    /// spline, and the toolbar stays disabled until InitValues enables it for a loaded spline.
    /// </summary>
    public override void Open() {
        InitAction();
        disabling = false;
        currentScene = IVE_Main.manager.GetCurrentScene();
        SplineCamera.fieldOfView = Camera.main.fieldOfView;
        SplineCamera.nearClipPlane = Camera.main.nearClipPlane;
        SplineCamera.farClipPlane = Camera.main.farClipPlane;
        SplineCamera.clearFlags = Camera.main.clearFlags;
        SplineCamera.backgroundColor = Camera.main.backgroundColor;
        InitSplines("");
        controller.ToolbarController.SetEnabled(false);
        UIManager.ShowWindow<SplineController>(false);
    }

    /// <summary>
    /// Points of a circle spline come from CreateCircle, so the timeline is reinitialized from the
    /// unchanged spline instead. Before the end time, a point is inserted into the segment that
    /// contains start. Example: points at 0, 4 and 10 and start 6 give k = 1, so the new point goes
    /// after point 1. A start equal to a point's time matches no segment and inserts nothing.
    /// </summary>
    void OnAddElement(TrackType trackType, string item, int eventId, float start, float duration) {
        if (edited.pathType == SplinePath.Circle) {
            Engine.Message("Non si puo' aggiungere o eliminare punti ad una spline di tipo circle");
            controller.Initialize(edited);
            return;
        }
        if (start < edited.time) {
            for (int k = 0; k < edited.Points.Count - 1; k++) {
                if (edited.PointTime(k) < start && edited.PointTime(k + 1) > start) {
                    edited.InsertPointAfter(k);
                    break;
                }
            }
        }
        else {
            // At or past the end the user is asked; the box blocks and AddPoint runs as its
            // callback before the UpdateSpline and Initialize below.
            Engine.window.AttivaMessaggio(WindowType.Richiesta, AddPoint, "Vuoi aggiungere un punto coincidente con la vista corrente?");
        }

        UpdateSpline();
        controller.Initialize(edited);
    }

    /// <summary>
    /// Callback of the question box: yes appends a point taken from the main camera's pose; any
    /// other answer inserts one after the last point.
    /// </summary>
    void AddPoint(WindowButton button, int key, string value) {
        if (button == WindowButton.Si) {
            Place place = new();
            place.SetFrom(Camera.main.transform);
            edited.AddPoint(place);
            return;
        }
        edited.InsertPointAfter(edited.Points.Count - 1);
    }

    /// <summary>
    /// The guards keep at least three points on a closed spline and two on any other, and each
    /// refusal redraws the timeline so the removed event comes back. On a closed spline the
    /// timeline has an event at index Points.Count, handled here as point 0.
    /// </summary>
    void OnElementRemove(TrackType type, string item, EventType a, int eventIndex) {
        if (edited.pathType == SplinePath.Circle) {
            Engine.Message("Non si puo' aggiungere o eliminare punti ad una spline di tipo circle");
            controller.Initialize(edited);
            return;
        }
        if (edited.closed && edited.Points.Count == 3) {
            Engine.Message("Non si puo' avere una spline di tipo closed con meno di tre punti");
            controller.Initialize(edited);
            return;
        }
        if (edited.Points.Count == 2) {
            Engine.Message("Non si puo' avere una spline di tipo free con meno di due punti");
            controller.Initialize(edited);
            return;
        }
        if (edited.closed && eventIndex == edited.Points.Count) {
            eventIndex = 0;
        }
        edited.RemovePointAt(eventIndex);
        UpdateSpline();
        controller.Initialize(edited);
    }

    /// <summary>
    /// The last event sets the spline's total duration, and any other event goes to the controller
    /// as a point time. The last index is Points.Count on circle or closed splines and Points.Count
    /// - 1 otherwise. Example: a free spline of 4 points with event 3 moved to 12 s gets time = 12.
    /// </summary>
    void OnElementChanged(TrackType trackType, string item, EventType eventType, int eventIndex, float startTime, float duration) {
        bool isLast = false;
        if (edited.pathType == SplinePath.Circle || edited.closed) {
            if (eventIndex == edited.Points.Count) {
                isLast = true;
            }
        }
        else if (eventIndex == edited.Points.Count - 1) {
            isLast = true;
        }
        if (isLast) {
            edited.time = startTime;
            controller.UpdateSplineTime(edited);
            return;
        }
        controller.UpdatePointTime(edited, eventIndex);
    }

    /// <summary>
    /// The extra event of a closed or circle spline opens point 0. The point is copied into
    /// editedPoint before the dialog shows it, so later edits leave the copy as it was.
    /// </summary>
    void OnEventSettings(TrackType trackType, string item, EventType eventType, int eventIndex) {
        dialogController.ShowCancelButton(true);
        if (edited.pathType == SplinePath.Circle || edited.closed) {
            if (eventIndex == edited.Points.Count) {
                eventIndex = 0;
            }
        }
        editedPoint = new Point(eventIndex, edited.Points[eventIndex], edited.pathType, edited.lookAtMode);
        dialogController.Initialize((EventType.Spline, editedPoint));
        UIManager.ShowWindow<TimelineDialogController>(false);
    }

    /// <summary>
    /// Moves the tracker to the point's time and places the object there through OnTrackerMoving.
    /// </summary>
    void DialogController_OnObjToPointBtn(int index) {
        controller.SetCurrentTime(edited.PointTime(index));
        OnTrackerMoving();
    }

    /// <summary>
    /// Copies the main camera's pose into the point, then updates the Bezier control point and the
    /// blue marker so the drawn path follows.
    /// </summary>
    void DialogController_OnPointToCurrentViewBtn(int index) {
        edited.Points[index].SetFrom(Camera.main.transform);
        edited.spline[index].position = edited.Points[index].pos;
        bezierBlu.Find(index.ToString()).position = edited.Points[index].pos;
    }

    /// <summary>
    /// Puts the main camera one unit off the point on each axis and turns it to face the point.
    /// </summary>
    void DialogController_OnPointViewBtn(int index) {
        Camera.main.transform.position = edited.Points[index].pos + Vector3.one;
        Camera.main.transform.LookAt(edited.Points[index].pos);
    }

    /// <summary>
    /// Rotation is applied only in NormalWithTransform mode; in other look-at modes the value is
    /// ignored.
    /// </summary>
    void DialogController_OnPointRotationValueChanged(Vector3 rotation, int index) {
        if (edited.lookAtMode == SplineLookAtMode.NormalWithTransform) {
            edited.spline[index].rotation = Quaternion.Euler(rotation);
            edited.Points[index].rot = rotation;
        }
    }

    /// <summary>
    /// The chained assignment sets the Point's pos first, then the Bezier point, then the marker,
    /// so all three match.
    /// </summary>
    void DialogController_OnPointPositionValueChanged(Vector3 position, int index) {
        edited.spline[index].position = edited.Points[index].pos = position;
        bezierBlu.Find(index.ToString()).position = position;
    }

    void DialogController_OnApplyButton(EventType a) {

    }

    /// <summary>
    /// Restores the point from the copy taken when the dialog opened and pushes its position and
    /// rotation back into the Bezier spline and the marker.
    /// </summary>
    void DialogController_OnCancelButton(EventType a) {
        edited.Points[editedPoint.index].CopyFrom(editedPoint.place);
        edited.spline[editedPoint.index].position = edited.Points[editedPoint.index].pos;
        edited.spline[editedPoint.index].rotation = Quaternion.Euler(edited.Points[editedPoint.index].rot);
        bezierBlu.Find(editedPoint.index.ToString()).position = edited.Points[editedPoint.index].pos;
    }

    /// <summary>
    /// Stops playback, then steps back one point. If the point nearest the tracker lies before it,
    /// the tracker goes to that point; otherwise it goes to the point before, unless this is point
    /// 0. Example: points at 0, 4 and 10 with the tracker at 4 and point 1 nearest go to 0; with
    /// the tracker at 5 they go to 4.
    /// </summary>
    void ToolbarController_OnPreviousFrame(ClickEvent evt) {
        edited.playing = false;
        int index = edited.GetNearIndexToTime(controller.CurrentTime);
        if (edited.PointTime(index) < controller.CurrentTime) {
            controller.SetCurrentTime(edited.PointTime(index));
            OnTrackerMoving();
            return;
        }
        if (index > 0) {
            controller.SetCurrentTime(edited.PointTime(index - 1));
            OnTrackerMoving();
        }
    }

    /// <summary>
    /// Mirror of the previous-frame step: from a point at or before the tracker it goes to the next
    /// point, and at the last point it does nothing.
    /// </summary>
    void ToolbarController_OnNextFrame(ClickEvent evt) {
        edited.playing = false;
        int index = edited.GetNearIndexToTime(controller.CurrentTime);
        if (edited.PointTime(index) <= controller.CurrentTime) {
            if (index < edited.Points.Count - 1) {
                controller.SetCurrentTime(edited.PointTime(index + 1));
                OnTrackerMoving();
            }
        }
        else {
            controller.SetCurrentTime(edited.PointTime(index));
            OnTrackerMoving();
        }
    }

    /// <summary>
    /// Also bound to pause and stop: playback ends and both the spline's time and the tracker go
    /// back to 0.
    /// </summary>
    void ToolbarController_OnRewind(ClickEvent evt) {
        edited.playing = false;
        edited.currentTime = 0;
        controller.SetCurrentTime(0);
        OnTrackerMoving();
    }

    void ToolbarController_OnPlay(ClickEvent evt) {
        controller.SetCurrentTime(0);
        StartCoroutine(PlayIt());
    }

    /// <summary>
    /// Moves the spline's object to the tracker time as a 0 to 1 fraction of the duration.
    /// </summary>
    void OnTrackerMoving() {
        edited.Position(NormalizedTime());
    }

    /// <summary>
    /// The timeline's PlaySpline moves the object, and this loop only follows it, once per frame
    /// while edited.playing holds. currentTime is treated as a fraction and scaled to seconds for
    /// the tracker. Example: 0.25 of an 8 s spline puts the tracker at 2 s.
    /// </summary>
    IEnumerator PlayIt() {
        StartCoroutine(IVE_Timeline.Instance.PlaySpline(edited, edited.time));
        while (edited.playing) {
            yield return null;
            if (edited == null) {
                yield break;
            }
            controller.SetCurrentTime(edited.currentTime * edited.time);
            if (edited.IsCamera()) {
                FilmCamera.transform.SetPositionAndRotation(edited.Obj.position, edited.Obj.rotation);
            }
        }
    }

    /// <summary>
    /// Clamps the tracker to 0..1 of the duration; a zero or negative duration gives 0 instead of a
    /// division. Example: tracker 3 s on a 12 s spline gives 0.25, and 15 s gives 1.
    /// </summary>
    float NormalizedTime() {
        if (edited.time <= 0) {
            return 0;
        }
        if (controller.CurrentTime >= edited.time) {
            return 1;
        }
        return controller.CurrentTime / edited.time;
    }

    /// <summary>
    /// The id is built from the current time down to the second, so two new splines in the same
    /// second collide, and SplineExist rejects the second one with a message. The save question
    /// runs before edited is replaced. The new spline is not in the scene yet; AddSpline adds it
    /// once the options window applies.
    /// </summary>
    bool NewSpline() {
        string _id = "Spline_" + System.DateTime.Now.ToString("yy_MM_dd_H_mm_ss");
        if (SplineExist(_id)) {
            return false;
        }

        SaveQuestion(true);

        edited = new Spline(_id);
        edited.time = 10;
        return true;
    }

    /// <summary>
    /// The circle is centred on the look-at point and its points are rebuilt, after which the
    /// options window is put into edit mode.
    /// </summary>
    public void FromFreeToCircle() {
        edited.InitLookAtPoint();
        edited.pathCenter = edited.lookAtPoint;
        edited.pathType = SplinePath.Circle;
        edited.CreateCircle(false);
        edited.CreateAndUpdate();
        SplineOptionAction.Instance.currentOperation = SplineOptionAction.Operation.EDIT;
    }

    /// <summary>
    /// Rebuilds edited with the scene's Spline transform as parent and the duration from the
    /// options slider. If the path type text does not parse, TryParse leaves the enum's default
    /// value. A circle is centred 6 units in front of the main camera. The spline then goes into
    /// the scene list and the scene XML, is saved, and is reloaded by id through InitSplines.
    /// </summary>
    public void AddSpline() {

        edited = new Spline(edited.id, edited.item, edited.Obj, currentScene.Spline.transform) {
            time = SplineOptionAction.Instance.Controller.DurationSlider.value
        };

        _ = System.Enum.TryParse(SplineOptionAction.Instance.Controller.PathTypeDrop.value, out edited.pathType);
        if (edited.pathType == SplinePath.Circle) {
            edited.pathCenter = Camera.main.transform.position + Camera.main.transform.forward * 6f;
            edited.CreateCircle(true);
            edited.CreateAndUpdate();
        }
        SplineOptionAction.Instance.currentOperation = SplineOptionAction.Operation.EDIT;
        currentScene.Splines.Add(edited);

        IVE_Main.manager.GetCurrentSceneElement().Element("Splines").Add(edited.GetElement());
        IVE_Main.manager.Save();
        SplineOptionAction.Instance.Controller.SplineTypeDrop.SetEnabled(false);
        InitSplines(edited.id);
    }

    /// <summary>
    /// Unknown ids are ignored; otherwise the user is asked about unsaved changes before the
    /// switch.
    /// </summary>
    void OnOpenSpline(string spline) {
        if (currentScene.Splines.Find(x => x.id == spline) == null) {
            return;
        }
        SaveQuestion(true);
        SetEdited(spline);
    }

    /// <summary>
    /// changes is true on a scene switch, so unsaved edits of the old spline are offered for saving
    /// before the list is rebuilt.
    /// </summary>
    public void InitSplines(string nameSelected = "", bool changes = false) {
        if (changes) {
            SaveQuestion(true);
        }
        UpdateOpenList();
        controller.OpenDrop.SetValueWithoutNotify(nameSelected);
        SetEdited(nameSelected);
    }

    /// <summary>
    /// Splines for which IsVirtual holds are kept out of the open list that the dropdown gets.
    /// </summary>
    void UpdateOpenList() {
        List<string> list = new List<string>();
        List<string> vList = new List<string>() { "None" };
        foreach (Spline sp in currentScene.Splines) {
            if (sp.IsVirtual()) {
                vList.Add(sp.id);
                continue;
            }
            list.Add(sp.id);
        }
        controller.UpdateOpenList(list);
    }

    /// <summary>
    /// original is reset first, so when no spline matches, edited is null and original is empty. A
    /// camera spline always shows its path, since the preview camera depends on it.
    /// </summary>
    void SetEdited(string splineName) {
        original = new Spline();
        edited = currentScene.Splines.Find(x => x.id == splineName);
        if (edited == null) {
            return;
        }
        original.CopyFrom(edited);
        currentPoint = -1;
        if (edited.IsCamera()) {
            lineBlu.enabled = true;
            controller.ShowSplineToggle.SetValueWithoutNotify(true);
        }

        InitValues();
    }

    /// <summary>
    /// Sets the text of the save question and resets editedNewName, so a pending rename is dropped
    /// whenever values are reloaded.
    /// </summary>
    public void InitValues() {
        saveMsg = "Vuoi salvare le modifiche della Spline " + edited.id + "?";
        UpdateSpline();
        editedNewName = edited.id;
        controller.Initialize(edited);
        controller.EnableButtons(true);
        controller.ToolbarController.SetEnabled(true);
    }

    /// <summary>
    /// A spline without points gets no markers; otherwise the markers are rebuilt and shown if the
    /// path is currently shown.
    /// </summary>
    public void UpdateSpline() {
        if (edited.Points.Count == 0) {
            return;
        }
        CreateBezierPoint();
        ShowBezierCurves(lineBlu.enabled);
    }

    /// <summary>
    /// Does nothing without a spline or object; otherwise it puts the object on the point and
    /// orients it with LookAt(index).
    /// </summary>
    void ObjToPoint(int index) {
        if (edited == null || !edited.Obj) {
            return;
        }
        edited.Obj.position = edited.Points[index].pos;
        edited.LookAt(index);
    }

    /// <summary>
    /// With msg left true, an existing id also shows a message, which is how ApplyChanges and
    /// NewSpline tell the user why they stopped.
    /// </summary>
    bool SplineExist(string name, bool msg = true) {
        bool exist = currentScene.Splines.Find(x => x.id == name) != null;
        if (exist && msg) {
            Engine.Message("Esiste gia' una Spline di nome " + name);
        }
        return exist;
    }

    public LineRenderer lineRed {
        get;
        protected set;
    }

    /// <summary>
    /// Its enabled state also serves as the "path shown" flag that UpdateSpline and EditBezierPoint
    /// read.
    /// </summary>
    public LineRenderer lineBlu {
        get;
        protected set;
    }

    /// <summary>
    /// A camera spline cannot hide its path, so the toggle is set back on without raising the event
    /// again.
    /// </summary>
    void OnShowSplinePath(bool show) {
        if (edited.IsCamera()) {
            show = true;
            controller.ShowSplineToggle.SetValueWithoutNotify(true);
        }

        lineBlu.enabled = show;
        if (show) {
            CreateBezierPoint();
        }
        ShowBezierCurves(show);
    }

    /// <summary>
    /// The preview cameras and their window follow the case of a shown camera spline. The red line
    /// and target are hidden first and turned on again below only for the matching look-at mode.
    /// While showing, a camera spline's object becomes SplineCamera, so playback moves the preview
    /// instead of the main camera; hiding gives the main camera back. The object is finally placed
    /// at the tracker time.
    /// </summary>
    public void ShowBezierCurves(bool mode) {
        if (edited == null) {
            return;
        }
        bool isCam = edited.IsCamera();
        FilmCamera.SetActive(isCam && mode);
        SplineCamera.gameObject.SetActive(isCam && mode);
        if (isCam && mode) {
            UIManager.GetWindowController<SplineCameraController>().Initialize(SplineCamera);
            UIManager.ShowWindowBottomRight<SplineCameraController>();
        }
        else {
            UIManager.HideWindow<SplineCameraController>();
        }

        lineRed.enabled = false;
        bezierRed.gameObject.SetActive(false);
        if (VirtualTarget) {
            VirtualTarget.gameObject.SetActive(false);
        }

        lineBlu.enabled = mode;
        bezierBlu.gameObject.SetActive(mode);
        // While the window is closing only visibility is reset and a camera spline gets the main
        // camera back; nothing further is touched.
        if (disabling) {
            if (isCam) {
                edited.Obj = Camera.main.transform;
            }
            return;
        }

        if (mode) {
            if (isCam) {
                edited.Obj = SplineCamera.transform;
            }
            bezierLineBlu.spline = edited.spline;
            switch (edited.lookAtMode) {
                case SplineLookAtMode.FixedPoint:
                VirtualTarget.gameObject.SetActive(true);
                break;
                case SplineLookAtMode.Spline:
                lineRed.enabled = true;
                bezierRed.gameObject.SetActive(true);
                bezierLineRed.spline = edited.LookAtSpline;
                break;
            }
        }
        else if (isCam) {
            edited.Obj = Camera.main.transform;
        }

        edited.Position(NormalizedTime());
    }

    /// <summary>
    /// Rebuilds the markers of both splines and moves the target sphere to lookAtPoint when a
    /// look-at object exists.
    /// </summary>
    public void CreateBezierPoint() {
        CreateBezierPoint(ref bezierPointBlu, bezierBlu, edited.spline, lineBlu.material);
        CreateBezierPoint(ref bezierPointRed, bezierRed, edited.LookAtSpline, lineRed.material);
        if (edited.LookAtObject) {
            VirtualTarget.position = edited.lookAtPoint;
        }
    }

    /// <summary>
    /// Old children are destroyed first. A null spline leaves no new markers. Each marker comes
    /// from the BezierPoint resource, shows a 1-based label and is named by its 0-based index,
    /// which Find and the drag read back. Example: the third point is labelled 3 and named 2.
    /// </summary>
    void CreateBezierPoint(ref List<GameObject> list, Transform parent, BezierSpline spline, Material mat) {
        foreach (Transform item in parent) {
            Destroy(item.gameObject);
        }
        if (!spline) {
            return;
        }
        list = new List<GameObject>();
        for (int i = 0; i < spline.Count; i++) {
            GameObject BezierPoint = Instantiate(Resources.Load("BezierPoint")) as GameObject;
            BezierPoint.transform.Find("Sphere").GetComponent<MeshRenderer>().material = mat;
            BezierPoint.GetComponent<TextMeshPro>().text = (i + 1).ToString();
            BezierPoint.name = i.ToString();
            BezierPoint.transform.position = spline[i].position;
            BezierPoint.transform.SetParent(parent);
            list.Add(BezierPoint);
        }
    }

    void SetEditedBezierPoint(GameObject g) {
        BezierPointEdited = g;
        _ = int.Parse(BezierPointEdited.name);
    }

    /// <summary>
    /// Runs each frame from LateUpdate while the spline is not playing. The object and its look-at
    /// are placed at the tracker time first, so a drag shows at once. Drag needs the path shown and
    /// Ctrl held: the first left click picks a marker or the target, and later frames move it until
    /// Ctrl is released.
    /// </summary>
    void EditBezierPoint() {
        edited.Position(NormalizedTime());
        edited.LookAt(NormalizedTime());
        if (!lineBlu.enabled) {
            return;
        }

        if (Input.GetKey(KeyCode.LeftControl)) {
            // Freezing the camera keeps the editor camera from moving while the mouse drags a
            // marker.
            Engine.camera.FreezeIt = true;
            if (!BezierPointEdited) {
                if (Input.GetMouseButtonDown(0)) {
                    // The collider sits on a child of the marker, so the hit's parent is compared
                    // with the marker lists; the target is matched by its own transform. The ray
                    // reaches 100 units.
                    Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    if (Physics.Raycast(ray, out RaycastHit hit, 100)) {
                        if (bezierPointBlu.Contains(hit.transform.parent.gameObject)) {
                            IVE_SettingsSplineEdited = edited;
                            BezierPointEdited = hit.transform.parent.gameObject;
                        }
                        else if (bezierPointRed.Contains(hit.transform.parent.gameObject)) {
                            BezierSplineEdited = edited.LookAtSpline;
                            BezierPointEdited = hit.transform.parent.gameObject;
                        }
                        else if (VirtualTarget == hit.transform) {
                            BezierPointEdited = hit.transform.gameObject;
                        }
                    }

                    if (BezierPointEdited) {
                        // The label is tinted blue for a path point or red for a look-at point,
                        // and its old colour is kept for the release.
                        textMeshPro = BezierPointEdited.GetComponent<TextMeshPro>();
                        if (textMeshPro) {
                            currentColor = BezierPointEdited.GetComponent<TextMeshPro>().color;
                            if (IVE_SettingsSplineEdited != null) {
                                BezierPointEdited.GetComponent<TextMeshPro>().color = Color.blue;
                            }
                            if (BezierSplineEdited != null) {
                                BezierPointEdited.GetComponent<TextMeshPro>().color = Color.red;
                            }
                        }

                        int.TryParse(BezierPointEdited.name, out currentPoint);
                        lastPointPosition = BezierPointEdited.transform.position;
                        // The marker's first child carries the rotation that is edited; without
                        // children the marker itself is used.
                        if (BezierPointEdited.transform.childCount > 0) {
                            BezierPointEditedChild = BezierPointEdited.transform.GetChild(0);
                        }
                        else {
                            BezierPointEditedChild = BezierPointEdited.transform;
                        }
                        lastPointRotation = BezierPointEditedChild.rotation;
                    }
                }
            }
            else {
                // The picked object follows the mouse; the right button also rotates it, and that
                // rotation is kept only in NormalWithTransform mode.
                Engine.camera.MouseInteraction(BezierPointEdited.transform, -1);
                if (edited.lookAtMode == SplineLookAtMode.NormalWithTransform && Input.GetMouseButton(1)
                    ) {
                    Engine.camera.RotateUpdate(BezierPointEditedChild, new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y")), -1);
                }
                // Spline data is written only when the marker really moved or turned since the
                // last frame.
                if (lastPointPosition != BezierPointEdited.transform.position || lastPointRotation != BezierPointEditedChild.rotation) {
                    lastPointPosition = BezierPointEdited.transform.position;
                    lastPointRotation = BezierPointEditedChild.rotation;
                    // The target sphere was dragged: the look-at point and object follow it, and a
                    // circle's centre follows on x and z.
                    if (IVE_SettingsSplineEdited == null && BezierSplineEdited == null) {
                        edited.lookAtPoint = edited.LookAtObject.position = BezierPointEdited.transform.position;
                        UpdateCircleLookAt();
                    }
                    else {
                        int index = currentPoint;
                        if (IVE_SettingsSplineEdited != null) {
                            if (edited.pathType == SplinePath.Circle) {
                                // On a circle, dragging any point changes the radius and height of
                                // the whole circle instead of moving one point.
                                SetCircleSplineFromBezierEdit();
                            }
                            else {
                                IVE_SettingsSplineEdited.spline[index].position = IVE_SettingsSplineEdited.Points[index].pos = BezierPointEdited.transform.position;
                            }
                            if (edited.lookAtMode == SplineLookAtMode.NormalWithTransform) {
                                IVE_SettingsSplineEdited.spline[index].rotation = BezierPointEditedChild.rotation;
                                IVE_SettingsSplineEdited.Points[index].rot = BezierPointEditedChild.eulerAngles;
                            }

                        }
                        else if (BezierSplineEdited != null) {
                            BezierSplineEdited[index].position = BezierPointEdited.transform.position;
                        }
                    }
                }

            }
        }
        else {
            // Releasing Ctrl unfreezes the camera, restores the label colour and clears the pick.
            Engine.camera.FreezeIt = false;
            if (textMeshPro) {
                textMeshPro.color = currentColor;
            }
            BezierPointEdited = null;
            IVE_SettingsSplineEdited = null;
            BezierSplineEdited = null;
            textMeshPro = null;
            BezierPointEditedChild = null;
            currentPoint = -1;
        }
        // For a camera spline the film camera follows the object, and the preview keeps the main
        // camera's clear settings.
        if (edited.IsCamera()) {
            FilmCamera.transform.SetPositionAndRotation(edited.Obj.position, edited.Obj.rotation);
            SplineCamera.clearFlags = Camera.main.clearFlags;
            SplineCamera.backgroundColor = Camera.main.backgroundColor;
        }
    }

    /// <summary>
    /// The centre takes the marker's height, so the radius is the horizontal distance. Example:
    /// centre (0,0,0) and marker (3,2,4) give centre y 2 and radius 5.
    /// </summary>
    void SetCircleSplineFromBezierEdit() {
        edited.pathCenter.y = BezierPointEdited.transform.position.y;
        edited.pathRadius = Vector3.Distance(edited.pathCenter, BezierPointEdited.transform.position);
        UpdateCircleSpline();
    }

    /// <summary>
    /// CreateCircle rebuilds Points, which are then copied into the Bezier spline and the markers;
    /// bezierPointBlu needs one marker per point.
    /// </summary>
    public void UpdateCircleSpline() {
        edited.CreateCircle(false);
        for (int i = 0; i < edited.Points.Count; i++) {
            bezierPointBlu[i].transform.position = edited.spline[i].position = edited.Points[i].pos;
            edited.spline[i].rotation = Quaternion.Euler(edited.Points[i].rot);
        }
    }

    /// <summary>
    /// Only x and z of the centre follow the target, so the circle keeps its height and radius.
    /// </summary>
    void UpdateCircleLookAt() {
        if (edited.pathType != SplinePath.Circle) {
            return;
        }

        edited.pathCenter.x = BezierPointEdited.transform.position.x;
        edited.pathCenter.z = BezierPointEdited.transform.position.z;
        edited.CreateCircle(false);
        for (int i = 0; i < edited.Points.Count; i++) {
            bezierPointBlu[i].transform.position = edited.spline[i].position = edited.Points[i].pos;
            edited.spline[i].rotation = Quaternion.Euler(edited.Points[i].rot);
        }
    }

    public void PublicApplyChanges() {
        ApplyChanges();
    }

    /// <summary>
    /// Does nothing without changes. The XML element is fetched with the old id before any rename.
    /// When the new name is taken, SplineExist shows a message and the old id stays, but the other
    /// edits are still saved. After a rename the list is rebuilt and the renamed spline is
    /// reselected.
    /// </summary>
    protected override void ApplyChanges() {
        if (!Changes()) {
            return;
        }

        XElement element = IVE_Main.manager.GetCurrentSceneSplineElement(edited.id);
        bool changeId = false;
        if (editedNewName != edited.id && !SplineExist(editedNewName)) {
            Spline spl = currentScene.Splines.Find(x => x.id == edited.id);
            if (spl != null) {
                spl.id = editedNewName;
            }
            edited.id = editedNewName;

            changeId = true;
        }

        edited.SetElement(element);
        original.CopyFrom(edited);

        IVE_Main.manager.Save();
        Engine.Message("Salvata la spline " + edited.id + " della scena " + currentScene.id);
        if (changeId) {
            InitSplines(editedNewName);
        }
    }

    public void PublicReset() {
        Reset();
    }

    /// <summary>
    /// Copies original back into the scene's spline unless the window is hidden, then rebuilds
    /// markers and timeline.
    /// </summary>
    protected override void Reset() {
        if (edited == null) {
            return;
        }
        if (!CloseWindowController.IsWindowHide) {
            edited.CopyFrom(original);
            CreateBezierPoint();
            InitValues();
        }
    }

    /// <summary>
    /// Asks first; the overload below runs as the question box's callback.
    /// </summary>
    void Remove() {
        Engine.window.AttivaMessaggio(WindowType.Richiesta, Remove, "Vuoi eliminare la spline " + edited?.id + " dalla scena " + currentScene.id + "?");
    }

    void Remove(WindowButton button, int key, string value) {
        if (button == WindowButton.Si) {
            StartCoroutine(RemoveSpline());
        }
    }

    /// <summary>
    /// The main camera's pose is kept and restored at the end, since hiding the curves hands a
    /// camera spline back to the main camera. After a 0.25 s wait the spline leaves the scene
    /// objects, the XML (if its element exists) and the scene list, is saved, and the window
    /// returns to having no spline selected.
    /// </summary>
    IEnumerator RemoveSpline() {
        Vector3 cameraPos = Camera.main.transform.position;
        Quaternion cameraRot = Camera.main.transform.rotation;
        controller.ShowSplineToggle.SetValueWithoutNotify(false);
        ShowBezierCurves(false);
        yield return new WaitForSeconds(0.25f);

        edited.Destroy();
        original.Destroy();
        XElement element = IVE_Main.manager.GetCurrentSceneSplineElement(edited.id);
        if (element != null) {
            element.Remove();
        }

        IVE_Main.manager.GetCurrentScene().Splines.Remove(edited);
        IVE_Main.manager.Save();
        controller.Clear();
        controller.EnableButtons(false);
        controller.SplineEditContainer.SetEnabled(false);
        controller.ToolbarController.SetEnabled(false);
        original = new Spline();
        edited.CopyFrom(original);
        editedNewName = "";
        InitSplines();
        Camera.main.transform.position = cameraPos;
        Camera.main.transform.rotation = cameraRot;
    }

    /// <summary>
    /// Called every frame from LateUpdate; "(*)" marks unsaved changes.
    /// </summary>
    void SetTitle() {
        string title = edited != null && edited.id.Length > 0 ? "Spline " + edited.id : "Spline";
        if (Changes()) {
            title = "(*)" + title;
        }
        controller.WindowController.SetTitleWindow(title);
    }

    /// <summary>
    /// A pending rename or any difference from original, as Spline.Equals judges it, counts as a
    /// change.
    /// </summary>
    protected override bool Changes() {
        if (edited == null) {
            return false;
        }
        if (editedNewName != edited.id) {
            return true;
        }
        return !edited.Equals(original);
    }

    /// <summary>
    /// A change of the manager's current scene reloads the list with the save question. Dragging
    /// runs only when the spline has an object and is not playing.
    /// </summary>
    void LateUpdate() {
        if (!CanUpdate) {
            return;
        }

        Scene _scene = IVE_Main.manager.GetCurrentScene();
        if (_scene != currentScene) {
            currentScene = _scene;
            InitSplines("", true);
        }
        SetTitle();
        if (edited == null) {
            return;
        }
        if (edited.Obj && !edited.playing) {
            EditBezierPoint();
        }
    }

    /// <summary>
    /// Source and target of the drag rotation: the picked marker's first child, or the marker
    /// itself.
    /// </summary>
    Transform BezierPointEditedChild;

    /// <summary>
    /// Values of one point held for the dialog: its index, a separate Place filled by CopyFrom, and
    /// the spline's path type and look-at mode.
    /// </summary>
    public class Point {
        public int index;

        public SplinePath pathType;

        public SplineLookAtMode lookAtMode;

        public Place place = new Place();

        public Point(int index, Place place, SplinePath pathType, SplineLookAtMode lookAtMode) {
            this.index = index;
            this.place.CopyFrom(place);
            this.pathType = pathType;
            this.lookAtMode = lookAtMode;
        }
    }
}
