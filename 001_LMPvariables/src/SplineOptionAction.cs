using System.Collections.Generic;
using BezierSolution;
using IVE_Settings;
using UnityEngine;
using Camera = UnityEngine.Camera;


public class SplineOptionAction : MonoBehaviour
{
    public enum Operation
    {
        NEW, EDIT
    }
    
    private SplineController splineController;
    private IveSelectionWindowController selectionController;
    public Operation currentOperation = Operation.NEW;

    private ObjectSelection objectSelection;
    public enum ObjectSelection
    {
        SplineType, LookAtMode
    }

    public SplineOptionController Controller { get; protected set; }
    private Vector3 FixedPointCoordinateStartPos;
    private Vector3 CircleCenterCoordinateStartPos;

    /// <summary>
    /// True if either the circle-center or the look-at fixed-point controller uses global
    /// coordinates; reading it before Start assigns Controller dereferences null.
    /// </summary>
    public bool GlobalCoordinate => Controller.CircleCenterController.GlobalCoordinate || Controller.LookAtFixedPointController.GlobalCoordinate;
    private IVE_Settings.Spline Edited => ActionManager.Instance.SplineAction.edited;

    private static SplineOptionAction _instance;
    public static SplineOptionAction Instance => _instance;
    private void Awake()
    {
        // Keeps one instance: a later duplicate destroys its whole GameObject, not just this
        // component, and returns before overwriting _instance.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;
    }

    private void Start()
    {
        // Lookups run in Start, after every Awake, so window controllers registered during Awake
        // can be found.
        Controller = UIManager.GetWindowController<SplineOptionController>();
        selectionController = UIManager.GetWindowController<IveSelectionWindowController>();
        splineController = UIManager.GetWindowController<SplineController>();
        // The track's edit icon opens the options of the spline being edited; the Spline window's
        // Dispose leaves this event alone, so it is added once.
        splineController.OnTrackEdit += () => Open(Operation.EDIT);
    }

    private SplineAction Action => ActionManager.Instance.SplineAction;

    /// <summary>
    /// NEW shows the options of a spline made by the New button, which Apply adds to the scene;
    /// EDIT those of the spline being edited, which change it live and Apply saves.
    /// </summary>
    public void Open(Operation operation)
    {
        currentOperation = operation;
        // The Spline window's hide disposes this controller; clearing here too keeps a reopen
        // from adding the handlers twice.
        Controller.Dispose();
        InitAction();
        Controller.Initialize(Edited);
        Controller.EnableWidget(operation);
        UIManager.ShowWindow<SplineOptionController>(false);
    }

    void InitAction()
    {
        Controller.OnDurationChanged += OnDurationChanged;
        Controller.OnSplineTypeChange += OnSplineTypeChange;
        Controller.OnPathTypeChange += OnPathTypeChange;
        Controller.OnCircleRadiusChanged += OnCircleRadiusChanged;
        Controller.OnCircleCenterChanged += OnCircleCenterChanged;
        Controller.CircleCenterOnCoordinate += OnCircleCenterOnCoordinate;
        Controller.OnCenterFromObject += OnCenterFromObject;
        Controller.OnLookAtModeChange += OnLookAtModeChange;
        Controller.OnSplineModeChange += value => { System.Enum.TryParse(value, true, out Edited.splineMode); UpdateLoop(); };
        Controller.OnLapsSliderChange += value => Edited.laps = value;
        Controller.OnClosedToggleChange += value => { Edited.closed = value; UpdateLoop(); };
        Controller.OnSplineSpeedChange += value => System.Enum.TryParse(value, out Edited.speed);
        Controller.OnFixedPointChanged += OnFixedPointChanged;
        Controller.FixedPointOnCoordinate += OnFixedPointOnCoordinate;
        Controller.OnViewFixedPoint += () => Camera.main.transform.LookAt(Edited.lookAtPoint);
        Controller.OnCenterFixedPoint += () => SetFixedPoint(Edited.pathCenter);
        Controller.OnCenterAsFixedPoint += () => { Edited.InitLookAtPoint(); SetFixedPoint(Edited.lookAtPoint); };
        Controller.OnChangeLookAtObject += () => SelectObject(ObjectSelection.LookAtMode);
        Controller.OnApplyBtn += OnApply;
        Controller.OnResetBtn += () => { Action.PublicReset(); Controller.Initialize(Edited); };
        Controller.OnCreateLookAtSplineBtn += OnCreateLookAtSpline;
    }

    void OnDurationChanged(float value)
    {
        Edited.time = value;
        // A new spline has no track until Apply adds it.
        if (currentOperation == Operation.EDIT)
        {
            splineController.UpdateSplineTime(Edited);
        }
    }

    void OnSplineTypeChange(string type)
    {
        if (type == "Camera")
        {
            Edited.item = "Camera";
            Edited.Obj = Camera.main.transform;
            Controller.SetSplineObject(Edited);
            return;
        }
        SelectObject(ObjectSelection.SplineType);
    }

    void SelectObject(ObjectSelection selection)
    {
        objectSelection = selection;
        selectionController.OnGameObjectClicked += OnObjectSelected;
        selectionController.Initialize(new List<GameObject> { Action.currentScene.Object3D });
        selectionController.WindowController.SetTitleWindow("Select an Item");
        UIManager.ShowBySideWindow<SplineOptionController, IveSelectionWindowController>();
    }

