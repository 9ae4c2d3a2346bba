/*
 * Drives the IVE player end to end. Each test opens a fresh stage through StageTest.Start, and can
 * rewrite project.xml or IVE.xml before the scene is built. It then steps frames and checks three
 * things: the engine's global objects, the text dump of the UI, and the files written back to the
 * working folder. Input reaches the program as Commands.Run lines such as keys, pointer moves and
 * clicks, while Logged captures console output so that message boxes, errors and exceptions can be
 * asserted. Tests that restart call Stage.Open on the same WorkDir, then Scenes.Build and
 * Runtime.Frames, so the second run sees what the first one saved.
 */
using System;
using System.IO;
using System.Linq;
using IveStart;
using RenderHeads.Media.AVProLiveCamera;
using UnityEngine;
using UnityStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IVE.Tests
{
    /// <summary>The engine's state is global, as in Unity: each test opens its own stage in a fresh folder.</summary>
    public abstract class StageTest
    {
        /// <summary>
        /// Only builds the path. The random file name gives each stage its own folder under the
        /// temp directory, so stages do not share files.
        /// </summary>
        protected static string NewFolder() => Path.Combine(Path.GetTempPath(), "ive-test-" + Path.GetRandomFileName());

        /// <summary>Opens a fresh working folder (made from example/), lets PREPARE change its files, and loads SCENE.</summary>
        protected static void Start(string scene, int frames = 30, Action<string> prepare = null)
        {
            // Open must come first: the prepare callback receives the WorkDir set here and edits
            // that folder's files before Build reads them.
            Stage.Open(NewFolder());
            prepare?.Invoke(Stage.WorkDir);
            // A failed build fails the test here rather than at some later, less telling
            // assertion.
            Assert.True(Scenes.Build(scene));
            // Runs FRAMES updates (30 by default) so that work finishing after the first frames,
            // such as drawing the chart desk, is done before the test looks.
            Runtime.Frames(frames);
        }

        /// <summary>What the start's `show` prints.</summary>
        protected static string Show()
        {
            // Each call uses a new writer, so the dump holds only the current state and none of an
            // earlier call's output.
            var w = new StringWriter();
            Commands.Run("show", w);
            return w.ToString();
        }

        /// <summary>Runs the start's commands, one a line, as a user types them; returns what they print.</summary>
        protected static string Run(string commands)
        {
            var w = new StringWriter();
            // Splits only on '\n'. Each piece goes to Commands.Run as its own line, and all of
            // them print into the one writer, in order.
            foreach (string line in commands.Split('\n')) Commands.Run(line, w);
            return w.ToString();
        }

        /// <summary>What ACT logs (the stand-ins' lines, message boxes included).</summary>
        protected static string Logged(Action act)
        {
            var w = new StringWriter();
            // The old writer is restored in finally, so a throwing ACT still puts the console
            // back. The exception then reaches the test and the captured text is not returned.
            TextWriter old = Console.Out;
            Console.SetOut(w);
            try { act(); }
            finally { Console.SetOut(old); }
            return w.ToString();
        }
    }

    public class Player : StageTest
    {
        /// <summary>
        /// Read anew on each use, so after a scene change it gives the new current scene.
        /// </summary>
        static IVE_Settings.Scene Current => IVE_Main.manager.GetCurrentScene();

        [Fact]
        public void OpensTheProjectThatTheSettingsNameAndBuildsItsItems()
        {
            // The built-in settings turn Voice on: the Player window and the desk start with no exception.
            // The chart desk is drawn once the charts have loaded.
            Assert.DoesNotContain("[exception]", Logged(() => Start("ive", 60)));
            Assert.Contains("Button #voice-command_btn: Voice", Show());
            Assert.Contains("Label \"Scena corrente: Showroom\"", Show());
            Assert.True(IVE_Main.Initialized);
            Assert.Equal(new[] { "Showroom", "Gallery" }, IVE_Main.manager.GetScenes().Select(s => s.id));
            Assert.Equal(new[] { "Front", "Side" }, Current.viewList.Select(v => v.id));
            Assert.Equal(new[] { "Wheel", "Shelf" }, Current.carouselList.Select(c => c.id));
            // Types are joined in list order, so index 3 on the next lines is the BOOK item.
            Assert.Equal("IMAGE MOVIE DATABASE BOOK NDI", string.Join(" ", Current.object3dList.Select(i => i.type)));
            // The item id is passed as the failure message, so a failure names the inactive item.
            Assert.All(Current.object3dList, i => Assert.True(i.go.activeInHierarchy, i.id));
            Assert.Equal(2, IVE_Main.BookUtils.GetBook(Current.object3dList[3].go).content.Count);
            Assert.Contains("  Showroom/Object3D/Crate DATABASE at (-3.00, 0.00, 5.00)", Show());
            // The carousel's items start on its configured curve.
            Assert.Contains("  Showroom/Carousels/Wheel/Right IMAGE at (-0.00, 2.00, 2.00)", Show());
        }

        [Fact]
        public void LiveCameraItemIsBuiltOnlyWithADevice()
        {
            // A one-scene project whose only item is a VIDEO. Both starts below write it from
            // their prepare step.
            Action<string> project = dir => File.WriteAllText(Path.Combine(dir, "project.xml"),
                "<Scenes><scene id='S'><object3d><item id='Cam' type='VIDEO' path='0' /></object3d><Views><view id='V' /></Views></scene></Scenes>");
            // The first start has no device, so the item is left out of object3dList and a message
            // box reports the missing manager component.
            string log = Logged(() => Start("ive", 20, project));
            Assert.Empty(Current.object3dList);
            Assert.Contains("[message box] Messaggio:: Could not find AVProLiveCameraManager component", log);

            // The device is added inside prepare, before Scenes.Build, so it is present when the
            // scene is built. The new folder gets the same project.
            Start("ive", 20, dir => { project(dir); AVProLiveCameraManager.Devices.Add(new AVProLiveCameraDevice("Webcam", 1280, 720)); });
            Assert.Equal("Webcam", Current.object3dList.Single().go.GetComponent<IVE_Video>().Result);
        }

        [Fact]
        public void PointerOffTheVoiceWindowMovesTheCameraAndDragsThePanel()
        {
            // The voice window covers the screen's middle, where the pointer starts.
            Start("ive");
            // With the pointer at its start, over the voice window, the key leaves the camera at
            // its start position (0, 1, -10).
            Run("key UpArrow");
            Assert.Equal(new Vector3(0, 1, -10), Camera.main.transform.position);
            // From (20, 20), outside the window, the key moves the camera and the right drag turns
            // it. The expected pose below is the result of the key, the drag and the wheel
            // together.
            Run("pointer 20 20\nkey UpArrow\npointer 120 20 5 right\nwheel 2");
            // The precision argument 3 compares to three decimal places.
            Assert.Equal(10f, Camera.main.transform.eulerAngles.y, 3);
            Assert.True(Vector3.Distance(new Vector3(0.104f, 1, -9.109f), Camera.main.transform.position) < 0.01f, Camera.main.transform.position.ToString());

            // A left drag in the voice window moves it; its handle resizes it.
            Run("pointer 500 500\npointer 400 600 4 left\ndrag drag me to resize -100 -50");
            Assert.Contains("Window \"\" = #7 (x:92, y:8, width:1436, height:814)", Show());
        }

        [Fact]
        public void PluggedCameraIsListedAndShownByAVideoItem()
        {
            Start("ive", 30);
            // plug camera adds a device while the player runs, where the other test adds it before
            // the build.
            Run("plug camera Webcam 1280x720\nclick Settings\nclick Camera Device");
            Assert.Contains("select-live-camera-drop: Camera = Silhouette (Silhouette|Webcam)", Show());
            // The added Video item appears as video_source_0 at (0, 1, -8) and shows the plugged
            // device.
            Run("click setup-scene-item-btn\nchoose type_drop Video\nclick add_btn\nframes 30");
            Assert.Contains("Showroom/Object3D/video_source_0 VIDEO at (0.00, 1.00, -8.00) on screen (960, 540) showing Webcam", Show());
            Run("unplug camera Webcam\nclick setup-scene-item-btn");
            // After unplugging, the item dialog still names Webcam, now with an empty list of
            // choices.
            Assert.Contains("input_drop: input_drop = Webcam ()", Show());
        }

        [Fact]
        public void IncludedFileAddsItsScenes()
        {
            Start("ive", 30, dir =>
            {
                string project = File.ReadAllText(Path.Combine(dir, "project.xml"));
                // Both markers must be in the file: IndexOf returns -1 otherwise, and the range
                // slices below throw.
                int gallery = project.IndexOf("  <scene id=\"Gallery\">"), end = project.IndexOf("</Scenes>");
                // Gallery's scene element is moved into its own file wrapped in <Scenes>, and an
                // XInclude takes its old place, so the scene order should stay Showroom, Gallery.
                File.WriteAllText(Path.Combine(dir, "gallery.xml"), "<Scenes>" + project[gallery..end] + "</Scenes>");
                File.WriteAllText(Path.Combine(dir, "project.xml"), project[..gallery]
                    + "<xi:include xmlns:xi='http://www.w3.org/2001/XInclude' href='gallery.xml' />" + project[end..]);
            });
            Assert.Equal(new[] { "Showroom", "Gallery" }, IVE_Main.manager.GetScenes().Select(s => s.id));
        }

        [Fact]
        public void SettingsFileIncludesAFileBesideIt()
        {
            Start("ive");
            // Relative names are resolved against the current directory, which the test expects to
            // be the stage's working folder.
            var settings = System.Xml.Linq.XElement.Load("IVE.xml");
            // Single throws unless exactly one setting has the id Voice.
            var voice = settings.Descendants("setting").Single(s => (string)s.Attribute("id") == "Voice");
            voice.Element("defaultValue").Value = "false";
            voice.Save("voice.xml");
            // The Voice element, with its default now false, is saved to voice.xml, and an
            // XInclude pointing to it takes its place.
            voice.ReplaceWith(System.Xml.Linq.XElement.Parse("<xi:include xmlns:xi='http://www.w3.org/2001/XInclude' href='voice.xml' />"));
            settings.Save("IVE.xml");
            // Reopening the same folder keeps the edited IVE.xml, which the next build reads.
            Stage.Open(Stage.WorkDir);
            Assert.True(Scenes.Build("ive"));
            Runtime.Frames(30);
            // Voice is on in the built-in settings, so false shows that the included file was
            // read.
            Assert.False(Engine.setting.getBoolVal("Voice"));
        }

        [Fact]
        public void KeysSwitchToTheNextCarouselViewAndScene()
        {
            Start("ive");
            Assert.Equal("Wheel", IVE_Main.manager.GetCurrentCarousel().id);
            // TextWriter.Null discards what the key prints; only the engine's state is checked.
            Commands.Run("key C", TextWriter.Null);
            Assert.Equal("Shelf", IVE_Main.manager.GetCurrentCarousel().id);
            Commands.Run("key V", TextWriter.Null);
            Assert.Equal("Side", IVE_Main.manager.GetCurrentView().id);
            Assert.Equal(new Vector3(10, 1, 0), Camera.main.transform.position);
            Commands.Run("key S", TextWriter.Null);
            Assert.Equal("Gallery", Current.id);
        }

        [Fact]
        public void SceneWithNoViewsGetsAnEmptyOne()
        {
            Start("ive", 30, dir =>
            {
                string project = File.ReadAllText(Path.Combine(dir, "project.xml"));
                // LastIndexOf picks the last scene's Views block, and adding the tag's length
                // makes the cut include </Views>.
                int views = project.LastIndexOf("    <Views>"), end = project.LastIndexOf("</Views>") + "</Views>".Length;
                File.WriteAllText(Path.Combine(dir, "project.xml"), project[..views] + project[end..]);
            });
            // key S moves to Gallery, the scene left without views.
            Assert.DoesNotContain("[exception]", Logged(() => Commands.Run("key S", TextWriter.Null)));
            // The view made for it has the id empty_1 and is registered, so GetViewElement finds
            // it.
            Assert.Equal("empty_1", IVE_Main.manager.GetCurrentView().id);
            Assert.NotNull(IVE_Main.manager.GetViewElement("empty_1"));
        }

        [Fact]
        public void MessagesAndErrorsReachTheMessageBox()
        {
            Start("ive");
            Assert.Contains("[message box] Messaggio:: Saved", Logged(() => Engine.Message("Saved")));
            string log = Logged(() => Engine.ShowError("Broken"));
            Assert.Contains("[error] Broken", log);
            Assert.Contains("[message box] Messaggio:: Broken", log);
        }

        [Fact]
        public void MissingOrBrokenProjectGivesTheCodesOwnError()
        {
            string log = Logged(() => Start("ive", 30, dir => File.Delete(Path.Combine(dir, "project.xml"))));
            Assert.Contains("[message box] Messaggio:: Non trovo il file \n" + Path.Combine(Stage.WorkDir, "project.xml"), log);
            // With no project file, a scene named scena 1 is made and project.xml is written back
            // to the folder.
            Assert.Equal("scena 1", Current.id);
            Assert.True(File.Exists(Path.Combine(Stage.WorkDir, "project.xml")));

            // The unclosed scene makes the XML reader fail. Its message is logged with the file
            // path, and the current scene falls back to empty.
            log = Logged(() => Start("ive", 30, dir => File.WriteAllText(Path.Combine(dir, "project.xml"), "<Scenes><scene id='x'>")));
            Assert.Contains("LoadXML(" + Path.Combine(Stage.WorkDir, "project.xml") + "): Unexpected end of file", log);
            Assert.Equal("empty", Current.id);

            // No project named at all: the player starts with no scene.
            string settings = File.ReadAllText(Path.Combine(Stage.RepoRoot, "001_LMPvariables", "Resources", "IVE_PLAYER.xml"));
            // Replacing >project.xml< with >< empties the element that names the project.
            Start("ive", 30, dir => File.WriteAllText(Path.Combine(dir, "IVE.xml"), settings.Replace(">project.xml<", "><")));
            Assert.True(IVE_Main.Initialized);
            Assert.Empty(IVE_Main.manager.GetScenes());
        }

        /// <summary>Opens the settings window's group "Progetto" (unless open) and clicks its last toggle, Voice.</summary>
        static void ClickVoiceInTheSettingsWindow(bool open = true)
        {
            // Fixed commands, with frame waits between them, open the settings window and its
            // group. They run only when open is true; pass false when the window is already up.
            if (open)
                foreach (string command in new[] { "key F1", "frames 2", "click 8", "frames 20" })
                    Commands.Run(command, TextWriter.Null);
            // Clicks the last Toggle in the last recorded GUI frame, so this relies on Voice being
            // the last toggle drawn.
            Commands.Run("click " + GUIRecorder.LastFrame.Last(c => c.Type == "Toggle").Index, TextWriter.Null);
        }

        /// <summary>
        /// Reads IVE.xml from disk on each call, so it shows what was saved rather than what is in
        /// memory. Single throws if ID is missing or repeated.
        /// </summary>
        static string Saved(string id) => System.Xml.Linq.XElement.Load(Path.Combine(Stage.WorkDir, "IVE.xml"))
            .Descendants("setting").Single(s => (string)s.Attribute("id") == id).Element("defaultValue").Value;

        [Fact]
        public void SettingsAreReadEditedInTheirWindowSavedAndReset()
        {
            Start("ive");
            ClickVoiceInTheSettingsWindow();
            Assert.False(Engine.setting.getBoolVal("Voice"));
            // The one click both changes the value in memory and writes it to IVE.xml.
            Assert.Equal("false", Saved("Voice"));

            // The group's last button resets its values and presses none of its buttons (next scene, view, carousel).
            Commands.Run("click " + GUIRecorder.LastFrame.Last(c => c.Label == "Esegui").Index, TextWriter.Null);
            Assert.True(Engine.setting.getBoolVal("Voice"));
            // Scene, view and carousel stay at their start values.
            Assert.Equal(("Showroom", "Front", "Wheel"), (Current.id, IVE_Main.manager.GetCurrentView().id, IVE_Main.manager.GetCurrentCarousel().id));
        }

        [Fact]
        public void ProjectOpenedAroundSettingsChangesIsTheOneTheNextStartOpens()
        {
            Start("ive");
            ClickVoiceInTheSettingsWindow();
            // A copy of the project with the Front view renamed, so the desk text tells the two
            // projects apart.
            File.WriteAllText("other.xml", File.ReadAllText("project.xml").Replace("\"Front\"", "\"Entrance\""));
            // Opened with the Player window shown: the desk shows the new project's views.
            ActionManager.Instance.EnvironmentAction.Open(Path.GetFullPath("other.xml"));
            Runtime.Frames(30);
            Assert.True(IVE_Main.EnvironmentLoaded);
            Assert.Contains("Label \"Vista Corrente: Entrance\"", Show());
            // A second click turns Voice back on while other.xml is open. The window is still up,
            // so it is not reopened.
            ClickVoiceInTheSettingsWindow(false);

            Stage.Open(Stage.WorkDir);
            Assert.True(Scenes.Build("ive"));
            Runtime.Frames(30);
            // The restart opens other.xml, the project that was open when the settings were last
            // saved, and Voice is on again.
            Assert.Equal("other.xml", IVE_Main.IveSceneManager);
            Assert.True(Engine.setting.getBoolVal("Voice"));
        }

        [Fact]
        public void ScreenshotKeyAndHelpFileWriteTheirFiles()
        {
            Start("ive");
            // Pressed twice, but only the first file, IVE_001.png, is checked.
            Commands.Run("key K", TextWriter.Null);
            Commands.Run("key K", TextWriter.Null);
            Assert.True(File.Exists(Path.Combine(Stage.WorkDir, "Screenshot", "IVE_001.png")));
            Engine.setting.PrintHelpFile();
            Assert.Contains("Salva l'immagine corrente", File.ReadAllText(Path.Combine(Stage.WorkDir, "IVE_HelpFile.txt")));
        }

        [Fact]
        public void CameraMovesToItsTarget()
        {
            Start("ive");
            // The move to the target takes half a second. After 16 frames it is over, so the pose
            // is exact and no time is left.
            Engine.camera.MoveTo(new Vector3(2, 3, 4), new Vector3(0, 90, 0), 0.5f);
            Runtime.Frames(16);
            Assert.Equal(new Vector3(2, 3, 4), Camera.main.transform.position);
            Assert.Equal(90f, Camera.main.transform.eulerAngles.y, 3);
            Assert.Equal(0f, Engine.camera.MovementTimeLeft);
        }
    }
}
