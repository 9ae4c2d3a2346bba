/*
 * Binds a UI Toolkit panel for editing camera views, which has three tabs: view selection and
 * timed switching, position/rotation/field of view, and a carousel list. Start looks up each
 * element by name, wires clicks and value changes to public C# events, and builds the tab
 * controller and two vector editors. Most handlers only forward values to subscribers. The panel
 * itself handles tab-dependent visibility of the remove-view button, the swap between the
 * countdown and idle containers, and rebuilding the carousel ListView. Initialize fills the fields
 * from a camera settings object, so it relies on Start having run first.
 */
using System;
using ExhibitionTools;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.UIElements.Experimental;

/// <summary>
/// The generic argument is the camera settings type that Initialize receives.
/// </summary>
public class FitOutViewEditController : UIBaseController<IVE_Settings.Camera>
{
    //Actions
    public event Action OnAddNewViewBtn;
    public event Action OnCarouselListTabBtn;
    public event Action<string> OnSelectCurrentViewDrop;
    public event Action<string> OnSelectNextViewDrop;
    public event Action<float> OnNextViewInSecondsBtn;
    public event Action OnStopNextViewMovementsBtn;
    public event Action<Vector3> OnPositionChanged;
    public event Action<bool> OnCoordinateButtonClicked;
    public event Action<Vector3> OnRotationChanged;
    public event Action<float> OnFieldOfViewChange;
    public event Action OnAddCarouselList;
    public event Action<string> OnRemoveCarouselList;
    public event Action OnApplyChangesBtn;
    public event Action OnResetBtn;
    public event Action OnRemoveSelectedViewBtn;

    [SerializeField] private UIDocument document;
    public override UIDocument Document => document;

    [SerializeField] private WindowController windowController;
    public override WindowController WindowController => windowController;
    private TabController tabController;

    //TopView 
    private Button ViewTabBtn;
    private Button ViewOptionTabBtn;
    private Button CarouselListTabBtn;
    private Button AddNewViewBtn;

    //ViewTab
    public DropdownField SelectCurrentViewDrop { get; private set; }
    public DropdownField SelectNextViewDrop {get; private set; }
    public Button NextViewInSecondsButton { get; private set; }
    public Label TimeLeftLabel { get; set; }
    private VisualElement NextViewInSecondsNotClickedContainer;
    private Slider NextViewInSecondsSlider;
    private VisualElement NextViewInSecondsClickedContainer;
    private Button StopNextViewMovementBtn;

    //ViewOption
    public TextField NameViewField { get; private set; }
    public VectorController PositionV3Controller { get; private set; }
    private VisualElement PositionV3;
    public VectorController RotationV3Controller { get; private set; }
    private VisualElement RotationV3;
    public Slider FieldOfViewSlider { get; private set; }

    //CarouselList
    private Button AddCarouselBtn;
    private Button RemoveCarouselBtn;
    private Label EmptyLabel;
    private VisualElement CarouselListContainer;
    private VisualElement CarouselItemsContainer;

    //ChangeButtons
    private VisualElement ChangeButtonsContainer;
    private Button ApplyChangesBtn;
    private Button ResetBtn;
    private Button RemoveSelectedViewBtn;

    /// <summary>
    /// Holds the carousel entry picked in the ListView. When it is null or empty, the
    /// remove-carousel click does nothing.
    /// </summary>
    private string selectedListElement;
    /// <summary>
    /// Keeps the ListView currently attached to CarouselListContainer so that the next
    /// SetCarouselListElements call can detach it before adding a new one.
    /// </summary>
    private ListView oldList;

    public override string Name => "FitoutViewEdit";

