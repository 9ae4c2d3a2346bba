/*
 * Drives a UI Toolkit dialog that edits one timeline event. For each event type it shows only the
 * matching sections and pre-fills their controls. Start looks up every element by name in the
 * UIDocument and wires clicks and value changes either to internal layout helpers or to public
 * events for other code to handle. Initialize takes an event type and an object, hides everything
 * through DisplayNone, then shows the start and duration sliders plus the data container for that
 * type. CurrentType, currentPoint and currentCluster keep state from the last Initialize call, so
 * Apply, Cancel, the spline point buttons and the chart mode dropdowns report against that event.
 * Start must run before Initialize, Dispose or Hide, since all three dereference elements it looks
 * up.
 */
using System;
using System.Collections.Generic;
using SFB;
using UnityEngine;
using UnityEngine.UIElements;
using EventType = IVE_Settings.EventType;

/// <summary>
/// The base class's generic argument is the tuple that Initialize receives: the event type, and an
/// object whose runtime type each case tests with a pattern match.
/// </summary>
public class TimelineDialogController : UIBaseController<(IVE_Settings.EventType eventType, object obj)>
{
    /// <summary>
    /// UIDocument whose root Start queries by element name; the Document override returns it.
    /// </summary>
    [SerializeField] private UIDocument document;

    /// <summary>
    /// Window controller that the WindowController override returns; this class does nothing else
    /// with it.
    /// </summary>
    [SerializeField] private WindowController windowController;

    // Root
    private VisualElement RootContainer;

    // Footer
    private Button ApplyButton;
    /// <summary>
    /// Kept as a field so ShowCancelButton can hide or show it at any time after Start.
    /// </summary>
    private Button CancelButton;

    // Start_Time
    private VisualElement StartTimeButtonsContainer;
    /// <summary>
    /// Parent of the start and duration sliders; ShowStart makes it visible and DisplayNone hides
    /// it again.
    /// </summary>
    private VisualElement DuractionSection;

    /// <summary>
    /// Clicks on these two buttons only raise OnLeftSideButton and OnRightSideButton; the dialog
    /// itself changes nothing.
    /// </summary>
    private Button LeftSideButton;
    private Button RightSideButton;

    // Data Container
    private VisualElement DataSection;

    // Cluster
    private BelneTec.Cluster currentCluster;

    // Camera Move
    private VisualElement CameraMoveContainer;

    // Object Move
    private VisualElement ObjectMoveContainer;
    /// <summary>
    /// Element named vector3 that Start builds ObjectMoveVectorController over.
    /// </summary>
    private VisualElement ObjectMoveV3;

    // Object Generic
    private VisualElement ObjectGenericContainer;

    // Carousel Set
    private VisualElement CarouselSetContainer;

    // Carousel Scroll
    private VisualElement CarouselScrollContainer;

    // Carousel Scroll To
    private VisualElement CarouselScrollToContainer;

    // Carousel Detach
    private VisualElement CarouselDetachContainer;

    // Carousel Attach
    private VisualElement CarouselAttachContainer;

    // Spline
    private VisualElement SplineContainer;
    /// <summary>
    /// Holds the per-point controls, shown only when Initialize receives a spline point instead of
    /// a plain event.
    /// </summary>
    private VisualElement PointContainer;
    private VisualElement PointButtonsContainer;
    /// <summary>
    /// Shows the point number counted from one, so index 0 is displayed as Point n. 1.
    /// </summary>
    private Label PointLabel;
    private Button PointViewBtn;
    private Button ObjToPointBtn;
    private Button PointToCurrentViewBtn;
    /// <summary>
    /// Visible only in the whole-spline branch of the Spline case and hidden while a single point
    /// is edited.
    /// </summary>
    private Button SetSplineLength;
    private VisualElement PointPosition;
    private VisualElement PointRotation;
    private SplineAction.Point currentPoint;

    // Animation Play
    private VisualElement AnimationPlayContainer;

    // Animation Play Back
    private VisualElement AnimationPlayBackContainer;

    // Animation Reset
    private VisualElement AnimationResetContainer;

    // Scene Set
    private VisualElement SceneSetContainer;

    // View Set
    private VisualElement ViewSetContainer;

    // CustomFX
    private VisualElement CustomFXContainer;
    /// <summary>
    /// After ShowCustomFx exactly one of these two is visible, chosen by MeshRendererToggle.
    /// </summary>
    private VisualElement CustomFXIsMeshContainer;
    private VisualElement CustomFXIsNotMeshContainer;

    // Audio Play
    private VisualElement AudioPlayContainer;
    /// <summary>
    /// Opens a native file panel and writes the first chosen path into PathField.
    /// </summary>
    private Button OpenFSButton;

    // Movie Play
    private VisualElement MoviePlayContainer;

    /// <summary>
    /// Shown and hidden together with PlayObjectContainer and MaterialIndexSlider when
    /// PlayObjectToggle changes.
    /// </summary>
    private VisualElement SelectedObjectContainer;

    // Chart - Set
    private VisualElement ChartSetContainer;

    // Chart - Switch
    private VisualElement ChartSwitchContainer;

    // Chart - Index
    private VisualElement ChartIndexContainer;

    // Chart - Animation
    private VisualElement ChartAnimationContainer;
    /// <summary>
    /// ShowLabelTime shows exactly one of these two containers; the infostand one appears only for
    /// InfoStand clusters.
    /// </summary>
    private VisualElement ChartAnimationContentContainer;
    private VisualElement ChartAnimationInfostandContainer;
    /// <summary>
    /// Created in code and appended to the infostand container. It holds one text field per stand
    /// and is rebuilt on each ChartAnimation Initialize.
    /// </summary>
    private VisualElement ScoreContainer;

    // Chart - Show Label
    private VisualElement ChartShowLabelContainer;

    /// <summary>
    /// Event type from the last Initialize call, passed to the Apply and Cancel subscribers. It
    /// starts as Undefined, so a click before any Initialize reports Undefined.
    /// </summary>
    private EventType CurrentType = EventType.Undefined;

    /// <summary>
    /// Name this window reports to the base class.
    /// </summary>
    public override string Name => "TimelineDialog";

    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    /// <summary>
    /// Each ShowStart sets its upper bound from the open controller's MaxTime.
    /// </summary>
    public Slider StartTimeSlider { get; private set; }

