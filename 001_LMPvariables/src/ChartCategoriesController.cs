/*
 * Builds the category-editing panel of a UI Toolkit chart editor and connects it both ways. Start
 * finds every control in the UIDocument by name. It groups five sections under tabs and turns each
 * control's change or click into a typed C# event for other code to subscribe to. Data flows back
 * in through Initialize and the three SetCategory overloads, which copy stored settings into the
 * controls, mostly with SetValueWithoutNotify so that loading does not echo back as events.
 * GetFilter reads the two filter fields back as one string. Start must run before any of these
 * methods, because they all use the fields it assigns.
 */
using UnityEngine;
using UnityEngine.UIElements;
using System.Linq;

/// <summary>
/// Manages the Category-specific UI. Derived from UIBaseController.
/// </summary>
public class ChartCategoriesController : UIBaseController<BelneTec.Cluster>
{
    /// <summary>
    /// UIDocument assigned in the Inspector and exposed through Document. Every lookup in Start
    /// goes through its rootVisualElement, so if it is left unassigned, Start throws at its first
    /// lookup.
    /// </summary>
    [SerializeField] private UIDocument document;
    /// <summary>
    /// Fixed identifier that this controller reports through the base class's Name property.
    /// </summary>
    public override string Name { get { return "ChartCategories"; } }
    public override UIDocument Document { get { return document; } }

    /// <summary>
    /// Assigned in the Inspector and exposed only through the WindowController override; nothing in
    /// this class calls it directly.
    /// </summary>
    [SerializeField]
    private WindowController windowController;
    public override WindowController WindowController { get { return windowController; } }

    /// <summary>
    /// Built in Start from five button and container pairs; nothing else in this class reads it
    /// after construction.
    /// </summary>
    private TabController tabController;
    /// <summary>
    /// Legend screen-position editor over a two-component vector element. Its Accuracy is set to 0,
    /// and its element is hidden both in Start and again in Initialize.
    /// </summary>
    private VectorController screenPositionVectorController;
    /// <summary>
    /// Legend offset editor over a three-component vector element; Initialize loads
    /// Legend.OffsetPosition into it, and edits come out as OnOffsetPositionChanged.
    /// </summary>
    private VectorController offsetPositionVectorController;
    /// <summary>
    /// Font editor created in Start over the item-label content container and loaded from
    /// cluster.ItemLabel.Font on every Initialize.
    /// </summary>
    private FontEditorController itemFontController;

    /// <summary>
    /// Date index slider whose range SetCategory(manager) sets to 0 through manager.MaxDateIndex;
    /// user moves raise OnDateIndexSlider with the new index.
    /// </summary>
    public SliderInt DateIndexSlider { get; protected set; }
    /// <summary>
    /// Shows the manager's current date as text; edits are forwarded unparsed through
    /// OnDateValueField.
    /// </summary>
    public TextField DateValueField { get; protected set; }
    /// <summary>
    /// Column dropdown whose current value fills the section label's template, both when the user
    /// picks a column and when SetCategory(manager) runs.
    /// </summary>
    public DropdownField DataColumnDrop { get; protected set; }
    /// <summary>
    /// Bound to the element named line1_slider and raises OnLine1Slider;
    /// SetCategory(IveLabelCategory) loads it from LineLenght2.
    /// </summary>
    public Slider Line2Slider { get; protected set; }
    /// <summary>
    /// Bound to the element named line2_slider and raises OnLine2Slider;
    /// SetCategory(IveLabelCategory) loads it from LineLenght3.
    /// </summary>
    public Slider Line3Slider { get; protected set; }
    /// <summary>
    /// Loaded from TextOffset in SetCategory(IveLabelCategory); edits are forwarded as
    /// OnCategoryOffsetChanged.
    /// </summary>
    public VectorController categoryOffsetVectorController { get; protected set; } // Offset for the labels
    /// <summary>
    /// The only one of the four offset controllers that SetCategory(IveLabelCategory) gives bounds:
    /// -0.5 to 0.5 on x and z, and 0 to 1 on y.
    /// </summary>
    public VectorController categoryP1OffsetVectorController { get; protected set; } // Offset for the first point
    /// <summary>
    /// Loaded from Point2Offset; no bounds are set on it in this class.
    /// </summary>
    public VectorController categoryP2OffsetVectorController { get; protected set; }
    /// <summary>
    /// Loaded from Point3Offset; like the second point's controller, it gets no bounds here.
    /// </summary>
    public VectorController categoryP3OffsetVectorController { get; protected set; }
    /// <summary>
    /// Created in Start over IveContentContainer, the same element the ive setting dropdown shows
    /// or hides, and loaded from cluster.IveLabel.Font in Initialize.
    /// </summary>
    public FontEditorController iveFontController { get; protected set; } // Font controller for the individual labels

    /// <summary>
    /// Tab buttons, each paired in Start with the container of the same section.
    /// </summary>
    Button InfoTabBtn;
    Button ChartOptionsTabBtn;
    Button LegendTabBtn;
    Button IveLabelsTabBtn;
    Button ItemLabelsTabBtn;

    /// <summary>
    /// Both raise parameterless events on click; what gets applied or reset is left to the
    /// subscribers.
    /// </summary>
    Button ApplyBtn;
    Button ResetBtn;

    /// <summary>
    /// When the abscissa toggle is on, the show and overall toggles are hidden, both on user input
    /// and when SetCategory(Category) loads a column.
    /// </summary>
    Toggle ColumnAbscissaToggle;
    Toggle ColumnShowToggle;
    Toggle ColumnOverallToggle;
    VisualElement FilterContainer;
    /// <summary>
    /// Choices are the FilterOperator enum names, set in Start.
    /// </summary>
    DropdownField FilterDrop;
    Button ApplyFilterBtn;
    /// <summary>
    /// The two filter fields that SetCategory(Category) fills by splitting on "&amp;&amp;" and
    /// GetFilter joins back with " &amp;&amp; ".
    /// </summary>
    TextField Filter1Field;
    TextField Filter2Field;
    /// <summary>
    /// Display of these two containers is set only in SetCategory(Category). The label container
    /// shows for non-abscissa columns; the CSV container shows when the column is shown or is the
    /// abscissa.
    /// </summary>
    VisualElement ColumnLabelContainer;
    VisualElement CsvColumnContainer;

    /// <summary>
    /// Colour picker element. Its child ColorBox holds the colour in its background: the mouse-down
    /// handler reads it as the starting colour, and SetCategory(Category) writes the category's
    /// colour into it.
    /// </summary>
    VisualElement CategoryDataPicker;
    VisualElement CategoryDataPickerBox;
    /// <summary>
    /// Loaded from category.Label; edits are forwarded as OnLegendField.
    /// </summary>
    TextField LegendLabelField;

    /// <summary>
    /// Section heading whose text at Start is saved as SectionLabelTemplate before any formatting
    /// overwrites it.
    /// </summary>
    Label SectionLabel;
    /// <summary>
    /// Format string captured once from the label's initial text; every later heading is
    /// string.Format(template, column). Re-reading the label after a format would lose the
    /// placeholder, so the saved copy is what keeps later updates working.
    /// </summary>
    string SectionLabelTemplate;

    /// <summary>
    /// Raises OnDefaultIveLabel on click; the defaults themselves are applied by subscribers.
    /// </summary>
    Button DefaultIveLabelBtn;
    /// <summary>
    /// The four three-component elements that the label offset controllers are built over.
    /// </summary>
    VisualElement CategoryOffsetV3;
    VisualElement CategoryP1OffsetV3;
    VisualElement CategoryP2OffsetV3;
    VisualElement CategoryP3OffsetV3;

    #region Chart_Option

