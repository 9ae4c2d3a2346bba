/*
 * Binds a UI Toolkit panel for editing a carousel. Start looks up each named element in the
 * document, connects its click or value-change callback to a public event, and wraps the four
 * vector panels in VectorController instances. Listeners subscribe to those events to react to
 * edits; this class never writes to the carousel itself. Initialize copies a carousel's transform,
 * current config and item ids into the fields, and UpdateTitle writes a summary to the window
 * title. Start must run before Initialize or UpdateTitle, because both use elements that Start
 * finds.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements; //need to add to use the ui
using IVE_Settings;

public class FitoutCarouselEditController : UIBaseController<Carousel>

{
    [SerializeField] private UIDocument document;

    [SerializeField] private WindowController windowController;
    

    /// <summary>
    /// Rotation and scale controllers stay private; only the position and amplitude controllers are
    /// exposed through properties below.
    /// </summary>
    private VectorController rotationV3Controller;
    private VectorController scaleV3Controller;

    private Button AddCarouselBtn;
    private Button NextCarouselBtn;
    private Button NextConfigurationBtn;
    private VisualElement AmplitudV3;
    private VisualElement PositionV3;
    private VisualElement RotationV3;
    private VisualElement ScaleV3;
    private DropdownField FirstItemDrop;
    private Slider StepTimeSlider;
    private Button ResetBtn;
    private Button ApplyChangesBtn;
    private Button RemoveCarouselBtn;


    /// <summary>
    /// Holds the remove button's text as authored in the document, used as a string.Format pattern
    /// with the carousel id as argument 0. For example, a text of "Remove {0}" with id "A" shows
    /// "Remove A".
    /// </summary>
    private string RemoveCarouselBtnTemplate;

    #region EVENTS
    public event Action OnAddCarouselBtn;
    public event Action OnNextCarouselBtn;
    public event Action OnNextConfigurationBnt;
    public event Action<string> OnSelectCarouselDropChanged;
    public event Action<string> OnCarouselNameChanged;
    public event Action<Vector3> OnAmplitudChanged;
    public event Action<Vector3> OnPositionChanged;
    public event Action<bool> OnCoordinateButtonClicked;
    public event Action<Vector3> OnRotationChanged;
    public event Action<Vector3> OnScaleChanged;
    public event Action<string> OnFirstItemValueChanged;
    public event Action<float> OnStepTimeSliderChanged;
    public event Action OnResetBtn;
    public event Action OnApplyChangesBtn;
    public event Action OnRemoveCarouselBtn;
    #endregion
    #region PROPERTIES
    public override string Name => "FitoutCarouselEdit";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    #endregion
    public VectorController PositionV3Controller { get; private set; }
    public VectorController AmplitudV3Controller { get; private set; }
    public DropdownField SelectCarouselDrop { get; private set; }
    public TextField CarouselNameField { get; set; }
    

    /// <summary>
    /// Clears the subscriber lists of the events named here, then runs the base disposal.
    /// </summary>
    public override void Dispose()
    {
        OnAddCarouselBtn = null;
        OnNextCarouselBtn = null;
        OnNextConfigurationBnt = null;
        OnCarouselNameChanged = null;
        OnAmplitudChanged = null;
        OnPositionChanged = null;
        OnRotationChanged = null;
        OnScaleChanged = null;
        OnFirstItemValueChanged = null;
        OnStepTimeSliderChanged = null;
        OnResetBtn = null;
        OnApplyChangesBtn = null;
        OnRemoveCarouselBtn = null;
        

        base.Dispose();
    }
    // Start is called before the first frame update
    void Start()
    {        
        AddCarouselBtn = Document.rootVisualElement.Q<Button>("addcarousel_btn");
        AddCarouselBtn.RegisterCallback<ClickEvent>((evt => { OnAddCarouselBtn?.Invoke(); }));

        NextCarouselBtn = Document.rootVisualElement.Q<Button>("nextcarousel_btn");
        NextCarouselBtn.RegisterCallback<ClickEvent>((evt => { OnNextCarouselBtn?.Invoke(); }));

        NextConfigurationBtn = Document.rootVisualElement.Q<Button>("nextconfiguration_btn");
        NextConfigurationBtn.RegisterCallback<ClickEvent>((evt => { OnNextConfigurationBnt?.Invoke(); }));
               
        SelectCarouselDrop = document.rootVisualElement.Q<DropdownField>("select-carousel_drop");
        SelectCarouselDrop.RegisterValueChangedCallback((evt) => {
            OnSelectCarouselDropChanged?.Invoke(evt.newValue);
            // RemoveCarouselBtn and its template are assigned further down in Start. This lambda
            // reads them only when the dropdown value later changes.
            RemoveCarouselBtn.text = string.Format(RemoveCarouselBtnTemplate, evt.newValue); 
        });

        CarouselNameField = document.rootVisualElement.Q<TextField>("carouselname_field");
        CarouselNameField.RegisterValueChangedCallback(evt =>
        {
            OnCarouselNameChanged?.Invoke(evt.newValue);
        });

        FirstItemDrop = document.rootVisualElement.Q<DropdownField>("first-item_drop");

        FirstItemDrop.RegisterValueChangedCallback(evt =>
        {
            OnFirstItemValueChanged?.Invoke(evt.newValue);
        });

        StepTimeSlider = document.rootVisualElement.Q<Slider>("step-time_slider");

        StepTimeSlider.RegisterValueChangedCallback(evt => {
            OnStepTimeSliderChanged?.Invoke(evt.newValue);
        });

        AmplitudV3 = Document.rootVisualElement.Q<VisualElement>("amplitud_v3");
        AmplitudV3Controller = new VectorController(VectorController.VectorType.Vector3, AmplitudV3, false, false, false);
        AmplitudV3Controller.OnVectorChanged += vector => OnAmplitudChanged?.Invoke(vector);

        PositionV3 = Document.rootVisualElement.Q<VisualElement>("place-position_v3");
        PositionV3Controller = new VectorController(VectorController.VectorType.Vector3, PositionV3, true, false, false);
        PositionV3Controller.OnVectorChanged += vector => OnPositionChanged?.Invoke(vector);
        // Position is the only vector panel whose coordinate-button event is forwarded. Initialize
        // resets that controller's global coordinate state on every call.
        PositionV3Controller.OnCoordinateButtonClicked +=  (cond) => OnCoordinateButtonClicked?.Invoke(cond);

        RotationV3 = Document.rootVisualElement.Q<VisualElement>("place-rotation_v3");
        rotationV3Controller = new VectorController(VectorController.VectorType.Vector3, RotationV3, false, false, true);
        rotationV3Controller.OnVectorChanged += vector => OnRotationChanged?.Invoke(vector);

        ScaleV3 = Document.rootVisualElement.Q<VisualElement>("place-scale_v3");
        scaleV3Controller = new VectorController(VectorController.VectorType.Vector3, ScaleV3, false, true, false);
        scaleV3Controller.OnVectorChanged += vector => OnScaleChanged?.Invoke(vector);

        ResetBtn = Document.rootVisualElement.Q<Button>("reset_btn");
        ResetBtn.RegisterCallback<ClickEvent>(evt => { OnResetBtn?.Invoke(); });

        ApplyChangesBtn = Document.rootVisualElement.Q<Button>("apply_btn");
        ApplyChangesBtn.RegisterCallback<ClickEvent>(evt => { OnApplyChangesBtn?.Invoke(); });

        RemoveCarouselBtn = Document.rootVisualElement.Q<Button>("remove-carousel_btn");
        RemoveCarouselBtn.RegisterCallback<ClickEvent>((evt => { OnRemoveCarouselBtn?.Invoke(); }));
        // The template is read once, before any Format call replaces the button text. Every later
        // relabel therefore starts from the authored pattern rather than from an already formatted
        // name.
        RemoveCarouselBtnTemplate = RemoveCarouselBtn.text;

        // Runs after all lookups and subscriptions, so base start logic sees a fully wired panel.
        base.Start();
    }
           
    public override void Initialize(Carousel carousel)
    {
        // The reset happens before the null check, so it also runs when no carousel is given.
        PositionV3Controller.ResetGlobalCoordinate();
        // With no carousel only the cycling buttons are hidden, until a carousel is shown again; the
        // fields keep whatever they last held.
        if (carousel ==  null)
        {
            NextCarouselBtn.style.display = DisplayStyle.None;
            NextConfigurationBtn.style.display = DisplayStyle.None;
        }
        else
        {
            NextCarouselBtn.style.display = DisplayStyle.Flex;
            NextConfigurationBtn.style.display = DisplayStyle.Flex;
            CarouselNameField.SetValueWithoutNotify(carousel.id);
            // Position and rotation are read in world space and scale in local space. They come
            // from the carousel's GameObject transform, not from its config.
            PositionV3Controller.SetValue(carousel.go.transform.position);
            rotationV3Controller.SetValue(carousel.go.transform.eulerAngles);
            scaleV3Controller.SetValue(carousel.go.transform.localScale);

            CarouselConfig config = carousel.GetCurrentConfig();
            AmplitudV3Controller.SetValue(config.amplitud);

            // Choices are rebuilt from the item list on each call, so items from a previous
            // carousel do not remain.
            FirstItemDrop.choices.Clear();
            foreach (Item item in carousel.itemList)
            {
                FirstItemDrop.choices.Add(item.id);
            }
            // The starting item is picked by position. For example, items a, b, c with
            // startingItem 1 select "b". The count check skips this step for an empty list, which
            // has no valid index.
            if (FirstItemDrop.choices.Count > 0) FirstItemDrop.index = config.startingItem;

            // Also relabels the remove button here, because setting the name field without notify
            // does not reach the dropdown callback that normally does this.
            RemoveCarouselBtn.text = string.Format(RemoveCarouselBtnTemplate, carousel.id);
        }

        // Passes false because the fields have just been filled from the carousel, so no unsaved
        // edits exist.
        UpdateTitle(carousel, false);
    }

    /// <summary>
    /// Builds a title such as "Carousel: A; Config: 2; First Item: b". When changes is true, "(*) "
    /// is put in front to mark pending edits. With a null carousel, a fixed text is shown instead.
    /// </summary>
    public void UpdateTitle(Carousel carousel, bool changes)
    {
        string title;
        if (carousel == null)
        {
            title = "Nessun Carousel Presente";
        }
        else
        {
            CarouselConfig config = carousel.GetCurrentConfig();
            title = "Carousel: " + carousel.id + "; Config: " + config.index;
            // Reads the dropdown's current value rather than the config, so the title shows the
            // item currently selected on screen. With no choices, the item part is left out.
            if (FirstItemDrop.choices.Count > 0)
                title += "; First Item: " + FirstItemDrop.value;
            if (changes)
                title = "(*) " + title;
        }

        windowController.SetTitleWindow(title);
    }
}
