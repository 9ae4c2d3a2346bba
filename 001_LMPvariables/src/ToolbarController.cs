/*
 * Builds the toolbar from a UI Toolkit document and binds each named button to an ActionManager
 * call. Awake hides the root element, and Start then looks up the shared tooltip, the two
 * containers and every button by name. Each button gets a tooltip manipulator, a tooltip string
 * and a click callback that opens a window or starts a file action. A `hide` flag, shared by the
 * hide button's callback and the public HideToolbar/ShowToolbar methods, records whether the
 * button strip is collapsed. Every element name queried in Start must exist in the document,
 * because each result is used without a null check.
 */
using Game.UI;
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class ToolbarController : UIBaseController<bool>
{
    /// <summary>
    /// Assigned in the Inspector; every lookup in Start and the Visible property reads through this
    /// document's root element.
    /// </summary>
    [SerializeField] private UIDocument document;
    [SerializeField] private WindowController windowController;

    private Button HideButton;
    /// <summary>
    /// True while the button strip is collapsed. The click callback reads it to choose a branch, so
    /// every path that collapses or expands the strip also updates it.
    /// </summary>
    private bool hide;
    /// <summary>
    /// The strip holding all the action buttons. Collapsing sets its display to None, which also
    /// removes it from layout instead of only making it invisible.
    /// </summary>
    private VisualElement ToolbarButtonsContainer;
    /// <summary>
    /// The container around the hide button. It gets a 1-pixel right border only while the strip is
    /// collapsed.
    /// </summary>
    private VisualElement ToolbarHideContainer;

    private Button EnvNewBtn;
    private Button EnvOpenBtn;
    private Button EnvSaveBtn;

    private Button SetupSceneBtn;
    private Button SetupViewBtn;
    private Button SetupSceneItemBtn;
    private Button SetupCarouselBtn;
    private Button SetupCarouselItemBtn;
    private Button SetupPerformerBtn;

    private Button BookNewBtn;
    private Button BookOpenBtn;
    private Button BookSaveBtn;

    private Button ChartAddBtn;
    private Button ChartEditBtn;
    private Button ChartCategoriesBtn;
    private Button ChartPointsBtn;

    private Button ToolsTimelineBtn;
    private Button ToolsSplineBtn;
    private Button ToolsChromaKeyBtn;

    private Button OptEnvironmentBtn;
    private Button OptChartBtn;

    private Tooltip tooltip;

    /// <summary>
    /// These overrides pass the Inspector-assigned document and window controller to the base
    /// class.
    /// </summary>
    public override UIDocument Document => document;
    public override string Name => "Toolbar";
    public override WindowController WindowController => windowController;

    /// <summary>
    /// Works on the root element's visibility style, separately from the collapse state. A hidden
    /// root hides the whole toolbar, while a collapse hides only the button strip.
    /// </summary>
    public bool Visible
    {
        get { return document.rootVisualElement.style.visibility == Visibility.Visible; }
        set { document.rootVisualElement.style.visibility = value ? Visibility.Visible : Visibility.Hidden; }
    }

    #region >>>>>>>>>>>>>>>>>>>> INITIALIZATION
    /// <summary>
    /// The toolbar starts invisible, so other code has to set Visible to true to show it.
    /// </summary>
    private void Awake()
    {        
        document.rootVisualElement.style.visibility = Visibility.Hidden;
    }

    private void Start()
    {
        // The tooltip is looked up first because every TooltipManipulator created below receives
        // this one shared element.
        tooltip = document.rootVisualElement.Q<Tooltip>("tooltip");
        ToolbarButtonsContainer = document.rootVisualElement.Q<VisualElement>("toolbar-buttons-container");
        ToolbarHideContainer = document.rootVisualElement.Q<VisualElement>("toolbar-hide-container");

        #region >>>>>>>>>> HIDE BTN
        HideButton = document.rootVisualElement.Q<Button>("hide-btn");

        // Toggles between collapsed and expanded. For example, when `hide` is false a click runs
        // the else branch, sets `hide` to true and removes the strip, and the next click reverses
        // each of those steps.
        HideButton.RegisterCallback<ClickEvent>((ClickEvent evt) =>
        {
            if (hide)
            {
                // The two glyph strings swap on each toggle so the icon reflects the current
                // state. HideToolbar and ShowToolbar use the same pair.
                HideButton.text = "\uf0d9";

                hide = false;

                ToolbarHideContainer.style.borderRightWidth = 0f;

                ToolbarButtonsContainer.style.display = DisplayStyle.Flex;
            }
            else
            {
                HideButton.text = "\uf0da";

                hide = true;
                
                
                ToolbarHideContainer.style.borderRightWidth = 1f;
                ToolbarButtonsContainer.style.display = DisplayStyle.None;
            }

        });
        #endregion

        #region >>>>>>>>>> ENVIRONMENT BLOCK ( NEW - OPEN - SAVE )
        EnvNewBtn = document.rootVisualElement.Q<Button>("env-new-btn");
        // Each button gets its own manipulator, but all of them share the single tooltip element.
        // The text shown comes from the button's tooltip property, which is set on the next line.
        EnvNewBtn.AddManipulator(new TooltipManipulator(tooltip));
        EnvNewBtn.tooltip = "New Environment";
        EnvNewBtn.RegisterCallback<ClickEvent>((ClickEvent evt) =>
        {
            // ActionManager.Instance is read when the click happens, not when the callback is
            // registered, so the singleton only has to exist by the time the user clicks.
            ActionManager.Instance.EnvironmentAction.New();
        });

        EnvOpenBtn = document.rootVisualElement.Q<Button>("env-open-btn");
        EnvOpenBtn.AddManipulator(new TooltipManipulator(tooltip));
        EnvOpenBtn.tooltip = "Open Environment";
        EnvOpenBtn.RegisterCallback<ClickEvent>((ClickEvent evt) =>
        {
            ActionManager.Instance.EnvironmentAction.Open();
        });

        EnvSaveBtn = document.rootVisualElement.Q<Button>("env-save-btn");
        EnvSaveBtn.AddManipulator(new TooltipManipulator(tooltip));
        EnvSaveBtn.tooltip = "Save Environment";
        EnvSaveBtn.RegisterCallback<ClickEvent>((ClickEvent evt) =>
        {
            // Save asks the open windows to save their changes, then writes the environment file.
            ActionManager.Instance.EnvironmentAction.Save();
        });
        #endregion

        #region >>>>>>>>>> SETUP BLOCK ( SCENE - VIEW - ITEM - CAROUSEL - PERFORMER )
        SetupSceneBtn = document.rootVisualElement.Q<Button>("setup-scene-btn");
        SetupSceneBtn.AddManipulator(new TooltipManipulator(tooltip));
        SetupSceneBtn.tooltip = "Scene Setup";
        SetupSceneBtn.RegisterCallback<ClickEvent>((ClickEvent evt) =>
        {
            // Most setup, chart and options buttons follow this pattern: the window is chosen by
            // the action type argument, and each call passes true.
            ActionManager.Instance.OpenWindow<FitoutSceneEditAction>(true);
        });

        SetupViewBtn = document.rootVisualElement.Q<Button>("setup-view-btn");
        SetupViewBtn.AddManipulator(new TooltipManipulator(tooltip));
        SetupViewBtn.tooltip = "View Setup";
        SetupViewBtn.RegisterCallback<ClickEvent>((ClickEvent evt) =>
        {
            ActionManager.Instance.OpenWindow<FitoutViewEditAction>(true);
        });

        SetupSceneItemBtn = document.rootVisualElement.Q<Button>("setup-scene-item-btn");
        SetupSceneItemBtn.AddManipulator(new TooltipManipulator(tooltip));
        SetupSceneItemBtn.tooltip = "Scene Item Setup";
        SetupSceneItemBtn.RegisterCallback<ClickEvent>((ClickEvent evt) =>
        {
            ActionManager.Instance.OpenWindow<FitoutSceneItemAction>(true);
        });

        SetupCarouselBtn = document.rootVisualElement.Q<Button>("setup-carousel-btn");
        SetupCarouselBtn.AddManipulator(new TooltipManipulator(tooltip));
        SetupCarouselBtn.tooltip = "Carousel Setup";
        SetupCarouselBtn.RegisterCallback<ClickEvent>((ClickEvent evt) =>
        {
            ActionManager.Instance.OpenWindow<FitoutCarouselEditAction>(true);
        });

        SetupCarouselItemBtn = document.rootVisualElement.Q<Button>("setup-carousel-item-btn");
        SetupCarouselItemBtn.AddManipulator(new TooltipManipulator(tooltip));
        SetupCarouselItemBtn.tooltip = "Carousel Item Setup";
        SetupCarouselItemBtn.RegisterCallback<ClickEvent>((ClickEvent evt) =>
        {
            ActionManager.Instance.OpenWindow<FitoutCarouselItemAction>(true);
        });

        SetupPerformerBtn = document.rootVisualElement.Q<Button>("setup-performer-btn");
        SetupPerformerBtn.AddManipulator(new TooltipManipulator(tooltip));
        SetupPerformerBtn.tooltip = "Performer Setup";
        SetupPerformerBtn.RegisterCallback<ClickEvent>((ClickEvent evt) =>
        {
            ActionManager.Instance.OpenWindow<FitoutPerformerAction>(true);
        });
        #endregion

        #region >>>>>>>>>> BOOK BLOCK ( NEW - OPEN - SAVE )
        BookNewBtn = document.rootVisualElement.Q<Button>("book-new-btn");
        BookNewBtn.AddManipulator(new TooltipManipulator(tooltip));
        BookNewBtn.tooltip = "New Book";
        BookNewBtn.RegisterCallback<ClickEvent>((ClickEvent evt) =>
        {
            ActionManager.Instance.BookAction.New();
        });

        BookOpenBtn = document.rootVisualElement.Q<Button>("book-open-btn");
        BookOpenBtn.AddManipulator(new TooltipManipulator(tooltip));
        BookOpenBtn.tooltip = "Open Book";
        BookOpenBtn.RegisterCallback<ClickEvent>((ClickEvent evt) =>
        {
            ActionManager.Instance.BookAction.OpenBook();
        });

        BookSaveBtn = document.rootVisualElement.Q<Button>("book-save-btn");
        BookSaveBtn.AddManipulator(new TooltipManipulator(tooltip));
        BookSaveBtn.tooltip = "Save Book";
        BookSaveBtn.RegisterCallback<ClickEvent>((ClickEvent evt) =>
        {
            ActionManager.Instance.BookAction.Save();
        });
        #endregion

        #region >>>>>>>>>> CHART BLOCK ( ADD - EDIT - CATEGORIES - POINTS )
        ChartAddBtn = document.rootVisualElement.Q<Button>("chart-add-btn");
        ChartAddBtn.AddManipulator(new TooltipManipulator(tooltip));
        ChartAddBtn.tooltip = "Add Chart";
        ChartAddBtn.RegisterCallback<ClickEvent>((ClickEvent evt) =>
        {
            ActionManager.Instance.OpenWindow<ChartAddAction>(true);
        });

        ChartEditBtn = document.rootVisualElement.Q<Button>("chart-edit-btn");
        ChartEditBtn.AddManipulator(new TooltipManipulator(tooltip));
        ChartEditBtn.tooltip = "Edit Chart";
        ChartEditBtn.RegisterCallback<ClickEvent>((ClickEvent evt) =>
        {
            ActionManager.Instance.OpenWindow<ChartEditAction>(true);
        });

        ChartCategoriesBtn = document.rootVisualElement.Q<Button>("chart-categories-btn");
        ChartCategoriesBtn.AddManipulator(new TooltipManipulator(tooltip));
        ChartCategoriesBtn.tooltip = "Chart Categories";
        ChartCategoriesBtn.RegisterCallback<ClickEvent>((ClickEvent evt) =>
        {
            ActionManager.Instance.OpenWindow<ChartCategoriesAction>(true);
        });

        // The queried name is singular ("chart-point-btn") while the field is plural. The
        // document's element name must match this string exactly.
        ChartPointsBtn = document.rootVisualElement.Q<Button>("chart-point-btn");
        ChartPointsBtn.AddManipulator(new TooltipManipulator(tooltip));
        ChartPointsBtn.tooltip = "Chart Point";
        ChartPointsBtn.RegisterCallback<ClickEvent>((ClickEvent evt) =>
        {
            ActionManager.Instance.OpenWindow<ChartPointsAction>(true);
        });
        #endregion 

        #region >>>>>>>>>> TOOLS BLOCK ( TIMELINE - SPLINE - CHROMAKEY )
        ToolsTimelineBtn = document.rootVisualElement.Q<Button>("tools-timeline-btn");
        ToolsTimelineBtn.AddManipulator(new TooltipManipulator(tooltip));
        ToolsTimelineBtn.tooltip = "Timeline";
        ToolsTimelineBtn.RegisterCallback<ClickEvent>((ClickEvent evt) =>
        {
            // Timeline and Spline are the only buttons that call CloseAll before opening. Their
            // flag sets differ in the last two arguments: Timeline passes (true, true, false) and
            // Spline passes (true, false, true).
            ActionManager.Instance.CloseAll(true, true, false);

            ActionManager.Instance.TimeLineAction.Open();
        });

        ToolsSplineBtn = document.rootVisualElement.Q<Button>("tools-spline-btn");
        ToolsSplineBtn.AddManipulator(new TooltipManipulator(tooltip));
        ToolsSplineBtn.tooltip = "Spline";
        ToolsSplineBtn.RegisterCallback<ClickEvent>((ClickEvent evt) =>
        {
            ActionManager.Instance.CloseAll(true, false, true);

            // Spline opens through its own action's Open method, like Timeline, rather than
            // through OpenWindow<T>.
            ActionManager.Instance.SplineAction.Open();
        });

        ToolsChromaKeyBtn = document.rootVisualElement.Q<Button>("tools-chromakey-btn");
        ToolsChromaKeyBtn.AddManipulator(new TooltipManipulator(tooltip));
        ToolsChromaKeyBtn.tooltip = "Chroma Key";
        ToolsChromaKeyBtn.RegisterCallback<ClickEvent>((ClickEvent evt) =>
        {
            ActionManager.Instance.OpenWindow<ChromaKeyAction>(true);
        });
        #endregion 

        #region >>>>>>>>>> OPTIONS BLOCK ( ENVIRONMENT - CHART )
        OptEnvironmentBtn = document.rootVisualElement.Q<Button>("opt-environment-btn");
        OptEnvironmentBtn.AddManipulator(new TooltipManipulator(tooltip));
        OptEnvironmentBtn.tooltip = "Environment Settings";
        OptEnvironmentBtn.RegisterCallback<ClickEvent>((ClickEvent evt) =>
        {
            ActionManager.Instance.OpenWindow<EnvironmentOptionsAction>(true);
        });

        OptChartBtn = document.rootVisualElement.Q<Button>("opt-chart-btn");
        OptChartBtn.AddManipulator(new TooltipManipulator(tooltip));
        OptChartBtn.tooltip = "Chart Settings";
        OptChartBtn.RegisterCallback<ClickEvent>((ClickEvent evt) =>
        {
            ActionManager.Instance.OpenWindow<ChartOptionsAction>(true);
        });
        #endregion

        // The base Start runs only after every element has been looked up and wired.
        base.Start();
    }

    /// <summary>
    /// The bool data given by the base controller is not used.
    /// </summary>
    public override void Initialize(bool data)
    {
        
    }
    #endregion

    #region >>>>>>>>>>>>>>>>>>>> HIDE METHODS
    /// <summary>
    /// This sets the same state as the click callback's collapse branch. That keeps `hide` in step,
    /// so if the user clicks after a call here, the expand branch runs.
    /// </summary>
    public void HideToolbar()
    {
        HideButton.text = "\uf0da";

        // The check leaves `hide` at true if it already was, so calling this twice has the same
        // effect as calling it once.
        if (!hide)
            hide = true;

        ToolbarHideContainer.style.borderRightWidth = 1f;

        ToolbarButtonsContainer.style.display = DisplayStyle.None;
    }

    /// <summary>
    /// This mirrors the click callback's expand branch and resets `hide` to false, so the next
    /// click collapses the strip.
    /// </summary>
    public void ShowToolbar()
    {
        HideButton.text = "\uf0d9";

        if (hide)
            hide = false;

        ToolbarHideContainer.style.borderRightWidth = 0f;

        ToolbarButtonsContainer.style.display = DisplayStyle.Flex;
    }
    #endregion
}