    /// <summary>
    /// Chart options mode dropdown; its handler shows ChartOptionsContentContainer only when the
    /// mode reads "custom" in any letter case.
    /// </summary>
    DropdownField ChartOptionsSettingDrop;
    VisualElement ChartOptionsContentContainer;

    /// <summary>
    /// One container per chart kind; Initialize hides all three and then shows the one that matches
    /// cluster.Type.
    /// </summary>
    VisualElement GraphTypeContainer;
    VisualElement BarTypeContainer;
    VisualElement PieTypeContainer;

    /// <summary>
    /// Graph controls, loaded from cluster.GraphSetting when the cluster is a graph.
    /// </summary>
    Slider LineThicknessSlider;
    Slider PointSizeSlider;
    Toggle IsCurveToggle;
    Slider DepthSlider;

    /// <summary>
    /// Bar controls, loaded from cluster.BarSetting; each separation and size is split into a
    /// breadth and a depth slider.
    /// </summary>
    Toggle ShowGroupToggle;
    Toggle ShowCategoryToggle;
    Slider ChartHeightSlider;
    Slider AxisBreadthSlider;
    Slider AxisDepthSlider;
    Slider BarBreadthSlider;
    Slider BarDepthSlider;
    Slider GroupBreadthSlider;
    Slider GroupDepthSlider;
    Slider BarSizeBreadthSlider;
    Slider BarSizeDepthSlider;

    /// <summary>
    /// Chart type dropdown whose choices Initialize replaces with the enum names for the current
    /// chart kind.
    /// </summary>
    DropdownField ChartTypeDrop;

    /// <summary>
    /// Pie controls, loaded from cluster.PieSetting when the cluster is a pie.
    /// </summary>
    Slider StartAngleSlider;
    Slider RadiusSlider;
    Slider TorusRadiusSlider;
    Slider ExtrusionSlider;
    Slider OuterSlider;
    Slider InnerSlider;

    #endregion

    #region Legend

    /// <summary>
    /// Legend controls; the legend content container follows the same "custom" rule as the other
    /// setting dropdowns.
    /// </summary>
    Toggle ShowLegendToggle;
    DropdownField LegendSettingDrop;
    VisualElement LegendContentContainer;

    TextField TitleField;
    TextField DateFormatField;
    Toggle LegendShowValueToggle;
    Toggle LegendShowPercentageToggle;
    Slider FontDecreaseSlider;

    /// <summary>
    /// Loaded in Initialize, but Initialize also hides its element, so this panel never lets the
    /// user change it.
    /// </summary>
    Toggle LegendWorldPositionToggle;
    Toggle LegendLookCameraToggle;
    Slider ScaleSlider;
    /// <summary>
    /// Integer sliders for legend spacing. Initialize casts the stored spacing to int, which
    /// truncates, and the callbacks cast back to float: a stored 12.7 shows as 12 and, once moved,
    /// reports whole numbers such as 13.0.
    /// </summary>
    SliderInt MainHorizontalSlider;
    SliderInt HorizontalSlider;
    SliderInt VerticalSlider;

    /// <summary>
    /// Element of the screen-position controller, kept hidden by Start and Initialize.
    /// </summary>
    VisualElement ScreenPositionV2;
    VisualElement OffsetPositionV3;

    #endregion

    #region Ive_Labels

    /// <summary>
    /// Ive label controls, loaded from cluster.IveLabel in Initialize.
    /// </summary>
    Toggle ShowIveLabelsToggle;
    DropdownField IveSettingDrop;
    VisualElement IveContentContainer;

    Toggle IveShowValueToggle;
    Toggle IveShowPercentageToggle;
    Toggle IveShowDateToggle;
    Toggle IveWrapLabelToggle;
    TextField IvePrefixField;
    TextField IveInterfixField;
    TextField IveSuffixField;
    TextField IveValueFormatField;
    TextField IveDateFormatField;

    Slider IvePointSizeSlider;
    Slider IveLineThicknessSlider;
    /// <summary>
    /// Five visibility toggles that match cluster.IveLabel.ShowElement indices 0 to 4: the three
    /// points first, then the two lines.
    /// </summary>
    Toggle IvePoint1Toggle;
    Toggle IvePoint2Toggle;
    Toggle IvePoint3Toggle;
    Toggle IveLine1Toggle;
    Toggle IveLine2Toggle;

    #endregion

    #region Item_Labels

    /// <summary>
    /// Item label controls, loaded from cluster.ItemLabel in Initialize.
    /// </summary>
    Toggle ShowItemLabelsToggle;
    DropdownField ItemSettingDrop;
    VisualElement ItemContentContainer;

    /// <summary>
    /// Loaded with the name of cluster.ItemLabel.Alignment; this class sets no choices for it.
    /// </summary>
    DropdownField ItemAlignmentDrop;
    Slider ItemSeparationSlider;
    Slider ItemBreadthSlider;
    Slider ItemDepthSlider;
    TextField ItemPrefixField;
    TextField ItemSuffixField;
    TextField ItemFormatField;

    #endregion

    #region Semantic_Callbacks

    /// <summary>
    /// Each event below is raised from a callback registered in Start, after any display change
    /// that callback makes. Loading through SetValueWithoutNotify raises none of them.
    /// </summary>
    public event System.Action OnApplyBtn;
    public event System.Action OnResetBtn;

    /// <summary>
    /// Value events pass the control's new value unchanged, except the three legend spacing events,
    /// which receive the integer slider value as a float.
    /// </summary>
    public event System.Action<int> OnDateIndexSlider;
    public event System.Action<string> OnDateValueField;
    public event System.Action<string> OnDataColumnDrop;
    public event System.Action<string> OnFilterDrop;
    public event System.Action<bool> OnColumnAbscissaToggle;
    public event System.Action<bool> OnColumnShowToggle;
    public event System.Action<bool> OnColumnOverallToggle;
    public event System.Action OnApplyFilterBtn;
    public event System.Action<string> OnFilter1Field;
    public event System.Action<string> OnFilter2Field;
    /// <summary>
    /// Raised inside the picker's result callback, after the box has been repainted with the chosen
    /// colour.
    /// </summary>
    public event System.Action<Color> OnCategoryDataPickerChanged;
    public event System.Action<string> OnLegendField;
    public event System.Action OnDefaultIveLabel;
    /// <summary>
    /// Each of the four offset events carries the vector its controller reports through
    /// OnVectorChanged.
    /// </summary>
    public event System.Action<Vector3> OnCategoryOffsetChanged;
    public event System.Action<Vector3> OnCategoryP1OffsetChanged;
    public event System.Action<Vector3> OnCategoryP2OffsetChanged;
    public event System.Action<Vector3> OnCategoryP3OffsetChanged;
    /// <summary>
    /// OnLine1Slider and OnLine2Slider come from Line2Slider and Line3Slider respectively.
    /// </summary>
    public event System.Action<float> OnLine1Slider;
    public event System.Action<float> OnLine2Slider;
    /// <summary>
    /// Raised on user change, and also when Initialize assigns a different mode to the dropdown's
    /// value, because that assignment notifies.
    /// </summary>
    public event System.Action<string> OnChartOptionsSettingDrop;

