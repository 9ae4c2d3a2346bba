/*
 * Keeps one scene-wide instance that finds the editor action components on its own GameObject and
 * opens, closes and saves them as a group. Start looks each component up with FindComponent, which
 * also puts those flagged as windows in ActionWindows, then closes them all and sets Started.
 * OpenWindow, SaveChanges and CloseAll work only on that list, so the menu bar and environment
 * actions, which are not registered, are never opened, closed or saved through them. Closing a
 * window goes through BaseAction.Close, whose hide event is wired to BaseAction's save prompt.
 */
using System.Collections.Generic;
using UnityEngine;

public class ActionManager : MonoBehaviour
{
    /// <summary>
    /// Filled only by FindComponent with isWindow true, in the order Start looks the components up;
    /// every group operation in this class walks this list.
    /// </summary>
    private readonly List<BaseAction> ActionWindows = new List<BaseAction>();
    public bool ResettingLicense = false;
    // Singleton
    private static ActionManager _instance;
    /// <summary>
    /// Set by the first instance to run Awake; later duplicates destroy their GameObject and leave
    /// this unchanged.
    /// </summary>
    public static ActionManager Instance
    {
        get => _instance;
    }

    /// <summary>
    /// Becomes true only at the end of Start, after every lookup and the initial CloseAll, so
    /// callers can tell whether the action properties are filled yet.
    /// </summary>
    public bool Started { get; protected set; } = false;
    //--------------------------FinestraBook-----------------------------------
    public BookAction BookAction { get; protected set; }
    //--------------------------FinestraEdit SCENA-----------------------------------
    public FitoutSceneEditAction FitoutSceneEditAction { get; protected set; }
    //--------------------------FinestraInsert/Edit ITEM-----------------------------------
    public FitoutSceneItemAction FitoutSceneItemAction { get; protected set; }
    //--------------------------FinestraEdit VIEW-----------------------------------
    public FitoutViewEditAction FitoutViewEditAction { get; protected set; }
    //--------------------------FinestraEdit CAROUSEL-----------------------------------
    public FitoutCarouselEditAction FitoutCarouselEditAction { get; protected set; }
    //--------------------------FinestraInsert CLUSTER-----------------------------------
    public ChartAddAction ChartAddAction { get; protected set; }
    //--------------------------FinestraEdit CLUSTER-----------------------------------
    public ChartEditAction ChartEditAction { get; protected set; }
    //--------------------------FinestraInsert/Edit CLUSTER POINTS-----------------------------------
    public ChartPointsAction ChartPointsAction { get; protected set; }
    //--------------------------FinestraInsert/Edit CLUSTER CATEGORIES-----------------------------------
    public ChartCategoriesAction ChartCategoriesAction { get; protected set; }
    //--------------------------FinestraEdit CLUSTER OPTíONS-----------------------------------
    public ChartOptionsAction ChartOptionsAction { get; protected set; }
    //--------------------------FinestraInsert/Edit ITEM-----------------------------------
    public FitoutCarouselItemAction FitoutCarouselItemAction { get; protected set; }
    //--------------------------FinestraEdit ENVIRONMENT-----------------------------------
    public EnvironmentAction EnvironmentAction { get; protected set; }
    //--------------------------FinestraEdit TIMELINE-----------------------------------
    public TimeLineAction TimeLineAction { get; protected set; }
    //--------------------------FinestraEdit SPLINE-----------------------------------
    public SplineAction SplineAction { get; protected set; }
    //--------------------------FinestraEdit MENUBAR-----------------------------------
    public MenuBarAction MenuBarAction { get; protected set; }
    //--------------------------FinestraSettings ENVIRONMENT-----------------------------------
    public EnvironmentOptionsAction EnvironmentOptionsAction { get; protected set; }
    //--------------------------FinestraInsert/Edit PEROFORMER-----------------------------------
    public FitoutPerformerAction FitoutPerformerAction { get; protected set; }
    //--------------------------FinestraInsert/Edit CHROMAKEY-----------------------------------
    public ChromaKeyAction ChromaKeyAction { get; protected set; }
    //--------------------------FinestraInsert/Edit MISCELLANEOUS-----------------------------------
    public MiscellaneousAction MiscellaneousAction { get; protected set; }
    /// <summary>
    /// Always false here, whatever windows are open.
    /// </summary>
    public bool MouseOver => false;

    /// <summary>
    /// Keeps the first instance and destroys the GameObject of any later one.
    /// </summary>
    private void Awake()
    {
        // Check if instance already exists
        if (_instance != null && _instance != this)
        {
            // If instance already exists and it's not this:
            // then destroy this. This enforces our singleton pattern
            // meaning there can only ever be one instance of this object.
            Destroy(gameObject);
        }
        else
        {
            _instance = this;
        }
    }

