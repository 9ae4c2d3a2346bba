/*
 * Keeps one scene-wide UI Toolkit coordinator that finds every IController among its children in
 * Awake, indexes them by concrete type and by Name, and exposes static entry points that forward
 * to that single instance. Showing a window appends its controller to openControllers and
 * renumbers sort levels so the last opened or focused one is drawn topmost; hiding removes it and
 * renumbers again. Placement waits for a one-shot GeometryChangedEvent so resolved sizes are known
 * before a window is centred, offset by percentage, docked to a corner or put beside another
 * window. LateUpdate keeps screenResolution in step with the screen, and positions are computed in
 * panel units by multiplying screen pixels by screenRatio.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;


public class UIManager : MonoBehaviour
{
    [SerializeField] private PanelSettings panelSettings;
    [SerializeField] private MenuBarController menuBarController;
    [SerializeField] private TimelineController timelineController;
    
    /// <summary>
    /// Template document contains all templates could be referenced as component in scene
    /// </summary>
    [SerializeField] private UIDocument templateContainerDocument;
    
    /// <summary>
    /// Lookup by concrete runtime type, filled once in Awake; the generic Show, Hide and
    /// GetController overloads query it with typeof(T), so a base or interface type only matches if
    /// a controller of exactly that type was registered.
    /// </summary>
    private readonly Dictionary<Type, IController> controllers = new();
    /// <summary>
    /// Lookup by each controller's Name, used by the string overloads; with duplicate names the
    /// first registered controller is the one kept.
    /// </summary>
    private readonly Dictionary<string, IController> controllersByName = new();
    /// <summary>
    /// Stacking order of open windows: index 0 is lowest and the last element is topmost, and
    /// UpdateSortLevel gives each entry sort i + 2 so sort 1 is left for the menu bar.
    /// </summary>
    private readonly List<IController> openControllers = new();

    /// <summary>
    /// Single instance set in Awake; every static member below dereferences it, so none of them can
    /// be used before Awake has run.
    /// </summary>
    private static UIManager _instance;
    private Vector2Int referenceResolution => panelSettings.referenceResolution;
    /// <summary>
    /// Current screen size in pixels, refreshed in LateUpdate; it stays at zero until the first
    /// LateUpdate.
    /// </summary>
    private Vector2 screenResolution;
    /// <summary>
    /// Panel units per screen pixel, e.g. reference width 1920 on a 3840 pixel wide screen gives
    /// 0.5; screen coordinates are multiplied by it to get panel-space positions.
    /// </summary>
    private float screenRatio => referenceResolution.x / screenResolution.x;
    /// <summary>
    /// Set when DarkBackgroundController is shown so the next Hide of any controller also hides the
    /// dark background.
    /// </summary>
    private bool isDarkBackgroundVisible;
    /// <summary>
    /// Width in pixels of the edge band that LateUpdate treats as the pointer leaving the window.
    /// </summary>
    readonly int offsetScreen; 

    public event System.Action OnMouseWindowLeave;

    private void Awake()
    {
        // A second UIManager destroys its whole GameObject, so the first instance keeps handling
        // every static call.
        if (_instance != null && _instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        
        _instance = this;
        // Controllers are collected from this object and its children, so a controller outside
        // that hierarchy can never be shown through the manager.
        var components = GetComponentsInChildren<IController>();

        foreach (var component in components)
        {
            // TryAdd keeps the first registration, so a second controller of the same type or name
            // only logs an error and cannot be reached through that key.
            if (!controllers.TryAdd(component.GetType(), component))
            {
                Debug.LogError("Errore durante la registrazione dei controller nello UIManager");
            }

            if (!controllersByName.TryAdd(component.Name, component))
            {
                Debug.LogError("Errore durante la registrazione dei controller nello UIManager");
            }
        }

    }

    /// <summary>
    /// Changes the panel reference resolution from a size preset, repositions open windows and
    /// stores the choice.
    /// </summary>
    public static void PanelResolution(int size) => _instance.panelResolution(size);
    public static Vector2Int GetPanelResolution => _instance.referenceResolution;
    public static float ScreenRatio => _instance.screenRatio;
    
    public static void RegisterMouseLeaveEvent(Action action)
    {
        _instance.OnMouseWindowLeave += action;
    }

    public static void UnRegisterMouseLeaveEvent(Action action)
    {
        _instance.OnMouseWindowLeave -= action;
    }

    public static MenuBarController MenuBarController => _instance.menuBarController;
    
    #region UI Templates
    public static VisualElement GetTemplate(string name) => _instance.GetTemplateFromContainer(name);
    #endregion
    
    #region Dialog

    /// <summary>
    /// Starts a fluent dialog builder; TResponse must be a class with a parameterless constructor
    /// so the builder can create the response object.
    /// </summary>
    public static ITitleSelectionStage<TResponse> CreateDialog<TResponse>() where TResponse : class, IDialogResponse, new() => DialogBuilder<TResponse>.Create();

    #endregion

    #region Show
    
    /// <summary>
    /// String overloads resolve the window by Name, generic ones by type; isDialog also raises the
    /// dark background behind the window.
    /// </summary>
    public static void ShowWindow(string window, bool isDialog = false) { _instance.Show(window, isDialog); }
    
    public static void ShowWindow(string window, float xPercentageOffset, float yPercentageOffset, bool isDialog = false) { _instance.Show(window, xPercentageOffset, yPercentageOffset, isDialog); }
    
    public static void ShowWindow<T>(bool isDialog = false) where T : IController { _instance.Show<T>(isDialog); }
    
    public static void ShowWindow<T>(float xPercentageOffset, float yPercentageOffset, bool isDialog = false) where T : IController { _instance.Show<T>(xPercentageOffset, yPercentageOffset, isDialog); }
    
    public static void ShowWindowBottomRight<T>() where T : IController { _instance.ShowBottomRight<T>(); }
    
    public static void ShowWindowBottomLeft<T>() where T : IController { _instance.ShowBottomLeft<T>(); }

    public static void ShowWindow<T>(T controller, bool isDialog = false) where T : IController { _instance.Show(controller, isDialog: isDialog); }
    
    public static void ShowWindow<T>(T controller, float xPercentageOffset, float yPercentageOffset, bool isDialog = false) where T : IController { _instance.Show(controller, xPercentageOffset, yPercentageOffset, isDialog);}

    public static void ShowBySideWindow(string main, string side, bool isDialog = false) { _instance.ShowBySide(main, side, isDialog); }
    
    public static void ShowBySideWindow<TMain, TSide>(bool isDialog = false) where TMain : IController where TSide : IController { _instance.ShowBySide<TMain, TSide>(isDialog); }
    
    public static void ShowBySideWindow<TMain, TSide>(TMain mainController, TSide sideController, bool isDialog = false) where TMain : IController where TSide : IController { _instance.ShowBySide(mainController, sideController, isDialog); }

    /// <summary>
    /// Initializes a TController with data, shows it and places it beside mainController, returning
    /// the controller for further use.
    /// </summary>
    public static TController ShowAndInitializeBySideWindow<TController, TData>(IController mainController, TData data = default, bool isDialog = false) where TController : UIBaseController<TData> where TData : new() => _instance.ShowAndInitializeBySide<TController, TData>(mainController, data, isDialog);
    
    public static TController ShowAndInitializeWindow<TController, TData>(TData data = default, bool isDialog = false) where TController : UIBaseController<TData> where TData : new() => _instance.ShowAndInitialize<TController, TData>(data, isDialog: isDialog);
    #endregion
    
    #region Hide
    public static void HideWindow(string window) => _instance.Hide(window);
    public static void HideWindow<T>() where T : IController => _instance.Hide<T>();
    public static void HideWindow<T>(T controller) where T : IController => _instance.Hide(controller);
    #endregion
    
    /// <summary>
    /// Get controller from generics controller
    /// </summary>
    public static T GetWindowController<T>() => _instance.GetController<T>();

    /// <summary>
    /// Get Open controller from generics controller, with a fallback controller
    /// </summary>
    public static T GetOpenWindowController<T, U>() => _instance.GetOpenController<T, U>();
    
    #region View Priority
    public static void BringMenuOnTop() => _instance.BringMenuBarOnTop();
    
    public static T BringOnTop<T>() where T : IController => _instance.BringWindowOnTop<T>();

    public static T BringOnTop<T>(T controller) where T : IController => _instance.BringWindowOnTop(controller);
    #endregion
    
    public static void ResetMouseOver() => _instance.resetMouseOver();
    /// <summary>
    /// Computes the same ratio as ScreenRatio directly from panelSettings and screenResolution.
    /// </summary>
    public static float GetScreenRatio() => _instance.panelSettings.referenceResolution.x / _instance.screenResolution.x;

    #region TextConversions
    
    /// <summary>
    /// Convert text value to Float number
    /// </summary>
    /// <param name="accuracy"> Digits dopo la virgola </param>
    public static float TextToFloat(string text, int accuracy = 2) => _instance.textToFloat(text, accuracy);

    public static int TextToInt(string text) => _instance.textToInt(text);
    
    #endregion

    #region UI internals

    private VisualElement GetTemplateFromContainer(string name)
    {
        // The whole template document is cloned on each call and then queried, so each call
        // returns a fresh copy; the name gets the "UXML_" prefix unless it already contains that
        // text anywhere, e.g. "Button" looks up "UXML_Button".
        VisualElement cloneNode = templateContainerDocument.visualTreeAsset.CloneTree().Q<VisualElement>(name.IndexOf("UXML_") >= 0 ? name : "UXML_" + name);
        if (cloneNode == null)
        {
            Debug.LogError("Template con nome " + name + " non trovato");
        }
        
        return cloneNode;
    }

    /// <summary>
    /// Bring Menu Bar on top of the hierarchy, under all controller
    /// </summary>
    private void BringMenuBarOnTop()
    {
        // Window sorts run from 2 to Count + 1, so Count + 2 puts the menu bar above all of them;
        // with no window open it returns to 1.
        menuBarController.SetSort(openControllers.Count == 0 ? 1 : openControllers.Count + 2);
    }

    private T BringWindowOnTop<T>() where T : IController => BringWindowOnTop(GetController<T>());

    /// <summary>
    /// Moves an already open controller to the end of openControllers so it gets the highest sort;
    /// a controller that is not in the list is returned without changing any order.
    /// </summary>
    private T BringWindowOnTop<T>(T controller) where T : IController
    {
        // Remove fails for a closed window, and returning here keeps BringOnTop from adding
        // windows that were never shown.
        if (!openControllers.Remove(controller))
            return controller;
        
        openControllers.Add(controller);
        
        // Resetting the menu bar to 1 puts it back below every window, which starts at sort 2.
        menuBarController.SetSort(1);
        UpdateSortLevel();
        
        return controller;
    }

    /// <summary>
    /// Sort equals list index plus 2, e.g. three open windows get 2, 3 and 4 with the last one on
    /// top.
    /// </summary>
    private void UpdateSortLevel()
    {
        for (int i = 0; i < openControllers.Count; i++)
        {
            openControllers[i].SetSort(i + 2);
        }
    }

    private void ShowBySide(string main, string side, bool isDialog = false)
    {
        // Both lookups run even if the first fails, so the error log covers either name; a missing
        // controller is still passed on as null.
        bool cond = !controllersByName.TryGetValue(main, out IController mainController);
        cond |= !controllersByName.TryGetValue(side, out IController sideController);

        if (cond)
        {
            Debug.LogError("Uno o piu' controller non sono stati trovati -> " + main + ", " + side);
        }

        ShowBySide(mainController, sideController, isDialog);
    }

    private void ShowBySide<TMain, TSide>(bool isDialog = false) where TMain: IController where TSide: IController
    {
        bool cond = !controllers.TryGetValue(typeof(TMain), out IController mainController);
        cond |= !controllers.TryGetValue(typeof(TSide), out IController sideController);

        if (cond)
        {
            Debug.LogError("Uno o piu' controller non sono stati trovati -> TMain, TSide");
        }

        ShowBySide(mainController, sideController, isDialog);
    }
    
    /// <summary>
    /// The side window is shown first so its geometry exists before SetSideWindowPosition measures
    /// it against the main window.
    /// </summary>
    private void ShowBySide<TMain, TSide>(TMain mainController, TSide sideController, bool isDialog = false) where TMain : IController where TSide : IController
    {
        Show(sideController, isDialog: isDialog);

        SetSideWindowPosition(mainController, sideController);
    }

    /// <summary>
    /// Central show path used by all other overloads; HasCenterPosition false leaves positioning to
    /// the caller, which registers its own geometry callback.
    /// </summary>
    private void Show<T>(T controller, bool HasCenterPosition = true, bool isDialog = false) where T : IController
    {
        if (controller == null)
        {
            return;
        }
        
        // Se e' gia aperta ed ha la casistica di esser chiusa non la apriamo
        if (controller.WindowController && controller.WindowController.CloseWindowController && !controller.WindowController.CloseWindowController.IsWindowHide)
        {
            // Returning here also skips the openControllers add below, so a window with a close
            // controller is never listed twice; windows without a close controller have no such
            // guard.
            return;
        }

        // The dark background is shown before the dialog so it enters the stack first and the
        // dialog ends up above it.
        if (isDialog && controller is not DarkBackgroundController && controllers.TryGetValue(typeof(DarkBackgroundController), out IController darkBackground))
        {
            Show(darkBackground);
        }
        
        controller.Show();
        // The controller is appended and then BringWindowOnTop removes and re-appends it, which
        // also renumbers every sort level.
        openControllers.Add(controller);
        
        BringWindowOnTop(controller);
        
        if (controller is DarkBackgroundController)
        {
            isDarkBackgroundVisible = true;
        }

        // The color picker is centred straight away instead of waiting for a geometry change, and
        // it also skips the HasCenterPosition check.
        if (controller is ColorPickerController)
        {
            CenterWindow(controller);
            return;
        }
        
        if (!HasCenterPosition)
        {
            return;
        }

        // Centring needs the resolved layout size, so it runs on the next geometry change rather
        // than now.
        controller.WindowController?.EntireWindow?.RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);

        return;

        // One-shot handler: it removes itself after the first call so later layout changes, such
        // as dragging or resizing, do not re-centre the window.
        void OnGeometryChanged(GeometryChangedEvent evt)
        {
            CenterWindow(controller);
            controller.WindowController?.EntireWindow?.UnregisterCallback<GeometryChangedEvent>(OnGeometryChanged);
        }
    }

    private void Show<T>(T controller, float xPercertageOffset, float yPercertageOffset, bool isDialog = false) where T : IController
    {
        // Apertura in maniera standard, alle coordinate 0, 0, per poter prendere le dimensioni corrette del entire window
        Show(controller, false, isDialog);
        
        // Registered after the base Show call, which opened the window without centring, so only
        // this percentage placement runs when the size is known.
        controller.WindowController.EntireWindow.RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);

        return;

        // Viene scatenato quando vengono calcolate le dimensioni della window utilizzando il controller passato
        void OnGeometryChanged(GeometryChangedEvent evt)
        {
            // The offsets are captured by this local function and applied once, then the handler
            // removes itself.
            SetRelativeWindowPosition(xPercertageOffset, yPercertageOffset, controller);
            controller.WindowController.EntireWindow.UnregisterCallback<GeometryChangedEvent>(OnGeometryChanged);
        }
    }

    private void Show(string window, bool isDialog = false)
    {
        if (!controllersByName.TryGetValue(window, out IController controller))
        {
            Debug.LogError("Non e' stato trovato il controller specificato");
        }

        // A name that is not found still reaches Show with null, which returns without doing
        // anything.
        Show(controller, isDialog: isDialog);
    }

    private void Show(string window, float xPercertageOffset, float yPercertageOffset, bool isDialog = false)
    {
        if (!controllersByName.TryGetValue(window, out IController controller))
        {
            Debug.LogError("Non e' stato trovato il controller specificato");
        }

        Show(controller, xPercertageOffset, yPercertageOffset, isDialog);
    }

    private void Show<T>(bool isDialog = false) where T : IController
    {
        if (!controllers.TryGetValue(typeof(T), out IController controller))
        {
            Debug.LogError("Non e' stato trovato il controller specificato");
        }
        
        Show(controller, isDialog: isDialog);
    }
    
    private void ShowBottomRight<T>() where T : IController
    {
        if (!controllers.TryGetValue(typeof(T), out IController controller))
        {
            Debug.LogError("Non e' stato trovato il controller specificato");
        }
        
        // Shown without centring; the geometry handler then docks the window to the corner.
        Show(controller, false);
        VisualElement window = controller.WindowController.EntireWindow;
        window.RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);

        return;

        void OnGeometryChanged(GeometryChangedEvent evt)
        {
            // Right and bottom edges in panel units minus the resolved window size, e.g. a
            // 1920x1080 screen at ratio 1 with a 400x300 window puts it at (1520, 780).
            window.transform.position = new Vector3(screenResolution.x * screenRatio - window.resolvedStyle.width , screenResolution.y * screenRatio - window.resolvedStyle.height);
            window.UnregisterCallback<GeometryChangedEvent>(OnGeometryChanged);
        }
    }

    
    private void ShowBottomLeft<T>() where T : IController
    {
        if (!controllers.TryGetValue(typeof(T), out IController controller))
        {
            Debug.LogError("Non e' stato trovato il controller specificato");
        }
        
        Show(controller, false);
        VisualElement window = controller.WindowController.EntireWindow;
        window.RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);

        return;

        void OnGeometryChanged(GeometryChangedEvent evt)
        {
            // x stays 0 so the window sits on the left edge, and y is the screen height in panel
            // units minus its height.
            window.transform.position = new Vector3(0 , screenResolution.y * screenRatio - window.resolvedStyle.height);
            window.UnregisterCallback<GeometryChangedEvent>(OnGeometryChanged);
        }
    }
    
    private void Show<T>(float xPercertageOffset, float yPercertageOffset, bool isDialog = false) where T : IController
    {
        if (!controllers.TryGetValue(typeof(T), out IController controller))
        {
            Debug.LogError("Non e' stato trovato il controller specificato");
        }
        
        Show(controller, xPercertageOffset, yPercertageOffset, isDialog);
    }

    private TController ShowAndInitialize<TController, TData>(TData data, bool HasCenterPosition = true, bool isDialog = false) where TController : UIBaseController<TData> where TData : new()
    {
        // Ottenimento della finestra
        TController controller = GetController<TController>();
        // Initialize runs before Show so the data is already applied when the window appears; a
        // missing controller skips both and null is returned.
        controller?.Initialize(data);
        
        Show(controller, HasCenterPosition, isDialog);

        return controller;
    }
    
    private TController ShowAndInitialize<TController, TData>(TData data, float xPercertageOffset, float yPercertageOffset, bool isDialog = false) where TController : UIBaseController<TData> where TData : new()
    {
        // Ottenimento della finestra
        TController controller = ShowAndInitialize<TController, TData>(data, false, isDialog);
        // The base call passed HasCenterPosition false, so this handler is the only placement that
        // runs when the geometry resolves.
        controller.WindowController.EntireWindow.RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);

        return controller;

        // Viene scatenato quando vengono calcolate le dimensioni della window utilizzando il controller passato
        void OnGeometryChanged(GeometryChangedEvent evt)
        {
            SetRelativeWindowPosition(xPercertageOffset, yPercertageOffset, controller);
            controller.WindowController.EntireWindow.UnregisterCallback<GeometryChangedEvent>(OnGeometryChanged);
        }
    }

    private TController ShowAndInitializeBySide<TController, TData>(IController mainController, TData data, bool isDialog = false) where TController :  UIBaseController<TData> where TData : new()
    {
        // Shown with default centring, then repositioned next to mainController by
        // SetSideWindowPosition.
        TController sideController = ShowAndInitialize<TController, TData>(data, isDialog: isDialog);
        
        SetSideWindowPosition(mainController, sideController);

        return sideController;
    }

    /// <summary>
    /// Besides the given controller, this also hides the dark background whenever it is visible, so
    /// closing any window closes an open dialog backdrop.
    /// </summary>
    private void Hide<T>(T controller) where T : IController
    {
        if (controller == null)
        {
            return;
        }

        if (isDarkBackgroundVisible && controllers.TryGetValue(typeof(DarkBackgroundController), out IController darkBackground))
        {
            darkBackground.Hide();
            openControllers.Remove(darkBackground);
            isDarkBackgroundVisible = false;
        }
        
        //Se e' gia nascosta e ha la casistica di essere chiusa non la nascondiamo
        // (a window closed by its own X arrives here already hidden: it still leaves the open list)
        if (controller.WindowController && controller.WindowController.CloseWindowController && controller.WindowController.CloseWindowController.IsWindowHide)
        {
            // A window already hidden through its close controller still leaves the open list and
            // the sort levels are renumbered.
            openControllers.Remove(controller);
            UpdateSortLevel();
            return;
        }
        
        // Hide is called before removal and renumbering, so the remaining windows keep their
        // relative order with consecutive sorts from 2.
        controller.Hide();
        openControllers.Remove(controller);
        UpdateSortLevel();
    }

    private void Hide(string window)
    {
        if (!controllersByName.TryGetValue(window, out IController controller))
        {
            Debug.LogError("Non e' stato trovato il controller specificato");
        }
        
        Hide(controller);
    }

    private void Hide<T>() where T : IController
    {
        if (!controllers.TryGetValue(typeof(T), out IController controller))
        {
            Debug.LogError("Non e' stato trovato il controller specificato");
        }
        
        Hide(controller);
    }

    private T GetController<T>()
    {
        if (!controllers.TryGetValue(typeof(T), out IController controller))
        {
            Debug.LogError("Non e' stato trovato il controller specificato");
        }

        // A type that is not registered logs an error and returns the cast of null, i.e. null for
        // reference types.
        return (T)controller;
    }

    private T GetOpenController<T, U>()
    {
        // T is returned only if its window has a close controller that reports it is not hidden.
        if (controllers.TryGetValue(typeof(T), out IController controller) && controller.WindowController && controller.WindowController.CloseWindowController && !controller.WindowController.CloseWindowController.IsWindowHide)
        {
            return (T)controller;
        }
        // Otherwise the controller registered under U is returned whatever its hidden state, cast
        // to T, so U's controller has to be assignable to T.
        if (controllers.TryGetValue(typeof(U), out controller) && controller.WindowController && controller.WindowController.CloseWindowController)
        {
            var t = controller.WindowController.CloseWindowController.IsWindowHide;
            return (T)controller;
        }

        return (T)controller;
    }

    private void SetSideWindowPosition<TMain, TSide>(TMain mainController, TSide sideController) where TMain : IController where TSide : IController
    {
        // Controllers without a window controller are shown but not positioned.
        if (mainController.WindowController == null || sideController.WindowController == null)
        {
            return;
        }

        VisualElement mainWindow = mainController.WindowController.EntireWindow;
        VisualElement sideWindow = sideController.WindowController.EntireWindow;

        // As in Show, the color picker is placed immediately instead of on the next geometry
        // change.
        if (sideController is ColorPickerController)
        {
            ChangeWindowPosition();
            return;
        }
        
        sideWindow.RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);
        
        return;

        // Viene scatenato quando vengono calcolate le dimensioni della window che deve apparire a fianco
        void OnGeometryChanged(GeometryChangedEvent evt)
        {
            ChangeWindowPosition();
            sideWindow.UnregisterCallback<GeometryChangedEvent>(OnGeometryChanged);
        }
        
        // Centres the side window when it fits neither to the left nor to the right of the main
        // window; otherwise it goes on the side opposite the half of the screen holding the main
        // window's centre.
        void ChangeWindowPosition()
        {
            // Gap in panel units kept between the two windows and subtracted from the free space
            // on each side.
            const int offset = 10;
            
            //Controlla se la window secondaria e' piu grande di mainController.x - offset
            if (sideWindow.resolvedStyle.width > (mainWindow.transform.position.x - offset) && 
                //E anche piu grande della differenza tra la posizione massima della main window + il suo spazio - offset
                sideWindow.resolvedStyle.width > (screenResolution.x * screenRatio - mainWindow.transform.position.x - mainWindow.layout.width - offset))
            {
                //In quel caso centra la Window
                CenterWindow(sideController);
            }
            else
            {
                // Example at ratio 1 on a 1920 wide screen: main at x 1200, width 400 has its
                // centre at 1400, which is at least 960, so the side window goes to 1200 minus its
                // width minus 10, level with the main window's top.
                sideWindow.transform.position = (mainWindow.transform.position.x + mainWindow.layout.width / 2) >= ((screenResolution.x / 2) * screenRatio) ?
                    new Vector3(mainWindow.transform.position.x - sideWindow.resolvedStyle.width - offset, mainWindow.transform.position.y) :
                    new Vector3(mainWindow.transform.position.x + mainWindow.layout.width + offset, mainWindow.transform.position.y);
            }
        }
    }
        
    private void CenterWindow<T>(T controller) where T : IController
    {
        VisualElement window = controller.WindowController.EntireWindow;
        // Screen centre in panel units minus the layout centre, e.g. 1920x1080 at ratio 1 with a
        // 400x300 layout at the origin gives (760, 390).
        window.transform.position = new Vector3(screenResolution.x * screenRatio / 2 - window.layout.center.x, screenResolution.y * screenRatio / 2 - window.layout.center.y);
    }
    
    private void SetRelativeWindowPosition<T>(float xPercentage, float yPercentage, T controller) where T : IController
    {
        // Percentages outside 0 to 100 centre the window.
        if (xPercentage > 100 || xPercentage < 0 || yPercentage < 0 || yPercentage > 100)
        {
            CenterWindow(controller);
            return;
        }

        // Percentages are measured against the screen in panel units, then clamped so the window
        // stays below the menu bar and inside the right and bottom limits.
        VisualElement window = controller.WindowController.EntireWindow;
        int offset = 5;
        // Menu bar height as a percentage of reference height, used as the smallest allowed y.
        float minY = menuBarController.MenuBarHeight / referenceResolution.y * 100;
        // The lowest y still leaves the window's draggable zone on screen, as a percentage of
        // reference height.
        var maxY = (referenceResolution.y - controller.WindowController.DraggableController.DraggableZone) / referenceResolution.y * 100;
        // Largest x that keeps the whole width on screen, e.g. width 480 in a 1920 reference gives
        // (1920 - 480) / 1920 * 100 = 75, so a request of 90 becomes 75.
        var maxX = (referenceResolution.x - window.resolvedStyle.width) / referenceResolution.x * 100;
        xPercentage = Math.Min(xPercentage, maxX);
        yPercentage = Math.Clamp(yPercentage, minY, maxY);

        // y is pushed down 5 units when it was clamped exactly to the menu bar limit and up 5
        // units otherwise.
        window.transform.position = new Vector3(screenResolution.x * screenRatio * (xPercentage/100), screenResolution.y * screenRatio * (yPercentage / 100) + (yPercentage == minY ? offset : -offset));
    }
    
    #region Mouse Leave Area

    /// <summary>
    /// Every registered controller is reset, open or not.
    /// </summary>
    private void resetMouseOver()
    {
        foreach (KeyValuePair<Type, IController> controller in controllers)
        {
            controller.Value.ResetMouseOver();
        }
    }
    #endregion
    
    void panelResolution (int size)
    {
        Vector2Int res = new Vector2Int();
        // Presets 1 to 5 step down from 2880x1620 to 1920x1080; any other value leaves res as its
        // default-constructed vector.
        switch (size)
        {
            case 1:
                res = new Vector2Int(2880, 1620);
                break;
            case 2:
                res = new Vector2Int(2640, 1485);
                break;
            case 3:
                res = new Vector2Int(2400, 1350);
                break;
            case 4:
                res = new Vector2Int(2160, 1225);
                break;
            case 5:
                res = new Vector2Int(1920, 1080);
                break;
        }

        // screenRatio reads the new reference width, so the menu bar height and the clamping below
        // already use the updated ratio.
        panelSettings.referenceResolution = res;
        LogoController.Instance.PanelResolution(res);
        float menuBarHeight = 72f * screenRatio;
        
        // Check openControllers position if out off screen
        for (int i = 0; i < openControllers.Count; i++)
        {
            // Windows that would overflow the new panel size are pulled back: the right edge is
            // clamped to the screen width in panel units, and y is clamped using the menu bar
            // height.
            var controller = openControllers[i].WindowController;
            
            if (controller)
            {
                if (controller.Position.x + controller.Size.x > ((screenRatio * Screen.width)))
                {
                    controller.Position = new Vector2((screenRatio * Screen.width) - controller.Size.x, controller.Position.y);
                }

                if (controller.Position.y - menuBarHeight > (screenRatio * Screen.height))
                {
                    controller.Position = new Vector2(controller.Position.x, (screenRatio * Screen.height) - menuBarHeight);
                }
            }
        }

        // The chosen preset is stored and written out so it is available after a restart.
        IVE_Main.MiscellaneousData.UI_Size = size;
        IVE_Main.MiscellaneousData.Write();
    }

    float textToFloat(string text, int accuracy = 2)
    {
        char point = '.';
        // Only digits and '.' are kept, so signs, commas and letters are dropped, e.g. "-1a2.5"
        // becomes "12.5".
        string convert = new string(text.Where(c => char.IsDigit(c) || c == point).ToArray());
        if (convert.Count(c => c == point) > 1)
        {
            // The string is cut at the second point, e.g. "12.3.45" becomes "12.3".
            var i = convert.IndexOf(point, convert.IndexOf(point) + 1);
            convert = convert.Substring(0, i);
        }

        if (float.TryParse(convert, NumberStyles.Float, CultureInfo.InvariantCulture, out float conFloat))
        {
            // Rounds to accuracy decimals, e.g. 1.2345 with accuracy 2 becomes round(123.45) / 100
            // = 1.23.
            conFloat = Mathf.Round(conFloat * Mathf.Pow(10f, accuracy)) / Mathf.Pow(10f, accuracy);
        }
        else
        {
            // Text with no parsable number, such as "" or ".", yields 0.
            conFloat = 0;
        }

        return conFloat;
    }

    int textToInt(string text)
    {
        // Non-digit characters are removed before parsing, so "-12a3" gives 123; an empty result
        // or a value too large for int gives 0.
        if (!int.TryParse(new string(text.Where(char.IsDigit).ToArray()), out int result))
        {
            result = 0;
        }

        return result;
    }
    #endregion
    
    /// <summary>
    /// Se la finestra cambia, di conseguenza va aggiornata la risoluzione dello schermo.
    /// </summary>
    private void LateUpdate()
    {
        // Keeping this in step each frame lets screenRatio and the placement code follow window
        // resizes.
        if (screenResolution.x != Screen.width)
        {
            screenResolution.x = Screen.width;
        }
        
        if (screenResolution.y != Screen.height)
        {
            screenResolution.y = Screen.height;
        }

        // Verifica se la finestra perde il focus
        if (Input.mousePosition.x <= offsetScreen || Input.mousePosition.x >= Screen.width - offsetScreen ||
            Input.mousePosition.y <= offsetScreen || Input.mousePosition.y >= Screen.height - offsetScreen)
        {
            // Subscribers are invoked on every frame the pointer stays at or beyond the edge band,
            // not just once when it enters it.
            OnMouseWindowLeave?.Invoke();
        }
    }
}