    /// <summary>
    /// ShowStart zeroes it only for start-only events. ShowStartDuration keeps its value and sets
    /// its upper bound to MaxTime.
    /// </summary>
    public Slider DurationSlider { get; private set; }

    /// <summary>
    /// Filled from the CameraMove event's Value, converted to bool.
    /// </summary>
    public Toggle SetViewToggle { get; private set; }

    /// <summary>
    /// Selected from the ObjectMove event's Field. When Field matches no choice the index is -1,
    /// and Initialize then falls back to the first choice.
    /// </summary>
    public DropdownField OperationDrop { get; private set; }

    /// <summary>
    /// Edits the ObjectMove vector parsed from the event's Value.
    /// </summary>
    public VectorController ObjectMoveVectorController { get; private set; }

    public DropdownField CarouselSetItemDrop { get; private set; }

    /// <summary>
    /// True only when the CarouselScroll event's Field is left, in any letter case.
    /// </summary>
    public Toggle ScrollLeftToggle { get; private set; }

    /// <summary>
    /// Holds the CarouselScroll event's Value, converted to int.
    /// </summary>
    public SliderInt StepToScrollSlider { get; private set; }

    public DropdownField ScrollToItemDrop { get; private set; }

    /// <summary>
    /// Each change is forwarded, together with the current point index, through
    /// OnPointPositionValueChanged.
    /// </summary>
    public VectorController PointPositionController { get; private set; }

    /// <summary>
    /// Shown only for non-circle paths whose lookAtMode is None; its changes go out through
    /// OnPointRotationValueChanged.
    /// </summary>
    public VectorController PointRotationController { get; private set; }

    /// <summary>
    /// Picks which CustomFX sub-container is shown. While it is on, ShowCustomFx forces the
    /// component and field texts.
    /// </summary>
    public Toggle MeshRendererToggle { get; private set; }

    public DropdownField SelectEffectDrop { get; private set; }

    /// <summary>
    /// Typing meshrenderer in any case here switches MeshRendererToggle on.
    /// </summary>
    public TextField ComponentField { get; private set; }

    public TextField CustomFXField { get; private set; }

    /// <summary>
    /// ValueField and SelectEffectDrop both receive the CustomFX Value in Initialize.
    /// </summary>
    public TextField ValueField { get; private set; }

    /// <summary>
    /// Receives the path chosen in the file panel; Initialize does not fill it.
    /// </summary>
    public TextField PathField { get; private set; }

    /// <summary>
    /// Hidden in Start, and no code in this class shows it again.
    /// </summary>
    public Toggle PlayAwakeToggle { get; private set; }

    public VisualElement PlayObjectContainer { get; private set; }

    public Toggle PlayObjectToggle { get; private set; }

    public Button PlayOnBtn { get; private set; }

    /// <summary>
    /// For movies played on an object, its upper bound is the renderer's material count minus one,
    /// floored at zero. Three materials give a range ending at 2; zero materials give 0.
    /// </summary>
    public SliderInt MaterialIndexSlider { get; private set; }

    /// <summary>
    /// Shows the movie's path after a MoviePlay Initialize.
    /// </summary>
    public Label SelectedObjectLabel { get; private set; }

    public Toggle FlipHorizontalToggle { get; private set; }

    public Toggle FlipVerticalToggle { get; private set; }

    /// <summary>
    /// Only raises OnSetMovieLenght when clicked.
    /// </summary>
    public Button SetMovieLenght { get; private set; }

    /// <summary>
    /// Any change reruns ShowSlidingSliders. That hides the matching sliding slider when the value
    /// is SCALE.
    /// </summary>
    public DropdownField EffectOutDrop { get; private set; }

    public DropdownField EffectInDrop { get; private set; }

    /// <summary>
    /// Filled with the option's FadeTimeIn during a ChartSwitch Initialize.
    /// </summary>
    public Slider FadeInTimeSlider { get; private set; }

    public Slider FadeOutTimeSlider { get; private set; }

    public Slider EffectOutSlidingSlider { get; private set; }

    public Slider EffectInSlidingSlider { get; private set; }

    public DropdownField UpdateVerticalAxisDrop { get; private set; }

    /// <summary>
    /// Holds the ChartIndex event's Value, converted to int.
    /// </summary>
    public SliderInt ChartIndexSlider { get; private set; }

    /// <summary>
    /// The score text fields in stand order, kept in step with ScoreContainer's children. Both are
    /// emptied and refilled together on each ChartAnimation Initialize.
    /// </summary>
    public List<TextField> Score { get; private set; } = new List<TextField>();

    /// <summary>
    /// Defaults to AngleSpan in Start and is visible only for Pie clusters.
    /// </summary>
    public DropdownField PieModeDrop { get; private set; }

    /// <summary>
    /// Defaults to Simple in Start and is visible only for Bar clusters.
    /// </summary>
    public DropdownField BarModeDrop { get; private set; }

    /// <summary>
    /// Start sets both label time sliders to 1 without notifying; a ChartAnimation Initialize
    /// overwrites them.
    /// </summary>
    public Slider LabelInTimeSlider { get; private set; }

    public Slider LabelOutTimeSlider { get; private set; }

    /// <summary>
    /// When on, ScoreContainer is hidden; when off, the per-stand score fields show.
    /// </summary>
    public Toggle RandomScoreToggle { get; private set; }

    public Toggle ShowLabelToggle { get; private set; }

    public event Action OnLeftSideButton;

    public event Action OnRightSideButton;

    /// <summary>
    /// Raised after the window is hidden, with CurrentType as its argument.
    /// </summary>
    public event Action<IVE_Settings.EventType> OnApplyButton;

    /// <summary>
    /// Raised after the window is hidden, with CurrentType as its argument, just like the apply
    /// event.
    /// </summary>
    public event Action<IVE_Settings.EventType> OnCancelButton;

    public event Action OnPlayOnBtn;

    public event Action OnSetMovieLenght;

    public event Action OnSetSplineLength;

    public event Action<bool> OnPlayObjectToggle;

    public event Action<bool> OnFlipHorizontalToggle;

    public event Action<bool> OnFlipVerticalToggle;

