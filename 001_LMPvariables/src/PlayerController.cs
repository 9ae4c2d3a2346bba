using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BookUtility;
using InfiniteWheel;
using IVE_Settings;
using Camera = UnityEngine.Camera;
using Carousel = IVE_Settings.Carousel;
using Environment = System.Environment;
using TMPro;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.UIElements;
using Windows.Kinect;
using KinectSensor = Windows.Kinect.KinectSensor;
using Object = UnityEngine.Object;

public class PlayerController : UIBaseController<List<Scene>>
{
    // To choose view and scene to set.
    int currentViewIndex = -1; 
    /// <summary>
    /// Set only by ResetViewIndex and SetNextView; -1 when there are no views, otherwise an index
    /// into the list given to SetViewList.
    /// </summary>
    public int NextViewIndex { get; private set; }

    /// <summary>
    /// One button per item of the current carousel, rebuilt by SetItemsInCarouselTab each time the
    /// carousel tab is initialized.
    /// </summary>
    List<Button> ScrollActivateItemBtns = new List<Button>();

    public override string Name => "Player";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    #region STRUCTS
    /// <summary>
    /// Wraps one score table block, finding its child label "title" and scroll view "table" by
    /// name; the constructor replaces the field initializers with the elements found in the
    /// document.
    /// </summary>
    private class ScoreContainer
    {
        public VisualElement container = new VisualElement();
        
        public Label title = new Label();
        public ScrollView table = new ScrollView();

        public ScoreContainer(VisualElement element)
        {
            container = element;
            title = element.Q<Label>("title");
            table = element.Q<ScrollView>("table");
        }
    }
    #endregion
    
    #region VARIABLES
    [SerializeField]
    UIDocument document;
    [SerializeField]
    WindowController windowController;

    List<Scene> scenes;
    List<View> views;
    List<RenderTexture> textures;
    RenderTexture nextViewRenderTexture;
    Coroutine updateRenderTexturesRoutine;

    public Camera CurrentViewCamera { get; protected set; }

    /// <summary>
    /// Not stored anywhere: the state is read back from the duration slider, so setting true
    /// disables the slider and the go-next button until something sets it false again; because
    /// enabledInHierarchy is read, a disabled parent also makes this report true.
    /// </summary>
    public bool IsTransitionActive
    {
        get => !TransitionDurationSlider.enabledInHierarchy;
        set
        {
            TransitionDurationSlider.SetEnabled(!value);
            GoNextButton.SetEnabled(!value);
        }
    }

    /// <summary>
    /// Filled in Start with exactly three entries, for table-container-1 to table-container-3, and
    /// indexed by cluster position in InitializeScoreTab.
    /// </summary>
    List<ScoreContainer> ScoreContainers = new List<ScoreContainer>();
    #endregion

    #region CALLBACKS
    /// <summary>
    /// Raised only from UI callbacks in Start; this class does not act on them itself, so the
    /// listener decides what a scene change or transition request does.
    /// </summary>
    public event Action<string> OnSceneChanged;
    public event Action<float> OnTransitionDurationSlider;
    public event Action OnStopCameraButton;
    public event Action OnGoNextButton;

    // Tabs
    public event Action<float> OnActivateItemDelaySlider;
    public event Action OnShowTitleBtn, OnSaveTitleBtn;
    public event Action<string> OnObjectToDisplayDrop, OnEffectOutDrop, OnEffectInDrop;
    public event Action<float> OnEffectOutDurationSlider, OnEffectInDurationSlider;
    #endregion

