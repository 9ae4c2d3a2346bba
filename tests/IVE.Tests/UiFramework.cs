/*
 * These tests drive the `ive` scene's UI through helpers that click, type and read across every UI
 * system, running a frame after each click so controllers react before the assertions. Each test
 * starts the scene through Ive. It then opens windows from menus, toolbar buttons or UIManager
 * directly, and checks sort orders, hidden flags, element display styles, written files and
 * captured console or log output. State is shared through scene singletons such as ActionManager,
 * IVE_GestureGreenBox, LogoController and Camera.main. Prompts answers must be queued before the
 * click that raises the prompt.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using UnityStandIn;
using Xunit;

namespace IVE.Tests
{
    /// <summary>UI framework: the window registry, the menu bar and toolbar, window chrome, the generic dialog, the
    /// pickers, the About window and the logo overlay, driven from the `ive` scene.</summary>
    public class UiFramework : StageTest
    {
        /// <summary>
        /// Any stops at the first UI system that handles the name, so one click reaches at most one
        /// system. The frame still runs when nothing matched, and the result tells whether any
        /// system took the click.
        /// </summary>
        static bool Click(string name) { bool ok = UISystems.All.Any(u => u.Click(name)); Runtime.Frame(); return ok; }
        /// <summary>
        /// Each step must be accepted before the next is tried, and a failure names the step that
        /// no system took. Since Click searches all systems, a path may also include tab or button
        /// names, not just menu entries.
        /// </summary>
        static void Menu(params string[] path) { foreach (var p in path) Assert.True(Click(p), p); }
        /// <summary>
        /// Every system's dump goes into one string, so tests check for substrings rather than
        /// exact layout.
        /// </summary>
        static string Shown() { var w = new StringWriter(); foreach (var u in UISystems.All) u.Show(w); return w.ToString(); }
        static T Window<T>() => UIManager.GetWindowController<T>();
        /// <summary>
        /// A window counts as open only while its close controller does not report it hidden.
        /// </summary>
        static bool Open<T>() where T : IController => !Window<T>().WindowController.CloseWindowController.IsWindowHide;
        /// <summary>
        /// The UIDocument sortingOrder serves as the stacking rank: a higher value is drawn in
        /// front.
        /// </summary>
        static float Sort<T>() where T : IController => Window<T>().WindowController.GetComponent<UIDocument>().sortingOrder;

        /// <summary>
        /// Every test calls this first so the scene and menu bar exist before any click; the
        /// assertion fails fast if the bar did not come up.
        /// </summary>
        static void Ive()
        {
            Start("ive", 60);
            Assert.True(UIManager.MenuBarController.Visible);
        }

        [Fact]
        public void WindowsStackAndAWindowClosedByItsXReopensOnTop()
        {
            Ive();
            UIManager.ShowWindow<AboutController>();
            UIManager.ShowWindow<ShortcutsController>();
            Runtime.Frame();
            // (The Player window, shown at start, stands at 2.)
            Assert.Equal((3f, 4f), (Sort<AboutController>(), Sort<ShortcutsController>()));
            Assert.NotEqual(Vector2.zero, Window<AboutController>().WindowController.Position);
            UIManager.BringOnTop<AboutController>();
            // Bringing About to the front swaps the two ranks to 4 and 3 instead of raising About
            // to 5, so the ranks stay compact.
            Assert.Equal((4f, 3f), (Sort<AboutController>(), Sort<ShortcutsController>()));
            Click("CloseButton"); // the front window's X
            Assert.False(Open<AboutController>());
            // Closing the front window leaves the other window's rank at 3.
            Assert.Equal(3f, Sort<ShortcutsController>());
            UIManager.ShowWindow<AboutController>();
            // Reopening About puts it back at 4, above Shortcuts.
            Assert.Equal(4f, Sort<AboutController>());
        }

        [Fact]
        public void UiSizeSetsThePanelAndWritesMiscellaneousJson()
        {
            Ive();
            Menu("Settings", "User Interface", "Size", "2");
            // Size 2 must yield a panel resolution of 2640 by 1485, and the choice must be saved
            // under UI_Size in Miscellaneous.json.
            Assert.Equal(new Vector2Int(2640, 1485), UIManager.GetPanelResolution);
            Assert.Contains("\"UI_Size\":2", File.ReadAllText("Miscellaneous.json"));
        }

        [Fact]
        public void MenuEntriesReachTheirWindowsAndActions()
        {
            Ive();
            // The Environment menu's sub-entries must appear in exactly this order.
            Assert.Equal(new[] { "Open", "Recent", "Save", "Save As", "Export", "Exit" }, UIManager.MenuBarController.BaseMenuButtons.Find(b => b.id == "Environment").subElements.Select(s => s.id));
            Menu("Settings", "Shortcuts");
            Assert.True(Open<ShortcutsController>());
            Assert.Contains("Next scene", Shown());
            Menu("Settings", "Voice Command List");
            Assert.True(Open<VoiceCommandController>());
            Menu("Settings", "Miscellaneous");
            Assert.True(Open<MiscellaneousController>());
            Menu("Settings", "Frame Rate", "PAL HD: 25");
            Assert.Equal(25f, IVE_Main.ForceRenderRate.Rate);
            Menu("Tools", "Flip Swipe Gesture");
            Assert.True(IVE_GestureGreenBox.Instance.FlipSwipeLR);
            // The second toggle must turn the flag off after the rebuild, which shows the rebuilt
            // bar still tracks the current state.
            BaseMenu.DisableBookVoice(); // rebuilds the bar: the check mark stays
            Menu("Tools", "Flip Swipe Gesture");
            Assert.False(IVE_GestureGreenBox.Instance.FlipSwipeLR);
            Menu("Set Up", "View");
            Assert.True(ActionManager.Instance.FitoutViewEditAction.IsOpen);
            // This fails only if both the Shortcuts window and the Miscellaneous action are still
            // open after the View set-up opens.
            Assert.False(Open<ShortcutsController>() && ActionManager.Instance.MiscellaneousAction.IsOpen);
            Menu("Help", "About");
            Assert.True(Open<AboutController>());
            Assert.Contains("Prossimo license check il", Shown());
        }

        [Fact]
        public void ToolbarButtonsOpenTheirWindowsOneAtATime()
        {
            Ive();
            Assert.True(Click("setup-scene-btn"));
            Assert.True(ActionManager.Instance.FitoutSceneEditAction.IsOpen);
            Assert.True(Click("opt-environment-btn"));
            // Opening environment options closes the scene set-up, so only one toolbar window is
            // open at a time.
            Assert.False(ActionManager.Instance.FitoutSceneEditAction.IsOpen);
            Assert.True(ActionManager.Instance.EnvironmentOptionsAction.IsOpen);
            Assert.True(Click("hide-btn"));
            // Hiding the toolbar removes its buttons from every system's dump.
            Assert.DoesNotContain("setup-scene-btn", Shown());
        }

        [Fact]
        public void WindowChromeCollapsesDragsAndResizes()
        {
            Ive();
            UIManager.ShowWindow<AboutController>();
            Runtime.Frame();
            WindowController frame = Window<AboutController>().WindowController;
            VisualElement root = frame.GetComponent<UIDocument>().rootVisualElement;
            // Collapsing hides the body by setting its display to None, and the second click
            // restores Flex.
            Click("CollapseButton");
            Assert.Equal(DisplayStyle.None, root.Q("BodyWindow").style.display.value);
            Runtime.Frames(20); // not a double click
            Click("CollapseButton");
            Assert.Equal(DisplayStyle.Flex, root.Q("BodyWindow").style.display.value);

            Vector2 at = frame.Position;
            Drag(root.Q("TopSection"), new Vector2(30, 20));
            // A drag on the title bar moves the window by exactly the drag offset, here (30, 20).
            Assert.Equal(at + new Vector2(30, 20), frame.Position);
            Vector2 size = frame.Size;
            Drag(root.Q("ResizeHandle"), new Vector2(40, 10));
            // Dragging the resize handle grows the size by the same offset, here 40 wide and 10
            // high.
            Assert.Equal(size + new Vector2(40, 10), frame.Size);
        }

        /// <summary>
        /// Sends a down event at the element's centre, then a move and an up at centre plus offset,
        /// each targeted at the element. A frame then runs so position and size updates land before
        /// the caller reads them.
        /// </summary>
        static void Drag(VisualElement e, Vector2 by)
        {
            Vector2 from = e.worldBound.center;
            foreach (EventBase evt in new EventBase[] { new MouseDownEvent { mousePosition = from }, new MouseMoveEvent { mousePosition = from + by }, new MouseUpEvent { mousePosition = from + by } })
            {
                evt.target = e;
                e.SendEvent(evt);
            }
            Runtime.Frame();
        }

        [Fact]
        public void DialogBindsItsTemplateAndAnswersWithTheResponse()
        {
            Ive();
            (DialogResponse response, bool ok) answer = default;
            // The Vector3 template is bound under "v3". On success, the content callback copies
            // the VectorController's value as text into the response, and the close callback
            // stores both the response and whether success was chosen.
            UIManager.CreateDialog<DialogResponse>()
                .WithTitle("Move")
                .WithContentComponentFromTemplate(UIManager.GetTemplate("Vector3"), "v3", "", (r, e, c) => r.TextFieldValue = ((VectorController)c).GetValue().ToString(),
                    e => new VectorController(VectorController.VectorType.Vector3, e, false, false, false))
                .WithSuccessButton("succ_btn", "CustomButton", "Success")
                .WithFailureButton("fail_btn", "CustomButton", "Cancel")
                .WithCloseCallback((r, ok) => answer = (r, ok))
                .BuildAndShow();
            Runtime.Frame();
            Assert.Contains("Move", Shown());
            // The check passes when some system accepts typing 2.5 into the Y field.
            Assert.Contains(UISystems.All, u => u.Type("Y_TextField", "2.5"));
            Click("succ_btn");
            Assert.True(answer.ok);
            // The expected text comes from Vector3.ToString, so both sides use the same number
            // format.
            Assert.Equal(new Vector3(0, 2.5f, 0).ToString(), answer.response.TextFieldValue);
            Assert.False(Open<DynamicDialogController>());
            // Answering closes the dialog, and its buttons leave the dump.
            Assert.DoesNotContain("succ_btn", Shown());
        }

        [Fact]
        public void ADialogWindowDimsTheScreenUntilItCloses()
        {
            Ive();
            Assert.DoesNotContain("dark-background", Shown());
            UIManager.ShowWindow<AboutController>(true);
            Runtime.Frames(2); // the hidden voice list hides nothing
            Assert.Contains("dark-background", Shown());
            // The modal window must sort above the dim layer so it is not drawn behind it.
            Assert.True(Sort<AboutController>() > Window<DarkBackgroundController>().Document.sortingOrder);
            UIManager.HideWindow<AboutController>();
            Assert.DoesNotContain("dark-background", Shown());
        }

        [Fact]
        public void PickersReportTheChosenObjectRowOrString()
        {
            Ive();
            var picker = Window<IveSelectionWindowController>();
            string picked = null;
            picker.OnGameObjectClicked += (go, path) => picked = path;
            // The picker is filled from the current scene before it is shown, so the Object3D row
            // exists to click.
            picker.InitializeRenderers(IVE_Main.manager.GetCurrentScene());
            UIManager.ShowWindow(picker);
            Runtime.Frame();
            Assert.True(Click("Object3D"));
            Click("add-btn");
            Assert.Equal("Object3D", picked);
            // Confirming reports the clicked object's path and closes the picker.
            Assert.False(Open<IveSelectionWindowController>());

            var strings = Window<GenericSelectionWindowController>();
            string item = null;
            strings.OnItemClicked += s => item = s;
            strings.Initialize(new List<string> { "Cam A", "Cam B" });
            UIManager.ShowWindow(strings);
            Click("add-btn");
            // Add with no row selected reports nothing.
            Assert.Null(item); // nothing chosen yet
            // The selection is set straight on the ListView: index 1 is "Cam B".
            strings.Document.rootVisualElement.Q<ListView>().selectedIndex = 1;
            Click("add-btn");
            Assert.Equal("Cam B", item);
        }

        [Fact]
        public void ColourPickerReportsOkAndRestoresOnCancel()
        {
            Ive();
            var colours = new List<Color>();
            var picker = UIManager.ShowAndInitializeWindow<ColorPickerController, Color>(Color.red);
            picker.OnColorChange += colours.Add;
            Assert.True(Click("Ok-button"));
            // Ok without any change reports the initial red.
            Assert.Equal(Color.red, colours.Last());

            UIManager.ShowAndInitializeWindow<ColorPickerController, Color>(Color.red);
            // Subscriptions are added again after each show, because confirming or cancelling
            // leaves the picker with no subscribers, as the IsSomeoneSubscripted checks show.
            picker.OnColorChange += colours.Add;
            Assert.Contains(UISystems.All, u => u.Type("HexField", "00FF00"));
            // A valid hex is reported as soon as it is typed, before Ok.
            Assert.Equal(Color.green, colours.Last());
            Assert.True(Click("Ok-button"));
            Assert.Equal(Color.green, colours.Last());
            Assert.False(picker.IsSomeoneSubscripted());
            Assert.DoesNotContain("Ok-button", Shown());

            UIManager.ShowAndInitializeWindow<ColorPickerController, Color>(Color.blue);
            picker.OnColorChange += colours.Add;
            Assert.Contains(UISystems.All, u => u.Type("HexField", "FF0000"));
            Assert.True(Click("Cancel-button"));
            // Cancel reports the colour the picker opened with, blue, not the typed red.
            Assert.Equal(Color.blue, colours.Last());
            Assert.False(picker.IsSomeoneSubscripted());
        }

        [Fact]
        public void ColourPickerKeepsTheTypedHexAndIgnoresAWrongOne()
        {
            Ive();
            var colours = new List<Color>();
            var picker = UIManager.ShowAndInitializeWindow<ColorPickerController, Color>(new Color(0.5f, 0.25f, 0.25f));
            picker.OnColorChange += colours.Add;
            Assert.Contains(UISystems.All, u => u.Type("HexField", "FF8000"));
            Assert.Contains("HexField: FF8000", Shown());
            // G is not a hex digit, so this text is ignored and the last valid colour, FF8000, is
            // what Ok reports.
            Assert.Contains(UISystems.All, u => u.Type("HexField", "FF80G0"));
            Assert.True(Click("Ok-button"));
            Assert.Equal("FF8000", ColorUtility.ToHtmlStringRGB(colours.Last()));
        }

        [Fact]
        public void ColourPickerSlidersHandOnTheOneColourTheyShow()
        {
            Ive();
            var colours = new List<Color>();
            var picker = UIManager.ShowAndInitializeWindow<ColorPickerController, Color>(new Color(0.2f, 0.3f, 0.5f));
            picker.OnColorChange += colours.Add;
            // The cases run on the same picker without a reset. R at 200 gives C8, with green and
            // blue unchanged. Saturation 0.9 then changes only green and blue and keeps red at C8,
            // giving C8145F.
            foreach (var (slider, value, hex) in new[] { ("R-slider", "200", "C84C80"), ("S-slider", "0.9", "C8145F") })
            {
                // Clearing keeps each case's check to the colours its own slider reported.
                colours.Clear();
                Assert.True(Click(slider));
                Assert.Contains(UISystems.All, u => u.Choose(slider, value));
                Assert.Contains("HexField: " + hex, Shown());
                // Every colour reported while the slider moves must be the one the hex field
                // shows: one distinct value.
                Assert.Equal(new[] { hex }, colours.Select(ColorUtility.ToHtmlStringRGB).Distinct());
            }
        }

        [Fact]
        public void ColourPickerKeepsItsHueThroughAGreySaturation()
        {
            Ive();
            UIManager.ShowAndInitializeWindow<ColorPickerController, Color>(new Color(0.2f, 0.3f, 0.5f));
            Assert.True(Click("S-slider"));
            // At saturation 0 the colour is grey and its RGB holds no hue. Going back to 0.6 must
            // restore (0.2, 0.3, 0.5), whose saturation is (0.5 - 0.2) / 0.5 = 0.6, so the hex is
            // 334D80 again.
            foreach (var value in new[] { "0", "0.6" })
                Assert.Contains(UISystems.All, u => u.Choose("S-slider", value));
            Assert.Contains("HexField: 334D80", Shown());
        }

        [Fact]
        public void AboutSiteButtonsHandTheirAddressToTheBrowser()
        {
            Ive();
            var output = new StringWriter();
            var old = System.Console.Out;
            // Console output is captured to read the process-start lines, and the finally block
            // restores the previous writer even when a click throws.
            System.Console.SetOut(output);
            try
            {
                Menu("Help", "About");
                Click("brilenor-site-button");
                Menu("Help", "User Manual");
            }
            finally { System.Console.SetOut(old); }
            // The address goes to the system (Process.Start), which has no browser here.
            Assert.Contains("start process 'https://brilenor.example'", output.ToString());
            // The User Manual entry goes the same way as the About site button.
            Assert.Contains("start process 'https://manuals.example/manuals/1/html'", output.ToString());
        }

        [Fact]
        public void TabsAndVectorFieldsDriveTheViewSetupWindow()
        {
            Ive();
            Menu("Set Up", "View");
            VisualElement root = Window<FitOutViewEditController>().Document.rootVisualElement;
            Assert.True(Click("view-options_tab"));
            // The options tab shows its container and hides the view container.
            Assert.Equal((DisplayStyle.None, DisplayStyle.Flex), (root.Q("view-container").style.display.value, root.Q("view-options-container").style.display.value));
            float x = Camera.main.transform.position.x;
            // An x-up click must move the main camera along x.
            Assert.True(Click("x-up"));
            Assert.True(Camera.main.transform.position.x > x);
            Assert.True(Click("view_tab"));
            Assert.Equal(DisplayStyle.None, root.Q("view-options-container").style.display.value);
        }

        [Fact]
        public void ClosingAnEditedWindowAsksAndNoPutsItBack()
        {
            Ive();
            Menu("Set Up", "View", "view-options_tab", "x-up");
            // The answer is queued before the close click raises the prompt. "No" discards the
            // edit, so the camera returns to (0, 1, -10) and the action closes.
            Prompts.Answers.Enqueue("no");
            Click("CloseButton");
            Assert.Equal(new Vector3(0, 1, -10), Camera.main.transform.position);
            Assert.False(ActionManager.Instance.FitoutViewEditAction.IsOpen);
        }

        [Fact]
        public void QuitWithEditsAnsweredNoQuitsAfterAnEarlierNoThatKeptThem()
        {
            Ive();
            Menu("Set Up", "View");
            Run("type view-name-field Hall");
            Prompts.Answers.Enqueue("no"); // the edits are kept for the new view
            Assert.True(Click("add-new-view-button"));
            Run("type view-name-field Lobby");
            Prompts.Answers.Enqueue("no");
            // The second "no" answers the quit prompt. Thirty frames give the quit time to run,
            // and the log must end with the quit line, so the earlier kept edits do not block it.
            string log = Logged(() => { Application.Quit(); Runtime.Frames(30); });
            Assert.EndsWith("[application] quit", log.Trim());
        }

        [Fact]
        public void LogoOverlayShowsTheLogoFile()
        {
            Ive();
            // The image bytes are written to the working folder so the controller can load the
            // file by name.
            File.WriteAllBytes("logo.png", System.Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg=="));
            LogoController.Instance.Initialize(new MiscellaneousAction.Data { LogoName = "logo.png", ShowLogo = true, LogoSize = 200 });
            Runtime.Frame();
            Assert.Equal("logo.png", LogoController.Instance.LogoFile);
            Assert.True(LogoController.Instance.Visible);
            // StoreVisibility hides the logo and remembers it was shown, and RestoreVisibility
            // brings it back.
            LogoController.Instance.StoreVisibility();
            Assert.False(LogoController.Instance.Visible);
            LogoController.Instance.RestoreVisibility();
            Assert.True(LogoController.Instance.Visible);
        }
    }
}
