using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Resizes a window by dragging its handle: the pointer's travel since the press, times the axis vector, is
/// added to the size the window had at the press, for both the window and its base window.
/// </summary>
public class ResizibleWindow_UIComponent
{
    private readonly VisualElement handle, window, baseWindow;
    private Vector2 axis = Vector2.one;
    private Vector2 startMouse, startSize;
    private bool pressed;

    public ResizibleWindow_UIComponent(VisualElement handle, VisualElement window, VisualElement baseWindow)
    {
        this.handle = handle;
        this.window = window;
        this.baseWindow = baseWindow;

        handle.RegisterCallback<MouseDownEvent>(OnMouseDown);
        handle.RegisterCallback<MouseMoveEvent>(OnMouseMove);
        handle.RegisterCallback<MouseUpEvent>(OnMouseUp);
    }

    /// <summary>
    /// 1 on an axis lets the window grow and shrink along it, 0 keeps that side fixed.
    /// </summary>
    public void SetVectorAxis(Vector2 axis) => this.axis = axis;

    private void OnMouseDown(MouseDownEvent evt)
    {
        pressed = true;
        startMouse = evt.mousePosition;
        startSize = new Vector2(window.resolvedStyle.width, window.resolvedStyle.height);
        MouseCaptureController.CaptureMouse(handle);
        evt.StopPropagation();
    }

    private void OnMouseMove(MouseMoveEvent evt)
    {
        if (!pressed || !MouseCaptureController.HasMouseCapture(handle)) return;

        Vector2 delta = evt.mousePosition - startMouse;
        Vector2 size = new Vector2(Mathf.Max(0, startSize.x + delta.x * axis.x), Mathf.Max(0, startSize.y + delta.y * axis.y));
        foreach (VisualElement e in new[] { window, baseWindow })
        {
            if (axis.x != 0) e.style.width = size.x;
            if (axis.y != 0) e.style.height = size.y;
        }
        evt.StopPropagation();
    }

    private void OnMouseUp(MouseUpEvent evt)
    {
        if (!pressed) return;
        pressed = false;
        MouseCaptureController.ReleaseMouse(handle);
        evt.StopPropagation();
    }
}
