/*
 * Lets the user drag a UI Toolkit element horizontally with the mouse, clamped between a left
 * bound and an optional right limit, and raises events at each stage. The constructor registers
 * mouse down, move and up handlers on the element, and Dispose removes them. A plain press
 * captures the mouse and records the grab point. Moves shift the element's transform by the
 * cursor's offset from that point. Release ends the drag and notifies listeners. A press with
 * Control alone or Alt alone raises a settings or remove event instead of starting a drag.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class DragAndMoveOnXController : IDisposable
{
    VisualElement ElementToDrag;
    /// <summary>
    /// Lets the element go this far past the left edge, because the minimum x is minus this value.
    /// </summary>
    public float shapeOffset = 0;

    public float XLimit
    {
        get; set;
    }

    int idElement;

    bool isPressed;
    float m_Start;

    public event Action OnChangePosition;
    public event Action OnPositioned;
    public event Action OnEventSettings;
    public event Action OnRemoveElement;
    public event Action<float> OnElementDragging;

    public event Action OnDraggerMouseDown;

    public DragAndMoveOnXController(ref VisualElement elementToDrag, float xLimit = 0, int id = -1)
    {
        ElementToDrag = elementToDrag;
        XLimit = xLimit;
        idElement = id;
        ElementToDrag.RegisterCallback<MouseDownEvent>(OnMouseDown);
        ElementToDrag.RegisterCallback<MouseMoveEvent>(OnMouseMove);
        ElementToDrag.RegisterCallback<MouseUpEvent>(OnMouseUp);
    }

    void OnMouseDown(MouseDownEvent evt)
    {
        // A second press during an active, captured drag is swallowed, so the grab point is not
        // reset mid-drag.
        if (isPressed && ElementToDrag.HasMouseCapture())
        {
            evt.StopImmediatePropagation();
            return;
        }

        // The comparison is exact, so Control with Shift held as well falls through and starts a
        // normal drag.
        if (evt.modifiers == (EventModifiers.Control))
        {
            evt.StopPropagation();
            OnEventSettings?.Invoke();
            return;
        }

        if (evt.modifiers == (EventModifiers.Alt))
        {
            evt.StopPropagation();
            OnRemoveElement?.Invoke();
            return;
        }


        isPressed = true;
        // The grab point is in the element's local space, which moves with the element, so the
        // cursor stays at the same spot on the element while dragging.
        m_Start = evt.localMousePosition.x;
        OnDraggerMouseDown?.Invoke();
        ElementToDrag.CaptureMouse();

        evt.StopPropagation();
    }

    void OnMouseMove(MouseMoveEvent evt)
    {
        if (!isPressed && !ElementToDrag.HasMouseCapture())
        {
            evt.StopImmediatePropagation();
            return;
        }

        // Example: grabbed at local x 10, cursor now at local x 25, element at x 100, so the
        // element moves to 115 before clamping.
        float x = evt.localMousePosition.x - m_Start;
        Vector2 pos = ElementToDrag.transform.position;

        float posNextX = pos.x + x;
        float min = 0 - shapeOffset;
        if (posNextX < min )
            posNextX = min;

        // With XLimit 300 and width 50, max is 250. With the default XLimit of 0, max is not
        // positive and no right clamp applies.
        float max = XLimit - ElementToDrag.resolvedStyle.width;
        if ( max > 0 && posNextX > max)
            posNextX = max;

        ElementToDrag.transform.position = new Vector3(posNextX, pos.y);
        OnElementDragging?.Invoke(posNextX);
        evt.StopPropagation();
    }

    void OnMouseUp(MouseUpEvent evt)
    {
        if (!isPressed && !ElementToDrag.HasMouseCapture())
        {
            evt.StopImmediatePropagation();
            return;
        }

        // A release with Control or Alt alone returns before isPressed is cleared and the mouse is
        // released.
        if (evt.modifiers == (EventModifiers.Control))
        {
            evt.StopImmediatePropagation();
            return;
        }

        if (evt.modifiers == (EventModifiers.Alt))
        {
            evt.StopImmediatePropagation();
            return;
        }


        isPressed = false;
        ElementToDrag.ReleaseMouse();

        // OnChangePosition fires on every completed drag, but OnPositioned fires only when an id
        // other than -1 was given.
        OnChangePosition?.Invoke();
        if (idElement != -1)
            OnPositioned?.Invoke();
        evt.StopPropagation();
    }

    public void Dispose()
    {
        ElementToDrag.UnregisterCallback<MouseDownEvent>(OnMouseDown);
        ElementToDrag.UnregisterCallback<MouseMoveEvent>(OnMouseMove);
        ElementToDrag.UnregisterCallback<MouseUpEvent>(OnMouseUp);
    }
}
