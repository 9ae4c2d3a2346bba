/*
 * Binds a UI Toolkit font-settings panel to a BelneTec.Font object. The constructor looks up
 * sliders, toggles, style buttons and colour boxes by name and turns user input into public
 * events. Toggles also show or hide their dependent controls. Set copies a font's values into the
 * controls without raising change events, then RegisterCallback rebinds every event to a closure
 * that writes into that font, so later edits change it directly. Colour boxes open a colour picker
 * window through UIManager, and Dispose clears most of the handlers that hold the font.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using TMPro;

public class FontEditorController : IDisposable
{
    /// <summary>
    /// Integer sliders whose ranges are fixed at the end of the constructor, after every callback
    /// is registered.
    /// </summary>
    private SliderInt FontSizeSlider;
    private SliderInt CharSpacingSlider;
    private SliderInt WorldSpacingSlider;

    /// <summary>
    /// Each style button is paired with a status controller below; its selected state is read on
    /// click and written by Set.
    /// </summary>
    private Button FontStyleBBtn;
    private Button FontStyleIBtn;
    private Button FontStyleUBtn;
    private Button FontStyleSCBtn;
    private Button FontStyleABBtn;
    private Button FontStyleABLowerBtn;

    /// <summary>
    /// While on, this toggle shows GradientContainer and disables FontPickerBox, so a solid colour
    /// and a gradient are never editable together.
    /// </summary>
    private Toggle GradientToggle;
    private VisualElement GradientContainer;
    /// <summary>
    /// Each picker is a named element whose child "ColorBox" both shows the current colour and
    /// receives the mouse-down; callbacks and Set repaint the box, not the picker.
    /// </summary>
    private VisualElement TopLeftGradientPicker;
    private VisualElement TopLeftGradientPickerBox;
    private VisualElement TopRightGradientPicker;
    private VisualElement TopRightGradientPickerBox;
    private VisualElement BottomLeftGradientPicker;
    private VisualElement BottomLeftGradientPickerBox;
    private VisualElement BottomRightGradientPicker;
    private VisualElement BottomRightGradientPickerBox;

    private VisualElement FontPicker;
    private VisualElement FontPickerBox;

    /// <summary>
    /// While on, this toggle shows OutlinePicker and OutlineThicknessSlider; when off it hides
    /// them.
    /// </summary>
    private Toggle OutlineToggle;
    private VisualElement OutlinePicker;
    private VisualElement OutlinePickerBox;
    private Slider OutlineThicknessSlider;

    /// <summary>
    /// While on, this toggle shows UnderlayPicker and UnderlaySoftnessSlider; when off it hides
    /// them.
    /// </summary>
    private Toggle UnderlayToggle;
    private VisualElement UnderlayPicker;
    private VisualElement UnderlayPickerBox;
    private Slider UnderlaySoftnessSlider;

    /// <summary>
    /// RegisterCallback assigns these events with "=" on each Set, so any handlers added from
    /// outside are replaced at that point.
    /// </summary>
    public event Action<int> OnFontSizeSliderChanged;
    public event Action<int> OnChartSpacingSliderChanged;
    public event Action<int> OnWorldSpacingSliderChanged;

    /// <summary>
    /// Style events carry the style flag and the wanted state, which is the inverse of the button's
    /// current selected status.
    /// </summary>
    public event Action<FontStyles, bool> OnFontStyleBBtn;
    public event Action<FontStyles, bool> OnFontStyleIBtn;
    public event Action<FontStyles, bool> OnFontStyleUBtn;
    public event Action<FontStyles, bool> OnFontStyleSCBtn;
    public event Action<FontStyles, bool> OnFontStyleABBtn;
    public event Action<FontStyles, bool> OnFontStyleABLowerBtn;

    public event Action<bool> OnGradientToggleValueChanged;
    public event Action<Color> OnTopLeftGradientPickerChanged;
    public event Action<Color> OnTopRightGradientPickerChanged;
    public event Action<Color> OnBottonLeftGradientPickerChanged;
    public event Action<Color> OnBottonRightGradientPickerChanged;
    public event Action<Color> OnFontPickerChanged;

    public event Action<bool> OnOutlineToggleValueChanged;
    public event Action<Color> OnOutlinePickerChanged;
    public event Action<float> OnOutlineThicknessSliderChanged;

    public event Action<bool> OnUnderlayToggleValueChanged;
    public event Action<Color> OnUnderlayPickerChanged;
    public event Action<float> OnUnderlaySoftnessSliderChanged;
    private ButtonWithStatusController fontStyleBBtnStatusController;
    private ButtonWithStatusController fontStyleIBtnStatusController;
    private ButtonWithStatusController fontStyleUBtnStatusController;
    private ButtonWithStatusController fontStyleSCBtnStatusController;
    private ButtonWithStatusController fontStyleABBtnStatusController;
    private ButtonWithStatusController fontStyleABLowerBtnStatusController;

    /// <summary>
    /// Queries each control by name from root and wires it to its event; if a name is absent, Q
    /// returns null and the next call on that element throws.
    /// </summary>
    public FontEditorController(VisualElement root)
    {
        FontSizeSlider = root.Q<SliderInt>("font-size_slider");
        FontSizeSlider.RegisterValueChangedCallback((evt) =>
        {
            OnFontSizeSliderChanged?.Invoke(evt.newValue);
        });

        CharSpacingSlider = root.Q<SliderInt>("char-spacing_slider");
        CharSpacingSlider.RegisterValueChangedCallback((evt) =>
        {
            OnChartSpacingSliderChanged?.Invoke(evt.newValue);
        });

        WorldSpacingSlider = root.Q<SliderInt>("word-spacing_slider");
        WorldSpacingSlider.RegisterValueChangedCallback((evt) =>
        {
            OnWorldSpacingSliderChanged?.Invoke(evt.newValue);
        });

        FontStyleBBtn = root.Q<Button>("fontstyle-b_btn");
        // The handler reads fontStyleBBtnStatusController only when clicked, so the controller can
        // be created on the statement after registration; the same holds for the other five
        // buttons.
        FontStyleBBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            // Sends the inverse of the current selection: clicking a selected Bold button sends
            // (Bold, false), an unselected one (Bold, true).
            OnFontStyleBBtn?.Invoke(FontStyles.Bold, !fontStyleBBtnStatusController.IsSelected);
        });
        fontStyleBBtnStatusController = new ButtonWithStatusController(FontStyleBBtn, "CustomButton", "CustomButton--selected", true);

        FontStyleIBtn = root.Q<Button>("fontstyle-i_btn");
        FontStyleIBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            OnFontStyleIBtn?.Invoke(FontStyles.Italic, !fontStyleIBtnStatusController.IsSelected);
        });
        fontStyleIBtnStatusController = new ButtonWithStatusController(FontStyleIBtn, "CustomButton", "CustomButton--selected", true);

        FontStyleUBtn = root.Q<Button>("fontstyle-u_btn");
        FontStyleUBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            OnFontStyleUBtn?.Invoke(FontStyles.Underline, !fontStyleUBtnStatusController.IsSelected);
        });
        fontStyleUBtnStatusController = new ButtonWithStatusController(FontStyleUBtn, "CustomButton", "CustomButton--selected", true);

        FontStyleSCBtn = root.Q<Button>("fontstyle-sc_btn");
        FontStyleSCBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            OnFontStyleSCBtn?.Invoke(FontStyles.SmallCaps, !fontStyleSCBtnStatusController.IsSelected);
        });
        fontStyleSCBtnStatusController = new ButtonWithStatusController(FontStyleSCBtn, "CustomButton", "CustomButton--selected", true);

        FontStyleABBtn = root.Q<Button>("fontstyle-ab_btn");
        FontStyleABBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            OnFontStyleABBtn?.Invoke(FontStyles.UpperCase, !fontStyleABBtnStatusController.IsSelected);
        });
        fontStyleABBtnStatusController = new ButtonWithStatusController(FontStyleABBtn, "CustomButton", "CustomButton--selected", true);

        FontStyleABLowerBtn = root.Q<Button>("fontstyle-ab-lower_btn");
        FontStyleABLowerBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            OnFontStyleABLowerBtn?.Invoke(FontStyles.LowerCase, !fontStyleABLowerBtnStatusController.IsSelected);
        });
        fontStyleABLowerBtnStatusController = new ButtonWithStatusController(FontStyleABLowerBtn, "CustomButton", "CustomButton--selected", true);

        GradientToggle = root.Q<Toggle>("gradient_check");
        // The handler uses GradientContainer and FontPickerBox, which are assigned below; this
        // works because the lambda reads the fields only when the toggle changes, after the
        // constructor has finished.
        GradientToggle.RegisterValueChangedCallback((evt) =>
        {
            GradientContainer.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;
            FontPickerBox.SetEnabled(!evt.newValue);
            OnGradientToggleValueChanged?.Invoke(evt.newValue);
        });

        GradientContainer = root.Q<VisualElement>("font-gradient-container");
        
        TopLeftGradientPicker = root.Q<VisualElement>("topleft_picker");
        TopLeftGradientPickerBox = TopLeftGradientPicker.Q<VisualElement>("ColorBox");
        // The box's current background becomes the picker's start colour; each picked colour
        // repaints the box before raising the event, so the box always shows the last choice sent.
        TopLeftGradientPickerBox.RegisterCallback<MouseDownEvent>((evt) =>
        {
            OnColorPickerBtn(TopLeftGradientPickerBox.style.backgroundColor.value, (color) =>
            {
                TopLeftGradientPickerBox.style.backgroundColor = color;
                OnTopLeftGradientPickerChanged?.Invoke(color);
            });
        });

        TopRightGradientPicker = root.Q<VisualElement>("topright_picker");
        TopRightGradientPickerBox = TopRightGradientPicker.Q<VisualElement>("ColorBox");
        TopRightGradientPickerBox.RegisterCallback<MouseDownEvent>((evt) =>
        {
            OnColorPickerBtn(TopRightGradientPickerBox.style.backgroundColor.value, (color) =>
            {
                TopRightGradientPickerBox.style.backgroundColor = color;
                OnTopRightGradientPickerChanged?.Invoke(color);
            });
        });

        BottomLeftGradientPicker = root.Q<VisualElement>("bottomleft_picker");
        BottomLeftGradientPickerBox = BottomLeftGradientPicker.Q<VisualElement>("ColorBox");
        BottomLeftGradientPickerBox.RegisterCallback<MouseDownEvent>((evt) =>
        {
            OnColorPickerBtn(BottomLeftGradientPickerBox.style.backgroundColor.value, (color) =>
            {
                BottomLeftGradientPickerBox.style.backgroundColor = color;
                OnBottonLeftGradientPickerChanged?.Invoke(color);
            });
        });

        BottomRightGradientPicker = root.Q<VisualElement>("bottomright_picker");
        BottomRightGradientPickerBox = BottomRightGradientPicker.Q<VisualElement>("ColorBox");
        BottomRightGradientPickerBox.RegisterCallback<MouseDownEvent>((evt) =>
        {
            OnColorPickerBtn(BottomRightGradientPickerBox.style.backgroundColor.value, (color) =>
            {
                BottomRightGradientPickerBox.style.backgroundColor = color;
                OnBottonRightGradientPickerChanged?.Invoke(color);
            });
        });

        FontPicker = root.Q<VisualElement>("font_picker");
        FontPickerBox = FontPicker.Q<VisualElement>("ColorBox");
        FontPickerBox.RegisterCallback<MouseDownEvent>((evt) =>
        {
            OnColorPickerBtn(FontPickerBox.style.backgroundColor.value, (color) =>
            {
                FontPickerBox.style.backgroundColor = color;
                OnFontPickerChanged?.Invoke(color);
            });
        });

        OutlineToggle = root.Q<Toggle>("outline_check");
        // The handler reads OutlinePicker and OutlineThicknessSlider, which are assigned below, at
        // change time rather than at registration.
        OutlineToggle.RegisterValueChangedCallback((evt) =>
        {
            OutlinePicker.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;
            OutlineThicknessSlider.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;
            OnOutlineToggleValueChanged?.Invoke(evt.newValue);
        });

        OutlinePicker = root.Q<VisualElement>("outline_picker");
        OutlinePickerBox = OutlinePicker.Q<VisualElement>("ColorBox");
        OutlinePickerBox.RegisterCallback<MouseDownEvent>((evt) =>
        {
            OnColorPickerBtn(OutlinePickerBox.style.backgroundColor.value, (color) =>
            {
                OutlinePickerBox.style.backgroundColor = color;
                OnOutlinePickerChanged?.Invoke(color);
            });
        });

        OutlineThicknessSlider = root.Q<Slider>("outline-thickness_slider");
        OutlineThicknessSlider.RegisterValueChangedCallback((evt) =>
        {
            OnOutlineThicknessSliderChanged?.Invoke(evt.newValue);
        });

        UnderlayToggle = root.Q<Toggle>("underlay_check");
        // Like the outline toggle, this handler reads fields assigned later in the constructor,
        // which is fine because it only runs after construction.
        UnderlayToggle.RegisterValueChangedCallback((evt) =>
        {
            UnderlayPicker.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;
            UnderlaySoftnessSlider.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;
            OnUnderlayToggleValueChanged?.Invoke(evt.newValue);
        });

        UnderlayPicker = root.Q<VisualElement>("underlay_picker");
        UnderlayPickerBox = UnderlayPicker.Q<VisualElement>("ColorBox");
        UnderlayPickerBox.RegisterCallback<MouseDownEvent>((evt) =>
        {
            OnColorPickerBtn(UnderlayPickerBox.style.backgroundColor.value, (color) =>
            {
                UnderlayPickerBox.style.backgroundColor = color;
                OnUnderlayPickerChanged?.Invoke(color);
            });
        });

        UnderlaySoftnessSlider = root.Q<Slider>("underlay-softness_slider");
        UnderlaySoftnessSlider.RegisterValueChangedCallback((evt) =>
        {
            OnUnderlaySoftnessSliderChanged?.Invoke(evt.newValue);
        });

        // min-max values
        FontSizeSlider.lowValue = 10;
        // Font size is limited to 10 to 60, and both spacing sliders below allow negative values
        // down to -10.
        FontSizeSlider.highValue = 60;

        // min-max values
        CharSpacingSlider.lowValue = -10;
        CharSpacingSlider.highValue = 40;

        // min-max values
        WorldSpacingSlider.lowValue = -10;
        WorldSpacingSlider.highValue = 40;

        // min-max values
        OutlineThicknessSlider.lowValue = 0;
        // Thickness and softness are float sliders kept within 0 to 1, unlike the integer sliders
        // above.
        OutlineThicknessSlider.highValue = 1;

        // min-max values
        UnderlaySoftnessSlider.lowValue = 0;
        UnderlaySoftnessSlider.highValue = 1;
    }

    /// <summary>
    /// Loads a font into the controls, then binds the events to it; call it for each font before
    /// edits should reach that font.
    /// </summary>
    public void Set(BelneTec.Font font)
    {
        // SetValueWithoutNotify stops handlers still bound to the previous Set's font from writing
        // these values into that font.
        FontSizeSlider.SetValueWithoutNotify(font.Size);
        // The cast to int drops any fractional part the font holds, so the slider shows only whole
        // steps.
        CharSpacingSlider.SetValueWithoutNotify((int)font.CharacterSpacing);
        WorldSpacingSlider.SetValueWithoutNotify((int)font.WordSpacing);

        fontStyleBBtnStatusController.SetStatus((font.Styles & FontStyles.Bold) != 0);
        fontStyleIBtnStatusController.SetStatus((font.Styles & FontStyles.Italic) != 0);
        fontStyleUBtnStatusController.SetStatus((font.Styles & FontStyles.Underline) != 0);
        fontStyleSCBtnStatusController.SetStatus((font.Styles & FontStyles.SmallCaps) != 0);
        fontStyleABBtnStatusController.SetStatus((font.Styles & FontStyles.UpperCase) != 0);
        fontStyleABLowerBtnStatusController.SetStatus((font.Styles & FontStyles.LowerCase) != 0);

        GradientToggle.SetValueWithoutNotify(font.GradientEnabled);
        // Visibility and the solid-colour box's enabled state are set here directly because
        // SetValueWithoutNotify does not run the toggle handler that normally does it.
        GradientContainer.style.display = font.GradientEnabled ? DisplayStyle.Flex : DisplayStyle.None;
        SetGradient(font.VertexGradient);
        FontPickerBox.style.backgroundColor = font.Color;
        FontPickerBox.SetEnabled(!font.GradientEnabled);

        OutlineToggle.SetValueWithoutNotify(font.OutlineOn);
        OutlinePickerBox.style.backgroundColor = font.OutlineColor;
        OutlineThicknessSlider.SetValueWithoutNotify(font.OutlineThickness);
        // Outline and underlay visibility is applied by hand for the same reason as the gradient,
        // since their toggles were set without notification.
        OutlinePicker.style.display = font.OutlineOn ? DisplayStyle.Flex : DisplayStyle.None;
        OutlineThicknessSlider.style.display = font.OutlineOn ? DisplayStyle.Flex : DisplayStyle.None;

        UnderlayToggle.SetValueWithoutNotify(font.UnderlayOn);
        UnderlayPickerBox.style.backgroundColor = font.UnderlayColor;
        UnderlaySoftnessSlider.SetValueWithoutNotify(font.UnderlaySoftness);
        UnderlayPicker.style.display = font.UnderlayOn ? DisplayStyle.Flex : DisplayStyle.None;
        UnderlaySoftnessSlider.style.display = font.UnderlayOn ? DisplayStyle.Flex : DisplayStyle.None;

        // Rebinding comes last so none of the loading above reaches the font through the events.
        RegisterCallback(font);
    }

    /// <summary>
    /// Paints the four corner boxes from a TMPro VertexGradient; it only updates visuals and raises
    /// no events.
    /// </summary>
    private void SetGradient(VertexGradient g)
    {
        TopLeftGradientPickerBox.style.backgroundColor = g.topLeft;
        TopRightGradientPickerBox.style.backgroundColor = g.topRight;
        BottomLeftGradientPickerBox.style.backgroundColor = g.bottomLeft;
        BottomRightGradientPickerBox.style.backgroundColor = g.bottomRight;
    }

    /// <summary>
    /// Each event is assigned with "=", replacing earlier handlers, so the closures capture only
    /// this font; a second Set sends all later edits to the new font instead.
    /// </summary>
    private void RegisterCallback(BelneTec.Font font)
    {
        OnFontSizeSliderChanged = (value) =>
        {
            font.Size = value;
        };

        OnChartSpacingSliderChanged = (value) =>
        {
            font.CharacterSpacing = value;
        };

        OnWorldSpacingSliderChanged = (value) =>
        {
            font.WordSpacing = value;
        };

        OnFontStyleBBtn = (style, value) =>
        {
            // False means clear: a selected button sends false, and XOR removes a flag that is
            // present, e.g. (Bold | Italic) ^ Bold = Italic. True ORs the flag in, which leaves
            // Styles unchanged if it is already set.
            font.Styles = !value ? font.Styles ^ style : font.Styles | style;
        };

        OnFontStyleIBtn = (style, value) =>
        {
            font.Styles = !value ? font.Styles ^ style : font.Styles | style;
        };

        OnFontStyleUBtn = (style, value) =>
        {
            font.Styles = !value ? font.Styles ^ style : font.Styles | style;
        };

        OnFontStyleSCBtn = (style, value) =>
        {
            font.Styles = !value ? font.Styles ^ style : font.Styles | style;
        };

        OnFontStyleABBtn = (style, value) =>
        {
            font.Styles = !value ? font.Styles ^ style : font.Styles | style;
        };

        OnFontStyleABLowerBtn = (style, value) =>
        {
            font.Styles = !value ? font.Styles ^ style : font.Styles | style;
        };

        OnFontPickerChanged = (value) =>
        {
            font.Color = value;
        };

        OnGradientToggleValueChanged = (value) =>
        {
            // After EnableGradient, the corner boxes are repainted from the font's gradient so
            // they match whatever gradient the font holds after the call.
            font.EnableGradient(value);
            SetGradient(font.VertexGradient);
        };

        OnTopLeftGradientPickerChanged = (value) =>
        {
            // Corner edits write straight into the font's VertexGradient; the box was already
            // repainted by the picker callback before this runs.
            font.VertexGradient.topLeft = value;
        };

        OnTopRightGradientPickerChanged = (value) =>
        {
            font.VertexGradient.topRight = value;
        };

        OnBottonLeftGradientPickerChanged = (value) =>
        {
            font.VertexGradient.bottomLeft = value;
        };

        OnBottonRightGradientPickerChanged = (value) =>
        {
            font.VertexGradient.bottomRight = value;
        };

        OnOutlineToggleValueChanged = (value) =>
        {
            // Only the font's flag changes here; showing or hiding the outline controls was done
            // by the toggle handler before the event was raised.
            font.OutlineOn = value;
        };

        OnOutlinePickerChanged = (value) =>
        {
            font.OutlineColor = value;
        };

        OnOutlineThicknessSliderChanged = (value) =>
        {
            // The value stays within 0 to 1 because the slider range set in the constructor bounds
            // it.
            font.OutlineThickness = value;
        };

        OnUnderlayToggleValueChanged = (value) =>
        {
            // As with the outline, the underlay controls' visibility is handled by the toggle
            // handler, not by this closure.
            font.UnderlayOn = value;
        };

        OnUnderlayPickerChanged = (value) =>
        {
            font.UnderlayColor = value;
        };

        OnUnderlaySoftnessSliderChanged = (value) =>
        {
            // Softness arrives within the 0 to 1 slider range and is stored on the font unchanged.
            font.UnderlaySoftness = value;
        };
    }

    /// <summary>
    /// Opens the colour picker window through UIManager with data as its initial colour, and hooks
    /// callback to its OnColorChange so each picked colour reaches the box that was clicked.
    /// </summary>
    protected void OnColorPickerBtn(Color data, Action<Color> callback)
    {
        var window = UIManager.ShowAndInitializeWindow<ColorPickerController, Color>(data, false);
        // The callback is added only when the window reports no subscriber; otherwise this call
        // adds nothing, so repeated clicks do not stack callbacks on the window.
        if (window.IsSomeoneSubscripted() == false)
        {
            window.OnColorChange += callback;
        }
    }

    /// <summary>
    /// Nulls the style, gradient, colour, outline and underlay events, releasing the closures over
    /// the font from the last Set. The UI Toolkit callbacks stay registered, so those controls
    /// still react visually but raise no events.
    /// </summary>
    public void Dispose()
    {
        OnFontStyleBBtn = null;
        OnFontStyleIBtn = null;
        OnFontStyleUBtn = null;
        OnFontStyleSCBtn = null;
        OnFontStyleABBtn = null;
        OnFontStyleABLowerBtn = null;

        OnGradientToggleValueChanged = null;
        OnTopLeftGradientPickerChanged = null;
        OnTopRightGradientPickerChanged = null;
        OnBottonLeftGradientPickerChanged = null;
        OnBottonRightGradientPickerChanged = null;
        OnFontPickerChanged = null;

        OnOutlineToggleValueChanged = null;
        OnOutlinePickerChanged = null;
        OnOutlineThicknessSliderChanged = null;

        OnUnderlayToggleValueChanged = null;
        OnUnderlayPickerChanged = null;
        OnUnderlaySoftnessSliderChanged = null;
    }
}
