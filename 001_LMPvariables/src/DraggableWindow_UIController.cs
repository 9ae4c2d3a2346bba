/*
 * Lets the user drag a window element by pressing on a separate handle element. A press captures
 * the mouse on the handle, records the grab point and raises OnFocus; each move during capture
 * adds the cursor's offset from that point to the window's translation; release drops the capture.
 */
using UnityEngine;
using UnityEngine.UIElements;

class DraggableWindow_UIController : System.IDisposable
{
	public VisualElement _clickableElement { get; private set; }
	public VisualElement _window { get; private set; }

	private bool _clickableElementIsPressed;

	public DraggableWindow_UIController(ref VisualElement clickableElement, ref VisualElement window)
	{
		_clickableElement = clickableElement;
		_window = window;

		_clickableElement.RegisterCallback<MouseDownEvent>(OnMouseDownOnDraggableElement);
		_clickableElement.RegisterCallback<MouseUpEvent>(OnMouseUpOnDraggableElement);
		_clickableElement.RegisterCallback<MouseMoveEvent>(OnMouseMoveOnDraggableElement);
	}

	Vector2 m_Start;

	public void OnMouseDownOnDraggableElement(MouseDownEvent evt)
	{
		if (_clickableElementIsPressed)
		{
			evt.StopImmediatePropagation();
			return;
		}

		OnFocus?.Invoke();
		_clickableElementIsPressed = true;
		MouseCaptureController.CaptureMouse(_clickableElement);

		// Grab point in the handle's local coordinates; every move is measured against it.
		m_Start = evt.localMousePosition;
		evt.StopPropagation();
	}

	public void OnMouseUpOnDraggableElement(MouseUpEvent evt)
	{
		if (_clickableElementIsPressed == false && MouseCaptureController.HasMouseCapture(_clickableElement) == false)
		{
			evt.StopImmediatePropagation();
			return;
		}
		_clickableElementIsPressed = false;
		MouseCaptureController.ReleaseMouse(_clickableElement);
	}

	public void OnMouseMoveOnDraggableElement(MouseMoveEvent evt)
	{
		if (_clickableElementIsPressed && MouseCaptureController.HasMouseCapture(this._clickableElement))
		{
			Vector2 winPos = this._window.transform.position;
			// E.g. a grab at (10, 5) and a cursor at (14, 5) shift the window 4 to the right.
			Vector2 diff = evt.localMousePosition - m_Start;
			this._window.transform.position = winPos + diff;

			evt.StopPropagation();
			return;
		}

		evt.StopImmediatePropagation();
	}

	public event System.Action OnFocus;
	public void Dispose()
	{
		this._clickableElement.UnregisterCallback<MouseDownEvent>(OnMouseDownOnDraggableElement);
		this._clickableElement.UnregisterCallback<MouseUpEvent>(OnMouseUpOnDraggableElement);
		this._clickableElement.UnregisterCallback<MouseMoveEvent>(OnMouseMoveOnDraggableElement);

		// Clearing OnFocus drops every listener along with the mouse callbacks.
		OnFocus = null;
	}
}
