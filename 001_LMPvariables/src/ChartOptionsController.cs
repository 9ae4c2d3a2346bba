/*
 * Binds a UI Toolkit options window for a chart to C# events, so other code can follow every edit
 * without touching the visual elements. Start looks up each tab, slider, dropdown, toggle and
 * vector group by name, wires its change or click callback to a matching public event, and then
 * writes a few defaults silently. Initialize(bool) runs later: it resets the position coordinate
 * mode and tab availability, loads the current chart's option values without raising events, and
 * then sets which label controls are visible. The visibility helpers read the current cluster type
 * and the dropdown values, so they give correct results only after Start has assigned those
 * controls.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Generic argument bool is the type of the data passed to Initialize; the window's name, document
/// and window controller come from the serialized fields through the overrides below.
/// </summary>
public class ChartOptionsController : UIBaseController<bool>
{
    #region PrivateVariable
    [SerializeField] private UIDocument document;
    [SerializeField] private WindowController windowController;

    /// <summary>
    /// Built in Start from six button and container pairs; ResetTab enables and disables its tabs 4
    /// and 5 by index.
    /// </summary>
    private TabController tabController;
    /// <summary>
    /// The rotation, scale and light rotation controllers stay private; only the position
    /// controller is exposed, through a public property.
    /// </summary>
    private VectorController rotationVectorController;
    private VectorController scaleVectorController;

    /// <summary>
    /// Drives the two-component light rotation group and raises OnLightRotationChanged.
    /// </summary>
    private VectorController rotationLightV2VectorController;

    //visual element

    Button SlotTabBtn;
    Button Text3DTabBtn;
    Button LightTabBtn;
    Button DataSwitchAnimationTabBtn;
    Button ChartAnimationTabBtn;
    Button InfostandCoreAnimationTabBtn;
    SliderInt NumberSlider;
    Slider ExtraSpaceSlider;
    VisualElement PositionV3;
    VisualElement RotationV3;
    VisualElement ScaleV3;
    VisualElement RotationV2;
    Slider IntensitySlider;
    Slider ShadowSlider;
    VisualElement LightColor;
    VisualElement LightColor_Box;

    Slider FadeInTimeSlider;
    Slider FadeOutTimeSlider;
    Slider EffectOutSlidingSlider;
    Slider EffectInSlidingSlider;
    Button TryAnimationSwitchBtn;
    Button TryAnimationChartBtn;
    Slider AnimationTimeInfostandSlider;
    Button TryAnimationInfostandBtn;

    private Button ResetBtn;
    private Button ApplyBtn;
    #endregion

    //Slot Options 
    #region Visual Element variable
    public event Action<bool> OnLookAtCameraToggle;
    public event Action<int> OnNumberSlider;
    public event Action<float> OnExtraSpaceSlider;
    //Light Options 
    public event Action<bool> OnActivateValueChanged;
    public event Action<Vector2> OnLightRotationChanged;
    public event Action<float> OnIntensityChanged;
    /// <summary>
    /// Carries the shadow dropdown's index, not its text; Initialize(Option) maps None to 0, Soft
    /// to 1 and any other shadow type to 2.
    /// </summary>
    public event Action<int> OnShadowTypeValueChanged;
    public event Action<float> OnShadowStrengthValueChanged;
    /// <summary>
    /// Raised only after a color is chosen in the picker that opens when the light color box is
    /// pressed.
    /// </summary>
    public event Action<Color> OnLightColorChanged;

    //Animation Switch Options
    public event Action<string> OnEffectOutDrop;
    public event Action<string> OnEffectInDrop;
    public event Action<float> OnFadeInTimeSlider;
    public event Action<float> OnFadeOutTimeSlider;
    public event Action<float> OnEffectOutSlidingSlider;
    public event Action<float> OnEffectInSlidingSlider;
    public event Action OnTryAnimationSwitchBtn;

    //Chart Animation Options
    public event Action<string> OnPieModeDrop;
    public event Action<string> OnBarModeDrop;
    public event Action<float> OnAnimationChartSlider;
    public event Action<float> OnLabelInTimeSlider;
    public event Action<float> OnLabelOutTimeSlider;
    public event Action OnTryAnimationChartBtn;

    //Infostand Score Animation
    public event Action<float> OnAnimationTimeInfostandSlider;
    public event Action OnTryAnimationInfostandBtn;


    //Tab1
    public event Action<string> OnText3dChanged;
    public event Action<Vector3> OnPositionChanged;
    public event Action<Vector3> OnRotationChanged;
    public event Action<Vector3> OnScaleChanged;
    /// <summary>
    /// Forwarded unchanged from the position vector controller's own coordinate button event.
    /// </summary>
    public event Action<bool> OnCoordinateButtonClicked;

    //Slot Options
    public VectorController positionVectorController { get; private set; }
    public Toggle LookAtCameraToggle { get; private set; }

    //Text Options
    public TextField Text3DField { get; private set; }

    //Light Options
    public Toggle ActivateToggle { get; private set; }
    public DropdownField ShadowDrop { get; private set; }

    //Animation Switch Options
    public DropdownField EffectOutDrop { get; private set; }
    public DropdownField EffectInDrop { get; private set; }

    //Chart Animation Ooptions
    public DropdownField PieModeDrop { get; private set; }
    public DropdownField BarModeDrop { get; private set; }
    public Slider AnimationTimeChartSlider { get; private set; }
    public Slider LabelInTimeSlider { get; private set; }
    public Slider LabelOutTimeSlider { get; private set; }

    //Bottom
    public event Action OnResetBtn;
    public event Action OnApplyBtn;
    #endregion
    /// <summary>
    /// Read by the base controller along with Document and WindowController.
    /// </summary>
    public override string Name => "ChartOptions";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    #region Public Method

    #endregion

    #region Protected Method

    #endregion
    public override void Dispose()
    {
        base.Dispose();
    }

    #region Private Method
    void Start()
    {
        // Every lookup below expects an element with that exact name in the UXML; Q returns null
        // when none matches, and the registration on the next line then throws.
        var window = Document.rootVisualElement.Q<VisualElement>("UXML_BaseWindow");
        //Top Tab Btn
        SlotTabBtn = Document.rootVisualElement.Q<Button>("slot_tab");
        Text3DTabBtn = Document.rootVisualElement.Q<Button>("text3d_tab");
        LightTabBtn = Document.rootVisualElement.Q<Button>("light_tab");
        DataSwitchAnimationTabBtn = Document.rootVisualElement.Q<Button>("data-switch-animation_tab");
        ChartAnimationTabBtn = Document.rootVisualElement.Q<Button>("chart-animation_tab");
        InfostandCoreAnimationTabBtn = Document.rootVisualElement.Q<Button>("infostand-score-animation_tab");

        //Container
        var SlotTab = Document.rootVisualElement.Q<VisualElement>("slot-container");
        var Text3DTab = Document.rootVisualElement.Q<VisualElement>("text3d-container");
        var LightTab = Document.rootVisualElement.Q<VisualElement>("light-container");
        var DataSwitchAnimationTab = Document.rootVisualElement.Q<VisualElement>("data-switch-animation-container");
        var ChartAnimationTab = Document.rootVisualElement.Q<VisualElement>("chart-animation-container");
        var InfostandCoreAnimationTab = Document.rootVisualElement.Q<VisualElement>("infostand-score-animation-container");

        //Top Tab Btn Control
        tabController = new TabController((SlotTabBtn, SlotTab), (Text3DTabBtn, Text3DTab), (LightTabBtn, LightTab), (DataSwitchAnimationTabBtn, DataSwitchAnimationTab), (ChartAnimationTabBtn, ChartAnimationTab), (InfostandCoreAnimationTabBtn, InfostandCoreAnimationTab));
        
        #region Slot Option
        //Look at camera toggle
        LookAtCameraToggle = Document.rootVisualElement.Q<Toggle>("look-at-camera_toggle");
        LookAtCameraToggle.RegisterValueChangedCallback(evt =>
        {
            OnLookAtCameraToggle?.Invoke(evt.newValue);
        });
        // Hidden from the user, but its callback is still registered and Initialize(Option) still
        // loads its value.
        LookAtCameraToggle.style.display = DisplayStyle.None;

        //Number Slider
        NumberSlider = Document.rootVisualElement.Q<SliderInt>("number_slider");
        // Caps the slot count the slider can produce at 20, whatever the UXML sets.
        NumberSlider.highValue = 20;
        NumberSlider.RegisterValueChangedCallback(evt =>
        {
            OnNumberSlider?.Invoke(evt.newValue);
        });

        //Extra Space Slider
        ExtraSpaceSlider = Document.rootVisualElement.Q<Slider>("extra-space_slider");
        ExtraSpaceSlider.RegisterValueChangedCallback(evt =>
        {
            OnExtraSpaceSlider?.Invoke(evt.newValue);
        });
        #endregion

        #region Text3D Option
        Text3DField = Document.rootVisualElement.Q<TextField>("text3d_field");
        Text3DField.RegisterValueChangedCallback(evt =>
            {
                OnText3dChanged?.Invoke(evt.newValue);
            }
        );
        PositionV3 = Document.rootVisualElement.Q<VisualElement>("pos_v3");
        // The three booleans differ for the position, rotation and scale groups; only the position
        // controller's coordinate button event is subscribed here.
        positionVectorController = new VectorController(VectorController.VectorType.Vector3, PositionV3, true, false, false);
        positionVectorController.OnVectorChanged += vector => OnPositionChanged?.Invoke(vector);
        positionVectorController.OnCoordinateButtonClicked += value => OnCoordinateButtonClicked?.Invoke(value);
        RotationV3 = Document.rootVisualElement.Q<VisualElement>("rot_v3");
        rotationVectorController = new VectorController(VectorController.VectorType.Vector3, RotationV3,false,false,true);
        rotationVectorController.OnVectorChanged += vector => OnRotationChanged?.Invoke(vector);
        ScaleV3 = Document.rootVisualElement.Q<VisualElement>("scale_v3");
        scaleVectorController = new VectorController(VectorController.VectorType.Vector3,ScaleV3,false,true,false);
        scaleVectorController.OnVectorChanged += vector => OnScaleChanged?.Invoke(vector);
        #endregion

        #region Light Option
        // From here to the end of the light section the lookups go through the document field,
        // which is the same object the Document property returns.
        ActivateToggle = document.rootVisualElement.Q<Toggle>("activate_check");
        ActivateToggle.RegisterValueChangedCallback(evt =>
        {
            OnActivateValueChanged?.Invoke(evt.newValue);
        });

        RotationV2 = document.rootVisualElement.Q<VisualElement>("rotation_v2");
        rotationLightV2VectorController = new VectorController(VectorController.VectorType.Vector2, RotationV2, false, false, true);
        rotationLightV2VectorController.OnVectorChanged += vector => OnLightRotationChanged?.Invoke(vector);

        IntensitySlider = document.rootVisualElement.Q<Slider>("intensity_slider");
        IntensitySlider.RegisterValueChangedCallback(evt =>
        {
            OnIntensityChanged?.Invoke(evt.newValue);
        });

        ShadowDrop = document.rootVisualElement.Q<DropdownField>("shadow_drop");
        ShadowDrop.RegisterValueChangedCallback(evt =>
        {
            // Reads ShadowDrop.index instead of evt.newValue so listeners get the 0, 1 or 2
            // position used by Initialize(Option).
            OnShadowTypeValueChanged?.Invoke(ShadowDrop.index);
        });

        ShadowSlider = document.rootVisualElement.Q<Slider>("shadow_slider");
        ShadowSlider.RegisterValueChangedCallback(evt =>
        {
            OnShadowStrengthValueChanged?.Invoke(evt.newValue);
        });

        LightColor = document.rootVisualElement.Q<VisualElement>("light_color");
        LightColor_Box = LightColor.Q<VisualElement>("ColorBox");
        LightColor_Box.RegisterCallback<MouseDownEvent>(evt =>
        {
            // The box's current background is passed as the starting color; the callback paints
            // the chosen color back onto the box before raising the event, so the box always shows
            // the last picked color.
            OnColorPickerBtn(LightColor_Box.style.backgroundColor.value, color =>
            {
                LightColor_Box.style.backgroundColor = color;
                OnLightColorChanged?.Invoke(color);
            });
        });
        #endregion

        #region Animation Switch Option
        //Effort Out
        EffectOutDrop = Document.rootVisualElement.Q<DropdownField>("effect-out_drop");
        EffectOutDrop.RegisterValueChangedCallback(evt =>
        {
            OnEffectOutDrop?.Invoke(evt.newValue);
            // Either effect dropdown can change which sliding slider is visible, so both callbacks
            // recompute the pair.
            ShowSlidingSliders();
        });

        //Effort In
        EffectInDrop = Document.rootVisualElement.Q<DropdownField>("effect-in_drop");
        EffectInDrop.RegisterValueChangedCallback(evt =>
        {
            OnEffectInDrop?.Invoke(evt.newValue);
            ShowSlidingSliders();
        });

        //Fade in time
        FadeInTimeSlider = Document.rootVisualElement.Q<Slider>("fade-in-time_slider");
        FadeInTimeSlider.RegisterValueChangedCallback(evt =>
        {
            OnFadeInTimeSlider?.Invoke(evt.newValue);
        });

        //Fade out time
        FadeOutTimeSlider = Document.rootVisualElement.Q<Slider>("fade-out-time_slider");
        FadeOutTimeSlider.RegisterValueChangedCallback(evt =>
        {
            OnFadeOutTimeSlider?.Invoke(evt.newValue);
        });

        //Effect-out-sliding
        EffectOutSlidingSlider = Document.rootVisualElement.Q<Slider>("effect-out-sliding_slider");
        EffectOutSlidingSlider.RegisterValueChangedCallback(evt => 
        {
            OnEffectOutSlidingSlider?.Invoke(evt.newValue);
        });

        //Effect-in-sliding
        EffectInSlidingSlider = Document.rootVisualElement.Q<Slider>("effect-in-sliding_slider");
        EffectInSlidingSlider.RegisterValueChangedCallback(evt =>
        {
            OnEffectInSlidingSlider?.Invoke(evt.newValue);
        });

        //Try animation
        TryAnimationSwitchBtn = Document.rootVisualElement.Q<Button>("try-animation-switch_btn");
        TryAnimationSwitchBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnTryAnimationSwitchBtn?.Invoke();
        });
        #endregion

        #region Chart Animation Option
        //Aninmation Mode Drop - Pie
        PieModeDrop = Document.rootVisualElement.Q<DropdownField>("pie-mode_drop");
        PieModeDrop.RegisterValueChangedCallback(evt =>
        {
            OnPieModeDrop?.Invoke(evt.newValue);
            // A new mode can change whether the label time sliders make sense, so visibility is
            // recomputed after listeners are told.
            ShowLabelTime();
        });

        //Aninmation Mode Drop - Bar
        BarModeDrop = Document.rootVisualElement.Q<DropdownField>("bar-mode_drop");
        BarModeDrop.RegisterValueChangedCallback(evt =>
        {
            OnBarModeDrop?.Invoke(evt.newValue);
            ShowLabelTime();
        });

        //Animation Time
        AnimationTimeChartSlider = Document.rootVisualElement.Q<Slider>("animation-time-chart_slider");
        AnimationTimeChartSlider.RegisterValueChangedCallback(evt =>
        {
            OnAnimationChartSlider?.Invoke(evt.newValue);
        });

        //Label in time
        LabelInTimeSlider = Document.rootVisualElement.Q<Slider>("label-in-time_slider");
        LabelInTimeSlider.RegisterValueChangedCallback(evt =>
        {
            // Keeps the total chart animation time from going below the combined label in and out
            // times; with both at 1, the animation time slider cannot go under 2.
            AnimationTimeChartSlider.lowValue = LabelInTimeSlider.value + LabelOutTimeSlider.value;
            OnLabelInTimeSlider?.Invoke(evt.newValue);
        });

        //Label out time
        LabelOutTimeSlider = Document.rootVisualElement.Q<Slider>("label-out-time_slider");
        LabelOutTimeSlider.RegisterValueChangedCallback(evt =>
        {
            // Same bound as in the label in callback, so changing either label slider keeps the
            // minimum equal to their sum.
            AnimationTimeChartSlider.lowValue = LabelInTimeSlider.value + LabelOutTimeSlider.value;
            OnLabelOutTimeSlider?.Invoke(evt.newValue);
        });

        //Try animation
        TryAnimationChartBtn = Document.rootVisualElement.Q<Button>("try-animation-chart_btn");
        TryAnimationChartBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnTryAnimationChartBtn?.Invoke();
        });
        #endregion

        #region Infostand score animation
        AnimationTimeInfostandSlider = Document.rootVisualElement.Q<Slider>("animation-time-infostand_slider");
        AnimationTimeInfostandSlider.RegisterValueChangedCallback(evt =>
        {
            OnAnimationTimeInfostandSlider?.Invoke(evt.newValue);
        });

        TryAnimationInfostandBtn = Document.rootVisualElement.Q<Button>("try-animation-infostand_btn");
        TryAnimationInfostandBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnTryAnimationInfostandBtn?.Invoke();
        });
        #endregion



        ResetBtn = Document.rootVisualElement.Q<Button>("reset_btn");
        ResetBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnResetBtn?.Invoke();
        });

        ApplyBtn = Document.rootVisualElement.Q<Button>("apply_btn");
        ApplyBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnApplyBtn?.Invoke();
        });




        // These writes skip the change callbacks, so no event fires and the animation time
        // slider's lowValue is not recomputed from the label times here. With label in and out at
        // 1 and a total of 4, the defaults already sit above the sum of 2.
        AnimationTimeChartSlider.SetValueWithoutNotify(4f);
        LabelInTimeSlider.SetValueWithoutNotify(1f);
        LabelOutTimeSlider.SetValueWithoutNotify(1f);
        // The strings must match the dropdown choices; ShowLabelTime(type) compares them with the
        // mode enum names.
        PieModeDrop.SetValueWithoutNotify("AngleSpan");
        BarModeDrop.SetValueWithoutNotify("Simple");
        // Called only after every element is bound and the defaults are written.
        base.Start();
    }

    /// <summary>
    /// The data argument is not read; all values come from the chart data source.
    /// </summary>
    public override void Initialize(bool data = true)
    {
        #region Default value setting
        #region Tab 1 - Slot Option
        // Resets the position controller's coordinate mode before any option values are loaded.
        positionVectorController.ResetGlobalCoordinate();
        #endregion
        #region Tab 2 - Text3D Option
        #endregion
        #region Tab 3 - Light Option
        #endregion
        #region Tab 4 - Animation Switch Option
        #endregion
        #region Tab 5 - Chart Animation Option
        #endregion
        // Tab state is set before the option values so that it is correct even when no chart data
        // exists.
        ResetTab();
        #endregion

        var chartData = IVE_MainChart.ChartDataManager.GetChartData();
        if (chartData != null)
        {
            // Calls the Option overload, which fills every tab silently from the stored values.
            Initialize(chartData.Option);
           
        }
        // Runs whether or not chart data was found; when no current cluster exists it returns
        // without changing anything.
        ShowLabelTime();
    }

    //섹션1의 클러스터 타입과 클러스터 인덱스를 참조해서 비활성화 할 탭을 정함
    public void ResetTab()
    {
        // Both type-specific animation tabs start disabled, and every early return below leaves
        // them that way.
        tabController.DisableTab(4);
        tabController.DisableTab(5);
        if(IVE_MainChart.ChartData == null)
        {
            return;
        }
        var cluster = IVE_MainChart.ChartData.GetCurrentCluster();
        if(cluster == null) 
        {
            return;
        }

        if (!IVE_MainChart.ChartData.CurrentContent.isSubType)
        {
            // For content that is not a sub type, a tab is enabled only when some cluster's
            // GameObject name equals the content label; with no match, both tabs stay off.
            if (IVE_MainChart.ChartData.Cluster.Find(x => x.Go.name == IVE_MainChart.ChartData.CurrentContent.Label) == null)
            {
                return;
            }
        }

        // InfoStand clusters get the score animation tab. Every other cluster type gets the chart
        // animation tab.
        if (cluster.Type == BelneTec.DataSetType.InfoStand)
        {
            tabController.EnableTab(5);
        }
        else
        {
            tabController.EnableTab(4);
        }
    }

    /// <summary>
    /// Every control is set without raising its event, so loading values does not send them
    /// straight back to listeners. The pie mode, bar mode, chart animation time and label time
    /// sliders are not loaded here and keep their current values.
    /// </summary>
    public void Initialize(BelneTec.Option option)
    {
        //Tab3 - Light Option
        ActivateToggle.SetValueWithoutNotify(option.Light.active);
        // Writing the style directly does not raise OnLightColorChanged.
        LightColor_Box.style.backgroundColor = option.Light.color;
        rotationLightV2VectorController.SetValue(option.Light.rotation);
        IntensitySlider.SetValueWithoutNotify(option.Light.intensity);
        ShadowSlider.SetValueWithoutNotify(option.Light.shadowStrength);
        // The shadow type becomes a fixed dropdown position: None gives 0, Soft gives 1, and any
        // other value gives 2. Setting index goes through the dropdown's value setter, so unlike
        // the other controls here it can raise OnShadowTypeValueChanged.
        if(option.Light.shadowType == LightShadows.None)
        {
            ShadowDrop.index = 0;
        }else if(option.Light.shadowType == LightShadows.Soft)
        {
            ShadowDrop.index = 1;
        }
        else
        {
            ShadowDrop.index = 2;
        }

        //Tab1 - Slot Option
        LookAtCameraToggle.SetValueWithoutNotify(option.LookAtCamera);
        NumberSlider.SetValueWithoutNotify(option.SlotNumber);
        ExtraSpaceSlider.SetValueWithoutNotify(option.SlotExtraSpace);

        //Tab2 - Text Option
        Text3DField.SetValueWithoutNotify(option.Text3d);
        positionVectorController.SetValue(option.Text3dPlace.pos);
        rotationVectorController.SetValue(option.Text3dPlace.rot);
        scaleVectorController.SetValue(option.Text3dPlace.scale);

        //Tab4 - Animation Switch Option
        EffectOutDrop.SetValueWithoutNotify(option.FadeEffectOut.ToString());
        EffectInDrop.SetValueWithoutNotify(option.FadeEffectIn.ToString());
        FadeInTimeSlider.SetValueWithoutNotify(option.FadeTimeIn);
        FadeOutTimeSlider.SetValueWithoutNotify(option.FadeTimeOut);
        EffectOutSlidingSlider.SetValueWithoutNotify(option.EffectOutSlidingSpace);
        EffectInSlidingSlider.SetValueWithoutNotify(option.EffectInSlidingSpace);
        // Needed because the silent writes above skip the dropdown callbacks that would otherwise
        // update the sliding slider visibility.
        ShowSlidingSliders();

        AnimationTimeInfostandSlider.SetValueWithoutNotify(option.AnimationTime);

    }

    #endregion
    /// <summary>
    /// Shows the mode dropdown that fits the current cluster type and hides the other; for any type
    /// other than Pie or Bar both are hidden. The label time sliders are then shown or hidden
    /// together from ShowLabelTime(type).
    /// </summary>
    public void ShowLabelTime()
    {
        // The null-conditional returns null when no chart data exists, so the method does nothing
        // until data is loaded.
        var cluster = IVE_MainChart.ChartData?.GetCurrentCluster();
        if(cluster == null)
        {
            return;
        }

        PieModeDrop.style.display = cluster.Type == BelneTec.DataSetType.Pie ? DisplayStyle.Flex : DisplayStyle.None;
        BarModeDrop.style.display = cluster.Type == BelneTec.DataSetType.Bar ? DisplayStyle.Flex : DisplayStyle.None;

        if(ShowLabelTime(cluster.Type))
        {
            LabelInTimeSlider.style.display = DisplayStyle.Flex;
            LabelOutTimeSlider.style.display = DisplayStyle.Flex;
        }
        else
        {
            LabelInTimeSlider.style.display = DisplayStyle.None;
            LabelOutTimeSlider.style.display =DisplayStyle.None;
        }
    }

    /// <summary>
    /// Reads the current dropdown text, so its result depends on the mode chosen. A pie in OverTime
    /// mode gives false; a bar in Simple mode, the default from Start, also gives false. Every
    /// other mode and every cluster type other than Pie or Bar give true.
    /// </summary>
    public bool ShowLabelTime(BelneTec.DataSetType type)
    {
        if(type == BelneTec.DataSetType.Pie)
        {
            //pie이면 모드에 따라 label time 체크
            if (PieModeDrop.value == IVE_Pie_Manager.AnimationMode.OverTime.ToString())
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        else if (type == BelneTec.DataSetType.Bar)
        {
            //bar의 경우 모드에 따라 label time 체크
            if (BarModeDrop.value != IVE_Bar_Manager.AnimationMode.Simple.ToString())
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// An effect whose dropdown text is exactly "SCALE" hides its sliding distance slider, and any
    /// other effect shows it. The out and in sliders are decided separately: a SCALE out effect
    /// with another in effect shows only the in slider.
    /// </summary>
    void ShowSlidingSliders()
    {
        EffectOutSlidingSlider.style.display = EffectOutDrop.value == "SCALE" ? DisplayStyle.None : DisplayStyle.Flex;
        EffectInSlidingSlider.style.display = EffectInDrop.value == "SCALE" ? DisplayStyle.None: DisplayStyle.Flex;

    }
}
