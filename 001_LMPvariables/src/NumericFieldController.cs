/*
 * Keeps a TextField holding a number in [min, max]. Each user edit is parsed, clamped and
 * rewritten in outputFormat, or reverted to the previous text if it doesn't parse. SetFieldValue
 * clamps and displays a number without raising the change callback, and Value returns the last
 * stored number.
 */
using System;
using UnityEngine.UIElements;

public class NumericFieldController
{
    private TextField field;
    private string outputFormat;
    private float value;
    private float min;
    private float max;

    public NumericFieldController(TextField field, string outputFormat = "#0.00", float min = float.MinValue, float max = float.MaxValue)
    {
        this.field = field;
        this.outputFormat = outputFormat;
        this.min = min;
        this.max = max;

        this.field.RegisterValueChangedCallback(OnFieldValueChanged);
    }

    private void OnFieldValueChanged(ChangeEvent<string> evt)
    {
        if (String.IsNullOrEmpty(evt.newValue) || evt.previousValue == evt.newValue)
            return;

        TextField target = evt.currentTarget as TextField;

        switch (evt.newValue)
        {
            // A lone sign typed into an empty field is kept so digits can follow, unless min >= 0,
            // where it is rejected.
            case "-" or "+" when evt.previousValue == "":
                target.value = min >= 0 ? evt.previousValue : evt.newValue;
                break;
            default:
                // For example, with max 100 and format "#0.00", typing "250" becomes "100.00";
                // "abc" reverts to the previous text.
                target.value = float.TryParse(evt.newValue, out value) ? Math.Clamp(value, min, max).ToString(outputFormat) : evt.previousValue;
                break;
        }
    }

    public void SetFieldValue(float fps)
    {
        value = Math.Clamp(fps, min, max);

        field.SetValueWithoutNotify(value.ToString(outputFormat));
    }

    public float Value => value;
}