    public event Action<int> OnMaterialIndexSlider;

    /// <summary>
    /// Relays the flag from the point position controller's coordinate button.
    /// </summary>
    public event Action<bool> OnCoordinateButtonClicked;

    /// <summary>
    /// The int argument of these three point events is the index of the spline point from the last
    /// spline-point Initialize.
    /// </summary>
    public event Action<int> OnObjToPointBtn;

    public event Action<int> OnPointViewBtn;

    public event Action<int> OnPointToCurrentViewBtn;

    /// <summary>
    /// Carries the new vector and the current point index.
    /// </summary>
    public event Action<Vector3, int> OnPointPositionValueChanged;

    public event Action<Vector3, int> OnPointRotationValueChanged;

    /// <summary>
    /// Hides the sections, drops the subscribers of the events listed here, then lets the base
    /// class finish. It requires Start to have run, because DisplayNone dereferences the looked-up
    /// elements.
    /// </summary>
    public override void Dispose()
    {
        DisplayNone();
        OnApplyButton = null;
        OnCancelButton = null;
        OnLeftSideButton = null;
        OnRightSideButton = null;
        OnPlayOnBtn = null;
        OnCoordinateButtonClicked = null;
        OnObjToPointBtn = null;
        OnPointViewBtn = null;
        OnPointToCurrentViewBtn = null;
        OnPointPositionValueChanged = null;
        OnPointRotationValueChanged = null;
        base.Dispose();
    }

    /// <summary>
    /// Hides every section that Initialize can show; only the listed containers are reset. Some
    /// containers are never hidden here.
    /// </summary>
    private void DisplayNone()
    {
        DuractionSection.style.display = DisplayStyle.None;
        StartTimeSlider.style.display = DisplayStyle.None;
        DurationSlider.style.display = DisplayStyle.None;
        StartTimeButtonsContainer.style.display = DisplayStyle.None;
        // RootContainer is included, so the whole dialog stays hidden until Initialize sets it
        // back to Flex.
        RootContainer.style.display = DisplayStyle.None;
        CameraMoveContainer.style.display = DisplayStyle.None;
        ObjectMoveContainer.style.display = DisplayStyle.None;
        CarouselSetContainer.style.display = DisplayStyle.None;
        CarouselScrollContainer.style.display = DisplayStyle.None;
        CarouselScrollToContainer.style.display = DisplayStyle.None;
        SplineContainer.style.display = DisplayStyle.None;
        CustomFXContainer.style.display = DisplayStyle.None;
        CustomFXIsMeshContainer.style.display = DisplayStyle.None;
        CustomFXIsNotMeshContainer.style.display = DisplayStyle.None;
        AudioPlayContainer.style.display = DisplayStyle.None;
        MoviePlayContainer.style.display = DisplayStyle.None;
        ChartSwitchContainer.style.display = DisplayStyle.None;
        ChartIndexContainer.style.display = DisplayStyle.None;
        ChartAnimationContainer.style.display = DisplayStyle.None;
        ChartShowLabelContainer.style.display = DisplayStyle.None;
        // PointContainer is reset here so a spline point view does not carry over into the next
        // event.
        PointContainer.style.display = DisplayStyle.None;
    }

