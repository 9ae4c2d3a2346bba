using System;
using UnityEngine.UIElements;

/// <summary>
/// Control the trackHandler. On mouse down, capture, on move changes the trackSize and calls the event. On up release the Capture.
/// </summary>
public class TrackHandleResizeController : IDisposable
{
    private VisualElement Handle;
    private VisualElement Track;

    public event Action OnChangedTrackSize;
    public event Action OnChangedTrackSizeCheck; //For some reason when it was released, the fix overlap happen before it in OnChangingizeTrack, so this fix
    public event Action OnMouseDown;

    bool isPressed;
    float m_Start;

    /// <summary>
    /// Creates a new HandleResize, used in tracks, to have leftHandle and rightHandle
    /// </summary>
    /// <param name="handle">The handle to attach the event</param>
    /// <param name="track">The Track to resize</param>
    public TrackHandleResizeController(ref VisualElement handle, ref VisualElement track)
    {
        Handle = handle;
        Track = track;

        handle.RegisterCallback<MouseDownEvent>(MouseDown);
        handle.RegisterCallback<MouseMoveEvent>(MouseMove);
        handle.RegisterCallback<MouseUpEvent>(MouseUp);
    }

    private void MouseDown(MouseDownEvent evt)
    {
        if (isPressed && Handle.HasMouseCapture())
        {
            evt.StopImmediatePropagation();
            return;
        }

        isPressed = true;

        Handle.CaptureMouse();
        // Mouse x is taken in handle-local space. Each move adds the offset from this start to the
        // track's current layout width.
        m_Start = evt.localMousePosition.x;

        OnMouseDown?.Invoke();

        evt.StopPropagation();
    }

    private void MouseMove(MouseMoveEvent evt)
    {
        // The move goes on if either the pressed flag or the mouse capture is set.
        if (!isPressed && !Handle.HasMouseCapture())
        {
            evt.StopImmediatePropagation();
            return;
        }

        float distance = evt.localMousePosition.x - m_Start;

        // Track.layout lags one layout pass behind the style. Each move therefore adds to the last
        // resolved width, not to the width at press time.
        Track.style.width = Track.layout.width + distance;

        evt.StopPropagation();
    }

    private void MouseUp(MouseUpEvent evt)
    {
        if (!isPressed && !Handle.HasMouseCapture())
        {
            evt.StopImmediatePropagation();
            return;
        }

        isPressed = false;
        Handle.ReleaseMouse();
        // The size update runs before OnChangedTrackSizeCheck, so the duration is already set when
        // later checks run.
        OnChangedTrackSize?.Invoke();
        OnChangedTrackSizeCheck?.Invoke();

        evt.StopPropagation();
    }

    public void Dispose()
    {
        Handle.UnregisterCallback<MouseDownEvent>(MouseDown);
        Handle.UnregisterCallback<MouseMoveEvent>(MouseMove);
        Handle.UnregisterCallback<MouseUpEvent>(MouseUp);
    }
}