    // Start is called before the first frame update
    void Start()
    {
        // Each handler registered in Start runs only on a later click, so a lambda may use a field
        // that is queried further down, such as RemoveSelectedViewBtn.
        ViewTabBtn = Document.rootVisualElement.Q<Button>("view_tab");
        // Only the View tab shows the remove-view button, and its label takes the dropdown value
        // at the moment of the click. The other two tabs hide it again.
        ViewTabBtn.RegisterCallback<ClickEvent>(evt => {
                RemoveSelectedViewBtn.style.display =  DisplayStyle.Flex;
                RemoveSelectedViewBtn.text = $"Remove View - {SelectCurrentViewDrop.value}";
            });

        ViewOptionTabBtn = Document.rootVisualElement.Q<Button>("view-options_tab");
        ViewOptionTabBtn.RegisterCallback<ClickEvent>(evt => {
            RemoveSelectedViewBtn.style.display =  DisplayStyle.None;
        });

        CarouselListTabBtn = Document.rootVisualElement.Q<Button>("carousel-list_tab");
        CarouselListTabBtn.RegisterCallback<ClickEvent>(evt => {
            RemoveSelectedViewBtn.style.display =  DisplayStyle.None;
            OnCarouselListTabBtn?.Invoke();
        });

        var viewContainer = Document.rootVisualElement.Q<VisualElement>("view-container");
        var viewOptionsContainer = Document.rootVisualElement.Q<VisualElement>("view-options-container");
        var carouselListContainer = Document.rootVisualElement.Q<VisualElement>("carousel-list-container");
        // Each tab button is paired with the container it belongs to.
        tabController = new TabController(
            (ViewTabBtn, viewContainer),
            (ViewOptionTabBtn, viewOptionsContainer),
            (CarouselListTabBtn, carouselListContainer)
        );

        AddNewViewBtn = document.rootVisualElement.Q<Button>("add-new-view-button");
        AddNewViewBtn.RegisterCallback<ClickEvent>(evt => {
            OnAddNewViewBtn?.Invoke();
        });

        NameViewField = document.rootVisualElement.Q<TextField>("view-name-field");
        SelectCurrentViewDrop = document.rootVisualElement.Q<DropdownField>("select-current-view-drop");
        SelectCurrentViewDrop.RegisterValueChangedCallback(evt => OnSelectCurrentViewDrop?.Invoke(evt.newValue));
        SelectNextViewDrop = document.rootVisualElement.Q<DropdownField>("select-next-view-drop");
        SelectNextViewDrop.RegisterValueChangedCallback(evt => OnSelectNextViewDrop?.Invoke(evt.newValue));

        NextViewInSecondsNotClickedContainer = document.rootVisualElement.Q<VisualElement>("next-view-inseconds-notclicked-container");
        NextViewInSecondsSlider = document.rootVisualElement.Q<Slider>("next-view-inseconds-slider");
        // Keeps the button caption in step with the slider using two decimals. For example, 3.5
        // gives "Next View in 3.50 seconds".
        NextViewInSecondsSlider.RegisterValueChangedCallback(evt => NextViewInSecondsButton.text = $"Next View in {NextViewInSecondsSlider.value:N2} seconds");
        NextViewInSecondsButton = document.rootVisualElement.Q<Button>("next-view-inseconds-button");
        // The event fires with any slider value, zero included. The value is also saved so
        // ShowNextViewInSeconds can restore it after a stop.
        NextViewInSecondsButton.RegisterCallback<ClickEvent>(evt => {
            OnNextViewInSecondsBtn?.Invoke(NextViewInSecondsSlider.value);
            lastNextViewInSecondsSliderValue = NextViewInSecondsSlider.value;

            // The panel switches to the countdown container only for a positive delay. With 0, the
            // idle controls stay visible.
            if(NextViewInSecondsSlider.value > 0) 
            {
                NextViewInSecondsNotClickedContainer.style.display = DisplayStyle.None;    
                NextViewInSecondsClickedContainer.style.display = DisplayStyle.Flex;    
            }
        });
        NextViewInSecondsClickedContainer = document.rootVisualElement.Q<VisualElement>("next-view-inseconds-clicked-container");
        TimeLeftLabel = document.rootVisualElement.Q<Label>("time-left-label");

        StopNextViewMovementBtn = document.rootVisualElement.Q<Button>("stop-next-view-movement-btn");
        // Notifies subscribers first, then returns the panel to the idle state with the saved
        // slider value.
        StopNextViewMovementBtn.RegisterCallback<ClickEvent>(evt => 
        {
            OnStopNextViewMovementsBtn?.Invoke();
            ShowNextViewInSeconds();
        });

        PositionV3 = document.rootVisualElement.Q<VisualElement>("position_v3");
        PositionV3Controller = new VectorController(VectorController.VectorType.Vector3, PositionV3, false, false, false);
        // Position edits and the coordinate-button toggle are re-raised as this controller's own
        // events, so subscribers never touch VectorController directly.
        PositionV3Controller.OnVectorChanged += (Vector3 vector) => { OnPositionChanged?.Invoke(vector); }; 
        PositionV3Controller.OnCoordinateButtonClicked += (bool cond) => { OnCoordinateButtonClicked?.Invoke(cond); };

        RotationV3 = document.rootVisualElement.Q<VisualElement>("rotation_v3");
        RotationV3Controller = new VectorController(VectorController.VectorType.Vector3, RotationV3, false, false, true);
        RotationV3Controller.OnVectorChanged += (Vector3 vector) => { OnRotationChanged?.Invoke(vector); }; 

        FieldOfViewSlider = document.rootVisualElement.Q<Slider>("field-view-slider");
        FieldOfViewSlider.RegisterValueChangedCallback(evt => OnFieldOfViewChange?.Invoke(FieldOfViewSlider.value)); 

        AddCarouselBtn = document.rootVisualElement.Q<Button>("add-carousel-button");
        AddCarouselBtn.RegisterCallback<ClickEvent>(evt => 
        {
            OnAddCarouselList?.Invoke();
        });
        CarouselListContainer = document.rootVisualElement.Q<VisualElement>("list-container");
        EmptyLabel = document.rootVisualElement.Q<Label>("empty-list-label");
        RemoveCarouselBtn = document.rootVisualElement.Q<Button>("remove-carousel-button");
        RemoveCarouselBtn.RegisterCallback<ClickEvent>(evt => 
        {
            // Guards against a click when nothing is selected, including after a selection is
            // cleared and FirstOrDefault returned null.
            if(string.IsNullOrEmpty(selectedListElement)) return;
            OnRemoveCarouselList?.Invoke(selectedListElement);
        });
        CarouselItemsContainer = document.rootVisualElement.Q<VisualElement>("carousel-items-container");

        ChangeButtonsContainer = document.rootVisualElement.Q<VisualElement>("changes-buttons-container");

        ApplyChangesBtn = document.rootVisualElement.Q<Button>("apply-changes-button");
        ApplyChangesBtn.RegisterCallback<ClickEvent>( evt => OnApplyChangesBtn?.Invoke()  );
        ResetBtn = document.rootVisualElement.Q<Button>("reset-button");
        ResetBtn.RegisterCallback<ClickEvent>( evt =>  OnResetBtn?.Invoke() );
        RemoveSelectedViewBtn = document.rootVisualElement.Q<Button>("remove-selected-view-button");
        RemoveSelectedViewBtn.RegisterCallback<ClickEvent>(evt => OnRemoveSelectedViewBtn?.Invoke());

        // Runs after RemoveCarouselBtn, CarouselListContainer and EmptyLabel are assigned, because
        // SetCarouselListElements uses all three.
        SetCarouselListElements(new string[] { "ciao", "hello", "ohayo", "unity", "issues" });

        // Called last, after every field has been assigned.
        base.Start();
    }