    void OnObjectSelected(GameObject go, string path)
    {
        selectionController.OnGameObjectClicked -= OnObjectSelected;
        UIManager.HideWindow(selectionController);
        if (objectSelection == ObjectSelection.SplineType)
        {
            Edited.item = path;
            Edited.Obj = go.transform;
            Controller.SetSplineObject(Edited);
            return;
        }
        Edited.SetLookAtType(SplineLookAtMode.Object, go, path);
        Controller.SetLookAtObjectLabel(Edited);
        Edited.LookAt(0f);
    }

    void OnPathTypeChange(string value)
    {
        System.Enum.TryParse(value, out SplinePath path);
        // A new spline takes its path from the drop when Apply adds it.
        if (currentOperation == Operation.NEW)
        {
            return;
        }
        if (path == SplinePath.Circle && Edited.pathType == SplinePath.Free)
        {
            Action.FromFreeToCircle();
        }
        Edited.pathType = path;
        UpdateLoop();
        Action.UpdateSpline();
        Controller.Initialize(Edited);
    }

    /// <summary>
    /// Mode, closed flag and path decide the loop, and so the closing marker on the track.
    /// </summary>
    void UpdateLoop()
    {
        Edited.SetLoop();
        Edited.Update();
        splineController.Initialize(Edited);
    }

    void OnCircleRadiusChanged(float value)
    {
        Edited.pathRadius = value;
        Action.UpdateCircleSpline();
    }

    void OnCircleCenterChanged(Vector3 value)
    {
        Edited.pathCenter = Controller.CircleCenterController.GlobalCoordinate ? value : CircleCenterCoordinateStartPos + CameraOffset(value);
        // Filling a free spline's options can raise this too; only a circle is rebuilt from it.
        if (Edited.pathType == SplinePath.Circle)
        {
            Action.UpdateCircleSpline();
        }
    }

    void OnCircleCenterOnCoordinate(bool global)
    {
        // In camera coordinates the field holds an offset from the centre it had when switched.
        CircleCenterCoordinateStartPos = Edited.pathCenter;
        Controller.CircleCenterController.SetValue(global ? Edited.pathCenter : Vector3.zero);
    }

    void OnCenterFromObject()
    {
        if (!Edited.LookAtObject)
        {
            return;
        }
        // The circle keeps its height, as when the look-at target is dragged.
        Edited.pathCenter.x = Edited.LookAtObject.position.x;
        Edited.pathCenter.z = Edited.LookAtObject.position.z;
        Action.UpdateCircleSpline();
        Controller.CircleCenterController.SetValue(Edited.pathCenter);
    }

    void OnLookAtModeChange(string value)
    {
        System.Enum.TryParse(value, out SplineLookAtMode mode);
        // Object and Spline get their target from their own buttons.
        Edited.SetLookAtType(mode);
        Controller.SetLookAtObjectLabel(Edited);
        Controller.LookAtFixedPointController.SetValue(Edited.lookAtPoint);
        Action.CreateBezierPoint();
        Action.ShowBezierCurves(Action.lineBlu.enabled);
    }

    void OnFixedPointChanged(Vector3 value)
    {
        Edited.lookAtPoint = Controller.LookAtFixedPointController.GlobalCoordinate ? value : FixedPointCoordinateStartPos + CameraOffset(value);
        Action.VirtualTarget.position = Edited.lookAtPoint;
        Edited.LookAt(0f);
    }

    void OnFixedPointOnCoordinate(bool global)
    {
        FixedPointCoordinateStartPos = Edited.lookAtPoint;
        Controller.LookAtFixedPointController.SetValue(global ? Edited.lookAtPoint : Vector3.zero);
    }

    void SetFixedPoint(Vector3 point)
    {
        Edited.lookAtPoint = Action.VirtualTarget.position = point;
        Controller.LookAtFixedPointController.SetValue(point);
        Controller.LookAtFixedPointController.ResetGlobalCoordinate();
    }

    /// <summary>
    /// A camera offset along the camera's own axes: right, up and forward.
    /// </summary>
    static Vector3 CameraOffset(Vector3 value)
    {
        Transform cam = Camera.main.transform;
        return cam.right.normalized * value.x + cam.up.normalized * value.y + cam.forward.normalized * value.z;
    }

    void OnApply()
    {
        if (currentOperation == Operation.EDIT)
        {
            Action.PublicApplyChanges();
            return;
        }
        // AddSpline builds the spline from the window's duration and path and turns the
        // operation to EDIT.
        Action.AddSpline();
        Controller.Initialize(Edited);
        Controller.EnableWidget(currentOperation);
    }

    void OnCreateLookAtSpline()
    {
        // A virtual spline, named after the edited one, that the look-at marker runs along.
        Spline lookAt = new Spline(Edited.LookAtSplineName(), Spline.GetVirtual(), Action.currentScene.Spline.transform);
        Action.currentScene.Splines.Add(lookAt);
        IVE_Main.manager.GetCurrentSceneElement().Element("Splines").Add(lookAt.GetElement());
        Edited.SetLookAtType(SplineLookAtMode.Spline, lookAt);
        Controller.LookAtSplineDrop.SetValueWithoutNotify(lookAt.id);
        Action.CreateBezierPoint();
        Action.ShowBezierCurves(Action.lineBlu.enabled);
    }
}
