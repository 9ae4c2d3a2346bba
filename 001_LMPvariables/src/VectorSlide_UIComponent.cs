using System;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Lets the label of one vector component slide its value: dragging the label sideways changes the value in
/// its text field by one unit every pixelsPerUnit pixels, kept between min and max and rounded to Accuracy
/// decimals. Each change made by dragging raises OnValueChanged with the component it belongs to.
/// </summary>
public class VectorSlide_UIComponent
{
    private readonly Label label;
    private readonly TextField field;
    private readonly Constants.VectorElement element;
    private readonly int pixelsPerUnit;
    private float min = float.MinValue, max = float.MaxValue;
    private int accuracy = 3;
    private bool pressed;
    private float startX, startValue;

    public event Action<Constants.VectorElement> OnValueChanged;

    public int Accuracy { set => accuracy = Mathf.Max(0, value); }

    public VectorSlide_UIComponent(Label label, TextField field, Constants.VectorElement element, int pixelsPerUnit)
    {
        this.label = label;
        this.field = field;
        this.element = element;
        this.pixelsPerUnit = Mathf.Max(1, pixelsPerUnit);

        label.RegisterCallback<MouseDownEvent>(OnMouseDown);
        label.RegisterCallback<MouseMoveEvent>(OnMouseMove);
        label.RegisterCallback<MouseUpEvent>(OnMouseUp);
    }

    public void SetMin(float value) => min = value;
    public void SetMax(float value) => max = value;

    /// <summary>
    /// Writes the value, clamped and rounded, into the text field without raising its change event.
    /// </summary>
    public void SetValue(float value)
    {
        value = Mathf.Clamp(value, min, max);
        field.SetValueWithoutNotify(value.ToString("n" + accuracy));
    }

    private void OnMouseDown(MouseDownEvent evt)
    {
        pressed = true;
        startX = evt.mousePosition.x;
        // Text that is not a number (empty, or a lone "-") slides from 0.
        float.TryParse(field.value, out startValue);
        MouseCaptureController.CaptureMouse(label);
        evt.StopPropagation();
    }

    private void OnMouseMove(MouseMoveEvent evt)
    {
        if (!pressed || !MouseCaptureController.HasMouseCapture(label)) return;
        SetValue(startValue + (evt.mousePosition.x - startX) / pixelsPerUnit);
        OnValueChanged?.Invoke(element);
        evt.StopPropagation();
    }

    private void OnMouseUp(MouseUpEvent evt)
    {
        if (!pressed) return;
        pressed = false;
        MouseCaptureController.ReleaseMouse(label);
        evt.StopPropagation();
    }
}
