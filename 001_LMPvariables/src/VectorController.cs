/*
 * Binds the X, Y and optional Z label, text field and up/down buttons found under a root element
 * to VectorSlide_UIComponent sliders, and turns every edit into a Vector3. Step buttons, sliders
 * and typed text all end in ValueChanged, which reads the fields through GetValue, or first copies
 * one axis to the others through GetValueChained when the chain toggle is on, and raises
 * OnVectorChanged. Accuracy sets both the step size and the decimals shown by SetValue. Position
 * vectors show a global/relative toggle that raises OnCoordinateButtonClicked, scale vectors show
 * the chain toggle, and rotation values are wrapped below 360 in magnitude when read.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class VectorController
{
    Label X, Y, Z;
    TextField x_Field, y_Field, z_Field;

    Button xUpButton, xDownButton;
    Button yUpButton, yDownButton;
    Button zUpButton, zDownButton;

    Button CoordinateButton;
    VisualElement ChainBtn;

    VectorSlide_UIComponent vectorSlideX;
    VectorSlide_UIComponent vectorSlideY;
    VectorSlide_UIComponent vectorSlideZ;

    /* -- Variables -- */ 
    public bool GlobalCoordinate { get; private set; }
    /// <summary>
    /// Toggled by the chain button; when true, an edit on one axis is copied to the others before
    /// the vector is raised.
    /// </summary>
    bool chainButtonEnabled = false;
    bool isRotation;

    /// <summary>
    /// Number of decimal places, kept at zero or more by the setter; e.g. 3 gives steps of 0.001
    /// and text like "1.500".
    /// </summary>
    int accuracy = 3;
    public int Accuracy { 
        get { return accuracy; }
        set { 
            // If the accuracy value is below zero, i set it to zero otherwise it's my value - can't be below zero
            accuracy = Mathf.Max(0, value); 

            // If vector slide instance != null ( Vector can be without the values slider component
            if (vectorSlideX != null)
            {
                vectorSlideX.Accuracy = vectorSlideY.Accuracy = accuracy;
                if (_type == VectorType.Vector3)
                    vectorSlideZ.Accuracy = accuracy;
            }
        }
    }
    /*---------------*/ 

    public event Action<Vector3> OnVectorChanged;
    public event Action<bool> OnCoordinateButtonClicked;

    public enum VectorType
    {
        Vector2, Vector3
    }

    /// <summary>
    /// Fixed at construction; for Vector2 the Z members stay null, which is why later methods test
    /// z_Field before touching Z.
    /// </summary>
    VectorType _type;
    /// <summary>
    /// The root must contain the named labels, text fields and buttons (the Z ones only for
    /// Vector3), because each lookup result is used right away. The button handlers refer to
    /// sliders created further down, which works because they only run on later clicks.
    /// </summary>
    public VectorController(VectorType type, VisualElement root, bool isVectorPosition = false, bool isVectorScale = false, bool isRotation = false) {
        _type = type;

        GlobalCoordinate = true;
        this.isRotation = isRotation;

        X = root.Q<Label>("X_Label");
        Y = root.Q<Label>("Y_Label");
        x_Field = root.Q<TextField>("X_TextField");
        // The value-changed callback is added when the field is clicked; it is registered only
        // once, so one edit runs the check and raises the change once.
        x_Field.RegisterCallback<ClickEvent>((evt) => OnTextFieldChanging(evt, Constants.VectorElement.x));
        xUpButton = root.Q<Button>("x-up");
        // A step reads the field text, adds one step of the current accuracy, pushes it into the
        // slider and then raises the change for this axis; e.g. accuracy 2 and "1.5" give 1.51.
        xUpButton.RegisterCallback<ClickEvent>((evt) => 
        {
            vectorSlideX.SetValue(AccurateChangingValue(true, x_Field.value));
            ValueChanged(Constants.VectorElement.x);
        }); 
        xDownButton = root.Q<Button>("x-down"); 
        xDownButton.RegisterCallback<ClickEvent>((evt) =>
        {
            vectorSlideX.SetValue(AccurateChangingValue(false, x_Field.value));
            ValueChanged(Constants.VectorElement.x);
        });
        y_Field = root.Q<TextField>("Y_TextField");
        y_Field.RegisterCallback<ClickEvent>((evt) => OnTextFieldChanging(evt, Constants.VectorElement.y));
        yUpButton = root.Q<Button>("y-up");
        yUpButton.RegisterCallback<ClickEvent>((evt) =>
        {
            vectorSlideY.SetValue(AccurateChangingValue(true, y_Field.value));
            ValueChanged(Constants.VectorElement.y);
        });
        yDownButton = root.Q<Button>("y-down");
        yDownButton.RegisterCallback<ClickEvent>((evt) =>
        {
            vectorSlideY.SetValue(AccurateChangingValue(false, y_Field.value));
            ValueChanged(Constants.VectorElement.y);
        });
        if (_type == VectorType.Vector3)
        {
            Z = root.Q<Label>("Z_Label");
            z_Field = root.Q<TextField>("Z_TextField");
            z_Field.RegisterCallback<ClickEvent>((evt) => OnTextFieldChanging(evt, Constants.VectorElement.z));
            zUpButton = root.Q<Button>("z-up");
            zUpButton.RegisterCallback<ClickEvent>((evt) =>
            {
                vectorSlideZ.SetValue(AccurateChangingValue(true, z_Field.value));
                ValueChanged(Constants.VectorElement.z);
            });
            zDownButton = root.Q<Button>("z-down");
            zDownButton.RegisterCallback<ClickEvent>((evt) =>
            {
                vectorSlideZ.SetValue(AccurateChangingValue(false, z_Field.value));
                ValueChanged(Constants.VectorElement.z);
            });

            // Create creator vector slider
            vectorSlideZ = new VectorSlide_UIComponent(Z, z_Field, Constants.VectorElement.z, 30);
            vectorSlideZ.OnValueChanged += ValueChanged;
        }

        // Create none value slide component?
        vectorSlideX = new VectorSlide_UIComponent(X, x_Field, Constants.VectorElement.x, 30);
        vectorSlideY = new VectorSlide_UIComponent(Y, y_Field, Constants.VectorElement.y, 30);
        // Each slider's OnValueChanged is routed to ValueChanged, the same path the buttons and
        // fields use.
        vectorSlideX.OnValueChanged += ValueChanged;
        vectorSlideY.OnValueChanged += ValueChanged;

        // Update accurancy of value slide component ( EVERYONE OF THEM )
        vectorSlideX.Accuracy = vectorSlideY.Accuracy = accuracy;
        if (_type == VectorType.Vector3)
            vectorSlideZ.Accuracy = accuracy;

        // Create callback for the coordinate button UI
        CoordinateButton = root.Q<Button>("coordinate-btn");
        // Only position vectors get the toggle; for others it is hidden but, with
        // Visibility.Hidden, still takes its layout space. The click flips between the global and
        // relative style and flag, then raises OnCoordinateButtonClicked with the new state.
        if (isVectorPosition)
        {
            CoordinateButton.RegisterCallback<ClickEvent>((evt) =>
            {
                if (GlobalCoordinate)
                {
                    CoordinateButton.RemoveFromClassList("CoordinateButtonGlobal");
                    CoordinateButton.AddToClassList("CoordinateButtonRelative");
                    GlobalCoordinate = false;
                }
                else 
                {
                    ResetGlobalCoordinate();
                }
                OnCoordinateButtonClicked?.Invoke(GlobalCoordinate);
            });
        }
        else 
        {
            CoordinateButton.style.visibility = Visibility.Hidden;
        }

        // Create callback for the chain scale button UI
        ChainBtn = root.Q<Button>("chain-btn");

        // Only scale vectors get the chain toggle; the class swap keeps the button's look in step
        // with chainButtonEnabled.
        if (isVectorScale)
        {
            ChainBtn.RegisterCallback<ClickEvent>((evt) =>
            {
                if (chainButtonEnabled)
                {
                    chainButtonEnabled = false;
                    ChainBtn.RemoveFromClassList("ChainVectorEnabled");
                    ChainBtn.AddToClassList("ChainVectorDisabled");
                }
                else
                {
                    chainButtonEnabled = true;
                    ChainBtn.RemoveFromClassList("ChainVectorDisabled");
                    ChainBtn.AddToClassList("ChainVectorEnabled");
                }
            });
        }
        else 
        {
            ChainBtn.style.visibility = Visibility.Hidden;
        }
    }

    /// <summary>
    /// Forces the global state and style without raising OnCoordinateButtonClicked; the button
    /// click uses it for the relative-to-global switch and raises the event itself.
    /// </summary>
    public void ResetGlobalCoordinate() {
        CoordinateButton.RemoveFromClassList("CoordinateButtonRelative");
        CoordinateButton.AddToClassList("CoordinateButtonGlobal");
        GlobalCoordinate = true;
    }

    /// <summary>
    /// Set the vector slider components min value 
    /// </summary>
    public void SetMin(float xMin = float.MinValue, float yMin = float.MinValue, float zMin = float.MinValue)
    {
        vectorSlideX.SetMin(xMin);
        vectorSlideY.SetMin(yMin);

        // z_Field is set only for Vector3, so for Vector2 the z argument is ignored.
        if (z_Field != null)
            vectorSlideZ.SetMin(zMin);
    }

    /// <summary>
    /// Set the vector slider components max value 
    /// </summary>
    public void SetMax(float xMax = float.MaxValue, float yMax = float.MaxValue, float zMax = float.MaxValue)
    {
        vectorSlideX.SetMax(xMax);
        vectorSlideY.SetMax(yMax);

        if (z_Field != null)
            vectorSlideZ.SetMax(zMax);
    }

    /// <summary>
    /// Initialize vector controller
    /// </summary>
    public void Initialize(Vector3 vec) {
        vectorSlideX.SetValue(vec.x);
        vectorSlideY.SetValue(vec.y);
        if (z_Field != null)
            vectorSlideZ.SetValue(vec.z);
    }

    /// <summary>
    /// Get fractional value for accurate change ouput 
    /// </summary>
    float AccurateChangingValue(bool adding, string valueToChange) {
        // The step is 10^-accuracy, e.g. accuracy 3 gives 0.001. Text that does not parse, such as
        // "" or "-", counts as 0, so stepping up from an empty field gives 0.001.
        float toChange = 1 / Mathf.Pow(10, accuracy);

        float valChanged;
        float.TryParse(valueToChange, out valChanged);

        if (adding) valChanged += toChange;
        else { valChanged -= toChange; }

        return valChanged;
    }

    /// <summary>
    /// Unregistering before registering keeps at most one value-changed handler per field no matter
    /// how many times it is clicked.
    /// </summary>
    void OnTextFieldChanging(ClickEvent evt, Constants.VectorElement vectorElement) {
        switch (vectorElement)
        {
            case Constants.VectorElement.x:
                x_Field.UnregisterValueChangedCallback(OnXFieldValueChanged);
                x_Field.RegisterValueChangedCallback(OnXFieldValueChanged);
                break;

            case Constants.VectorElement.y:
                y_Field.UnregisterValueChangedCallback(OnYFieldValueChanged);
                y_Field.RegisterValueChangedCallback(OnYFieldValueChanged);
                break;

            case Constants.VectorElement.z:
                z_Field.UnregisterValueChangedCallback(OnZFieldValueChanged);
                z_Field.RegisterValueChangedCallback(OnZFieldValueChanged);
                break;
        }
    }

    void OnXFieldValueChanged(ChangeEvent<string> evt)
    {
        CheckingTextField(evt);
        ValueChanged(Constants.VectorElement.x);
    }

    void OnYFieldValueChanged(ChangeEvent<string> evt)
    {
        CheckingTextField(evt);
        ValueChanged(Constants.VectorElement.y);
    }

    void OnZFieldValueChanged(ChangeEvent<string> evt)
    {
        CheckingTextField(evt);
        ValueChanged(Constants.VectorElement.z);
    }

    void CheckingTextField(ChangeEvent<string> evt) { 

        // An empty field and a lone "-" are left as typed so a number can be started or a sign
        // entered; any other text that does not parse as a float is replaced by the previous text.
        if (evt.newValue != "")
        {
            float value;

            if (evt.newValue != "-") // If the values es diferents from "-", we do the process
            {
                if (!float.TryParse(evt.newValue, out value)) // Check if text is convertible to float number, if is true continue, false restore old value
                {
                    (evt.currentTarget as TextField).value = evt.previousValue;
                }
            }
            else if (evt.previousValue == "-") // Check if the value previous was a "-", if it's true and the new value cannot be parsed, we exit
            {
                if (float.TryParse(evt.newValue, out value)) (evt.currentTarget as TextField).value = evt.newValue;
            }
        }
    }

    /// <summary>
    /// Return value of the vector controller, set this value on TimelineController.cs
    /// </summary>
    public Vector3 GetValue() {
        float x, y;
        float z = 0;

        x_Field.value.Replace('.', ',');
        y_Field.value.Replace('.', ',');
        z_Field?.value.Replace('.', ',');

        // An empty field or a lone "-" reads as 0, and for Vector2 z stays 0; other text is parsed
        // with the current culture.
        x = x_Field.value == "-" || x_Field.value == "" ? 0 : float.Parse(x_Field.value);
        y = y_Field.value == "-" || y_Field.value == "" ? 0 : float.Parse(y_Field.value);
        if (z_Field != null)
            z = z_Field.value == "-" || z_Field.value == "" ? 0 : float.Parse(z_Field.value);

        // C# % keeps the sign of the left operand, so each axis lands strictly between -360 and
        // 360 with its sign kept, e.g. 450 gives 90, -450 gives -90 and 360 gives 0. The wrapped
        // value is written back unless the field is empty or "-".
        if (isRotation)
        {
            var xSign = 1;
            var ySign = 1;
            var zSign = 1;

            if (x < 0) xSign = -1;
            if (y < 0) ySign = -1;
            if (z < 0) zSign = -1;

            x %= (360 * xSign);
            y %= (360 * ySign);
            if (z_Field != null)
                z %= (360 * zSign);

            x_Field.value = (x_Field.value == "" || x_Field.value == "-") ? x_Field.value : x.ToString();
            y_Field.value = (y_Field.value == "" || y_Field.value == "-") ? y_Field.value : y.ToString();
            if (z_Field != null)
                z_Field.value = (z_Field.value == "" || z_Field.value == "-") ? z_Field.value : z.ToString();
        }

        return new Vector3(x, y, z);
    }

    /// <summary>
    /// Set the vector slide value of position rotation scale  componenets
    /// </summary>
    public void SetValue(Vector3 vector) {
        // SetValueWithoutNotify updates the text without a change event, so OnVectorChanged is not
        // raised; the "n" format with accuracy decimals also inserts group separators, e.g. 1234.5
        // at accuracy 2 gives "1,234.50" in an English culture. Only the text fields are written
        // here.
        x_Field.SetValueWithoutNotify(vector.x.ToString(string.Format("{0}{1}", "n", accuracy)));
        y_Field.SetValueWithoutNotify(vector.y.ToString(string.Format("{0}{1}", "n", accuracy)));
        if (z_Field != null)
            z_Field.SetValueWithoutNotify(vector.z.ToString(string.Format("{0}{1}", "n", accuracy)));
    }

    /// <summary>
    /// Copies the edited axis's text into the other fields and then reads them all through
    /// GetValue, e.g. typing "2" into X of a chained scale gives (2, 2, 2).
    /// </summary>
    Vector3 GetValueChained(Constants.VectorElement vectorElement)
    {
        switch (vectorElement)
        {
            case Constants.VectorElement.x:
                y_Field.value = x_Field.value;
                if (z_Field != null)
                    z_Field.value = x_Field.value;
                break;

            case Constants.VectorElement.y:
                x_Field.value = y_Field.value;
                if (z_Field != null)
                    z_Field.value = y_Field.value;
                break;

            case Constants.VectorElement.z:
                x_Field.value = z_Field.value;
                y_Field.value = z_Field.value;
                break;
        }

        return GetValue();
    }

    // -- This functions, made to return unity vector 3 and manager to work with them  -- //
    /// <summary>
    /// On value changed function, has to be registrer before setting value on  <c> TimelineController.cs </c>
    /// </summary>
    public void ValueChanged(Constants.VectorElement vectorElement) {
        if (chainButtonEnabled) OnVectorChanged?.Invoke(GetValueChained(vectorElement));
        else OnVectorChanged?.Invoke(GetValue());
    }
}
