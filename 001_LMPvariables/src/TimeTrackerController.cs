/*
 * Keeps a draggable time cursor in step with the open timeline or spline window, converting
 * between its x position and a time. Drags, clicks on the timeline container and container resizes
 * reach it through subscribed events, and each cursor move ends in SetCurrentTime on the window
 * controller. CalculateCurrentPositionFromTime works the other way, placing the cursor from a time
 * in seconds. The window controller is looked up again on every access rather than stored, and
 * Dispose unsubscribes the handlers added in the constructor.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class TimeTrackerController : IDisposable
{
    private VisualElement TimeTracker;
    private VisualElement TimeTrackerTop;
    private VisualElement TimeTrackerBody;

    private DragAndMoveOnXController dragAndMove;

    public event Action<float> OnTrackerMoving;

    private float OffSet
    {
        get => UIManager.GetOpenWindowController<TimelineController, SplineController>().OffSet;
    }

    private float DistInPixel
    {
        get => UIManager.GetOpenWindowController<TimelineController, SplineController>().DistInPixel;
    }

    public TimeTrackerController(ref VisualElement timeTracker)
    {
        TimeTracker = timeTracker;

        TimeTrackerTop = timeTracker.Q<VisualElement>("TimeTrackerTop");
        TimeTrackerBody = timeTracker.Q<VisualElement>("TimeTrackerBody");

        // The cursor starts with a drag limit of 0, which OnContainerChangedSize replaces with the
        // container width, and id -1, which differs from the ids rows hand out, since those count
        // up from 0.
        dragAndMove = new DragAndMoveOnXController(ref TimeTracker, 0, -1);
        dragAndMove.OnChangePosition += this.CalculateCurrentTime;
        // While dragging, listeners receive x divided by DistInPixel, which is milliseconds, not
        // the seconds that CalculateCurrentTime sends.
        dragAndMove.OnElementDragging += delegate (float trackerPosition) { OnTrackerMoving?.Invoke(trackerPosition / DistInPixel); };

        UIManager.GetOpenWindowController<TimelineController, SplineController>().OnTrackContainerChangedSize += this.OnContainerChangedSize;
        UIManager.GetOpenWindowController<TimelineController, SplineController>().OnTimelineContainerClicked += OnSetPosition;
    }

    private void OnSetPosition(float newPositionX)
    {
        // A click left of OffSet is clamped to OffSet, so the cursor is never placed inside
        // the left margin.
        newPositionX = newPositionX < UIManager.GetOpenWindowController<TimelineController, SplineController>().OffSet ?
            UIManager.GetOpenWindowController<TimelineController, SplineController>().OffSet : newPositionX;
        TimeTracker.transform.position = new Vector2(newPositionX, TimeTracker.transform.position.y);

        CalculateCurrentTime();
    }

    private void OnContainerChangedSize(Vector2 size)
    {
        // The drag range follows the container width, and the cursor is stretched to the container
        // height so it spans every row.
        dragAndMove.XLimit = size.x;
        TimeTracker.style.height = size.y;
    }

    private void CalculateCurrentTime()
    {
        // x / DistInPixel gives milliseconds and / 1000 gives seconds; for example, x = 250 at 0.5
        // px per ms gives 500 ms, so 0.5 s.
        UIManager.GetOpenWindowController<TimelineController, SplineController>().SetCurrentTime((TimeTracker.transform.position.x / DistInPixel) / 1000, false);
    }

    /// <summary>
    /// Sets the time tracker position on the timeline
    /// </summary>
    /// <param name="seconds">Seconds of the trakcer position</param>
    public void CalculateCurrentPositionFromTime(float seconds)
    {
        // Inverse of CalculateCurrentTime: 2 s at 0.1 px per ms gives 2000 * 0.1 = 200 px. Results
        // left of OffSet are clamped to it, as clicks are.
        float newPosition = (seconds * 1000) * DistInPixel;
        if (newPosition < UIManager.GetOpenWindowController<TimelineController, SplineController>().OffSet)
        {
            newPosition = UIManager.GetOpenWindowController<TimelineController, SplineController>().OffSet;
        }
        TimeTracker.transform.position = new Vector3(newPosition, TimeTracker.transform.position.y, 0);
    }


    public void Dispose()
    {
        dragAndMove.OnChangePosition -= this.CalculateCurrentTime;

        UIManager.GetOpenWindowController<TimelineController, SplineController>().OnTrackContainerChangedSize -= this.OnContainerChangedSize;
        UIManager.GetOpenWindowController<TimelineController, SplineController>().OnTimelineContainerClicked -= OnSetPosition;
    }
}
