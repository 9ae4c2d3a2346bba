/*
 * Binds a UI Toolkit document for editing a chart point (tabs, dropdowns, title, path, value
 * slider, font styling and position) to C# events that outside code subscribes to. Start looks up
 * every control by its UXML name, registers callbacks that forward user input through those
 * events, sets slider ranges and then calls the base Start. Initialize, SetGradient, SetPathField
 * and InitValue push values from a StandPoint back into the controls, mostly without raising
 * change events, so loading a point does not echo back as edits. Start must have run before any of
 * them, because they use fields that only Start assigns.
 */
using UnityEngine.UIElements;
using System;
using TMPro;
using BelneTec;
using System.IO;
using UnityEngine;

/// <summary>
/// A view for StandPoint: it raises events and shows values but does not change the point itself.
/// </summary>
public class ChartPointsController : UIBaseController<StandPoint>
{
    /// <summary>
    /// Fixed identifier handed to the base class through the overridden Name property.
    /// </summary>
    public override string Name => "ChartPoints";

    [SerializeField]
    private UIDocument document;
    public override UIDocument Document => document;

    [SerializeField]
    private WindowController windowController;
    public override WindowController WindowController => windowController;

    /// <summary>
    /// The three dropdown events pass the newly selected string, not an index.
    /// </summary>
    public event Action<string> OnPointDrop;
    public event Action<string> OnClusterDrop;
    public event Action<string> OnSubTypesDrop;
    /// <summary>
    /// The dropdowns and title field are public with private setters. Only Start assigns them, so
    /// they are null until Start has run.
    /// </summary>
    public DropdownField PointDrop { get; private set; }
    public DropdownField ClusterDrop { get; private set; }
    public DropdownField SubTypesDrop { get; private set; }
    public TextField TitleField { get; private set; }

    /// <summary>
    /// Pairs each tab button with the container it shows. It is kept in a field so it stays
    /// referenced after Start.
    /// </summary>
    private TabController tabController;

    private Button PointTabBtn;
    private Button EditInfostandTabBtn;
    private Button EditLocationTabBtn;

    /// <summary>
    /// Written only through SetPathField, which fires no change event.
    /// </summary>
    private TextField PathField;

    public event Action OnOpenFSBtn;
    private Button OpenFSBtn;
    
    public event Action<Color> OnDataColorChanged;
    /// <summary>
    /// The picker element holds a child named "ColorBox". That box's background color is the stored
    /// color value: it is read when the picker opens and rewritten when a color is chosen.
    /// </summary>
    private VisualElement DataColor;
    private VisualElement DataColor_Box;

    public event Action<float> OnValueSlider;
    private Slider ValueSlider;

    public event Action OnMoveLeftBtn; 
    private Button MoveLeftBtn;
    public event Action OnMoveRightBtn; 
    private Button MoveRightBtn;

    public event Action<int> OnFontSizeSliderChanged;
    private SliderInt FontSizeSlider;
    public event Action<int> OnChartSpacingSliderChanged;
    private SliderInt CharSpacingSlider;
    public event Action<int> OnWorldSpacingSliderChanged;
    private SliderInt WorldSpacingSlider;

    /// <summary>
    /// Each font-style event passes the style flag and the requested new state. The state is the
    /// negation of the button's current IsSelected, read at click time.
    /// </summary>
    public event Action<FontStyles, bool> OnFontStyleBBtn;
    private Button FontStyleBBtn;
    public event Action<FontStyles, bool> OnFontStyleIBtn;
    private Button FontStyleIBtn;
    public event Action<FontStyles, bool> OnFontStyleUBtn;
    private Button FontStyleUBtn;
    public event Action<FontStyles, bool> OnFontStyleSCBtn;
    private Button FontStyleSCBtn;
    public event Action<FontStyles, bool> OnFontStyleABBtn;
    private Button FontStyleABBtn;
    public event Action<FontStyles, bool> OnFontStyleABLowerBtn;
    private Button FontStyleABLowerBtn;
    /// <summary>
    /// These track whether each style button is selected, switching it between the "CustomButton"
    /// and "CustomButton--selected" style classes.
    /// </summary>
    private ButtonWithStatusController fontStyleBBtnStatusController;
    private ButtonWithStatusController fontStyleIBtnStatusController;
    private ButtonWithStatusController fontStyleUBtnStatusController;
    private ButtonWithStatusController fontStyleSCBtnStatusController;
    private ButtonWithStatusController fontStyleABBtnStatusController;
    private ButtonWithStatusController fontStyleABLowerBtnStatusController;