    // Start is called before the first frame update
    private void Start()
    {
        // Every lookup is by element name. A name missing from the UXML gives null, and the style
        // or callback access that follows would throw.
        DuractionSection =
            Document.rootVisualElement.Q<VisualElement>("duration-section");
        StartTimeSlider = Document.rootVisualElement.Q<Slider>("start-time_slider");
        DurationSlider = Document.rootVisualElement.Q<Slider>("duration_slider");

        RootContainer = Document.rootVisualElement.Q<VisualElement>("root-container");
        // The dialog starts hidden; only Initialize makes the root visible.
        RootContainer.style.display = DisplayStyle.None;
        ApplyButton = Document.rootVisualElement.Q<Button>("apply_btn");
        ApplyButton.RegisterCallback<ClickEvent>(evt =>
        {
            // Hiding comes first, so subscribers run with the dialog already closed and receive
            // the type of the event being edited.
            UIManager.HideWindow<TimelineDialogController>(this);
            OnApplyButton?.Invoke(CurrentType);
        });
        CancelButton = Document.rootVisualElement.Q<Button>("cancel_btn");
        CancelButton.RegisterCallback<ClickEvent>(evt =>
        {
            UIManager.HideWindow<TimelineDialogController>(this);
            OnCancelButton?.Invoke(CurrentType);
        });

        DataSection = Document.rootVisualElement.Q<VisualElement>("data-section");

        // Start Time Container
        StartTimeButtonsContainer =
            Document.rootVisualElement.Q<VisualElement>("start-time-buttons-container");
        // These two buttons are searched only inside the start time buttons container.
        LeftSideButton = StartTimeButtonsContainer.Q<Button>("left-side_btn");
        LeftSideButton.RegisterCallback<ClickEvent>(evt => { OnLeftSideButton?.Invoke(); });
        RightSideButton = StartTimeButtonsContainer.Q<Button>("right-side_btn");
        RightSideButton.RegisterCallback<ClickEvent>(evt => { OnRightSideButton?.Invoke(); });

        // Camera Move Container
        CameraMoveContainer =
            Document.rootVisualElement.Q<VisualElement>("camera-move-container");
        SetViewToggle = Document.rootVisualElement.Q<Toggle>("setView-toggle");

        // Object Move Container
        ObjectMoveContainer =
            Document.rootVisualElement.Q<VisualElement>("object-move-container");
        OperationDrop = Document.rootVisualElement.Q<DropdownField>("operation-drop");
        ObjectMoveV3 = Document.rootVisualElement.Q<VisualElement>("vector3");
        // Built over the vector3 element with the same flag arguments as the point position
        // controller.
        ObjectMoveVectorController = new VectorController(VectorController.VectorType.Vector3, ObjectMoveV3, true, false, false);

        // Carousel Set Container
        CarouselSetContainer =
            Document.rootVisualElement.Q<VisualElement>("carousel-set-container");
        CarouselSetItemDrop =
            Document.rootVisualElement.Q<DropdownField>("carousel-set-item-drop");

        // Carousel Scroll Container
        CarouselScrollContainer =
            Document.rootVisualElement.Q<VisualElement>("carousel-scroll-container");
        ScrollLeftToggle = Document.rootVisualElement.Q<Toggle>("scroll-left-toggle");
        StepToScrollSlider =
            Document.rootVisualElement.Q<SliderInt>("step-to-scroll-sliderInt");

        // Carousel Scroll To Container
        CarouselScrollToContainer =
            Document.rootVisualElement.Q<VisualElement>("carousel-scrollto-container");
        ScrollToItemDrop =
            Document.rootVisualElement.Q<DropdownField>("scroll-to-item-drop");

        // Spline Container
        SplineContainer = Document.rootVisualElement.Q<VisualElement>("spline-container");
        SetSplineLength = SplineContainer.Q<Button>("spline-length_btn");
        // Only raises OnSetSplineLength; no value is read here.
        SetSplineLength.RegisterCallback<ClickEvent>(evt => OnSetSplineLength?.Invoke());
        PointContainer = Document.rootVisualElement.Q<VisualElement>("point-container");
        PointButtonsContainer =
            PointContainer.Q<VisualElement>("point-buttons-container");
        PointLabel = PointButtonsContainer.Q<Label>("point-label");
        ObjToPointBtn = PointButtonsContainer.Q<Button>("obj-to-point_btn");
        ObjToPointBtn.RegisterCallback<ClickEvent>(evt =>
        {
            // Reads the index of the point stored by the last spline-point Initialize.
            OnObjToPointBtn?.Invoke(currentPoint.index);
        });
        PointViewBtn = PointButtonsContainer.Q<Button>("point-view_btn");
        PointViewBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnPointViewBtn?.Invoke(currentPoint.index);
        });
        PointToCurrentViewBtn =
            PointButtonsContainer.Q<Button>("set-point-current-view_btn");
        PointToCurrentViewBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnPointToCurrentViewBtn?.Invoke(currentPoint.index);
        });

        PointPosition = PointContainer.Q<VisualElement>("point-position");
        PointRotation = PointContainer.Q<VisualElement>("point-rotation");
        PointPositionController = new VectorController(VectorController.VectorType.Vector3, PointPosition, true, false, false);
        // Controller events are wrapped so outside code subscribes only to this dialog's events,
        // which add the point index.
        PointPositionController.OnCoordinateButtonClicked += (bool value) => OnCoordinateButtonClicked?.Invoke(value);
        PointPositionController.OnVectorChanged += (Vector3 value) => OnPointPositionValueChanged?.Invoke(value, currentPoint.index);
        // Rotation uses a different flag set and an Accuracy of 1. Its values are forwarded with
        // the current point index.
        PointRotationController = new VectorController(VectorController.VectorType.Vector3, PointRotation, false, false, true);
        PointRotationController.OnVectorChanged += (Vector3 value) => OnPointRotationValueChanged?.Invoke(value, currentPoint.index);
        PointRotationController.Accuracy = 1;

        // Custom FX
        CustomFXContainer =
            Document.rootVisualElement.Q<VisualElement>("customfx-container");
        CustomFXIsMeshContainer =
            Document.rootVisualElement.Q<VisualElement>("component-isMesh-container");
        CustomFXIsNotMeshContainer =
            Document.rootVisualElement.Q<VisualElement>("component-isNotMesh-container");
        MeshRendererToggle =
            Document.rootVisualElement.Q<Toggle>("mesh-renderer_toggle");
        // Toggling re-lays out the CustomFX section. When turned on, ShowCustomFx also overwrites
        // the component and field texts.
        MeshRendererToggle.RegisterValueChangedCallback(_ =>
        {
            ShowCustomFx();
        });
        SelectEffectDrop =
            Document.rootVisualElement.Q<DropdownField>("select-effect-drop");
        ComponentField = Document.rootVisualElement.Q<TextField>("component-field");
        ComponentField.RegisterValueChangedCallback(evt =>
        {
            // A component name of meshrenderer in any case turns the toggle on and applies the
            // mesh layout. Any other text leaves the toggle as it is.
            if (evt.newValue.ToLower() == "meshrenderer")
            {
                // Set without notify so the toggle's own callback does not run ShowCustomFx a
                // second time.
                MeshRendererToggle.SetValueWithoutNotify(true);
                ShowCustomFx();
            }
        });
        CustomFXField = Document.rootVisualElement.Q<TextField>("field-field");
        ValueField = Document.rootVisualElement.Q<TextField>("value-field");

        // Audioplay Container
        AudioPlayContainer =
            Document.rootVisualElement.Q<VisualElement>("audio-play-container");
        PathField = Document.rootVisualElement.Q<TextField>("path-field");
        OpenFSButton = Document.rootVisualElement.Q<Button>("open-fs_btn");
        OpenFSButton.RegisterCallback<ClickEvent>(evt =>
        {
            var paths = Array.Empty<string>();
            var extensions = new[] { new ExtensionFilter("Image Files", Constants.AudioExt) };
            // Multiselect is false. Only the first returned path is used, and an empty result
            // leaves PathField unchanged.
            paths = StandaloneFileBrowser.OpenFilePanel("Choose an audio", "", extensions, false);

            if (paths.Length <= 0) return;

            PathField.value = paths[0];
        });

        // Movieplay Container
        MoviePlayContainer =
            Document.rootVisualElement.Q<VisualElement>("movie-play-container");
        PlayAwakeToggle = Document.rootVisualElement.Q<Toggle>("play-awake_check");
        // Hidden once here; none of the dialog's layout methods touch it later.
        PlayAwakeToggle.style.display = DisplayStyle.None;
        PlayObjectContainer =
            Document.rootVisualElement.Q<VisualElement>("play-on-container");
        SelectedObjectContainer =
            Document.rootVisualElement.Q<VisualElement>("selected-object-container");
        SelectedObjectLabel = Document.rootVisualElement.Q<Label>("selected-obj_label");
        PlayObjectToggle = Document.rootVisualElement.Q<Toggle>("play-object_check");
        // The three containers follow the toggle's value, and subscribers receive the value after
        // the layout has changed.
        PlayObjectToggle.RegisterValueChangedCallback(evt =>
        {
            PlayObjectContainer.style.display = evt.newValue
                ? DisplayStyle.Flex
                : DisplayStyle.None;
            // MaterialIndexSlider is assigned further down in Start. The lambda reads the field
            // only when the toggle changes, after Start has finished.
            MaterialIndexSlider.style.display = evt.newValue
                ? DisplayStyle.Flex
                : DisplayStyle.None;
            SelectedObjectContainer.style.display = evt.newValue
                ? DisplayStyle.Flex
                : DisplayStyle.None;
            OnPlayObjectToggle?.Invoke(evt.newValue);
        });
        PlayOnBtn = Document.rootVisualElement.Q<Button>("play-on_btn");
        PlayOnBtn.RegisterCallback<ClickEvent>(evt => OnPlayOnBtn?.Invoke());
        SetMovieLenght = Document.rootVisualElement.Q<Button>("movie-length_btn");
        SetMovieLenght.RegisterCallback<ClickEvent>(evt => OnSetMovieLenght?.Invoke());
        MaterialIndexSlider =
            Document.rootVisualElement.Q<SliderInt>("material-index_slider");
        MaterialIndexSlider.RegisterValueChangedCallback(evt => OnMaterialIndexSlider?.Invoke(evt.newValue));
        FlipHorizontalToggle =
            Document.rootVisualElement.Q<Toggle>("flip-horizontal_check");
        FlipHorizontalToggle.RegisterValueChangedCallback(evt =>
            OnFlipHorizontalToggle?.Invoke(evt.newValue));
        FlipVerticalToggle =
            Document.rootVisualElement.Q<Toggle>("flip-vertical_check");
        FlipVerticalToggle.RegisterValueChangedCallback(evt =>
            OnFlipVerticalToggle?.Invoke(evt.newValue));

        // Chart
        // Switch
        ChartSwitchContainer =
            Document.rootVisualElement.Q<VisualElement>("chart-switch-container");
        EffectOutDrop = Document.rootVisualElement.Q<DropdownField>("effect-out_drop");
        // Set without notify during Initialize, so ShowSlidingSliders is called there explicitly.
        EffectOutDrop.RegisterValueChangedCallback(evt =>
        {
            ShowSlidingSliders();
        });
        EffectInDrop = Document.rootVisualElement.Q<DropdownField>("effect-in_drop");
        EffectInDrop.RegisterValueChangedCallback(evt =>
        {
            ShowSlidingSliders();
        });
        FadeInTimeSlider =
            Document.rootVisualElement.Q<Slider>("fade-in-time_slider");
        FadeOutTimeSlider =
            Document.rootVisualElement.Q<Slider>("fade-out-time_slider");
        EffectOutSlidingSlider =
            Document.rootVisualElement.Q<Slider>("effect-out-sliding_slider");
        EffectInSlidingSlider =
            Document.rootVisualElement.Q<Slider>("effect-in-sliding_slider");

        // Index
        ChartIndexContainer =
            Document.rootVisualElement.Q<VisualElement>("chart-Index-container");
        UpdateVerticalAxisDrop =
            Document.rootVisualElement.Q<DropdownField>("update-vertical-axis_drop");
        ChartIndexSlider =
            Document.rootVisualElement.Q<SliderInt>("chart-index_slider");

        // Animation
        ChartAnimationContainer =
            Document.rootVisualElement.Q<VisualElement>("chart-animation-container");
        ChartAnimationContentContainer =
            Document.rootVisualElement.Q<VisualElement>("chart-animation-content-container");
        ChartAnimationInfostandContainer =
            Document.rootVisualElement.Q<VisualElement>(
                "infostand-score-animation-container");
        // Built in code and added under the infostand container, so RandomScoreToggle can hide
        // just the score fields and Initialize can rebuild them.
        ScoreContainer = new VisualElement();
        ChartAnimationInfostandContainer.Add(ScoreContainer);

        PieModeDrop = Document.rootVisualElement.Q<DropdownField>("pie-mode_drop");
        // A mode change re-evaluates the label slider visibility for the cluster of the last
        // ChartAnimation. With no cluster yet, ShowLabelTime returns at once.
        PieModeDrop.RegisterValueChangedCallback(evt =>
        {
            ShowLabelTime(currentCluster);
        });
        BarModeDrop = Document.rootVisualElement.Q<DropdownField>("bar-mode_drop");
        BarModeDrop.RegisterValueChangedCallback(evt =>
        {
            ShowLabelTime(currentCluster);
        });

        LabelInTimeSlider =
            Document.rootVisualElement.Q<Slider>("label-in-time_slider");
        LabelOutTimeSlider =
            Document.rootVisualElement.Q<Slider>("label-out-time_slider");
        RandomScoreToggle =
            Document.rootVisualElement.Q<Toggle>("random-score_toggle");
        // Inverse mapping: random scores on hides the manual score fields.
        RandomScoreToggle.RegisterValueChangedCallback(evt =>
        {
            ScoreContainer.style.display = evt.newValue
                ? DisplayStyle.None
                : DisplayStyle.Flex;
        });
        // Defaults used until a ChartAnimation Initialize overwrites them; no callbacks fire.
        LabelInTimeSlider.SetValueWithoutNotify(1);
        LabelOutTimeSlider.SetValueWithoutNotify(1);
        PieModeDrop.SetValueWithoutNotify("AngleSpan");
        BarModeDrop.SetValueWithoutNotify("Simple");

        // Chart Show Label
        ChartShowLabelContainer =
            Document.rootVisualElement.Q<VisualElement>("chart-show-label-container");
        ShowLabelToggle = Document.rootVisualElement.Q<Toggle>("show-label_check");

        // The base Start runs only after every lookup and registration is done.
        base.Start();
    }

    /// <summary>
    /// Every call starts from DisplayNone, then shows the root and the data section. Start-only
    /// cases hide the data section again. If obj does not have the type a case expects, that case
    /// shows its container with whatever values the controls already hold.
    /// </summary>
    public override void Initialize((IVE_Settings.EventType eventType, object obj) dialog)
    {
        DisplayNone();

        RootContainer.style.display = DisplayStyle.Flex;
        DataSection.style.display = DisplayStyle.Flex;

        CurrentType = dialog.eventType;

        switch (dialog.eventType)
        {
            // Show and hide need only a start time, and ShowStart silently resets the duration to
            // zero.
            case EventType.ObjectShow:
                ShowStart();
                DataSection.style.display = DisplayStyle.None;
                break;
            case EventType.ObjectHide:
                ShowStart();
                DataSection.style.display = DisplayStyle.None;
                break;
            case EventType.ObjectMove:
                ShowStartDuration();
                ObjectMoveContainer.style.display = DisplayStyle.Flex;
                // OperationDrop falls back to the first choice when Field matches none of its
                // choices.
                if (dialog.obj is IVE_Settings.Event eventObjMove)
                {
                    OperationDrop.SetValueWithoutNotify(eventObjMove.Field);
                    if (OperationDrop.index < 0) OperationDrop.index = 0;

                    // The cast expects the parser to return a float array for the Vector kind. For
                    // example, three numbers give x, y and z.
                    var loc = (float[])Engine.setting.getValFromString("Vector", eventObjMove.Value);
                    if (loc.Length < 2) ObjectMoveVectorController.SetValue(Vector3.zero);
                    else
                    {
                        // Only lengths below two fall back to zero; a two-entry array leaves z at
                        // zero.
                        ObjectMoveVectorController.SetValue(new Vector3(
                            loc[0],
                            loc[1],
                            loc.Length > 2 ? loc[2] : 0f
                        ));
                    }
                }
                break;
            // Both reset types fall through to the same start-only layout.
            case EventType.ObjectReset:
            case EventType.ObjectResetState:
                ShowStart();
                DataSection.style.display = DisplayStyle.None;
                break;
            case EventType.CarouselSet:
                ShowStart();
                DataSection.style.display = DisplayStyle.None;
                break;
            case EventType.CarouselScroll:
                ShowStartDuration();
                CarouselScrollContainer.style.display = DisplayStyle.Flex;
                if (dialog.obj is IVE_Settings.Event eventCarouselScroll)
                {
                    // Any letter case of left counts; every other Field value means right.
                    ScrollLeftToggle.SetValueWithoutNotify(
                        eventCarouselScroll.Field.ToLower() == "left");
                    StepToScrollSlider.SetValueWithoutNotify(SettingManager
                        .ConvertToInt(eventCarouselScroll.Value));
                }
                break;
            case EventType.CarouselScrollTo:
                ShowStartDuration();
                CarouselScrollToContainer.style.display = DisplayStyle.Flex;
                if (dialog.obj is IVE_Settings.Event eventCarouselScrollTo)
                {
                    // Value names the target item, and an unknown name falls back to the first
                    // choice.
                    ScrollToItemDrop.SetValueWithoutNotify(eventCarouselScrollTo.Value);
                    if (ScrollToItemDrop.index < 0) ScrollToItemDrop.index = 0;
                }
                break;
            case EventType.CarouselDetach:
                ShowStartDuration();
                DataSection.style.display = DisplayStyle.None;
                break;
            case EventType.CarouselAttach:
                ShowStartDuration();
                DataSection.style.display = DisplayStyle.None;
                break;
            case EventType.Spline:
                // Spline has two modes: a single point when obj is a point, or the whole spline
                // with a start and duration.
                SplineContainer.style.display = DisplayStyle.Flex;
                if (dialog.obj is SplineAction.Point splinePoint)
                {
                    currentPoint = splinePoint;
                    // Start buttons are hidden and DuractionSection stays hidden from DisplayNone,
                    // so no timing is shown for a single point.
                    StartTimeButtonsContainer.style.display = DisplayStyle.None;
                    SetSplineLength.style.display = DisplayStyle.None;
                    PointContainer.style.display = DisplayStyle.Flex;
                    PointLabel.text = $"Point n. {splinePoint.index + 1}";

                    // Circle paths hide the view, position and rotation controls, leaving the
                    // object-to-point and point view buttons.
                    if (splinePoint.pathType == IVE_Settings.SplinePath.Circle)
                    {
                        PointToCurrentViewBtn.style.display = DisplayStyle.None;
                        PointPosition.style.display = DisplayStyle.None;
                        PointRotation.style.display = DisplayStyle.None;
                    }
                    else
                    {
                        // Values are set first; then the controls are shown.
                        PointPositionController.SetValue(splinePoint.place.pos);
                        PointRotationController.SetValue(splinePoint.place.rot);
                        PointToCurrentViewBtn.style.display = DisplayStyle.Flex;
                        PointPosition.style.display = DisplayStyle.Flex;
                        // Rotation is shown only when lookAtMode is None.
                        PointRotation.style.display = splinePoint.lookAtMode != IVE_Settings.SplineLookAtMode.None ? DisplayStyle.None : DisplayStyle.Flex;
                    }
                }
                else
                {
                    // Without a point the spline is timed like other events, and its length button
                    // shows.
                    ShowStartDuration();
                    PointContainer.style.display = DisplayStyle.None;
                    SetSplineLength.style.display = DisplayStyle.Flex;
                }
                break;
            case EventType.CameraMove:
                ShowStartDuration();
                CameraMoveContainer.style.display = DisplayStyle.Flex;
                if (dialog.obj is IVE_Settings.Event cameraMove)
                {
                    // The Value text is converted to bool for the toggle.
                    SetViewToggle.SetValueWithoutNotify(
                       SettingManager.ConvertToBool(cameraMove.Value));
                }
                break;
            case EventType.AnimationPlay:
                ShowStartDuration();
                DataSection.style.display = DisplayStyle.None;
                break;
            case EventType.AnimationPlayBack:
                ShowStartDuration();
                DataSection.style.display = DisplayStyle.None;
                break;
            case EventType.AnimationReset:
                ShowStart();
                DataSection.style.display = DisplayStyle.None;
                break;
            case EventType.SceneSet:
                ShowStart();
                DataSection.style.display = DisplayStyle.None;
                break;
            case EventType.ViewSet:
                ShowStart();
                DataSection.style.display = DisplayStyle.None;
                break;
            case EventType.ChartSet:
                ShowStart();
                DataSection.style.display = DisplayStyle.None;
                break;
            case EventType.ChartSwitch:
                ShowStart();
                ChartSwitchContainer.style.display = DisplayStyle.Flex;
                // Chart switch takes an option object, not an Event; effect names are matched by
                // their ToString text.
                if (dialog.obj is BelneTec.Option optionChart)
                {
                    EffectOutDrop.SetValueWithoutNotify(
                        optionChart.FadeEffectOut.ToString());
                    if (EffectOutDrop.index < 0) EffectOutDrop.index = 0;
                    // The out-effect dropdown's label is explicitly set visible here.
                    EffectOutDrop.labelElement.style.display = DisplayStyle.Flex;
                    EffectInDrop.SetValueWithoutNotify(
                        optionChart.FadeEffectIn.ToString());
                    if (EffectInDrop.index < 0) EffectInDrop.index = 0;
                    FadeInTimeSlider.SetValueWithoutNotify(optionChart.FadeTimeIn);
                    FadeOutTimeSlider.SetValueWithoutNotify(optionChart.FadeTimeOut);
                    EffectOutSlidingSlider.SetValueWithoutNotify(
                        optionChart.EffectOutSlidingSpace);
                    EffectInSlidingSlider.SetValueWithoutNotify(
                        optionChart.EffectInSlidingSpace);

                    // Needed because SetValueWithoutNotify above did not fire the dropdown
                    // callbacks that normally call this.
                    ShowSlidingSliders();
                }
                break;
            case EventType.ChartIndex:
                ShowStartDuration();
                ChartIndexContainer.style.display = DisplayStyle.Flex;
                if (dialog.obj is IVE_Settings.Event chartIndex)
                {
                    UpdateVerticalAxisDrop.SetValueWithoutNotify(
                        chartIndex.Field);
                    if (UpdateVerticalAxisDrop.index < 0) UpdateVerticalAxisDrop.index = 0;
                    ChartIndexSlider.SetValueWithoutNotify(SettingManager
                        .ConvertToInt(chartIndex.Value));
                }

                break;
            case EventType.ChartAnimation:
                ShowStartDuration();
                ChartAnimationContainer.style.display = DisplayStyle.Flex;
                if (dialog.obj is IVE_Settings.Event chartAnimation)
                {
                    // RandomScoreToggle and the label times both read Field. Both mode dropdowns
                    // get the same Component string, and the one whose choices lack it falls back
                    // to index 0.
                    RandomScoreToggle.SetValueWithoutNotify(
                        SettingManager.ConvertToBool(chartAnimation
                            .Field));
                    PieModeDrop.SetValueWithoutNotify(chartAnimation.Component);
                    if (PieModeDrop.index < 0) PieModeDrop.index = 0;
                    BarModeDrop.SetValueWithoutNotify(
                        chartAnimation.Component);
                    if (BarModeDrop.index < 0) BarModeDrop.index = 0;

                    // The first entry sets the in time. The out time changes only when a second
                    // entry exists and otherwise keeps its earlier value.
                    var _value = (float[])Engine.setting.getValFromString("Vector", chartAnimation.Field);
                    LabelInTimeSlider.SetValueWithoutNotify(_value[0]);
                    if (_value.Length > 1)
                        LabelOutTimeSlider.SetValueWithoutNotify(_value[1]);

                    // Old score fields leave both the container and the list before rebuilding, so
                    // the two stay in step.
                    foreach (var textField in Score)
                    {
                        ScoreContainer.Remove(textField);
                    }
                    Score.Clear();

                    // currentCluster is replaced on every ChartAnimation Initialize, with null
                    // when no cluster matches. The mode dropdown callbacks then do nothing.
                    currentCluster = IVE_MainChart.ChartData.GetClusterFromGameObject(chartAnimation.Object3d);
                    if (currentCluster != null)
                    {
                        ShowLabelTime(currentCluster);
                        // Scores are comma separated, with empty entries dropped. For example,
                        // 5,,7 gives two scores, so stand 0 gets 5, stand 1 gets 7 and a third
                        // stand stays empty.
                        var scores = chartAnimation.Value.Split(',', StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < currentCluster.Stands.Count; i++)
                        {
                            // Each field is labelled with its stand's name; fields beyond the
                            // number of scores stay empty.
                            var textField = new TextField(currentCluster.Stands[i].name);
                            if (scores.Length > i)
                            {
                                textField.SetValueWithoutNotify(scores[i]);
                            }
                            ScoreContainer.Add(textField);
                            Score.Add(textField);
                        }
                    }
                    // Applied from the current toggle value because the toggle was set silently
                    // above.
                    ScoreContainer.style.display = RandomScoreToggle.value
                        ? DisplayStyle.None
                        : DisplayStyle.Flex;
                }

                break;
            case EventType.ChartShowLabel:
                ShowStartDuration();
                ChartShowLabelContainer.style.display = DisplayStyle.Flex;
                if (dialog.obj is IVE_Settings.Event chartShowLabel)
                {
                    // The Value text is converted to bool for the show label toggle.
                    ShowLabelToggle.SetValueWithoutNotify(
                        SettingManager.ConvertToBool(chartShowLabel.Value));
                }
                break;
            case EventType.CustomFX:
                ShowStartDuration();
                CustomFXContainer.style.display = DisplayStyle.Flex;
                if (dialog.obj is IVE_Settings.Event customFX)
                {
                    // All three texts are set silently, so ComponentField's callback does not run
                    // here.
                    ComponentField.SetValueWithoutNotify(customFX.Component);
                    CustomFXField.SetValueWithoutNotify(customFX.Field);
                    ValueField.SetValueWithoutNotify(customFX.Value);
                    SelectEffectDrop.SetValueWithoutNotify(customFX.Value);
                    if (SelectEffectDrop.index < 0) SelectEffectDrop.index = 0;

                    // A case-insensitive match on the component name decides the toggle. When it
                    // is on, ShowCustomFx then rewrites the texts to MeshRenderer and Material.
                    var COMPONENT_IS_MESHRENDERER =
                        ComponentField.value.ToLower() == "meshrenderer";
                    MeshRendererToggle.SetValueWithoutNotify(COMPONENT_IS_MESHRENDERER);

                    ShowCustomFx();
                }
                break;
            case EventType.AudioPlay:
                ShowStartDuration();
                DataSection.style.display = DisplayStyle.None;
                break;
            case EventType.MoviePlay:
                ShowStartDuration();
                MoviePlayContainer.style.display = DisplayStyle.Flex;
                if (dialog.obj is IVE_Settings.Movie movie)
                {
                    // Values are copied into the controls whatever the layout below hides.
                    PlayObjectToggle.SetValueWithoutNotify(movie.playOnObject);
                    MaterialIndexSlider.SetValueWithoutNotify(movie.materialIndex);
                    // The slider's upper bound is updated only for on-object playback; otherwise
                    // it keeps its previous value.
                    if (movie.playOnObject)
                        MaterialIndexSlider.highValue = Mathf.Max(0, movie.originalRenderer.materials.Length - 1);
                    FlipHorizontalToggle.SetValueWithoutNotify(movie.flipHorizontal);
                    FlipVerticalToggle.SetValueWithoutNotify(movie.flipVertical);

                    SelectedObjectLabel.text = movie.path;

                    // The chained assignment hides all four elements, including PlayObjectToggle
                    // itself, whatever playOnObject is; the values set above remain in the
                    // controls.
                    PlayObjectContainer.style.display = PlayObjectToggle.style.display = MaterialIndexSlider.style.display =
                        SelectedObjectContainer.style.display = DisplayStyle.None;
                }

                break;
            default:
                // Nothing to do
                break;
        }
    }

    /// <summary>
    /// The default true shows the Cancel button and false hides it. DisplayNone and Initialize
    /// never touch it, so the choice lasts across dialogs.
    /// </summary>
    public void ShowCancelButton(bool mode = true)
    {
        CancelButton.style.display = mode ? DisplayStyle.Flex : DisplayStyle.None;
    }

    /// <summary>
    /// Hides only the root before the base hide; inner sections keep their display until the next
    /// DisplayNone.
    /// </summary>
    protected override void Hide()
    {
        RootContainer.style.display = DisplayStyle.None;

        base.Hide();
    }

    /// <summary>
    /// With setDuration true the duration slider is silently zeroed; ShowStartDuration passes false
    /// so an existing duration survives. The start slider's bound is the MaxTime of the controller
    /// returned for the two controller types, narrowed to float.
    /// </summary>
    private void ShowStart(bool setDuration = true)
    {
        DuractionSection.style.display = DisplayStyle.Flex;
        StartTimeButtonsContainer.style.display = DisplayStyle.Flex;
        StartTimeSlider.style.display = DisplayStyle.Flex;
        StartTimeSlider.highValue =
            (float)UIManager.GetOpenWindowController<TimelineController, SplineController>().MaxTime;
        if (setDuration) DurationSlider.SetValueWithoutNotify(0);
    }

    /// <summary>
    /// Builds on ShowStart, then also shows the duration slider with the same MaxTime bound.
    /// </summary>
    private void ShowStartDuration()
    {
        ShowStart(false);
        DurationSlider.style.display = DisplayStyle.Flex;
        DurationSlider.highValue =
            (float)UIManager.GetOpenWindowController<TimelineController, SplineController>().MaxTime;
    }

    /// <summary>
    /// A null cluster leaves the chart animation layout unchanged.
    /// </summary>
    private void ShowLabelTime(BelneTec.Cluster cluster)
    {
        if (cluster == null) return;
        ChartAnimationContentContainer.style.display = cluster.Type == BelneTec.DataSetType.InfoStand ? DisplayStyle.None : DisplayStyle.Flex;
        ChartAnimationInfostandContainer.style.display = cluster.Type == BelneTec.DataSetType.InfoStand ? DisplayStyle.Flex : DisplayStyle.None;

        // Each mode dropdown appears only for its own chart type; other types hide both.
        PieModeDrop.style.display = cluster.Type == BelneTec.DataSetType.Pie ? DisplayStyle.Flex : DisplayStyle.None;
        BarModeDrop.style.display = cluster.Type == BelneTec.DataSetType.Bar ? DisplayStyle.Flex : DisplayStyle.None;

        // Label sliders follow the type overload. A Pie cluster in OverTime mode hides both
        // sliders, while a Bar cluster in any mode but Simple shows them.
        if (ShowLabelTime(cluster.Type))
        {
            LabelInTimeSlider.style.display = LabelOutTimeSlider.style.display = DisplayStyle.Flex;
        }
        else
        {
            LabelInTimeSlider.style.display = LabelOutTimeSlider.style.display = DisplayStyle.None;
        }
    }

    /// <summary>
    /// Returns false only for Pie in OverTime mode or Bar in Simple mode; every other type,
    /// including InfoStand, gives true.
    /// </summary>
    private bool ShowLabelTime(BelneTec.DataSetType type)
    {
        // The check compares against enum names, so the dropdown choices must hold those exact
        // strings.
        if (type == BelneTec.DataSetType.Pie && PieModeDrop.value == IVE_Pie_Manager.AnimationMode.OverTime.ToString()) return false;
        if (type == BelneTec.DataSetType.Bar && BarModeDrop.value == IVE_Bar_Manager.AnimationMode.Simple.ToString()) return false;
        return true;
    }

    /// <summary>
    /// Compared case-sensitively with SCALE; any other value, empty included, shows that sliding
    /// slider.
    /// </summary>
    private void ShowSlidingSliders()
    {
        EffectOutSlidingSlider.style.display = new StyleEnum<DisplayStyle>(EffectOutDrop.value == "SCALE" ? DisplayStyle.None : DisplayStyle.Flex);
        EffectInSlidingSlider.style.display = new StyleEnum<DisplayStyle>(EffectInDrop.value == "SCALE" ? DisplayStyle.None : DisplayStyle.Flex);
    }

    /// <summary>
    /// With the toggle on, the component and field texts are overwritten silently, so
    /// ComponentField's callback does not fire again.
    /// </summary>
    private void ShowCustomFx()
    {
        if (MeshRendererToggle.value)
        {
            ComponentField.SetValueWithoutNotify("MeshRenderer");
            CustomFXField.SetValueWithoutNotify("Material");
        }

        CustomFXIsMeshContainer.style.display = MeshRendererToggle.value
            ? DisplayStyle.Flex
            : DisplayStyle.None;
        CustomFXIsNotMeshContainer.style.display = MeshRendererToggle.value
            ? DisplayStyle.None
            : DisplayStyle.Flex;
    }
}
