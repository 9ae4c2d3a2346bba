/*
 * Runs a timeline editor. It loads one of the current scene's timelines into a working copy, lets
 * the user add tracks and events through a selection window and an event-settings dialog, previews
 * the result in the scene, and writes it back into the scene XML. Two timelines are kept: original
 * holds the last loaded or saved state and edited is a copy that the UI changes; Changes compares
 * the two. Most edits follow one path: change edited, call edited.Init(currentScene, false), then
 * call IVE_Timeline.Instance.Timeline(edited, time) to re-evaluate the preview at the tracker
 * position. Adding an event is a multi-step flow that shares currentOperation, currentTrack and
 * currentEvent across the selection window, AddEventToTimeline, OnEventSettings and the dialog's
 * Apply button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using BelneTec;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;
using ExtensionFilter = SFB.ExtensionFilter;
using StandaloneFileBrowser = SFB.StandaloneFileBrowser;
using TextField = UnityEngine.UIElements.TextField;

/// <summary>
/// Plugs into BaseAction through the MouseOver, Open, ApplyChanges, Reset and Changes overrides,
/// and drives the TimelineController window together with two helper windows.
/// </summary>
public class TimeLineAction : BaseAction
{
    /// <summary>
    /// Main timeline window: track rows, tracker time, the open and name fields, and the play
    /// toolbar.
    /// </summary>
    private TimelineController controller;
    private IVE_Settings.Scene currentScene;
    /// <summary>
    /// Shared pick list, used to choose a track's item, an event type, or the object a movie plays
    /// on.
    /// </summary>
    private IveSelectionWindowController selectionController;
    /// <summary>
    /// Per-event settings dialog; its sliders and fields are read back in
    /// DialogController_OnApplyButton.
    /// </summary>
    private TimelineDialogController dialogController;

    /// <summary>
    /// Working copy that every edit changes; it is rebuilt from original by CopyFrom when a
    /// timeline is opened, created or reset.
    /// </summary>
    public IVE_Settings.Timeline edited = new IVE_Settings.Timeline();
    /// <summary>
    /// Last loaded or saved state; Changes compares edited against it, and ApplyChangesCoroutine
    /// copies edited into it after a save.
    /// </summary>
    public IVE_Settings.Timeline original = new IVE_Settings.Timeline();
    /// <summary>
    /// Name typed in the name field; edited.id only takes it on save, and any difference from
    /// edited.id counts as an unsaved change.
    /// </summary>
    private string editedNewName = "";
    /// <summary>
    /// Step in seconds used by the previous and next frame buttons.
    /// </summary>
    private float frame = 0.034f; // 1/29 = 0.034

    public override bool MouseOver => controller.MouseOver;

    /// <summary>
    /// On hide, the preview is first set to time 0 of the timeline being closed, then all working
    /// state is replaced by empty timelines, so the next Open starts clean.
    /// </summary>
    private void Start()
    {
        base.Start();
        controller = UIManager.GetWindowController<TimelineController>();
        InitWindowController(controller.WindowController);
        selectionController = UIManager.GetWindowController<IveSelectionWindowController>();
        dialogController = UIManager.GetWindowController<TimelineDialogController>();
        CloseWindowController.OnHideWindow += () =>
        {
            dialogController.Dispose();
            selectionController.Dispose();
            controller.Clear();
            controller.Dispose();
            // Runs before edited is replaced, so the scene is returned to the start state of the
            // timeline that was open.
            IVE_Timeline.Instance.Timeline(edited,0);
            edited = new IVE_Settings.Timeline();
            original = new IVE_Settings.Timeline();
            editedNewName = "";
        };
        // Toolbar handlers are attached later, once the controller reports Started.
        StartCoroutine(InitPlayToolbar());
        
    }
    
    /// <summary>
    /// Connects the window and dialog events to the handlers below; Open calls it before each
    /// showing of the window.
    /// </summary>
    private void InitAction()
    {
        controller.OnNewBtn += OnNewTimeline;
        controller.OnOpenDrop += OnOpenTimeline;
        
        controller.OnSaveBtn += ApplyChanges;
        controller.OnResetBtn += Reset;
        controller.OnClearBtn += Remove;

        controller.OnAddTrack += OnAddTrack;
        controller.OnTrackRemove += OnTrackRemove;

        controller.OnAddElement += OnAddElement;
        controller.OnElementRemove += OnElementRemove;
        controller.OnEventSettings += OnEventSettings;
        controller.OnElementChanged += OnElementChanged;

        // Both handlers ignore the float they are passed and re-read controller.CurrentTime inside
        // OnTrackerMoving.
        controller.OnTrackerMoving += delegate(float _) { OnTrackerMoving(); };
        controller.OnTimelineContainerClicked += delegate(float _) { OnTrackerMoving(); };

        // Only the pending name is stored here; the rename happens in ApplyChangesCoroutine.
        controller.OnTimelineNameChanged += name => { editedNewName = name; };
        selectionController.OnGameObjectClicked += SelectionController_OnGameObjectClicked;
        selectionController.OnItemClicked += AddEventToTimeline;
        selectionController.WindowController.CloseWindowController.OnCloseButton += SelectionController_OnCloseButton;
        
        dialogController.OnApplyButton += DialogController_OnApplyButton;
        dialogController.OnCancelButton += DialogController_OnCancelButton;
        // Sets the duration to the spline's own time, so a Spline event runs exactly one pass of
        // its spline.
        dialogController.OnSetSplineLength += delegate
        {
            dialogController.DurationSlider.SetValueWithoutNotify(currentEvent.Spline.time);
        };
        dialogController.OnLeftSideButton += DialogController_OnLeftSideButton;
        dialogController.OnRightSideButton += DialogController_OnRightSideButton;
        dialogController.OnSetMovieLenght += delegate
        {
            // Sets the duration to the clip length of the movie player.
            dialogController.DurationSlider.SetValueWithoutNotify(
                (float) currentEvent.Movie.MoviePlayer.length);
        };
        dialogController.OnPlayOnBtn += OpenSelectionOptions;
        // Turning the toggle on opens the picker for a target renderer; turning it off moves the
        // movie back onto its own object.
        dialogController.OnPlayObjectToggle += (on) =>
        {
            if (on)
                OpenSelectionOptions();
            else
                PlayObjectToggleOff();
        };
        
        // The material index and both flip flags are applied to the movie at once, so the preview
        // follows the dialog before Apply is pressed.
        dialogController.OnMaterialIndexSlider += (value) =>
        {
            currentEvent.Movie.item.movie.materialIndex = value;
            currentEvent.Movie.item.movie.UpdatePlayOnObject(currentEvent.Movie.item.movie.materialIndex);
        };
        dialogController.OnFlipHorizontalToggle += (value) =>
        {
            currentEvent.Movie.item.movie.flipHorizontal = value;
            currentEvent.Movie.item.movie.UpdatePlayOnObject(currentEvent.Movie.item.movie.materialIndex);
        };
        dialogController.OnFlipVerticalToggle += (value) =>
        {
            currentEvent.Movie.item.movie.flipVertical = value;
            currentEvent.Movie.item.movie.UpdatePlayOnObject(currentEvent.Movie.item.movie.materialIndex);
        };
        
    }

    /// <summary>
    /// Opens the window and then loads the timeline with that id; the drop value is set without
    /// notify so OnOpenDrop does not load it a second time.
    /// </summary>
    public void Open(string id)
    {
        Open();
        OnOpenTimeline(id);
        controller.OpenDrop.SetValueWithoutNotify(id);
    }

    /// <summary>
    /// The add drop stays disabled until a timeline is loaded; InitValues enables it again.
    /// </summary>
    public override void Open()
    {
        InitAction();
        Init();
        controller.AddDrop.SetEnabled(false);
        UIManager.ShowWindow<TimelineController>();
    }

    /// <summary>
    /// Refreshes currentScene and fills the open list with the ids of that scene's timelines; it is
    /// called again after a save, a remove, or a scene change.
    /// </summary>
    private void Init()
    {
        currentScene = IVE_Main.manager.GetCurrentScene();
        List<string> timelines = new List<string>();
        foreach (IVE_Settings.Timeline timeline in currentScene.Timelines)
            timelines.Add(timeline.id);
        controller.UpdateOpenList(timelines);
    }

    private IEnumerator InitPlayToolbar()
    {
        // The toolbar handlers are attached only after controller.Started is true.
        yield return new WaitUntil(() => controller.Started);
        controller.ToolbarController.OnPreviousFrameButton += ToolbarController_OnPreviousFrame;
        controller.ToolbarController.OnNextFrameButton += ToolbarController_OnNextFrame;
        controller.ToolbarController.OnRewindButton += ToolbarController_OnRewind;
        controller.ToolbarController.OnPlayButton += ToolbarController_OnPlay;
        // Pause and Stop share the rewind handler, so each one stops playback and returns the
        // tracker to 0.
        controller.ToolbarController.OnPauseButton += ToolbarController_OnRewind;
        controller.ToolbarController.OnStopButton += ToolbarController_OnRewind;
    }

    /// <summary>
    /// Clearing edited.playing ends the MoveTrackerOnPlay loop. The new time is clamped at 0, so
    /// with the tracker at 0.02 the step gives -0.014 and the tracker goes to 0.
    /// </summary>
    private void ToolbarController_OnPreviousFrame(ClickEvent evt)
    {
        edited.playing = false;
        float time = controller.CurrentTime - frame;
        if (time < 0)
            time = 0;
        controller.SetCurrentTime(time);
        OnTrackerMoving();
    }

    /// <summary>
    /// Same as the previous-frame step, but moving forward and clamped at edited.Duration, so the
    /// tracker never passes the timeline's end.
    /// </summary>
    private void ToolbarController_OnNextFrame(ClickEvent evt)
    {
        edited.playing = false;
        float time = controller.CurrentTime + frame;
        if (time > edited.Duration)
            time = edited.Duration;
        controller.SetCurrentTime(time);
        OnTrackerMoving();
    }

    /// <summary>
    /// Stops the timeline's playback, puts the tracker at 0, and previews that instant.
    /// </summary>
    private void ToolbarController_OnRewind(ClickEvent evt)
    {
        edited.playing = false;
        IVE_Timeline.Instance.Stop(edited);
        controller.SetCurrentTime(0);
        OnTrackerMoving();
    }

    /// <summary>
    /// Shows the state at 0 first, then starts the timeline's playback and a second coroutine that
    /// keeps the tracker in step with it.
    /// </summary>
    private void ToolbarController_OnPlay(ClickEvent evt)
    {
        controller.SetCurrentTime(0);
        OnTrackerMoving();
        StartCoroutine(IVE_Timeline.Instance.Play(edited));
        StartCoroutine(MoveTrackerOnPlay());
    }

    /// <summary>
    /// Waits until edited.playing turns true, then copies IVE_Timeline.Instance.currentTime into
    /// the tracker once per frame. The loop ends when playing is cleared, which the frame-step and
    /// rewind handlers do.
    /// </summary>
    IEnumerator MoveTrackerOnPlay()
    {
        yield return new WaitUntil(() =>edited.playing);
        while (edited.playing)
        {
            controller.SetCurrentTime(IVE_Timeline.Instance.currentTime);
            yield return null;
        }
    }

    /// <summary>
    /// Re-evaluates the scene for edited at the tracker's current time; nearly every edit ends with
    /// this same call.
    /// </summary>
    private void OnTrackerMoving()
    {
        IVE_Timeline.Instance.Timeline(edited, controller.CurrentTime);
    }

    /// <summary>
    /// Marks which multi-step edit is in progress. The selection window, the dialog's Apply button
    /// and the close handlers read it to decide what a click means.
    /// </summary>
    public enum Operation
    {
        None,
        AddTrack,
        AddEvent,
        EditTrack,
        EditEvent
    }

    /// <summary>
    /// Gathers the scene objects that a track of this type can target and shows them in the
    /// selection window. Audio is the exception: it opens a file browser and builds its track in
    /// LoadAudio instead. With no candidates, a message is shown and nothing opens.
    /// </summary>
    private void OnAddTrack(IVE_Settings.TrackType trackType)
    {
        // Kept for AddTrackToTimeline, which runs later when an item is clicked.
        newTrackType = trackType;
        IVE_Settings.Scene currentScene = IVE_Main.manager.GetCurrentScene();
        List<GameObject> objects = new List<GameObject>();
        switch (trackType)
        {
            case IVE_Settings.TrackType.Object:
            case IVE_Settings.TrackType.CustomFX:
                foreach (var go in currentScene.object3dList)
                    objects.Add(go.go);
                break;
            case IVE_Settings.TrackType.Scene:
                foreach (var go in IVE_Main.manager.Scenes)
                    objects.Add(go.Go);
                break;
            case IVE_Settings.TrackType.View:
            case IVE_Settings.TrackType.Camera:
                foreach (var go in currentScene.viewList)
                    objects.Add(go.Go);
                break;
            case IVE_Settings.TrackType.Spline:
                foreach (var spline in currentScene.Splines)
                {
                    // Each spline is looked up by the path "Spline/" plus its id; splines with no
                    // such object are left out of the list.
                    var go = currentScene.Find("Spline/" + spline.id, out _);
                    if (go)
                        objects.Add(go);
                }
                break;
            case IVE_Settings.TrackType.Animation:
                foreach (var go in currentScene.animationList)
                    objects.Add(go.gameObject);
                break;
            case IVE_Settings.TrackType.Carousel:
                foreach (var go in currentScene.carouselList)
                    objects.Add(go.go);
                break;
            case IVE_Settings.TrackType.Audio:
                ExtensionFilter[] extensions = new[]
                {
                    new SFB.ExtensionFilter("Sound Files", Constants.AudioExt)
                };

                string[] paths = StandaloneFileBrowser.OpenFilePanel("Select an Audio File", null, extensions, false);
                // Only the first chosen file is used, and it is loaded in a coroutine; the method
                // returns before the normal selection path.
                if (paths.Length != 0) StartCoroutine(LoadAudio(paths[0]));
                return;
            case IVE_Settings.TrackType.Movie:
                foreach (var go in currentScene.object3dList)
                {
                    if(go.type == IVE_Settings.ItemType.MOVIE)
                        objects.Add(go.go);
                }
                break;
            case IVE_Settings.TrackType.Chart:
                foreach (var go in IVE_MainChart.ChartDataManager.GetChartCluster())
                    objects.Add(go.Go);
                break;
        }

        // Message naming the track type and the scene id; no window opens.
        if (objects.Count == 0)
        {
            Engine.Message(String.Format("Non sono presenti item di tipo {0} all'interno della scena {1}", trackType,
                currentScene.id));
            return;
        }

        // Set only after the candidate check, so an empty list leaves the previous operation
        // unchanged.
        currentOperation = Operation.AddTrack;
        // CustomFX lists the scene's renderers instead of the gathered objects; Scene passes an
        // extra true flag to Initialize.
        if (trackType == IVE_Settings.TrackType.CustomFX)
            selectionController.InitializeRenderers(currentScene);
        else if (trackType == IVE_Settings.TrackType.Scene)
            selectionController.Initialize(objects, true);
        else
            selectionController.Initialize(objects);
        selectionController.WindowController.SetTitleWindow("Select an Item");
        UIManager.ShowWindow<IveSelectionWindowController>();
    }

    /// <summary>
    /// The selection window serves both a new track and the movie play-on target. During AddTrack
    /// the click adds a track; otherwise it is used only when the current track is a Movie track.
    /// Event-type picks arrive through OnItemClicked instead.
    /// </summary>
    private void SelectionController_OnGameObjectClicked(GameObject arg1, string arg2)
    {
        UIManager.HideWindow(selectionController);
        if (currentOperation == Operation.AddTrack)
            AddTrackToTimeline(arg1, arg2);
        else
        {
            if (currentTrack.Type == IVE_Settings.TrackType.Movie)
                SetObjectToPlay(arg1, arg2);
        }
    }

    /// <summary>
    /// Turns the clicked object into the string key that names the track's item, then adds the
    /// track to both the UI and edited. Keys by type: the path for Object and CustomFX, the object
    /// name for Spline, and prefixed ids such as "Carousels/&lt;id&gt;", "Object3D/&lt;id&gt;" and
    /// "Chart/&lt;name&gt;" for Carousel, Movie and Chart.
    /// </summary>
    private void AddTrackToTimeline(GameObject go,String path)
    {
        if (currentOperation != Operation.AddTrack)
        {
            Debug.LogError(string.Format("currentOperation = {0} diverso da AddTrack{1}",currentOperation,Environment.NewLine) +
                "Questo non dovrebbe succedere nella AddTrackToTimeline");
            return;
        }

        IVE_Settings.Scene currentScene = IVE_Main.manager.GetCurrentScene();

        string item = "";

        switch (newTrackType)
        {
            case IVE_Settings.TrackType.Object:
            case IVE_Settings.TrackType.CustomFX:
                item = path;
                break;
            case IVE_Settings.TrackType.Scene:
                item = IVE_Main.manager.Scenes.Find(x => x.Go == go)
                    .id;
                break;
            case IVE_Settings.TrackType.View:
            case IVE_Settings.TrackType.Camera:
                item = currentScene.viewList.Find(x => x.Go == go)
                    .id;
                break;
            case IVE_Settings.TrackType.Spline:
                item = go.name;
                break;
            case IVE_Settings.TrackType.Animation:
                item = currentScene.animationList.Find(x => x.gameObject == go)
                    .name;
                break;
            case IVE_Settings.TrackType.Carousel:
                item = "Carousels/" + currentScene.carouselList.Find(x => x.go == go)
                    .id;
                break;
            case IVE_Settings.TrackType.Audio:
                return;
            case IVE_Settings.TrackType.Movie:
                item = "Object3D/" + currentScene.object3dList.Find(x => x.go == go).id;
                break;
            case IVE_Settings.TrackType.Chart:
                item = "Chart/" + IVE_MainChart.ChartDataManager.GetChartCluster().Find(x => x.Go == go).Name;
                break;
        }

        // A track is identified by type plus item key, so a second track of the same type on the
        // same item is refused with a message.
        if (edited.Tracks.Find(x => (x.Type == newTrackType) && (x.Item == item)) != null)
        {
            Engine.Message(String.Format("Esiste gia' una traccia del tipo {0} - {1}", newTrackType, item));
            return;
        }
        // currentOperation is cleared only when the track was added; after the duplicate message
        // it stays AddTrack.
        controller.AddTrack(newTrackType, item);
        edited.Tracks.Add(new IVE_Settings.Track {Type = newTrackType, Item = item});
        currentOperation = Operation.None;
    }

    /// <summary>
    /// Drops the track matching type and item. Init is re-run so edited's derived state no longer
    /// includes it, the preview is re-evaluated, and currentTrack is cleared.
    /// </summary>
    private void OnTrackRemove(IVE_Settings.TrackType type, string item)
    {
        var track = edited.Tracks.Find(x => (x.Type == type) && (x.Item == item));
        if (track == null) return;
        edited.Tracks.Remove(track);
        edited.Init(currentScene, false);

        IVE_Timeline.Instance.Timeline(edited, controller.CurrentTime);
        currentTrack = null;
    }

    /// <summary>
    /// Handles a drag or resize of an element in the UI. The element is matched by TrackIndex, and
    /// its end is start plus duration: a start of 2.5 and a duration of 1.5 give EndTime 4.
    /// </summary>
    private void OnElementChanged(IVE_Settings.TrackType trackType, string item, IVE_Settings.EventType eventType,
        int idElement, float startTime, float duration)
    {
        var track = edited.Tracks.Find(x => (x.Type == trackType) && (x.Item == item));
        if (track == null) return;
        var ev = track.Events.Find(x => x.TrackIndex == idElement);
        if (ev == null) return;
        ev.StartTime = startTime;
        ev.EndTime = startTime + duration;

        edited.Init(currentScene, false);
        IVE_Timeline.Instance.Timeline(edited, controller.CurrentTime);
    }

    private void OnElementRemove(IVE_Settings.TrackType type, string item, IVE_Settings.EventType eventType,
        int eventIndex)
    {
        var track = edited.Tracks.Find(x => (x.Type == type) && (x.Item == item));
        if (track != null)
        {
            // eventIndex is the row element's ID: the events after it shift down one, as the row's do.
            track.Events.Remove(track.Events.Find(x => x.TrackIndex == eventIndex));
            // For example, removing index 1 from events indexed 0, 1, 2, 3 leaves indexes 0, 1, 2.
            foreach (var ev in track.Events)
                if (ev.TrackIndex > eventIndex)
                    ev.TrackIndex--;
            edited.Init(currentScene, false);
            IVE_Timeline.Instance.Timeline(edited, controller.CurrentTime);
        }
    }

    /// <summary>
    /// Loads an event into the settings dialog and shows it, both for a new event in the add flow
    /// and for editing an existing one. Both sliders are capped at the window's MaxTime. The object
    /// passed to the dialog depends on the track type: the event itself, its movie, or an Option
    /// built from a ChartSwitch event's stored strings.
    /// </summary>
    private void OnEventSettings(IVE_Settings.TrackType trackType, string item, IVE_Settings.EventType eventType,
        int eventIndex)
    {
        currentTrack = edited.Tracks.Find(x => (x.Type == trackType) && (x.Item == item));
        currentEvent = currentTrack.Events.Find(x => x.TrackIndex == eventIndex);
        dialogController.ShowCancelButton();
        // While a new event is being added, ShowCancelButton(false) is called; otherwise the
        // operation becomes EditEvent.
        if (currentOperation == Operation.AddEvent)
            dialogController.ShowCancelButton(false);
        else
            currentOperation = Operation.EditEvent;

        dialogController.StartTimeSlider.highValue = controller.MaxTime;
        // Rounds to one decimal: 3.27 becomes 32.7, which rounds to 33, giving 3.3.
        dialogController.StartTimeSlider.SetValueWithoutNotify(Mathf.Round(currentEvent.StartTime * 10f) / 10f);

        dialogController.DurationSlider.highValue = controller.MaxTime;
        dialogController.DurationSlider.SetValueWithoutNotify(
            Mathf.Round((currentEvent.EndTime - currentEvent.StartTime) * 10f) / 10f);

        switch (trackType)
        {
            case IVE_Settings.TrackType.Object:
            case IVE_Settings.TrackType.Scene:
            case IVE_Settings.TrackType.View:
            case IVE_Settings.TrackType.Camera:
            case IVE_Settings.TrackType.Audio:
            case IVE_Settings.TrackType.Animation:
            case IVE_Settings.TrackType.Spline:
            case IVE_Settings.TrackType.CustomFX:
                UIManager.ShowAndInitializeWindow<TimelineDialogController, (IVE_Settings.EventType, object)>((currentEvent.Type, currentEvent));
                break;
            case IVE_Settings.TrackType.Carousel:
                // Fills the scroll-to drop with the item ids of the carousel whose id matches the
                // track's simple item name, and preselects its first item when there is one.
                if (eventType == IVE_Settings.EventType.CarouselScrollTo)
                {
                    dialogController.ScrollToItemDrop.choices.Clear();
                    var carousel = currentScene.carouselList.Find(x => x.id == currentTrack.SimpleItemName());
                    foreach (IVE_Settings.Item carouselItem in carousel.itemList)
                        dialogController.ScrollToItemDrop.choices.Add(carouselItem.id);
                    if (dialogController.ScrollToItemDrop.choices.Count > 0)
                        dialogController.ScrollToItemDrop.SetValueWithoutNotify(carousel.itemList[0].id);
                }

                UIManager.ShowAndInitializeWindow<TimelineDialogController, (IVE_Settings.EventType, object)>((currentEvent.Type, currentEvent));
                break;
            case IVE_Settings.TrackType.Movie:
                // The flip toggles are shown only for the element at index 0, which is the only
                // one a Movie track can hold because OnAddElement refuses a second.
                if (eventIndex > 0)
                {
                    dialogController.FlipHorizontalToggle.style.display = DisplayStyle.None;
                    dialogController.FlipVerticalToggle.style.display = DisplayStyle.None;
                }
                else
                {
                    dialogController.FlipHorizontalToggle.style.display = DisplayStyle.Flex;
                    dialogController.FlipVerticalToggle.style.display = DisplayStyle.Flex;
                }

                UIManager.ShowAndInitializeWindow<TimelineDialogController, (IVE_Settings.EventType, object)>((currentEvent.Type,
                    currentEvent.Movie.item.movie));
                break;
            case IVE_Settings.TrackType.Chart:

                // ChartSwitch keeps its settings in three vector strings, each with the "in" value
                // before the "out" value, except Value, which holds out first and then in, as
                // written in DialogController_OnApplyButton. A one-element fade vector sets both
                // fade times to that value.
                if (eventType == IVE_Settings.EventType.ChartSwitch)
                {
                    var option = new Option();
                    var field = (float[])Engine.setting.getValFromString("Vector", currentEvent.Field);
                    option.FadeTimeIn = field[0];
                    option.FadeTimeOut = field.Length > 1 ? field[1] : field[0];

                    var component = (string[])Engine.setting.getValFromString("VectorString", currentEvent.Component);
                    // A missing or unparsable effect name falls back to SCALE, for both the in and
                    // the out effect.
                    if (!Enum.TryParse(component[0], out option.FadeEffectIn))
                        option.FadeEffectIn = FadeEffect.SCALE;
                    if (component.Length <= 1)
                        option.FadeEffectOut = FadeEffect.SCALE;
                    else if (!Enum.TryParse(component[1], out option.FadeEffectOut))
                        option.FadeEffectOut = FadeEffect.SCALE;

                    // The first component is the out sliding space and the optional second is the
                    // in sliding space, which defaults to 0.
                    var value = (float[])Engine.setting.getValFromString("Vector", currentEvent.Value);
                    option.EffectOutSlidingSpace = value[0];
                    if (value.Length <= 1)
                        option.EffectInSlidingSpace = 0;
                    else
                        option.EffectInSlidingSpace = value[1];

                    UIManager.ShowAndInitializeWindow<TimelineDialogController, (IVE_Settings.EventType, object)>((currentEvent.Type, option));
                }
                else
                    UIManager.ShowAndInitializeWindow<TimelineDialogController, (IVE_Settings.EventType, object)>((currentEvent.Type, currentEvent));

                break;
        }
    }

    /// <summary>
    /// Finds the nearest event on the track that starts after this one, meaning the smallest
    /// StartTime greater than the current one, and moves the start slider so this event ends where
    /// that one begins. With a duration of 2 and the next event at 7, the slider becomes 5. The
    /// stored StartTime and Duration are used, not the slider values.
    /// </summary>
    private void DialogController_OnRightSideButton()
    {
        float min = Single.MaxValue;
        int id = -1;
        for (int i = 0; i < currentTrack.Events.Count; i++)
        {
            if (currentTrack.Events[i].TrackIndex != currentEvent.TrackIndex)
                if (currentTrack.Events[i].StartTime > currentEvent.StartTime)
                    if (currentTrack.Events[i].StartTime < min)
                    {
                        min = currentTrack.Events[i].StartTime;
                        id = i;
                    }
        }

        // Set without notify, so no slider change event fires; the left-side button below assigns
        // value instead.
        if (id >= 0)
            dialogController.StartTimeSlider.SetValueWithoutNotify(currentTrack.Events[id].StartTime -
                                                                   currentEvent.Duration);
    }

    /// <summary>
    /// Finds the nearest event that starts before this one and sets the start slider to that
    /// event's end. With a start of 1 and a duration of 3, the slider becomes 4. The maximum starts
    /// at -1 so that an event at time 0 still counts.
    /// </summary>
    private void DialogController_OnLeftSideButton()
    {
        float max = -1;
        int id = -1;
        for (int i = 0; i < currentTrack.Events.Count; i++)
        {
            if (currentTrack.Events[i].TrackIndex != currentEvent.TrackIndex)
                if (currentTrack.Events[i].StartTime < currentEvent.StartTime)
                    if (currentTrack.Events[i].StartTime > max)
                    {
                        max = currentTrack.Events[i].StartTime;
                        id = i;
                    }
        }

        if (id >= 0)
            dialogController.StartTimeSlider.value = currentTrack.Events[id].StartTime +
                                                     currentTrack.Events[id].Duration;
    }

    /// <summary>
    /// Writes the dialog's values into currentEvent. It is refused when the dialog's type differs
    /// from the event's or when no add or edit is in progress. For a new event, InitEvent first
    /// resolves the scene references. Instant types get EndTime equal to StartTime, and ranged
    /// types get start plus duration. The controller then validates the new placement, and the
    /// preview is refreshed.
    /// </summary>
    private void DialogController_OnApplyButton(IVE_Settings.EventType eventType)
    {
        if(currentEvent.Type != eventType)
        {
            Debug.LogError(string.Format("currentEvent.Type = {0} diverso da eventType = {1}{2}",currentEvent.Type,eventType,Environment.NewLine) +
                           "Questo non dovrebbe succedere nella DialogController_OnApplyButton");
            return;
        }
        if (currentOperation != Operation.AddEvent && currentOperation != Operation.EditEvent)
        {
            Debug.LogError(string.Format("currentOperation = {0} diverso da AddEvent e EditEvent{1}",currentOperation,Environment.NewLine) +
                           "Questo non dovrebbe succedere nella DialogController_OnApplyButton");
            return;
        }
        
        if (currentOperation == Operation.AddEvent)
            InitEvent(eventType);

        // Saved so that the timing can be rolled back if the controller refuses the new placement.
        var oldStartTime = currentEvent.StartTime;
        var oldEndTime = currentEvent.EndTime;
        
        currentEvent.StartTime = dialogController.StartTimeSlider.value;
        switch (eventType)
        {
            case IVE_Settings.EventType.CarouselDetach:
            case IVE_Settings.EventType.CarouselAttach:
            case IVE_Settings.EventType.Spline:
            case IVE_Settings.EventType.AnimationPlay:
            case IVE_Settings.EventType.AnimationPlayBack:
            case IVE_Settings.EventType.AudioPlay:
                currentEvent.EndTime = dialogController.StartTimeSlider.value + dialogController.DurationSlider.value;
                break;
            case IVE_Settings.EventType.ObjectShow:
            case IVE_Settings.EventType.ObjectHide:
            case IVE_Settings.EventType.ObjectReset:
            case IVE_Settings.EventType.ObjectResetState:
            case IVE_Settings.EventType.CarouselSet:
            case IVE_Settings.EventType.AnimationReset:
            case IVE_Settings.EventType.SceneSet:
            case IVE_Settings.EventType.ViewSet:
            case IVE_Settings.EventType.ChartSet:
                // Instant events have zero length.
                currentEvent.EndTime = currentEvent.StartTime;
                break;
            case IVE_Settings.EventType.CameraMove:
                currentEvent.EndTime = dialogController.StartTimeSlider.value + dialogController.DurationSlider.value;
                // Stored as "1" or "0", as are the other toggles written below.
                currentEvent.Value = dialogController.SetViewToggle.value ? "1" : "0";
                break;
            case IVE_Settings.EventType.CarouselScroll:
                currentEvent.EndTime = dialogController.StartTimeSlider.value + dialogController.DurationSlider.value;
                currentEvent.Field = dialogController.ScrollLeftToggle.value ? "Left" : "Right";
                currentEvent.Value = dialogController.StepToScrollSlider.value.ToString();
                break;
            case IVE_Settings.EventType.CarouselScrollTo:
                currentEvent.EndTime = dialogController.StartTimeSlider.value + dialogController.DurationSlider.value;
                currentEvent.Value = dialogController.ScrollToItemDrop.value;
                break;
            case IVE_Settings.EventType.ChartAnimation:
                currentEvent.EndTime = dialogController.StartTimeSlider.value + dialogController.DurationSlider.value;
                var cluster = IVE_MainChart.ChartData.GetClusterFromGameObject(currentEvent.Object3d);
                if (cluster.Type == DataSetType.InfoStand)
                {
                    currentEvent.Field = dialogController.RandomScoreToggle.value ? "1" : "0";
                    currentEvent.Value = "";
                    for (int i = 0; i < cluster.Stands.Count; i++)
                    {
                        var score = dialogController.Score.Find(x => x.label == cluster.Stands[i].name);
                        if (score != null && float.TryParse(score.value, out float value))
                        {
                            cluster.Stands[i].Score = value;
                            // Each score that parses is both applied to its stand and appended;
                            // the trailing comma is removed after the loop, so scores 3 and 4.5
                            // give "3.00,4.50".
                            currentEvent.Value += value.ToString("N2") + ",";
                        }
                    }

                    if (currentEvent.Value.Length > 0)
                        currentEvent.Value = currentEvent.Value.Remove(currentEvent.Value.Length - 1);
                }
                else
                {
                    if(cluster.Type == DataSetType.Bar)
                        currentEvent.Component = dialogController.BarModeDrop.value;
                    else if(cluster.Type == DataSetType.Pie)
                        currentEvent.Component = dialogController.PieModeDrop.value;
                    else
                        currentEvent.Component = "";
                    
                    // Label in and out times are stored as "(in,out)"; OnEventSettings reads the
                    // same form back for ChartSwitch fades.
                    currentEvent.Field = $"({dialogController.LabelInTimeSlider.value},{dialogController.LabelOutTimeSlider.value})";
                }
                break;
            case IVE_Settings.EventType.ChartIndex:
                currentEvent.Field = dialogController.UpdateVerticalAxisDrop.value;
                currentEvent.Value = dialogController.ChartIndexSlider.value.ToString();
                break;
            case IVE_Settings.EventType.ChartShowLabel:
                currentEvent.Value = dialogController.ShowLabelToggle.value ? "1" : "0";
                break;
            case IVE_Settings.EventType.ChartSwitch:
                currentEvent.Component = "(" + dialogController.EffectInDrop.value + "," +
                                         dialogController.EffectOutDrop.value + ")";
                currentEvent.Field = $"({dialogController.FadeInTimeSlider.value},{dialogController.FadeOutTimeSlider.value})";
                // Out sliding comes first and in sliding second, formatted to three decimals;
                // OnEventSettings reads them back in this order.
                currentEvent.Value = new Vector2(dialogController.EffectOutSlidingSlider.value,dialogController.EffectInSlidingSlider.value).ToString("0.000");
                // Length is the two fades together: a start of 10 with fades of 0.5 and 1 gives
                // EndTime 11.5.
                currentEvent.EndTime = currentEvent.StartTime + dialogController.FadeInTimeSlider.value + dialogController.FadeOutTimeSlider.value;
                break;
            case IVE_Settings.EventType.CustomFX:
                currentEvent.EndTime = dialogController.StartTimeSlider.value + dialogController.DurationSlider.value;
                currentEvent.Component = dialogController.ComponentField.value;
                currentEvent.Field = dialogController.CustomFXField.value;
                // Compared in lower case, so any casing of "MeshRenderer" selects the effect drop.
                if (currentEvent.Component.ToLower() == "meshrenderer")
                    currentEvent.Value = dialogController.SelectEffectDrop.value;
                else
                    currentEvent.Value = dialogController.ValueField.value;
                break;
            case IVE_Settings.EventType.MoviePlay:
                currentEvent.EndTime = dialogController.StartTimeSlider.value + dialogController.DurationSlider.value;
                // The selected object's label is stored only while play-on-object is on; otherwise
                // Component is empty.
                currentEvent.Component = dialogController.PlayObjectToggle.value
                    ? dialogController.SelectedObjectLabel.text
                    : "";
                currentEvent.Field = $"({dialogController.FlipHorizontalToggle.value},{dialogController.FlipVerticalToggle.value})";
                currentEvent.Value = $"({dialogController.PlayObjectToggle.value},{dialogController.MaterialIndexSlider.value})";
                // The dialog values are also pushed onto the movie and applied at once, matching
                // the live handlers wired in InitAction.
                currentEvent.Movie.item.movie.materialIndex = dialogController.MaterialIndexSlider.value;
                currentEvent.Movie.item.movie.flipHorizontal = dialogController.FlipHorizontalToggle.value;
                currentEvent.Movie.item.movie.flipVertical = dialogController.FlipVerticalToggle.value;
                currentEvent.Movie.item.movie.UpdatePlayOnObject(currentEvent.Movie.item.movie.materialIndex);
                break;
            case IVE_Settings.EventType.ObjectMove:
                currentEvent.EndTime = dialogController.StartTimeSlider.value + dialogController.DurationSlider.value;
                currentEvent.Field = dialogController.OperationDrop.value;
                currentEvent.Value = dialogController.ObjectMoveVectorController.GetValue().ToString("0.000");
                break;
        }

        // ChartIndex and ChartShowLabel do not set EndTime in the switch, so their Duration comes
        // from the EndTime the event already had.
        currentEvent.Duration = currentEvent.EndTime - currentEvent.StartTime;

        // If the controller rejects the new start or duration, only the timing is restored; the
        // other fields keep the dialog's values.
        if (!controller.EditTrackElement(currentTrack.Type, currentTrack.Item, eventType,
            currentEvent.TrackIndex, currentEvent.StartTime, currentEvent.Duration))
        {
            currentEvent.StartTime = oldStartTime;
            currentEvent.EndTime = oldEndTime;
            currentEvent.Duration = currentEvent.EndTime - currentEvent.StartTime;
        }

        edited.Init(currentScene, false);

        IVE_Timeline.Instance.Timeline(edited, controller.CurrentTime);
        currentOperation = Operation.None;
    }

    /// <summary>
    /// Ends the operation without touching the event's fields.
    /// </summary>
    private void DialogController_OnCancelButton(IVE_Settings.EventType obj)
    {
        currentOperation = Operation.None;
    }

    /// <summary>
    /// Resolves the scene references a new event needs at playback, starting from the track's item
    /// key. Carousel, animation, spline, view and scene events match on the simple item name;
    /// object, chart and movie events find the object by the full item path.
    /// </summary>
    private void InitEvent(IVE_Settings.EventType eventType)
    {
        string itemName = currentTrack.SimpleItemName();
        switch (eventType)
        {
            case IVE_Settings.EventType.CarouselSet:
            case IVE_Settings.EventType.CarouselScroll:
            case IVE_Settings.EventType.CarouselAttach:
                currentEvent.Carousel = currentScene.carouselList.Find(x => x.id == itemName);
                break;
            case IVE_Settings.EventType.CarouselScrollTo:
                currentEvent.Carousel = currentScene.carouselList.Find(x => x.id == itemName);
                if (dialogController.ScrollToItemDrop.value.Length > 0)
                    currentEvent.Carousel.WheelCarousel.Scroll.SetObject(dialogController.ScrollToItemDrop.value);
                break;
            case IVE_Settings.EventType.CarouselDetach:
                currentEvent.Carousel = currentScene.carouselList.Find(x => x.id == itemName);
                // Records the carousel's current item and animation when the event is applied.
                currentEvent.Carousel.GetCurrentItem( out currentEvent.carouselItem, out currentEvent.carouselAnimation);
                break;
            case IVE_Settings.EventType.AnimationPlay:
            case IVE_Settings.EventType.AnimationPlayBack:
            case IVE_Settings.EventType.AnimationReset:
            case IVE_Settings.EventType.AudioPlay:
                currentEvent.Animation = currentScene.animationList.Find(x => x.name == itemName);
                break;
            case IVE_Settings.EventType.ObjectMove:
            case IVE_Settings.EventType.ObjectShow:
            case IVE_Settings.EventType.ObjectHide:
            case IVE_Settings.EventType.ObjectReset:
            case IVE_Settings.EventType.ObjectResetState:
            case IVE_Settings.EventType.CustomFX:
                // Object-type events copy the initial place and state of the track's first event,
                // so every event on a track is measured from the same starting point.
                currentEvent.Object3d = currentScene.Find(currentTrack.Item, out _);
                if (currentEvent.Object3d != null)
                {
                    currentEvent.initialPlace.CopyFrom(currentTrack.Events[0].initialPlace);
                    currentEvent.initialState = currentTrack.Events[0].initialState;
                }
                if (currentEvent.Type == IVE_Settings.EventType.CustomFX)
                    currentEvent.UpdateMaterials();
                break;
            case IVE_Settings.EventType.SceneSet:
                currentEvent.Scene = IVE_Main.manager.GetSceneById(itemName);
                break;
            case IVE_Settings.EventType.ViewSet:
                currentEvent.View = currentScene.viewList.Find(x => x.id == itemName);
                break;
            case IVE_Settings.EventType.Spline:
                currentEvent.Spline = currentScene.Splines.Find(x => x.id == itemName);
                break;
            case IVE_Settings.EventType.CameraMove:
                // Passed by ref, so SetCameraMove can change the event that currentEvent refers
                // to.
                edited.SetCameraMove(ref currentEvent, currentScene);
                break;
            case IVE_Settings.EventType.ChartSet:
            case IVE_Settings.EventType.ChartSwitch:
            case IVE_Settings.EventType.ChartIndex:
            case IVE_Settings.EventType.ChartAnimation:
            case IVE_Settings.EventType.ChartShowLabel:
                // Picks up whichever bar, graph or pie manager sits under the chart object, then
                // records the label state and date index to return to on reset. A ChartIndex event
                // takes the dialog slider's value as its initial index; other chart events take
                // the chart's current index.
                currentEvent.Object3d = currentScene.Find(currentTrack.Item, out _);
                if (currentEvent.Object3d != null)
                {
                    currentEvent.BarManager = currentEvent.Object3d.GetComponentInChildren<IVE_Bar_Manager>();
                    currentEvent.GraphManager = currentEvent.Object3d.GetComponentInChildren<IVE_Graph_Manager>();
                    currentEvent.PieManager = currentEvent.Object3d.GetComponentInChildren<IVE_Pie_Manager>();
                    IVE_AnyChart_Manager manager = currentEvent.GetChartManager();
                    if (manager != null)
                    {
                        currentEvent.InitialChartIveLabelState = manager.IveLabel.Show;
                        if (currentEvent.Type == IVE_Settings.EventType.ChartIndex)
                            currentEvent.InitialChartIndex = dialogController.ChartIndexSlider.value;
                        else 
                            currentEvent.InitialChartIndex = manager.CurrentDateIndex;
                    }
                }
                break;
            case IVE_Settings.EventType.MoviePlay:
                // The movie component comes from the object3dList entry whose object matches the
                // found one; if either lookup fails, Movie stays unset.
                var currentObject = currentScene.Find(currentTrack.Item, out GameObject currentGroup);
                if (currentObject)
                {
                    IVE_Settings.Item item =
                        currentScene.object3dList.Find(x => x.go == currentObject);
                    if (item != null) currentEvent.Movie = item.go.GetComponent<IVE_Movie>();
                }

                break;
        }
    }

    /// <summary>
    /// Called after the UI has placed a new element. The element must belong to a known track and
    /// have an id equal to the track's event count, since new elements go at the end; otherwise it
    /// is removed from the UI. Track types with a single event kind go straight to
    /// AddEventToTimeline. The others first show a list of event-type names to pick from.
    /// </summary>
    private void OnAddElement(IVE_Settings.TrackType trackType, string item, int eventId, float start, float duration)
    {
        currentTrack = edited.Tracks.Find(x => (x.Type == trackType) && (x.Item == item));
        if ((currentTrack == null))
        {
            Debug.LogError(String.Format("Non trovo la traccia di tipo {0} per l'item {1}{2}",trackType,item,Environment.NewLine) +
                              "Questo non dovrebbe succedere nella OnAddElement");
            controller.RemoveElement(trackType,item,eventId);
            return;
        }
        if(currentTrack.Events.Count != eventId)
        {
            Debug.LogError(String.Format("currentTrack.Events.Count={0} diverso da eventId={1}{2}",currentTrack.Events.Count,eventId,Environment.NewLine) +
                           "Questo non dovrebbe succedere nella OnAddElement");
            controller.RemoveElement(trackType,item,eventId);
            return;
        }
        
        currentOperation = Operation.AddEvent;
        
        currentEvent = new IVE_Settings.Event
        {
            Item = currentTrack.Item,
            TrackIndex = eventId,
            StartTime = start,
            EndTime = start + duration
        };
        List<string> list = new List<string>();
        switch (trackType)
        {
            case IVE_Settings.TrackType.Object:
                list = new List<string> {IVE_Settings.EventType.ObjectShow.ToString(), 
                                        IVE_Settings.EventType.ObjectHide.ToString(), 
                                        IVE_Settings.EventType.ObjectMove.ToString(),
                                        IVE_Settings.EventType.ObjectReset.ToString(),
                                        IVE_Settings.EventType.ObjectResetState.ToString()};
                break;
            case IVE_Settings.TrackType.Scene:
                currentEvent.Type = IVE_Settings.EventType.SceneSet;
                StartCoroutine(AddEventToTimeline());
                return;
            case IVE_Settings.TrackType.Camera:
                currentEvent.Type = IVE_Settings.EventType.CameraMove;
                StartCoroutine(AddEventToTimeline());
                return;
            case IVE_Settings.TrackType.View:
                currentEvent.Type = IVE_Settings.EventType.ViewSet;
                StartCoroutine(AddEventToTimeline());
                return;
            case IVE_Settings.TrackType.Spline:
                currentEvent.Type = IVE_Settings.EventType.Spline;
                currentEvent.Spline = currentScene.Splines.Find(x => x.id == currentEvent.Item);
                // A spline event lasts one pass of its spline: a start of 2 with a spline time of
                // 5 gives EndTime 7.
                if (currentEvent.Spline != null)
                    currentEvent.EndTime = currentEvent.StartTime + currentEvent.Spline.time;
                StartCoroutine(AddEventToTimeline());
                return;
            case IVE_Settings.TrackType.CustomFX:
                currentEvent.Type = IVE_Settings.EventType.CustomFX;
                StartCoroutine(AddEventToTimeline());
                return;
            case IVE_Settings.TrackType.Animation:
                list = new List<string> {IVE_Settings.EventType.AnimationPlay.ToString(), 
                                        IVE_Settings.EventType.AnimationPlayBack.ToString(), 
                                        IVE_Settings.EventType.AnimationReset.ToString()};
                break;
            case IVE_Settings.TrackType.Carousel:
                list = new List<string> {IVE_Settings.EventType.CarouselSet.ToString(),
                    IVE_Settings.EventType.CarouselAttach.ToString(), IVE_Settings.EventType.CarouselDetach.ToString(),
                    IVE_Settings.EventType.CarouselScroll.ToString(), IVE_Settings.EventType.CarouselScrollTo.ToString()};
                break;
            case IVE_Settings.TrackType.Audio:
                currentEvent.Type = IVE_Settings.EventType.AudioPlay;
                // A new audio event reuses the first event's file and clip, so every event on an
                // audio track plays the same sound.
                currentEvent.Item = currentTrack.Events[0].Item;
                currentEvent.Audio = currentTrack.Events[0].Audio;
                StartCoroutine(AddEventToTimeline());
                return;
            case IVE_Settings.TrackType.Movie:
                // A Movie track holds at most one event; a second is removed from the UI and the
                // operation is cleared.
                if (currentTrack.Events.Count >= 1)
                {
                    Engine.Message("Non si possono avere piu' eventi sulla stessa traccia di tipo Movie");
                    controller.RemoveElement(trackType, item, eventId);
                    currentOperation = Operation.None;
                    return;
                }

                currentEvent.Type = IVE_Settings.EventType.MoviePlay;
                InitEvent(currentEvent.Type);
                // InitEvent runs early here because the movie's Length sets the end: a start of 1
                // with a 12-second clip gives EndTime 13.
                currentEvent.EndTime = currentEvent.StartTime + (float) currentEvent.Movie.Length;
                StartCoroutine(AddEventToTimeline());
                return;
            case IVE_Settings.TrackType.Chart:
                list = new List<string>()
                {
                    IVE_Settings.EventType.ChartSet.ToString(),IVE_Settings.EventType.ChartSwitch.ToString(),
                    IVE_Settings.EventType.ChartAnimation.ToString(),IVE_Settings.EventType.ChartIndex.ToString(),
                    IVE_Settings.EventType.ChartShowLabel.ToString()
                };
                break;
        }

        // The entries are EventType names, so AddEventToTimeline(string) can parse the picked one
        // back into the enum.
        selectionController.Initialize(list);
        selectionController.WindowController.SetTitleWindow("Select an Event Type");
        UIManager.ShowWindow<IveSelectionWindowController>();
    }

    /// <summary>
    /// Handles the event-type pick: the name is parsed back into the event's Type, and the event is
    /// appended.
    /// </summary>
    private void AddEventToTimeline(string item)
    {
        UIManager.HideWindow(selectionController);
        Enum.TryParse(item, out currentEvent.Type);
        StartCoroutine(AddEventToTimeline());
    }

    /// <summary>
    /// Appends the event and opens its settings one frame later. Count - 1 is the index of the
    /// event just added, which equals the eventId that OnAddElement checked.
    /// </summary>
    private IEnumerator AddEventToTimeline()
    {
        currentTrack.Events.Add(currentEvent);
        yield return null;
        OnEventSettings(currentTrack.Type, currentTrack.Item, currentEvent.Type, currentTrack.Events.Count - 1);
    }

    /// <summary>
    /// Closing the picker during an add removes the pending UI element. Its id is Events.Count
    /// because the event has not been appended yet.
    /// </summary>
    private void SelectionController_OnCloseButton()
    {
        if (currentOperation == Operation.AddEvent)
        {
            controller.RemoveElement(currentTrack.Type, currentTrack.Item, currentTrack.Events.Count);
        }

        
        currentOperation = Operation.None;
    }

    /// <summary>
    /// Loads a clip and builds an Audio track keyed by the file's path relative to the working
    /// directory, with one AudioPlay event from 0 to the clip's length. A null result ends the
    /// coroutine without changes. The model is updated before the UI rows.
    /// </summary>
    private IEnumerator LoadAudio(string file)
    {
        IVE_Main.CoroutineWithData cd = new IVE_Main.CoroutineWithData(this, IVE_Main.IVE_Loader.LoadAudio(file));
        yield return cd.coroutine;

        if (cd.result == null)
        {
            yield break;
        }

        try
        {
            var filename = System.IO.Path.GetRelativePath(System.IO.Directory.GetCurrentDirectory(), file);
            currentTrack = new IVE_Settings.Track
                {Type = IVE_Settings.TrackType.Audio, Item = filename};
            edited.Tracks.Add(currentTrack);

            AudioClip clip = (AudioClip)cd.result;
            currentEvent = new IVE_Settings.Event
            {
                Type = IVE_Settings.EventType.AudioPlay, 
                Item = RelativePath(file), 
                StartTime = 0, 
                EndTime = clip.length, 
                TrackIndex = 0, 
                Audio = clip
            };
            currentTrack.Events.Add(currentEvent);
            
            controller.AddTrack(IVE_Settings.TrackType.Audio,filename);
            controller.AddElementToTrack(currentTrack.Type, currentTrack.Item, currentEvent.Type, 
                currentEvent.StartTime, currentEvent.EndTime - currentEvent.StartTime);
        }
        catch
        {
            
        }
    }

    /// <summary>
    /// Returns the path unchanged when no file exists there. Otherwise it returns the path relative
    /// to the working directory, unescaped and with local separators: with a working directory of
    /// C:\App, the file C:\App\Audio\a b.wav gives "Audio\a b.wav" on Windows.
    /// </summary>
    public string RelativePath(string filePath)
    {
        if (!System.IO.File.Exists(filePath))
            return filePath;

        // Get full paths for both arguments:
        string folder = System.IO.Directory.GetCurrentDirectory();
        Uri filePathUri = new Uri(filePath);

        // Use MakeRelativeUri to get the relative one:
        return Uri.UnescapeDataString(new Uri(folder + "\\")
            .MakeRelativeUri(filePathUri).ToString()
            .Replace('/', System.IO.Path.DirectorySeparatorChar));
    }

    /// <summary>
    /// Offers to save pending changes first; a null or empty id loads nothing.
    /// </summary>
    private void OnOpenTimeline(string timeline)
    {
        SaveQuestion();
        if ((timeline != null) && (timeline.Length > 0)) StartCoroutine(SetEdited(timeline));
    }

    /// <summary>
    /// The new id is "Timeline_" followed by a two-digit year, month, day, unpadded hour, minutes
    /// and seconds, joined by underscores. Edited is a copy of original, so the new timeline starts
    /// out with no changes.
    /// </summary>
    private void OnNewTimeline()
    {
        SaveQuestion();
        
        original = new IVE_Settings.Timeline { id = "Timeline_" + DateTime.Now.ToString("yy_MM_dd_H_mm_ss")};
        edited = new IVE_Settings.Timeline();
        edited.CopyFrom(original);
        InitValues();
    }
    
    /// <summary>
    /// True while SetEdited swaps timelines, so Changes reports nothing for the half-built state.
    /// </summary>
    private bool changesDisabled = false;
    public Operation currentOperation = Operation.None;
    private IVE_Settings.TrackType newTrackType;
    public IVE_Settings.Track currentTrack;
    public IVE_Settings.Event currentEvent;

    /// <summary>
    /// Stops playback without resetting, clears the in-progress operation, and rebuilds edited from
    /// the stored timeline with this id. When the id is not in the scene, as with Reset on a
    /// timeline never saved, original becomes an empty timeline with edited's id, so the reset
    /// gives an empty timeline under the same name.
    /// </summary>
    private IEnumerator SetEdited(string timeline)
    {
        changesDisabled = true;
        yield return StartCoroutine(IVE_Timeline.Instance.Stop_Coroutine(edited,false));
        currentOperation = Operation.None;
        currentTrack = null;
        currentEvent = null;

        original = currentScene.Timelines.Find(x => x.id == timeline);
        if (original == null)
        {
            original = new IVE_Settings.Timeline { id = edited.id};
            editedNewName = edited.id;
        }
        edited = new IVE_Settings.Timeline();
        edited.CopyFrom(original);
        InitValues();
        
        changesDisabled = false;
        
    }

    /// <summary>
    /// Prepares the UI and the preview for a newly loaded edited. The preview at time 0 is
    /// evaluated both before Init and after the controller has been rebuilt. When edited has a
    /// first chart cluster, that cluster is faded in at once.
    /// </summary>
    private void InitValues()
    {
        saveMsg = "Vuoi salvare le modifiche della Timeline " + edited.id + "?";

        IVE_Timeline.Instance.Timeline(edited, 0);
        controller.SetCurrentTime(0);

        edited.Init(currentScene, false);
        if (edited.FirstCluster != null)
        {
            IVE_MainChart.ChartDataManager.FadeObjectsImmediate(edited.FirstCluster.Name);
        }

        editedNewName = edited.id;
        controller.TimelineName.SetValueWithoutNotify(edited.id);
        controller.OpenDrop.SetValueWithoutNotify(edited.id);
        controller.AddDrop.SetEnabled(true);
        controller.Initialize(edited);
        controller.EnableButtons(true);
        IVE_Timeline.Instance.Timeline(edited, 0);
    }

    /// <summary>
    /// Moves the movie back from a chosen renderer onto its own object. The object is found under
    /// the scene root by the event's item path; if it is missing, nothing changes. The list entry
    /// is pointed back at that object, the play-on settings are cleared, the object is shown again,
    /// and the dialog is refreshed.
    /// </summary>
    private void PlayObjectToggleOff()
    {
        var currentObject = currentScene.Go.transform.Find(currentEvent.Item);
        if (!currentObject)
            return;
        currentEvent.Movie.item.movie.DestroyPlayOnObject();
        currentScene.object3dList.Find(x => x.id == currentEvent.SimpleItemName())
            .go = currentObject.gameObject;
        currentEvent.Movie.item.movie.playOnObject = false;
        currentEvent.Movie.item.movie.path = "";
        currentEvent.Movie.item.movie.originalRenderer = null;
        currentEvent.Movie.item.movie.materialIndex = 0;
        currentEvent.Movie.item.movie.flipHorizontal = dialogController.FlipHorizontalToggle.value;
        currentEvent.Movie.item.movie.flipVertical = dialogController.FlipVerticalToggle.value;

        currentEvent.Movie.item.movie.UpdatePlayOnObject(currentEvent.Movie.item.movie.materialIndex);
        currentObject.gameObject.SetActive(true);
        dialogController.Initialize((currentEvent.Type, currentEvent.Movie.item.movie));
    }

    /// <summary>
    /// The picked renderer returns through SelectionController_OnGameObjectClicked, which calls
    /// SetObjectToPlay because the operation is not AddTrack and the track is a Movie track.
    /// </summary>
    private void OpenSelectionOptions()
    {
        selectionController.InitializeRenderers(currentScene, null, true);
        selectionController.WindowController.SetTitleWindow("Select an object to play on");
        UIManager.ShowBySideWindow<TimelineDialogController, IveSelectionWindowController>();
    }

    /// <summary>
    /// The clicked object must have a Renderer, which becomes the movie's target; otherwise a
    /// message is shown and the movie is left as it was.
    /// </summary>
    private void SetObjectToPlay(GameObject objectToPlay, string path)
    {
        Renderer originalRenderer = objectToPlay.GetComponent<Renderer>();
        if (!originalRenderer)
        {
            Engine.Message("Could not find Renderer component in GameObject " + objectToPlay.name);
            return;
        }

        currentEvent.Movie.item.movie.playOnObject = true;
        currentEvent.Movie.item.movie.objectToPlayRoot = objectToPlay;
        currentEvent.Movie.item.movie.path = path;
        currentEvent.Movie.item.movie.originalRenderer = originalRenderer;
        currentEvent.Movie.item.movie.materialIndex = 0;
        currentEvent.Movie.item.movie.flipHorizontal = dialogController.FlipHorizontalToggle.value;
        currentEvent.Movie.item.movie.flipVertical = dialogController.FlipVerticalToggle.value;
        currentEvent.Movie.item.movie.UpdatePlayOnObject(currentEvent.Movie.item.movie.materialIndex);

        StartCoroutine(FinalizeSetObjectToPlay());
    }

    /// <summary>
    /// Creates the movie on the chosen object and waits until it is prepared or reports an error.
    /// It then stops the movie, hides the movie's own object and refreshes the dialog. If creation
    /// fails, nothing further happens.
    /// </summary>
    private IEnumerator FinalizeSetObjectToPlay()
    {
        if (IVE_Main.IVE_Loader.CreateMovieOnObject(currentEvent.Movie.item, currentScene))
        {
            IVE_Movie fmp = currentEvent.Movie.item.go.GetComponent<IVE_Movie>();
            yield return new WaitWhile(() => !(fmp.HasError || fmp.Prepared));
            fmp.Stop();
            var currentObject = currentScene.Go.transform.Find(currentEvent.Item);
            if (currentObject)
                currentObject.gameObject.SetActive(false);
            dialogController.Initialize((currentEvent.Type, currentEvent.Movie.item.movie));
        }
    }

    protected override void ApplyChanges()
    {
        StartCoroutine(ApplyChangesCoroutine());
    }

    private IEnumerator ApplyChangesCoroutine()
    {
        // A save answered on close resumes after the hide handler has replaced these fields, so
        // it keeps its own.
        IVE_Settings.Timeline edited = this.edited, original = this.original;
        string editedNewName = this.editedNewName;
        // When wantsToQuit is set, playback is not stopped before the save.
        if(!wantsToQuit)
            yield return StartCoroutine(StopIt(true));
        
        // The XML element is looked up by the old id, before a rename. A rename is applied only
        // when the new name differs and no other timeline in the scene already uses it; on a
        // clash TimelineExist shows a message and the old id is kept.
        XElement el = IVE_Main.manager.GetCurrentSceneTimelineElement(edited.id);
        if (editedNewName != edited.id && !TimelineExist(editedNewName))
        {
            // The scene's own entry is renamed too, so the open list shows the new id after Init.
            var tempItem = currentScene.Timelines.Find(x => x.id == edited.id);
            if (tempItem != null)
                tempItem.id = editedNewName;
            edited.id = editedNewName; 
        }

        // An element stored under the "eventschain" name is moved into a new "timeline" element
        // under "Timelines", so this and later saves write the new form; the scene keeps its one
        // entry, original, which takes the edits below.
        if (el != null && el.Name == "eventschain")
        {
            var newElement = new XElement(el);
            newElement.Name = "timeline";
            IVE_Main.manager.GetCurrentSceneElement().Element("Timelines").Add(newElement);
            el.Remove();
            el = newElement;
        }

        // With no element for this id yet, original (which takes the edits below) is registered
        // and a new XML element is created under "Timelines", or under "EventsChains" when the
        // scene has no "Timelines" node.
        if (el == null)
        {
            var value = original;
            if (!currentScene.Timelines.Contains(value))
                currentScene.Timelines.Add(value);
            XElement root = IVE_Main.manager.GetCurrentSceneElement();
            var parentEl = root.Element("Timelines");
            if(parentEl == null)
                parentEl = root.Element("EventsChains");
            // A scene that never had a timeline gets its "Timelines" node now.
            if(parentEl == null)
                root.Add(parentEl = new XElement("Timelines"));
            el = value.GetElement();
            parentEl.Add(el);
        }

        // Writes edited into the element. Copying it into original makes Changes report no
        // differences, and Save then writes the scene.
        edited.SetElement(el);
        original.CopyFrom(edited);
        IVE_Main.manager.Save();
        Init();
        controller.OpenDrop.SetValueWithoutNotify(edited.id);
        controller.TimelineName.SetValueWithoutNotify(edited.id);
        Engine.Message("Salvata la Timeline " + edited.id + " della scena " + currentScene.id);
        saveMsg = "Vuoi salvare le modifiche della Timeline " + edited.id + "?";
    }

    /// <summary>
    /// Returns whether another timeline in the scene already has this id, and shows a message as a
    /// side effect when one does.
    /// </summary>
    private bool TimelineExist(string name)
    {
        var res = currentScene.Timelines.Find(x => x.id == name) != null;
        if (res)
        {
            Engine.Message("Esiste gia' una Timeline di nome " + name);
        }

        return res;
    }

    /// <summary>
    /// Waits for the timeline's stop to finish; the flag is passed on to say whether the scene is
    /// reset as well.
    /// </summary>
    private IEnumerator StopIt(bool resetTimeline)
    {
        yield return StartCoroutine(IVE_Timeline.Instance.Stop_Coroutine(edited, resetTimeline));
    }


    /// <summary>
    /// Reloads the saved state of the current timeline, but only while the window is visible.
    /// </summary>
    protected override void Reset()
    {
        if (edited == null)
            return;
        if (!CloseWindowController.IsWindowHide)
        {
            StartCoroutine(SetEdited(original.id));
        }
    }

    /// <summary>
    /// Asks for confirmation; the answer arrives through the overload below.
    /// </summary>
    private void Remove()
    {
        Engine.window.AttivaMessaggio(WindowType.Richiesta, Remove,
            "Vuoi eliminare la timeline " + edited.id + " dalla scena " + currentScene.id + "?");
    }

    /// <summary>
    /// On any answer but No: the scene is returned to the timeline's time 0, its XML element and
    /// scene entry are removed, the scene is reset and saved, the window is cleared and disabled,
    /// and the working copies are blanked.
    /// </summary>
    private void Remove(WindowButton button, int key, string value)
    {
        if (button == WindowButton.No) return;
        IVE_Timeline.Instance.Timeline(edited, 0);
        var el = IVE_Main.manager.GetCurrentSceneTimelineElement(edited.id);
        if (el != null)
            el.Remove();
        IVE_Settings.Scene scene = IVE_Main.manager.GetCurrentScene();
        scene.Timelines.Remove(original);
        scene.Reset();
        IVE_Main.manager.Save();
        controller.Clear();
        controller.EnableButtons(false);
        controller.AddDrop.SetEnabled(false);
        original = new IVE_Settings.Timeline();
        edited.CopyFrom(original);
        editedNewName = "";
        Init();
    }

    /// <summary>
    /// The id appears only while the add drop is enabled, meaning a timeline is loaded, and unsaved
    /// changes add a "(*)" prefix: "(*)Timeline T1".
    /// </summary>
    private void SetTitle()
    {
        var title = controller.AddDrop.enabledSelf ? "Timeline " + edited?.id : "Timeline";
        if (Changes())
            title = "(*)" + title;
        controller.WindowController.SetTitleWindow(title);
    }

    /// <summary>
    /// Reports no changes while a swap is running or when no timeline is loaded. A pending rename
    /// counts as a change; otherwise edited is compared with original through Equals.
    /// </summary>
    protected override bool Changes()
    {
        if (changesDisabled || edited == null || edited.id.Length == 0)
            return false;

        if (editedNewName != edited.id)
            return true;

        return !edited.Equals(original);
    }

    /// <summary>
    /// Runs each frame while CanUpdate is true. When the current scene has changed, it offers to
    /// save any changes and reloads the list; the title is refreshed every frame.
    /// </summary>
    private void LateUpdate()
    {
        if(!CanUpdate)
            return;
        
        if (currentScene != IVE_Main.manager.GetCurrentScene())
        {
            if (Changes())
                SaveQuestion();
            Init();
        }

        SetTitle();
    }
}