    private void Start()
    {
        //--------------------------FinestraEdit MENUBAR-----------------------------------
        MenuBarAction = FindComponent<MenuBarAction>(false);
        //--------------------------FinestraEdit ENVIRONMENT-----------------------------------
        EnvironmentAction = FindComponent<EnvironmentAction>(false);
        //--------------------------FinestraInsert/Edit CHROMAKEY-----------------------------------
        ChromaKeyAction = FindComponent<ChromaKeyAction>(true);
        // Each of these is registered as a window, so OpenWindow can find it by type name and
        // CloseAll and SaveChanges include it.
        BookAction = FindComponent<BookAction>(true);
        FitoutSceneEditAction = FindComponent<FitoutSceneEditAction>(true);
        FitoutSceneItemAction = FindComponent<FitoutSceneItemAction>(true);
        FitoutViewEditAction = FindComponent<FitoutViewEditAction>(true);
        FitoutCarouselEditAction = FindComponent<FitoutCarouselEditAction>(true);
        ChartAddAction = FindComponent<ChartAddAction>(true);
        ChartEditAction = FindComponent<ChartEditAction>(true);
        ChartPointsAction = FindComponent<ChartPointsAction>(true);
        ChartCategoriesAction = FindComponent<ChartCategoriesAction>(true);
        ChartOptionsAction = FindComponent<ChartOptionsAction>(true);
        FitoutCarouselItemAction = FindComponent<FitoutCarouselItemAction>(true);
        TimeLineAction = FindComponent<TimeLineAction>(true);
        SplineAction = FindComponent<SplineAction>(true);
        EnvironmentOptionsAction = FindComponent<EnvironmentOptionsAction>(true);
        FitoutPerformerAction = FindComponent<FitoutPerformerAction>(true);
        MiscellaneousAction = FindComponent<MiscellaneousAction>(true);
        // Runs after every lookup so all registered windows start hidden, with timeline and spline
        // left as they are by CloseAll's defaults.
        CloseAll();
        Started = true;
    }

    /// <summary>
    /// For example, OpenWindow&lt;ChartEditAction&gt;() first closes every registered window except
    /// timeline and spline, then opens the ChartEditAction; with closeAll false the other windows
    /// stay as they are.
    /// </summary>
    public void OpenWindow<T>(bool closeAll = true)
    {
        if (closeAll) CloseAll();
        var window = GetUIWindow(typeof(T).Name);
        // A type that is not in ActionWindows gives null, and the call then does nothing.
        window?.Open();
    }

    private BaseAction GetUIWindow(string name)
    {
        // Matches the exact runtime type name, so a subclass is found only under its own name, and
        // the first match in registration order wins.
        return ActionWindows.Find(x => x.GetType().Name == name);
    }

    public void SaveChanges()
    {
        foreach (var w in ActionWindows)
        {
            // Only open windows are asked; each shows its own prompt when its Changes override
            // reports edits.
            if (w.IsOpen)
                w.SaveQuestion();
        }
    }

    /// <summary>
    /// The defaults leave TimeLineAction and SplineAction open and the tree window untouched;
    /// passing false for a flag includes that window.
    /// </summary>
    public void CloseAll(bool excludeTree = true, bool excludeTimeline = true, bool excludeSpline = true)
    {
        foreach (var w in ActionWindows)
        {
            // Compared by reference against the properties set in Start.
            if ((excludeTimeline && w == TimeLineAction) || (excludeSpline && w == SplineAction))
                continue;
            w.Close();
        }
        // The tree window is hidden only when excludeTree is false.
        if (!excludeTree)
            UIManager.HideWindow<TreeWindowController>();
    }

    protected T FindComponent<T>(bool isWindow = true)
    {
        // Searches only this GameObject, not its children or parent.
        var c = GetComponent<T>();
        // A missing component is reported through Engine.ShowError, and the method still goes on
        // and returns the value it got.
        if (c == null)
            Engine.ShowError($"Could not find {typeof(T).Name} component in ActionManager GameObject");
        // Registered through an as cast to BaseAction.
        if (isWindow)
            ActionWindows.Add(c as BaseAction);
        return c;
    }

    protected T FindController<T>()
    {
        // Searches the parent and all its children, so a controller anywhere under the shared UI
        // parent is found.
        var c = transform.parent.GetComponentInChildren<T>();
        if (c == null)
            Engine.ShowError($"Could not find {typeof(T).Name} component in UI GameObject");
        return c;
    }
}
