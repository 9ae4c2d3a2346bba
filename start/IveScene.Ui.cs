// The UI framework part of the player's scene: the toolbar (in the menu bar's document), the About, colour picker,
// dialog, shortcuts, selection and voice command windows, the template document, and the menu groups that the
// menu bar's inspector holds.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;

namespace IveStart
{
    public static partial class Scenes
    {
        static partial void UiWindows(Transform ui, PanelSettings panel)
        {
            // The toolbar shares the menu bar's document, so it shows and hides with the menu bar.
            GameObject menu = ui.Find("MenuBar").gameObject;
            // IVE_Main writes the open project's path in the bar's status label.
            Set(menu.GetComponent<MenuBarController>(), "showStatusLabel", true);
            Set(menu.AddComponent<ToolbarController>(), "document", menu.GetComponent<UIDocument>());

            Window<AboutController>(ui, "UI/About", panel);
            Window<DynamicDialogController>(ui, "UI/Dialog", panel);
            Window<ShortcutsController>(ui, "UI/Shortcuts", panel);
            Window<GenericSelectionWindowController>(ui, "UI/Selection", panel);
            Window<IveSelectionWindowController>(ui, "UI/Selection", panel);
            Window<VoiceCommandController>(ui, "UI/VoiceCommand", panel);

            // The colour selector hides and shows itself; its frame only places it.
            GameObject picker = Go("ColorPickerController", ui);
            UIDocument pickerDoc = Document(picker, "UI/ColorPicker", panel);
            WindowController pickerFrame = picker.AddComponent<WindowController>();
            var pickerController = picker.AddComponent<ColorPickerController>();
            Set(pickerController, "ColorPicker", pickerDoc);
            Set(pickerController, "windowController", pickerFrame);

            // The templates are only cloned from its asset, never shown.
            GameObject templates = Go("Templates", ui);
            templates.SetActive(false);
            Set(ui.GetComponent<UIManager>(), "templateContainerDocument", Document(templates, "UI/Templates", panel));
        }

        /// <summary>The menu bar's groups as its inspector holds them: BaseMenu fills Environment, Tools, Settings and
        /// Help in place; Set Up, Book and Chart open their windows and actions.</summary>
        static Constants.Element[] MenuGroups() => new[]
        {
            Group("Environment"),
            Group("Set Up",
                Entry("Scene", () => ActionManager.Instance.OpenWindow<FitoutSceneEditAction>(true)),
                Entry("View", () => ActionManager.Instance.OpenWindow<FitoutViewEditAction>(true)),
                Entry("Scene Item", () => ActionManager.Instance.OpenWindow<FitoutSceneItemAction>(true)),
                Entry("Carousel", () => ActionManager.Instance.OpenWindow<FitoutCarouselEditAction>(true)),
                Entry("Carousel Item", () => ActionManager.Instance.OpenWindow<FitoutCarouselItemAction>(true)),
                Entry("Performer", () => ActionManager.Instance.OpenWindow<FitoutPerformerAction>(true)),
                Entry("Options", () => ActionManager.Instance.OpenWindow<EnvironmentOptionsAction>(true))),
            Group("Book",
                Entry("New", () => ActionManager.Instance.BookAction.New()),
                Entry("Open", () => ActionManager.Instance.BookAction.OpenBook()),
                Entry("Save", () => ActionManager.Instance.BookAction.Save(), true),
                Entry("Save as", () => ActionManager.Instance.BookAction.SaveAs(), true),
                Entry("Export", () => ActionManager.Instance.BookAction.Export(), true),
                Entry("Close", () => ActionManager.Instance.BookAction.Close(), true)),
            Group("Chart",
                Entry("Add", () => ActionManager.Instance.OpenWindow<ChartAddAction>(true)),
                Entry("Edit", () => ActionManager.Instance.OpenWindow<ChartEditAction>(true)),
                Entry("Categories", () => ActionManager.Instance.OpenWindow<ChartCategoriesAction>(true)),
                Entry("Points", () => ActionManager.Instance.OpenWindow<ChartPointsAction>(true)),
                Entry("Options", () => ActionManager.Instance.OpenWindow<ChartOptionsAction>(true)),
                new Constants.SubElement { id = "Show" }),
            Group("Tools"),
            Group("Settings"),
            Group("Help"),
        };

        static Constants.Element Group(string id, params Constants.SubElement[] entries) =>
            new Constants.Element { id = id, path = "", subElements = entries };

        static Constants.SubElement Entry(string id, System.Action open, bool disabled = false)
        {
            var click = new UnityEvent<Constants.SubElement>();
            click.AddListener(_ => open());
            return new Constants.SubElement { id = id, isDisabled = disabled, eventOnClick = click };
        }
    }
}
