/*
 * Binds a chart-editing window built with UI Toolkit to a cluster. Each control is looked up by
 * name and re-raised through a public C# event, so listeners never touch the visual elements.
 * Start must run before Initialize or any setter, because it is what fills every element field,
 * builds the tab, vector and slider helpers, and sets slider ranges. Initialize copies a cluster's
 * font, text, transform and format values into the controls, mostly with SetValueWithoutNotify so
 * loading a cluster does not echo back as user edits. Dispose clears every event before the base
 * class cleans up.
 */
using BelneTec;
using SFB;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Window controller for editing one cluster. Element fields stay null until Start queries them
/// from the document root.
/// </summary>
public class ChartEditController : UIBaseController<BelneTec.Cluster>
{
    [SerializeField] UIDocument document;
    [SerializeField] WindowController windowController;
    /// <summary>
    /// Fixed identifier returned through the base class contract.
    /// </summary>
    public override string Name { get => "ChartEdit"; }
    public override UIDocument Document { get => document; }
    public override WindowController WindowController { get => windowController; }

    /// <summary>
    /// Owns switching between the four panels. The index passed to EnableTab and DisableTab follows
    /// the order of the pairs built in Start.
    /// </summary>
    private TabController tabController;

    /// <summary>
    /// Public getter so other code can reach the position editor. Initialize resets its global
    /// coordinate before loading a position.
    /// </summary>
    public VectorController positionVectorController { get; protected set; }

    /// <summary>
    /// One status helper per font-style button. Click handlers read IsSelected from these, and
    /// Initialize sets them from the cluster's style flags.
    /// </summary>
    private ButtonWithStatusController fontStyleBBtnStatusController;
    private ButtonWithStatusController fontStyleIBtnStatusController;
    private ButtonWithStatusController fontStyleUBtnStatusController;
    private ButtonWithStatusController fontStyleSCBtnStatusController;
    private ButtonWithStatusController fontStyleABBtnStatusController;
    private ButtonWithStatusController fontStyleABLowerBtnStatusController;
    private VectorController rotationVectorController;
    /// <summary>
    /// Min and max value editors are wrapped by InfiniteSliderController, not bound as plain Slider
    /// fields.
    /// </summary>
    private InfiniteSliderController maxValueInfiniteController;
    private InfiniteSliderController minValueInfiniteController;

    private Button InfoTabBtn;
    private Button EditTitleTabBtn;
    private Button EditInfostandTabBtn;
    private Button EditLocationTabBtn;
    private Button ApplyBtn;
    private Button RemoveBtn;
    private Button ResetBtn;
    private Label TypeLabel;
    private TextField TitleField;
    /// <summary>
    /// Public, unlike the other element fields, so outside code can read or change the name field
    /// directly.
    /// </summary>
    public TextField NameField;
    private VisualElement DataLinkContainer;
    private TextField DataLinkField;
    private SliderInt RowStepSlider;
    private Button OpenFSBtn;
    private SliderInt FontSizeSlider;
    private SliderInt CharSpacingSlider;
    private SliderInt WorldSpacingSlider;
    private Button FontStyleBBtn;
    private Button FontStyleIBtn;
    private Button FontStyleUBtn;
    private Button FontStyleSCBtn;
    private Button FontStyleABBtn;
    private Button FontStyleABLowerBtn;
    private Toggle GradientToggle;
    private VisualElement GradientContainer;
    private VisualElement TopLeftGradientPicker;
    private VisualElement TopLeftGradientPickerBox;
    private VisualElement TopRightGradientPicker;
    private VisualElement TopRightGradientPickerBox;
    private VisualElement BottomLeftGradientPicker;
    private VisualElement BottomLeftGradientPickerBox;
    private VisualElement BottomRightGradientPicker;
    private VisualElement BottomRightGradientPickerBox;
    private VisualElement FontPicker;
    private VisualElement FontPickerBox;
    private Toggle OutlineToggle;
    private VisualElement OutlinePicker;
    private VisualElement OutlinePickerBox;
    private Slider OutlineThicknessSlider;
    private Toggle UnderlayToggle;
    private VisualElement UnderlayPicker;
    private VisualElement UnderlayPickerBox;
    private Slider UnderlaySoftnessSlider;
    private VisualElement MaxValueSlider;
    private VisualElement MinValueSlider;
    private SliderInt AccuracySlider;
    private Toggle PercentageToggle;
    private Toggle RelativeToggle;
    private VisualElement PositionV3;
    private VisualElement RotationV3;
    private Slider ScaleSlider;
    private Slider StepSlider;
    private Slider EccentricitySlider;

