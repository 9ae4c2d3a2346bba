/*
 * Represents one event on a timeline row as a coloured visual element whose x position and width
 * encode StartTime and Duration in milliseconds, through the window's DistInPixel. Events of 300
 * ms or less are drawn as a fixed 24 px dot centred on their start time; longer ones are drawn as
 * a box with a right handle for resizing, and the shape is swapped whenever a change crosses that
 * threshold. Drags and resizes recompute the times, report them through CallOnElementChanged, and
 * broadcast the new margins through the row so every other element can test for overlap. An
 * element found overlapping goes back to the position and duration it stored on its last mouse
 * down or Edit.
 */
using System;
using Game.UI;
using UnityEngine;
using UnityEngine.UIElements;
using static Constants;

public class TrackElementController : IDisposable
{
    public int ID { get; private set; }
    public float Duration { get; private set; }
    public float StartTime { get; private set; }
    public float EndTime { get => StartTime + Duration; }
    public TrackRowTimelineController Row { get; private set; }
    public VisualElement GetTrack() => Track;
    public IVE_Settings.EventType EventType { get; private set; }

    private VisualElement FatherRow;

    /// <summary>
    /// Snapshot taken by OnDraggerMouseDown and Edit; FixOverlap restores position and duration
    /// from it.
    /// </summary>
    private Vector3 PreviousPosition;
    private float PreviousDuration;

    private VisualElement Track;
    private VisualElement RightHandle;

    private DragAndMoveOnXController dragAndMove;
    private TrackHandleResizeController rightHandleResize;

    private float DistInPixel { get => Row.DistInPixel; }
    private float OffSet { get => Row.OffSet; }

    /// <summary>
    /// Durations and start times are held in milliseconds; this converts from seconds.
    /// </summary>
    private static int mSeconds = 1000;

    /// <summary>
    /// 300 ms: at or below this the element is a dot, above it a resizable box.
    /// </summary>
    private float minDurationForCircle = 0.3f * mSeconds;
    /// <summary>
    /// Half of this, 12 px, is the shapeOffset used to centre a dot on its time.
    /// </summary>
    private float circleWidth = 24; //That object width is 24 px with 1 second, so at 100% zoom, make the width equals the default

    public TrackElementController(ref VisualElement fatherRow, IVE_Settings.EventType eventType, string eventName, float startPosition, TrackRowTimelineController row, int id, Color color)
    {
        var controller = UIManager.GetOpenWindowController<TimelineController, SplineController>(); ;

        EventType = eventType;
        FatherRow = fatherRow;
        // Elements created by a click last one second when the window is named "Timeline", and are
        // zero-length dots otherwise.
        Duration = controller.Name == "Timeline" ? 1 * mSeconds : 0;
        Row = row;
        Row.OnCheckingOverlap += CheckOverlap;

        // Giving an id at the track element, to identify it when it should call events
        ID = id;

        CreateUI(eventName, color);

        CalculateTrackSize();

        // startPosition is a pixel x, not a time. StartTime is derived from it further down by
        // CalculateStartTime.
        Track.transform.position = new Vector3(startPosition, Track.transform.position.y, 0);

        // The drag limit starts as the row's resolved width and then follows container resizes
        // through ContainerChangedSize.
        dragAndMove = new DragAndMoveOnXController(ref Track, fatherRow.resolvedStyle.width, this.ID);

        // If class is Track, no compensation
        // if class is TrackCircle, put reference to move to middle
        dragAndMove.shapeOffset = Duration > minDurationForCircle ? 0 : circleWidth / 2;

        dragAndMove.OnPositioned += ToCheckOverlap;
        dragAndMove.OnPositioned += delegate { CalculateStartTime(true); };
        dragAndMove.OnEventSettings += Settings;
        dragAndMove.OnRemoveElement += Remove;
        dragAndMove.OnDraggerMouseDown += OnDraggerMouseDown;

        // CreateUI already built a resize controller for box shapes, so one is only made here if
        // none exists yet.
        if (Duration > minDurationForCircle && rightHandleResize == null)
        {
            rightHandleResize = new TrackHandleResizeController(ref RightHandle, ref Track);
            rightHandleResize.OnChangedTrackSize += delegate { CalculateTrackDuration(true); };
            rightHandleResize.OnChangedTrackSize += ToCheckOverlap;
        }

        // No change event here; the row reports a click-created element itself through
        // CallOnAddElement after construction.
        CalculateStartTime(false);
        Track.AddManipulator(new TooltipManipulator(controller.Tooltip));

        SetType(eventType);

        // These window subscriptions are removed again in Dispose.
        controller.OnTrackContainerChangedSize += ContainerChangedSize;
        controller.OnApplyNewMaxTime += this.ResetSizeAndPosition;

        FatherRow.Add(Track);
    }