    public event System.Action<float> OnLineThicknessSlider;
    public event System.Action<float> OnPointSizeSlider;
    public event System.Action<bool> OnIsCurveToggle;
    public event System.Action<float> OnDepthSlider;
    public event System.Action<bool> OnShowGroupToggle;
    public event System.Action<bool> OnShowCategoryToggle;
    public event System.Action<float> OnChartHeightSlider;
    public event System.Action<float> OnAxisBreadthSlider;
    public event System.Action<float> OnAxisDepthSlider;
    public event System.Action<float> OnBarBreadthSlider;
    public event System.Action<float> OnBarDepthSlider;
    public event System.Action<float> OnGroupBreadthSlider;
    public event System.Action<float> OnGroupDepthSlider;
    public event System.Action<float> OnBarSizeBreadthSlider;
    public event System.Action<float> OnBarSizeDepthSlider;
    public event System.Action<string> OnChartTypeDrop;
    public event System.Action<float> OnStartAngleSlider;
    public event System.Action<float> OnRadiusSlider;
    public event System.Action<float> OnTorusRadiusSlider;
    public event System.Action<float> OnExtrusionSlider;
    public event System.Action<float> OnOuterSlider;
    public event System.Action<float> OnInnerSlider;

    public event System.Action<bool> OnShowLegendToggle;
    public event System.Action<string> OnLegendSettingDrop;
    public event System.Action<string> OnTitleField;
    public event System.Action<string> OnDateFormatField;
    public event System.Action<bool> OnLegendShowValueToggle;
    public event System.Action<bool> OnLegendShowPercentageToggle;
    public event System.Action<float> OnFontDecreaseSlider;
    public event System.Action<bool> OnLegendWorldPositionToggle;
    public event System.Action<bool> OnLegendLookCameraToggle;
    public event System.Action<float> OnScaleSlider;
    public event System.Action<float> OnMainHorizontalSlider;
    public event System.Action<float> OnHorizontalSlider;
    public event System.Action<float> OnVerticalSlider;
    public event System.Action<Vector2> OnScreenPositionChanged;
    public event System.Action<Vector3> OnOffsetPositionChanged;
    /// <summary>
    /// Forwarded from the legend position controllers' OnCoordinateButtonClicked with the bool they
    /// report.
    /// </summary>
    public event System.Action<bool> OnScreenCoordinateButtonClicked;
    public event System.Action<bool> OnOffsetCoordinateButtonClicked;

    public event System.Action<bool> OnShowIveLabelsToggle;
    public event System.Action<string> OnIveSettingDrop;
    public event System.Action<bool> OnIveShowValueToggle;
    public event System.Action<bool> OnIveShowPercentageToggle;
    public event System.Action<bool> OnIveShowDateToggle;
    public event System.Action<bool> OnIveWrapLabelToggle;
    public event System.Action<string> OnIvePrefixField;
    public event System.Action<string> OnIveInterfixField;
    public event System.Action<string> OnIveSuffixField;
    public event System.Action<string> OnIveValueFormatField;
    public event System.Action<string> OnIveDateFormatField;
    public event System.Action<float> OnIvePointSizeSlider;
    public event System.Action<float> OnIveLineThicknessSlider;
    public event System.Action<bool> OnIvePoint1Toggle;
    public event System.Action<bool> OnIvePoint2Toggle;
    public event System.Action<bool> OnIvePoint3Toggle;
    public event System.Action<bool> OnIveLine1Toggle;
    public event System.Action<bool> OnIveLine2Toggle;

    public event System.Action<bool> OnShowItemLabelsToggle;
    public event System.Action<string> OnItemSettingDrop;
    public event System.Action<string> OnItemAlignmentDrop;
    public event System.Action<float> OnItemSeparationSlider;
    public event System.Action<float> OnItemBreadthSlider;
    public event System.Action<float> OnItemDepthSlider;
    public event System.Action<string> OnItemPrefixField;
    public event System.Action<string> OnItemSuffixField;
    public event System.Action<string> OnItemFormatField;

    #endregion

