/*
 * Vertical slider made of a draggable handle inside a container plus a clickable track. Dragging
 * the handle or clicking the track changes the handle's y translation and converts it to a value
 * through Constant.Custom.ConvertToAnotherRange, raising ValueChangedEvent with false as its
 * second argument; ColorSquare_UIController regenerates its texture from it. ChangeHandlePosition
 * sets the handle from a value without raising the event.
 */
using UnityEngine;
using UnityEngine.UIElements;

class Slider_UIController : System.IDisposable
{
	public VisualElement _handlerContainer { get; private set; }
	public VisualElement _handler { get; private set; }
	public VisualElement _clickableSpace { get; private set; }


	public event System.Action<float, bool> ValueChangedEvent;

	public Slider_UIController(
		ref VisualElement clickableSpace,
		ref VisualElement handlerContainer,
		ref VisualElement handler)
	{
		_handlerContainer = handlerContainer;
		_handler = handler;
		_clickableSpace = clickableSpace;

		_handler.RegisterCallback<MouseDownEvent>(OnMouseDownOnHandler);
		_handler.RegisterCallback<MouseMoveEvent>(OnMouseMoveOnHandler);
		_handler.RegisterCallback<MouseUpEvent>(OnMouseUpOnHandler);

		_clickableSpace.RegisterCallback<MouseDownEvent>(OnMouseDownOnClickableSpace);
		_clickableSpace.RegisterCallback<MouseUpEvent>(OnMouseUpOnClickableSpace);

	}

	Vector2 _startPosition;
	bool handleIsTaked;
	public void OnMouseDownOnHandler(MouseDownEvent evt)
	{
		// A press is dropped only while a drag is active and the handle still holds capture.
		if (handleIsTaked && MouseCaptureController.HasMouseCapture(_handler))
		{
			evt.StopImmediatePropagation();
			return;
		}

		_startPosition = evt.localMousePosition;
		MouseCaptureController.CaptureMouse(_handler);
		handleIsTaked = true;
		evt.StopPropagation();
	}
	
	public void OnMouseMoveOnHandler(MouseMoveEvent evt)
	{
		if (handleIsTaked && MouseCaptureController.HasMouseCapture(_handler))
		{
			// The translation y is kept between the handle's own layout top and the container
			// height.
			var max = _handlerContainer.layout.height;
			var min = _handler.layout.yMin;

			Vector2 mouseOffset = new Vector2(evt.localMousePosition.x, evt.localMousePosition.y) - _startPosition;
			this._handler.transform.position = new Vector2(_handler.transform.position.x, this._handler.transform.position.y + mouseOffset.y);
			this._handler.transform.position = new Vector2(_handler.transform.position.x, Constant.Custom.Clamp(min, max, this._handler.transform.position.y));
			// The bounds go in as the old max and min and 0 and 1 as the new ones;
			// ChangeHandlePosition passes the same bounds with the ranges swapped, placing the
			// handle where this call would return that value.
			OnValueChanged(Constant.Custom.ConvertToAnotherRange(max, min, 0, 1, this._handler.transform.position.y));

			evt.StopPropagation();
		}
	}

	public void OnMouseUpOnHandler(MouseUpEvent evt)
	{
		// Runs if either the flag or the capture remains, so both end cleared.
		if (handleIsTaked == false && MouseCaptureController.HasMouseCapture(_handler) == false)
			return;

		MouseCaptureController.ReleaseMouse(_handler);
		handleIsTaked = false;
		evt.StopPropagation();
	}

	public void OnMouseDownOnClickableSpace(MouseDownEvent evt)
	{
		if (MouseCaptureController.HasMouseCapture(_clickableSpace))
		{
			evt.StopImmediatePropagation();
			return;
		}

		MouseCaptureController.CaptureMouse(_clickableSpace);

		var startPos = (Vector2)_handler.transform.position;
		// The translation y becomes the click's y in the track's coordinates: y + (click.y - y).
		var value = evt.localMousePosition - startPos;
		_handler.transform.position = new Vector2(_handler.transform.position.x, _handler.transform.position.y + value.y);
		OnValueChanged(Constant.Custom.ConvertToAnotherRange(_handlerContainer.layout.height, _handler.layout.yMin, 0, 1, _handler.transform.position.y));

		evt.StopPropagation();
	}
	void OnMouseUpOnClickableSpace(MouseUpEvent evt)
	{
		// Either way the event goes no further.
		if (MouseCaptureController.HasMouseCapture(_clickableSpace) == false)
		{
			evt.StopPropagation();
			return;
		}
		MouseCaptureController.ReleaseMouse(_clickableSpace);
		evt.StopPropagation();
	}

	public void ChangeHandlePosition(float value)
	{
		// Inverse of the conversion in OnMouseMoveOnHandler; no event is raised, so a caller can
		// set the handle without its listeners reacting.
		var max = Constant.Custom.ConvertToAnotherRange(oldMax: 1, oldMin: 0, newMax: this._handler.layout.yMin, newMin: this._handlerContainer.layout.height, value: value);
		this._handler.transform.position = new Vector2(_handler.transform.position.x, max);
	}

	public void OnValueChanged(float value)
	{
		ValueChangedEvent?.Invoke(value, false);
	}

	public void Dispose()
	{
		this._handler.UnregisterCallback<MouseDownEvent>(OnMouseDownOnHandler);
		this._handler.UnregisterCallback<MouseMoveEvent>(OnMouseMoveOnHandler);
		this._handler.UnregisterCallback<MouseUpEvent>(OnMouseUpOnHandler);

		this._clickableSpace.UnregisterCallback<MouseDownEvent>(OnMouseDownOnClickableSpace);
		this._clickableSpace.UnregisterCallback<MouseUpEvent>(OnMouseUpOnClickableSpace);
	}
}