    /// <summary>
    /// Create a new track element
    /// </summary>
    /// <param name="fatherRow">Where this element is going to be</param>
    /// <param name="startTime">Time where it should start</param>
    /// <param name="duration">How long it should last</param>
    /// <param name="row">Row where it is</param>
    /// <param name="id">Id of this element</param>
    public TrackElementController(ref VisualElement fatherRow, IVE_Settings.EventType eventType, string eventName, float startTime, float duration, TrackRowTimelineController row, int id, Color color)
    {
        EventType = eventType;
        FatherRow = fatherRow;
        Duration = duration;
        StartTime = startTime;
        Row = row;
        Row.OnCheckingOverlap += CheckOverlap;

        // Giving an id at the track element, to identify it when it should call events
        ID = id;

        CreateUI(eventName, color);

        CalculateTrackSize();

        // Unlike the click constructor, the position comes from the given StartTime, clamped at
        // OffSet and shifted left for dots.
        CalculatePosition();

        dragAndMove = new DragAndMoveOnXController(ref Track, fatherRow.resolvedStyle.width, this.ID);
        dragAndMove.OnPositioned += ToCheckOverlap;
        dragAndMove.OnPositioned += delegate { CalculateStartTime(true); };
        dragAndMove.OnEventSettings += Settings;
        dragAndMove.OnRemoveElement += Remove;
        dragAndMove.OnDraggerMouseDown += OnDraggerMouseDown;
        dragAndMove.shapeOffset = Duration > minDurationForCircle ? 0 : circleWidth / 2;

        if (Duration > minDurationForCircle && rightHandleResize == null)
        {
            rightHandleResize = new TrackHandleResizeController(ref RightHandle, ref Track);
            rightHandleResize.OnChangedTrackSize += delegate { CalculateTrackDuration(true); };
            rightHandleResize.OnChangedTrackSize += ToCheckOverlap;
        }

        var controller = UIManager.GetOpenWindowController<TimelineController, SplineController>();
        Track.AddManipulator(new TooltipManipulator(controller.Tooltip));

        SetType(eventType);

        UIManager.GetOpenWindowController<TimelineController, SplineController>().OnTrackContainerChangedSize += ContainerChangedSize;
        UIManager.GetOpenWindowController<TimelineController, SplineController>().OnApplyNewMaxTime += this.ResetSizeAndPosition;

        FatherRow.Add(Track);
    }

    /// <summary>
    /// Shrinks the drag limit once by the element's own width, then unregisters itself so later
    /// geometry changes leave the limit alone.
    /// </summary>
    private void OnStartXLimit(GeometryChangedEvent evt)
    {
        dragAndMove.XLimit -= evt.newRect.width;
        Track.UnregisterCallback(new EventCallback<GeometryChangedEvent>(OnStartXLimit));
    }

    /// <summary>
    /// Creates a new track UI, following the trackRow orientation
    /// </summary>
    private void CreateUI(string eventName, Color color)
    {
        Track = new VisualElement
        {
            name = "Element-" + eventName
        };

        // A duration of exactly 300 ms still gives a dot.
        if (Duration <= minDurationForCircle)
        {
            BoxToCircle();
        }
        else
        {
            CircleToBox();
        }

        Track.style.backgroundColor = color;
    }

    public void RenameUI(int id, string eventName)
    {
        ID = id;
        Track.name = "Element-" + eventName;
    }


    private void CalculateTrackSize()
    {
        if (Duration > minDurationForCircle)
        {
            // For example, 1000 ms at 0.1 px per ms gives a 100 px box.
            var trackSize = Duration * DistInPixel;
            Track.style.width = trackSize;
            return;
        }

        Track.style.width = circleWidth;
    }