    #region Actions
    /// <summary>
    /// Outward events, one per editable control. Subscribers receive the control's new value, or
    /// for buttons a plain notification.
    /// </summary>
    public event Action OnApplytBtn;
    public event Action OnRemoveBtn;
    public event Action OnResetBtn;
    public event Action<string> OnTitleFieldChanged;
    public event Action<string> OnNameFieldChanged;
    public event Action<string> OnDataLinkFieldChanged;
    public event Action<int> OnRowStepSliderChanged;
    public event Action<int> OnFontSizeSliderChanged;
    public event Action<int> OnChartSpacingSliderChanged;
    public event Action<int> OnWorldSpacingSliderChanged;
    /// <summary>
    /// Font-style events pass the TextMeshPro style flag together with the state the button would
    /// move to: the inverse of its IsSelected at click time.
    /// </summary>
    public event Action<FontStyles, bool> OnFontStyleBBtn;
    public event Action<FontStyles, bool> OnFontStyleIBtn;
    public event Action<FontStyles, bool> OnFontStyleUBtn;
    public event Action<FontStyles, bool> OnFontStyleSCBtn;
    public event Action<FontStyles, bool> OnFontStyleABBtn;
    public event Action<FontStyles, bool> OnFontStyleABLowerBtn;
    public event Action<bool> OnGradientToggleValueChanged;
    public event Action<Color> OnTopLeftGradientPickerChanged;
    public event Action<Color> OnTopRightGradientPickerChanged;
    public event Action<Color> OnBottonLeftGradientPickerChanged;
    public event Action<Color> OnBottonRightGradientPickerChanged;
    public event Action<Color> OnFontPickerChanged;
    public event Action<bool> OnOutlineToggleValueChanged;
    public event Action<Color> OnOutlinePickerChanged;
    public event Action<float> OnOutlineThicknessSliderChanged;
    public event Action<bool> OnUnderlayToggleValueChanged;
    public event Action<Color> OnUnderlayPickerChanged;
    public event Action<float> OnUnderlaySoftnessSliderChanged;
    public event Action<float> OnMaxValueSliderChanged;
    public event Action<float> OnMinValueSliderChanged;
    /// <summary>
    /// Raised from an integer slider; the int value is widened to float.
    /// </summary>
    public event Action<float> OnAccuracySliderChanged;
    public event Action<bool> OnPercentageToggleValueChanged;
    public event Action<bool> OnRelativeToggleValueChanged;
    public event Action<UnityEngine.Vector3> OnPositionV3ValueChanged;
    public event Action<UnityEngine.Vector3> OnRotationV3ValueChanged;
    public event Action<float> OnScaleSliderChanged;
    public event Action<float> OnStepSliderChanged;
    public event Action<float> OnEccentricitySliderChanged;
    /// <summary>
    /// Relayed unchanged from the position VectorController's coordinate button.
    /// </summary>
    public event Action<bool> OnCoordinateButtonClicked;


    /// <summary>
    /// Sets every event to null so subscribers are dropped even if they never unsubscribed, then
    /// runs the base cleanup last.
    /// </summary>
    public override void Dispose()
    {
        OnTitleFieldChanged = null;
        OnNameFieldChanged= null;
        OnDataLinkFieldChanged= null;
        OnRowStepSliderChanged= null;
        OnFontSizeSliderChanged= null;
        OnChartSpacingSliderChanged= null;
        OnWorldSpacingSliderChanged= null;
        OnFontStyleBBtn= null;
        OnFontStyleIBtn= null;
        OnFontStyleUBtn= null;
        OnFontStyleSCBtn= null;
        OnFontStyleABBtn= null;
        OnFontStyleABLowerBtn= null;
        OnGradientToggleValueChanged= null;
        OnTopLeftGradientPickerChanged= null;
        OnTopRightGradientPickerChanged= null;
        OnBottonLeftGradientPickerChanged= null;
        OnBottonRightGradientPickerChanged= null;
        OnFontPickerChanged= null;
        OnOutlineToggleValueChanged= null;
        OnOutlinePickerChanged= null;
        OnOutlineThicknessSliderChanged= null;
        OnUnderlayToggleValueChanged= null;
        OnUnderlayPickerChanged= null;
        OnUnderlaySoftnessSliderChanged= null;
        OnMaxValueSliderChanged= null;
        OnMinValueSliderChanged= null;
        OnAccuracySliderChanged= null;
        OnPercentageToggleValueChanged= null;
        OnRelativeToggleValueChanged= null;
        OnPositionV3ValueChanged= null;
        OnRotationV3ValueChanged= null;
        OnScaleSliderChanged= null;
        OnStepSliderChanged= null;
        OnEccentricitySliderChanged= null;
        OnCoordinateButtonClicked= null;
        OnApplytBtn = null;
        OnRemoveBtn = null;
        OnResetBtn = null;

        base.Dispose();
    }

