/*
 * Builds one score-table row, a text field beside a label, showing a float with Accuracy decimal
 * places. Each edit is converted through UIManager.TextToFloat, rewritten in the same format and
 * reported through OnChangingScoreTableField.
 */
using UnityEngine;
using UnityEngine.UIElements;
using System;

public class ScoreTableElementController
{
    string ScoreTableElementString;
    public VisualElement VisualElement => ScoreTableElementContainer;

    private VisualElement ScoreTableElementContainer = new VisualElement();
    private TextField ScoreTableElementField = new TextField();
    private Label ScoreTableElementLabel = new Label();


    /// <summary>
    /// The constructor runs with the default of 2, because an object initializer can only set this
    /// afterward; later changes affect subsequent edits only.
    /// </summary>
    [RangeAttribute(0, 6)]
    public int Accuracy = 2;
    public event Action<float> OnChangingScoreTableField;

    public ScoreTableElementController(string label, float value)
    {
        ScoreTableElementContainer.style.flexDirection = FlexDirection.Row;
        ScoreTableElementContainer.AddToClassList("ScoreTableElementContainer");
        ScoreTableElementField.AddToClassList("ScoreTableElementField");
        ScoreTableElementField.name = "score-table-field";
        ScoreTableElementLabel.AddToClassList("ScoreTableElementLabel");
        ScoreTableElementContainer.Add(ScoreTableElementField);
        ScoreTableElementContainer.Add(ScoreTableElementLabel);
        ScoreTableElementLabel.text = label;
        // "N2" adds group separators and two decimals, e.g. 1234.5 shows as "1,234.50" in cultures
        // using those symbols.
        ScoreTableElementField.SetValueWithoutNotify(value.ToString($"N{Accuracy}"));
        ScoreTableElementField.RegisterValueChangedCallback(evt => TextToFloat(evt.newValue));
    }

    private void TextToFloat(string text)
    {
        float f = UIManager.TextToFloat(text, Accuracy);
        // Writing without notify keeps the reformatted text from re-entering the change callback.
        ScoreTableElementField.SetValueWithoutNotify(f.ToString($"N{Accuracy}"));
        OnChangingScoreTableField?.Invoke(f);
    }
}