    public event Action<bool> OnGradientToggleValueChanged;
    private Toggle GradientToggle;
    private VisualElement GradientContainer;

    public event Action<Color> OnTopLeftGradientPickerChanged;
    private VisualElement TopLeftGradientPicker;
    private VisualElement TopLeftGradientPickerBox;

    public event Action<Color> OnTopRightGradientPickerChanged;
    private VisualElement TopRightGradientPicker;
    private VisualElement TopRightGradientPickerBox;

    public event Action<Color> OnBottonLeftGradientPickerChanged;
    private VisualElement BottomLeftGradientPicker;
    private VisualElement BottomLeftGradientPickerBox;

    public event Action<Color> OnBottonRightGradientPickerChanged;
    private VisualElement BottomRightGradientPicker;
    private VisualElement BottomRightGradientPickerBox;

    public event Action<Color> OnFontPickerChanged;
    private VisualElement FontPicker;
    private VisualElement FontPickerBox;

    public event Action<bool> OnOutlineToggleValueChanged;
    private Toggle OutlineToggle;
    
    public event Action<Color> OnOutlinePickerChanged;
    private VisualElement OutlinePicker;
    private VisualElement OutlinePickerBox;

    public event Action<float> OnOutlineThicknessSliderChanged;
    private Slider OutlineThicknessSlider;

    public event Action<bool> OnUnderlayToggleValueChanged;
    private Toggle UnderlayToggle;
    
    public event Action<Color> OnUnderlayPickerChanged;
    private VisualElement UnderlayPicker;
    private VisualElement UnderlayPickerBox;

    public event Action<float> OnUnderlaySoftnessSliderChanged;
    private Slider UnderlaySoftnessSlider;

    /// <summary>
    /// Public so other code can drive the position fields directly; Start creates it from the
    /// "pos_v3" element.
    /// </summary>
    public VectorController positionVectorController { get; private set; }
    private VisualElement PositionV3;

    public event Action<Vector3> OnPositionChanged;
    /// <summary>
    /// Forwarded unchanged from the VectorController's own coordinate-button event.
    /// </summary>
    public event Action<bool> OnCoordinateButtonClicked;

    public event Action OnAddPointBtn;
    private Button AddPointBtn;

    public event Action OnResetBtn;
    private Button ResetBtn;

    public event Action OnApplyBtn;
    private Button ApplyBtn;

    public event Action OnRemoveBtn;
    private Button RemoveBtn;