    private void CalculateTrackDuration(bool riseEvent)
    {
        // Reads the width set by the resize handle back into milliseconds; for example, 150 px at
        // 0.1 px per ms gives 1500 ms.
        float newDuration = Track.style.width.value.value / DistInPixel;
        // True only when the new duration crosses the 300 ms threshold, in either direction, which
        // calls for a shape swap.
        bool isClassControlChanged = (newDuration > minDurationForCircle && Duration <= minDurationForCircle) || (newDuration <= minDurationForCircle && Duration > minDurationForCircle);

        Duration = newDuration;

        // The change event carries the new Duration but is raised before any shape swap below.
        if (riseEvent)
        {
            UIManager.GetOpenWindowController<TimelineController, SplineController>().CallOnElementChanged(
                Row.TrackType, Row.Item, this.EventType, this.ID, this.StartTime, this.Duration);
        }

        if (isClassControlChanged)
        {
            // The old handle is detached before the swap; CircleToBox builds a new one.
            if (Track.Contains(RightHandle))
            {
                Track.Remove(RightHandle);
            }

            if (Duration <= minDurationForCircle)
            {
                BoxToCircle();

                dragAndMove.shapeOffset = circleWidth / 2;

                // A box's left edge is its start time, while a dot's left edge sits 12 px before
                // its centre. Shifting left by half the dot width keeps the dot centred on the
                // same time.
                Track.transform.position = new Vector3(Track.transform.position.x - circleWidth / 2, Track.transform.position.y);
            }
            else
            {
                CircleToBox();

                dragAndMove.shapeOffset = 0;
            }
        }
    }

    private void CalculateStartTime(bool riseEvent)
    {
        float trackCalculatedPosition = Track.transform.position.x;

        // Dots add back the half-width so StartTime is their centre.
        if (Track.ClassListContains("TrackCircle"))
        {
            trackCalculatedPosition += dragAndMove.shapeOffset;
        }

        // For example, a dot at x = 88 with offset 12 gives 100 / 0.1 = 1000 ms.
        StartTime = trackCalculatedPosition / DistInPixel;

        if (riseEvent)
            UIManager.GetOpenWindowController<TimelineController, SplineController>().CallOnElementChanged(
                Row.TrackType, Row.Item, this.EventType, this.ID, this.StartTime, this.Duration);
    }

    private void CalculatePosition()
    {
        float trackPosition = StartTime * DistInPixel;
        // The clamp to OffSet comes before the dot shift, so a dot at the earliest time sits 12 px
        // left of OffSet with its centre on it.
        if (trackPosition < UIManager.GetOpenWindowController<TimelineController, SplineController>().OffSet)
        {
            trackPosition = UIManager.GetOpenWindowController<TimelineController, SplineController>().OffSet;
        }

        if (Duration <= minDurationForCircle)
        {
            trackPosition -= circleWidth / 2;
        }

        Track.transform.position = new Vector3((float)trackPosition, Track.transform.position.y);
    }

    private void ContainerChangedSize(Vector2 size)
    {
        dragAndMove.XLimit = size.x;
    }

    /// <summary>
    /// Broadcasts this element's margins, taken from its resolved width; every element of the row
    /// compares them in CheckOverlap.
    /// </summary>
    private void ToCheckOverlap()
    {
        //Calls RowTimeline to make an event against other tracks, verifying if it overlap
        Row.CallCheckOverlap(ID, Track.transform.position.x, Track.transform.position.x + Track.resolvedStyle.width, Track.ClassListContains("TrackCircle"));
    }

    /// <summary>
    /// Runs on each element of the row. The element that moved is idToCheck, and on overlap the row
    /// is told to revert that element, not this one; an element ignores its own broadcast.
    /// </summary>
    private void CheckOverlap(int idToCheck, float leftMarginToCheck, float rightMarginToCheck, bool trackCircle)
    {
        if (idToCheck == ID) return;

        //if the track that is doing the check is circle, the margin points will be replaced with the track width/2, because circle have its size from other pattern
        if (trackCircle)
        {
            // A dot is reduced to a point at its centre: left x + 12, with the right margin equal
            // to the left.
            leftMarginToCheck += circleWidth / 2;
            rightMarginToCheck = leftMarginToCheck;
        }

        var leftMargin = Track.transform.position.x;
        // This element's own right edge comes from Duration rather than from its resolved width.
        var rightMargin = Track.transform.position.x + Duration * DistInPixel;

        //Track that is checking, if is circle must change the margins
        if (Track.ClassListContains("TrackCircle"))
        {
            leftMargin += circleWidth / 2;
            rightMargin = leftMargin;
        }

        //Complete overlap
        if (leftMarginToCheck <= leftMargin && rightMarginToCheck >= rightMargin)
        {
            Row.NotifyOverlap(idToCheck, MarginOverlap.COMPLETE);
            return;
        }

        //Complete overlap
        if (leftMarginToCheck >= leftMargin && leftMarginToCheck <= rightMargin && rightMarginToCheck >= leftMargin && rightMarginToCheck <= rightMargin)
        {
            Row.NotifyOverlap(idToCheck, MarginOverlap.COMPLETE);
            return;
        }

        //Left overlap
        if (leftMarginToCheck >= leftMargin && leftMarginToCheck <= rightMargin)
        {
            // Only the mover's left edge lies inside. For example, this element at 100..200 and a
            // mover at 150..260 passes 200 and an overlap of 50. Touching edges count, since the
            // comparisons are inclusive.
            Row.NotifyOverlap(idToCheck, MarginOverlap.LEFT, rightMargin, rightMargin - leftMarginToCheck);
            return;
        }

        //Right overlap
        if (rightMarginToCheck >= leftMargin && rightMarginToCheck <= rightMargin)
        {
            Row.NotifyOverlap(idToCheck, MarginOverlap.RIGHT, leftMargin, rightMarginToCheck - leftMargin);
            return;
        }
    }