    /// <summary>
    /// Only delegates to the base class; no callback or subscription made in Start is touched here.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
    }

    /// <summary>
    /// Unity calls this once. It finds every control by name and type, registers its callbacks,
    /// builds the tab, vector and font helpers, and calls base.Start last. Q returns null when no
    /// matching element exists, and the next RegisterValueChangedCallback then throws, so these
    /// names must match the document's elements.
    /// </summary>
    private void Start()
    {
        InfoTabBtn = Document.rootVisualElement.Q<Button>("info_tab");
        ChartOptionsTabBtn = Document.rootVisualElement.Q<Button>("chart-option_tab");
        LegendTabBtn = Document.rootVisualElement.Q<Button>("legend_tab");
        IveLabelsTabBtn = Document.rootVisualElement.Q<Button>("ive-labels_tab");
        ItemLabelsTabBtn = Document.rootVisualElement.Q<Button>("item-labels_tab");
        VisualElement InfoTabContainer = Document.rootVisualElement.Q<VisualElement>("info-container");
        VisualElement ChartOptionsTabContainer = Document.rootVisualElement.Q<VisualElement>("chart-option-container");
        VisualElement LegendTabContainer = Document.rootVisualElement.Q<VisualElement>("legend-container");
        VisualElement IveLabelsTabContainer = Document.rootVisualElement.Q<VisualElement>("ive-labels-container");
        VisualElement ItemLabelsTabContainer = Document.rootVisualElement.Q<VisualElement>("item-labels-container");
        // Pairs are given in the order info, chart options, legend, ive labels, item labels.
        tabController = new TabController(
            (InfoTabBtn, InfoTabContainer),
            (ChartOptionsTabBtn, ChartOptionsTabContainer),
            (LegendTabBtn, LegendTabContainer),
            (IveLabelsTabBtn, IveLabelsTabContainer),
            (ItemLabelsTabBtn, ItemLabelsTabContainer)
        );


        DateIndexSlider = Document.rootVisualElement.Q<SliderInt>("date-index_slider");
        DateIndexSlider.RegisterValueChangedCallback(evt => { OnDateIndexSlider?.Invoke(evt.newValue); });
        DateValueField = Document.rootVisualElement.Q<TextField>("date-value_field");
        DateValueField.RegisterValueChangedCallback(evt => { OnDateValueField?.Invoke(evt.newValue); });
        DataColumnDrop = Document.rootVisualElement.Q<DropdownField>("data-col_drop");
        // SectionLabel and SectionLabelTemplate are assigned further down in Start. The lambda
        // reads the fields when it runs, not when it is registered, so they are set by the time a
        // user picks. For example, template "Column {0}" with "Price" picked gives "Column Price".
        DataColumnDrop.RegisterValueChangedCallback(evt => { SectionLabel.text = string.Format(SectionLabelTemplate, evt.newValue); OnDataColumnDrop?.Invoke(evt.newValue); });

        ColumnAbscissaToggle = Document.rootVisualElement.Q<Toggle>("abscissa_check");
        // The show and overall toggles are likewise read only when this runs, after the next lines
        // assign them. Unlike SetCategory(Category), this handler leaves CsvColumnContainer and
        // ColumnLabelContainer as they are.
        ColumnAbscissaToggle.RegisterValueChangedCallback(evt => { ColumnShowToggle.style.display = evt.newValue ? DisplayStyle.None : DisplayStyle.Flex; 
        ColumnOverallToggle.style.display = evt.newValue ? DisplayStyle.None : DisplayStyle.Flex; 
        OnColumnAbscissaToggle?.Invoke(evt.newValue); });
        ColumnShowToggle = Document.rootVisualElement.Q<Toggle>("show_check");
        ColumnShowToggle.RegisterValueChangedCallback(evt => { OnColumnShowToggle?.Invoke(evt.newValue); });
        ColumnOverallToggle = Document.rootVisualElement.Q<Toggle>("overall_check");
        ColumnOverallToggle.RegisterValueChangedCallback(evt => { OnColumnOverallToggle?.Invoke(evt.newValue); });

        CsvColumnContainer = Document.rootVisualElement.Q<VisualElement>("csv-column-container");
        ColumnLabelContainer = Document.rootVisualElement.Q<VisualElement>("column-label-container");

        FilterDrop = Document.rootVisualElement.Q<DropdownField>("filter_drop");
        FilterDrop.RegisterValueChangedCallback(evt => { OnFilterDrop?.Invoke(evt.newValue); });
        // The filter choices are the names of BelneTec.FilterOperator, so SetCategory can show an
        // operator with ToString and it matches a choice.
        FilterDrop.choices = System.Enum.GetNames(typeof(BelneTec.FilterOperator)).ToList();
        // Both filter fields forward raw, untrimmed text on every change; trimming happens only in
        // GetFilter.
        Filter1Field = Document.rootVisualElement.Q<TextField>("filter1_field");
        Filter1Field.RegisterValueChangedCallback(evt => { OnFilter1Field?.Invoke(evt.newValue); });
        Filter2Field = Document.rootVisualElement.Q<TextField>("filter2_field");
        Filter2Field.RegisterValueChangedCallback(evt => { OnFilter2Field?.Invoke(evt.newValue); });
        ApplyFilterBtn = Document.rootVisualElement.Q<Button>("apply_filter_btn");
        // Raises a parameterless event; the filter string has to be fetched through GetFilter by
        // the subscriber.
        ApplyFilterBtn.RegisterCallback<ClickEvent>(evt => { OnApplyFilterBtn?.Invoke(); });

        CategoryDataPicker = Document.rootVisualElement.Q<VisualElement>("category-data_picker");
        // The ColorBox child is both the click target and the place where the current colour is
        // kept.
        CategoryDataPickerBox = CategoryDataPicker.Q<VisualElement>("ColorBox");
        CategoryDataPickerBox.RegisterCallback<MouseDownEvent>(evt =>
        {
            // The box's current background is passed as the start colour. It is repainted only
            // inside the result callback, so it keeps the old colour until the picker reports a
            // new one.
            OnColorPickerBtn(CategoryDataPickerBox.style.backgroundColor.value, color =>
            {
                CategoryDataPickerBox.style.backgroundColor = new StyleColor(color);
                OnCategoryDataPickerChanged?.Invoke(color);
            });
        });
        LegendLabelField = Document.rootVisualElement.Q<TextField>("legend_field");
        LegendLabelField.RegisterValueChangedCallback(evt => { OnLegendField?.Invoke(evt.newValue); });

        SectionLabel = Document.rootVisualElement.Q<Label>("section");
        // Captured after the column dropdown's handler is registered but before any user input, so
        // the template is the label's text as authored.
        SectionLabelTemplate = SectionLabel.text;

        CategoryOffsetV3 = Document.rootVisualElement.Q<VisualElement>("category-offset_v3");
        // Each offset controller is created with all three flags false, whereas the two legend
        // position controllers pass true as the first flag.
        categoryOffsetVectorController = new VectorController(VectorController.VectorType.Vector3, CategoryOffsetV3, false, false, false);
        categoryOffsetVectorController.OnVectorChanged += vector => { OnCategoryOffsetChanged?.Invoke(vector); };

        CategoryP1OffsetV3 = Document.rootVisualElement.Q<VisualElement>("category-p1-offset_v3");
        categoryP1OffsetVectorController = new VectorController(VectorController.VectorType.Vector3, CategoryP1OffsetV3, false, false, false);
        categoryP1OffsetVectorController.OnVectorChanged += vector => { OnCategoryP1OffsetChanged?.Invoke(vector); };
        CategoryP2OffsetV3 = Document.rootVisualElement.Q<VisualElement>("category-p2-offset_v3");
        categoryP2OffsetVectorController = new VectorController(VectorController.VectorType.Vector3, CategoryP2OffsetV3, false, false, false);
        categoryP2OffsetVectorController.OnVectorChanged += vector => { OnCategoryP2OffsetChanged?.Invoke(vector); };
        CategoryP3OffsetV3 = Document.rootVisualElement.Q<VisualElement>("category-p3-offset_v3");
        categoryP3OffsetVectorController = new VectorController(VectorController.VectorType.Vector3, CategoryP3OffsetV3, false, false, false);
        categoryP3OffsetVectorController.OnVectorChanged += vector => { OnCategoryP3OffsetChanged?.Invoke(vector); };

        // The element named line1_slider feeds OnLine1Slider, and line2_slider feeds
        // OnLine2Slider.
        Line2Slider = Document.rootVisualElement.Q<Slider>("line1_slider");
        Line2Slider.RegisterValueChangedCallback(evt => { OnLine1Slider?.Invoke(evt.newValue); });
        Line3Slider = Document.rootVisualElement.Q<Slider>("line2_slider");
        Line3Slider.RegisterValueChangedCallback(evt => { OnLine2Slider?.Invoke(evt.newValue); });

        DefaultIveLabelBtn = Document.rootVisualElement.Q<Button>("reset-to-default_btn");
        DefaultIveLabelBtn.RegisterCallback<ClickEvent>(evt => { OnDefaultIveLabel?.Invoke(); });

        ChartOptionsContentContainer = Document.rootVisualElement.Q<VisualElement>("chart-option-content-container");
        ChartOptionsSettingDrop = Document.rootVisualElement.Q<DropdownField>("chart-option-setting_drop");
        ChartOptionsSettingDrop.RegisterValueChangedCallback(evt =>
        {
            // Any mode other than "custom" (compared lowercased, so "Custom" matches) hides the
            // content. The event is raised after the display change.
            ChartOptionsContentContainer.style.display = evt.newValue.ToLower() == "custom" ? DisplayStyle.Flex : DisplayStyle.None;
            OnChartOptionsSettingDrop?.Invoke(evt.newValue);
        });

        #region Type_Option

        // Looked up without callbacks; only Initialize changes their display.
        GraphTypeContainer = Document.rootVisualElement.Q<VisualElement>("graph-type-container");
        BarTypeContainer = Document.rootVisualElement.Q<VisualElement>("bar-type-container");
        PieTypeContainer = Document.rootVisualElement.Q<VisualElement>("pie-type-container");

        LineThicknessSlider = Document.rootVisualElement.Q<Slider>("line-thickness_slider");
        LineThicknessSlider.RegisterValueChangedCallback(evt => { OnLineThicknessSlider?.Invoke(evt.newValue); });
        PointSizeSlider = Document.rootVisualElement.Q<Slider>("point-size_slider");
        PointSizeSlider.RegisterValueChangedCallback(evt => { OnPointSizeSlider?.Invoke(evt.newValue); });
        IsCurveToggle = Document.rootVisualElement.Q<Toggle>("is-curve_check");
        IsCurveToggle.RegisterValueChangedCallback(evt => { OnIsCurveToggle?.Invoke(evt.newValue); });
        DepthSlider = Document.rootVisualElement.Q<Slider>("depth_slider");
        DepthSlider.RegisterValueChangedCallback(evt => { OnDepthSlider?.Invoke(evt.newValue); });

        ShowGroupToggle = Document.rootVisualElement.Q<Toggle>("show-group_check");
        ShowGroupToggle.RegisterValueChangedCallback(evt => { OnShowGroupToggle?.Invoke(evt.newValue); });
        ShowCategoryToggle = Document.rootVisualElement.Q<Toggle>("show-category_check");
        ShowCategoryToggle.RegisterValueChangedCallback(evt => { OnShowCategoryToggle?.Invoke(evt.newValue); });
        ChartHeightSlider = Document.rootVisualElement.Q<Slider>("chart-height_slider");
        ChartHeightSlider.RegisterValueChangedCallback(evt => { OnChartHeightSlider?.Invoke(evt.newValue); });
        AxisBreadthSlider = Document.rootVisualElement.Q<Slider>("axis-breadth_slider");
        AxisBreadthSlider.RegisterValueChangedCallback(evt => { OnAxisBreadthSlider?.Invoke(evt.newValue); });
        AxisDepthSlider = Document.rootVisualElement.Q<Slider>("axis-depth_slider");
        AxisDepthSlider.RegisterValueChangedCallback(evt => { OnAxisDepthSlider?.Invoke(evt.newValue); });
        BarBreadthSlider = Document.rootVisualElement.Q<Slider>("bar-breadth_slider");
        BarBreadthSlider.RegisterValueChangedCallback(evt => { OnBarBreadthSlider?.Invoke(evt.newValue); });
        BarDepthSlider = Document.rootVisualElement.Q<Slider>("bar-depth_slider");
        BarDepthSlider.RegisterValueChangedCallback(evt => { OnBarDepthSlider?.Invoke(evt.newValue); });
        GroupDepthSlider = Document.rootVisualElement.Q<Slider>("group-depth_slider");
        GroupDepthSlider.RegisterValueChangedCallback(evt => { OnGroupDepthSlider?.Invoke(evt.newValue); });
        GroupBreadthSlider = Document.rootVisualElement.Q<Slider>("group-breadth_slider");
        GroupBreadthSlider.RegisterValueChangedCallback(evt => { OnGroupBreadthSlider?.Invoke(evt.newValue); });
        BarSizeDepthSlider = Document.rootVisualElement.Q<Slider>("bar-size-depth_slider");
        BarSizeDepthSlider.RegisterValueChangedCallback(evt => { OnBarSizeDepthSlider?.Invoke(evt.newValue); });
        BarSizeBreadthSlider = Document.rootVisualElement.Q<Slider>("bar-size-breadth_slider");
        BarSizeBreadthSlider.RegisterValueChangedCallback(evt => { OnBarSizeBreadthSlider?.Invoke(evt.newValue); });

        // No choices are set here; Initialize fills them for the chart kind being loaded.
        ChartTypeDrop = Document.rootVisualElement.Q<DropdownField>("chart-type_drop");
        ChartTypeDrop.RegisterValueChangedCallback(evt => { OnChartTypeDrop?.Invoke(evt.newValue); });

        StartAngleSlider = Document.rootVisualElement.Q<Slider>("start-angle_slider");
        StartAngleSlider.RegisterValueChangedCallback(evt => { OnStartAngleSlider?.Invoke(evt.newValue); });
        RadiusSlider = Document.rootVisualElement.Q<Slider>("radius_slider");
        RadiusSlider.RegisterValueChangedCallback(evt => { OnRadiusSlider?.Invoke(evt.newValue); });
        TorusRadiusSlider = Document.rootVisualElement.Q<Slider>("torus-radius_slider");
        TorusRadiusSlider.RegisterValueChangedCallback(evt => { OnTorusRadiusSlider?.Invoke(evt.newValue); });
        ExtrusionSlider = Document.rootVisualElement.Q<Slider>("extrusion_slider");
        ExtrusionSlider.RegisterValueChangedCallback(evt => { OnExtrusionSlider?.Invoke(evt.newValue); });
        OuterSlider = Document.rootVisualElement.Q<Slider>("outer_slider");
        OuterSlider.RegisterValueChangedCallback(evt => { OnOuterSlider?.Invoke(evt.newValue); });
        InnerSlider = Document.rootVisualElement.Q<Slider>("inner_slider");
        InnerSlider.RegisterValueChangedCallback(evt => { OnInnerSlider?.Invoke(evt.newValue); });

        #endregion

        #region Legend

        ShowLegendToggle = Document.rootVisualElement.Q<Toggle>("show-legend_check");
        ShowLegendToggle.RegisterValueChangedCallback(evt => { OnShowLegendToggle?.Invoke(evt.newValue); });
        LegendSettingDrop = Document.rootVisualElement.Q<DropdownField>("legend-setting_drop");
        LegendContentContainer = Document.rootVisualElement.Q<VisualElement>("legend-content-container");
        LegendSettingDrop.RegisterValueChangedCallback(evt =>
        {
            // Same rule as the chart options dropdown: only "custom" in any case shows the legend
            // content.
            LegendContentContainer.style.display = evt.newValue.ToLower() == "custom" ? DisplayStyle.Flex : DisplayStyle.None;

            OnLegendSettingDrop?.Invoke(evt.newValue);
        });
        TitleField = Document.rootVisualElement.Q<TextField>("title_field");
        TitleField.RegisterValueChangedCallback(evt => { OnTitleField?.Invoke(evt.newValue); });
        DateFormatField = Document.rootVisualElement.Q<TextField>("date-format_field");
        DateFormatField.RegisterValueChangedCallback(evt => { OnDateFormatField?.Invoke(evt.newValue); });
        LegendShowValueToggle = Document.rootVisualElement.Q<Toggle>("legend-show-value_check");
        LegendShowValueToggle.RegisterValueChangedCallback(evt => { OnLegendShowValueToggle?.Invoke(evt.newValue); });
        LegendShowPercentageToggle = Document.rootVisualElement.Q<Toggle>("legend-show-percentage_check");
        LegendShowPercentageToggle.RegisterValueChangedCallback(evt => { OnLegendShowPercentageToggle?.Invoke(evt.newValue); });
        FontDecreaseSlider = Document.rootVisualElement.Q<Slider>("font-decrease_slider");
        FontDecreaseSlider.RegisterValueChangedCallback(evt => { OnFontDecreaseSlider?.Invoke(evt.newValue); });
        LegendWorldPositionToggle = Document.rootVisualElement.Q<Toggle>("legend-world-position_check");
        LegendWorldPositionToggle.RegisterValueChangedCallback(evt => { OnLegendWorldPositionToggle?.Invoke(evt.newValue); });
        LegendLookCameraToggle = Document.rootVisualElement.Q<Toggle>("legend-look-camera_check");
        LegendLookCameraToggle.RegisterValueChangedCallback(evt => { OnLegendLookCameraToggle?.Invoke(evt.newValue); });
        ScaleSlider = Document.rootVisualElement.Q<Slider>("scale_slider");
        ScaleSlider.RegisterValueChangedCallback(evt => { OnScaleSlider?.Invoke(evt.newValue); });
        MainHorizontalSlider = Document.rootVisualElement.Q<SliderInt>("main-horizontal_slider");
        // The integer slider value is widened to float before it reaches listeners.
        MainHorizontalSlider.RegisterValueChangedCallback(evt => { OnMainHorizontalSlider?.Invoke((float)evt.newValue); });
        HorizontalSlider = Document.rootVisualElement.Q<SliderInt>("horizontal_slider");
        HorizontalSlider.RegisterValueChangedCallback(evt => { OnHorizontalSlider?.Invoke((float)evt.newValue); });
        VerticalSlider = Document.rootVisualElement.Q<SliderInt>("vertical_slider");
        VerticalSlider.RegisterValueChangedCallback(evt => { OnVerticalSlider?.Invoke((float)evt.newValue); });
        ScreenPositionV2 = Document.rootVisualElement.Q<VisualElement>("screen-pos_v2");
        // Two-component controller for the legend screen position, forwarding both vector edits
        // and coordinate button clicks.
        screenPositionVectorController = new VectorController(VectorController.VectorType.Vector2, ScreenPositionV2, true, false, false);
        screenPositionVectorController.OnVectorChanged += vector => { OnScreenPositionChanged?.Invoke(vector); };
        screenPositionVectorController.OnCoordinateButtonClicked += value => { OnScreenCoordinateButtonClicked?.Invoke(value); };
        // Accuracy is set to 0 on the screen position controller only.
        screenPositionVectorController.Accuracy = 0;
        // Hidden here and again in Initialize after its value is loaded, so it stays hidden
        // whatever the legend mode.
        ScreenPositionV2.style.display = DisplayStyle.None;
        OffsetPositionV3 = Document.rootVisualElement.Q<VisualElement>("offset-pos_v3");
        // Three-component offset controller; unlike the screen position one, its element is left
        // visible.
        offsetPositionVectorController = new VectorController(VectorController.VectorType.Vector3, OffsetPositionV3, true, false, false);
        offsetPositionVectorController.OnVectorChanged += vector => { OnOffsetPositionChanged?.Invoke(vector); };
        offsetPositionVectorController.OnCoordinateButtonClicked += value => { OnOffsetCoordinateButtonClicked?.Invoke(value); };

        #endregion

        #region Ive_Labels

        ShowIveLabelsToggle = Document.rootVisualElement.Q<Toggle>("show-ive-labels_check");
        ShowIveLabelsToggle.RegisterValueChangedCallback(evt => { OnShowIveLabelsToggle?.Invoke(evt.newValue); });
        IveContentContainer = Document.rootVisualElement.Q<VisualElement>("ive-labels-content-container");

        IveSettingDrop = Document.rootVisualElement.Q<DropdownField>("ive-labels-setting_drop");
        IveSettingDrop.RegisterValueChangedCallback(evt =>
        {
            // Same "custom" rule, applied to the ive label content container, which also hosts the
            // ive font editor.
            IveContentContainer.style.display = evt.newValue.ToLower() == "custom" ? DisplayStyle.Flex : DisplayStyle.None;
            OnIveSettingDrop?.Invoke(evt.newValue);
        });
        IveShowValueToggle = Document.rootVisualElement.Q<Toggle>("ive-show-value_check");
        IveShowValueToggle.RegisterValueChangedCallback(evt => { OnIveShowValueToggle?.Invoke(evt.newValue); });
        IveShowPercentageToggle = Document.rootVisualElement.Q<Toggle>("ive-show-percentage_check");
        IveShowPercentageToggle.RegisterValueChangedCallback(evt => { OnIveShowPercentageToggle?.Invoke(evt.newValue); });
        IveShowDateToggle = Document.rootVisualElement.Q<Toggle>("ive-show-date_check");
        IveShowDateToggle.RegisterValueChangedCallback(evt => { OnIveShowDateToggle?.Invoke(evt.newValue); });
        IveWrapLabelToggle = Document.rootVisualElement.Q<Toggle>("ive-wrap-label_check");
        IveWrapLabelToggle.RegisterValueChangedCallback(evt => { OnIveWrapLabelToggle?.Invoke(evt.newValue); });
        IvePrefixField = Document.rootVisualElement.Q<TextField>("ive-prefix_field");
        IvePrefixField.RegisterValueChangedCallback(evt => { OnIvePrefixField?.Invoke(evt.newValue); });
        IveInterfixField = Document.rootVisualElement.Q<TextField>("ive-interfix_field");
        IveInterfixField.RegisterValueChangedCallback(evt => { OnIveInterfixField?.Invoke(evt.newValue); });
        IveSuffixField = Document.rootVisualElement.Q<TextField>("ive-suffix_field");
        IveSuffixField.RegisterValueChangedCallback(evt => { OnIveSuffixField?.Invoke(evt.newValue); });
        IveValueFormatField = Document.rootVisualElement.Q<TextField>("ive-value-format_field");
        IveValueFormatField.RegisterValueChangedCallback(evt => { OnIveValueFormatField?.Invoke(evt.newValue); });
        IveDateFormatField = Document.rootVisualElement.Q<TextField>("ive-date-format_field");
        IveDateFormatField.RegisterValueChangedCallback(evt => { OnIveDateFormatField?.Invoke(evt.newValue); });

        IvePointSizeSlider = Document.rootVisualElement.Q<Slider>("ive-point-size_slider");
        IvePointSizeSlider.RegisterValueChangedCallback(evt => { OnIvePointSizeSlider?.Invoke(evt.newValue); });
        IveLineThicknessSlider = Document.rootVisualElement.Q<Slider>("ive-line-thickness_slider");
        IveLineThicknessSlider.RegisterValueChangedCallback(evt => { OnIveLineThicknessSlider?.Invoke(evt.newValue); });
        IvePoint1Toggle = Document.rootVisualElement.Q<Toggle>("ive-point1_check");
        IvePoint1Toggle.RegisterValueChangedCallback(evt => { OnIvePoint1Toggle?.Invoke(evt.newValue); });
        IvePoint2Toggle = Document.rootVisualElement.Q<Toggle>("ive-point2_check");
        IvePoint2Toggle.RegisterValueChangedCallback(evt => { OnIvePoint2Toggle?.Invoke(evt.newValue); });
        IvePoint3Toggle = Document.rootVisualElement.Q<Toggle>("ive-point3_check");
        IvePoint3Toggle.RegisterValueChangedCallback(evt => { OnIvePoint3Toggle?.Invoke(evt.newValue); });
        IveLine1Toggle = Document.rootVisualElement.Q<Toggle>("ive-line1_check");
        IveLine1Toggle.RegisterValueChangedCallback(evt => { OnIveLine1Toggle?.Invoke(evt.newValue); });
        IveLine2Toggle = Document.rootVisualElement.Q<Toggle>("ive-line2_check");
        IveLine2Toggle.RegisterValueChangedCallback(evt => { OnIveLine2Toggle?.Invoke(evt.newValue); });

        // Initializing the Font Controllers
        iveFontController = new FontEditorController(IveContentContainer);

        #endregion

        #region Item_Labels

        ShowItemLabelsToggle = Document.rootVisualElement.Q<Toggle>("show-item-labels_check");
        ShowItemLabelsToggle.RegisterValueChangedCallback(evt => { OnShowItemLabelsToggle?.Invoke(evt.newValue); });
        ItemContentContainer = Document.rootVisualElement.Q<VisualElement>("item-labels-content-container");

        ItemSettingDrop = Document.rootVisualElement.Q<DropdownField>("item-labels-setting_drop");
        ItemSettingDrop.RegisterValueChangedCallback(evt =>
        {
            // Same "custom" rule, applied to the item label content container, which also hosts
            // the item font editor.
            ItemContentContainer.style.display = evt.newValue.ToLower() == "custom" ? DisplayStyle.Flex : DisplayStyle.None;
            OnItemSettingDrop?.Invoke(evt.newValue);
        });

        ItemAlignmentDrop = Document.rootVisualElement.Q<DropdownField>("item-alignment_drop");
        ItemAlignmentDrop.RegisterValueChangedCallback(evt => { OnItemAlignmentDrop?.Invoke(evt.newValue); });
        ItemSeparationSlider = Document.rootVisualElement.Q<Slider>("item-separation_slider");
        ItemSeparationSlider.RegisterValueChangedCallback(evt => { OnItemSeparationSlider?.Invoke(evt.newValue); });
        ItemBreadthSlider = Document.rootVisualElement.Q<Slider>("item-breadth_slider");
        ItemBreadthSlider.RegisterValueChangedCallback(evt => { OnItemBreadthSlider?.Invoke(evt.newValue); });
        ItemDepthSlider = Document.rootVisualElement.Q<Slider>("item-depth_slider");
        ItemDepthSlider.RegisterValueChangedCallback(evt => { OnItemDepthSlider?.Invoke(evt.newValue); });
        ItemPrefixField = Document.rootVisualElement.Q<TextField>("item-prefix_field");
        ItemPrefixField.RegisterValueChangedCallback(evt => { OnItemPrefixField?.Invoke(evt.newValue); });
        ItemSuffixField = Document.rootVisualElement.Q<TextField>("item-suffix_field");
        ItemSuffixField.RegisterValueChangedCallback(evt => { OnItemSuffixField?.Invoke(evt.newValue); });
        ItemFormatField = Document.rootVisualElement.Q<TextField>("item-format_field");
        ItemFormatField.RegisterValueChangedCallback(evt => { OnItemFormatField?.Invoke(evt.newValue); });

        // Built after the item fields, over the same container the item setting dropdown shows or
        // hides.
        itemFontController = new FontEditorController(ItemContentContainer);

        #endregion

        ApplyBtn = Document.rootVisualElement.Q<Button>("apply_btn");
        ApplyBtn.RegisterCallback<ClickEvent>(evt => { OnApplyBtn?.Invoke(); });
        ResetBtn = Document.rootVisualElement.Q<Button>("reset_btn");
        ResetBtn.RegisterCallback<ClickEvent>(evt => { OnResetBtn?.Invoke(); });

        // Runs only after every element above has been found and wired.
        base.Start();
    }

    /// <summary>
    /// Copies one cluster's chart-kind, legend, ive label and item label settings into the
    /// controls. It uses fields assigned in Start, so it must run after Start.
    /// </summary>
    public override void Initialize(BelneTec.Cluster cluster)
    {
        // The chained assignment sets all three containers to None. If cluster.Type matches no
        // case below, all three stay hidden and ChartTypeDrop keeps its previous choices.
        GraphTypeContainer.style.display = BarTypeContainer.style.display = PieTypeContainer.style.display = DisplayStyle.None;
        switch (cluster.Type)
        {
            case BelneTec.DataSetType.Graph:
                GraphTypeContainer.style.display = DisplayStyle.Flex;
                // Assigned through value rather than SetValueWithoutNotify. When the mode differs
                // from what the dropdown shows, the Start handler runs, showing or hiding the
                // content and raising OnChartOptionsSettingDrop. When it is the same, nothing is
                // raised and the container keeps its state.
                ChartOptionsSettingDrop.value = cluster.GraphSetting.Mode.ToString();
                // Choices are replaced before the value is set, so Type.ToString names one of the
                // new choices.
                ChartTypeDrop.choices = System.Enum.GetNames(typeof(BelneTec.GraphCategoryType)).ToList();
                ChartTypeDrop.SetValueWithoutNotify(cluster.GraphSetting.Type.ToString());
                // Line thickness and point size are cast to float for the slider.
                LineThicknessSlider.SetValueWithoutNotify((float)cluster.GraphSetting.LineThickness);
                PointSizeSlider.SetValueWithoutNotify((float)cluster.GraphSetting.PointSize);
                IsCurveToggle.SetValueWithoutNotify(cluster.GraphSetting.IsCurve);
                DepthSlider.SetValueWithoutNotify(cluster.GraphSetting.Depth);
                break;
            case BelneTec.DataSetType.Bar:
                BarTypeContainer.style.display = DisplayStyle.Flex;
                // Same notifying assignment as the graph case, taken from the bar settings' mode.
                ChartOptionsSettingDrop.value = cluster.BarSetting.Mode.ToString();
                ChartTypeDrop.choices = System.Enum.GetNames(typeof(BelneTec.BarCategoryType)).ToList();
                ChartTypeDrop.SetValueWithoutNotify(cluster.BarSetting.Type.ToString());
                ShowGroupToggle.SetValueWithoutNotify(cluster.BarSetting.ShowGroupLabels);
                ShowCategoryToggle.SetValueWithoutNotify(cluster.BarSetting.ShowCategoryLabels);
                ChartHeightSlider.SetValueWithoutNotify(cluster.BarSetting.Height);
                // Each separation pair loads breadth and depth into its own slider.
                AxisBreadthSlider.SetValueWithoutNotify(cluster.BarSetting.AxisSeperation.Breadth);
                AxisDepthSlider.SetValueWithoutNotify(cluster.BarSetting.AxisSeperation.Depth);
                BarBreadthSlider.SetValueWithoutNotify(cluster.BarSetting.BarSeperation.Breadth);
                BarDepthSlider.SetValueWithoutNotify(cluster.BarSetting.BarSeperation.Depth);
                GroupDepthSlider.SetValueWithoutNotify(cluster.BarSetting.GroupSeperation.Depth);
                GroupBreadthSlider.SetValueWithoutNotify(cluster.BarSetting.GroupSeperation.Breadth);
                BarSizeDepthSlider.SetValueWithoutNotify(cluster.BarSetting.BarSize.Depth);
                BarSizeBreadthSlider.SetValueWithoutNotify(cluster.BarSetting.BarSize.Breadth);
                break;
            case BelneTec.DataSetType.Pie:
                PieTypeContainer.style.display = DisplayStyle.Flex;
                // Same notifying assignment, taken from the pie settings' mode.
                ChartOptionsSettingDrop.value = cluster.PieSetting.Mode.ToString();
                ChartTypeDrop.choices = System.Enum.GetNames(typeof(BelneTec.PieCategoryType)).ToList();
                ChartTypeDrop.SetValueWithoutNotify(cluster.PieSetting.Type.ToString());
                StartAngleSlider.SetValueWithoutNotify(cluster.PieSetting.StartAngle);
                RadiusSlider.SetValueWithoutNotify(cluster.PieSetting.Radius);
                TorusRadiusSlider.SetValueWithoutNotify(cluster.PieSetting.TorusRadius);
                ExtrusionSlider.SetValueWithoutNotify(cluster.PieSetting.Extrusion);
                OuterSlider.SetValueWithoutNotify(cluster.PieSetting.OuterDepth);
                InnerSlider.SetValueWithoutNotify(cluster.PieSetting.InnerDepth);
                break;
        }

        ShowLegendToggle.SetValueWithoutNotify(cluster.Legend.Show);
        // Notifying assignment: a changed mode updates LegendContentContainer and raises
        // OnLegendSettingDrop.
        LegendSettingDrop.value = cluster.Legend.Mode.ToString();
        LegendShowValueToggle.SetValueWithoutNotify(cluster.Legend.ShowValue);
        LegendShowPercentageToggle.SetValueWithoutNotify(cluster.Legend.ShowPercentage);
        FontDecreaseSlider.SetValueWithoutNotify(cluster.Legend.FontDecrease);
        LegendWorldPositionToggle.SetValueWithoutNotify(cluster.Legend.WorldPos);
        // Hidden on every Initialize after its value is loaded.
        LegendWorldPositionToggle.style.display = DisplayStyle.None;
        LegendLookCameraToggle.SetValueWithoutNotify(cluster.Legend.LookAtCamera);
        ScaleSlider.SetValueWithoutNotify(cluster.Legend.Scale);
        // The (int) casts truncate toward zero, so 12.7 loads as 12 and -3.9 as -3.
        MainHorizontalSlider.SetValueWithoutNotify((int)cluster.Legend.MainHorizontalSpacing);
        HorizontalSlider.SetValueWithoutNotify((int)cluster.Legend.LegendHorizontalSpacing);
        VerticalSlider.SetValueWithoutNotify((int)cluster.Legend.LegendVerticalSpacing);
        screenPositionVectorController.SetValue(cluster.Legend.ScreenPosition);
        // Re-hidden after SetValue, regardless of the legend mode.
        ScreenPositionV2.style.display = DisplayStyle.None;
        offsetPositionVectorController.SetValue(cluster.Legend.OffsetPosition);

        ShowIveLabelsToggle.SetValueWithoutNotify(cluster.IveLabel.Show);
        // Notifying assignment: a changed mode updates IveContentContainer and raises
        // OnIveSettingDrop.
        IveSettingDrop.value = cluster.IveLabel.Mode.ToString();
        IveShowValueToggle.SetValueWithoutNotify(cluster.IveLabel.AddValue);
        IveShowPercentageToggle.SetValueWithoutNotify(cluster.IveLabel.AddPercentage);
        IveShowDateToggle.SetValueWithoutNotify(cluster.IveLabel.AddDate);
        IveWrapLabelToggle.SetValueWithoutNotify(cluster.IveLabel.WrapLabel);
        IvePrefixField.SetValueWithoutNotify(cluster.IveLabel.Prefix);
        IveInterfixField.SetValueWithoutNotify(cluster.IveLabel.Interfix);
        IveSuffixField.SetValueWithoutNotify(cluster.IveLabel.Suffix);
        IveValueFormatField.SetValueWithoutNotify(cluster.IveLabel.ValueFormat);
        IveDateFormatField.SetValueWithoutNotify(cluster.IveLabel.DateFormat);
        IvePointSizeSlider.SetValueWithoutNotify(cluster.IveLabel.PointSize);
        IveLineThicknessSlider.SetValueWithoutNotify(cluster.IveLabel.LineThickness);
        // ShowElement needs at least five entries, or the index at 4 throws: indices 0 to 2 are
        // the points and 3 to 4 the lines.
        IvePoint1Toggle.SetValueWithoutNotify(cluster.IveLabel.ShowElement[0]);
        IvePoint2Toggle.SetValueWithoutNotify(cluster.IveLabel.ShowElement[1]);
        IvePoint3Toggle.SetValueWithoutNotify(cluster.IveLabel.ShowElement[2]);
        IveLine1Toggle.SetValueWithoutNotify(cluster.IveLabel.ShowElement[3]);
        IveLine2Toggle.SetValueWithoutNotify(cluster.IveLabel.ShowElement[4]);
        iveFontController.Set(cluster.IveLabel.Font);

        ShowItemLabelsToggle.SetValueWithoutNotify(cluster.ItemLabel.Show);
        // Notifying assignment: a changed mode updates ItemContentContainer and raises
        // OnItemSettingDrop.
        ItemSettingDrop.value = cluster.ItemLabel.Mode.ToString();
        ItemAlignmentDrop.SetValueWithoutNotify(cluster.ItemLabel.Alignment.ToString());
        ItemSeparationSlider.SetValueWithoutNotify(cluster.ItemLabel.Seperation);
        ItemBreadthSlider.SetValueWithoutNotify(cluster.ItemLabel.Breadth);
        ItemDepthSlider.SetValueWithoutNotify(cluster.ItemLabel.Depth);
        ItemPrefixField.SetValueWithoutNotify(cluster.ItemLabel.Prefix);
        ItemSuffixField.SetValueWithoutNotify(cluster.ItemLabel.Suffix);
        ItemFormatField.SetValueWithoutNotify(cluster.ItemLabel.Format);
        itemFontController.Set(cluster.ItemLabel.Font);
    }

    /// <summary>
    /// Loads the manager's date, legend title and date format into the panel and refreshes the
    /// heading. No control event is raised.
    /// </summary>
    public void SetCategory(IVE_AnyChart_Manager manager)
    {
        // Rebuilds the heading from the current column, so it matches the dropdown even when the
        // column was set without notification.
        SectionLabel.text = string.Format(SectionLabelTemplate, DataColumnDrop.value);

        // The range is set before the value. For example, MaxDateIndex 9 gives ten positions, 0
        // through 9.
        DateIndexSlider.lowValue = 0;
        DateIndexSlider.highValue = manager.MaxDateIndex;
        DateIndexSlider.SetValueWithoutNotify(manager.CurrentDateIndex);
        DateValueField.SetValueWithoutNotify(manager.GetCurrentDate());
        TitleField.SetValueWithoutNotify(manager.ChartLegendTitle);
        DateFormatField.SetValueWithoutNotify(manager.ChartLegend.DateFormat);
    }

    /// <summary>
    /// Loads one column's label, filter, colour and flags, and sets which column controls are
    /// visible.
    /// </summary>
    public void SetCategory(BelneTec.Category category)
    {
        LegendLabelField.SetValueWithoutNotify(category.Label);
        // The operator's name matches one of the FilterDrop choices, which Start built from the
        // same enum's names.
        FilterDrop.SetValueWithoutNotify(category.filterOperator.ToString());
        // Split on "&&" keeps surrounding spaces: "a && b" gives "a " and " b", which GetFilter
        // trims later. RemoveEmptyEntries turns "" or "&&" into an empty list.
        var filters = category.filterValue.Split(new string[] { "&&" }, System.StringSplitOptions.RemoveEmptyEntries).ToList();
        // Padding guarantees two entries: "x" gives "x" and "", and an empty list gives two empty
        // strings. Parts after the second are not shown, so "a&&b&&c" shows only a and b.
        if (filters.Count < 1) filters.Add("");
        if (filters.Count < 2) filters.Add("");
        Filter1Field.SetValueWithoutNotify(filters[0]);
        Filter2Field.SetValueWithoutNotify(filters[1]);
        // Writing the colour into the box also sets the picker's starting colour for the next
        // click.
        CategoryDataPickerBox.style.backgroundColor = new StyleColor(category.color);
        ColumnAbscissaToggle.SetValueWithoutNotify(category.abscissa);
        ColumnShowToggle.SetValueWithoutNotify(category.show);
        ColumnOverallToggle.SetValueWithoutNotify(category.overall);

        // Abscissa hides the show, overall and label controls. The CSV container shows if the
        // column is shown or is the abscissa: show false with abscissa false hides it, while
        // abscissa true shows it whatever show is.
        ColumnShowToggle.style.display = category.abscissa ? DisplayStyle.None : DisplayStyle.Flex;
        ColumnOverallToggle.style.display = category.abscissa ? DisplayStyle.None : DisplayStyle.Flex;
        CsvColumnContainer.style.display = category.show || category.abscissa ? DisplayStyle.Flex : DisplayStyle.None;
        ColumnLabelContainer.style.display = category.abscissa ? DisplayStyle.None : DisplayStyle.Flex;
    }

    /// <summary>
    /// Loads one label category's text and point offsets and its two line lengths, without raising
    /// slider events.
    /// </summary>
    public void SetCategory(BelneTec.IveLabelCategory category)
    {
        // Bounds go only on the first point's controller and are set before its value is loaded.
        categoryP1OffsetVectorController.SetMin(-0.5f, 0f, -0.5f);
        categoryP1OffsetVectorController.SetMax(0.5f, 1f, 0.5f);
        categoryOffsetVectorController.SetValue(category.TextOffset);
        categoryP1OffsetVectorController.SetValue(category.Point1Offset);
        categoryP2OffsetVectorController.SetValue(category.Point2Offset);
        categoryP3OffsetVectorController.SetValue(category.Point3Offset);

        // LineLenght2 goes to Line2Slider, the element line1_slider, whose edits raise
        // OnLine1Slider.
        Line2Slider.SetValueWithoutNotify(category.LineLenght2);
        Line3Slider.SetValueWithoutNotify(category.LineLenght3);
    }

    /// <summary>
    /// Trims both fields, writes the trimmed text back, and joins the fields only when the second
    /// is non-empty. "a " and " b" give "a &amp;&amp; b", "a" and "" give "a", and "" and "b" give
    /// " &amp;&amp; b".
    /// </summary>
    public string GetFilter()
    {
        // Written back without notify, so trimming raises neither OnFilter1Field nor
        // OnFilter2Field.
        Filter1Field.SetValueWithoutNotify(Filter1Field.value.Trim());
        Filter2Field.SetValueWithoutNotify(Filter2Field.value.Trim());
        var filter = Filter1Field.value;
        // Only the second field decides whether the joiner appears; the spaces around && are what
        // SetCategory(Category) later keeps as padding and this method trims away.
        if (Filter2Field.value.Length > 0) filter = $"{Filter1Field.value} && {Filter2Field.value}";
        return filter;
    }
}
