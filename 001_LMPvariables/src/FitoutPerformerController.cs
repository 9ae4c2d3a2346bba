/*
 * Drives the performer-editing window. Start finds each control in the UIDocument by element name,
 * builds a two-tab TabController for the performer and placement panels, wraps the position,
 * rotation and scale editors in VectorControllers, and turns each value change or click into a
 * public event. Initialize loads a PerformerSettings into the controls and switches between the
 * edit layout and the add-performer panel, based on whether the settings index is negative. The
 * live camera dropdown also holds silhouette entries, and ShowLiveCamera compares against
 * Performer.Play.Silhouette.Count to decide whether camera options are visible.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

public class FitoutPerformerController : UIBaseController<IVE_Settings.PerformerSettings>
{

    [SerializeField] UIDocument document;
    [SerializeField] WindowController windowController;

    /// <summary>
    /// Initialize and ShowAddPerformer use this and other controls that are assigned in Start, so
    /// they can only run after Start.
    /// </summary>
    TabController tabController;
    VisualElement TabContainer { get; set; }

    Button PerformerTabBtn { get; set; }

    Button PlaceOptionsTabBtn { get; set; }

    /// <summary>
    /// Assigned in Start. Each one wraps a single vector element and forwards its changes to the
    /// matching On...Changed event.
    /// </summary>
    public VectorController positionV3Controller;
    public VectorController rotationV3Controller;
    public VectorController scaleV3Controller;



    void Start()
    {
        TabContainer = Document.rootVisualElement.Q<VisualElement>("tab-container");

        PerformerTabBtn = document.rootVisualElement.Q<Button>("performer_tab");
        PerformerTabBtn.RegisterCallback<ClickEvent>(evt =>
        {
        });

        PlaceOptionsTabBtn = document.rootVisualElement.Q<Button>("place-options_tab");
        PlaceOptionsTabBtn.RegisterCallback<ClickEvent>(evt =>
        {
        });


        VisualElement PerformerContainer = document.rootVisualElement.Q<VisualElement>("performer-container");
        VisualElement PlaceOptions = document.rootVisualElement.Q<VisualElement>("place-options-container");


        // Each tuple pairs a tab button with its content container.
        tabController = new TabController(
            (PerformerTabBtn, PerformerContainer),
            (PlaceOptionsTabBtn, PlaceOptions)
        );


        //---------------------------------

        WPerformerContainer = document.rootVisualElement.Q<VisualElement>("w-performer-container");
        NoPerformerContainer = document.rootVisualElement.Q<VisualElement>("no-performer-container");

        PerformerNameField = document.rootVisualElement.Q<TextField>("performer-name-field");
        PerformerNameField.RegisterValueChangedCallback(evt =>
        {
            OnPerformerName?.Invoke(evt.newValue);
        });

        SelectPerformerDrop = document.rootVisualElement.Q<DropdownField>("select-performer-drop");
        SelectPerformerDrop.RegisterValueChangedCallback(evt =>
        {
            OnSelectPerformerDrop?.Invoke(evt.newValue);
        });

        CameraOptionsSectionContainer = document.rootVisualElement.Q<VisualElement>("camera-options-section-container");

        SelectLiveCameraDrop = document.rootVisualElement.Q<DropdownField>("select-live-camera-drop");
        SelectLiveCameraDrop.RegisterValueChangedCallback(evt =>
        {
            OnSelectLiveCameraDrop?.Invoke(evt.newValue);
            // A user pick can move between silhouette and live camera entries, so the camera
            // options visibility is refreshed after each change.
            ShowLiveCamera();
        });

        SelectResolutionDrop = document.rootVisualElement.Q<DropdownField>("select-resolution-drop");
        SelectResolutionDrop.RegisterValueChangedCallback(evt =>
        {
            OnSelectResolutionDrop?.Invoke(evt.newValue);
        });

        FPSDrop = document.rootVisualElement.Q<DropdownField>("fps-drop");
        FPSDrop.RegisterValueChangedCallback(evt =>
        {
            OnFPSDrop?.Invoke(evt.newValue);
        });

        CameraFormatDrop = document.rootVisualElement.Q<DropdownField>("camera-format-drop");
        CameraFormatDrop.RegisterValueChangedCallback(evt =>
        {
            OnCameraFormatDrop?.Invoke(evt.newValue);
        });

        DeinterlaceToggle = document.rootVisualElement.Q<Toggle>("deinterlace-toggle");
        DeinterlaceToggle.RegisterValueChangedCallback(evt =>
        {
            OnDeinterlaceToggle?.Invoke(evt.newValue);
        });

        FlipHorizontalToggle = document.rootVisualElement.Q<Toggle>("flip-horizontal-toggle");
        FlipHorizontalToggle.RegisterValueChangedCallback(evt =>
        {
            OnFlipHorizontalToggle?.Invoke(evt.newValue);
        });

        AddExistingPerformerBtn = document.rootVisualElement.Q<Button>("add-existing-performer-btn");
        AddExistingPerformerBtn.RegisterCallback<UnityEngine.UIElements.ClickEvent>((ClickEvent evt) =>
        {
            OnAddExistingPerformerBtn?.Invoke();
        });

        AddNewPerformerBtn = document.rootVisualElement.Q<Button>("add-new-performer-btn");
        AddNewPerformerBtn.RegisterCallback<UnityEngine.UIElements.ClickEvent>((ClickEvent evt) =>
        {
            OnAddNewPerformerBtn?.Invoke();
        });

        PositionV3 = document.rootVisualElement.Q<VisualElement>("positionV3");
        // Position, rotation and scale each set a different one of the three flags to true. Only
        // the position editor also forwards coordinate-button clicks, as
        // OnCoordinateButtonClicked.
        positionV3Controller = new VectorController(VectorController.VectorType.Vector3, PositionV3, true, false, false);
        positionV3Controller.OnVectorChanged += vector => OnPositionChanged?.Invoke(vector);
        positionV3Controller.OnCoordinateButtonClicked += (cond) => OnCoordinateButtonClicked?.Invoke(cond);


        RotationV3 = document.rootVisualElement.Q<VisualElement>("rotationV3");
        rotationV3Controller = new VectorController(VectorController.VectorType.Vector3, RotationV3, false, false, true);
        rotationV3Controller.OnVectorChanged += vector => OnRotationChanged?.Invoke(vector);
        // The rotation editor is wired like the others, but its element is hidden here and nothing
        // in this class shows it again.
        RotationV3.style.display = DisplayStyle.None;

        ScaleV3 = document.rootVisualElement.Q<VisualElement>("scaleV3");
        scaleV3Controller = new VectorController(VectorController.VectorType.Vector3, ScaleV3, false, true, false);
        scaleV3Controller.OnVectorChanged += vector => OnScaleChanged?.Invoke(vector);

        // Each query is scoped to this controller's own document, so these element names do not
        // clash with the same names in other windows.
        ApplyChangesBtn = document.rootVisualElement.Q<Button>("apply_btn");
        ApplyChangesBtn.RegisterCallback<UnityEngine.UIElements.ClickEvent>((ClickEvent evt) =>
        {
            OnApplyChangesBtn?.Invoke();
        });

        RemovePerformerBtn = document.rootVisualElement.Q<Button>("remove-performer_btn");
        RemovePerformerBtn.RegisterCallback<UnityEngine.UIElements.ClickEvent>((ClickEvent evt) =>
        {
            OnRemovePerformerBtn?.Invoke();
        });

        ResetBtn = document.rootVisualElement.Q<Button>("reset_btn");
        ResetBtn.RegisterCallback<UnityEngine.UIElements.ClickEvent>((ClickEvent evt) =>
        {
            OnResetBtn?.Invoke();
        });

        base.Start();
    }

    public override string Name => "FitoutPerformer";
    public override UIDocument Document => document;

    public override WindowController WindowController => windowController;

    VisualElement WPerformerContainer { get; set; }

    VisualElement NoPerformerContainer { get; set; }

    public TextField PerformerNameField { get; private set; }

    public DropdownField SelectPerformerDrop { get; private set; }

    public DropdownField SelectLiveCameraDrop { get; private set; }

    public VisualElement CameraOptionsSectionContainer { get; private set; }

    public DropdownField SelectResolutionDrop { get; private set; }

    public DropdownField FPSDrop { get; private set; }

    public DropdownField CameraFormatDrop { get; private set; }

    Toggle DeinterlaceToggle { get; set; }

    Toggle FlipHorizontalToggle { get; set; }

    Button AddExistingPerformerBtn { get; set; }

    Button AddNewPerformerBtn { get; set; }

    VisualElement PositionV3 { get; set; }

    VisualElement RotationV3 { get; set; }

    VisualElement ScaleV3 { get; set; }

    Button ApplyChangesBtn { get; set; }

    Button RemovePerformerBtn { get; set; }

    Button ResetBtn { get; set; }



    /// <summary>
    /// Each event is raised from one control's callback in Start, and ?. skips events with no
    /// subscribers. Controls that Initialize sets with SetValueWithoutNotify do not raise these
    /// events when settings load.
    /// </summary>
    public event Action<string> OnSelectPerformerDrop;
    public event Action<string> OnSelectLiveCameraDrop;
    public event Action<string> OnSelectResolutionDrop;
    public event Action<string> OnFPSDrop;
    public event Action<string> OnCameraFormatDrop;
    public event Action<bool> OnDeinterlaceToggle;
    public event Action<bool> OnFlipHorizontalToggle;
    public event Action OnAddExistingPerformerBtn;
    public event Action OnAddNewPerformerBtn;
    public event Action<UnityEngine.Vector3> OnPositionChanged;
    public event Action<bool> OnCoordinateButtonClicked;
    public event Action<UnityEngine.Vector3> OnRotationChanged;
    public event Action<UnityEngine.Vector3> OnScaleChanged;
    public event Action OnApplyChangesBtn;
    public event Action OnRemovePerformerBtn;
    public event Action OnResetBtn;
    public event Action<string> OnPerformerName;



    public override void Initialize(IVE_Settings.PerformerSettings data)
    {
        // Without notification, loading settings does not come back as OnPerformerName or
        // OnSelectPerformerDrop, as if the user had edited the name.
        PerformerNameField.SetValueWithoutNotify(data.name);
        SelectPerformerDrop.SetValueWithoutNotify(data.name);
        // The live camera dropdown lists the Silhouette entries first and the live cameras after
        // them, so the stored index is shifted past them. For example, with 3 silhouettes,
        // LiveCameraIndex 0 maps to dropdown index 3. Set without notifying, like the name.
        SelectLiveCameraDrop.SetValueWithoutNotify(
            SelectLiveCameraDrop.choices.ElementAtOrDefault(data.camera.LiveCameraIndex + Performer.Play.Silhouette.Count));
        // SetValueWithoutNotify skips the dropdown callback that would otherwise call
        // ShowLiveCamera, so visibility is refreshed here. If the shifted index is past the end of
        // the list, ElementAtOrDefault returns null, the dropdown index becomes -1, and the camera
        // options stay hidden.
        ShowLiveCamera();

        positionV3Controller.SetValue(data.place.pos);
        positionV3Controller.ResetGlobalCoordinate();

        scaleV3Controller.SetValue(data.place.scale);

        // Set without notifying for the same reason as the name. Resolution, FPS and format are
        // left as they were.
        FlipHorizontalToggle.SetValueWithoutNotify(data.camera.LiveCameraFlip);
        DeinterlaceToggle.SetValueWithoutNotify(data.camera.Deinterlace);

        //setting basic data for performer
        RemovePerformerBtn.text = "Remove " + data.name;

        //sets add performer panel
        ShowAddPerformer(data.index < 0);

    }

    public void ShowAddPerformer(bool mode)
    {
        // True gives the add-performer layout: the tab strip, the tab contents and the apply,
        // remove and reset buttons are hidden, and only the no-performer panel is shown. The else
        // branch is the exact inverse, so both branches must change together when a control is
        // added.
        if (mode)
        {
            TabContainer.style.display = DisplayStyle.None;
            tabController.HideTabContainers();
            ApplyChangesBtn.style.display = DisplayStyle.None;
            RemovePerformerBtn.style.display = DisplayStyle.None;
            ResetBtn.style.display = DisplayStyle.None;
            NoPerformerContainer.style.display = DisplayStyle.Flex;
        }
        else
        {
            TabContainer.style.display = DisplayStyle.Flex;
            tabController.ShowTabContainers();
            ApplyChangesBtn.style.display = DisplayStyle.Flex;
            RemovePerformerBtn.style.display = DisplayStyle.Flex;
            ResetBtn.style.display = DisplayStyle.Flex;
            NoPerformerContainer.style.display = DisplayStyle.None;
        }


    }


    /// <summary>
    /// Сheck to show Camera Options Controls if live camera
    /// </summary>
    public void ShowLiveCamera()
    {
        // Entries below Silhouette.Count are silhouettes, which have no camera options. With 3
        // silhouettes, index 2 hides the section and index 3, the first live camera, shows it. An
        // empty selection gives index -1, which also hides it.
        if (SelectLiveCameraDrop.index < Performer.Play.Silhouette.Count)
            CameraOptionsSectionContainer.style.display = DisplayStyle.None;
        else
            CameraOptionsSectionContainer.style.display = DisplayStyle.Flex;

    }

}
