/*
 * Plays and edits timelines, splines and camera moves through the Timeline, Spline and Player
 * windows, and checks the camera device, Miscellaneous and scene tree windows. Helper methods find
 * a named element through UISystems, act on it and advance one frame. Other tests type command
 * lines into Run as a user would. Most tests check three places: the engine's scene objects, the
 * text dump from Shown, and the project XML reloaded from disk through IVE_Main.manager.xmlFile.
 * Answers and picks go into the Prompts queues before the click that raises the question or the
 * file pick.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IveStart;
using UnityEngine;
using UnityEngine.UIElements;
using UnityStandIn;
using Xunit;

namespace IVE.Tests
{
    /// <summary>Timelines, splines and camera moves played and edited through the Timeline, Spline and Player
    /// windows; the camera device, miscellaneous and scene-tree windows.</summary>
    public class Timeline : StageTest
    {

        /// <summary>
        /// Any stops at the first UI system that handles the name. One frame runs whether or not
        /// one did, and the result tells whether any did; Type and Choose work the same way.
        /// </summary>
        static bool Click(string name) { bool ok = UISystems.All.Any(u => u.Click(name)); Runtime.Frame(); return ok; }
        static bool Type(string name, string text) { bool ok = UISystems.All.Any(u => u.Type(name, text)); Runtime.Frame(); return ok; }
        static bool Choose(string name, string value) { bool ok = UISystems.All.Any(u => u.Choose(name, value)); Runtime.Frame(); return ok; }
        /// <summary>
        /// Dumps every UI system into one string, in UISystems.All order.
        /// </summary>
        static string Shown() { var w = new StringWriter(); foreach (var u in UISystems.All) u.Show(w); return w.ToString(); }
        /// <summary>
        /// Reads the current scene on each access, so after a switch to Gallery it returns Gallery.
        /// </summary>
        static IVE_Settings.Scene Showroom => IVE_Main.manager.GetCurrentScene();
        /// <summary>
        /// Resolves the path anew on each read, in whatever scene is current; the out value is
        /// discarded.
        /// </summary>
        static GameObject Poster => Showroom.Find("Object3D/Poster", out _);
        static Vector3 CameraAt => Camera.main.transform.position;
        /// <summary>
        /// Loaded from disk on each read. Element takes the file's first scene, Showroom, so only
        /// its saved timelines are seen.
        /// </summary>
        static XElement SavedTimelines => XElement.Load(IVE_Main.manager.xmlFile).Element("scene").Element("Timelines");

        /// <summary>
        /// Opens the window, waits a frame before choosing from Open_Drop, then runs three frames
        /// before the test reads the window.
        /// </summary>
        static void OpenTimeline(string id)
        {
            ActionManager.Instance.TimeLineAction.Open();
            Runtime.Frame();
            Assert.True(Choose("Open_Drop", id));
            Runtime.Frames(3);
        }

        static void ScrubTo(float seconds)
        {
            // The time is typed into the field and applied with Apply_Btn, and each step is
            // followed by one frame.
            Assert.True(Type("CurrentTimeSec_Field", seconds.ToString()));
            Assert.True(Click("Apply_Btn"));
        }

        /// <summary>
        /// Tolerance is 0.01 in distance, and the failure message shows both vectors.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.01f, $"{expected} != {actual}");

        [Fact]
        public void ScrubPlacesCameraObjectsAndCarousel()
        {
            Start("ive");
            OpenTimeline("Intro");
            ScrubTo(1);
            Near(new Vector3(5, 1, -5), CameraAt);
            Near(new Vector3(0, 1, 5), Poster.transform.position);
            Assert.Equal("Right", Showroom.carouselList[0].WheelCarousel.Scroll.GetChoosenObject().name);
            // The movie event (1 s to 3 s) is sought to its middle.
            ScrubTo(2);
            // Worked example: scrubbing to 2 s, which is 1 s after the event's start, seeks the
            // clip to 1 s.
            Assert.Equal(1, Showroom.Find("Object3D/Clip", out _).GetComponent<IVE_Movie>().MoviePlayer.time, 3);
            ScrubTo(3.5f);
            Near(new Vector3(10, 1, 0), CameraAt);
            Near(new Vector3(2, 1, 5), Poster.transform.position);
            // The Poster is hidden from 4 s on, so it is still visible at 3.5 s.
            Assert.True(Poster.activeSelf);
            ScrubTo(4);
            Assert.False(Poster.activeSelf);
            // Scrubbing back to 0 restores the start pose and shows the Poster again.
            ScrubTo(0);
            Near(new Vector3(0, 1, -10), CameraAt);
            Assert.True(Poster.activeSelf);
            // A click on the ruler's mark 1 goes to 1 s.
            Assert.True(Click("1-Label"));
            Assert.Contains("TextField #CurrentTimeSec_Field: 1.00", Shown());
            Near(new Vector3(5, 1, -5), CameraAt);
        }

        [Fact]
        public void ProjectStillOpensAfterTheCarouselOfATimelineIsRemoved()
        {
            Start("ive", 60);
            ActionManager.Instance.FitoutCarouselEditAction.Open();
            Runtime.Frame();
            // The answer is queued before the click, so the removal's question is answered yes.
            Prompts.Answers.Enqueue("yes");
            Assert.True(Click("remove-carousel_btn"));
            // Intro keeps its track on Carousels/Wheel; the next start opens the project all the same.
            Stage.Open(Stage.WorkDir);
            // The build and the frames run inside Logged, so an exception while opening shows up
            // in the log.
            Assert.DoesNotContain("[exception]", Logged(() => { Assert.True(Scenes.Build("ive")); Runtime.Frames(30); }));
            Assert.True(Showroom.Go.activeSelf);
            Assert.Equal(new Vector3(0, 1, -10), CameraAt);
        }

        [Fact]
        public void PlayAndStopFromTheEditorToolbar()
        {
            Start("ive");
            OpenTimeline("Intro");
            var intro = ActionManager.Instance.TimeLineAction.edited;
            Assert.True(Click("play_btn"));
            // 75 frames in, Intro is still playing with the camera at (10, 1, 0). 90 frames later
            // it has ended, leaving the Poster hidden at its last position.
            Runtime.Frames(75);
            Assert.True(intro.playing);
            Near(new Vector3(10, 1, 0), CameraAt);
            Runtime.Frames(90);
            Assert.False(intro.playing);
            Assert.False(Poster.activeSelf);
            Near(new Vector3(2, 1, 5), Poster.transform.position);
            // Even after the end, stop_btn returns the camera and the Poster to their start state.
            Assert.True(Click("stop_btn"));
            Runtime.Frames(5);
            Near(new Vector3(0, 1, -10), CameraAt);
            Assert.True(Poster.activeSelf);
            Near(new Vector3(0, 1, 5), Poster.transform.position);
        }

        /// <summary>A Ctrl+click on a track's row, at SECONDS from its start.</summary>
        static void CtrlClickRow(string row, float seconds)
        {
            // The position is relative to the row's top-left corner: seconds × 33 px across and 5
            // px down, so 2 s gives (66, 5).
            var ui = UIManager.GetWindowController<TimelineController>().Document.rootVisualElement;
            var target = ui.Q<VisualElement>("Row-Container-" + row);
            target.SendEvent(new ClickEvent { target = target, modifiers = EventModifiers.Control,
                position = target.worldBound.position + new Vector2(seconds * 33f, 5) });
            Runtime.Frames(2);
        }

        /// <summary>A mouse press with MODIFIERS on the event element NAME of the Timeline window.</summary>
        static void Press(string name, EventModifiers modifiers)
        {
            var target = UIManager.GetWindowController<TimelineController>().Document.rootVisualElement.Q<VisualElement>(name);
            // The press lands on the element's centre; MODIFIERS decide what it does, as the
            // editor test shows.
            target.SendEvent(new MouseDownEvent { target = target, modifiers = modifiers, mousePosition = target.worldBound.center });
            Runtime.Frames(2);
        }

        [Fact]
        public void EditorNewTrackEventSaveReopenDelete()
        {
            Start("ive");
            ActionManager.Instance.TimeLineAction.Open();
            Assert.True(Click("New_Btn"));
            Assert.True(Type("TimelineName_Field", "Outro"));
            Assert.True(Choose("Add_Drop", "Object"));
            // Selects Poster in the object list, and add-btn then adds its track.
            Assert.True(Click("Poster"));
            Assert.True(Click("add-btn"));
            // A Ctrl+click at 2 s on the new row opens the event choice; ObjectHide is picked and
            // added, then applied.
            CtrlClickRow("Object - Object3D/Poster", 2);
            Assert.True(Click("ObjectHide"));
            Assert.True(Click("add-btn"));
            Runtime.Frames(2);
            Assert.True(Click("apply_btn"));
            Assert.True(Click("Save_Btn"));
            Runtime.Frames(3);
            // Single also checks that only one Outro was written.
            var saved = SavedTimelines.Elements("timeline").Single(t => (string)t.Attribute("id") == "Outro");
            Assert.Equal("ObjectHide", (string)saved.Element("track").Element("event").Attribute("type"));

            // Reopened, the rows are rebuilt from the saved tracks; the event is removed through its row.
            OpenTimeline("Intro");
            OpenTimeline("Outro");
            Assert.Contains("Element-Object - Object3D/Poster[0]", Shown());
            // Holds the track's list; it is read again after the dialog to see the new start time.
            var events = ActionManager.Instance.TimeLineAction.edited.Tracks[0].Events;
            Assert.Single(events);
            // Ctrl+press opens the event's dialog; Alt+press removes it.
            Press("Element-Object - Object3D/Poster[0]", EventModifiers.Control);
            // The dialog's start slider is set directly, and apply_btn writes it into the event.
            UIManager.GetWindowController<TimelineDialogController>().StartTimeSlider.value = 3;
            Assert.True(Click("apply_btn"));
            Assert.Equal(3, events[0].StartTime);
            Press("Element-Object - Object3D/Poster[0]", EventModifiers.Alt);
            // Read anew after the Alt+press, which leaves the track with no events.
            Assert.Empty(ActionManager.Instance.TimeLineAction.edited.Tracks[0].Events);
            // The track goes through its list row's bin button, once confirmed.
            Prompts.Answers.Enqueue("yes");
            Assert.True(Click("\uf1f8"));
            Assert.Empty(ActionManager.Instance.TimeLineAction.edited.Tracks);
            // The row is gone from the window as well as from the data.
            Assert.DoesNotContain("Row-Container-Object", Shown());

            Prompts.Answers.Enqueue("yes");
            // After confirmation, Clear_Btn removes the timeline from the file and from the scene.
            Assert.True(Click("Clear_Btn"));
            Runtime.Frames(3);
            Assert.DoesNotContain(SavedTimelines.Elements("timeline"), t => (string)t.Attribute("id") == "Outro");
            Assert.DoesNotContain(Showroom.Timelines, t => t.id == "Outro");
        }

        [Fact]
        public void RenameIsSavedOnceAndAChangeClosedWithYesIsSaved()
        {
            Start("ive");
            OpenTimeline("Intro");
            Assert.True(Type("TimelineName_Field", "Opening"));
            Assert.True(Click("Save_Btn"));
            Runtime.Frames(3);
            // Only Opening remains: the rename replaced Intro rather than adding a copy.
            Assert.Equal(new[] { "Opening" }, SavedTimelines.Elements("timeline").Select(t => (string)t.Attribute("id")));
            Assert.Equal(new[] { "Opening" }, Showroom.Timelines.Select(t => t.id));
            // A track removed, then the window closed and the save question answered Yes.
            Prompts.Answers.Enqueue("yes");
            Assert.True(Click("\uf1f8"));
            Prompts.Answers.Enqueue("yes");
            ActionManager.Instance.TimeLineAction.Close();
            Runtime.Frames(3);
            // The track is already gone from the saved timeline, so the change made after the
            // earlier save was written.
            Assert.Equal(3, SavedTimelines.Elements("timeline").Single(t => (string)t.Attribute("id") == "Opening").Elements("track").Count());
        }

        [Fact]
        public void AudioTrackAddedInTheEditorPlaysAfterReopening()
        {
            Start("ive");
            ActionManager.Instance.TimeLineAction.Open();
            Assert.True(Click("New_Btn"));
            Assert.True(Type("TimelineName_Field", "Sound"));
            // Queued so the file pick raised by choosing Audio gets beep.wav from the current
            // directory.
            Prompts.Picks.Enqueue(Path.GetFullPath("beep.wav"));
            Assert.True(Choose("Add_Drop", "Audio"));
            Runtime.Frames(3);
            Assert.True(Click("Save_Btn"));
            Runtime.Frames(3);
            // A restart, so the played track comes from the saved file.
            Stage.Open(Stage.WorkDir);
            Assert.True(Scenes.Build("ive"));
            Runtime.Frames(30);
            OpenTimeline("Sound");
            Assert.True(Click("play_btn"));
            Runtime.Frames(5);
            // Audio plays on the Environment object's AudioSource, with the clip named after the
            // file without its extension.
            var source = IVE_Main.Environment.GetComponent<AudioSource>();
            Assert.Equal("beep", source.clip.name);
            Assert.True(source.isPlaying);
        }

        static Slider PlayerSlider(string name) => UIManager.GetWindowController<PlayerController>().Document.rootVisualElement.Q<Slider>(name);

        [Fact]
        public void CtrlClickOnARowAddsAnEventThatADragMovesAndSaveWrites()
        {
            Start("ive");
            // tools-timeline-btn opens the window, and 'click ctrl' is a Ctrl+click on the named
            // row.
            Run("click tools-timeline-btn\nclick New_Btn\ntype TimelineName_Field Outro\nchoose Add_Drop Object\nclick Poster\nclick add-btn");
            Run("click ctrl Row-Container-Object - Object3D/Poster\nclick ObjectHide\nclick add-btn\nclick apply_btn");
            // The event box is dragged 66 px right before saving, and the saved start is 63.3.
            Run("drag Element-Object - Object3D/Poster[0] 66 0\nclick Save_Btn\nframes 3");
            var saved = SavedTimelines.Elements("timeline").Single(t => (string)t.Attribute("id") == "Outro").Element("track").Element("event");
            Assert.Equal("ObjectHide 63.3", (string)saved.Attribute("type") + " " + (string)saved.Attribute("start_time"));
            // A drag refused for overlap (the Intro's move onto its hide at 4 s) keeps the times it shows.
            Run("choose Open_Drop Intro\nframes 3\ndrag Element-Object - Object3D/Poster[0] 40 0\nclick Save_Btn\nframes 3");
            var move = SavedTimelines.Elements("timeline").Single(t => (string)t.Attribute("id") == "Intro").Elements("track").Single(t => (string)t.Attribute("item") == "Object3D/Poster").Element("event");
            Assert.Equal("1.0 3.0", (string)move.Attribute("start_time") + " " + (string)move.Attribute("end_time"));
        }

        [Fact]
        public void ABoxShrunkToADotAndADotDraggedBeforeZeroAreSavedAsShown()
        {
            Start("ive");
            // The Poster's 2 s move (40 px) shrunk by 36 px is a dot of 0.2 s.
            Run("click tools-timeline-btn\nchoose Open_Drop Intro\nframes 3\ndrag TrackHandle#4 -36 0\nclick Save_Btn\nframes 3");
            var move = SavedTimelines.Element("timeline").Elements("track").Single(t => (string)t.Attribute("item") == "Object3D/Poster").Element("event");
            Assert.Equal("1.0 1.2", (string)move.Attribute("start_time") + " " + (string)move.Attribute("end_time"));
            // The next scene's dot at 0 s, dragged left, stays at 0 s.
            Run("key S\nframes 10\nclick tools-timeline-btn\nchoose Open_Drop Show\nframes 3\ndrag Element-Carousel - Carousels/Ruota[0] -5 0\nclick Save_Btn\nframes 3");
            var gallery = XElement.Load(IVE_Main.manager.xmlFile).Elements("scene").Single(x => (string)x.Attribute("id") == "Gallery");
            // The first event in Gallery is that dot; dragging it before zero leaves it at 0.0.
            Assert.Equal("0.0", (string)gallery.Descendants("event").First().Attribute("start_time"));
        }

        [Fact]
        public void AMoveStoredWithTwoNumbersOpensItsDialog()
        {
            Start("ive", 30, dir =>
            {
                var project = XElement.Load(Path.Combine(dir, "project.xml"));
                // The first ObjectMove in the first scene is given a two-number value, (2, 0).
                project.Element("scene").Descendants("event").First(e => (string)e.Attribute("type") == "ObjectMove").SetAttributeValue("value", "(2, 0)");
                project.Save(Path.Combine(dir, "project.xml"));
            });
            Run("click tools-timeline-btn\nchoose Open_Drop Intro\nframes 3\nclick ctrl Element-Object - Object3D/Poster[0]");
            // Its dialog still opens and shows X as 2.000.
            Assert.Contains("TextField #X_TextField: 2.000", Shown());
        }

        [Fact]
        public void LegacyEventsChainIsLaidOutPlayedAndSavedAsOneTimeline()
        {
            Start("ive", 30, dir =>
            {
                var project = XElement.Load(Path.Combine(dir, "project.xml"));
                // The legacy form: an eventschain whose events carry time and waiting attributes
                // instead of start and end times.
                project.Element("scene").Add(XElement.Parse("<EventsChains><eventschain id='Vecchia'>"
                    + "<event type='ObjectMove' time='2' waiting='3' item='Object3D/Poster' field='translate' value='(0, 2, 0)' />"
                    + "<event type='ObjectHide' item='Object3D/Poster' /></eventschain></EventsChains>"));
                project.Save(Path.Combine(dir, "project.xml"));
            });
            // The move runs 0-2 s and the hide waits for its waiting, 3 s.
            var chain = Showroom.Timelines.Single(t => t.id == "Vecchia");
            Assert.Equal("0-2 3-3", string.Join(" ", chain.OrderedEvents.Select(e => e.StartTime + "-" + e.EndTime)));
            // say runs a voice command given as text, and 80 frames let the move finish.
            Run("say avvia animazione Vecchia\nframes 80");
            // Worked example: the Poster starts at (0, 1, 5) and is translated by (0, 2, 0), which
            // gives (0, 3, 5).
            Near(new Vector3(0, 3, 5), Poster.transform.position);
            Assert.True(Poster.activeSelf);
            // Ten more frames reach the hide at 3 s.
            Runtime.Frames(10);
            Assert.False(Poster.activeSelf);

            // Saved from the Timeline window, the chain becomes one timeline, before and after a restart.
            OpenTimeline("Vecchia");
            Assert.True(Click("Save_Btn"));
            Runtime.Frames(3);
            // Saving drops the eventschain element and writes the times with one decimal.
            Assert.Empty(XElement.Load(IVE_Main.manager.xmlFile).Descendants("eventschain"));
            var saved = SavedTimelines.Elements("timeline").Single(t => (string)t.Attribute("id") == "Vecchia").Descendants("event");
            Assert.Equal("0.0-2.0 3.0-3.0", string.Join(" ", saved.Select(e => (string)e.Attribute("start_time") + "-" + (string)e.Attribute("end_time"))));
            // The chain sits after Intro in the scene, and keeps that order after a restart.
            Assert.Equal(new[] { "Intro", "Vecchia" }, Showroom.Timelines.Select(t => t.id));
            Stage.Open(Stage.WorkDir);
            Assert.True(Scenes.Build("ive"));
            Runtime.Frames(30);
            Assert.Equal(new[] { "Intro", "Vecchia" }, Showroom.Timelines.Select(t => t.id));
        }

        [Fact]
        public void PlayerSwitchesViewsCarouselsAndScenesSetsFpsAndSavesTheChartTitle()
        {
            Start("ive");
            Assert.Contains("Current view: Front", Shown());
            // The carousel tab's scroll buttons turn the wheel while it is in place.
            Assert.True(Click("carousel_tab"));
            Assert.True(Click("scroll-left-to-item-btn"));
            Runtime.Frames(30);
            // One scroll step leaves the wheel on Right, the item the Intro puts there at 1 s.
            Assert.Equal("Right", Showroom.carouselList[0].WheelCarousel.Scroll.GetChoosenObject().name);
            Assert.True(Click("next-carousel-btn"));
            Assert.Contains("Current Carousel: Shelf", Shown());
            // The transition duration is set to 1 before go-next, and 45 frames let the move
            // finish.
            PlayerSlider("transition-duration_slider").value = 1;
            Assert.True(Click("go-next_btn"));
            Runtime.Frames(45);
            Near(new Vector3(10, 1, 0), CameraAt);
            Assert.Contains("Current view: Side", Shown());
            // Stopped half-way, the camera goes back to the view it left.
            Assert.True(Click("go-next_btn"));
            Runtime.Frames(10);
            Assert.True(Click("stop-camera_btn"));
            Runtime.Frames(3);
            // Side's position, (10, 1, 0), is where this second move started.
            Near(new Vector3(10, 1, 0), CameraAt);
            Assert.True(Type("fps_field", "25"));
            // The rate saved stays in force, and the direction desk's slider shows it.
            Assert.True(Click("save-fps_btn"));
            Runtime.Frame();
            Assert.Equal(25, IVE_Main.ForceRenderRate.Rate);
            // The desk slider shows 25 within its range of 20 to 120.
            Assert.Contains("Slider \"\" = 25 (20..120)", Shown());
            // Clicking the scene name switches to Gallery, whose current view is Hall.
            Assert.True(Click("Gallery"));
            Runtime.Frames(10);
            Assert.Equal("Gallery", IVE_Main.manager.GetCurrentScene().id);
            Assert.Contains("Current view: Hall", Shown());
            // The chart tab saves the chart's title into the scene.
            Assert.True(Click("chart-graph_tab"));
            Assert.True(Type("show-title-field", "Sales"));
            Assert.True(Click("save-title-btn"));
            var gallery = XElement.Load(IVE_Main.manager.xmlFile).Elements("scene").Single(x => (string)x.Attribute("id") == "Gallery");
            // The title is read back from the text attribute of Gallery's chart/Text3d element.
            Assert.Equal("Sales", (string)gallery.Element("chart").Element("Text3d").Attribute("text"));
        }

        /// <summary>
        /// Each row gives the mode, the laps, the frames waited after the first 30, and whether the
        /// orbit is still playing then. ONCE with 1 lap and MANY with 2 laps have ended; PINGPONG
        /// and REPEAT go on.
        /// </summary>
        [Theory]
        [InlineData(IVE_Settings.SplineMode.ONCE, 1, 150, false)]
        [InlineData(IVE_Settings.SplineMode.PINGPONG, 1, 150, true)]
        [InlineData(IVE_Settings.SplineMode.MANY, 2, 300, false)]
        [InlineData(IVE_Settings.SplineMode.REPEAT, 1, 400, true)]
        public void PlayerPlaysASplineByModeAndLaps(IVE_Settings.SplineMode mode, int laps, int frames, bool stillPlaying)
        {
            Start("ive");
            var orbit = Showroom.Splines.Single(x => x.id == "Orbit");
            // Mode and laps are set on the scene's spline object before it is chosen and played.
            orbit.splineMode = mode;
            orbit.laps = laps;
            Assert.True(Click("timeline_tab"));
            Assert.True(Choose("select-spline-drop", "Orbit"));
            Assert.True(Click("play_btn"));
            Runtime.Frames(30);
            // After 30 frames the camera is on the orbit, about 5 units from (0, 1, 0).
            Assert.InRange(Vector3.Distance(new Vector3(0, 1, 0), CameraAt), 4.9f, 5.1f);
            Runtime.Frames(frames);
            Assert.Equal(stillPlaying, orbit.playing);
            Assert.True(Click("stop_btn"));
            Runtime.Frames(3);
            Assert.False(orbit.playing);
            // In every mode, stop_btn leaves the camera at (0, 1, -5), also 5 units from the
            // centre.
            Near(new Vector3(0, 1, -5), CameraAt);
        }

        static void WithCamera(string dir)
        {
            // Used as a prepare step, so Cam A exists before the scene is built; DIR is not used.
            RenderHeads.Media.AVProLiveCamera.AVProLiveCameraManager.Devices.Add(new RenderHeads.Media.AVProLiveCamera.AVProLiveCameraDevice("Cam A", 1280, 720));
        }

        /// <summary>
        /// Clicks a menu group and then its entry, and waits two frames for the window.
        /// </summary>
        static void Menu(string group, string entry)
        {
            Assert.True(Click(group));
            Assert.True(Click(entry));
            Runtime.Frames(2);
        }

        [Fact]
        public void CameraDeviceSetsTheViewsPerformerCamera()
        {
            Start("ive", 30, WithCamera);
            Menu("Settings", "Camera Device");
            Assert.Contains("select-live-camera-drop: Camera = Silhouette (Silhouette|Cam A)", Shown());
            Assert.True(Choose("select-live-camera-drop", "Cam A"));
            // Choosing Cam A sets the performer camera's desired device index to 0, and its
            // resolution is then shown.
            Assert.Equal(0, Performer.Play._liveCamera._desiredDeviceIndex);
            Assert.Contains("(1280x720)", Shown());
            Assert.True(Click("flip-horizontal-toggle"));
            // The flip toggle sets FlipX on the performer camera's device.
            Assert.True(Performer.Play._liveCamera.Device.FlipX);
        }

        [Fact]
        public void BothCameraWindowsShowTheSavedFlipAndDeinterlace()
        {
            Start("ive", 30, dir =>
            {
                WithCamera(dir);
                var project = XDocument.Load(Path.Combine(dir, "project.xml"));
                XElement views = project.Root.Element("scene").Element("Views");
                // A performer that uses Cam A with flip and deinterlace is added before Views, and
                // the first view refers to performer index 0.
                views.AddBeforeSelf(XElement.Parse("<performer index='0' name='P'><camera name='Cam A' index='0' flip='true' deinterlace='true' /></performer>"));
                views.Element("view").Add(XElement.Parse("<performer index='0' />"));
                project.Save(Path.Combine(dir, "project.xml"));
            });
            Menu("Settings", "Camera Device");
            Assert.Contains("Flip horizontal = True", Shown());
            Assert.Contains("Deinterlace = True", Shown());
            ActionManager.Instance.FitoutPerformerAction.Open();
            Runtime.Frame();
            // The performer fitout window shows the same saved deinterlace.
            Assert.Contains("deinterlace-toggle = True", Shown());
        }

        [Fact]
        public void MiscellaneousWritesItsFile()
        {
            Start("ive", 30, WithCamera);
            Menu("Settings", "Miscellaneous");
            // The logo is switched on and Cam A is excluded from the live cameras. apply-changes
            // then writes Miscellaneous.json in the current directory.
            Assert.True(Click("show-logo_toggle"));
            Assert.True(Click("live-camera_tab"));
            Assert.True(Click("add-camera-button"));
            Assert.True(Click("Cam A"));
            Assert.True(Click("add-btn"));
            Assert.True(Click("apply-changes-button"));
            var saved = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText("Miscellaneous.json"));
            Assert.True((bool)saved["ShowLogo"]);
            Assert.Equal(new[] { "Cam A" }, saved["excludedLiveCameras"].Select(c => (string)c));
        }

        [Fact]
        public void SceneTreeListsWhatEachSceneHolds()
        {
            Start("ive");
            TreeAction.Instance.Open();
            Runtime.Frame();
            string tree = Shown();
            // Each name must appear after ': ' in the dump. The list covers scenes, items, views,
            // carousels, timelines and splines.
            foreach (string row in new[] { "Showroom", "Gallery", "Objects3d", "Poster", "Views", "Front", "Side", "Carousels", "Wheel", "Right", "Timelines", "Intro", "Splines", "Orbit" })
                Assert.Contains(": " + row, tree);
        }

        static VisualElement SplineOption => UIManager.GetWindowController<SplineOptionController>().Document.rootVisualElement;

        static void OpenSpline(string id)
        {
            ActionManager.Instance.SplineAction.Open();
            Runtime.Frame();
            Assert.True(Choose("Open_Drop", id));
            Runtime.Frames(3);
        }

        [Fact]
        public void SplineOptionsSetCircleAndFixedPointSavedAndPlayed()
        {
            Start("ive");
            OpenSpline("Orbit");
            // The track's edit icon opens the options window.
            Assert.True(Click("\uf304"));
            // The radius slider and the X field are set directly on the options window. A
            // ClickEvent goes to the X field before its value is set.
            SplineOption.Q<Slider>("circle-radius").value = 3;
            var x = SplineOption.Q("lookat-fixedpoint-position").Q<TextField>("X_TextField");
            x.SendEvent(new ClickEvent { target = x });
            x.value = "2";
            Assert.True(Click("apply-change-btn"));
            var saved = XElement.Load(IVE_Main.manager.xmlFile).Element("scene").Element("Splines").Element("spline");
            Assert.Equal("3.000", (string)saved.Element("path").Attribute("radius"));
            // Only X was changed; the saved point keeps Y 1 and Z 0.
            Assert.Equal("(2.000, 1.000, 0.000)", (string)saved.Element("lookAt").Attribute("point"));

            // The project reopened, the options show what was saved, and the spline plays with it.
            Stage.Open(Stage.WorkDir);
            Assert.True(Scenes.Build("ive"));
            Runtime.Frames(30);
            OpenSpline("Orbit");
            Assert.True(Click("\uf304"));
            // After the restart the window shows radius 3 and X 2.000, as saved.
            Assert.Contains("Radius = 3 ", Shown());
            Assert.Equal("2.000", SplineOption.Q("lookat-fixedpoint-position").Q<TextField>("X_TextField").value);
            Assert.True(Click("play_btn"));
            Runtime.Frames(20);
            // The editor plays on its own object, read here as edited.Obj rather than the main
            // camera.
            Transform cam = ActionManager.Instance.SplineAction.edited.Obj;
            Assert.InRange(Vector3.Distance(new Vector3(0, 1, 0), cam.position), 2.9f, 3.1f);
            // Its forward matches the normalised direction to the fixed point (2, 1, 0), so it
            // looks at that point.
            Near((new Vector3(2, 1, 0) - cam.position).normalized, cam.forward);
        }

        [Fact]
        public void PlayFiresAnEventThatStartsWithinTheFirstFrame()
        {
            Start("ive", 30, dir =>
            {
                string path = Path.Combine(dir, "project.xml");
                // Moves the hide from 4.0 s to 0.02 s, inside the first frame of play.
                File.WriteAllText(path, File.ReadAllText(path).Replace("type=\"ObjectHide\" start_time=\"4.0\" end_time=\"4.0\"",
                    "type=\"ObjectHide\" start_time=\"0.02\" end_time=\"0.02\""));
            });
            OpenTimeline("Intro");
            Assert.True(Click("play_btn"));
            Runtime.Frames(10);
            // After 10 frames the Poster is hidden, so an event that starts within the first frame
            // is not skipped.
            Assert.False(Poster.activeSelf);
        }

        [Fact]
        public void NewSplineGetsItsCirclePathFromTheOptionsWindow()
        {
            Start("ive");
            ActionManager.Instance.SplineAction.Open();
            Runtime.Frame();
            Assert.True(Click("New_Btn"));
            // Before a path type is chosen, the look-at mode is None and its drop-down is
            // disabled.
            Assert.Contains("lookat-mode-drop: Look at = None (None|FixedPoint|Spline|Object|NormalWithTransform) [disabled]", Shown());
            Assert.True(Choose("path-type-drop", "Circle"));
            SplineOption.Q<Slider>("spline-duration").value = 8;
            Assert.True(Click("apply-change-btn"));
            // Added six units before the camera, looking at its centre; the window now edits it.
            var added = ActionManager.Instance.SplineAction.edited;
            Assert.Contains(added, Showroom.Splines);
            var saved = XElement.Load(IVE_Main.manager.xmlFile).Element("scene").Element("Splines").Elements("spline").Single(x => (string)x.Attribute("id") == added.id);
            Assert.Equal("8.0", (string)saved.Attribute("time"));
            // Worked example: the camera at (0, 1, -10) plus six units forward gives the centre
            // (0, 1, -4).
            Assert.Equal("(0.000, 1.000, -4.000)", (string)saved.Element("path").Attribute("center"));
            Assert.Equal("FixedPoint", (string)saved.Element("lookAt").Attribute("mode"));
            Assert.Contains("Element-Spline - Camera Circle[4]", Shown());
            Assert.Contains("Look at = FixedPoint", Shown());
            // Once a path exists, the look-at drop-down is enabled.
            Assert.DoesNotContain("NormalWithTransform) [disabled]", Shown());
        }

        [Fact]
        public void PlaysChartCarouselAnimationAndAudioEvents()
        {
            Start("ive");
            // Waits up to 300 frames for the chart data to load, and stops as soon as it has.
            for (int i = 0; i < 300 && !IVE_MainChart.ChartDataManager.Inizialized; i++) Runtime.Frame();
            IVE_Main.manager.SetScene("Gallery");
            Runtime.Frames(3);
            var gallery = IVE_Main.manager.GetCurrentScene();
            // Gallery's charts in order, checked below as charts[0] and charts[3].
            var charts = IVE_MainChart.ChartDataManager.ChartData.Find(d => d.Scene.id == "Gallery").Cluster;
            OpenTimeline("Show");
            // The scene's copy of the chart events is linked to the charts like the editor's: no change shown.
            Assert.Contains("Title: Timeline Show\n", Shown());
            Assert.True(Click("play_btn"));
            Runtime.Frames(40);
            // At 40 frames the wheel is on Due, beep is playing, and the blades animation is
            // between 0.3 and 0.5 of its normalised time.
            Assert.Equal("Due", gallery.carouselList[0].WheelCarousel.Scroll.GetChoosenObject().name);
            var source = IVE_Main.Environment.GetComponent<AudioSource>();
            Assert.Equal("beep", source.clip.name);
            Assert.True(source.isPlaying);
            var blades = gallery.Find("Object3D/Windmill/Blades", out _).GetComponent<Animator>();
            Assert.InRange(blades.GetCurrentAnimatorStateInfo(0).normalizedTime, 0.3f, 0.5f);
            Runtime.Frames(15);
            // 15 frames later chart 0 is shown and the audio has stopped. 15 more and chart 3
            // replaces it.
            Assert.True(charts[0].Go.activeSelf);
            Assert.False(source.isPlaying);
            Runtime.Frames(15);
            Assert.True(charts[3].Go.activeSelf);
            Assert.False(charts[0].Go.activeSelf);
        }

        [Fact]
        public void AChartTrackOnAnObjectThatIsNoChartLeavesTheOthersPlaying()
        {
            string log = Logged(() =>
            {
                Start("ive", 60, dir =>
                {
                    XElement project = XElement.Load(Path.Combine(dir, "project.xml"));
                    // A Chart track on Object3D/Windmill, which is not a chart, is put first in
                    // Show with an event at 0.5 s.
                    project.Descendants("timeline").Single(t => (string)t.Attribute("id") == "Show").AddFirst(XElement.Parse(
                        "<track type='Chart' item='Object3D/Windmill'><event type='ChartSet' start_time='0.5' end_time='0.5' /></track>"));
                    project.Save(Path.Combine(dir, "project.xml"));
                });
                IVE_Main.manager.SetScene("Gallery");
                OpenTimeline("Show");
                ScrubTo(1);
                Assert.True(Click("play_btn"));
                Runtime.Frames(40);
            });
            Assert.DoesNotContain("[exception]", log);
            // The carousel track after it still brings the wheel to Due.
            Assert.Equal("Due", IVE_Main.manager.GetCurrentScene().carouselList[0].WheelCarousel.Scroll.GetChoosenObject().name);
        }

        [Fact]
        public void ATimelineWhoseFirstChartIsTheStandsOpensAndPlays()
        {
            string log = Logged(() =>
            {
                // string.Replace changes every event at 2.0 s in the file to 1.2 s.
                Start("ive", 60, dir => File.WriteAllText(Path.Combine(dir, "project.xml"), File.ReadAllText(Path.Combine(dir, "project.xml"))
                    .Replace("start_time=\"2.0\" end_time=\"2.0\"", "start_time=\"1.2\" end_time=\"1.2\"")));
                IVE_Main.manager.SetScene("Gallery");
                OpenTimeline("Show");
                Assert.True(Click("play_btn"));
                Runtime.Frames(70);
            });
            Assert.DoesNotContain("[exception]", log);
            // After 70 frames the first chart in ChartData.Cluster is active.
            Assert.True(IVE_MainChart.ChartData.Cluster[0].Go.activeSelf);
        }

        [Fact]
        public void AnAttachTakesNothingFromAnotherCarouselsDetach()
        {
            string log = Logged(() =>
            {
                Start("ive", 30, dir =>
                {
                    XElement project = XElement.Load(Path.Combine(dir, "project.xml"));
                    XElement intro = project.Descendants("timeline").Single(t => (string)t.Attribute("id") == "Intro");
                    // Intro's carousel track gets a CarouselDetach at 1.5–2.0 s, and a new track
                    // on Carousels/Shelf gets an attach at 3.0–3.5 s.
                    intro.Elements("track").Single(t => (string)t.Attribute("type") == "Carousel").Add(
                        XElement.Parse("<event type='CarouselDetach' start_time='1.5' end_time='2.0' />"));
                    intro.Add(XElement.Parse("<track type='Carousel' item='Carousels/Shelf'><event type='CarouselAttach' start_time='3.0' end_time='3.5' /></track>"));
                    project.Save(Path.Combine(dir, "project.xml"));
                });
                OpenTimeline("Intro");
                Assert.True(Click("play_btn"));
                // 130 frames run past both events; only the absence of exceptions is checked.
                Runtime.Frames(130);
            });
            Assert.DoesNotContain("[exception]", log);
        }

        [Fact]
        public void CtrlClickBetweenAFreeSplinesPointsInsertsOneThatIsSaved()
        {
            Start("ive");
            // The window opens at its laid-out width; narrowed to 300 px, its row's middle falls between the two points.
            Run("click tools-spline-btn\nclick New_Btn\nclick apply-change-btn\ndrag ResizeHandle#3 -2100 0\nclick ctrl Row-Container-Spline - Camera Free\nclick Save_Btn");
            var saved = XElement.Load(IVE_Main.manager.xmlFile).Element("scene").Element("Splines").Elements("spline").Last();
            // Worked example: the inserted point lies between (-2, 1, -6) and (2, 1, -6) at (0, 1,
            // -6), and is saved in that order.
            Assert.Equal(new[] { "(-2.000, 1.000, -6.000)", "(0.000, 1.000, -6.000)", "(2.000, 1.000, -6.000)" },
                saved.Element("path").Elements("point").Select(p => (string)p.Element("position")));
        }

        [Fact]
        public void SplineEditorPlaysAndSavesTheSpline()
        {
            Start("ive");
            ActionManager.Instance.SplineAction.Open();
            Runtime.Frame();
            Assert.True(Choose("Open_Drop", "Orbit"));
            Runtime.Frames(3);
            Assert.Contains("Element-Spline - camera Circle[3]", Shown());
            Assert.True(Click("play_btn"));
            Runtime.Frames(30);
            // The editor plays a camera spline on its preview camera.
            var orbit = ActionManager.Instance.SplineAction.edited;
            Assert.True(orbit.playing);
            Assert.Equal("SplineCamera", orbit.Obj.name);
            Assert.InRange(Vector3.Distance(new Vector3(0, 1, 0), orbit.Obj.position), 4.9f, 5.1f);
            Assert.True(Click("stop_btn"));
            // The frame that Click runs after stop_btn is enough to stop playing.
            Assert.False(orbit.playing);
            Assert.True(Type("TimelineName_Field", "Ring"));
            Assert.True(Click("Save_Btn"));
            var saved = XElement.Load(IVE_Main.manager.xmlFile).Element("scene").Element("Splines").Element("spline");
            // Saving renames rather than copies: the file's first spline is Ring with the 4 points
            // of Orbit, and Ring is the scene's only spline.
            Assert.Equal("Ring", (string)saved.Attribute("id"));
            Assert.Equal(4, saved.Element("path").Elements("point").Count());
            Assert.Equal("Ring", Showroom.Splines.Single().id);
        }

        [Fact]
        public void SplineClosedInTheEditorMovesTheMainCameraFromThePlayer()
        {
            Start("ive", 30);
            OpenSpline("Orbit");
            // After the editor is closed, playing from the Player moves Camera.main, which is
            // checked by its distance from the orbit centre.
            ActionManager.Instance.SplineAction.Close();
            Assert.True(Click("timeline_tab"));
            Assert.True(Choose("select-spline-drop", "Orbit"));
            Assert.True(Click("play_btn"));
            Runtime.Frames(30);
            Assert.InRange(Vector3.Distance(new Vector3(0, 1, 0), CameraAt), 4.9f, 5.1f);
        }
    }
}
