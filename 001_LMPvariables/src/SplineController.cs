/*
 * Turns a spline into a single timeline track and keeps that track in step with the spline's
 * timing. A track is identified by the spline's item together with its path type. Each point has
 * one element at its time, and closed or circular splines get one more element for the return to
 * the start. Start wires the edit button and the show toggle to events. Initialize rebuilds the
 * track, and the Update methods move elements and relabel them without rebuilding the track.
 */
using UnityEngine.UIElements;


public class SplineController : TimelineController
{

    #region Visual Elements
    protected Button EditBtn;
    public Toggle ShowSplineToggle { get; protected set; }
    #endregion

    #region Event
    /// <summary>
    /// Raised by both the edit button and CallOnTrackEdit.
    /// </summary>
    public event System.Action OnTrackEdit;
    /// <summary>
    /// Carries the toggle's new value.
    /// </summary>
    public event System.Action<bool> OnShowSpline;
    #endregion

    #region Getters
    public override string Name => "Spline";
    #endregion

    protected void Start()
    {
        base.Start();
        EditBtn = SplineEditContainer.Q<Button>("spline-edit-btn");
        EditBtn.RegisterCallback<ClickEvent>(evt => OnTrackEdit?.Invoke());
        EditBtn.AddManipulator(new Game.UI.TooltipManipulator(Tooltip));

        ShowSplineToggle = SplineEditContainer.Q<Toggle>("spline-show-toggle");
        ShowSplineToggle.RegisterValueChangedCallback(evt => OnShowSpline?.Invoke(evt.newValue));


        AddTrackContainer.style.display = DisplayStyle.Flex;
        // The edit section starts hidden and disabled. Initialize can enable it later.
        SplineEditContainer.style.display = DisplayStyle.None;
        SplineEditContainer.SetEnabled(false);

        EditBtn.tooltip = "Opzioni Spline";
        NewBtn.tooltip = "Nuova Spline";
        SaveBtn.tooltip = "Salva la Spline corrente";
        ClearBtn.tooltip = "Elimina la Spline corrente";
        ResetBtn.tooltip = "Elimina le modifiche della Spline corrente";

        TimelineName.label = "Spline Name:";
    }

    /// <summary>
    /// Raises OnTrackEdit in the same way as clicking the edit button, and the arguments are not
    /// used.
    /// </summary>
    public void CallOnTrackEdit(IVE_Settings.TrackType trackType, string item)
    {
        OnTrackEdit?.Invoke();
    }
    public override void Initialize(IVE_Settings.ITimelineType spline)
    {
        AddTrackContainer.style.display = DisplayStyle.Flex;
        SplineEditContainer.style.display = DisplayStyle.None;

        // Only a Spline changes the view. Any other timeline type leaves the view as it was, apart
        // from the container display reset above.
        if (spline is IVE_Settings.Spline spl)
        {
            Clear();

            // Sets the name without sending a value-changed notification.
            TimelineName.SetValueWithoutNotify(spl.id);
            SplineEditContainer.SetEnabled(spl.Obj);

            #region Track
            string item = GetItem(spl);
            AddTrack(IVE_Settings.TrackType.Spline, item);
            Events[(IVE_Settings.TrackType.Spline, item)].SetEditIcon();

            // For example, a closed spline with 3 points gets 4 elements: points 0 to 2 at
            // PointTime(i), plus one at spl.time.
            for (int i = 0; i < spl.Points.Count; i++)
            {
                AddElementToTrack(IVE_Settings.TrackType.Spline, item, IVE_Settings.EventType.Spline, spl.PointTime(i));
            }
            if (spl.pathType == IVE_Settings.SplinePath.Circle || spl.closed)
            {
                AddElementToTrack(IVE_Settings.TrackType.Spline, item, IVE_Settings.EventType.Spline, spl.time);
            }
            UpdateTooltip(spl);
            #endregion
        }
    }

    /// <summary>
    /// Element indexes match point indexes, so the closing element is at index Points.Count. The
    /// track must already exist from Initialize with the same point count.
    /// </summary>
    public void UpdateSplineTime(IVE_Settings.Spline spline)
    {
        var item = GetItem(spline);

        for (int i = 0; i < spline.Points.Count; i++)
        {
            EditTrackElement(IVE_Settings.TrackType.Spline, item, IVE_Settings.EventType.Spline, i, spline.PointTime(i));
        }
        if (spline.pathType == IVE_Settings.SplinePath.Circle || spline.closed)
        {
            EditTrackElement(IVE_Settings.TrackType.Spline, item, IVE_Settings.EventType.Spline, spline.Points.Count, spline.time);
        }
        UpdateTooltip(spline);
    }
    public void UpdatePointTime(IVE_Settings.Spline spline, int pointIndex)
    {
        var item = GetItem(spline);
        // The normalized time is scaled by the total time. For example, 0.25 with a time of 8
        // places the point at 2.
        var newTime = spline.NormalizedTime[pointIndex] * spline.time;
        EditTrackElement(IVE_Settings.TrackType.Spline, item, IVE_Settings.EventType.Spline, pointIndex, newTime);
        UpdateTooltip(spline);
    }


    /// <summary>
    /// Labels are 1-based ("Point 1" for ID 0). On a closed or circular spline, the final element
    /// marks the return to the start, so it is labelled "Point 1".
    /// </summary>
    void UpdateTooltip(IVE_Settings.Spline spline)
    {
        var row = GetRow(spline);
        // No track exists for this spline, so there is nothing to label.
        if (row == null)
        {
            return;
        }
        foreach (var trackElement in row.Elements)
        {
            trackElement.SetTooltip($"Point {trackElement.ID + 1}");
        }
        if (spline.pathType == IVE_Settings.SplinePath.Circle || spline.closed)
        {
            row.Elements[row.Elements.Count - 1].SetTooltip("Point 1");
        }
    }

    /// <summary>
    /// Returns null when no track has been added for this spline's item and path type.
    /// </summary>
    TrackRowTimelineController GetRow(IVE_Settings.Spline spline)
    {
        var item = GetItem(spline);
        Tracks.TryGetValue((IVE_Settings.TrackType.Spline, item), out TrackRowTimelineController row);
        return row;
    }
    string GetItem(IVE_Settings.Spline spline) => $"{spline.item} {spline.pathType}";

}