    /// <summary>
    /// Used by Edit. Unlike the event version, it returns the result, and boxes that only touch at
    /// an edge count as not overlapping, because the left and right tests use strict comparisons.
    /// </summary>
    private MarginOverlap CheckOverlap(TrackElementController elementToCheck)
    {
        if (elementToCheck.ID == ID) return MarginOverlap.NONE;

        //Check if element to check is circle
        var elementToCheckLeftMargin = elementToCheck.Track.transform.position.x;
        var elementToCheckRightMargin = elementToCheckLeftMargin + elementToCheck.Track.resolvedStyle.width;

        if (elementToCheck.Track.ClassListContains("TrackCircle"))
        {
            elementToCheckLeftMargin += circleWidth / 2;
            elementToCheckRightMargin = elementToCheckLeftMargin;
        }

        //Check if actual track is circle
        var leftMargin = Track.transform.position.x;
        var rightMargin = Track.transform.position.x + Duration * DistInPixel;

        if (Track.ClassListContains("TrackCircle"))
        {
            leftMargin += circleWidth / 2;
            rightMargin = leftMargin;
        }

        // Two dots overlap only when their centres are equal; a dot and a box overlap only when
        // the dot lies strictly inside the box.
        if (elementToCheckLeftMargin == elementToCheckRightMargin && leftMargin == rightMargin)
        {
            if(leftMargin == elementToCheckLeftMargin) return MarginOverlap.COMPLETE;
        }
        else if (elementToCheckLeftMargin == elementToCheckRightMargin)
        {
            if (leftMargin < elementToCheckLeftMargin && rightMargin > elementToCheckRightMargin) return MarginOverlap.COMPLETE;
        }
        else if(leftMargin == rightMargin)
        {
            if(elementToCheckLeftMargin < leftMargin && elementToCheckRightMargin > rightMargin) return MarginOverlap.COMPLETE;
        }
        else
        {
            //Complete overlap
            if (elementToCheckLeftMargin <= leftMargin && elementToCheckRightMargin >= rightMargin)
            {
                return MarginOverlap.COMPLETE;
            }

            //Complete overlap
            if (leftMargin <= elementToCheckLeftMargin && rightMargin >= elementToCheckRightMargin)
            {
                return MarginOverlap.COMPLETE;
            }

            //Left overlap
            if (elementToCheckLeftMargin >= leftMargin && elementToCheckLeftMargin < rightMargin)
            {
                return MarginOverlap.LEFT;
            }

            //Right overlap
            if (elementToCheckRightMargin > leftMargin && elementToCheckRightMargin <= rightMargin)
            {
                return MarginOverlap.RIGHT;
            }

        }
        return MarginOverlap.NONE;
    }

    public void FixOverlap(TrackElementController elementOverlapped, MarginOverlap marginOverlapped, float newPos = 0, float newSize = 0)
    {
        //Fix overlap going to his previous position
        Duration = PreviousDuration;
        bool isCircle = Duration <= minDurationForCircle;
        // The shape is rebuilt only when the restored duration is on the other side of the
        // threshold from the current class.
        if (isCircle != Track.ClassListContains("TrackCircle"))
        {
            if (Track.Contains(RightHandle))
            {
                Track.Remove(RightHandle);
            }

            if (isCircle)
            {
                BoxToCircle();
            }
            else
            {
                CircleToBox();
            }
        }
        dragAndMove.shapeOffset = isCircle ? circleWidth / 2 : 0;
        // Restores x, then recomputes width and StartTime from it; no change event is raised.
        Track.transform.position = new Vector3(PreviousPosition.x, Track.transform.position.y);
        CalculateTrackSize();
        CalculateStartTime(false);
    }

