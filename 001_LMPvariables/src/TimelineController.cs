/*
 * Drives a UI Toolkit timeline editor. Start looks up the document's elements and wires the
 * buttons, dropdowns, scroll views, zoom slider and draggable time tracker; it must run before the
 * other methods, most of which use the fields it fills. Initialize rebuilds the view from a
 * Timeline, creating one row pair per track and one element per event. The two rows of a track are
 * kept in Tracks and Events under the same (TrackType, item) key. Public methods take and report
 * times in seconds, but elements are created in milliseconds, and each element change re-runs
 * UpdateMaxTime to resize the ruler. Changes to the timeline data are left to listeners, which
 * receive them through the events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.UI;
using UnityEngine;
using UnityEngine.UIElements;
using IVE_Settings;
using Environment = System.Environment;

/// <summary>
/// Built on UIBaseController with ITimelineType. Initialize acts only when it receives a Timeline.
/// </summary>
public class TimelineController : UIBaseController<ITimelineType>
{
    [SerializeField] private UIDocument document;
    [SerializeField] private WindowController windowController;
    [SerializeField] public Color[] TracksColor = { new Color(0.2285066f, 0.608259f, 0.745283f), new Color(0.6981132f, 0.2206301f, 0.2206301f), new Color(0.8773585f, 0.5842299f, 0.07035423f), new Color(0.3102739f, 0.5660378f, 0.2216091f), new Color(0.3838382f, 0.240032f, 0.5849056f) };
    /// <summary>
    /// Ruler length in whole seconds. SetRulerNumbers draws labels from 0 to MaxTime inclusive, and
    /// UpdateMaxTime moves MaxTime in steps that end on a multiple of 60.
    /// </summary>
    [field: SerializeField] public int MaxTime { get; private set; } = 60;

    public override string Name => "Timeline";

    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;
    public PlayToolbarController ToolbarController { get; private set; }

    public DropdownField AddDrop { get; set; }

    public VisualElement AddTrackContainer { get; set; }

    public VisualElement SplineEditContainer { get; set; }

    public Tooltip Tooltip { get; set; }

    public DropdownField OpenDrop { get; set; }

    public TextField TimelineName { get; set; }

    /// <summary>
    /// Playhead time in seconds, not milliseconds.
    /// </summary>
    public float CurrentTime { get; private set; } = 0;

    /// <summary>
    /// Pixels per millisecond, so one second spans DistInPixel * 1000 pixels. For example, 0.033
    /// gives 33 px per second. The zoom slider sets it.
    /// </summary>
    public float DistInPixel { get; private set; } = 0f;

    public float OffSet { get; private set; } = 0f;
    /// <summary>
    /// Set only on the last line of Start, after every field has been filled.
    /// </summary>
    public bool Started { get; private set; } = false;

    private TextField CurrentTimeMin, CurrentTimeSec, MaxTimeField;

    private Button ApplyButton;

    private ScrollView TrackListContainer, TimelineContainer;

    private VisualElement TrackContainer, CurrentTimeHandle, Ruler;

    private TimeTrackerController TimeTracker;

    protected Button NewBtn, SaveBtn, ClearBtn, ResetBtn;

    protected Slider ZoomTimeLineSlider;

    protected Label AddTrackLabel;

    //Traccia e lista degli eventi delle tracce
    protected Dictionary<( TrackType, string ), TrackRowTimelineController> Tracks;
    /// <summary>
    /// Holds the list-side row of each track. It is kept in step with Tracks: AddTrack adds both
    /// entries, RemoveTrack removes both, and Clear empties both, always under the same key.
    /// </summary>
    protected Dictionary<( TrackType, string ), TracksListTimelineController> Events;

    #region EVENTI
    /// <summary>
    /// Raised from the Add dropdown with the chosen type. Creating the track is left to the
    /// listener.
    /// </summary>
    public event Action<TrackType> OnAddTrack;
    public event Action<TrackType, string> OnTrackRemove;
    public event Action<TrackType, string, IVE_Settings.EventType, int> OnEventSettings;
    /// <summary>
    /// Start and duration are passed on in seconds after dividing the element's millisecond values
    /// by 1000.
    /// </summary>
    public event Action<TrackType, string, IVE_Settings.EventType, int, float, float> OnElementChanged;
    public event Action<TrackType, string, IVE_Settings.EventType, int> OnElementRemove;
    public event Action<TrackType, string, int, float, float> OnAddElement;
    public event Action<float> OnTrackerMoving;
    public event Action<string, SplinePath> OnSplinePath;
    public event Action<string> OnEventRowSelected;

    public event Action<Vector2> OnTrackContainerChangedSize;
    public event Action<float> OnTimelineContainerClicked;
    public event Action<string> OnTimelineNameChanged;
    public event Action<string> OnOpenDrop;
    public event Action OnApplyNewMaxTime;
    public event Action OnNewBtn;
    public event Action OnSaveBtn;
    public event Action OnClearBtn;
    public event Action OnResetBtn;
    #endregion

    // Start is called before the first frame update
    protected void Start()
    {
        // Tooltip must be found before the buttons below attach their TooltipManipulator to it.
        Tooltip = document.rootVisualElement.Q<Tooltip>("tooltip");
        var toolbarElement = Document.rootVisualElement.Q<VisualElement>("MediaToolbar");
        ToolbarController = new PlayToolbarController(toolbarElement);

        AddTrackContainer = document.rootVisualElement.Q<VisualElement>("AddTrack-Container");
        AddTrackContainer.style.display = DisplayStyle.Flex;
        SplineEditContainer = document.rootVisualElement.Q<VisualElement>("SplineEdit-Container");
        SplineEditContainer.style.display = DisplayStyle.None;

        AddTrackLabel = document.rootVisualElement.Q<Label>("add-track-label");
        AddTrackLabel.text = "Add Track:";

        AddDrop = document.rootVisualElement.Q<DropdownField>("Add_Drop");
        // Animation is taken out of the choices, so it cannot be added from this dropdown.
        AddDrop.choices = Enum.GetNames(typeof(TrackType)).ToList();
        AddDrop.choices.Remove(TrackType.Animation.ToString());
        AddDrop.RegisterValueChangedCallback((evt) =>
        {
            // Setting AddDrop.index to -1 below can raise this callback again. The flag makes that
            // nested call do nothing. Resetting the index lets the same type be picked twice in a
            // row.
            if (!addDropIsJustSelected)
            {
                addDropIsJustSelected = true;
                if (Enum.TryParse(evt.newValue, out TrackType add))
                {
                    OnAddTrack?.Invoke(add);
                }
                AddDrop.index = -1;
                addDropIsJustSelected = false;
            }
        });

        CurrentTimeMin = document.rootVisualElement.Q<TextField>("CurrentTimeMin_Field");
        CurrentTimeSec = document.rootVisualElement.Q<TextField>("CurrentTimeSec_Field");
        MaxTimeField = document.rootVisualElement.Q<TextField>("MaxTime_Field");

        ApplyButton = document.rootVisualElement.Q<Button>("Apply_Btn");
        ApplyButton.RegisterCallback<ClickEvent>((evt) =>
        {
            SetCurrentTime();
        });

        DistInPixel = 0.033f;

        TrackListContainer = document.rootVisualElement.Q<ScrollView>("TracksList-Container");
        // The lambda reads TimelineContainer only when it fires, so it is fine that the field is
        // assigned on the next line. The two handlers keep the track names and the track rows
        // scrolled to the same vertical offset.
        TrackListContainer.verticalScroller.valueChanged += (float f) => { TimelineContainer.scrollOffset = TrackListContainer.scrollOffset; };
        TimelineContainer = document.rootVisualElement.Q<ScrollView>("Timeline-Container");
        TimelineContainer.verticalScroller.valueChanged += (float f) => { TrackListContainer.scrollOffset = TimelineContainer.scrollOffset; };
        TimelineContainer.RegisterCallback<GeometryChangedEvent>((evt) =>
        {
        });

        TrackContainer = document.rootVisualElement.Q<VisualElement>("Track-Container");
        TrackContainer.RegisterCallback<GeometryChangedEvent>((evt) =>
        {
            OnTrackContainerChangedSize?.Invoke(new Vector2(evt.newRect.width, evt.newRect.height));
        });
        // A click on the track area and a click on the ruler share one handler, which moves the
        // playhead.
        TrackContainer.RegisterCallback<ClickEvent>(OnSetPositionOnClick);

        Ruler = document.rootVisualElement.Q<VisualElement>("Ruler-Container");
        Ruler.RegisterCallback<ClickEvent>(OnSetPositionOnClick);

        // Needs Ruler and windowController, and DistInPixel must already be set above, because the
        // labels are placed from its value.
        SetRulerNumbers();

        VisualElement timeTracker = document.rootVisualElement.Q<VisualElement>("TimeTracker");
        TimeTracker = new TimeTrackerController(ref timeTracker);
        TimeTracker.OnTrackerMoving += (float trackerPosition) =>
        {
            // The tracker reports its position in milliseconds. Passing false avoids pushing the
            // tracker back to the place it is already reporting.
            var seconds = trackerPosition / 1000f;
            SetCurrentTime(seconds, false);
            OnTrackerMoving?.Invoke(seconds);
        };

        OpenDrop = document.rootVisualElement.Q<DropdownField>("Open_Drop");
        OpenDrop.RegisterValueChangedCallback((evt) =>
        {
            OnOpenDrop?.Invoke(evt.newValue);
        });

        NewBtn = document.rootVisualElement.Q<Button>("New_Btn");
        NewBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            OnNewBtn?.Invoke();
        });
        NewBtn.AddManipulator(new TooltipManipulator(Tooltip));
        NewBtn.tooltip = "Nuova Timeline";

        SaveBtn = document.rootVisualElement.Q<Button>("Save_Btn");
        SaveBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            OnSaveBtn?.Invoke();
        });
        SaveBtn.AddManipulator(new TooltipManipulator(Tooltip));
        SaveBtn.tooltip = "Salva la Timeline corrente";

        ClearBtn = document.rootVisualElement.Q<Button>("Clear_Btn");
        // The rows are cleared by the listener once the deletion is confirmed.
        ClearBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            OnClearBtn?.Invoke();
        });
        ClearBtn.AddManipulator(new TooltipManipulator(Tooltip));
        ClearBtn.tooltip = "Elimina la Timeline corrente";

        ResetBtn = document.rootVisualElement.Q<Button>("Reset_Btn");
        ResetBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            OnResetBtn?.Invoke();
        });
        ResetBtn.AddManipulator(new TooltipManipulator(Tooltip));
        ResetBtn.tooltip = "Elimina le modifiche della Timeline corrente";

        TimelineName = document.rootVisualElement.Q<TextField>("TimelineName_Field");
        TimelineName.RegisterValueChangedCallback((evt) =>
        {
            OnTimelineNameChanged?.Invoke(evt.newValue);
        });

        ZoomTimeLineSlider = document.rootVisualElement.Q<Slider>("ZoomTimeLine_Slider");
        // A zoom change moves the ruler labels and re-runs Initialize on the current timeline, so
        // the elements are rebuilt at the new scale. With no timeline loaded, Initialize returns
        // early.
        ZoomTimeLineSlider.RegisterValueChangedCallback((evt) =>
        {
            DistInPixel = evt.newValue;
            RePositionRulerNumbers();
            Initialize(currentTimeline);
        });
        ZoomTimeLineSlider.lowValue = 0.02f;
        ZoomTimeLineSlider.highValue = 0.12f;
        // The slider's 0.02–0.12 range is 20 to 120 px per second. Setting the value without
        // notify avoids a rebuild during Start, and 0.033 matches DistInPixel.
        ZoomTimeLineSlider.SetValueWithoutNotify(0.033f);

        // Save, Clear, Reset and the name field stay disabled until some caller runs
        // EnableButtons(true).
        EnableButtons(false);

        Tracks = new Dictionary<(TrackType, string), TrackRowTimelineController>();
        Events = new Dictionary<(TrackType, string), TracksListTimelineController>();

        // Unsubscribed in Dispose.
        windowController.CollapseController.OnCollapseButton += WindowCollapse;

        // Runs after the dictionaries exist, and SetCurrentTime below needs TimeTracker and the
        // time fields.
        base.Start();

        SetCurrentTime(0, true);

        Started = true;
    }

    private int count = 0;
    private bool addDropIsJustSelected = false;

    private bool IsCollapsing = false;

    /// <summary>
    /// Only records the state reported by the window's collapse button.
    /// </summary>
    private void WindowCollapse(bool isCollapsing)
    {
        IsCollapsing = isCollapsing;
    }

    /// <summary>
    /// Set by Initialize and reused by the zoom slider to rebuild the view.
    /// </summary>
    private Timeline currentTimeline;

    private bool DistPixAlreadyCalculated = false;
    private void CalculateDistPix()
    {
        count++;
        if (count >= 2 && !IsCollapsing && !DistPixAlreadyCalculated)
        {
            VisualElement zeroLabelVE = Ruler.Q("0-Container", null);
            OffSet = 0f;
            foreach (VisualElement ve in Ruler.Children())
            {
                if (ve.name != zeroLabelVE.name)
                {
                    ve.transform.position = new Vector3(ve.transform.position.x - OffSet, ve.transform.position.y);
                }
                if (ve.name == $"{MaxTime}-Container")
                {
                    Ruler.style.width = ve.transform.position.x + ve.resolvedStyle.width + OffSet;
                    TimelineContainer.Q("unity-content-container").style.width = Ruler.style.width;
                }
            }
            count = 0;
            DistPixAlreadyCalculated = true;
            Clear();
        }
    }

    /// <summary>
    /// Rebuilds the ruler with one container per second from 0 to MaxTime. Each container is placed
    /// at DistInPixel * 1000 * i pixels; at 0.033, second 10 sits at 330 px.
    /// </summary>
    private void SetRulerNumbers()
    {
        Ruler.Clear();
        for (int i = 0; i <= MaxTime; i++)
        {
            VisualElement container = new VisualElement();
            container.AddToClassList("RulerNumberContainer");
            container.name = $"{i}-Container";

            Label label = new Label();
            label.AddToClassList("RulerLabel");
            label.name = $"{i}-Label";
            label.style.unityTextAlign = UnityEngine.TextAnchor.UpperCenter;

            // Under one minute the first line is empty and the seconds are padded, so 5 shows as
            // "05". From 60 on, minutes go above the seconds, so 75 shows as "1" over "15".
            if (i < 60)
            {
                label.text = $"{Environment.NewLine}{i:00}";
            }
            else
            {
                int seconds = i % 60;
                int minutes = i / 60;
                label.text = $"{minutes}{Environment.NewLine}{seconds:00}";
            }

            container.Add(label);
            Ruler.Add(container);

            float distance = DistInPixel * 1000 * i;
            container.transform.position = new Vector2(distance, 0f);
        }

        // One extra second of width covers the last label. For example, (60 + 1) * 33 gives 2013
        // px.
        Ruler.style.width = (MaxTime + 1) * DistInPixel * 1000;

        //Ricalcola il layout
        windowController.Size = new Vector2(windowController.Size.x + 1f, windowController.Size.y);
        windowController.Size = new Vector2(windowController.Size.x - 1f, windowController.Size.y);
    }

    /// <summary>
    /// Relies on the children keeping the order in which SetRulerNumbers added them, so the child
    /// index equals the second. The 0 container is left in place.
    /// </summary>
    private void RePositionRulerNumbers()
    {
        int i = 0;
        foreach (VisualElement ve in Ruler.Children())
        {
            float distance = i * 1000 * DistInPixel;
            if (ve.name != "0-Container")
            {
                ve.transform.position = new Vector2(distance - OffSet, 0f);
            }
            i++;
        }
    }

    /// <summary>
    /// Finds the latest EndTime across all elements in milliseconds and rounds it to seconds.
    /// MaxTime changes only when that value passes MaxTime or falls more than a minute below it.
    /// The new value is the next multiple of 60 above it: 75 s gives 120, and an exact 120 gives
    /// 180. With MaxTime at 120 and no elements, 0 gives 60.
    /// </summary>
    private void UpdateMaxTime()
    {
        float time = 0f;
        foreach (KeyValuePair<(TrackType, string), TrackRowTimelineController> item in Tracks)
        {
            Tracks.TryGetValue(item.Key, out TrackRowTimelineController timelineController);
            foreach (var element in timelineController.Elements)
            {
                if (element.EndTime > time)
                {
                    time = element.EndTime;
                }
            }
        }

        var seconds = Mathf.RoundToInt(time / 1000);
        if (seconds > MaxTime || seconds < MaxTime - 60)
        {
            MaxTime = seconds + 60 - (seconds % 60);
            SetRulerNumbers();
        }
    }

    /// <summary>
    /// Only targets whose name contains "Container" or "Label" move the playhead. A click whose
    /// modifiers are exactly Control is ignored.
    /// </summary>
    private void OnSetPositionOnClick(ClickEvent evt)
    {
        VisualElement ve = evt.target as VisualElement;
        if (ve.name.Contains("Container") || ve.name.Contains("Label"))
        {
            if (evt.modifiers != EventModifiers.Control)
            {
                var localPosition = evt.localPosition.x;
                // Positions on the ruler, its containers or their labels are shifted by the
                // ruler's left margin before the conversion below.
                if (ve.name == "Ruler-Container" || ve.parent.name == "Ruler-Container" || ve.parent.parent.name == "Ruler-Container")
                {
                    localPosition += Ruler.resolvedStyle.marginLeft;
                }

                // Pixels are converted to seconds. For example, 66 px at 0.033 gives 66 / 33 = 2
                // s.
                CurrentTime = localPosition / (DistInPixel * 1000);
                SetCurrentTime(CurrentTime, true);
                // Listeners receive the pixel position, not the time.
                OnTimelineContainerClicked?.Invoke(localPosition);
            }
        }
    }

    /// <summary>
    /// Relays an element change and then lets UpdateMaxTime grow or shrink the ruler. For example,
    /// a start of 2500 ms is reported as 2.5 s.
    /// </summary>
    public void CallOnElementChanged(TrackType trackType, string item, IVE_Settings.EventType eventType, int idElement, float startTime, float duration)
    {
        OnElementChanged?.Invoke(trackType, item, eventType, idElement, startTime / 1000f, duration / 1000f);
        UpdateMaxTime();
    }

    public void CallOnEventSettings(TrackType trackType, string item, IVE_Settings.EventType eventType, int idElement)
    {
        OnEventSettings?.Invoke(trackType, item, eventType, idElement);
    }

    public void CallOnElementRemove(TrackType trackType, string item, IVE_Settings.EventType eventType, int idElement)
    {
        OnElementRemove?.Invoke(trackType, item, eventType, idElement);
        UpdateMaxTime();
    }

    /// <summary>
    /// Same millisecond-to-seconds conversion as CallOnElementChanged, followed by a ruler update.
    /// </summary>
    public void CallOnAddElement(TrackType trackType, string item, int idElement, float start, float duration)
    {
        OnAddElement?.Invoke(trackType, item, idElement, start / 1000, duration / 1000);
        UpdateMaxTime();
    }

    /// <summary>
    /// Holds the pending removal, because the confirmation callback only receives the button, key
    /// and value. A second request made before the answer replaces the first.
    /// </summary>
    private (TrackType, string) TrackToBeRemoved;

    public void CallOnTrackRemove(TrackType trackType, string item)
    {
        TrackToBeRemoved = (trackType, item);
        // Nothing is removed yet. TrackRemoveConfirm acts when the user answers.
        Engine.window.AttivaMessaggio(WindowType.Richiesta, TrackRemoveConfirm, $"Sicuro di voler rimuovere la traccia {trackType} - {item}");
    }

    /// <summary>
    /// Only the Si answer removes the track's UI and raises OnTrackRemove; any other button leaves
    /// everything unchanged.
    /// </summary>
    protected void TrackRemoveConfirm(WindowButton button, int key, string value)
    {
        if (button == WindowButton.Si)
        {
            RemoveTrack(TrackToBeRemoved.Item1, TrackToBeRemoved.Item2);
            OnTrackRemove?.Invoke(TrackToBeRemoved.Item1, TrackToBeRemoved.Item2);
        }
    }

    /// <summary>
    /// Creates the timeline row and the list row for one track. Dictionary.Add throws if the same
    /// (type, item) pair is already present.
    /// </summary>
    public TrackRowTimelineController AddTrack(TrackType type, string item)
    {
        TrackRowTimelineController newTrack = new TrackRowTimelineController(ref TrackContainer, type, item);
        Tracks.Add((type, item), newTrack);
        Events.Add((type, item), new TracksListTimelineController(ref TrackListContainer, type, item));
        return newTrack;
    }

    /// <summary>
    /// Takes seconds and stores milliseconds. The duration is kept only while Name is "Timeline"
    /// and is zeroed for any other Name. The track must have been added first; otherwise
    /// timelineController is null and the call throws.
    /// </summary>
    public void AddElementToTrack(TrackType trackType, string item, IVE_Settings.EventType eventType, float startTime, float duration = 0f)
    {
        duration = (Name == "Timeline") ? duration : 0f;

        startTime *= 1000f;
        duration *= 1000f;

        Tracks.TryGetValue((trackType, item), out TrackRowTimelineController timelineController);
        timelineController.CreateElement(eventType, startTime, duration);
        UpdateMaxTime();
    }

    public bool EditTrackElement(TrackType trackType, string item, IVE_Settings.EventType eventType, int idElement, float startTime, float duration = 0f)
    {
        startTime *= 1000f;
        duration *= 1000f;

        Tracks.TryGetValue((trackType, item), out TrackRowTimelineController timelineController);
        // idElement is an index into Elements. The new type is applied whatever Edit returns, and
        // the caller receives Edit's result.
        var result = timelineController.Elements[idElement].Edit(startTime, duration);
        timelineController.Elements[idElement].SetType(eventType);
        UpdateMaxTime();

        return result;
    }

    /// <summary>
    /// Clears the row's elements, disposes the list row and detaches the row from TrackContainer
    /// before dropping both dictionary entries, then resizes the ruler.
    /// </summary>
    public void RemoveTrack(TrackType trackType, string item)
    {
        Tracks.TryGetValue((trackType, item), out TrackRowTimelineController timelineController);
        Events.TryGetValue((trackType, item), out TracksListTimelineController tracksListTimelineController);

        timelineController.RemoveAll();
        tracksListTimelineController.Dispose();

        TrackContainer.Remove(timelineController.GetRowTrack());
        Tracks.Remove((trackType, item));
        Events.Remove((trackType, item));
        UpdateMaxTime();
    }

    public void RemoveElement(TrackType trackType, string item, int id)
    {
        Tracks.TryGetValue((trackType, item), out TrackRowTimelineController timelineController);
        timelineController.RemoveElement(id);
        UpdateMaxTime();
    }

    public override void Initialize(ITimelineType timeline)
    {
        // The add-track panel is shown and the spline panel hidden even when the input is ignored
        // below.
        AddTrackContainer.style.display = DisplayStyle.Flex;
        SplineEditContainer.style.display = DisplayStyle.None;

        if (timeline == null)
        {
            return;
        }
        else if (timeline is not Timeline)
        {
            return;
        }

        // Clear runs before currentTimeline changes, so rows from the previous timeline are
        // removed first.
        Clear();
        currentTimeline = (Timeline)timeline;

        // One row per track, one element per event in the track's order; an element's ID is its
        // event's TrackIndex.
        foreach (Track track in currentTimeline.Tracks)
        {
            AddTrack(track.Type, track.Item);
            for (int i = 0; i < track.Events.Count; i++)
            {
                track.Events[i].TrackIndex = i;
                // Event times are in seconds and the duration is EndTime − StartTime. Each call
                // also runs UpdateMaxTime, so the ruler grows while the timeline loads.
                AddElementToTrack(track.Type, track.Item, track.Events[i].Type, track.Events[i].StartTime, track.Events[i].EndTime - track.Events[i].StartTime);
            }
        }
    }

    /// <summary>
    /// Detaches every row from both containers, empties both dictionaries and moves the playhead
    /// back to 0. currentTimeline and MaxTime are left unchanged, and OnTrackerMoving is not
    /// raised.
    /// </summary>
    public void Clear()
    {
        //Rimuove tutte le tracce
        foreach (KeyValuePair<(TrackType, string), TrackRowTimelineController> item in Tracks)
        {
            Tracks.TryGetValue(item.Key, out TrackRowTimelineController timelineController);
            Events.TryGetValue(item.Key, out TracksListTimelineController tracksListTimelineController);
            TrackContainer.Remove(timelineController.GetRowTrack());
            TrackListContainer.Remove(tracksListTimelineController.GetTrackListRow());
        }

        Tracks.Clear();
        Events.Clear();

        //Reimposta i campi della timeline
        CurrentTimeSec.SetValueWithoutNotify("0");
        CurrentTimeMin.SetValueWithoutNotify("0");
        CurrentTime = 0;
        TimeTracker.CalculateCurrentPositionFromTime(CurrentTime);
    }

    /// <summary>
    /// Applies the typed time. The minute field goes into seconds and the second field, with two
    /// decimals, goes into minutes. Both fields are rewritten in normalised form and the time is
    /// their sum; for example, 1 and 5.5 give 1 * 60 + 5.5 = 65.5 s.
    /// </summary>
    private void SetCurrentTime()
    {
        var seconds = UIManager.TextToInt(CurrentTimeMin.value);
        var minutes = UIManager.TextToFloat(CurrentTimeSec.value, 2);

        CurrentTimeMin.SetValueWithoutNotify(seconds.ToString());
        CurrentTimeSec.SetValueWithoutNotify(minutes.ToString("N2"));

        CurrentTime = seconds * 60 + minutes;
        TimeTracker.CalculateCurrentPositionFromTime(CurrentTime);
        OnTrackerMoving?.Invoke(CurrentTime);
    }

    /// <summary>
    /// Splits the seconds for display. For example, 125.5 gives minutes 2 and "5.50" in the second
    /// field. CurrentTime keeps the full 125.5.
    /// </summary>
    public void SetCurrentTime(float seconds, bool timeTrackerPosition = true)
    {
        CurrentTime = seconds;
        int minutes = (int)(seconds / 60);
        seconds -= minutes * 60;

        CurrentTimeMin.SetValueWithoutNotify(minutes.ToString());
        CurrentTimeSec.SetValueWithoutNotify(seconds.ToString("N2"));

        // Callers pass false when the tracker itself reported the time.
        if (timeTrackerPosition)
        {
            TimeTracker.CalculateCurrentPositionFromTime(CurrentTime);
        }
    }

    public void EnableButtons(bool mode)
    {
        SaveBtn.SetEnabled(mode);
        ClearBtn.SetEnabled(mode);
        ResetBtn.SetEnabled(mode);
        TimelineName.SetEnabled(mode);
    }

    /// <summary>
    /// Replaces the list of timelines that can be opened and clears the selection. The name is
    /// emptied without notify, so OnTimelineNameChanged is not raised.
    /// </summary>
    public void UpdateOpenList(List<string> list)
    {
        OpenDrop.choices = list;
        OpenDrop.index = -1;
        TimelineName.SetValueWithoutNotify("");
    }

    public override void Dispose()
    {
        // Matches the subscription made in Start.
        windowController.CollapseController.OnCollapseButton -= WindowCollapse;

        // Dropping every handler means listeners stop receiving events and are no longer held by
        // this controller.
        OnAddTrack = null;
        OnTrackRemove = null;
        OnEventSettings = null;
        OnElementChanged = null;
        OnElementRemove = null;
        OnAddElement = null;
        OnTrackerMoving = null;
        OnSplinePath = null;
        OnEventRowSelected = null;
        OnTrackContainerChangedSize = null;
        OnTimelineContainerClicked = null;
        OnTimelineNameChanged = null;
        OnOpenDrop = null;
        OnApplyNewMaxTime = null;
        OnNewBtn = null;
        OnSaveBtn = null;
        OnClearBtn = null;
        OnResetBtn = null;
        base.Dispose();
    }
}