    /// <summary>
    /// Adds no cleanup of its own; the callbacks registered in Start are not removed here.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
    }

    // Start is called before the first frame update
    void Start()
    {
        //  Root
        VisualElement root = Document.rootVisualElement;
        VisualElement windowContainer = root.Q<VisualElement>("UXML_BaseWindow");

        PointTabBtn = root.Q<Button>("point_tab");
        EditInfostandTabBtn = root.Q<Button>("edit-title_tab");
        EditLocationTabBtn = root.Q<Button>("edit-location_tab");

        VisualElement pointContainer = root.Q<VisualElement>("point-container");
        VisualElement editTitleContainer = root.Q<VisualElement>("edit-title-container");
        VisualElement editlocationContainer = root.Q<VisualElement>("edit-location-container");
        
        // Each tuple links a tab button to the container it reveals.
        tabController = new TabController(
            (PointTabBtn,pointContainer),
            (EditInfostandTabBtn,editTitleContainer),
            (EditLocationTabBtn,editlocationContainer)
        );

        PointDrop = root.Q<DropdownField>("point_drop");
        // Value-changed callbacks run on user edits. Initialize uses SetValueWithoutNotify, so
        // they do not run while a point is loaded.
        PointDrop.RegisterValueChangedCallback(evt => OnPointDrop?.Invoke(evt.newValue));

        ClusterDrop = root.Q<DropdownField>("cluster_drop");
        ClusterDrop.RegisterValueChangedCallback(evt => OnClusterDrop?.Invoke(evt.newValue));
        SubTypesDrop = root.Q<DropdownField>("subtypes_drop");
        SubTypesDrop.RegisterValueChangedCallback(evt => OnSubTypesDrop?.Invoke(evt.newValue));
        TitleField = root.Q<TextField>("title_field");

        PathField = root.Q<TextField>("path_field");

        OpenFSBtn = root.Q<Button>("open-fs_btn");
        OpenFSBtn.RegisterCallback<ClickEvent>(evt => OnOpenFSBtn?.Invoke());

        DataColor = root.Q<VisualElement>("data_picker");
        DataColor_Box = DataColor.Q<VisualElement>("ColorBox");
        // On mouse down, the box's current background is passed as the starting color. The
        // callback repaints the box first and then raises the event, so the box and subscribers
        // agree on the new color.
        DataColor_Box.RegisterCallback<MouseDownEvent>(evt => {
            OnColorPickerBtn(DataColor_Box.style.backgroundColor.value, (Color color)=>{
                DataColor_Box.style.backgroundColor = color;
                OnDataColorChanged?.Invoke(color);
            });
        });

        ValueSlider = root.Q<Slider>("value_slider");
        ValueSlider.RegisterValueChangedCallback(evt => OnValueSlider?.Invoke(evt.newValue));

        MoveLeftBtn = root.Q<Button>("mv-left_btn");
        MoveLeftBtn.RegisterCallback<ClickEvent>(evt => OnMoveLeftBtn?.Invoke());
        MoveRightBtn = root.Q<Button>("mv-right_btn");
        MoveRightBtn.RegisterCallback<ClickEvent>(evt => OnMoveRightBtn?.Invoke());

        FontSizeSlider = root.Q<SliderInt>("font-size_slider");
        FontSizeSlider.RegisterValueChangedCallback(evt => OnFontSizeSliderChanged?.Invoke(evt.newValue));
        CharSpacingSlider = root.Q<SliderInt>("char-spacing_slider");
        CharSpacingSlider.RegisterValueChangedCallback(evt => OnChartSpacingSliderChanged?.Invoke(evt.newValue));
        WorldSpacingSlider = root.Q<SliderInt>("word-spacing_slider");
        WorldSpacingSlider.RegisterValueChangedCallback(evt => OnWorldSpacingSliderChanged?.Invoke(evt.newValue));

        FontStyleBBtn = root.Q<Button>("fontstyle-b_btn");
        // The lambda reads fontStyleBBtnStatusController only when a click happens, so assigning
        // it on the next line works. Example: if Bold is selected, a click raises (Bold, false).
        FontStyleBBtn.RegisterCallback<ClickEvent>(evt => OnFontStyleBBtn?.Invoke(FontStyles.Bold, !fontStyleBBtnStatusController.IsSelected));
        // Pattern repeated for each style button: button, normal class, selected class, and a flag
        // passed through unchanged.
        fontStyleBBtnStatusController = new(FontStyleBBtn,"CustomButton","CustomButton--selected",true);

        FontStyleIBtn = root.Q<Button>("fontstyle-i_btn");
        FontStyleIBtn.RegisterCallback<ClickEvent>(evt => OnFontStyleIBtn?.Invoke(FontStyles.Italic,!fontStyleIBtnStatusController.IsSelected));
        fontStyleIBtnStatusController = new(FontStyleIBtn,"CustomButton","CustomButton--selected",true);

        FontStyleUBtn = root.Q<Button>("fontstyle-u_btn");
        FontStyleUBtn.RegisterCallback<ClickEvent>(evt => OnFontStyleUBtn?.Invoke(FontStyles.Underline,!fontStyleUBtnStatusController.IsSelected));
        fontStyleUBtnStatusController = new(FontStyleUBtn,"CustomButton","CustomButton--selected",true);

        FontStyleSCBtn = root.Q<Button>("fontstyle-sc_btn");
        FontStyleSCBtn.RegisterCallback<ClickEvent>(evt => OnFontStyleSCBtn?.Invoke(FontStyles.SmallCaps,!fontStyleSCBtnStatusController.IsSelected));
        fontStyleSCBtnStatusController = new(FontStyleSCBtn,"CustomButton","CustomButton--selected",true);

        FontStyleABBtn = root.Q<Button>("fontstyle-ab_btn");
        FontStyleABBtn.RegisterCallback<ClickEvent>(evt => OnFontStyleABBtn?.Invoke(FontStyles.UpperCase,!fontStyleABBtnStatusController.IsSelected));
        fontStyleABBtnStatusController = new(FontStyleABBtn,"CustomButton","CustomButton--selected",true);

        FontStyleABLowerBtn = root.Q<Button>("fontstyle-ab-lower_btn");
        FontStyleABLowerBtn.RegisterCallback<ClickEvent>(evt => OnFontStyleABLowerBtn?.Invoke(FontStyles.LowerCase,!fontStyleABLowerBtnStatusController.IsSelected));
        fontStyleABLowerBtnStatusController = new(FontStyleABLowerBtn,"CustomButton","CustomButton--selected",true);

        GradientToggle = root.Q<Toggle>("gradient_check");
        // The callback uses GradientContainer and FontPickerBox, which are assigned further down,
        // so it is only safe after Start completes. Turning the gradient on shows the four corner
        // pickers and disables the single font color box. The UI is updated before the event is
        // raised.
        GradientToggle.RegisterValueChangedCallback(evt => {
            GradientContainer.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;
            FontPickerBox.SetEnabled(!evt.newValue); 
            OnGradientToggleValueChanged?.Invoke(evt.newValue);
        });
        // Must be assigned before the first user toggle, because the callback above dereferences
        // it.
        GradientContainer = root.Q<VisualElement>("font-gradient-container");

        // Each corner picker follows the same swatch pattern as the data color. Its box color is
        // what SetGradient later writes.
        TopLeftGradientPicker = root.Q<VisualElement>("topleft_picker");
        TopLeftGradientPickerBox = TopLeftGradientPicker.Q<VisualElement>("ColorBox");
        TopLeftGradientPickerBox.RegisterCallback<MouseDownEvent>(evt => {
            OnColorPickerBtn(TopLeftGradientPickerBox.style.backgroundColor.value, (Color color) => {
                TopLeftGradientPickerBox.style.backgroundColor = color;
                OnTopLeftGradientPickerChanged?.Invoke(color);
            });
        });

        TopRightGradientPicker = root.Q<VisualElement>("topright_picker");
        TopRightGradientPickerBox = TopRightGradientPicker.Q<VisualElement>("ColorBox");
        TopRightGradientPickerBox.RegisterCallback<MouseDownEvent>(evt => {
            OnColorPickerBtn(TopRightGradientPickerBox.style.backgroundColor.value, (Color color) => {
                TopRightGradientPickerBox.style.backgroundColor = color;
                OnTopRightGradientPickerChanged?.Invoke(color);
            });
        });

        BottomLeftGradientPicker = root.Q<VisualElement>("bottomleft_picker");
        BottomLeftGradientPickerBox = BottomLeftGradientPicker.Q<VisualElement>("ColorBox");
        BottomLeftGradientPickerBox.RegisterCallback<MouseDownEvent>(evt => {
            OnColorPickerBtn(BottomLeftGradientPickerBox.style.backgroundColor.value, (Color color) => {
                BottomLeftGradientPickerBox.style.backgroundColor = color;
                OnBottonLeftGradientPickerChanged?.Invoke(color);
            });
        });

        BottomRightGradientPicker = root.Q<VisualElement>("bottomright_picker");
        BottomRightGradientPickerBox = BottomRightGradientPicker.Q<VisualElement>("ColorBox");
        BottomRightGradientPickerBox.RegisterCallback<MouseDownEvent>(evt => {
            OnColorPickerBtn(BottomRightGradientPickerBox.style.backgroundColor.value, (Color color) => {
                BottomRightGradientPickerBox.style.backgroundColor = color;
                OnBottonRightGradientPickerChanged?.Invoke(color);
            });
        });

        // The single font color box. It is disabled whenever the gradient is enabled, both by the
        // toggle callback and by Initialize.
        FontPicker = root.Q<VisualElement>("font_picker");
        FontPickerBox = FontPicker.Q<VisualElement>("ColorBox");
        FontPickerBox.RegisterCallback<MouseDownEvent>(evt => {
            OnColorPickerBtn(FontPickerBox.style.backgroundColor.value, (Color color) => {
                FontPickerBox.style.backgroundColor = color;
                OnFontPickerChanged?.Invoke(color);
            });
        });

        OutlineToggle = root.Q<Toggle>("outline_check");
        // Shows or hides the outline color picker and thickness slider together, then raises the
        // event. OutlinePicker and OutlineThicknessSlider are assigned below this registration.
        OutlineToggle.RegisterValueChangedCallback(evt => {
            OutlinePicker.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;
            OutlineThicknessSlider.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;
            OnOutlineToggleValueChanged?.Invoke(evt.newValue);
        });

        OutlinePicker = root.Q<VisualElement>("outline_picker");
        OutlinePickerBox = OutlinePicker.Q<VisualElement>("ColorBox");
        OutlinePickerBox.RegisterCallback<MouseDownEvent>(evt => {
            OnColorPickerBtn(OutlinePickerBox.style.backgroundColor.value, (Color color) => {
                OutlinePickerBox.style.backgroundColor = color;
                OnOutlinePickerChanged?.Invoke(color);
            });
        });

        OutlineThicknessSlider = root.Q<Slider>("outline-thickness_slider");
        OutlineThicknessSlider.RegisterValueChangedCallback(evt => OnOutlineThicknessSliderChanged?.Invoke(evt.newValue));

        UnderlayToggle = root.Q<Toggle>("underlay_check");
        // Same show/hide pattern as the outline toggle, applied to the underlay picker and
        // softness slider.
        UnderlayToggle.RegisterValueChangedCallback(evt => {
            UnderlayPicker.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;
            UnderlaySoftnessSlider.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;
            OnUnderlayToggleValueChanged?.Invoke(evt.newValue);
        });

        UnderlayPicker = root.Q<VisualElement>("underlay_picker");
        UnderlayPickerBox = UnderlayPicker.Q<VisualElement>("ColorBox");
        UnderlayPickerBox.RegisterCallback<MouseDownEvent>(evt => {
            OnColorPickerBtn(UnderlayPickerBox.style.backgroundColor.value, (Color color) => {
                UnderlayPickerBox.style.backgroundColor = color;
                OnUnderlayPickerChanged?.Invoke(color);
            });
        });

        UnderlaySoftnessSlider = root.Q<Slider>("underlay-softness_slider");
        UnderlaySoftnessSlider.RegisterValueChangedCallback(evt => OnUnderlaySoftnessSliderChanged?.Invoke(evt.newValue));


        // Ranges are set in code after the callbacks are registered. Font size is 10 to 60,
        // character and word spacing are -10 to 40, and outline thickness and underlay softness
        // are 0 to 1.
        FontSizeSlider.lowValue = 10;
        FontSizeSlider.highValue = 60;

        CharSpacingSlider.lowValue = -10;
        CharSpacingSlider.highValue = 40;

        WorldSpacingSlider.lowValue = -10;
        WorldSpacingSlider.highValue = 40;

        OutlineThicknessSlider.lowValue = 0f;
        OutlineThicknessSlider.highValue = 1f;

        UnderlaySoftnessSlider.lowValue = 0f;
        UnderlaySoftnessSlider.highValue = 1f;

        PositionV3 = root.Q<VisualElement>("pos_v3");
        // Builds the three-component position editor on "pos_v3". Its changes and
        // coordinate-button clicks are re-raised as this controller's events, so subscribers never
        // touch VectorController events directly.
        positionVectorController = new VectorController(VectorController.VectorType.Vector3,PositionV3,true,false,false);
        positionVectorController.OnVectorChanged += (vector) => OnPositionChanged?.Invoke(vector);
        positionVectorController.OnCoordinateButtonClicked += (cond) => OnCoordinateButtonClicked?.Invoke(cond);

        
        AddPointBtn = root.Q<Button>("add-point_btn");
        AddPointBtn.RegisterCallback<ClickEvent>(evt => OnAddPointBtn?.Invoke());

        ResetBtn = root.Q<Button>("reset_btn");
        ResetBtn.RegisterCallback<ClickEvent>(evt => OnResetBtn?.Invoke());

        ApplyBtn = root.Q<Button>("apply_btn");
        ApplyBtn.RegisterCallback<ClickEvent>(evt => OnApplyBtn?.Invoke());

        RemoveBtn = root.Q<Button>("remove_btn");
        RemoveBtn.RegisterCallback<ClickEvent>(evt => OnRemoveBtn?.Invoke());

        // Called last, after every field above has been assigned.
        base.Start();
    }

    /// <summary>
    /// Loads a point into all controls. Because toggles and sliders are set without notification,
    /// their callbacks' visibility logic is repeated here by hand.
    /// </summary>
    public override void Initialize(StandPoint point)
    {
        FontSizeSlider.SetValueWithoutNotify(point.Font.Size);
        // Character and word spacing are cast to int, which truncates toward zero: 2.7 becomes 2
        // and -1.5 becomes -1.
        CharSpacingSlider.SetValueWithoutNotify((int)point.Font.CharacterSpacing);
        WorldSpacingSlider.SetValueWithoutNotify((int)point.Font.WordSpacing);

        fontStyleBBtnStatusController.SetStatus((point.Font.Styles & FontStyles.Bold) != 0);
        fontStyleIBtnStatusController.SetStatus((point.Font.Styles & FontStyles.Italic) != 0);
        fontStyleUBtnStatusController.SetStatus((point.Font.Styles & FontStyles.Underline) != 0);
        fontStyleSCBtnStatusController.SetStatus((point.Font.Styles & FontStyles.SmallCaps) != 0);
        fontStyleABBtnStatusController.SetStatus((point.Font.Styles & FontStyles.UpperCase) != 0);
        fontStyleABLowerBtnStatusController.SetStatus((point.Font.Styles & FontStyles.LowerCase) != 0);

        // SetValueWithoutNotify skips the gradient toggle callback. The next lines therefore set
        // the container display and font box enabled state themselves, mirroring that callback.
        GradientToggle.SetValueWithoutNotify(point.Font.GradientEnabled);
        GradientContainer.style.display = point.Font.GradientEnabled ? DisplayStyle.Flex : DisplayStyle.None;
        // Corner swatches are set even when the gradient is off, so they already hold the point's
        // colors if the user turns it on.
        SetGradient(point.Font.VertexGradient);
        FontPickerBox.style.backgroundColor = point.Font.Color;
        FontPickerBox.SetEnabled(!point.Font.GradientEnabled); 

        // Picker and slider visibility follow OutlineOn here, just as the outline toggle callback
        // would set them.
        OutlineToggle.SetValueWithoutNotify(point.Font.OutlineOn);
        OutlinePickerBox.style.backgroundColor = point.Font.OutlineColor;
        OutlineThicknessSlider.SetValueWithoutNotify(point.Font.OutlineThickness);
        OutlinePicker.style.display = point.Font.OutlineOn ? DisplayStyle.Flex : DisplayStyle.None;
        OutlineThicknessSlider.style.display = point.Font.OutlineOn ? DisplayStyle.Flex : DisplayStyle.None;

        // Same handling for the underlay settings: values without notify, then visibility set by
        // UnderlayOn.
        UnderlayToggle.SetValueWithoutNotify(point.Font.UnderlayOn);
        UnderlayPickerBox.style.backgroundColor = point.Font.UnderlayColor;
        UnderlaySoftnessSlider.SetValueWithoutNotify(point.Font.UnderlaySoftness);
        UnderlayPicker.style.display = point.Font.UnderlayOn ? DisplayStyle.Flex : DisplayStyle.None;
        UnderlaySoftnessSlider.style.display = point.Font.UnderlayOn ? DisplayStyle.Flex : DisplayStyle.None;

        TitleField.SetValueWithoutNotify(point.Title);
        // The path shown comes from the point's FromLink, normalized by SetPathField.
        SetPathField(point.FromLink());

        // Clears the vector editor's global-coordinate state before loading the point's Offset, so
        // the offset is not displayed in a leftover mode.
        positionVectorController.ResetGlobalCoordinate();
        positionVectorController.SetValue(point.Offset);

        // The value slider's range comes from InitValue, which should be called before a point is
        // shown.
        ValueSlider.SetValueWithoutNotify(point.Score);
        DataColor_Box.style.backgroundColor = point.Color;

        // Builds the button label from the title, e.g. "Remove Point Alpha" for a point titled
        // "Alpha".
        RemoveBtn.text = "Remove Point " + point.Title;

        // Both the cluster and subtype dropdowns are visible only when ClusterDrop has more than
        // one choice. With exactly one choice, both are hidden. The choices themselves are filled
        // in by other code before this runs.
        ClusterDrop.style.display = ClusterDrop.choices.Count > 1 ? DisplayStyle.Flex : DisplayStyle.None;
        SubTypesDrop.style.display = ClusterDrop.choices.Count > 1 ? DisplayStyle.Flex : DisplayStyle.None;
    }

    /// <summary>
    /// Sets the value slider's range from the caller. min and max are used as given, with no
    /// ordering check.
    /// </summary>
    public void InitValue(float min, float max)
    {
        ValueSlider.lowValue = min;
        ValueSlider.highValue = max;
    }

    /// <summary>
    /// Replaces the platform separator with the alternate one. On Windows, "C:\data\a.csv" shows as
    /// "C:/data/a.csv"; where both separators are '/', the text is unchanged. A null path throws.
    /// </summary>
    public void SetPathField(string path)
    {
        PathField.SetValueWithoutNotify(path.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
    }

    /// <summary>
    /// Only repaints the four corner swatches and raises no change events, so subscribers are not
    /// told about these colors.
    /// </summary>
    public void SetGradient(VertexGradient g)
    {
        TopLeftGradientPickerBox.style.backgroundColor = g.topLeft;
        TopRightGradientPickerBox.style.backgroundColor = g.topRight;
        BottomLeftGradientPickerBox.style.backgroundColor = g.bottomLeft;
        BottomRightGradientPickerBox.style.backgroundColor = g.bottomRight;
    }
}
