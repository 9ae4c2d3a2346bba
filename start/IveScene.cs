// The player's scene (`ive`, loaded by the licence gate as IVE_PLAYER_2): what IVE_Main, Engine and the UI look up.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UIElements;

namespace IveStart
{
    public static partial class Scenes
    {
        private static void Ive()
        {
            // Engine first: SettingManager's Start must run before IVE_Main's (its script execution order).
            GameObject canvas = Go("Canvas");
            canvas.AddComponent<Canvas>();
            GameObject engine = Go("Engine", canvas.transform);
            engine.AddComponent<Text>();
            engine.AddComponent<SettingManager>();
            engine.AddComponent<WindowManager>();
            engine.AddComponent<KeyboardMouseManager>();
            engine.AddComponent<SettingGUI>();

            GameObject camera = Go("Main Camera", null, "MainCamera");
            camera.AddComponent<Camera>();

            GameObject environment = Go("Environment");
            Go("Sphere", Go("SplineObjects", environment.transform).transform);
            Go("EventSystem").AddComponent<EventSystem>();

            // The UI: UIManager with the menu bar and its windows as children.
            var panel = ScriptableObject.CreateInstance<PanelSettings>();
            panel.referenceResolution = new Vector2Int(1920, 1080);
            // ActionManager and UI are siblings: the actions find the menu bar through their parent.
            GameObject front = Go("Interface");
            GameObject ui = Go("UI", front.transform);
            GameObject menu = Go("MenuBar", ui.transform);
            UIDocument menuDoc = Document(menu, "UI/MenuBar", panel);
            MenuBarController menuBar = menu.AddComponent<MenuBarController>();
            Set(menuBar, "document", menuDoc);
            Set(menuBar, "BaseMenuButtonsInspector", MenuGroups());
            Set(menuBar, "SubElements_Inspector", new Constants.Element[0]);
            Window<MessageController>(ui.transform, "UI/Message", panel);
            GameObject dark = Go("DarkBackground", ui.transform);
            var darkController = dark.AddComponent<DarkBackgroundController>();
            Set(darkController, "document", Document(dark, "UI/DarkBackground", panel));
            Set(darkController, "windowController", dark.AddComponent<WindowController>());
            // The logo goes to the second display through a panel of its own.
            GameObject logo = Go("Logo", ui.transform);
            UIDocument logoDoc = Document(logo, "UI/Logo", ScriptableObject.CreateInstance<PanelSettings>());
            logo.AddComponent<LogoController>().Document = logoDoc;
            UIManager uiManager = ui.AddComponent<UIManager>();
            Set(uiManager, "panelSettings", panel);
            Set(uiManager, "menuBarController", menuBar);

            Prefabs();

            // Each part of the player adds its windows (and the prefabs it registers) in a file of its own.
            UiWindows(ui.transform, panel);
            ChartWindows(ui.transform, panel);
            TimelineWindows(ui.transform, panel);
            FitoutWindows(ui.transform, panel);

            GameObject actions = Go("ActionManager", front.transform);
            actions.AddComponent<ActionManager>();
            foreach (System.Type action in new[] {
                typeof(MenuBarAction), typeof(EnvironmentAction), typeof(ChromaKeyAction), typeof(BookAction),
                typeof(FitoutSceneEditAction), typeof(FitoutSceneItemAction), typeof(FitoutViewEditAction),
                typeof(FitoutCarouselEditAction), typeof(ChartAddAction), typeof(ChartEditAction), typeof(ChartPointsAction),
                typeof(ChartCategoriesAction), typeof(ChartOptionsAction), typeof(FitoutCarouselItemAction),
                typeof(TimeLineAction), typeof(SplineAction), typeof(EnvironmentOptionsAction), typeof(FitoutPerformerAction),
                typeof(MiscellaneousAction) })
                actions.AddComponent(action);

            GameObject main = Go("IVE_Main", null, "GameController");
            main.AddComponent<BookUtils>();
            main.AddComponent<IVE_Loader>();
            main.AddComponent<IVE_MainChart>();
            GameObject stats = Go("Stats", main.transform);
            stats.AddComponent<UpdateStats>();
            stats.AddComponent<ForceRenderRate>();
            DeskObjects(main, engine);
        }

        // Implemented in the files of each part (a part that has none yet adds nothing).
        static partial void UiWindows(Transform ui, PanelSettings panel);
        static partial void ChartWindows(Transform ui, PanelSettings panel);
        static partial void TimelineWindows(Transform ui, PanelSettings panel);
        static partial void FitoutWindows(Transform ui, PanelSettings panel);
        static partial void DeskObjects(GameObject main, GameObject engine);
    }
}
