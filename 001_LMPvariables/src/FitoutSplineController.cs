/*
 * Builds a UI Toolkit panel for editing splines. It finds named buttons, dropdowns, sliders and a
 * text field in the UIDocument's root and turns user clicks and value changes into public events
 * that other code subscribes to. Some state stays inside the panel: the point slider's value sets
 * the labels on the point buttons, the time slider sets the top of the player slider's range, and
 * the spline dropdown fills the name field and the remove button's label. Start assigns every
 * element field, so Initialize and all the handlers depend on Start having run.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.Video;
using UnityEngine.Windows;

/// <summary>
/// The bool type argument is the data type that Initialize receives.
/// </summary>
public class FitoutSplineController : UIBaseController<bool>
{

    [SerializeField]
    private UIDocument document;
    public override string Name => "FitoutSpline";
    public override UIDocument Document => document;

    [SerializeField]
    private WindowController windowController;
    public override WindowController WindowController => windowController;

    /// <summary>
    /// Each event is raised with ?.Invoke, so an event with no subscribers does nothing. Handlers
    /// get no element references, only the new dropdown text where the event carries a string.
    /// </summary>
    public event Action OnAddObjectSplineBtn;
    public event Action OnAddCameraSplineBtn;
    public event Action<string> OnSelectSplineDrop;
    public event Action OnAddPointBtn;
    public event Action OnViewPointBtn;
    public event Action OnAddPointAfterBtn;
    public event Action OnRemovePointBtn;
    public event Action OnPlayItBtn;
    public event Action OnStopItBtn;
    public event Action OnShowPathBtn;
    public event Action<string> OnLookAtModeChangeDrop;
    public event Action<string> OnSplineModeChangeDrop;
    public event Action<string> OnSplineSpeedChangeDrop;
    public event Action OnApplyChangesBtn;
    public event Action OnResetBtn;
    public event Action OnRemoveSplineBtn;

    /// <summary>
    /// These elements are public but can only be set here, in Start. Until Start runs they are
    /// null.
    /// </summary>
    public DropdownField PathTypeObjectDrop { get; private set; }
    public DropdownField PathTypeCameraDrop { get; private set; }
    public DropdownField SelectSplineDrop { get; private set; }
    public SliderInt SelectPointSlider { get; private set; }
    public Slider PlayerSlider { get; private set; }
    public DropdownField LookAtModeDrop { get; private set; }
    public DropdownField SplineModeDrop { get; private set; }
    public DropdownField SplineSpeedDrop { get; private set; }

    /// <summary>
    /// These elements are private and are looked up by name in Start. Each name must exist in the
    /// document, because Q returns null when nothing matches and the next RegisterCallback call
    /// would throw.
    /// </summary>
    Button
        SplineTabBtn,
        OptionsTabBtn,
        AddObjectSplineBtn,
        AddCameraSplineBtn,
        AddPointBtn,
        PreviousPointBtn,
        ViewPointBtn,
        NextPointBtn,
        AddPointAfterBtn,
        RemovePointBtn,
        PlayItBtn,
        StopItBtn,
        ShowPathBtn,
        ApplyChangesBtn,
        ResetBtn,
        RemoveSplineBtn;
    TextField
        SplineNameField;
    Slider
        TimeSlider;

    TabController tabController;

    void Start()
    {
        // Handlers are lambdas that read fields when they run, not when they are registered. That
        // is why a callback can use an element that Start looks up later, such as RemoveSplineBtn.
        SplineTabBtn = document.rootVisualElement.Q<Button>("spline-tab");
        SplineTabBtn.RegisterCallback<ClickEvent>(evt =>
        {
        });

        OptionsTabBtn = document.rootVisualElement.Q<Button>("options-tab");
        OptionsTabBtn.RegisterCallback<ClickEvent>(evt =>
        {
        });


        VisualElement
            splineContainer = document.rootVisualElement.Q<VisualElement>("spline-container"),
            optionsContainer = document.rootVisualElement.Q<VisualElement>("options-container");

        // Each tab button is handed over together with the container it belongs to, as a (button,
        // container) tuple.
        tabController = new TabController(
            (SplineTabBtn, splineContainer),
            (OptionsTabBtn, optionsContainer)
        );

        AddObjectSplineBtn = document.rootVisualElement.Q<Button>("add-object-btn");
        AddObjectSplineBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnAddObjectSplineBtn?.Invoke();
        });

        PathTypeObjectDrop = document.rootVisualElement.Q<DropdownField>("path-type-object-drop");
        PathTypeObjectDrop.RegisterValueChangedCallback(evt =>
        {

        });

        AddCameraSplineBtn = document.rootVisualElement.Q<Button>("add-camera-btn");
        AddCameraSplineBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnAddCameraSplineBtn?.Invoke();
        });

        PathTypeCameraDrop = document.rootVisualElement.Q<DropdownField>("path-type-camera-drop");
        PathTypeCameraDrop.RegisterValueChangedCallback(evt =>
        {

        });

        // Choosing a spline copies its name into the name field and the remove button. For
        // example, "Path1" gives "Remove Path1".
        SelectSplineDrop = document.rootVisualElement.Q<DropdownField>("select-spline-drop");
        SelectSplineDrop.RegisterValueChangedCallback(evt =>
        {
            RemoveSplineBtn.text = "Remove " + evt.newValue;
            SplineNameField.value = evt.newValue;
        });

        AddPointBtn = document.rootVisualElement.Q<Button>("add-point-btn");
        AddPointBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnAddPointBtn?.Invoke();
        });

        SelectPointSlider = document.rootVisualElement.Q<SliderInt>("select-point-slider");
        // Keeps the per-point button labels showing the selected index. For example, a value of 3
        // gives "View Point 3", "Add Point After 3" and "Remove Point 3".
        SelectPointSlider.RegisterValueChangedCallback(evt =>
        {
            RemovePointBtn.text = string.Format("Remove Spline {0}", evt.newValue);
            AddPointAfterBtn.text = string.Format("Add Point After {0}", evt.newValue);
            RemovePointBtn.text = string.Format("Remove Point {0}", evt.newValue);
            ViewPointBtn.text = string.Format("View Point {0}", evt.newValue);
        });

        PreviousPointBtn = document.rootVisualElement.Q<Button>("previous-point-btn");
        // Steps the selection back by one. Setting value raises the slider's change callback, so
        // the labels above refresh.
        PreviousPointBtn.RegisterCallback<ClickEvent>(evt =>
        {
            SelectPointSlider.value -= 1;
        });

        ViewPointBtn = document.rootVisualElement.Q<Button>("view-point-btn");
        ViewPointBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnViewPointBtn?.Invoke();
        });
        ;
        // Steps the selection forward by one, which refreshes the labels in the same way as the
        // previous button.
        NextPointBtn = document.rootVisualElement.Q<Button>("next-point-btn");
        NextPointBtn.RegisterCallback<ClickEvent>(evt =>
        {
            SelectPointSlider.value += 1;
        });

        AddPointAfterBtn = document.rootVisualElement.Q<Button>("add-point-after-btn");
        // Subscribers are notified first, then the slider's top is raised by one so the new point
        // can be selected. For example, a highValue of 5 becomes 6.
        AddPointAfterBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnAddPointAfterBtn?.Invoke();
            SelectPointSlider.highValue += 1;
        });

        RemovePointBtn = document.rootVisualElement.Q<Button>("remove-point-btn");
        // Subscribers are notified first, then the slider's top is lowered by one, which keeps the
        // range in step with the point count.
        RemovePointBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnRemovePointBtn?.Invoke();
            SelectPointSlider.highValue -= 1;
        });

        PlayerSlider = document.rootVisualElement.Q<Slider>("player-slider");
        PlayerSlider.RegisterValueChangedCallback(evt =>
        {

        });

        PlayItBtn = document.rootVisualElement.Q<Button>("play-btn");
        PlayItBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnPlayItBtn?.Invoke();
        });

        StopItBtn = document.rootVisualElement.Q<Button>("stop-btn");
        StopItBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnStopItBtn?.Invoke();
        });

        SplineNameField = document.rootVisualElement.Q<TextField>("spline-name-field");

        ShowPathBtn = document.rootVisualElement.Q<Button>("show-path-btn");
        ShowPathBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnShowPathBtn?.Invoke();
        });

        TimeSlider = document.rootVisualElement.Q<Slider>("time-slider");
        // The time slider's value becomes the player slider's maximum, so a time of 10 limits
        // playback positions to at most 10.
        TimeSlider.RegisterValueChangedCallback(evt =>
        {
            PlayerSlider.highValue = TimeSlider.value;

        });

        LookAtModeDrop = document.rootVisualElement.Q<DropdownField>("lookat-mode-drop");
        // The three option dropdowns pass their newly chosen text straight to subscribers. Nothing
        // is applied locally.
        LookAtModeDrop.RegisterValueChangedCallback(evt =>
        {
            OnLookAtModeChangeDrop?.Invoke(evt.newValue);
        });

        SplineModeDrop = document.rootVisualElement.Q<DropdownField>("spline-mode-drop");
        SplineModeDrop.RegisterValueChangedCallback(evt =>
        {
            OnSplineModeChangeDrop?.Invoke(evt.newValue);

        });

        SplineSpeedDrop = document.rootVisualElement.Q<DropdownField>("spline-speed-drop");
        SplineSpeedDrop.RegisterValueChangedCallback(evt =>
        {
            OnSplineSpeedChangeDrop?.Invoke(evt.newValue);
        });

        ApplyChangesBtn = document.rootVisualElement.Q<Button>("apply-changes-btn");
        // Nothing here changes the UI itself. Any effect of applying, resetting or removing
        // depends on the subscribers.
        ApplyChangesBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnApplyChangesBtn?.Invoke();
        });


        ResetBtn = document.rootVisualElement.Q<Button>("reset-btn");
        ResetBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnResetBtn?.Invoke();
        });

        RemoveSplineBtn = document.rootVisualElement.Q<Button>("remove-spline-btn");
        RemoveSplineBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnRemoveSplineBtn?.Invoke();
        });

        // Brings the derived UI into line with the elements' starting values, because the change
        // callbacks above only fire on later changes.
        PlayerSlider.highValue = TimeSlider.value;
        SplineNameField.value = SelectSplineDrop.value;
        // If no spline is selected, meaning the value is null or empty, the button reads "None"
        // instead of "Remove ".
        RemoveSplineBtn.text = (!string.IsNullOrEmpty(SplineNameField.value) ? "Remove " + SplineNameField.value : "None");
        ViewPointBtn.text = string.Format("View Point {0}", SelectPointSlider.value);
        AddPointAfterBtn.text = string.Format("Add Point After {0}", SelectPointSlider.value);
        RemovePointBtn.text = string.Format("Remove Point {0}", SelectPointSlider.value);
        // The base Start is called last, after every element field has been assigned.
        base.Start();
    }

    /// <summary>
    /// Runs the same synchronisation as the end of Start, so it must only be called after Start.
    /// Otherwise the element fields are still null.
    /// </summary>
    public override void Initialize(bool data = false)
    {
        PlayerSlider.highValue = TimeSlider.value;
        SplineNameField.value = SelectSplineDrop.value;
        // Uses the same "None" fallback as Start for when the dropdown holds no spline name.
        RemoveSplineBtn.text = (!string.IsNullOrEmpty(SplineNameField.value) ? "Remove " + SplineNameField.value : "None");
        ViewPointBtn.text = string.Format("View Point {0}", SelectPointSlider.value);
        AddPointAfterBtn.text = string.Format("Add Point After {0}", SelectPointSlider.value);
        RemovePointBtn.text = string.Format("Remove Point {0}", SelectPointSlider.value);
    }

}
