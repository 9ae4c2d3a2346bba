/*
 * Tests drive the IVE player's live controls the way a user would: they click or choose controls
 * by label or index, press keys, move the mouse, queue speech or feed hand events, advance frames,
 * then check the player's state. Every lookup reads GUIRecorder.LastFrame, the controls drawn in
 * the latest frame, so a frame has to pass after an action before the next control is looked up.
 * StartLive builds the `ive` scene from a fresh project and an IVE.xml with Voice and Gesture on,
 * then waits for the direction desk to be ready. Tests that change static state, such as a key
 * binding or the Kinect connection, put it back in finally blocks.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IveStart;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace IVE.Tests
{
    /// <summary>Live control: the direction desk, keys, the list and prompt windows, voice commands, keyboard and
    /// mouse on the carousel, the Kinect hand, the microphone loopback.</summary>
    public class Desk : StageTest
    {
        /// <summary>
        /// Any stops at the first UI system that handles the name. A frame always runs afterwards
        /// so the next lookup sees the redrawn controls. The result says whether any system took
        /// the click.
        /// </summary>
        static bool Click(string name) { bool ok = UISystems.All.Any(u => u.Click(name)); Runtime.Frame(); return ok; }
        /// <summary>
        /// Works like Click, but for a control that takes a value, such as a slider or a selection
        /// grid.
        /// </summary>
        static bool Choose(string name, string value) { bool ok = UISystems.All.Any(u => u.Choose(name, value)); Runtime.Frame(); return ok; }
        static bool Shown(string label) => GUIRecorder.LastFrame.Any(c => c.Label == label);
        /// <summary>
        /// Labels are compared after trimming, so a label drawn with padding still matches. First
        /// throws if no such control was drawn in the last frame.
        /// </summary>
        static bool Press(string label) => Click(GUIRecorder.LastFrame.First(c => c.Label.Trim() == label).Index.ToString());
        /// <summary>
        /// Gives the index of the control drawn right after the labelled one, such as the button
        /// below a section heading: a heading at index 12 gives "13".
        /// </summary>
        static string After(string label) => (GUIRecorder.LastFrame.First(c => c.Label == label).Index + 1).ToString();
        /// <summary>
        /// Counts sliders from zero in draw order and returns the index of the n-th one.
        /// </summary>
        static string Slider(int n) => GUIRecorder.LastFrame.Where(c => c.Type == "Slider").ElementAt(n).Index.ToString();

        /// <summary>The player with Voice and Gesture on (and EXTRA settings), so the scene holds the desk.</summary>
        static void StartLive(string extra = "", System.Action<XElement> editProject = null)
        {
            // A new folder is opened for each live test; the project.xml edited below is loaded by
            // a relative path.
            Stage.Open(NewFolder());
            if (editProject != null)
            {
                // editProject changes the loaded element in place, and the file is saved before
                // the scene is built, so the build reads the edit.
                XElement project = XElement.Load("project.xml");
                editProject(project);
                project.Save("project.xml");
            }
            // The settings start from the repository's player file; only the copy saved as IVE.xml
            // is changed.
            XElement settings = XElement.Load(Path.Combine(Stage.RepoRoot, "001_LMPvariables", "Resources", "IVE_PLAYER.xml"));
            // A setting with no id attribute gives null from the cast, and null matches neither
            // pattern, so it is left alone.
            foreach (XElement s in settings.Descendants("setting").Where(s => (string)s.Attribute("id") is "Voice" or "Gesture"))
                s.Element("defaultValue").Value = "True";
            // EXTRA is wrapped in a throwaway root so it can hold several setting elements, which
            // are appended to the first group; an empty EXTRA adds nothing.
            settings.Descendants("group").First().Add(XElement.Parse("<x>" + extra + "</x>").Elements());
            settings.Save("IVE.xml");
            // Inizialized is static and can still be true from an earlier test in the same
            // process. Clearing it makes the wait below wait for this build.
            typeof(DirectionDesk).GetProperty("Inizialized").SetValue(null, false);
            Assert.True(Scenes.Build("ive"));
            // The chart desk builds its controls once the charts are loaded.
            for (int i = 0; i < 300 && !DirectionDesk.Inizialized; i++) Runtime.Frame();
            // The wait gives up after 300 frames without failing; the five extra frames let the
            // desk draw its controls before the test looks them up.
            Runtime.Frames(5);
        }

        [Fact]
        public void DeskSwitchesAndOpens()
        {
            StartLive();
            Assert.True(Shown("Scena corrente: Showroom"));
            // The first slider drawn is the render rate: choosing 60 sets ForceRenderRate to 60.
            Choose(Slider(0), "60");
            Assert.Equal(60f, IVE_Main.ForceRenderRate.Rate);
            // Reset keeps the rate that the player reaches running free (here 30 frames a second).
            Press("Reset");
            Runtime.Frames(40);
            Assert.Equal(30f, IVE_Main.ForceRenderRate.Rate);
            // Press takes the first matching label in each new frame. The asserts below give the
            // outcome of the two Enable presses, the Disable press and Show Kinect View: the
            // gesture box and its hand are on, the tool snap is shown, the voice grammar is off
            // and the Kinect colour map is computed.
            Press("Enable"); Press("Enable"); Press("Disable"); Press("Show Kinect View");
            Assert.True(IVE_GestureGreenBox.Instance.Enabled && IVE_GestureGreenBox.Instance.Hand.Enabled);
            Assert.True(IVE_GestureGreenBox.Instance.toolSnap.gameObject.activeSelf);
            Assert.False(IVE_Main.PlayerGrammar.Enabled);
            Assert.True(KinectManager.Instance.computeColorMap);

            // An item with an animation and a part that can be hidden; the desk lists them on entering the scene.
            IVE_Settings.Scene showroom = IVE_Main.manager.GetCurrentScene();
            IVE_Settings.Item poster = showroom.object3dList.Find(i => i.id == "Poster");
            // The lamp is a child of the poster and is registered as its activable part, so HIDE
            // and SWITCH can be checked through activeSelf.
            GameObject lamp = new GameObject("Lamp");
            lamp.transform.SetParent(poster.go.transform);
            poster.go.AddComponent<IVE_ActivateManager>().ActivableList.Add(new IVE_Activate(lamp));
            IVE_AnimatorManager animator = poster.go.AddComponent<IVE_AnimatorManager>();
            IVE_Main.manager.AddAnimation(showroom, poster);
            IVE_Main.manager.AddActivable(showroom, poster);

            // Leaving for Gallery and coming back to Showroom re-enters the scene, which is when
            // the desk lists the new animation and activable.
            Press("Gallery");
            Runtime.Frames(3);
            Assert.Equal("Gallery", IVE_Main.manager.GetCurrentScene().id);
            // Gallery has only the Hall view, so the camera list holds that single entry.
            Assert.Equal(new[] { "Hall" }, DirectionDesk.CameraList.Select(c => c.name));
            Press("Showroom");
            Runtime.Frames(3);
            // The control drawn after the heading opens that section; FORWARD then starts the
            // first animation, index 0.
            Click(After("Animazioni"));
            Press("FORWARD");
            Assert.Equal(0, animator.IndexPlaying);
            Click(After("Abilita/Disabilita"));
            Press("HIDE");
            Assert.False(lamp.activeSelf);
            // SWITCH flips the part's state, so the lamp hidden by HIDE comes back.
            Press("SWITCH");
            Assert.True(lamp.activeSelf);
            File.Copy("project.xml", "other.xml");
            // Open takes its file from the Picks queue, so the path is queued before the press;
            // twenty frames let the other project load.
            Prompts.Picks.Enqueue(Path.GetFullPath("other.xml"));
            Press("Open");
            Runtime.Frames(20);
            // Both paths go through GetFullPath, so a relative and an absolute form of the same
            // file compare equal.
            Assert.Equal(Path.GetFullPath("other.xml"), Path.GetFullPath(IVE_Main.IveSceneManager));
            Assert.True(Shown("Scena corrente: Showroom"));
        }

        [Fact]
        public void DeskShowsItsViewsAndDrivesCarouselTimelineAndCamera()
        {
            // A book in the carousel and a third view.
            StartLive(editProject: p =>
            {
                // First throws unless the project has a carousel with id Wheel. The book is added
                // to it, and the Top view is added to the first Views element.
                p.Descendants("carousel").First(c => (string)c.Attribute("id") == "Wheel")
                    .Add(XElement.Parse("<item id=\"Tome\" type=\"BOOK\" path=\"book.xml\"><foreground time=\"0.5\" /></item>"));
                p.Descendants("Views").First().Add(XElement.Parse("<view id=\"Top\"><camera><position>(0, 9, 0)</position></camera></view>"));
            });
            Assert.Equal(new[] { "Front", "Side", "Top" }, DirectionDesk.CameraList.Select(c => c.name));
            // A positive width means each view has a thumbnail rect on the desk.
            Assert.All(DirectionDesk.CameraList, c => Assert.True(c.rect.width > 0));
            Press("<<");
            Assert.Equal(0, Object.FindObjectOfType<DirectionDesk>().ViewScroll);
            // A click on a thumbnail picks the next view.
            Rect top = DirectionDesk.CameraList[2].rect;
            // The rect is in fractions of the screen, so its centre is scaled by the screen size:
            // on a 1920 by 1080 screen a centre of (0.5, 0.5) becomes (960, 540).
            Runtime.MousePosition = new Vector3(top.center.x * Screen.width, top.center.y * Screen.height);
            Runtime.PressKey(KeyCode.Mouse0);
            Runtime.Frames(2);
            Assert.True(Shown("Prossima Vista: Top"));
            Press("Show");
            // Moving the item to the foreground detaches it from the carousel, and moving it back
            // attaches it again; twenty frames let each move finish.
            Press("Move Item Left Foreground");
            Runtime.Frames(20);
            Assert.True(IVE_Gesture.carousel.detached);
            Press("Move Item Left Background");
            Runtime.Frames(20);
            Assert.False(IVE_Gesture.carousel.detached);
            Press("Tome");
            Runtime.Frames(20);
            Press("Move Item Tome Foreground");
            Runtime.Frames(20);
            // The book is found from the item that is detached at this point, the Tome just
            // brought forward.
            IVE_BookPro book = IVE_Main.BookUtils.GetBook(IVE_Gesture.carousel.DetachedItem.gameObject);
            Press("Go to Next Page");
            Assert.Equal(1, book.CurrentPaper);
            Press("Move Item Tome Background");
            Runtime.Frames(20);
            // The switch to the next view has no delay, so five frames are enough for Top to
            // become the current view.
            Press("Vai alla prossima vista in 0 secondi");
            Runtime.Frames(5);
            Assert.Equal("Top", IVE_Main.manager.GetCurrentView().id);
            Press("Show");
            // PLAY and STOP act on the first timeline of the current scene.
            Press("PLAY");
            Assert.True(IVE_Main.manager.GetCurrentScene().Timelines[0].playing);
            Press("STOP");
            Assert.False(IVE_Main.manager.GetCurrentScene().Timelines[0].playing);
        }

        [Fact]
        public void ChartDeskPlaysTheScoreAnimationAndTogglesTheGreenScreen()
        {
            StartLive();
            // Each GreenScreen press flips Performer.Play.ckag.enabled: it goes off with the first
            // press and on again with the second.
            Press("GreenScreen");
            Assert.False(Performer.Play.ckag.enabled);
            Press("GreenScreen");
            Assert.True(Performer.Play.ckag.enabled);
            Press("Gallery");
            Runtime.Frames(3);
            Assert.True(Shown("Postazioni Dati"));
            Press("VENDITE");
            // The grid is found by type, not by label, and set to PUNTI; forty frames let the
            // chart data load.
            Choose(GUIRecorder.LastFrame.First(c => c.Type == "SelectionGrid").Index.ToString(), "PUNTI");
            Runtime.Frames(40);
            Press("Esegui Score Animation in 2 secondi");
            Runtime.Frames(30);
            var stands = IVE_MainChart.ChartData.Cluster[3].Stands;
            // Thirty frames into the score animation, the two stands of cluster 3 show 20 and 35.
            // Forty frames later they show 40 and 70, twice those values.
            Assert.Equal(new[] { "20", "35" }, stands.Select(s => s.RisultatoText.text));
            Runtime.Frames(40);
            Assert.Equal(new[] { "40", "70" }, stands.Select(s => s.RisultatoText.text));
        }

        [Fact]
        public void KeyboardCarouselAndMouseManipulationOfAnItem()
        {
            // A key bound to a setting that is not a button (its key code once kept a trailing '+').
            StartLive("<setting id=\"CarouselNext\" guiType=\"Text\"><label>Next item</label><keyCode>N</keyCode></setting>");
            // CarouselNext is static, so the finally block puts LeftArrow back for tests that run
            // later in the same process.
            try
            {
                Assert.Equal(KeyCode.N, IVE_Gesture.Gesture.CarouselNext);
                // N moves the choice to the next item, from the starting one to Right.
                Runtime.PressKey(KeyCode.N);
                Runtime.Frames(20);
                GameObject chosen = IVE_Gesture.carousel.GetChoosenObject();
                Assert.Equal("Right", chosen.name);

                // The pointer is put on the chosen item's screen position before the
                // Control-click.
                Runtime.MousePosition = Camera.main.WorldToScreenPoint(chosen.transform.position);
                // Held for two frames: the first one only takes the pointer's place.
                for (int i = 0; i < 2; i++) { Runtime.PressKey(KeyCode.LeftControl); Runtime.PressKey(KeyCode.Mouse0); Runtime.Frame(); }
                Runtime.Frames(20);
                // The Control-click detaches the item and brings it to the foreground.
                Assert.True(IVE_Gesture.carousel.detached);
                Assert.Equal(IVE_Animation.ForeBack.Foreground, chosen.GetComponent<IVE_Animation>().fbStatus);
            }
            finally { IVE_Gesture.Gesture.CarouselNext = KeyCode.LeftArrow; }
        }

        [Fact]
        public void ListAndPromptWindowsReturnTheirButtonKeyAndValue()
        {
            Start("ive");
            (WindowButton, int, string) got = default;
            // The list options are set before the window opens, so the window lists Alpha and
            // Beta; the callback records button, key and value.
            Engine.window.listOption = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>> { new(1, "Alpha"), new(2, "Beta") };
            Engine.window.AttivaMessaggio(WindowType.Lista, (b, k, v) => got = (b, k, v), "Pick one", "", false, true);
            Runtime.Frame();
            // Picking an entry reports Select with that entry's own key and text: 2 and Beta.
            Press("Beta");
            Assert.Equal((WindowButton.Select, 2, "Beta"), got);

            Engine.window.AttivaMessaggio(WindowType.Prompt, (b, k, v) => got = (b, k, v), "Name?");
            Runtime.Frame();
            // Text is typed into the prompt field by its control name; the next frame lets the
            // field keep it before Conferma is pressed.
            Assert.True(UISystems.All.Any(u => u.Type("MessageWindowsPromptTextField", "Studio")));
            Runtime.Frame();
            Press("Conferma");
            // Confirming reports Si, key 0 and the typed text, and the window closes.
            Assert.Equal((WindowButton.Si, 0, "Studio"), got);
            Assert.False(Engine.window.windowActive);
        }

        [Fact]
        public void SpokenCommandsDoWhatTheirTagsName()
        {
            StartLive();
            // Building the scene writes a voice command file per scene, and the Showroom one names
            // Poster.
            Assert.Contains(">Poster<", File.ReadAllText("VoiceCommandFiles/Showroom.xml"));
            // An item by name, by number, the next one, and by "elemento" and its number.
            foreach (var (phrase, chosen) in new[] { ("scorri Right", "Right"), ("scorri uno", "Left"), ("scorri successiva", "Right"), ("elemento uno", "Left") })
            {
                // Each phrase is queued as speech, and twenty frames let the carousel turn to the
                // item it names.
                Prompts.Speech.Enqueue(phrase);
                Runtime.Frames(20);
                Assert.Equal(chosen, IVE_Gesture.carousel.GetChoosenObject().name);
            }
            // The page of the book framed last.
            Prompts.Speech.Enqueue("inquadra Book");
            // Both phrases are queued together, so the page turn goes to the book that was just
            // framed.
            Prompts.Speech.Enqueue("pagina successiva");
            Runtime.Frames(2);
            Assert.Equal(1, IVE_Main.BookUtils.GetAutoFlip(GameObject.Find("Book")).GetComponent<BookUtility.BookPro>().CurrentPaper);
            Prompts.Speech.Enqueue("inquadra Poster");
            Runtime.Frame();
            Assert.Equal("Poster", IVE_Main.PlayerGrammar.LastSelectedObject);
            Assert.Equal(new Vector3(0, 1, 2), Camera.main.transform.position);
            Prompts.Speech.Enqueue("inquadra vista Side");
            Runtime.Frame();
            Assert.Equal("Side", IVE_Main.manager.GetCurrentView().id);
            Prompts.Speech.Enqueue("inquadra scena successiva");
            Runtime.Frame();
            Assert.Equal("Gallery", IVE_Main.manager.GetCurrentScene().id);
            // Changing scene switches the speech grammar to that scene's file.
            Assert.EndsWith("Gallery.xml", VoiceRecognition.GrammarPath);
        }

        [Fact]
        public void VoiceCommandListsShowThePhrasesAndTheMicrophone()
        {
            StartLive();
            // A plugged device appears after one frame: the voice list shows the grammar path and
            // the microphone name on two lines.
            Microphone.Plugged.Add("Desk Mic");
            Runtime.Frame();
            Assert.True(Shown(VoiceRecognition.GrammarPath + System.Environment.NewLine + "Desk Mic"));
            Assert.True(Shown("Poster") && Shown("OggettoCarousel"));
            // X closes the command list, so the carousel entry is no longer drawn.
            Press("X");
            Assert.False(Shown("OggettoCarousel"));

            Click("Settings");
            Click("Voice Command List");
            var shown = new StringWriter();
            // Every UI system writes its controls as text, and the combined text is searched.
            foreach (var u in UISystems.All) u.Show(shown);
            Assert.Contains("Microfono attivo: Desk Mic", shown.ToString());
            Assert.Contains("Label: Poster", shown.ToString());
        }

        [Fact]
        public void KinectHandColoursTheCursorAndTakesOnlyAStillGrip()
        {
            StartLive();
            // Two Enable presses, as in the first test, turn the gesture control on.
            Press("Enable"); Press("Enable");
            var cursor = InteractionManager.Instance.guiHandCursor;
            try
            {
                // The sensor is marked connected with a tracked user, so the fed hand events are
                // taken; the finally block clears both for later tests.
                KinectManager.SensorConnected = true;
                KinectManager.TrackedUserId = 7;
                InteractionManager.FeedHand(true, new Vector3(0.5f, 0.5f, 0), InteractionManager.HandEventType.Release);
                Runtime.Frames(2);
                Assert.Equal(Color.green, cursor.color);
                // A grip where the hand was released turns the cursor from green to red.
                InteractionManager.FeedHand(true, new Vector3(0.5f, 0.5f, 0), InteractionManager.HandEventType.Grip);
                Runtime.Frame();
                Assert.Equal(Color.red, cursor.color);
                // The hand is released at x 0.1 and grips at 0.6. The cursor stays green, so a
                // grip made while moving is not taken.
                InteractionManager.FeedHand(true, new Vector3(0.1f, 0.5f, 0), InteractionManager.HandEventType.Release);
                Runtime.Frame();
                InteractionManager.FeedHand(true, new Vector3(0.6f, 0.5f, 0), InteractionManager.HandEventType.Grip);
                Runtime.Frame();
                Assert.Equal(Color.green, cursor.color);
            }
            finally { KinectManager.SensorConnected = false; KinectManager.TrackedUserId = 0; }
        }

        [Fact]
        public void MicrophoneLoopsBackTheFirstDevice()
        {
            Start("ive");
            Microphone.Plugged.Add("Desk Mic");
            // StartStream plays the first plugged device through the component's AudioSource on a
            // loop, with a clip of 44100 samples.
            MicrophoneInput.Instance.StartStream();
            AudioSource source = MicrophoneInput.Instance.GetComponent<AudioSource>();
            Assert.True(source.isPlaying && source.loop);
            Assert.Equal(44100, source.clip.samples);
            MicrophoneInput.Instance.StopStream();
            Assert.False(source.isPlaying);
        }

        [Fact]
        public void KeyCodesAndTheSettingsReport()
        {
            Start("ive");
            // GetKeyCode matches each part of a combination without regard to case and returns it
            // capitalised; an unknown key gives null.
            Assert.Equal("LeftControl+K", Engine.setting.GetKeyCode("leftcontrol+k"));
            Assert.Null(Engine.setting.GetKeyCode("nokey"));
            // Only settings marked reportable appear in the report, so marking CameraPanSpeed adds
            // its element.
            Engine.setting.getSettingBaseFromId("CameraPanSpeed").reportable = true;
            Assert.NotNull(Engine.setting.getReportSettings().Element("CameraPanSpeed"));
        }
    }
}