    /// <summary>
    /// Replaces the carousel ListView with a new one over the given strings. The old list is
    /// detached, the remove button is disabled until the user makes a selection, and the empty
    /// label is shown only when no strings are given.
    /// </summary>
    public void SetCarouselListElements(params string[] elements)
    {
        RemoveCarouselBtn.SetEnabled(false);

        // Without this removal, each call would stack another ListView in the container.
        if(oldList != null) CarouselListContainer.Remove(oldList);

        // An empty array leaves no list attached and clears oldList, so the next call skips the
        // Remove.
        if(elements.Length == 0)
        {
            EmptyLabel.style.display = DisplayStyle.Flex;
            oldList = null;
            return;
        }

        Func<VisualElement> makeItem = () => 
        {
            var newLabel = new Label();
            newLabel.AddToClassList("CustomLabelListElement");
            return newLabel;
        };
        // Indexes the elements array captured by this call, so each ListView shows only the
        // strings it was built with.
        Action<VisualElement, int> bindItem = (e, i) =>  (e as Label).text = elements[i];

        // Uses a fixed item height of 27 and allows single selection, so the selection callback
        // reads at most one entry.
        var listView = new ListView(elements, 27, makeItem, bindItem);
        listView.style.flexGrow = 1.0f;
        listView.selectionType = SelectionType.Single;
        // Stores the first selected string and enables the remove button with that name. An empty
        // selection yields null and still enables the button, but the click guard stops the event.
        listView.onSelectionChange += (IEnumerable<object> obj) => {
            string removeStr = obj.FirstOrDefault() as string; 
            selectedListElement = removeStr;
            RemoveCarouselBtn.SetEnabled(true);
            RemoveCarouselBtn.text = "Remove Carosuel " + removeStr;
        };

        CarouselListContainer.Add(listView);
        EmptyLabel.style.display = DisplayStyle.None;
        oldList = listView;
    }

    /// <summary>
    /// Last delay sent by the next-view button. ShowNextViewInSeconds puts it back on the slider,
    /// and Initialize does not clear it.
    /// </summary>
    private float lastNextViewInSecondsSliderValue;

    /// <summary>
    /// Loads the camera's field of view, position and rotation into the editors. It sets the delay
    /// slider to 0 and disables carousel removal until a new selection is made.
    /// </summary>
    public override void Initialize(IVE_Settings.Camera camera)
    {
        FieldOfViewSlider.value = camera.fov;
        PositionV3Controller.Initialize(camera.pos);
        RotationV3Controller.Initialize(camera.rot);
        // Copies the dropdown's current value into the name field, so the dropdown must already
        // hold the intended view.
        NameViewField.value = SelectCurrentViewDrop.value;
        NextViewInSecondsSlider.value = 0f;
        // Resets the caption with one decimal, for example "Next View in 0.0 seconds". After that,
        // the slider callback redraws it with two decimals.
        NextViewInSecondsButton.text = $"Next View in {NextViewInSecondsSlider.value:N1} seconds";
        RemoveSelectedViewBtn.text = $"Remove View - {SelectCurrentViewDrop.value}";
        RemoveCarouselBtn.SetEnabled(false);
    }

    /// <summary>
    /// Hides the countdown container and shows the idle controls again, restoring the slider to the
    /// last delay sent. Setting the slider also fires its value callback, which refreshes the
    /// button caption.
    /// </summary>
    public void ShowNextViewInSeconds()
    {
        NextViewInSecondsClickedContainer.style.display = DisplayStyle.None;
        NextViewInSecondsNotClickedContainer.style.display = DisplayStyle.Flex;
        
        // Imposta il valore lastNextViewInSecondsSliderValue
        NextViewInSecondsSlider.value = lastNextViewInSecondsSliderValue;
    }
}