    // Start is called before the first frame update
    void Start()
    {
        // The camera on this object renders the large current view; it stays disabled until
        // CreateCurrentView gives it a render texture.
        CurrentViewCamera = GetComponent<Camera>();
        CurrentViewCamera.enabled = false;
        
        RecognizingButton = Document.rootVisualElement.Q<Button>("recognizing_btn");
        // Recognition and tracking buttons only report availability: Update sets their status
        // every frame, and a click just shows the reason through Engine.Message.
        RecognizingButtonStatusController = new ButtonWithStatusController(RecognizingButton,
            disableUssTag: "PlayerToolbarButton__disable", activeUssTag: "PlayerToolbarButton__enable");
        RecognizingButton.RegisterCallback<ClickEvent>((evt) =>
        {
            RecognizingCallback();
        });
        
        VoiceCommandButton = Document.rootVisualElement.Q<Button>("voice-command_btn");
        VoiceCommandButtonStatusController = new ButtonWithStatusController(VoiceCommandButton,
            disableUssTag: "PlayerToolbarButton__disable", activeUssTag: "PlayerToolbarButton__enable",
            true);
        VoiceCommandButton.RegisterCallback<ClickEvent>((evt) =>
        {
            // IsSelected is read as it stands when the click arrives; if voice command is selected
            // while recognition is not available, the reason is shown, the grammar stays off and
            // the button is put back to unselected, otherwise the grammar simply follows the
            // button.
            if (VoiceCommandButtonStatusController.IsSelected && !RecognizingButtonStatusController.IsSelected)
            {
                // RECOGNIZING BUTTON IS DISABLED
                RecognizingCallback();
                IVE_Main.PlayerGrammar.Enabled = false;
                VoiceCommandButtonStatusController.SetStatus(false);
            }
            else
            {
                IVE_Main.PlayerGrammar.Enabled = VoiceCommandButtonStatusController.IsSelected;
            }
        });

        TrackingButton = Document.rootVisualElement.Q<Button>("tracking_btn");
        TrackingButtonStatusController = new ButtonWithStatusController(TrackingButton,
            disableUssTag: "PlayerToolbarButton__disable", activeUssTag: "PlayerToolbarButton__enable");
        TrackingButton.RegisterCallback<ClickEvent>((evt) =>
        {
            TrackingCallback();
        });

        GestureCommandButton = Document.rootVisualElement.Q<Button>("gesture-command_btn");
        GestureCommandButtonStatusController = new ButtonWithStatusController(GestureCommandButton,
            disableUssTag: "PlayerToolbarButton__disable", activeUssTag: "PlayerToolbarButton__enable",
            true);
        GestureCommandButton.RegisterCallback<ClickEvent>((evt) =>
        {
            // Same pattern as voice command, but gated on tracking: gesture control and its hand
            // are switched on only when tracking is available, and a selection made without
            // tracking is reverted after showing why.
            if (GestureCommandButtonStatusController.IsSelected)
            {
                if (!TrackingButtonStatusController.IsSelected) // TRACKING BUTTON IS DISABLED
                {
                    TrackingCallback();

                    IVE_GestureGreenBox.Instance.Enabled = false;
                    IVE_GestureGreenBox.Instance.Hand.Enabled = false;

                    GestureCommandButtonStatusController.SetStatus(false);
                }
                else
                {
                    IVE_GestureGreenBox.Instance.Enabled = true;
                    IVE_GestureGreenBox.Instance.Hand.Enabled = true;
                }
            }
            else
            {
                IVE_GestureGreenBox.Instance.Enabled = false;
                IVE_GestureGreenBox.Instance.Hand.Enabled = false;
            }
        });
        
        ToolsButton = Document.rootVisualElement.Q<Button>("tools_btn");
        ToolsButtonStatusController = new ButtonWithStatusController(ToolsButton,
            disableUssTag: "PlayerToolbarButton__disable", activeUssTag: "PlayerToolbarButton__enable",
            true);
        ToolsButton.RegisterCallback<ClickEvent>((evt) =>
        {
            // Every click sets the ForeBack action, and the snap tool object is shown only while
            // the button is selected.
            IVE_GestureGreenBox.Instance.SetAction(Tool.Action.ForeBack);
            IVE_GestureGreenBox.Instance.toolSnap.gameObject.SetActive(ToolsButtonStatusController.IsSelected);
        });

        GreenScreenButton = Document.rootVisualElement.Q<Button>("greenscreen_btn");
        GreenScreenButtonStatusController = new ButtonWithStatusController(GreenScreenButton,
            disableUssTag: "PlayerToolbarButton__disable", activeUssTag: "PlayerToolbarButton__enable",
            true);
        GreenScreenButton.RegisterCallback<ClickEvent>((evt) => { GreenScreen(); });

        FpsField = Document.rootVisualElement.Q<TextField>("fps_field");
        // Stored in a static field so the static SetFpsField can reach it; the value is kept with
        // two decimals and any float is accepted.
        fpsNumericController = new NumericFieldController(FpsField, "#0.00", float.MinValue, float.MaxValue);

        FpsSaveButton = Document.rootVisualElement.Q<Button>("save-fps_btn");
        FpsSaveButton.RegisterCallback<ClickEvent>((evt) =>
        {
            // Saving writes the field value straight to the forced render rate; reset runs the
            // render rate's own coroutine instead.
            IVE_Main.ForceRenderRate.Rate = fpsNumericController.Value;
        });
        
        FpsResetButton = Document.rootVisualElement.Q<Button>("reset-fps_btn");
        FpsResetButton.RegisterCallback<ClickEvent>((evt) =>
        {
            StartCoroutine(IVE_Main.ForceRenderRate.Reset());
        });

        ViewsContentScroll = Document.rootVisualElement.Q<ScrollView>("views-content_scroll");
        // Thumbnails built in SetViewList are added to this inner content container, which
        // SetViewList also clears on each call.
        ViewsContentScrollContentContainer = ViewsContentScroll.Q<VisualElement>("unity-content-container");

        CurrentViewLabel = Document.rootVisualElement.Q<Label>("current-view_label");
        // The label text from the UXML is kept as a format string, and its {0} slot is filled
        // later with the view id; the other *Template fields work the same way.
        CurrentViewLabelTemplate = CurrentViewLabel.text;

        NextViewLabel = Document.rootVisualElement.Q<Label>("next-view_label");
        NextViewLabelTemplate = NextViewLabel.text;
        NextViewContainer = Document.rootVisualElement.Q<VisualElement>("next-view-container");
        // Both large view images are made in code at 640x360 and placed into their containers from
        // the document.
        NextView = CreateMainViewImage("next-view");
        NextViewContainer.Add(NextView);

        CurrentViewContainer = Document.rootVisualElement.Q<VisualElement>("current-view-container");
        CurrentView = CreateMainViewImage("current-view");
        CurrentViewContainer.Add(CurrentView);

        CurrentSceneLabel = Document.rootVisualElement.Q<Label>("current-scene_label");
        CurrentSceneLabelTemplate = CurrentSceneLabel.text;

        LiveFpsLabel = Document.rootVisualElement.Q<Label>("live-fps_label");
        LiveFpsValue = Document.rootVisualElement.Q<Label>("live-fps_value");

        TransitionRemainingLabel = Document.rootVisualElement.Q<Label>("transition-remaining_label");
        TransitionRemainingLabelTemplate = TransitionRemainingLabel.text;
        // With the template filled by seconds.ToString("N2"), 0 is shown as "0.00" in the current
        // culture.
        SetRemainingTransitionTime(0f);

        TransitionDurationSlider = Document.rootVisualElement.Q<Slider>("transition-duration_slider");
        TransitionDurationSlider.RegisterValueChangedCallback(
            (evt) =>
            {
                // Keeps the go-next text in step with the slider, e.g. 1.5 is shown as "1.50".
                // GoNextButton and its template are assigned further down; SetValueWithoutNotify
                // below keeps this callback from running before then.
                GoNextButton.text = string.Format(GoNextButtonTemplate, evt.newValue.ToString("N2"));
                OnTransitionDurationSlider?.Invoke(evt.newValue);
            });
        TransitionDurationSlider.SetValueWithoutNotify(0f);

        StopCameraButton = Document.rootVisualElement.Q<Button>("stop-camera_btn");
        StopCameraButton.RegisterCallback<ClickEvent>((evt) =>
        {
            // Stopping re-enables the slider and the go-next button through IsTransitionActive
            // before the listener is told.
            IsTransitionActive = false;
            OnStopCameraButton?.Invoke();
        });

        GoNextButton = Document.rootVisualElement.Q<Button>("go-next_btn");
        GoNextButtonTemplate = GoNextButton.text;
        GoNextButton.text = string.Format(GoNextButtonTemplate, TransitionDurationSlider.value.ToString("N2"));
        GoNextButton.RegisterCallback<ClickEvent>((evt) =>
        {
            // Locks the duration slider and the go-next button so a second transition cannot be
            // started until IsTransitionActive is set false.
            IsTransitionActive = true;

            OnGoNextButton?.Invoke();
        });

        // All transition controls start disabled; SetCurrentScene enables them only for a scene
        // with at least two views.
        TransitionDurationSlider.SetEnabled(false);
        StopCameraButton.SetEnabled(false);
        GoNextButton.SetEnabled(false);

        SceneSelectionRadioGroup = Document.rootVisualElement.Q<RadioButtonGroup>("scene-selection_radio");
        SceneSelectionRadioGroup.RegisterValueChangedCallback((evt) =>
        {
            // The radio value is an index into choices, which is an IEnumerable, hence ElementAt:
            // with choices {"A","B"} a value of 1 gives "B".
            string choosenSceneID = SceneSelectionRadioGroup.choices.ElementAt(evt.newValue);

            CurrentSceneLabel.text = string.Format(CurrentSceneLabelTemplate,
                choosenSceneID);

            OnSceneChanged?.Invoke(choosenSceneID);
        });


        #region DEACTIVATE SOME VIEW'S FUNCTIONS
        CarouselTabBtn = Document.rootVisualElement.Q<Button>("carousel_tab");
        TimelineTabBtn = Document.rootVisualElement.Q<Button>("timeline_tab");
        ChartGraphTabBtn = Document.rootVisualElement.Q<Button>("chart-graph_tab");
        ScoreTabBtn = Document.rootVisualElement.Q<Button>("score_tab");

        CarouselTabContainer = Document.rootVisualElement.Q<VisualElement>("tab-carousel-container");
        TimelineTabContainer = Document.rootVisualElement.Q<VisualElement>("tab-timeline-container");
        ChartGraphTabContainer = Document.rootVisualElement.Q<VisualElement>("tab-chart-graph-container");
        ScoreTabContainer = Document.rootVisualElement.Q<VisualElement>("tab-score-container");

        // Tab indices follow this order: 0 carousel, 1 timeline, 2 chart and graph, 3 score; every
        // SetEnabledTab and GetEnabledTab call in this class uses these numbers.
        tabController = new(
            (CarouselTabBtn, CarouselTabContainer),
            (TimelineTabBtn, TimelineTabContainer),
            (ChartGraphTabBtn, ChartGraphTabContainer),
            (ScoreTabBtn, ScoreTabContainer)
        );
        
        // Every tab starts hidden and disabled; the Initialize*Tab methods enable only those with
        // content.
        tabController.HideTabContainers();
        for (int i = 0; i < 4; i++)
        {
            tabController.SetEnabledTab(i, false);
        }
        #endregion

        #region CAROUSELS
        CurrentCarouselLabel = document.rootVisualElement.Q<Label>("current-carousel-label");
        
        NextCarouselBtn = document.rootVisualElement.Q<Button>("next-carousel-btn");
        NextCarouselBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            NextCarousel();
        });

        MoveItemBtn = document.rootVisualElement.Q<Button>("move-item-btn");
        MoveItemBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            // CurrentCarouselItem is found again each frame by UpdateCarouselButtonText, so this
            // acts only on the item the wheel has chosen right now.
            if (CurrentCarouselItem != null)
            {
                IVE_Main.Click(CurrentCarouselItem.go);
            }
        });
        #endregion

        #region ITEMS IN CAROUSELS
        ScrollLeftToItemBtn = document.rootVisualElement.Q<Button>("scroll-left-to-item-btn");
        ScrollLeftToItemBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            // Uses the scroll stored by InitializeCarouselTab; Update shows these buttons only
            // while an item is chosen and the wheel is not detached.
            CurrentCarouselScroll.MoveLeft(1);
        });

        ScrollRightToItemBtn = document.rootVisualElement.Q<Button>("scroll-right-to-item-btn");
        ScrollRightToItemBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            CurrentCarouselScroll.MoveRight(1);
        });
        
        PreviousPageBtn = document.rootVisualElement.Q<Button>("book-previous-page-btn");
        PreviousPageBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            // CurrentBook is set only when a book item is in the foreground, hence the null
            // checks.
            CurrentBook?.FlipLeftPage();
        });

        NextPageBtn = document.rootVisualElement.Q<Button>("book-next-page-btn");
        NextPageBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            CurrentBook?.FlipRightPage();
        });
        
        ScrollActivateItemContainer = document.rootVisualElement.Q<ScrollView>("scroll-activate-item-scroller");
        ScrollActivateItemRadioGroup = Document.rootVisualElement.Q<RadioButtonGroup>("scroll-activate-item-radio");
        ActivateItemDelaySlider = document.rootVisualElement.Q<Slider>("activate-item-delay-slider");
        ActivateItemDelaySlider.RegisterValueChangedCallback((evt) =>
        {
            OnActivateItemDelaySlider?.Invoke(evt.newValue);
        });
        #endregion

        #region TIMELINE
        SelectTimelineDrop = document.rootVisualElement.Q<DropdownField>("select-timeline-drop");
        SelectSplineDrop = document.rootVisualElement.Q<DropdownField>("select-spline-drop");
        
        Media = document.rootVisualElement.Q<VisualElement>("media");
        ToolbarController = new PlayToolbarController(Media, hidePlaySlider: true);
        
        SelectTimelineDrop.RegisterValueChangedCallback((evt) =>
        {
            // Timeline and spline selections exclude each other: a real choice in one silently
            // resets the other to "None", so InitializeToolbarController sees at most one, and
            // SetValueWithoutNotify keeps the other callback from running.
            if(evt.newValue != "None")
            {
                SelectSplineDrop.SetValueWithoutNotify("None");
            }
            InitializeToolbarController();
        });
        
        SelectSplineDrop.RegisterValueChangedCallback((evt) =>
        {
            if(evt.newValue != "None")
            {
                SelectTimelineDrop.SetValueWithoutNotify("None");
            }
            InitializeToolbarController();
        });
        #endregion
        
        #region CHART AND GRAPH
        ShowTitleBtn = document.rootVisualElement.Q<Button>("show-title-btn");
        ShowTitleBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            OnShowTitleBtn?.Invoke();
        });
        ShowTitleField = document.rootVisualElement.Q<TextField>("show-title-field");
        
        SaveTitleBtn = document.rootVisualElement.Q<Button>("save-title-btn");
        SaveTitleBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            OnSaveTitleBtn?.Invoke();
        });
        
        ObjectToDisplayDrop = document.rootVisualElement.Q<DropdownField>("object-to-display-drop");
        ObjectToDisplayDrop.RegisterValueChangedCallback((evt) =>
        {
            OnObjectToDisplayDrop?.Invoke(evt.newValue);
        });
        
        EffectOutDrop = document.rootVisualElement.Q<DropdownField>("effect-out-drop");
        // Choices are the FadeEffect enum names and index 0 picks the first declared one; the
        // callback is registered afterwards, so this raises no event.
        EffectOutDrop.choices = Enum.GetNames(typeof(BelneTec.FadeEffect)).ToList();
        EffectOutDrop.index = 0;
        EffectOutDrop.RegisterValueChangedCallback((evt) =>
        {
            OnEffectOutDrop?.Invoke(evt.newValue);
        });

        
        EffectInDrop = document.rootVisualElement.Q<DropdownField>("effect-in-drop");
        EffectInDrop.choices = Enum.GetNames(typeof(BelneTec.FadeEffect)).ToList();
        EffectInDrop.index = 0;
        EffectInDrop.RegisterValueChangedCallback((evt) =>
        {
            OnEffectInDrop?.Invoke(evt.newValue);
        });
        
        
        EffectOutDurationSlider = document.rootVisualElement.Q<Slider>("effect-out-duration-slider");
        EffectOutDurationSlider.RegisterValueChangedCallback((evt) =>
        {
            OnEffectOutDurationSlider?.Invoke(evt.newValue);
        });
        
        EffectInDurationSlider = document.rootVisualElement.Q<Slider>("effect-in-duration-slider");
        EffectInDurationSlider.RegisterValueChangedCallback((evt) =>
        {
            OnEffectInDurationSlider?.Invoke(evt.newValue);
        });

        var scoreTableContainer = document.rootVisualElement.Q<VisualElement>("score-tables-container");
        // Looks up table-container-1, -2 and -3; the loop index starts at 0, so one is added to
        // build the names.
        for (int i = 0; i < 3; ++i)
        {
            var element = scoreTableContainer.Q<VisualElement>($"table-container-{i+1}");
            ScoreContainers.Add(new ScoreContainer(element));
        }

        #endregion
        
        #region ANIMATION SETTINGS
        StartAnimationAtBtn = document.rootVisualElement.Q<Button>("start-animation-at-btn");
        StartAnimationAtBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            // Plays the chart animation starting from the time currently on the animation slider.
            StartCoroutine(IVE_MainChart.ChartDataManager.Play(AnimationTimeSlider.value));
        });
        
        ResetWorkstationsDataBtn = document.rootVisualElement.Q<Button>("reset-workstations-data-btn");
        ResetWorkstationsDataBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            IVE_MainChart.ChartDataManager.Reset();
        });
        
        AnimationTimeSlider = document.rootVisualElement.Q<Slider>("animation-time-slider");
        AnimationTimeSlider.RegisterValueChangedCallback((evt) =>
        {
            // The button label repeats the slider value, e.g. 2.5 gives "Exec Animation in 2.5
            // sec."; InitializeChartAndGraphTab sets the slider with notification so this label
            // follows the chart data too.
            StartAnimationAtBtn.text = $"Exec Animation in {evt.newValue} sec.";
        });
        #endregion
        
        base.Start();
        // The live FPS loop waits until IVE_Main.Initialized before its first reading.
        StartCoroutine(LiveFps());
    }

    void Update()
    {
        // Nothing below is safe to touch before the main system is initialized, so the whole frame
        // update is skipped until then.
        if (!IVE_Main.Initialized) return;

        // Keeps the current-view camera at the main camera's pose so the large current view shows
        // the same viewpoint.
        CurrentViewCamera.transform.position = Camera.main.transform.position;
        CurrentViewCamera.transform.rotation = Camera.main.transform.rotation;

        UpdateCarouselButtonText();

        // Recognition counts as available only with at least one microphone, an existing grammar
        // and a language status of exactly "OK"; tracking needs an initialized tracker manager
        // that sees at least one user.
        RecognizingButtonStatusController.SetStatus(Microphone.devices.Length != 0
                                                    && IVE_Main.PlayerGrammar != null
                                                    && IVE_Main.PlayerGrammar.LanguagesStatus == "OK");
        TrackingButtonStatusController.SetStatus(KinectManager.Instance != null
                                                 && KinectManager.Instance.IsInitialized()
                                                 && KinectManager.Instance.GetUsersCount() > 0);
    }

    /// <summary>
    /// The scene list is kept for SetCurrentScene lookups by id; green screen starts selected while
    /// gesture and tools start off, and voice command mirrors the grammar's current state.
    /// </summary>
    public override void Initialize(List<Scene> scenes)
    {
        this.scenes = scenes;

        VoiceCommandButtonStatusController.SetStatus(IVE_Main.PlayerGrammar.Enabled);
        GestureCommandButtonStatusController.SetStatus(false);
        ToolsButtonStatusController.SetStatus(false);
        GreenScreenButtonStatusController.SetStatus(true);

        SetFpsField(IVE_Main.ForceRenderRate.Rate);

        SetScenesForSelection(scenes);
    }

    void RecognizingCallback()
    {
        string message;
        // Builds the status text: with a working setup it names the first microphone; otherwise
        // the reasons are joined, e.g. no microphone and status "X" gives "Microphone not found",
        // a newline, then "X", and a present microphone with a bad status gives a message starting
        // with a newline.
        if (Microphone.devices.Length != 0 && IVE_Main.PlayerGrammar.LanguagesStatus == "OK")
        {
            message = "Recognizing working" + Environment.NewLine + Microphone.devices[0];
        }
        else
        {
            message = "";
            if (Microphone.devices.Length == 0)
            {
                message = "Microphone not found";
            }
            if (IVE_Main.PlayerGrammar.LanguagesStatus != "OK")
            {
                message += Environment.NewLine + IVE_Main.PlayerGrammar.LanguagesStatus;
            }
        }
        Engine.Message(message);
    }

    /// <summary>
    /// Reports the first failing check in order: no manager, sensor not open, sensor not available,
    /// not initialized, no users. The sensor checks apply only when the sensor interface is a
    /// Kinect2Interface; if no check matches, an empty message is shown.
    /// </summary>
    void TrackingCallback()
    {
        string message;
        if (KinectManager.Instance != null && KinectManager.Instance.IsInitialized() && KinectManager.Instance.GetUsersCount() > 0)
        {
            message = "Tracking working";
        }
        else
        {
            var sensorData = KinectManager.Instance != null ? KinectManager.Instance.GetSensorData() : null;
            KinectSensor sensor = (sensorData?.sensorInterface as Kinect2Interface)?.kinectSensor;
            message = "";
            if (KinectManager.Instance == null)
            {
                message = "No tracker instance";
            }
            else if (sensor != null && !sensor.IsOpen)
            {
                message = "Tracker not open";
            }
            else if (sensor != null && !sensor.IsAvailable)
            {
                message = "Tracker not available";
            }
            else if (!KinectManager.Instance.IsInitialized())
            {
                message = "Tracker not ready to use";
            }
            else if (KinectManager.Instance.GetUsersCount() == 0)
            {
                message = "User not found";
            }
        }
        Engine.Message(message);
    }

    /// <summary>
    /// Remembers the chroma key index while green screen is off, so switching it back on restores
    /// it; it is 0 until the button is first turned off.
    /// </summary>
    int currentChroma;
    /// <summary>
    /// Turning on applies the saved index; turning off saves the manager's current index and sets
    /// 0. In both cases the performer is given the manager's resulting chroma key and its ckag
    /// component is toggled to match.
    /// </summary>
    void GreenScreen()
    {
        if (GreenScreenButtonStatusController.IsSelected)
        {
            IVE_Main.manager.SetChromaKey(currentChroma);
            Performer.SetChromaKey(IVE_Main.manager.GetChromaKey());
            Performer.Play.ckag.enabled = true;
        }
        else
        {
            currentChroma = IVE_Main.manager.currentChroma;
            IVE_Main.manager.SetChromaKey(0);
            Performer.SetChromaKey(IVE_Main.manager.GetChromaKey());
            Performer.Play.ckag.enabled = false;
        }
    }
    
    #region PAINEL FPS

    /// <summary>
    /// Refreshes the live FPS readout once per second for as long as this object runs the
    /// coroutine.
    /// </summary>
    IEnumerator LiveFps()
    {
        yield return new WaitUntil(() => IVE_Main.Initialized);
        while (true)
        {
            SetLiveFps(IVE_Main.Stats.FPS);
            yield return new WaitForSeconds(1f);
        }
    }

    #endregion

    #region CAROUSEL TAB
    /// <summary>
    /// State of the carousel tab: the scroll and carousel are set by InitializeCarouselTab, while
    /// the item and book are found again by UpdateCarouselButtonText each frame.
    /// </summary>
    InfiniteWheel.IVE_InfiniteWheelScroll CurrentCarouselScroll;
    Carousel CurrentCarousel;
    Item CurrentCarouselItem;
    AutoFlip CurrentBook;
    
    /// <summary>
    /// The tab is disabled first and stays so on any early return. The first return needs all
    /// three: no carousels in the view, chart data present and no chart carousels. If the current
    /// carousel belongs to the chart but is not the chart's shown content, the scene's carousel is
    /// cleared and read again, and it may then be null.
    /// </summary>
    public void InitializeCarouselTab()
    {
        tabController.SetEnabledTab(0, false);
        
        var currentView = IVE_Main.manager.GetCurrentView();

        var currentChart = IVE_MainChart.ChartDataManager.GetChartData();
        if (currentView.carousels.Count == 0 && currentChart != null && currentChart.Option.Carousels.Count == 0)
        {
            return;
        }
        
        CurrentCarousel = IVE_Main.manager.GetCurrentCarousel();
        if (CurrentCarousel == null)
        {
            return;
        }

        if (currentChart != null && currentChart.Option.Carousels.Contains(CurrentCarousel.id) && currentChart.CurrentContent.Label != CurrentCarousel.id)
        {
            Scene scene = IVE_Main.manager.GetCurrentScene();
            scene.SetCarousel(""); // HIDES CAROUSEL IN CHART DATA TAB
            CurrentCarousel = IVE_Main.manager.GetCurrentCarousel();
        }
        
        if (CurrentCarousel == null)
        {
            return;
        }
        
        tabController.SetEnabledTab(0, true);
        
        CurrentCarouselLabel.text = "Current Carousel: " + CurrentCarousel.id;

        CurrentCarouselScroll = CurrentCarousel.WheelCarousel.Scroll;

        List<string> itemsId = new List<string>();
        foreach (var item in CurrentCarousel.itemList)
        {
            itemsId.Add(item.id);
        }
        // Each item id becomes an activation button; the ids follow the order of the carousel's
        // itemList.
        SetItemsInCarouselTab(itemsId);
    }
    
    /// <summary>
    /// Advances to the next carousel id in the view's list with wrap-around, e.g. ["a","b","c"]
    /// with current "c": index 2 becomes 3, which is not below 3, so 0 gives "a". That id is then
    /// mapped to its position in the scene's carouselList, because SetCarousel takes the scene
    /// index, and the tab is rebuilt.
    /// </summary>
    void NextCarousel()
    {
        var view = IVE_Main.manager.GetCurrentView();
        var index = view.carousels.FindIndex(x => x == CurrentCarousel.id);
        if (index >= 0)
        {
            index = ++index < view.carousels.Count ? index : 0;
            var scene = IVE_Main.manager.GetCurrentScene();
            index = scene.carouselList.FindIndex(x => x.id == view.carousels[index]);
            if (index >= 0)
            {
                IVE_Main.manager.GetCurrentScene().SetCarousel(index);
                InitializeCarouselTab();
            }
        }
    }

    /// <summary>
    /// Runs every frame from Update: the item is cleared first so the move button acts only on an
    /// item found this frame, and the Unity object check returns when the scroll is missing or
    /// destroyed. The page buttons are hidden unless a foreground book with an AutoFlip is found.
    /// </summary>
    void UpdateCarouselButtonText()
    {
        CurrentCarouselItem = null;

        if (!CurrentCarouselScroll) return;

        GameObject selected = CurrentCarouselScroll.GetChoosenObject();
        if (selected == null) return;

        IVE_Item item = selected.GetComponent<IVE_Item>();
        if (item == null) return;

        CurrentCarouselItem = item.Item;

        PreviousPageBtn.style.display = DisplayStyle.None; NextPageBtn.style.display = DisplayStyle.None;
        
        // Detached means the item is in the foreground: per-item activation is shown there; the wheel
        // refuses to scroll then, so its scroll buttons are shown only while it is in place.
        if (CurrentCarouselScroll.detached)
        {
            NextCarouselBtn.style.display = DisplayStyle.Flex;
            ScrollLeftToItemBtn.style.display = 
                ScrollRightToItemBtn.style.display = DisplayStyle.None;

            MoveItemBtn.text = $"Move item {CurrentCarouselItem.id} in Background";
            // In the foreground the activation list is shown only while the radio is on option 0,
            // the option whose buttons scroll the wheel to an item.
            ScrollActivateItemContainer.style.display = ScrollActivateItemRadioGroup.value == 0
                ? DisplayStyle.Flex
                : DisplayStyle.None;
            if (CurrentCarouselItem.type == ItemType.BOOK)
            {
                CurrentBook = IVE_Main.BookUtils.GetAutoFlip(CurrentCarouselItem.go);
                if (CurrentBook != null)
                {
                    PreviousPageBtn.style.display = NextPageBtn.style.display = DisplayStyle.Flex;
                }
            }
        }
        else
        {
            // The next-carousel button is worth showing only when the current view has more than
            // one carousel.
            NextCarouselBtn.style.display = IVE_Main.manager.GetCurrentView().carousels.Count > 1
                ? DisplayStyle.Flex
                : DisplayStyle.None;
            
            MoveItemBtn.text = $"Move item {CurrentCarouselItem.id} in Foreground";
            ScrollActivateItemContainer.style.display = DisplayStyle.None;

            // Neighbours wrap around the wheel: count is the last index, so with 5 items and index
            // 4 the following item is items[0] and the preceding one items[3], and index 0 gives
            // items[4] as the preceding one. The left button names the following item and the
            // right button the preceding one.
            var selectedIndex = CurrentCarouselScroll.GetSelectedIndex();
            IVE_Settings.Item rightItem;
            int count = CurrentCarouselScroll.wheelController.items.Count - 1;
            if(selectedIndex < count) rightItem = CurrentCarouselScroll.wheelController.items[selectedIndex+1].GetComponent<IVE_Item>().Item;
            else rightItem = CurrentCarouselScroll.wheelController.items[0].GetComponent<IVE_Item>().Item;
            
            IVE_Settings.Item leftItem;
            if (selectedIndex > 0) leftItem = CurrentCarouselScroll.wheelController.items[selectedIndex-1].GetComponent<IVE_Item>().Item;
            else leftItem = CurrentCarouselScroll.wheelController.items[count].GetComponent<IVE_Item>().Item;
            
            ScrollLeftToItemBtn.text = $"Scroll Left to Item {rightItem.id}";
            ScrollRightToItemBtn.text = $"Scroll Right to Item {leftItem.id}";
            ScrollLeftToItemBtn.style.display = 
            ScrollRightToItemBtn.style.display = DisplayStyle.Flex;
        }
    }
    #endregion

    #region ITEMS IN CAROUSELS

    /// <summary>
    /// Rebuilds the activation buttons from scratch; each is named and labelled with the item id.
    /// The radio is read at click time: option 0 scrolls the wheel to the item with that id, any
    /// other option starts the recognizer coroutine for that id with the delay slider's value.
    /// </summary>
    private void SetItemsInCarouselTab(List<string> items)
    {
        ScrollActivateItemBtns.Clear();
        ScrollActivateItemContainer.Clear();
        
        foreach (var item in items)
        {
            var button = new Button();
            button.AddToClassList("CustomButton");
            button.text = item;
            button.name = item;
            button.RegisterCallback<ClickEvent>((evt) =>
            {
                if (ScrollActivateItemRadioGroup.value == 0)
                {
                    CurrentCarouselScroll.MoveToObject(button.text);
                }
                else
                {
                    StartCoroutine(
                        IVE_Main.PlayerGrammar.RecognizerEnable(button.text, ActivateItemDelaySlider.value)
                    );
                }
            });
            
            ScrollActivateItemBtns.Add(button);
            ScrollActivateItemContainer.Add(button);
        }
    }

    #endregion

    #region TIMELINE TAB

    /// <summary>
    /// Each dropdown gets "None" as its first choice followed by the scene's ids, and a dropdown
    /// with no entries is hidden. The tab is enabled if the scene has any timeline or spline, and
    /// with both set to "None" the toolbar ends up disabled.
    /// </summary>
    public void InitializeTimelineTab()
    {
        Scene scene = IVE_Main.manager.GetCurrentScene();

        SelectTimelineDrop.choices.Clear();
        SelectSplineDrop.choices.Clear();

        SelectTimelineDrop.choices.Add("None");
        foreach (var timeline in scene.Timelines)
        {
            SelectTimelineDrop.choices.Add(timeline.id);
        }

        SelectSplineDrop.choices.Add("None");
        foreach (var spline in scene.Splines)
        {
            SelectSplineDrop.choices.Add(spline.id);
        }

        SelectTimelineDrop.SetValueWithoutNotify("None");
        SelectSplineDrop.SetValueWithoutNotify("None");

        bool hasTimelineOrSpline = scene.Timelines.Count > 0 || scene.Splines.Count > 0;
        tabController.SetEnabledTab(1, hasTimelineOrSpline);

        ToolbarController.SetEnabled(false);

        SelectTimelineDrop.style.display = scene.Timelines.Count > 0 ? DisplayStyle.Flex : DisplayStyle.None;
        SelectSplineDrop.style.display = scene.Splines.Count > 0 ? DisplayStyle.Flex : DisplayStyle.None;

        InitializeToolbarController();
    }

    /// <summary>
    /// A timeline wins over a spline: the slider runs from 0 to the timeline's Duration, or to the
    /// spline's time, and the chosen one is placed at 0. With neither chosen, the slider gets a 0
    /// to 10 range and the toolbar is disabled.
    /// </summary>
    void InitializeToolbarController()
    {
        Scene scene = IVE_Main.manager.GetCurrentScene();

        if (SelectTimelineDrop.value != "None")
        {
            ToolbarController.SetEnabled(true);
            var timeline = scene.Timelines.Find(x => x.id == SelectTimelineDrop.value);
            ToolbarController.InitializeSlider(0f, timeline.Duration, 0f);
            IVE_Timeline.Instance.Timeline(timeline, 0f);
            return;
        }

        if (SelectSplineDrop.value != "None")
        {
            ToolbarController.SetEnabled(true);
            var spline = scene.Splines.Find(x => x.id == SelectSplineDrop.value);
            ToolbarController.InitializeSlider(0f, spline.time, 0f);
            spline.Position(0f);
            return;
        }

        ToolbarController.InitializeSlider(0f, 10f, 0f);
        ToolbarController.SetEnabled(false);
    }

    #endregion
    
    #region CHART AND GRAPH TAB

    /// <summary>
    /// The title field is cleared first so the check below reflects only the current chart data.
    /// The tab is enabled by a non-empty title, more than one content choice, or a single choice
    /// that is not "none" in any letter case: e.g. choices ["None"] with an empty title leave it
    /// disabled.
    /// </summary>
    public void InitializeChartAndGraphTab()
    {
        ObjectToDisplayDrop.choices.Clear();
        ShowTitleField.SetValueWithoutNotify("");
        
        var chartData = IVE_MainChart.ChartDataManager.GetChartData();
        if (chartData != null)
        {
            ShowTitleField.SetValueWithoutNotify(chartData.Option.Text3d);

            ObjectToDisplayDrop.choices = IVE_MainChart.ChartDataManager.Content();
            ObjectToDisplayDrop.index = 0;

            AnimationTimeSlider.value = chartData.Option.AnimationTime;
        
            // SetValueWithoutNotify keeps these fills from raising the effect events back to the
            // listener.
            EffectInDurationSlider.SetValueWithoutNotify(chartData.Option.FadeTimeIn);
            EffectOutDurationSlider.SetValueWithoutNotify(chartData.Option.FadeTimeOut);
        
            EffectInDrop.SetValueWithoutNotify(chartData.Option.FadeEffectIn.ToString());
            EffectOutDrop.SetValueWithoutNotify(chartData.Option.FadeEffectOut.ToString());
        }

        bool isChartDataAvailable = ShowTitleField.text.Length > 0
                                    || ObjectToDisplayDrop.choices.Count > 1
                                    || (ObjectToDisplayDrop.choices.Count == 1 && ObjectToDisplayDrop.choices[0].ToLower() != "none");

        tabController.SetEnabledTab(2, isChartDataAvailable);
    }
    
    #endregion

    #region SCORE TAB
    
    /// <summary>
    /// All three tables are emptied and hidden, then one is filled and shown per cluster in order.
    /// Null stands are skipped, newlines in titles become spaces, and an edited value is written
    /// back to its stand through SetValue. The tab is enabled only when there is at least one
    /// cluster.
    /// </summary>
    public void InitializeScoreTab()
    {
        tabController.SetEnabledTab(3, false);
        
        foreach (var stc in ScoreContainers)
        {
            stc.title.text = "";

            stc.table.Clear();
            stc.container.style.display = DisplayStyle.None;
        }
        
        var chartData = IVE_MainChart.ChartDataManager.GetChartData();
        if (chartData == null) return;
        
        var clusters = chartData.GetInfostandCluster();
        for (int j = 0; j < clusters.Count; ++j)
        {
            ScoreContainers[j].title.text = clusters[j].Name;
        
            foreach (var infoStand in clusters[j].Stands)
            {
                if(infoStand == null) continue;
                
                var element = new ScoreTableElementController(infoStand.Title.Replace('\n', ' '), infoStand.Value);
                element.OnChangingScoreTableField += (value) =>
                {
                    infoStand.SetValue(value);
                };
        
                ScoreContainers[j].table.Add(element.VisualElement);
            }

            ScoreContainers[j].container.style.display = DisplayStyle.Flex;
        }
        
        tabController.SetEnabledTab(3, clusters.Count > 0);
        
    }

    #endregion

    /// <summary>
    /// Opens the lowest-numbered enabled tab, e.g. with the carousel tab disabled and the timeline
    /// tab enabled it opens the timeline; if none is enabled, every tab stays hidden.
    /// </summary>
    public void ShowFirstTab()
    {
        tabController.HideTabContainers();
        
        for (int i = 0; i < 4; i++)
        {
            if (tabController.GetEnabledTab(i))
            {
                tabController.OpenTab(i);
                return;
            }
        }
    }

    /// <summary>
    /// Formats with two decimals, e.g. 3.456 is shown as "3.46".
    /// </summary>
    public void SetRemainingTransitionTime(float seconds)
    {
        TransitionRemainingLabel.text = string.Format(TransitionRemainingLabelTemplate, seconds.ToString("N2"));
    }

    #region PANEL FPS

    /// <summary>
    /// Static and assigned in Start, so SetFpsField works only once Start has run.
    /// </summary>
    private static NumericFieldController fpsNumericController;
    public static void SetFpsField(float fps)
    {
        fpsNumericController.SetFieldValue(fps);
    }
    
    /// <summary>
    /// The text shows the argument, while the colour compares IVE_Main.Stats.FPS with the forced
    /// rate: within 1 fps is green, e.g. 59.4 against 60, and 58.9 is red.
    /// </summary>
    public void SetLiveFps(float fps)
    {
        LiveFpsValue.text = fps.ToString("N2");
        LiveFpsValue.style.color = Mathf.Abs(IVE_Main.Stats.FPS - IVE_Main.ForceRenderRate.Rate) < 1 ? Color.green : Color.red;
    }

    #endregion

    /// <summary>
    /// An empty sequence leaves the radio group as it was. Assigning value rather than using
    /// SetValueWithoutNotify runs the change callback from Start whenever the index differs, so
    /// OnSceneChanged can be raised for the first scene.
    /// </summary>
    public void SetScenesForSelection(IEnumerable<Scene> scenes)
    {
        if (scenes.Count() == 0) return;

        SceneSelectionRadioGroup.choices = scenes.Select(s => s.id);
        SceneSelectionRadioGroup.value = 0;

        CurrentSceneLabel.text = string.Format(CurrentSceneLabelTemplate, SceneSelectionRadioGroup.choices.First());
    }

    /// <summary>
    /// Selects the scene silently by id in the list from Initialize and ignores unknown scenes. The
    /// transition controls and the next-view label are enabled only for a scene with at least two
    /// views.
    /// </summary>
    public void SetCurrentScene(Scene scene)
    {
        int index = scenes.FindIndex(x => x.id == scene.id);
        if (index >= 0)
        {
            SceneSelectionRadioGroup.SetValueWithoutNotify(index);
            CurrentSceneLabel.text = string.Format(CurrentSceneLabelTemplate, scene.id);

            var isOnTransition = scene.viewList.Count >= 2;
            TransitionDurationSlider.SetEnabled(isOnTransition);
            StopCameraButton.SetEnabled(isOnTransition);
            GoNextButton.SetEnabled(isOnTransition);
            TransitionRemainingLabel.SetEnabled(isOnTransition);
            NextViewLabel.style.display = isOnTransition ? DisplayStyle.Flex : DisplayStyle.None;
        }
    }

    protected override void Hide()
    {
        Document.rootVisualElement.style.display = DisplayStyle.None;
    }

    protected override void Show()
    {
        Document.rootVisualElement.style.display = DisplayStyle.Flex;
    }

    #region VIEWS

    /// <summary>
    /// Stops the previous thumbnail rotation and frees the previous textures before creating new
    /// ones. Each view gets a 384x216 texture set on PlayerAction's camera at the same index, so
    /// CameraList must have at least as many cameras as views. The 1280x720 next-view texture
    /// exists only with two or more views. Each tile keeps its index in a hidden label that its
    /// click handler parses to call SetNextView.
    /// </summary>
    public void SetViewList(IEnumerable<View> views)
    {
        if (updateRenderTexturesRoutine != null) StopCoroutine(updateRenderTexturesRoutine);

        this.views = views.ToList();

        // Frees the textures made by the previous call before new ones are created.
        if (textures != null)
        {
            foreach (var t in textures)
            {
                if (t == null) continue;
                t.Release();
                Object.Destroy(t);
            }
        }
        if (nextViewRenderTexture != null)
        {
            nextViewRenderTexture.Release();
            Object.Destroy(nextViewRenderTexture);
        }

        textures = views.Select((v, i) =>
        {
            RenderTexture texture = new RenderTexture(384, 216, 1, GraphicsFormat.R8G8B8A8_UNorm, 0);
            PlayerAction.Instance.CameraList[i].targetTexture = texture;
            return texture;
        }).ToList();

        if (views.Count() >= 2)
        {
            nextViewRenderTexture = new RenderTexture(1280, 720, 16, GraphicsFormat.R8G8B8A8_UNorm);
            NextView.image = nextViewRenderTexture;
            PlayerAction.Instance.NextCameraView.enabled = true;
        }
        else
        {
            nextViewRenderTexture = null;
            NextView.image = null;
            PlayerAction.Instance.NextCameraView.enabled = false;
        }

        PlayerAction.Instance.NextCameraView.targetTexture = nextViewRenderTexture;

        ViewsContentScrollContentContainer.Clear();

        var elements = views.Select((v, i) =>
        {
            var visualElement = new VisualElement();
            visualElement.AddToClassList("ViewElementContainer");

            Label label = new Label(v.id) { name = "element_label" };
            label.AddToClassList("ViewElementLabel");
            Image element = new Image() { name = "element" };
            element.AddToClassList("ViewElement");
            element.image = textures[i];
            Label hidden_label = new Label(i.ToString()) { name = "hidden_label" };
            hidden_label.style.display = DisplayStyle.None;

            visualElement.Add(label);
            visualElement.Add(element);
            visualElement.Add(hidden_label);
            
            visualElement.RegisterCallback<ClickEvent>((evt) => 
            {
                VisualElement element = evt.currentTarget as VisualElement;
                _ = element.Q<Label>("element_label").text;
                int index = int.Parse(element.Q<Label>("hidden_label").text);
                SetNextView(index);
            });

            return visualElement;
        });

        foreach (var element in elements)
        {
            ViewsContentScrollContentContainer.Add(element);
        }

        ResetViewIndex();
        updateRenderTexturesRoutine = StartCoroutine(UpdateRenderTextures());
    }

    /// <summary>
    /// Copies all of the main camera's settings, then renders into a new 1280x720 texture with 8x
    /// multisampling and a 32-bit depth, 8-bit stencil buffer shown in the current-view image.
    /// </summary>
    public void CreateCurrentView()
    {
        CurrentViewCamera.CopyFrom(Camera.main);

        RenderTexture showViewTexture = new RenderTexture(1280, 720, 16, GraphicsFormat.R8G8B8A8_UNorm);
        showViewTexture.antiAliasing = 8;
        showViewTexture.depthStencilFormat = GraphicsFormat.D32_SFloat_S8_UInt;

        CurrentView.image = showViewTexture;
        CurrentViewCamera.targetTexture = showViewTexture;
        CurrentViewCamera.enabled = true;
    }

    /// <summary>
    /// With fewer than two cameras it exits at once, leaving the targets SetViewList assigned.
    /// Otherwise, after one frame, only one camera has a target each frame, e.g. with 3 cameras
    /// frames go 0, 1, 2, 0, so each thumbnail is refreshed every third frame.
    /// </summary>
    IEnumerator UpdateRenderTextures()
    {
        if (PlayerAction.Instance.CameraList.Count < 2)
        {
            yield break;
        }

        yield return null;
        int index = 0;
        while (true)
        {
            for (int i = 0; i < PlayerAction.Instance.CameraList.Count; ++i)
            {
                if (i == index) PlayerAction.Instance.CameraList[i].targetTexture = textures[i];
                else PlayerAction.Instance.CameraList[i].targetTexture = null;
            }
            yield return null;
            index = ++index < PlayerAction.Instance.CameraList.Count ? index : 0;
        }
    }

    /// <summary>
    /// No views gives -1 for both indices, one view gives 0 for both, and more than one gives
    /// current 0 and next 1.
    /// </summary>
    public void ResetViewIndex()
    {
        if (views.Count <= 0)
        {
            currentViewIndex = NextViewIndex = -1;

        }
        else
            if (views.Count == 1)
        {
            currentViewIndex = NextViewIndex = 0;
        }
        else
        {
            currentViewIndex = 0;
            NextViewIndex = 1;
        }
    }

    /// <summary>
    /// Only the clear flags and background colour are copied; the pose is copied every frame in
    /// Update.
    /// </summary>
    public void UpdateCurrentView()
    {
        CurrentViewCamera.clearFlags = Camera.main.clearFlags;
        CurrentViewCamera.backgroundColor = Camera.main.backgroundColor;
    }

    /// <summary>
    /// An index outside the view list is ignored, because ElementAtOrDefault returns null for it.
    /// </summary>
    public void SetCurrentViewLabel(int index)
    {
        var view = views.ElementAtOrDefault(index);
        if (view == null) return;

        currentViewIndex = index;
        CurrentViewLabel.text = string.Format(CurrentViewLabelTemplate, view.id);
    }

    /// <summary>
    /// Ignores indices outside the list and the current view itself; otherwise it records the
    /// choice, updates the label and applies the view's camera settings to the next-view camera.
    /// </summary>
    public void SetNextView(int index)
    {
        var view = views.ElementAtOrDefault(index);
        if (view == null || index == currentViewIndex) return;

        NextViewIndex = index;
        NextViewLabel.text = string.Format(NextViewLabelTemplate, view.id);
        view.camera.ApplyTo(PlayerAction.Instance.NextCameraView);
    }

    /// <summary>
    /// 640x360 keeps the same 16:9 shape as the 1280x720 render textures shown in these images.
    /// </summary>
    Image CreateMainViewImage(string name)
    {
        return new Image { name = name, style = { width = 640f, height = 360f } };
    }

    #endregion

    #region FRONT VIEWS
    VisualElement NextViewContainer, CurrentViewContainer;

    Image NextView, CurrentView;
    #endregion

    #region CONTROLS

    /// <summary>
    /// Built in Start from four button and container pairs; indices 0 to 3 follow that order.
    /// </summary>
    TabController tabController;

    #region COMMON
    Button RecognizingButton, TrackingButton, VoiceCommandButton, GestureCommandButton,
        ToolsButton, GreenScreenButton;
    public ButtonWithStatusController RecognizingButtonStatusController { get; private set; }
    public ButtonWithStatusController VoiceCommandButtonStatusController { get; private set; }
    public ButtonWithStatusController TrackingButtonStatusController { get; private set; }
    public ButtonWithStatusController GestureCommandButtonStatusController { get; private set; }
    public ButtonWithStatusController ToolsButtonStatusController { get; private set; }
    public ButtonWithStatusController GreenScreenButtonStatusController { get; private set; }

    TextField FpsField;
    Button FpsSaveButton, FpsResetButton;

    ScrollView SelectionSceneScroll;
    RadioButtonGroup SceneSelectionRadioGroup;

    ScrollView ViewsContentScroll;
    VisualElement ViewsContentScrollContentContainer;

    Label CurrentViewLabel;
    string CurrentViewLabelTemplate;

    Label CurrentSceneLabel;
    string CurrentSceneLabelTemplate;

    Label LiveFpsLabel, LiveFpsValue;

    Button StopCameraButton, GoNextButton;
    string GoNextButtonTemplate;

    Label TransitionRemainingLabel;
    string TransitionRemainingLabelTemplate;

    /// <summary>
    /// Its enabled state also serves as the stored value of IsTransitionActive.
    /// </summary>
    public Slider TransitionDurationSlider { get; private set; }

    Label NextViewLabel;
    string NextViewLabelTemplate;
    #endregion

    #region TABS
    VisualElement CarouselTabContainer, TimelineTabContainer,
        ChartGraphTabContainer, ScoreTabContainer;

    Button CarouselTabBtn, TimelineTabBtn, ChartGraphTabBtn, ScoreTabBtn;
    #endregion

    #region CAROUSEL TAB
    Label CurrentCarouselLabel;

    Button NextCarouselBtn, MoveItemBtn, PreviousPageBtn, NextPageBtn, ScrollLeftToItemBtn, ScrollRightToItemBtn;
    ScrollView ScrollActivateItemContainer;
    RadioButtonGroup ScrollActivateItemRadioGroup;
    Slider ActivateItemDelaySlider;
    #endregion

    #region TIMELINE TAB
    /// <summary>
    /// Both include "None" as their first choice, and only one of them can hold a value other than
    /// "None" at a time.
    /// </summary>
    public DropdownField SelectTimelineDrop { get; private set; }
    public DropdownField SelectSplineDrop { get; private set; }
    VisualElement Media;
    /// <summary>
    /// Created with hidePlaySlider set to true on the "media" element; InitializeToolbarController
    /// sets its range and whether it is enabled.
    /// </summary>
    public PlayToolbarController ToolbarController { get; private set; }
    #endregion

    #region CHART AND GRAPH TAB
    Button ShowTitleBtn, SaveTitleBtn;
    public TextField ShowTitleField { get; private set; }
    
    /// <summary>
    /// Their choices are the FadeEffect enum names, set in Start.
    /// </summary>
    public DropdownField EffectOutDrop { get; private set; }
    public DropdownField EffectInDrop { get; private set; }
    
    public Slider EffectOutDurationSlider { get; private set; }
    public Slider EffectInDurationSlider { get; private set; }
    
    DropdownField ObjectToDisplayDrop;
    #endregion

    #region ANIMATION SETTINGS
    private Slider AnimationTimeSlider;
    private Button StartAnimationAtBtn;
    
    private Button ResetWorkstationsDataBtn;
    #endregion
    #endregion
}