    #endregion

    private void Start()
    {
        Document.rootVisualElement.Q<VisualElement>("UXML_BaseWindow");

        // Tab buttons and their content containers are paired by position in the array below. The
        // third pair, index 2, is the infostand panel that Initialize enables or disables.
        InfoTabBtn = Document.rootVisualElement.Q<Button>("info_tab");
        EditTitleTabBtn = Document.rootVisualElement.Q<Button>("edit-title_tab");
        EditInfostandTabBtn = Document.rootVisualElement.Q<Button>("edit-infostand_tab");
        EditLocationTabBtn = Document.rootVisualElement.Q<Button>("edit-location_tab");
        VisualElement infoContainer = Document.rootVisualElement.Q<VisualElement>("info-container");
        VisualElement editTitleContainer = Document.rootVisualElement.Q<VisualElement>("edit-title-container");
        VisualElement editInfostandContainer = Document.rootVisualElement.Q<VisualElement>("edit-infostand-container");
        VisualElement editLocationContainer = Document.rootVisualElement.Q<VisualElement>("edit-location-container");

        tabController = new TabController(new (Button, VisualElement)[]
        {
            (InfoTabBtn, infoContainer),
            (EditTitleTabBtn, editTitleContainer),
            (EditInfostandTabBtn, editInfostandContainer),
            (EditLocationTabBtn, editLocationContainer),
        });

        // Shows the cluster type as text; Initialize fills and hides it.
        TypeLabel = Document.rootVisualElement.Q<Label>("type-value_label");

        TitleField = Document.rootVisualElement.Q<TextField>("title_field");
        // Text fields forward each edit as it is committed to the field, passing only the new
        // string.
        TitleField.RegisterValueChangedCallback(evt =>
        {
            OnTitleFieldChanged?.Invoke(evt.newValue);
        });
        NameField = Document.rootVisualElement.Q<TextField>("name_field");
        NameField.RegisterValueChangedCallback(evt =>
        {
            OnNameFieldChanged?.Invoke(evt.newValue);
        });

        // Queried through the serialized field rather than the Document property; both return the
        // same UIDocument.
        DataLinkContainer = document.rootVisualElement.Q<VisualElement>("datalink-container");
        DataLinkField = document.rootVisualElement.Q<TextField>("datalink_field");
        DataLinkField.RegisterValueChangedCallback(evt => 
        {
            OnDataLinkFieldChanged?.Invoke(evt.newValue); 
        });

        OpenFSBtn = document.rootVisualElement.Q<Button>("open-fs_btn");
        // Opens a native file dialog limited to .csv with multi-select off. If the user cancels,
        // the returned array is empty and the handler exits. Otherwise the first path is written
        // into the field and listeners are notified with it.
        OpenFSBtn.RegisterCallback<ClickEvent>(evt =>
        {
            var extensions = new[]
            {
                new ExtensionFilter("Csv files", "csv"),
            };
            var path = StandaloneFileBrowser.OpenFilePanel("Choose a csv", "", extensions, false);
            // Early return keeps path[0] from throwing an index error on a cancelled dialog.
            if (path.Length == 0) { return; }
            DataLinkField.value = path[0];
            OnDataLinkFieldChanged?.Invoke(path[0]);
        });

        // Row step is forwarded as an int; its range is not set here, so it keeps the range
        // defined for the element.
        RowStepSlider = document.rootVisualElement.Q<SliderInt>("rowstep_slider");
        RowStepSlider.RegisterValueChangedCallback(evt =>
        {
            OnRowStepSliderChanged?.Invoke(evt.newValue);
        });

        FontSizeSlider = Document.rootVisualElement.Q<SliderInt>("font-size_slider");
        FontSizeSlider.RegisterValueChangedCallback(evt =>
        {
            OnFontSizeSliderChanged?.Invoke(evt.newValue);
        });
        // The handler raises OnChartSpacingSliderChanged; that event name is used as declared
        // above.
        CharSpacingSlider= Document.rootVisualElement.Q<SliderInt>("char-spacing_slider");
        CharSpacingSlider.RegisterValueChangedCallback(evt =>
        {
            OnChartSpacingSliderChanged?.Invoke(evt.newValue);
        });
        // The element name is word-spacing_slider, while the field and event use the World prefix.
        WorldSpacingSlider = Document.rootVisualElement.Q<SliderInt>("word-spacing_slider");
        WorldSpacingSlider.RegisterValueChangedCallback(evt =>
        {
            OnWorldSpacingSliderChanged?.Invoke(evt.newValue);
        });

        FontStyleBBtn = Document.rootVisualElement.Q<Button>("fontstyle-b_btn");
        // The click handler reads the status controller field only when a click happens, so it is
        // fine that the field is assigned on the line after registration.
        FontStyleBBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnFontStyleBBtn?.Invoke(FontStyles.Bold, !fontStyleBBtnStatusController.IsSelected);
        });
        // The status controller is created with the normal and the selected USS class names that
        // it switches between for this button.
        fontStyleBBtnStatusController = new ButtonWithStatusController(FontStyleBBtn, "CustomButton", "CustomButton--selected");

        FontStyleIBtn = Document.rootVisualElement.Q<Button>("fontstyle-i_btn");
        FontStyleIBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnFontStyleIBtn?.Invoke(FontStyles.Italic, !fontStyleIBtnStatusController.IsSelected);
        });
        fontStyleIBtnStatusController = new ButtonWithStatusController(FontStyleIBtn, "CustomButton", "CustomButton--selected");

        FontStyleUBtn = Document.rootVisualElement.Q<Button>("fontstyle-u_btn");
        FontStyleUBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnFontStyleUBtn?.Invoke(FontStyles.Underline, !fontStyleUBtnStatusController.IsSelected);
        });
        fontStyleUBtnStatusController = new ButtonWithStatusController(FontStyleUBtn, "CustomButton", "CustomButton--selected");

        FontStyleSCBtn = Document.rootVisualElement.Q<Button>("fontstyle-sc_btn");
        FontStyleSCBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnFontStyleSCBtn?.Invoke(FontStyles.SmallCaps, !fontStyleSCBtnStatusController.IsSelected);
        });
        fontStyleSCBtnStatusController = new ButtonWithStatusController(FontStyleSCBtn, "CustomButton", "CustomButton--selected");

        FontStyleABBtn = Document.rootVisualElement.Q<Button>("fontstyle-ab_btn");
        FontStyleABBtn.RegisterCallback<ClickEvent>(evt =>
        {
            // The AB button maps to UpperCase and the lower-case AB button maps to LowerCase;
            // Initialize sets each one independently from the style flags.
            OnFontStyleABBtn?.Invoke(FontStyles.UpperCase, !fontStyleABBtnStatusController.IsSelected);
        });
        fontStyleABBtnStatusController = new ButtonWithStatusController(FontStyleABBtn, "CustomButton", "CustomButton--selected");

        FontStyleABLowerBtn = Document.rootVisualElement.Q<Button>("fontstyle-ab-lower_btn");
        FontStyleABLowerBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnFontStyleABLowerBtn?.Invoke(FontStyles.LowerCase, !fontStyleABLowerBtnStatusController.IsSelected);
        });
        fontStyleABLowerBtnStatusController = new ButtonWithStatusController(FontStyleABLowerBtn, "CustomButton", "CustomButton--selected");

        GradientToggle = Document.rootVisualElement.Q<Toggle>("gradient_check");
        // Turning the gradient on shows the four corner pickers and disables the solid font color
        // box; turning it off does the reverse. GradientContainer and FontPickerBox are assigned
        // below, which works because the lambda only runs after Start has finished.
        GradientToggle.RegisterValueChangedCallback(evt =>
        {
            GradientContainer.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;
            FontPickerBox.SetEnabled(!evt.newValue);
            OnGradientToggleValueChanged?.Invoke(evt.newValue);
        });
        GradientContainer = Document.rootVisualElement.Q<VisualElement>("font-gradient-container");
        TopLeftGradientPicker = Document.rootVisualElement.Q<VisualElement>("topleft_picker");
        // Each picker is a template instance holding a child named ColorBox. That box both
        // displays the color and receives the click.
        TopLeftGradientPickerBox = TopLeftGradientPicker.Q<VisualElement>("ColorBox");
        // A mouse-down opens the shared color picker through OnColorPickerBtn, seeded with the
        // box's current inline background color. The callback paints the box and raises the
        // corner's event, so the box always shows the last color that was sent out.
        TopLeftGradientPickerBox.RegisterCallback<MouseDownEvent>(evt =>
        {
            OnColorPickerBtn(TopLeftGradientPickerBox.style.backgroundColor.value, color =>
            {
                TopLeftGradientPickerBox.style.backgroundColor = color;
                OnTopLeftGradientPickerChanged?.Invoke(color);
            });
        });
        TopRightGradientPicker = Document.rootVisualElement.Q<VisualElement>("topright_picker");
        TopRightGradientPickerBox = TopRightGradientPicker.Q<VisualElement>("ColorBox");
        TopRightGradientPickerBox.RegisterCallback<MouseDownEvent>(evt =>
        {
            OnColorPickerBtn(TopRightGradientPickerBox.style.backgroundColor.value, color =>
            {
                TopRightGradientPickerBox.style.backgroundColor = color;
                OnTopRightGradientPickerChanged?.Invoke(color);
            });
        });
        BottomLeftGradientPicker = Document.rootVisualElement.Q<VisualElement>("bottomleft_picker");
        BottomLeftGradientPickerBox = BottomLeftGradientPicker.Q<VisualElement>("ColorBox");
        BottomLeftGradientPickerBox.RegisterCallback<MouseDownEvent>(evt =>
        {
            OnColorPickerBtn(BottomLeftGradientPickerBox.style.backgroundColor.value, color =>
            {
                BottomLeftGradientPickerBox.style.backgroundColor = color;
                // Event names for the bottom corners are spelled Botton, as declared.
                OnBottonLeftGradientPickerChanged?.Invoke(color);
            });
        });
        BottomRightGradientPicker = Document.rootVisualElement.Q<VisualElement>("bottomright_picker");
        BottomRightGradientPickerBox = BottomRightGradientPicker.Q<VisualElement>("ColorBox");
        BottomRightGradientPickerBox.RegisterCallback<MouseDownEvent>(evt =>
        {
            OnColorPickerBtn(BottomRightGradientPickerBox.style.backgroundColor.value, color =>
            {
                BottomRightGradientPickerBox.style.backgroundColor = color;
                OnBottonRightGradientPickerChanged?.Invoke(color);
            });
        });
        FontPicker = Document.rootVisualElement.Q<VisualElement>("font_picker");
        FontPickerBox = FontPicker.Q<VisualElement>("ColorBox");
        // The solid font color box works like the gradient corners, but Initialize and the
        // gradient toggle disable it while a gradient is on.
        FontPickerBox.RegisterCallback<MouseDownEvent>(evt =>
        {
            OnColorPickerBtn(FontPickerBox.style.backgroundColor.value, color =>
            {
                FontPickerBox.style.backgroundColor = color;
                OnFontPickerChanged?.Invoke(color);
            });
        });


        OutlineToggle = Document.rootVisualElement.Q<Toggle>("outline_check");
        // Outline on or off shows or hides both the color picker and the thickness slider
        // together. Initialize applies the same display rule when it loads a cluster.
        OutlineToggle.RegisterValueChangedCallback(evt =>
        {
            OutlinePicker.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;
            OutlineThicknessSlider.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;
            OnOutlineToggleValueChanged?.Invoke(evt.newValue);
        });
        OutlinePicker = Document.rootVisualElement.Q<VisualElement>("outline_picker");
        OutlinePickerBox = OutlinePicker.Q<VisualElement>("ColorBox");
        OutlinePickerBox.RegisterCallback<MouseDownEvent>(evt =>
        {
            OnColorPickerBtn(OutlinePickerBox.style.backgroundColor.value, color =>
            {
                OutlinePickerBox.style.backgroundColor = color;
                OnOutlinePickerChanged?.Invoke(color);
            });
        });
        OutlineThicknessSlider = Document.rootVisualElement.Q<Slider>("outline-thickness_slider");
        OutlineThicknessSlider.RegisterValueChangedCallback(evt =>
        {
            OnOutlineThicknessSliderChanged?.Invoke(evt.newValue);
        }); 

        UnderlayToggle = Document.rootVisualElement.Q<Toggle>("underlay_check");
        // The underlay toggle follows the same pattern as the outline toggle, pairing the picker
        // with the softness slider.
        UnderlayToggle.RegisterValueChangedCallback(evt =>
        {
            UnderlayPicker.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;
            UnderlaySoftnessSlider.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;
            OnUnderlayToggleValueChanged?.Invoke(evt.newValue);
        });
        UnderlayPicker = Document.rootVisualElement.Q<VisualElement>("underlay_picker");
        UnderlayPickerBox = UnderlayPicker.Q<VisualElement>("ColorBox");
        UnderlayPickerBox.RegisterCallback<MouseDownEvent>(evt =>
        {
            OnColorPickerBtn(UnderlayPickerBox.style.backgroundColor.value, color =>
            {
                UnderlayPickerBox.style.backgroundColor = color;
                OnUnderlayPickerChanged?.Invoke(color);
            });
        });
        UnderlaySoftnessSlider = Document.rootVisualElement.Q<Slider>("underlay-softness_slider");
        UnderlaySoftnessSlider.RegisterValueChangedCallback(evt =>
        {
            OnUnderlaySoftnessSliderChanged?.Invoke(evt.newValue);
        });


        // Ranges are set after the callbacks are registered. Font size runs 10 to 60; character
        // and word spacing run -10 to 40, so negative values tighten text.
        FontSizeSlider.lowValue = 10;
        FontSizeSlider.highValue = 60;
        CharSpacingSlider.lowValue = -10;
        CharSpacingSlider.highValue = 40;
        WorldSpacingSlider.lowValue = -10;
        WorldSpacingSlider.highValue = 40;

        // Outline thickness and underlay softness are normalised to 0..1.
        OutlineThicknessSlider.lowValue = 0.0f;
        OutlineThicknessSlider.highValue = 1.0f;
        UnderlaySoftnessSlider.lowValue = 0.0f;
        UnderlaySoftnessSlider.highValue = 1.0f;

        MaxValueSlider = Document.rootVisualElement.Q<VisualElement>("maxvalue_slider");
        // The helper owns the min/max element's own input handling and reports float values, which
        // are passed straight through.
        maxValueInfiniteController = new InfiniteSliderController(MaxValueSlider);
        maxValueInfiniteController.OnInfiniteSliderValueChanged += (value) =>
        {
            OnMaxValueSliderChanged?.Invoke(value);
        };

        MinValueSlider = Document.rootVisualElement.Q<VisualElement>("minvalue_slider");
        minValueInfiniteController = new InfiniteSliderController(MinValueSlider);
        minValueInfiniteController.OnInfiniteSliderValueChanged += (value) =>
        {
            OnMinValueSliderChanged?.Invoke(value);
        };

        AccuracySlider = Document.rootVisualElement.Q<SliderInt>("accuracy_slider");
        AccuracySlider.RegisterValueChangedCallback(evt =>
        {
            OnAccuracySliderChanged?.Invoke(evt.newValue);
        });

        PercentageToggle = Document.rootVisualElement.Q<Toggle>("percentage_check");
        PercentageToggle.RegisterValueChangedCallback(evt =>
        {
            OnPercentageToggleValueChanged?.Invoke(evt.newValue);
        });

        RelativeToggle = Document.rootVisualElement.Q<Toggle>("relative_check");
        RelativeToggle.RegisterValueChangedCallback(evt =>
        {
            OnRelativeToggleValueChanged?.Invoke(evt.newValue);
        });

        PositionV3 = Document.rootVisualElement.Q<VisualElement>("pos_v3");
        // Position editor with default options. Its coordinate-button and vector events are both
        // relayed outward.
        positionVectorController = new VectorController(VectorController.VectorType.Vector3, PositionV3);
        positionVectorController.OnCoordinateButtonClicked += (cond) =>
        {
            OnCoordinateButtonClicked?.Invoke(cond);
        };
        positionVectorController.OnVectorChanged += (value) =>
        {
            OnPositionV3ValueChanged?.Invoke(value);
        };
        

        RotationV3 = Document.rootVisualElement.Q<VisualElement>("rot_v3");
        // Rotation has no coordinate or chain buttons, and its angles wrap at 360. Angles are
        // forwarded exactly as the controller reports them.
        rotationVectorController = new VectorController(VectorController.VectorType.Vector3, RotationV3, false, false, true);
        rotationVectorController.OnVectorChanged += (value) =>
        {
            OnRotationV3ValueChanged?.Invoke(value);
        };

        // Scale, step and eccentricity are plain float sliders whose ranges come from the element
        // definitions, because none are set here.
        ScaleSlider = Document.rootVisualElement.Q<Slider>("scale_slider");
        ScaleSlider.RegisterValueChangedCallback(evt =>
        {
            OnScaleSliderChanged?.Invoke(evt.newValue);
        });

        StepSlider = Document.rootVisualElement.Q<Slider>("step_slider");
        StepSlider.RegisterValueChangedCallback(evt =>
        {
            OnStepSliderChanged?.Invoke(evt.newValue);
        });

        EccentricitySlider = Document.rootVisualElement.Q<Slider>("eccentricity_slider");
        EccentricitySlider.RegisterValueChangedCallback(evt =>
        {
            OnEccentricitySliderChanged?.Invoke(evt.newValue);
        });

        // Apply, remove and reset carry no data. Listeners read current state from their own
        // model.
        ApplyBtn = Document.rootVisualElement.Q<Button>("apply_btn");
        ApplyBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnApplytBtn?.Invoke();
        });
        RemoveBtn = Document.rootVisualElement.Q<Button>("remove_btn");
        RemoveBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnRemoveBtn?.Invoke();
        });
        ResetBtn = Document.rootVisualElement.Q<Button>("reset_btn");
        ResetBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnResetBtn?.Invoke();
        });


        // Accuracy is limited to 0..6. Initialize then writes the cluster's accuracy into this
        // range.
        AccuracySlider.lowValue = 0;
        AccuracySlider.highValue = 6;

        // Runs the base Start only after every element field and helper exists.
        base.Start();
    }


    /// <summary>
    /// Both arguments are optional: calling with none empties the field and shows it. The value is
    /// set through the value property, so if it differs from the current text, the field's change
    /// callback can raise OnDataLinkFieldChanged.
    /// </summary>
    public void SetDataLinkValue(string value = "", bool enable = true)
    {
        DataLinkField.value = value;
        SetDataLinkEnable(enable);
    }

    /// <summary>
    /// Toggles only the text field's display; the surrounding container is governed separately by
    /// Initialize.
    /// </summary>
    public void SetDataLinkEnable(bool enable)
    {
        DataLinkField.style.display = enable ? DisplayStyle.Flex : DisplayStyle.None;
    }

    /// <summary>
    /// Loads a cluster into the window. It requires Start to have run, because every element and
    /// helper it touches is created there.
    /// </summary>
    public override void Initialize(Cluster cluster)
    {
        // SetValueWithoutNotify keeps loading from raising the Changed events, which would
        // otherwise look like user edits.
        FontSizeSlider.SetValueWithoutNotify(cluster.Font.Size);
        // Spacing values are cast to int for the integer sliders, so any fractional part is
        // dropped: 2.7 becomes 2 and -2.7 becomes -2.
        CharSpacingSlider.SetValueWithoutNotify((int)cluster.Font.CharacterSpacing);
        WorldSpacingSlider.SetValueWithoutNotify((int)cluster.Font.WordSpacing);

        fontStyleBBtnStatusController.SetStatus((cluster.Font.Styles & FontStyles.Bold)!=0);
        fontStyleIBtnStatusController.SetStatus((cluster.Font.Styles & FontStyles.Italic)!=0);
        fontStyleUBtnStatusController.SetStatus((cluster.Font.Styles & FontStyles.Underline)!=0);
        fontStyleSCBtnStatusController.SetStatus((cluster.Font.Styles & FontStyles.SmallCaps)!=0);
        fontStyleABBtnStatusController.SetStatus((cluster.Font.Styles & FontStyles.UpperCase)!=0);
        fontStyleABLowerBtnStatusController.SetStatus((cluster.Font.Styles & FontStyles.LowerCase)!=0);

        // Gradient visibility and the font box's enabled state are set directly here, because the
        // toggle's callback does not fire on a silent set.
        GradientToggle.SetValueWithoutNotify(cluster.Font.GradientEnabled);
        GradientContainer.style.display = cluster.Font.GradientEnabled ? DisplayStyle.Flex : DisplayStyle.None;
        SetGradient(cluster.Font.VertexGradient);
        FontPickerBox.style.backgroundColor = cluster.Font.Color;
        FontPickerBox.SetEnabled(!cluster.Font.GradientEnabled);


        // The outline and underlay blocks set colors, values and visibility by hand for the same
        // reason: their toggle callbacks stay silent during a load.
        OutlineToggle.SetValueWithoutNotify(cluster.Font.OutlineOn);
        OutlinePickerBox.style.backgroundColor = cluster.Font.OutlineColor;
        OutlineThicknessSlider.SetValueWithoutNotify(cluster.Font.OutlineThickness);
        OutlinePicker.style.display = cluster.Font.OutlineOn ? DisplayStyle.Flex : DisplayStyle.None;
        OutlineThicknessSlider.style.display = cluster.Font.OutlineOn ? DisplayStyle.Flex : DisplayStyle.None;

        UnderlayToggle.SetValueWithoutNotify(cluster.Font.UnderlayOn);
        UnderlayPickerBox.style.backgroundColor = cluster.Font.UnderlayColor;
        UnderlaySoftnessSlider.SetValueWithoutNotify(cluster.Font.UnderlaySoftness);
        UnderlayPicker.style.display = cluster.Font.UnderlayOn ? DisplayStyle.Flex : DisplayStyle.None;
        UnderlaySoftnessSlider.style.display = cluster.Font.UnderlayOn ? DisplayStyle.Flex : DisplayStyle.None;

        TitleField.SetValueWithoutNotify(cluster.Title);
        NameField.SetValueWithoutNotify(cluster.Name);
        // The remove button label embeds the cluster name, e.g. name "Sales" gives "Remove Chart
        // Sales".
        RemoveBtn.text = "Remove Chart " + cluster.Name;

        // The global-coordinate state is reset before the new position is loaded, so state from a
        // previously edited cluster does not carry over.
        positionVectorController.ResetGlobalCoordinate();
        positionVectorController.SetValue(cluster.Position);
        rotationVectorController.SetValue(cluster.Rotation);
        // Assigned through value, unlike the sliders around it, so OnScaleSliderChanged can fire
        // when the scale differs from the slider's current value.
        ScaleSlider.value = cluster.Scale;

        AccuracySlider.SetValueWithoutNotify(cluster.StandFormat.Accuracy);
        EccentricitySlider.SetValueWithoutNotify(cluster.StandFormat.Eccentricity);
        StepSlider.SetValueWithoutNotify(cluster.StandFormat.Step);
        // Min and max go through the infinite slider helper's own setter, not
        // SetValueWithoutNotify.
        maxValueInfiniteController.SetSliderValue(cluster.StandFormat.MaxValue);
        minValueInfiniteController.SetSliderValue(cluster.StandFormat.MinValue);
        PercentageToggle.SetValueWithoutNotify(cluster.StandFormat.Percentage);
        RelativeToggle.SetValueWithoutNotify(cluster.StandFormat.Relative);
        // Always re-shows the data link field, because enable defaults to true, and assigns the
        // link through value.
        SetDataLinkValue(cluster.FromLink());

        TypeLabel.text = cluster.Type.ToString();
        // InfoStand clusters hide both the type label and the data link container.
        TypeLabel.style.display = cluster.Type == DataSetType.InfoStand ? DisplayStyle.None : DisplayStyle.Flex;

        DataLinkContainer.style.display = cluster.Type == DataSetType.InfoStand ? DisplayStyle.None : DisplayStyle.Flex;

        // With no legend categories, the file browser is shown and the path is editable. Once
        // categories exist, the browser is hidden and the field becomes read-only, so the link can
        // be seen but not replaced.
        OpenFSBtn.style.display= cluster.LegendCategories.Count == 0 ? DisplayStyle.Flex : DisplayStyle.None;
        DataLinkField.isReadOnly = cluster.LegendCategories.Count > 0;

        // Eccentricity and step apply only to InfoStand clusters, and so does tab 2.
        EccentricitySlider.style.display = cluster.Type == DataSetType.InfoStand ? DisplayStyle.Flex : DisplayStyle.None;
        StepSlider.style.display = cluster.Type == DataSetType.InfoStand ? DisplayStyle.Flex : DisplayStyle.None;
        if (cluster.Type == DataSetType.InfoStand)
        {
            // Index 2 is the edit-infostand pair built in Start.
            tabController.EnableTab(2);
        }
        else
        {
            tabController.DisableTab(2);
        }
    }

    /// <summary>
    /// Paints the four corner boxes from the gradient's corners without raising any picker event.
    /// It is used by Initialize and is public so other code can push a gradient into the view.
    /// </summary>
    public void SetGradient(VertexGradient g)
    {
        TopLeftGradientPickerBox.style.backgroundColor = g.topLeft;
        TopRightGradientPickerBox.style.backgroundColor = g.topRight;
        BottomLeftGradientPickerBox.style.backgroundColor = g.bottomLeft;
        BottomRightGradientPickerBox.style.backgroundColor = g.bottomRight;
    }
}