    /// <summary>
    /// Update element size and position, returning false and restoring the previous state if it overlaps
    /// </summary>
    /// <param name="startTime">The new start time</param>
    /// <param name="duration">The new duration</param>
    public bool Edit(float startTime, float duration)
    {
        // Snapshot first, so an overlap found below can be undone by FixOverlap.
        PreviousPosition = Track.transform.position;
        PreviousDuration = Duration;
        Duration = duration;
        dragAndMove.shapeOffset = Duration > minDurationForCircle ? 0 : circleWidth / 2;

        // The handle is always dropped and the shape rebuilt, even when unchanged, so a box gets a
        // fresh handle controller.
        if (Track.Contains(RightHandle))
        {
            Track.Remove(RightHandle);
        }

        if (Duration <= minDurationForCircle)
        {
            BoxToCircle();
        }
        else
        {
            CircleToBox();
        }

        StartTime = startTime;
        CalculateTrackSize();
        CalculatePosition();

        // Row.Elements includes this element, which CheckOverlap skips by ID. The loop stops at
        // the first overlap, reverts and returns false; neither outcome raises a change event.
        foreach (TrackElementController element in Row.Elements)
        {
            MarginOverlap marginOverlap = CheckOverlap(element);
            if (marginOverlap != MarginOverlap.NONE)
            {
                FixOverlap(element, marginOverlap) ;
                return false;
            }
        }

        return true;
    }

    private void BoxToCircle()
    {
        // Dots cannot be resized, so the handle and its resize controller are dropped.
        RightHandle = null;

        if (rightHandleResize != null)
        {
            rightHandleResize.OnChangedTrackSize -= delegate { CalculateTrackDuration(true); };
            rightHandleResize.OnChangedTrackSize -= ToCheckOverlap;
        }
        rightHandleResize = null;

        Track.RemoveFromClassList("Track");
        Track.AddToClassList("TrackCircle");
        Track.style.width = circleWidth;
    }

    private void CircleToBox()
    {
        // Builds a new handle on every call; a mouse down on it takes the same snapshot as a drag
        // does.
        RightHandle = new VisualElement();
        RightHandle.AddToClassList("TrackHandle");
        rightHandleResize = new TrackHandleResizeController(ref RightHandle, ref Track);
        rightHandleResize.OnChangedTrackSize += delegate { CalculateTrackDuration(true); };
        rightHandleResize.OnChangedTrackSize += ToCheckOverlap;
        rightHandleResize.OnMouseDown += this.OnDraggerMouseDown;

        Track.RemoveFromClassList("TrackCircle");
        Track.AddToClassList("Track");

        Track.Add(RightHandle);
    }

    private void OnDraggerMouseDown()
    {
        PreviousPosition = Track.transform.position;
        PreviousDuration = Duration;
    }

    public void SetType(IVE_Settings.EventType eventType)
    {
        EventType = eventType;
        // The type name becomes the tooltip until SetTooltip replaces it.
        Track.tooltip = eventType.ToString();
    }

    public void SetTooltip(string tooltip)
    {
        Track.tooltip = tooltip;
    }

    /// <summary>
    /// Runs on OnApplyNewMaxTime: the times are kept, and width and position are recomputed from
    /// the current DistInPixel, so elements rescale.
    /// </summary>
    private void ResetSizeAndPosition()
    {
        CalculateTrackSize();
        CalculatePosition();
    }

    private void Settings()
    {
        UIManager.GetOpenWindowController<TimelineController, SplineController>().CallOnEventSettings(Row.TrackType, Row.Item, this.EventType, this.ID);
    }

    public void Remove()
    {
        // An audio row keeps at least one element; Remove does nothing while this is the only one.
        if (Row.TrackType == IVE_Settings.TrackType.Audio)
        {
            if (Row.Elements.Count == 1) return;
        }

        this.Dispose();

        // RemoveElement takes this element out of Elements and then calls Remove again. If that
        // nested call gets as far as RemoveElement, it finds nothing and stops.
        Row.RemoveElement(this);
    }

    public void Dispose()
    {
        Row.OnCheckingOverlap -= CheckOverlap;

        dragAndMove.OnPositioned -= delegate { CalculateStartTime(true); };
        dragAndMove.OnPositioned -= ToCheckOverlap;
        dragAndMove.OnEventSettings -= Settings;
        dragAndMove.OnRemoveElement -= Remove;

        if (rightHandleResize != null)
        {
            rightHandleResize.OnChangedTrackSize -= delegate { CalculateTrackDuration(true); };
            rightHandleResize.OnChangedTrackSize -= ToCheckOverlap;
            rightHandleResize.OnMouseDown -= this.OnDraggerMouseDown;
        }


        UIManager.GetOpenWindowController<TimelineController, SplineController>().OnTrackContainerChangedSize -= ContainerChangedSize;
        UIManager.GetOpenWindowController<TimelineController, SplineController>().OnApplyNewMaxTime -= this.ResetSizeAndPosition;
    }
}
