/*
 * Drives a UI Toolkit panel for editing a Spline. Start looks up each named control. It then
 * forwards value changes and clicks as C# events that outside code subscribes to, and it shows or
 * hides sections as the dropdowns change. Initialize fills the controls from a Spline with
 * SetValueWithoutNotify, so loading values raises none of those events, and it sets the same
 * visibility from the spline's enums. EnableWidget locks or unlocks controls by operation, and
 * Dispose drops every subscriber before the base cleanup. Initialize and EnableWidget read fields
 * that Start assigns, so Start must have run first.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using IVE_Settings;

public class SplineOptionController : UIBaseController<Spline>
{
    /// <summary>
    /// Root of every lookup in Start; all controls below are found by name inside this document.
    /// </summary>
    [SerializeField] UIDocument document;
    [SerializeField] WindowController windowController;
    public override string Name => "SplineOption";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    // Duration
    public Slider DurationSlider { get; private set; }
    public event Action<float> OnDurationChanged;

    // Object
    public DropdownField SplineTypeDrop { get; private set; }
    public event Action<string> OnSplineTypeChange;
    public Label SplineObjectLabel { get; private set; }
    public Transform SplineObject { get; private set; }

    // Path
    public DropdownField PathTypeDrop { get; private set; }
    public event Action<string> OnPathTypeChange;

    /// <summary>
    /// Wraps the "circle-center" element and relays its vector edits and coordinate-button clicks
    /// through OnCircleCenterChanged and CircleCenterOnCoordinate.
    /// </summary>
    public VectorController CircleCenterController { get; private set; }
    VisualElement CircleCenter;
    public Slider CircleRadius { get; private set; }
    public event Action<float> OnCircleRadiusChanged;
    public event Action<Vector3> OnCircleCenterChanged;
    public event Action<bool> CircleCenterOnCoordinate;
    public event Action OnCenterFromObject;
    Button CenterFromObject;

    // Look at
    public DropdownField LookAtModeDrop { get; private set; }
    public event Action<string> OnLookAtModeChange;

    public DropdownField SplineModeDrop { get; private set; }
    public event Action<string> OnSplineModeChange;
    public SliderInt LapsSlider { get; private set; }
    public event Action<int> OnLapsSliderChange;
    public Toggle ClosedToggle { get; private set; }
    public event Action<bool> OnClosedToggleChange;

    public DropdownField SplineSpeedDrop { get; private set; }
    public event Action<string> OnSplineSpeedChange;

    VisualElement LookAtObjectContainer;
    public Label LookAtObjectLabel { get; private set; }
    Button LookAtObjectBtn;
    public DropdownField LookAtSplineDrop { get; private set; }
    VisualElement LookAtSplineContainer;
    Button CreateLookAtSplineBtn;
    VisualElement LookAtFixedPointContainer;
    public VectorController LookAtFixedPointController { get; private set; }
    VisualElement LookAtFixedPoint;
    Button CenterAsFixedPointBtn;
    Button CenterFixedPointBtn;
    Button ViewFixedPointBtn;
    public event Action<Vector3> OnFixedPointChanged;
    public event Action<bool> FixedPointOnCoordinate;
    public event Action OnViewFixedPoint;
    public event Action OnCenterFixedPoint;
    public event Action OnCenterAsFixedPoint;
    public event Action OnChangeLookAtObject;

    //Buttons
    Button ApplyBtn;
    public Button ResetBtn { get; private set; }
    public event Action OnApplyBtn;
    public event Action OnResetBtn;
    public event Action OnCreateLookAtSplineBtn;

    /// <summary>
    /// Clears all 21 events declared in this class, so listeners from an earlier use of the panel
    /// stop being called and stop being referenced from here; the base cleanup runs only after
    /// that.
    /// </summary>
    public override void Dispose()
    {
        OnSplineTypeChange = null;
        OnPathTypeChange = null;
        OnLookAtModeChange = null;
        OnSplineModeChange = null;
        OnSplineSpeedChange = null;
        OnLapsSliderChange = null;
        OnClosedToggleChange = null;
        OnApplyBtn = null;
        OnResetBtn = null;
        OnCreateLookAtSplineBtn = null;
        OnDurationChanged = null;
        OnCircleRadiusChanged = null;
        OnCircleCenterChanged = null;
        OnCenterFromObject = null;
        OnFixedPointChanged = null;
        CircleCenterOnCoordinate = null;
        FixedPointOnCoordinate = null;
        OnViewFixedPoint = null;
        OnCenterFixedPoint = null;
        OnCenterAsFixedPoint = null;
        OnChangeLookAtObject = null;
        base.Dispose();
    }

    private void Start()
    {
        // Duration
        DurationSlider = document.rootVisualElement.Q<Slider>("spline-duration");
        DurationSlider.RegisterValueChangedCallback(evt => OnDurationChanged?.Invoke(evt.newValue));

        //Object
        SplineObjectLabel = document.rootVisualElement.Q<Label>("spline-object-label");
        SplineTypeDrop = document.rootVisualElement.Q<DropdownField>("spline-type-drop");
        SplineTypeDrop.RegisterValueChangedCallback(evt => OnSplineTypeChange?.Invoke(evt.newValue));

        // Path
        PathTypeDrop = document.rootVisualElement.Q<DropdownField>("path-type-drop");
        PathTypeDrop.RegisterValueChangedCallback(evt => OnPathTypeChange?.Invoke(evt.newValue));
        CircleRadius = document.rootVisualElement.Q<Slider>("circle-radius");
        CircleRadius.RegisterValueChangedCallback(evt => OnCircleRadiusChanged?.Invoke(evt.newValue));
        CircleCenter = document.rootVisualElement.Q<VisualElement>("circle-center");
        CircleCenterController = new VectorController(VectorController.VectorType.Vector3, CircleCenter, true, false, false);
        // Subscribers listen only to this controller's events, never to the inner VectorController
        // directly.
        CircleCenterController.OnVectorChanged += vector => OnCircleCenterChanged?.Invoke(vector);
        CircleCenterController.OnCoordinateButtonClicked += value => CircleCenterOnCoordinate?.Invoke(value);
        // The button lives inside CircleCenter, so it is hidden whenever the circle centre block
        // is hidden, whatever its own display value.
        CenterFromObject = CircleCenter.Q<Button>("center_from_object-btn");
        CenterFromObject.RegisterCallback<ClickEvent>(evt => OnCenterFromObject?.Invoke());
        // Raggio e centro sono visibili solo per la path circolare
        CircleRadius.style.display = DisplayStyle.None;
        CircleCenter.style.display = DisplayStyle.None;

        // Spline e LookAt Mode
        SplineModeDrop = document.rootVisualElement.Q<DropdownField>("spline-mode-drop");
        // The lambda reads LapsSlider and ClosedToggle when the value changes, not when it is
        // registered, so assigning them a few lines below is enough. The mode is upper-cased
        // first: "PingPong" becomes "PINGPONG" and shows both controls, while any mode other than
        // MANY or PINGPONG hides them. Visibility is updated before OnSplineModeChange fires.
        SplineModeDrop.RegisterValueChangedCallback(evt => {
            LapsSlider.style.display = evt.newValue.ToUpper() == "MANY" || evt.newValue.ToUpper() == "PINGPONG" ? DisplayStyle.Flex : DisplayStyle.None;
            ClosedToggle.style.display = LapsSlider.style.display;
            OnSplineModeChange?.Invoke(evt.newValue);
        });
        ClosedToggle = document.rootVisualElement.Q<Toggle>("spline-loop");
        ClosedToggle.RegisterValueChangedCallback(evt => OnClosedToggleChange?.Invoke(evt.newValue));
        LapsSlider = document.rootVisualElement.Q<SliderInt>("laps-slider");
        LapsSlider.RegisterValueChangedCallback(evt => OnLapsSliderChange?.Invoke(evt.newValue));
        SplineSpeedDrop = document.rootVisualElement.Q<DropdownField>("spline-speed-drop");
        SplineSpeedDrop.RegisterValueChangedCallback(evt => OnSplineSpeedChange?.Invoke(evt.newValue));
        LookAtModeDrop = document.rootVisualElement.Q<DropdownField>("lookat-mode-drop");
        // Comparisons here are exact and case-sensitive. Only the container whose name matches the
        // new mode is shown, and a value matching none of the three hides them all. The
        // centre-from-object button is updated only while the path dropdown reads "Circle";
        // otherwise it keeps its previous display state.
        LookAtModeDrop.RegisterValueChangedCallback(evt => {
            LookAtObjectContainer.style.display = evt.newValue == "Object" ? DisplayStyle.Flex : DisplayStyle.None;
            LookAtSplineContainer.style.display = evt.newValue == "Spline" ? DisplayStyle.Flex : DisplayStyle.None;
            LookAtFixedPointContainer.style.display = evt.newValue == "FixedPoint" ? DisplayStyle.Flex : DisplayStyle.None;
            if (PathTypeDrop.value == "Circle")
            {
                CenterFromObject.style.display = evt.newValue == "Object" ? DisplayStyle.Flex : DisplayStyle.None;
            }
            OnLookAtModeChange?.Invoke(evt.newValue);
        });

        // LookAt Object
        LookAtObjectContainer = document.rootVisualElement.Q<VisualElement>("lookat-object-container");
        LookAtObjectLabel = LookAtObjectContainer.Q<Label>("lookat-object-label");
        LookAtObjectBtn = LookAtObjectContainer.Q<Button>("lookat-object-btn");
        LookAtObjectBtn.RegisterCallback<ClickEvent>(evt => OnChangeLookAtObject?.Invoke());

        // LookAt Spline
        LookAtSplineContainer = document.rootVisualElement.Q<VisualElement>("lookat-spline-container");
        LookAtSplineDrop = LookAtSplineContainer.Q<DropdownField>("lookat-spline-drop");
        CreateLookAtSplineBtn = LookAtSplineContainer.Q<Button>("create-lookat-spline-btn");
        CreateLookAtSplineBtn.RegisterCallback<ClickEvent>(evt => OnCreateLookAtSplineBtn?.Invoke());

        //Fixed Point
        LookAtFixedPointContainer = document.rootVisualElement.Q<VisualElement>("lookat-fixedpoint-container");
        LookAtFixedPoint = LookAtFixedPointContainer.Q<VisualElement>("lookat-fixedpoint-position");
        LookAtFixedPointController = new VectorController(VectorController.VectorType.Vector3, LookAtFixedPoint, true, false, false);
        LookAtFixedPointController.OnVectorChanged += vector => OnFixedPointChanged?.Invoke(vector);
        LookAtFixedPointController.OnCoordinateButtonClicked += value => FixedPointOnCoordinate?.Invoke(value);
        ViewFixedPointBtn = LookAtFixedPointContainer.Q<Button>("lookat-fixedpoint-btn");
        ViewFixedPointBtn.RegisterCallback<ClickEvent>(evt => OnViewFixedPoint?.Invoke());
        CenterFixedPointBtn = LookAtFixedPointContainer.Q<Button>("center-fixedpoint-btn");
        CenterFixedPointBtn.RegisterCallback<ClickEvent>(evt => OnCenterFixedPoint?.Invoke());
        CenterAsFixedPointBtn = LookAtFixedPointContainer.Q<Button>("center-as-fixedpoint-btn");
        CenterAsFixedPointBtn.RegisterCallback<ClickEvent>(evt => OnCenterAsFixedPoint?.Invoke());

        // Buttons
        ApplyBtn = document.rootVisualElement.Q<Button>("apply-change-btn");
        ApplyBtn.RegisterCallback<ClickEvent>(evt => OnApplyBtn?.Invoke());
        ResetBtn = document.rootVisualElement.Q<Button>("reset-change-btn");
        ResetBtn.RegisterCallback<ClickEvent>(evt => OnResetBtn?.Invoke());
        // Reached only if every lookup above succeeded, because a missing element throws before
        // this call.
        base.Start();
    }

    /// <summary>
    /// Loads a Spline into the controls and sets section visibility from its pathType, lookAtMode
    /// and splineMode enums rather than from dropdown strings. SetSplineObject may assign
    /// spline.Obj, so this call can change the spline passed in.
    /// </summary>
    public override void Initialize(Spline spline)
    {
        DurationSlider.SetValueWithoutNotify(spline.time);
        // Object
        SetSplineObject(spline);
        // Path
        PathTypeDrop.SetValueWithoutNotify(spline.pathType.ToString());
        LookAtModeDrop.SetValueWithoutNotify(spline.lookAtMode.ToString());
        SplineModeDrop.SetValueWithoutNotify(spline.splineMode.ToString());
        SplineSpeedDrop.SetValueWithoutNotify(spline.speed.ToString());
        SetLookAtObjectLabel(spline);
        CircleRadius.SetValueWithoutNotify(spline.pathRadius);
        CircleCenterController.SetValue(spline.pathCenter);
        // Se la path è diversa da circular allora nascondi
        CircleRadius.style.display = spline.pathType == SplinePath.Circle ? DisplayStyle.Flex : DisplayStyle.None;
        CircleCenter.style.display = spline.pathType == SplinePath.Circle ? DisplayStyle.Flex : DisplayStyle.None;
        // For non-circular paths the button is left untouched, but it is still hidden along with
        // its parent CircleCenter.
        if (spline.pathType == SplinePath.Circle)
        {
            CenterFromObject.style.display = spline.lookAtMode == SplineLookAtMode.Object ? DisplayStyle.Flex : DisplayStyle.None;
        }

        LookAtFixedPointController.SetValue(spline.lookAtPoint);
        LookAtFixedPointController.ResetGlobalCoordinate();

        // Example: splineMode MANY shows the laps slider. With a Circle path the loop toggle stays
        // hidden; with any other path it follows the slider and is shown. Unlike the dropdown
        // callback in Start, this method keeps the toggle hidden for Circle.
        LapsSlider.style.display = spline.splineMode == SplineMode.MANY || spline.splineMode == SplineMode.PINGPONG ? DisplayStyle.Flex : DisplayStyle.None;
        if (spline.pathType == SplinePath.Circle)
        {
            ClosedToggle.style.display = DisplayStyle.None;
        }
        else
        {
            ClosedToggle.style.display = LapsSlider.style.display;
        }
        // Same three-way choice as the look-at dropdown callback, but driven by the enum, so
        // exactly one container shows for Object, Spline or FixedPoint.
        LookAtObjectContainer.style.display = spline.lookAtMode == SplineLookAtMode.Object ? DisplayStyle.Flex : DisplayStyle.None;
        LookAtSplineContainer.style.display = spline.lookAtMode == SplineLookAtMode.Spline ? DisplayStyle.Flex : DisplayStyle.None;
        LookAtFixedPointContainer.style.display = spline.lookAtMode == SplineLookAtMode.FixedPoint ? DisplayStyle.Flex : DisplayStyle.None;

        // Non posso mostarre il bottone CentreFixedPointBtn se il path è diverso da Circle
        CenterFixedPointBtn.style.display = spline.pathType == SplinePath.Circle ? DisplayStyle.Flex : DisplayStyle.None;
    }

    /// <summary>
    /// Starts from the camera defaults and switches to "Object" with the spline's item name only
    /// when Obj is some transform other than the main camera's. Example: Obj null is replaced by
    /// the main camera transform, so the dropdown stays "Camera" and the label reads "Main Camera".
    /// </summary>
    public void SetSplineObject(Spline spline)
    {
        // Caso di default
        SplineTypeDrop.SetValueWithoutNotify("Camera");
        SplineObjectLabel.text = "Main Camera";
        // Se not è null e è diversa dalla camera
        if (spline.Obj == null)
        {
            // Writes back into the spline, so a spline with no object is bound to the main camera
            // from here on.
            spline.Obj = UnityEngine.Camera.main.transform;
        }
        SplineObject = spline.Obj;
        if (spline.Obj != UnityEngine.Camera.main.transform)
        {
            SplineTypeDrop.SetValueWithoutNotify("Object");
            SplineObjectLabel.text = spline.item;
        }
    }

    /// <summary>
    /// Shows the look-at object name only in Object mode; every other mode empties the label.
    /// </summary>
    public void SetLookAtObjectLabel(Spline spline) => LookAtObjectLabel.text = spline.lookAtMode == SplineLookAtMode.Object ? spline.lookAtObject : "";

    /// <summary>
    /// NEW enables only the spline type dropdown. EDIT enables the reset button, the look-at mode
    /// dropdown and the window's close button, and disables the type dropdown. Any other operation
    /// value disables all four.
    /// </summary>
    public void EnableWidget(SplineOptionAction.Operation operation)
    {
        var active = (operation == SplineOptionAction.Operation.NEW);
        var running = (operation == SplineOptionAction.Operation.EDIT);

        SplineTypeDrop.SetEnabled(active);
        ResetBtn.SetEnabled(running);
        WindowController.CloseWindowController.ShowCloseButton(running);
        LookAtModeDrop.SetEnabled(running);
    }
}
