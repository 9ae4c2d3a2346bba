/*
 * Fit-out tests drive the program through its own windows and check the effects both on the live
 * manager state and on the project XML written to disk. Each test launches the program with Start,
 * sometimes editing the working folder's fixture files first, then acts through Click, Type and
 * Choose or through the ActionManager actions. Answers to questions and paths for file dialogs are
 * queued in Prompts before the action that asks for them, so the order of enqueue and click
 * matters. Frames are advanced so that loading, timed changes and window updates settle before
 * assertions read Project, Scene, Show or the log.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IVE_Settings;
using Camera = UnityEngine.Camera;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace IVE.Tests
{
    /// <summary>Fit-out: environment files and options, scenes, views, carousels and their items, scene items,
    /// performers, books and chroma-key presets, driven through their windows.</summary>
    public class Fitout : StageTest
    {
        /// <summary>
        /// Asks each UI system in turn to press the named control; Any stops at the first that
        /// handles it, so a name found in two systems is pressed once. One frame then runs so the
        /// press takes effect before the caller asserts. The result is false when no system knows
        /// the name, which is why every call is wrapped in Assert.True.
        /// </summary>
        static bool Click(string name) { bool ok = UISystems.All.Any(u => u.Click(name)); Runtime.Frame(); return ok; }
        /// <summary>
        /// Same pattern as Click, for typing text into the named field; the frame afterwards lets
        /// the field's handler run before the next step reads the result.
        /// </summary>
        static bool Type(string name, string text) { bool ok = UISystems.All.Any(u => u.Type(name, text)); Runtime.Frame(); return ok; }
        /// <summary>
        /// Same pattern as Click, for picking a value in a dropdown or setting a slider by its text
        /// value.
        /// </summary>
        static bool Choose(string name, string value) { bool ok = UISystems.All.Any(u => u.Choose(name, value)); Runtime.Frame(); return ok; }
        /// <summary>
        /// Reloads the project file from disk on every access, so each assertion checks what the
        /// program has actually written rather than its in-memory objects; a change that was only
        /// applied and not saved does not show here.
        /// </summary>
        static XElement Project => XElement.Load(IVE_Main.manager.xmlFile);
        /// <summary>
        /// First throws when no scene has the id, so a lookup of a missing scene fails the test by
        /// exception rather than returning null.
        /// </summary>
        static XElement Scene(string id) => Project.Elements("scene").First(s => (string)s.Attribute("id") == id);

        [Fact]
        public void EnvironmentNewOpenRecent()
        {
            Start("ive", 60);
            // New creates an unsaved environment whose file name carries a numeric suffix, checked
            // by its ending only.
            ActionManager.Instance.EnvironmentAction.New();
            Runtime.Frames(10);
            Assert.EndsWith("NewEnvironment_000.xml", IVE_Main.manager.xmlFile);
            // The path must be queued before Open, which reads it from the file dialog.
            Prompts.Picks.Enqueue(Path.GetFullPath("project.xml"));
            ActionManager.Instance.EnvironmentAction.Open();
            Runtime.Frames(10);
            Assert.Equal("Showroom", IVE_Main.manager.GetCurrentScene().id);
            var recent = XElement.Load("IVE.xml").Descendants("setting").First(s => (string)s.Attribute("id") == "RecentIveSceneManager");
            // The recent list is newest first: the project opened last comes before the new
            // environment. Take(2) ignores any older entries in the list.
            Assert.Equal(new[] { "project.xml", "NewEnvironment_000.xml" }, recent.Elements("value").Select(v => v.Value).Take(2));
        }

        [Fact]
        public void EnvironmentSaveAsExportAndOpenThePackage()
        {
            Start("ive", 60);
            // Save as takes its target from the dialog, so the copy's path is queued first.
            Prompts.Picks.Enqueue(Path.GetFullPath("copy.xml"));
            ActionManager.Instance.EnvironmentAction.SaveAs();
            Assert.True(File.Exists("copy.xml"));
            Directory.CreateDirectory("out");
            // Export asks for a folder; the package is written inside it, named after the project.
            Prompts.Picks.Enqueue(Path.GetFullPath("out"));
            ActionManager.Instance.EnvironmentAction.Export();
            Runtime.Frames(5);
            Assert.True(File.Exists("out/project.ivepackage"));
            // The live items keep their own paths; the opened package keeps the NDI source's name.
            Assert.Equal("poster.png", IVE_Main.manager.GetCurrentScene().object3dList[0].path);
            // Opening the package unpacks it into a folder beside it named after the package, and
            // the project file is then loaded from there.
            ActionManager.Instance.EnvironmentAction.Open(Path.GetFullPath("out/project.ivepackage"));
            Runtime.Frames(10);
            // Both sides go through GetFullPath so separators and relative parts do not make equal
            // paths compare unequal.
            Assert.Equal(Path.GetFullPath("out/project/project.xml"), Path.GetFullPath(IVE_Main.manager.xmlFile));
            // Images are copied into the package's Database/Image folder.
            Assert.True(File.Exists("out/project/Database/Image/poster.png"));
            Assert.Equal(new[] { "Showroom", "Gallery" }, IVE_Main.manager.GetScenes().Select(s => s.id));
            Assert.Equal("STUDIO (Camera 1)", IVE_Main.manager.GetCurrentScene().object3dList.Single(i => i.type == ItemType.NDI).path);
        }

        [Fact]
        public void EnvironmentExportOfABookOfTwoItemsNamesItsPagesInThePackage()
        {
            // The setup runs on the working folder before launch: the book's first page is moved
            // to a subfolder and a second BOOK item pointing at the same book.xml is added, so the
            // export has to handle a shared book and a page path with a folder in it.
            Start("ive", 60, dir =>
            {
                Directory.CreateDirectory(Path.Combine(dir, "pics"));
                File.Copy(Path.Combine(dir, "poster.png"), Path.Combine(dir, "pics", "cover.png"));
                XElement book = XElement.Load(Path.Combine(dir, "book.xml"));
                book.Element("pages").Element("page").Value = "pics/cover.png";
                book.Save(Path.Combine(dir, "book.xml"));
                XElement project = XElement.Load(Path.Combine(dir, "project.xml"));
                project.Element("scene").Element("object3d").Add(XElement.Parse("<item id='Book2' type='BOOK' path='book.xml' />"));
                project.Save(Path.Combine(dir, "project.xml"));
            });
            Directory.CreateDirectory("out");
            Prompts.Picks.Enqueue(Path.GetFullPath("out"));
            ActionManager.Instance.EnvironmentAction.Export();
            Runtime.Frames(5);
            ActionManager.Instance.EnvironmentAction.Open(Path.GetFullPath("out/project.ivepackage"));
            Runtime.Frames(10);
            // The exported book's page keeps only the file name, cover.png, without the pics
            // folder.
            Assert.Equal("cover.png", XElement.Load("out/project/Database/Book/book/book.xml").Element("pages").Element("page").Value);
        }

        [Fact]
        public void EnvironmentExportThatCannotWriteItsPackageSaysSoAndLeavesNoStaging()
        {
            Start("ive", 60);
            // A folder already sits where the package file would go, so writing the package cannot
            // succeed.
            Directory.CreateDirectory("out/project.ivepackage");
            Prompts.Picks.Enqueue(Path.GetFullPath("out"));
            // Logged returns the text written while the action runs; the frames let the export's
            // work finish inside it.
            string log = Logged(() => { ActionManager.Instance.EnvironmentAction.Export(); Runtime.Frames(5); });
            // The failure is reported through a message box, which appears in the log with its
            // Italian text.
            Assert.Contains("[message box] Messaggio:: Errore durante l'export del Data Package", log);
            // The only folder left in out is the one made above, so nothing used while building
            // the package stays behind.
            Assert.Equal(new[] { "project.ivepackage" }, Directory.GetDirectories("out").Select(Path.GetFileName));
            // Show returns the text of the visible UI; the busy notice must be gone once the
            // export has failed.
            Assert.DoesNotContain("Operazione in corso", Show());
        }

        [Fact]
        public void EnvironmentOptionsAreAppliedAndWritten()
        {
            Start("ive", 60);
            ActionManager.Instance.EnvironmentOptionsAction.Open();
            Runtime.Frame();
            // The dropdown is listed with its value followed by its options in brackets.
            Assert.Contains("background_drop = SolidColor (SolidColor|Skybox)", Show());
            Assert.True(Choose("skybox_drop", "Skybox_01"));
            // Choosing a skybox applies it to the scene's render settings at once, before anything
            // is saved.
            Assert.Equal("Skybox_01", RenderSettings.skybox.name);
            Assert.True(Click("fog_check"));
            Assert.True(RenderSettings.fog);
            // The toolbar's save asks the open window, then writes the environment.
            Prompts.Answers.Enqueue("yes");
            Assert.True(Click("env-save-btn"));
            // The clear flag stays SolidColor because only the skybox was chosen, not the
            // background mode.
            Assert.Equal("SolidColor", (string)Scene("Showroom").Element("environment").Attribute("clearFlag"));
            var render = Scene("Showroom").Element("environment").Element("render");
            Assert.Equal("Skybox_01", (string)render.Attribute("skybox"));
            Assert.Equal("True", (string)render.Attribute("fog"));
            // Fog is switched off again and the save is declined on close; fog then reads true,
            // the value last saved, so declining puts the live settings back.
            Assert.True(Click("fog_check"));
            Prompts.Answers.Enqueue("no");
            ActionManager.Instance.EnvironmentOptionsAction.Close();
            Assert.True(RenderSettings.fog);
        }

        [Fact]
        public void SceneAddRenameSelectRemove()
        {
            Start("ive", 60);
            ActionManager.Instance.FitoutSceneEditAction.Open();
            Runtime.Frame();
            Assert.True(Click("add-scene_btn"));
            // The fixture has two scenes, so adding one makes three, and the new one becomes the
            // current scene.
            Assert.Equal(3, IVE_Main.manager.Scenes.Count);
            // Switching scene closes the windows: the user opens it again.
            ActionManager.Instance.FitoutSceneEditAction.Open();
            Runtime.Frame();
            // The slash in the typed name is replaced, so the id saved is Hall_1.
            Assert.True(Type("scene-name_field", "Hall/1"));
            Assert.True(Click("apply_btn"));
            Assert.Equal("Hall_1", IVE_Main.manager.GetCurrentScene().id);
            Assert.NotNull(Scene("Hall_1"));
            // Each scene gets its own XML file in the voice folder, named after its id.
            Assert.True(File.Exists(Path.Combine(IVE_Main.manager.voiceDir, "Hall_1.xml")));
            // Choosing another scene switches to it; the edit window is then opened again for the
            // removal that follows.
            Assert.True(Choose("select-scene_btn", "Gallery"));
            Assert.Equal("Gallery", IVE_Main.manager.GetCurrentScene().id);
            ActionManager.Instance.FitoutSceneEditAction.Open();
            Runtime.Frame();
            Prompts.Answers.Enqueue("yes");
            // The removal, confirmed by the queued yes, takes the current scene, Gallery, leaving
            // the others in their order.
            Assert.True(Click("remove-scene_btn"));
            Assert.Equal(new[] { "Showroom", "Hall_1" }, Project.Elements("scene").Select(s => (string)s.Attribute("id")));
        }

        [Fact]
        public void RemovingTheShownSceneShowsTheNextOne()
        {
            Start("ive", 60);
            ActionManager.Instance.FitoutSceneEditAction.Open();
            Runtime.Frame();
            Prompts.Answers.Enqueue("yes");
            // Showroom is shown at launch, so removing it makes the next scene, Gallery, current.
            Assert.True(Click("remove-scene_btn"));
            Assert.Equal("Gallery", IVE_Main.manager.GetCurrentScene().id);
            // The next scene's object is activated and the camera is moved to the place expected
            // for it.
            Assert.True(IVE_Main.manager.GetCurrentScene().Go.activeSelf);
            Assert.Equal(new Vector3(0, 2, -5), Camera.main.transform.position);
        }

        [Fact]
        public void ViewAddRenameMoveAndCarouselList()
        {
            Start("ive", 60);
            ActionManager.Instance.FitoutViewEditAction.Open();
            Runtime.Frame();
            // The camera is placed first because a new view takes the camera's current position.
            Camera.main.transform.position = new Vector3(1, 2, 3);
            Assert.True(Click("add-new-view-button"));
            View view = IVE_Main.manager.GetCurrentView();
            Assert.Equal(new Vector3(1, 2, 3), view.camera.pos);
            Assert.True(Type("view-name-field", "Top"));
            Assert.True(Click("apply-changes-button"));
            Assert.Contains(Scene("Showroom").Element("Views").Elements("view"), v => (string)v.Attribute("id") == "Top");
            // The next view is Side after one second; the button starts the timed change.
            Assert.True(Choose("select-next-view-drop", "Side"));
            Assert.True(Choose("next-view-inseconds-slider", "1"));
            Assert.True(Click("next-view-inseconds-button"));
            // After 10 frames the view has not yet changed; after 30 more it has, and the camera
            // stands where the Side view puts it.
            Runtime.Frames(10);
            Assert.Equal("Top", IVE_Main.manager.GetCurrentView().id);
            Runtime.Frames(30);
            Assert.Equal("Side", IVE_Main.manager.GetCurrentView().id);
            Assert.Equal(new Vector3(10, 1, 0), Camera.main.transform.position);
            // The carousel is added while Side is current, so it is written under the Side view.
            Assert.True(Click("carousel-list_tab"));
            Assert.True(Click("add-carousel-button"));
            Assert.True(Click("Wheel"));
            Assert.True(Click("add-btn"));
            var side = Scene("Showroom").Element("Views").Elements("view").Single(v => (string)v.Attribute("id") == "Side");
            Assert.Equal("Wheel", (string)side.Element("carousel").Attribute("id"));
        }

        [Fact]
        public void CarouselAddConfigureRenameRemove()
        {
            Start("ive", 60);
            ActionManager.Instance.FitoutCarouselEditAction.Open();
            Runtime.Frame();
            Assert.True(Choose("first-item_drop", "Right"));
            Assert.True(Click("x-up"));
            Assert.True(Click("apply_btn"));
            // Configs are kept per index under the carousel; index 0 is the one shown when the
            // window opens.
            XElement config = Scene("Showroom").Element("Carousels").Element("carousel").Elements("config").Single(c => (string)c.Attribute("index") == "0");
            Assert.Equal("1", (string)config.Attribute("startingItem"));
            // One x-up press moves the amplitude away from its starting value of one on every
            // axis.
            Assert.NotEqual("(1.000, 1.000, 1.000)", config.Element("amplitud").Value);
            Assert.True(Click("addcarousel_btn"));
            var carousel = IVE_Main.manager.GetCurrentCarousel();
            // The added carousel becomes current and gets an id other than the existing Wheel.
            Assert.NotEqual("Wheel", carousel.id);
            Assert.True(Type("carouselname_field", "Ring"));
            Assert.True(Click("apply_btn"));
            Assert.Contains(Scene("Showroom").Element("Carousels").Elements("carousel"), c => (string)c.Attribute("id") == "Ring");
            Prompts.Answers.Enqueue("yes");
            Assert.True(Click("remove-carousel_btn"));
            // Descendants also covers carousel references inside views, so the removed carousel is
            // gone from those too.
            Assert.DoesNotContain(Scene("Showroom").Descendants("carousel"), c => (string)c.Attribute("id") == "Ring");
        }
    
        [Fact]
        public void CarouselItemAddEditRemove()
        {
            Start("ive", 60);
            ActionManager.Instance.FitoutCarouselItemAction.Open();
            Runtime.Frame();
            Assert.True(Click("add-item_tab"));
            Assert.True(Choose("type_drop", "Image"));
            // A full path is typed so the image is found regardless of the working folder.
            Assert.True(Type("path_field", Path.GetFullPath("poster.png")));
            Assert.True(Type("id_field", "Extra"));
            Assert.True(Type("description_field", "One more"));
            Assert.True(Click("add_btn"));
            // Frames let the new item load before its saved element is read.
            Runtime.Frames(30);
            // A local function re-reads the project on each call, so each assertion sees the file
            // as it is at that moment.
            XElement Wheel() => Scene("Showroom").Element("Carousels").Element("carousel");
            XElement extra = Wheel().Elements("item").Single(i => (string)i.Attribute("id") == "Extra");
            Assert.Equal("One more", (string)extra.Attribute("description"));
            Assert.True(Click("edit-item_tab"));
            Assert.True(Choose("select-item_drop", "Extra"));
            Assert.True(Type("change-description_field", "Last"));
            Assert.True(Click("apply_btn"));
            // Setting the position slider to 0 moves the selected item to the front of the
            // carousel, and the saved item order follows, as the first item element now carries
            // the edited description.
            Assert.True(Choose("carousel-pos_slider", "0"));
            Assert.Equal("Extra", IVE_Main.manager.GetCurrentCarousel().itemList[0].id);
            Assert.Equal("Last", (string)Wheel().Element("item").Attribute("description"));
            // Queued before the remove button, which asks for confirmation.
            Prompts.Answers.Enqueue("yes");
            Assert.True(Click("remove-item_btn"));
            Runtime.Frames(30);
            Assert.DoesNotContain(Wheel().Elements("item"), i => (string)i.Attribute("id") == "Extra");
        }

        [Fact]
        public void CarouselItemWindowOpensInASceneWithNoCarousel()
        {
            Start("ive", 60);
            ActionManager.Instance.FitoutSceneEditAction.Open();
            Runtime.Frame();
            // The added scene becomes current and has no carousel.
            Assert.True(Click("add-scene_btn"));
            // The toolbar button opens the carousel item window for a scene without a carousel;
            // the window must open without logging an exception and show its add button.
            Assert.DoesNotContain("[exception]", Logged(() => { Assert.True(Click("setup-carousel-item-btn")); Runtime.Frames(2); }));
            Assert.Contains("Button #add_btn", Show());
        }

        [Fact]
        public void SceneItemAddDuplicateRemove()
        {
            Start("ive", 60);
            ActionManager.Instance.FitoutSceneItemAction.Open();
            Runtime.Frame();
            Assert.True(Click("add-item_tab"));
            Assert.True(Choose("type_drop", "Image"));
            Assert.True(Type("path_field", Path.GetFullPath("poster.png")));
            Assert.True(Type("id_field", "Sign"));
            Assert.True(Click("add_btn"));
            Runtime.Frames(30);
            // Re-reads the scene's items from disk on each call.
            XElement Items() => Scene("Showroom").Element("object3d");
            Assert.Contains(Items().Elements("item"), i => (string)i.Attribute("id") == "Sign");
            Assert.True(Click("edit-item_tab"));
            Assert.True(Choose("select-item_drop", "Sign"));
            Assert.True(Click("duplicate-item_btn"));
            Runtime.Frames(30);
            // After duplication the saved items and the live list have the same count.
            Assert.Equal(Items().Elements("item").Count(), IVE_Main.manager.GetCurrentScene().object3dList.Count);
            // A moved item that is removed before applying leaves neither entry nor element.
            Assert.True(Choose("select-item_drop", "Sign"));
            // The item is moved but not applied before it is removed.
            Assert.True(Click("x-up"));
            Prompts.Answers.Enqueue("yes");
            Assert.True(Click("remove-item_btn"));
            Runtime.Frames(30);
            Assert.DoesNotContain(IVE_Main.manager.GetCurrentScene().object3dList, i => i.id == "Sign");
            // The live list and the saved items still match after the removal.
            Assert.Equal(Items().Elements("item").Count(), IVE_Main.manager.GetCurrentScene().object3dList.Count);
        }

        [Fact]
        public void SceneItemRenamedOrGivenAnotherNdiSourceIsSaved()
        {
            Start("ive");
            // Run executes a script command; this one makes an NDI source named Studio available
            // before the item is edited.
            Run("plug ndi Studio");
            ActionManager.Instance.FitoutSceneItemAction.Open();
            Runtime.Frame();
            Assert.True(Click("edit-item_tab"));
            Assert.True(Choose("select-item_drop", "Poster"));
            Assert.True(Type("change-id_field", "Affiche"));
            Assert.True(Click("apply_btn"));
            XElement Item(string id) => Scene("Showroom").Element("object3d").Elements("item").Single(i => (string)i.Attribute("id") == id);
            // Renaming keeps the item's other attributes, here its description.
            Assert.Equal("A poster", (string)Item("Affiche").Attribute("description"));
            // The NDI item shows the source chosen at once, and saves it as its id and path.
            Assert.True(Choose("select-item_drop", "Stream"));
            Assert.True(Choose("ndi-input_drop", "Studio"));
            // The chosen source is set on the receiver before apply is pressed.
            Assert.Equal("Studio", UnityEngine.Object.FindObjectOfType<Klak.Ndi.NdiReceiver>().ndiName);
            Assert.True(Click("apply_btn"));
            // After apply the item is found under its new id, Studio, and its path is the source
            // name.
            Assert.Equal("Studio", (string)Item("Studio").Attribute("path"));
        }

        [Fact]
        public void ChromaKeyPresetsAddSelectRemove()
        {
            Start("ive", 60);
            ActionManager.Instance.ChromaKeyAction.Open();
            Runtime.Frame();
            // The fixture has two presets; changing the first and applying, with the question
            // answered yes, adds a third that becomes current with the new value.
            Assert.True(Choose("top_slider", "0.25"));
            Prompts.Answers.Enqueue("yes");
            Assert.True(Click("apply_btn"));
            Assert.Equal(3, IVE_Main.manager.chromakey.Count);
            Assert.Equal(0.25f, IVE_Main.manager.GetChromaKey().Top);
            Assert.Equal(3, Project.Element("ChromaKeys").Elements("chroma").Count());
            // Dropdown entries are numbered from 1 while currentChroma counts from 0, so choosing
            // 2 gives index 1.
            Assert.True(Choose("select-chroma_drop", "2"));
            Assert.Equal(1, IVE_Main.manager.currentChroma);
            Assert.True(Choose("select-chroma_drop", "3"));
            Prompts.Answers.Enqueue("yes");
            Assert.True(Click("remove_btn"));
            // Removing the selected third preset leaves two in the saved file.
            Assert.Equal(2, Project.Element("ChromaKeys").Elements("chroma").Count());
            // Edits of the first preset, left by choosing another, are added as a new preset.
            Assert.True(Choose("select-chroma_drop", "1"));
            Assert.True(Choose("top_slider", "0.5"));
            Prompts.Answers.Enqueue("yes");
            Assert.True(Choose("select-chroma_drop", "2"));
            // The first preset keeps its saved value of 0 and the edit lands in a new preset at
            // index 2.
            Assert.Equal(0f, IVE_Main.manager.chromakey[0].Top);
            Assert.Equal(0.5f, IVE_Main.manager.chromakey[2].Top);
        }

        [Fact]
        public void ChromaKeyEditsOverwrittenOnChoosingAnotherPresetLoadTheOneChosen()
        {
            Start("ive", 60);
            ActionManager.Instance.ChromaKeyAction.Open();
            Runtime.Frame();
            // The second preset is edited; leaving it and answering yes overwrites it in place
            // instead of adding a preset.
            Assert.True(Choose("select-chroma_drop", "2"));
            Assert.True(Choose("top_slider", "0.3"));
            Prompts.Answers.Enqueue("yes");
            Assert.True(Choose("select-chroma_drop", "1"));
            // Index 1 holds the edit and index 0, the one chosen, becomes current, shown in the
            // window as Chroma Key: 1.
            Assert.Equal(0.3f, IVE_Main.manager.chromakey[1].Top);
            Assert.Equal(0, IVE_Main.manager.currentChroma);
            Assert.Contains("Chroma Key: 1", Show());
        }
    
        [Fact]
        public void CarouselTakesItemsOfEveryType()
        {
            Start("ive", 60, _ =>
            {
                // Before launch a live camera device and an NDI source are registered, so the
                // Video and NDI types have a source to take.
                RenderHeads.Media.AVProLiveCamera.AVProLiveCameraManager.Devices.Add(new RenderHeads.Media.AVProLiveCamera.AVProLiveCameraDevice("Cam", 640, 480));
                Klak.Ndi.NdiFinder.Sources.Add("Studio");
            });
            ActionManager.Instance.FitoutCarouselItemAction.Open();
            Runtime.Frame();
            Assert.True(Click("add-item_tab"));
            // The file browser takes a folder for a database item, a file for a movie or a book; video and NDI
            // items take the first source of their list.
            foreach (var (type, pick) in new[] { ("Database", "DATABASE/Object3d"), ("Movie", "clip.mp4"), ("Book", "book.xml"), ("Video", null), ("NDI", null) })
            {
                Assert.True(Choose("type_drop", type));
                // The pick is queued before the open button so the browser returns it.
                if (pick != null) { Prompts.Picks.Enqueue(Path.GetFullPath(pick)); Assert.True(Click("open-fs_btn")); }
                // A database item also needs an object chosen from the picked folder.
                if (type == "Database") Assert.True(Choose("id_drop", "box"));
                Assert.True(Click("add_btn"));
                Runtime.Frames(30);
            }
            var items = Scene("Showroom").Element("Carousels").Element("carousel").Elements("item");
            // Existing Left and Right come first, then new items in the order added; movie and
            // book ids are file names without extension, the video id is a generated source name
            // and the NDI id is the source name.
            Assert.Equal(new[] { "Left IMAGE", "Right IMAGE", "box DATABASE", "clip MOVIE", "book BOOK", "video_source_0 VIDEO", "Studio NDI" },
                items.Select(i => (string)i.Attribute("id") + " " + (string)i.Attribute("type")));
            // Assert.True on a Unity object uses its implicit bool conversion, so each item must
            // have a live GameObject.
            Assert.All(IVE_Main.manager.GetCurrentCarousel().itemList, i => Assert.True(i.go));
        }

        [Fact]
        public void SecondVectorOfAWindowTakesATypedValue()
        {
            Start("ive", 30);
            // Commands are separated by newlines; #2 picks the second control with that name, here
            // the rotation fields after the position ones.
            Run("click setup-view-btn\nclick view-options_tab\nclick Y_TextField#2\ntype Y_TextField#2 30\nclick x-up#2\nclick apply-changes-button");
            // The third argument compares to 3 decimal places.
            Assert.Equal(30f, Camera.main.transform.eulerAngles.y, 3);
            // The typed 30 becomes the y rotation, and x-up#2 moved the rotation's x to 0.001.
            Assert.Equal("(0.001, 30.000, 0.000)", Scene("Showroom").Element("Views").Element("view").Element("camera").Element("rotation").Value);
        }

        [Fact]
        public void ViewRemoveKeepsTheLastView()
        {
            Start("ive", 60);
            ActionManager.Instance.FitoutViewEditAction.Open();
            Runtime.Frame();
            Assert.True(Choose("select-current-view-drop", "Side"));
            Prompts.Answers.Enqueue("yes");
            // Removing Side makes Front current.
            Assert.True(Click("remove-selected-view-button"));
            Assert.Equal("Front", IVE_Main.manager.GetCurrentView().id);
            Prompts.Answers.Enqueue("yes");
            // A second removal, confirmed too, still leaves Front: the last view of a scene is
            // kept.
            Assert.True(Click("remove-selected-view-button"));
            Assert.Equal(new[] { "Front" }, Scene("Showroom").Element("Views").Elements("view").Select(v => (string)v.Attribute("id")));
            Assert.Single(IVE_Main.manager.GetCurrentScene().viewList);
        }

        [Fact]
        public void CarouselNextConfigIsSavedBesideTheFirst()
        {
            Start("ive", 60);
            ActionManager.Instance.FitoutCarouselEditAction.Open();
            Runtime.Frame();
            // Moving to the next config changes the index to 1 without marking the window with
            // (*).
            Assert.True(Click("nextconfiguration_btn"));
            Assert.Equal(1, IVE_Main.manager.GetCurrentCarousel().GetCurrentConfig().index);
            Assert.DoesNotContain("(*) Carousel", Show());
            Assert.True(Choose("first-item_drop", "Right"));
            Assert.True(Click("apply_btn"));
            var configs = Scene("Showroom").Element("Carousels").Element("carousel").Elements("config");
            // Applying writes the second config beside the first: config 0 keeps startingItem 0
            // and config 1 takes 1.
            Assert.Equal(new[] { "0 0", "1 1" }, configs.Select(c => (string)c.Attribute("index") + " " + (string)c.Attribute("startingItem")));
        }

        [Fact]
        public void SceneItemMovieSettingsAndMove()
        {
            Start("ive", 60);
            ActionManager.Instance.FitoutSceneItemAction.Open();
            Runtime.Frame();
            Assert.True(Click("edit-item_tab"));
            Assert.True(Choose("select-item_drop", "Poster"));
            // One x-up press moves Poster's x; the saved position shows 0.001 with y and z
            // unchanged.
            Assert.True(Click("x-up"));
            Assert.True(Click("apply_btn"));
            XElement Item(string id) => Scene("Showroom").Element("object3d").Elements("item").Single(i => (string)i.Attribute("id") == id);
            Assert.Equal("(0.001, 1.000, 5.000)", Item("Poster").Element("position").Value);
            Assert.True(Choose("select-item_drop", "Clip"));
            Assert.True(Click("movie-settings_btn"));
            Assert.True(Click("play-awake_check"));
            Assert.True(Click("apply_btn"));
            // Toggling the play-on-awake box turns it off, saved as false on the movie element.
            Assert.Equal("false", (string)Item("Clip").Element("movie").Attribute("playOnAwake"));
        }

        [Fact]
        public void MoviePlaysOnADatabaseObjectOfTheWorkingFolder()
        {
            string log = Logged(() => Start("ive", 30, dir =>
            {
                XElement project = XElement.Load(Path.Combine(dir, "project.xml"));
                // The three items are wrapped in one root so they parse together and Elements adds
                // them separately: a database object, a movie set to play on that object's path,
                // and a database item with a path that does not exist.
                project.Element("scene").Element("object3d").Add(XElement.Parse("<x><item id='Box' type='DATABASE' path='DATABASE/Object3d/box.xml' />" +
                    "<item id='OnBox' type='MOVIE' path='clip.mp4'><movie playOnObject='true' path='Object3D/Box' /></item><item id='Lost' type='DATABASE' path='lost' /></x>").Elements());
                project.Save(Path.Combine(dir, "project.xml"));
            }));
            // Carriage returns are removed so the expected newline matches on any platform.
            Assert.Contains("Unable to open archive file: " + Path.GetFullPath("DATABASE") + "\n", log.Replace("\r", ""));
            ActionManager.Instance.FitoutSceneItemAction.Open();
            Runtime.Frame();
            Assert.True(Click("edit-item_tab"));
            Assert.True(Choose("select-item_drop", "OnBox"));
            Assert.True(Click("movie-settings_btn"));
            // The first press prepares the movie, the second plays it.
            Assert.True(Click("play_btn") && Click("play_btn"));
            // The movie plays on the Box item's GameObject, whose IVE_Movie component holds the
            // player.
            Assert.True(IVE_Main.manager.GetCurrentScene().object3dList.Find(i => i.id == "Box").go.GetComponent<IVE_Movie>().MoviePlayer.isPlaying);
        }

        [Fact]
        public void PerformerAddAndPlace()
        {
            Start("ive", 60);
            ActionManager.Instance.FitoutPerformerAction.Open();
            Runtime.Frame();
            Assert.True(Click("add-new-performer-btn"));
            Assert.True(Click("place-options_tab"));
            Assert.True(Click("x-up"));
            Assert.True(Click("apply_btn"));
            XElement scene = Scene("Showroom");
            // The performer is saved at index 0 with its moved position, and the current view
            // refers to it by that index.
            Assert.Equal("0", (string)scene.Element("performer").Attribute("index"));
            Assert.Equal("(0.001, 1.000, -8.000)", scene.Element("performer").Element("position").Value);
            Assert.Equal("0", (string)scene.Element("Views").Element("view").Element("performer").Attribute("index"));
        }

        [Fact]
        public void PerformerAddedToAViewStaysInTheSceneWhenTheViewChanges()
        {
            Start("ive", 60);
            ActionManager.Instance.FitoutPerformerAction.Open();
            Runtime.Frame();
            Assert.True(Click("add-new-performer-btn"));
            // Pressing V moves to the next view, Side, while the performer stays a scene entry.
            Runtime.PressKey(KeyCode.V);
            Runtime.Frames(2);
            Assert.Equal("Side", IVE_Main.manager.GetCurrentView().id);
            Assert.Equal(new[] { "0 New Performer" }, IVE_Main.manager.GetCurrentScene().performer.Select(p => p.index + " " + p.name));
            // The existing performer added to the second view is the same scene entry.
            Assert.True(Click("add-existing-performer-btn"));
            // Adding the existing performer sets the view's index to it and adds no second entry
            // to the scene.
            Assert.Equal(0, IVE_Main.manager.GetCurrentView().performerIndex);
            Assert.Single(IVE_Main.manager.GetCurrentScene().performer);
        }

        [Fact]
        public void BookNewPagesSaveAndExport()
        {
            Start("ive", 60);
            Assert.True(Click("book-new-btn"));
            // The new book has one paper and gets a second, so it holds four pages; the image goes
            // on page 3.
            Assert.True(Click("add-paper_btn"));
            Prompts.Picks.Enqueue(Path.GetFullPath("poster.png"));
            Assert.True(Click("add-image-p3_btn"));
            // A paper added and removed leaves the book as it was.
            Assert.True(Click("add-paper_btn"));
            Assert.True(Click("remove-paper_btn"));
            Assert.True(Click("book-save-btn"));
            XElement book = XElement.Load("New Book.xml");
            // Two papers are saved with four pages, the third holding only the image's file name.
            Assert.Equal("2", (string)book.Attribute("papers"));
            Assert.Equal(new[] { "", "", "poster.png", "" }, book.Element("pages").Elements("page").Select(p => p.Value));
            Directory.CreateDirectory("export");
            Prompts.Picks.Enqueue(Path.GetFullPath("export"));
            ActionManager.Instance.BookAction.Export();
            // Export copies the book and its images into a folder named after the book.
            Assert.True(File.Exists("export/New Book/poster.png"));
            Assert.Equal("poster.png", XElement.Load("export/New Book/New Book.xml").Element("pages").Elements("page").ElementAt(2).Value);
        }

        [Fact]
        public void BookOpenCancelledClosesTheWindowOfTheBookItLeft()
        {
            Start("ive", 60);
            Assert.True(Click("book-new-btn"));
            // No file is picked: the dialog is cancelled.
            Assert.True(Click("book-open-btn"));
            // The book window closes and the scene it hid is shown again.
            Assert.False(ActionManager.Instance.BookAction.IsOpen);
            Assert.True(IVE_Main.manager.GetCurrentScene().Go.activeSelf);
        }

        [Fact]
        public void BookFromTheMenuIsSavedUnderItsIdAndClosedByAnotherWindow()
        {
            Start("ive", 60);
            Assert.True(Click("book-new-btn"));
            // The typed id names the file the menu save writes.
            Assert.True(Type("bookid_field", "Atlas"));
            // The book's menu rows come alive with the book.
            Assert.True(Click("Book"));
            Assert.True(Click("SubMenuButtonsContainer-Book/Save"));
            Assert.Equal("Atlas", (string)XElement.Load("Atlas.xml").Attribute("id"));
            Prompts.Picks.Enqueue(Path.GetFullPath("Copy.xml"));
            Assert.True(Click("Book"));
            Assert.True(Click("SubMenuButtonsContainer-Book/Save as"));
            Assert.True(File.Exists("Copy.xml"));
            // Opening another window closes the book and puts the camera and scene back.
            ActionManager.Instance.OpenWindow<FitoutSceneEditAction>();
            Runtime.Frame();
            Assert.Equal(new Vector3(0, 1, -10), Camera.main.transform.position);
            Assert.True(IVE_Main.manager.GetCurrentScene().Go.activeSelf);
        }

        [Fact]
        public void EditBookShowsAndKeepsItsPages()
        {
            Start("ive", 60);
            ActionManager.Instance.FitoutSceneItemAction.Open();
            Runtime.Frame();
            Assert.True(Click("edit-item_tab"));
            Assert.True(Choose("select-item_drop", "Book"));
            Assert.True(Click("edit-book_btn"));
            Assert.Contains("bookid_field = Book", Show());
            Assert.True(Click("book-save-btn"));
            // Saving the opened book writes back the pages it had.
            Assert.Equal(new[] { "poster.png", "" }, XElement.Load("book.xml").Element("pages").Elements("page").Select(p => p.Value));
        }

        [Fact]
        public void OpeningAnotherWindowPutsTheChartBackOnItsLastDate()
        {
            Start("ive", 60);
            // Waits up to 300 frames for the chart data to load so the test cannot hang.
            for (int i = 0; i < 300 && !IVE_MainChart.ChartDataManager.Inizialized; i++) Runtime.Frame();
            Runtime.PressKey(KeyCode.S);
            Runtime.Frames(2);
            Assert.True(Click("chart-categories-btn"));
            // The slider moves the chart back to its first date.
            Assert.True(Choose("date-index_slider", "0"));
            var chart = IVE_MainChart.ChartData.GetCurrentCluster().Go.GetComponentInChildren<IVE_AnyChart_Manager>();
            Assert.Equal(0, chart.CurrentDateIndex);
            // No frame runs after OpenWindow, so the chart is back on its last date as soon as the
            // call returns.
            ActionManager.Instance.OpenWindow<FitoutSceneEditAction>();
            Assert.Equal(chart.MaxDateIndex, chart.CurrentDateIndex);
        }

        [Fact]
        public void UntouchedWindowsAskNothingAndThePerformersQuestionNamesItsView()
        {
            Start("ive", 60);
            // Windows are opened one after another without any change; none must ask to save.
            string log = Logged(() =>
            {
                ActionManager.Instance.OpenWindow<EnvironmentOptionsAction>();
                Runtime.Frame();
                ActionManager.Instance.OpenWindow<FitoutPerformerAction>();
                Runtime.Frame();
                ActionManager.Instance.OpenWindow<FitoutSceneEditAction>();
            });
            Assert.DoesNotContain("Vuoi salvare", log);
            ActionManager.Instance.OpenWindow<FitoutPerformerAction>();
            Runtime.Frame();
            // After a performer is added and moved, closing the window asks, naming the current
            // view, Front; the queued no answers it.
            Assert.True(Click("add-new-performer-btn"));
            Assert.True(Click("place-options_tab"));
            Assert.True(Click("x-up"));
            Prompts.Answers.Enqueue("no");
            Assert.Contains("Vuoi salvare le modifiche del Performer di Vista Front?", Logged(() => ActionManager.Instance.FitoutPerformerAction.Close()));
        }

        [Fact]
        public void TypedPlaceIsKeptWhenTheItemIsDuplicated()
        {
            Start("ive", 60);
            ActionManager.Instance.FitoutSceneItemAction.Open();
            Runtime.Frame();
            Assert.True(Click("edit-item_tab"));
            Assert.True(Choose("select-item_drop", "Poster"));
            // The field is clicked first so the typed text goes into it.
            Assert.True(Click("X_TextField"));
            Assert.True(Type("X_TextField", "2"));
            Assert.True(Click("apply_btn"));
            Assert.True(Click("duplicate-item_btn"));
            Runtime.Frames(5);
            // The item keeps the typed x of 2 after duplication, with y 1 and z 5 as before.
            Assert.Equal(new Vector3(2, 1, 5), IVE_Main.manager.GetCurrentScene().object3dList[0].go.transform.position);
        }

        [Fact]
        public void CarouselNextConfigShowsItsOwnFirstItem()
        {
            Start("ive", 60);
            ActionManager.Instance.FitoutCarouselEditAction.Open();
            Runtime.Frame();
            // Right is applied to config 0; the next config then shows its own first item, Left.
            Assert.True(Choose("first-item_drop", "Right"));
            Assert.True(Click("apply_btn"));
            Assert.True(Click("nextconfiguration_btn"));
            Assert.Contains("first-item_drop = Left", Show());
        }
    }
}
