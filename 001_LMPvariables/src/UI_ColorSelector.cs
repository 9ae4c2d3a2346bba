/*
 * Builds a floating colour-picker window in code as a UI Toolkit element. It holds a
 * saturation/value square with a pointer, a hue column with a draggable handle, current and
 * previous swatches, OK and Cancel buttons, RGB and HSV sliders, and a hex text field. Each input
 * path turns its value into a Color, then refreshes the other inputs, the current swatch and the
 * square's texture or pointer, and raises ChangeColorEvent. Flags set on mouse-down or focus mark
 * which control is the source, so code writes to the other controls do not loop back through their
 * change callbacks. Callers must call SetStartColor when opening, must show or hide the window
 * themselves, and get the final colour from AcceptColorEvent, which both OK and Cancel raise.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.UIElements;

/// <summary>
/// A VisualElement, so it can be added to any panel or declared in UXML through the nested factory.
/// Dispose detaches the square controller's handlers, disposes the window-drag controller and
/// detaches the button handlers.
/// </summary>
public class UI_ColorSelector : VisualElement, IDisposable
{
    #region UI ELEMENTS
    /// <summary>
    /// Element references kept for the window's lifetime. CreateInstance fills them, SetHierarchy
    /// nests them, and SetName and SetStyleSheets give them names and USS classes.
    /// </summary>
    VisualElement color_selector;
    VisualElement bar;
    VisualElement bar_title_container;
    Label bar_title;
    VisualElement bar_buttons_container;
    Button reduce_button;
    Button resize_button;
    Button close_button;
    VisualElement color_selector_container;
    VisualElement colorsquare_container;
    VisualElement colorsquare_box;
    /// <summary>
    /// The saturation/value square. It is handed to the square controller, whose CreateTextureAsync
    /// is called with a hue each time the hue may have changed.
    /// </summary>
    VisualElement ColorSquare;
    VisualElement ColorSquare_Pointer;
    VisualElement colorsquare_pointer_icon;
    VisualElement colorsquare_pointer_center;
    VisualElement colorhue_column;
    VisualElement colorhue_container;
    VisualElement ColorHue;
    VisualElement slider_container;
    /// <summary>
    /// Handle on the hue column, moved through the slider controller from the H slider's 0–1 value
    /// in SliderHueIsChanging.
    /// </summary>
    VisualElement Handler;
    VisualElement handler_icon;
    VisualElement colorcontrollers_container;
    VisualElement colorcontrollers_container_top;
    VisualElement colorpicked_controller;
    VisualElement colorpicked_container;
    /// <summary>
    /// Swatch of the colour being edited. Its background colour is the working colour, and OkClick
    /// reads it back from there.
    /// </summary>
    VisualElement CurrentColor;
    /// <summary>
    /// Holds the start colour or the last accepted colour. Cancel hands it back, and clicking it
    /// restores it as the current colour.
    /// </summary>
    VisualElement PreviousColor;
    VisualElement buttons_controller;
    VisualElement buttons_container;
    Button Ok_button;
    Button Cancel_button;
    VisualElement colorcontrollers_container_bottom;
    VisualElement colors_info_controller;
    VisualElement R_container;
    Label R_label;
    /// <summary>
    /// The RGB sliders run from 0 to 255, so they hold Color32 byte values directly.
    /// </summary>
    Slider R_slider;
    VisualElement G_container;
    Label G_label;
    Slider G_slider;
    VisualElement B_container;
    Label B_label;
    Slider B_slider;
    /// <summary>
    /// Empty spacer placed between the RGB rows and the HSV rows.
    /// </summary>
    VisualElement _void;
    VisualElement H_container;
    Label H_label;
    /// <summary>
    /// The H, S and L sliders run from 0 to 1, the ranges used by Color.RGBToHSV and
    /// Color.HSVToRGB.
    /// </summary>
    Slider H_slider;
    Label H_info_label;
    VisualElement S_container;
    Label S_label;
    Slider S_slider;
    Label S_info_label;
    VisualElement L_container;
    Label L_label;
    Slider L_slider;
    Label L_info_label;
    VisualElement hex_info_container;
    Label hex_label;
    /// <summary>
    /// Holds the hex digits without a leading '#'. The hex handler adds the '#' before parsing.
    /// </summary>
    TextField HexField;
    #endregion
    #region VARIABLES
    /// <summary>
    /// A field copy of this. The draggable-window controller takes it by ref, and this cannot be
    /// passed by ref inside a class. CenterTheWindow also moves the window through it.
    /// </summary>
    VisualElement thisInstance;

    /// <summary>
    /// All four controllers are created once in the constructor. The square controller is handed
    /// the slider controller.
    /// </summary>
    Slider_UIController _slider_UIController;
    ColorSquare_UIController _colorSquare_UIController;
    ColorHue_UIController _colorHue_UIController;
    DraggableWindow_UIController _draggableWindow_UIController;

    float colorSquarePointerCenter;
    /// <summary>
    /// The colour most recently handed out through AcceptColorEvent. OkClick and CancelClick write
    /// it.
    /// </summary>
    public Color _currentColor;
    /// <summary>
    /// Tracks visibility, so HideWindow and ShowWindow only touch the display style when the state
    /// actually changes.
    /// </summary>
    public bool IsWindowHide { get; private set; }
    /// <summary>
    /// True while the hex field has focus. The hex change callback ignores changes while it is
    /// false, so text written by code is not parsed back in.
    /// </summary>
    bool isHexInFocus;
    /// <summary>
    /// Set on mouse-down on an RGB slider and cleared on mouse-up over its drag container. While it
    /// is false, SliderAreChanging drops RGB value changes.
    /// </summary>
    bool isFromSlider;
    /// <summary>
    /// The same gate for the H, S and L sliders. It is kept apart from the RGB flag, so a drag on
    /// one group can write the other group without re-entering.
    /// </summary>
    bool isFromHSLSlider;
    #endregion
    #region EVENTS
    /// <summary>
    /// ChangeColorEvent fires on each live change. AcceptColorEvent fires on OK or Cancel with the
    /// colour to keep. CancellColorEvent fires only after Cancel. OnFocus relays the drag
    /// controller's focus event.
    /// </summary>
    public event Action<Color> ChangeColorEvent;
    public event Action<Color> AcceptColorEvent;
    public event Action CancellColorEvent;
    public event Action OnFocus;
    #endregion

    #region CREATION
    public UI_ColorSelector()
    {
        // Must run first, so the elements exist before they are passed by ref to the controllers
        // and before callbacks are registered on them.
        UICreation();

        #region VARIABLES
        thisInstance = this;

        // Built before the square controller, because the square controller takes it as an
        // argument.
        _slider_UIController = new Slider_UIController(ref colorhue_container, ref slider_container, ref Handler);
        _colorSquare_UIController = new ColorSquare_UIController(ref colorsquare_pointer_center, ref colorsquare_box, ref ColorSquare, ref ColorSquare_Pointer, ref colorsquare_pointer_icon, ref _slider_UIController);
        _colorHue_UIController = new ColorHue_UIController(ref ColorHue);
        _draggableWindow_UIController = new DraggableWindow_UIController(ref bar, ref thisInstance);
        // Relays focus from the title-bar drag controller to this element's own OnFocus
        // subscribers.
        _draggableWindow_UIController.OnFocus += () => OnFocus?.Invoke();

        IsWindowHide = false;
        #endregion
        #region COLORS DATA SUBSCRIPTION
        // A colour picked on the square fans out, in this order, to the hex field and sliders, to
        // the current swatch, and then to ChangeColorEvent.
        _colorSquare_UIController.OnColorChanged += SetTextFieldAsync;
        _colorSquare_UIController.OnColorChanged += SetColors;
        _colorSquare_UIController.OnColorChanged += OnChangingColorEvent;
        #endregion
        #region SLIDER CALLBACKS
        // Mouse-down marks a user drag. The mouse-up handler is registered on the slider's inner
        // element named "unity-drag-container", found by Q, not on the slider itself.
        R_slider.RegisterCallback<MouseDownEvent>((evt) => { isFromSlider = true; });
        R_slider.Q("unity-drag-container").RegisterCallback<MouseUpEvent>((evt) => { isFromSlider = false; });
        // SliderAreChanging drops value changes that arrive while the flag is false, such as the
        // writes made by SetRGBTextAsync.
        R_slider.RegisterValueChangedCallback(SliderAreChanging);

        G_slider.RegisterCallback<MouseDownEvent>((evt) => { isFromSlider = true; });
        G_slider.Q("unity-drag-container").RegisterCallback<MouseUpEvent>((evt) => { isFromSlider = false; });
        G_slider.RegisterValueChangedCallback(SliderAreChanging);

        B_slider.RegisterCallback<MouseDownEvent>((evt) => { isFromSlider = true; });
        B_slider.Q("unity-drag-container").RegisterCallback<MouseUpEvent>((evt) => { isFromSlider = false; });
        B_slider.RegisterValueChangedCallback(SliderAreChanging);

        H_slider.RegisterCallback<MouseDownEvent>((evt) => { isFromHSLSlider = true; });
        H_slider.Q("unity-drag-container").RegisterCallback<MouseUpEvent>((evt) => { isFromHSLSlider = false; });
        // Hue has its own handler, which also moves the hue-column handle. Saturation and value
        // share SliderSorLAreChanging.
        H_slider.RegisterValueChangedCallback(SliderHueIsChanging);

        S_slider.RegisterCallback<MouseDownEvent>((evt) => { isFromHSLSlider = true; });
        S_slider.Q("unity-drag-container").RegisterCallback<MouseUpEvent>((evt) => { isFromHSLSlider = false; });
        S_slider.RegisterValueChangedCallback(SliderSorLAreChanging);

        L_slider.RegisterCallback<MouseDownEvent>((evt) => { isFromHSLSlider = true; });
        L_slider.Q("unity-drag-container").RegisterCallback<MouseUpEvent>((evt) => { isFromHSLSlider = false; });
        L_slider.RegisterValueChangedCallback(SliderSorLAreChanging);
        #endregion
        #region HEX CALLBACKS
        // Focus tracking gates the value-changed callback registered just below.
        HexField.RegisterCallback<FocusInEvent>((evt) => { isHexInFocus = true; });
        HexField.RegisterCallback<FocusOutEvent>((evt) => { isHexInFocus = false; });
        HexField.RegisterValueChangedCallback((evt) =>
        {
            if (!isHexInFocus)
                return;

            // The '#' is prefixed for Unity's HTML colour parser. Text it rejects is ignored, so
            // nothing changes until the field holds a colour it accepts.
            if (ColorUtility.TryParseHtmlString("#" + evt.newValue, out var color))
            {
                #region COLORSQUARE/POINTER
                // Only the hue is needed here, to rebuild the square's texture without reporting
                // the colour under the old pointer position. The S and L outputs are unused.
                Color.RGBToHSV(color, out var H, out var S, out var L);
                _colorSquare_UIController.CreateTextureAsync(H, true);
                #endregion

                // The true third argument stops SetTextFieldAsync from rewriting the field being
                // typed in. The RGB and HSV sliders are still refreshed.
                SetColors(color, false, true);
                SetTextFieldAsync(color, false, true);
                // Unlike the slider paths, this path rebuilds the texture but does not move the
                // square's pointer.
                OnChangingColorEvent(color, false, true);
            }
        });
        #endregion
        #region PREVIOUS COLOR
        PreviousColor.RegisterCallback<ClickEvent>((evt) =>
        {
            // Reports the previous colour as the live colour and copies it into the current
            // swatch. The sliders, hex field and square are not refreshed by this click.
            OnChangingColorEvent(PreviousColor.style.backgroundColor.value);
            CurrentColor.style.backgroundColor = PreviousColor.style.backgroundColor;
        });
        #endregion
        #region COLOR BUTTON REGISTRATION
        Ok_button.clicked += OkClick;
        Cancel_button.clicked += CancelClick;
        #endregion
    }
    #endregion
    /// <summary>
    /// Removes the square controller's three handlers and the two button handlers by the same
    /// method groups the constructor added, and disposes the drag controller.
    /// </summary>
    public void Dispose()
    {
        _colorSquare_UIController.OnColorChanged -= SetTextFieldAsync;
        _colorSquare_UIController.OnColorChanged -= SetColors;
        _colorSquare_UIController.OnColorChanged -= OnChangingColorEvent;

        R_slider.UnregisterCallback<MouseEnterEvent>((evt) => {}); 
        R_slider.UnregisterCallback<MouseLeaveEvent>((evt) => { }); 
                                                                   
        G_slider.UnregisterCallback<MouseEnterEvent>((evt) => { }); 
        G_slider.UnregisterCallback<MouseLeaveEvent>((evt) => { }); 
                                                                    
        B_slider.UnregisterCallback<MouseEnterEvent>((evt) => { }); 
        B_slider.UnregisterCallback<MouseLeaveEvent>((evt) => { }); 
                                                                    
        H_slider.UnregisterCallback<MouseEnterEvent>((evt) => { }); 
        H_slider.UnregisterCallback<MouseLeaveEvent>((evt) => { }); 
                                                                    
        S_slider.UnregisterCallback<MouseEnterEvent>((evt) => { }); 
        S_slider.UnregisterCallback<MouseLeaveEvent>((evt) => { }); 
                                                                    
        L_slider.UnregisterCallback<MouseEnterEvent>((evt) => { }); 
        L_slider.UnregisterCallback<MouseLeaveEvent>((evt) => { });

        _draggableWindow_UIController.Dispose();

        Ok_button.clicked -= OkClick;
        Cancel_button.clicked -= CancelClick;
    }


    /// <summary>
    /// Runs only during a user drag on H. It moves the hue handle to the slider's 0–1 value before
    /// the shared HSV refresh.
    /// </summary>
    private async void SliderHueIsChanging(ChangeEvent<float> evt)
    {
        if (!isFromHSLSlider)
            return;

        _slider_UIController.ChangeHandlePosition(H_slider.value);

        await ChangingSliderHSL();
    }

    /// <summary>
    /// Saturation and value changes leave the hue handle where it is and go straight to the shared
    /// HSV refresh.
    /// </summary>
    private async void SliderSorLAreChanging(ChangeEvent<float> evt)
    {
        if (!isFromHSLSlider)
            return;

        await ChangingSliderHSL();
    }

    /// <summary>
    /// Runs only during a user drag on an RGB slider.
    /// </summary>
    private async void SliderAreChanging(ChangeEvent<float> evt)
    {
        if (!isFromSlider)
            return;

        // Builds an opaque colour from the three 0–255 sliders. The byte casts drop any fraction,
        // so 127.8 becomes 127. For example (255, 128, 0) converts to about (1, 0.502, 0).
        var color = (Color)new Color32((byte)R_slider.value, (byte)G_slider.value, (byte)B_slider.value, 255);

        // The texture is rebuilt for the new hue first. Then the swatch and text are updated and
        // the pointer is placed from the colour.
        await ChangingSliderRGB(color);

        SetColors(color);
        // fromSlider true stops SetRGBTextAsync from writing back to the RGB sliders being
        // dragged. The hex field and HSV sliders are still refreshed, and their callbacks are
        // dropped because no HSV drag is under way.
        SetTextFieldAsync(color, true);

        // The pointer is placed and awaited before the change is reported through
        // ChangeColorEvent.
        await _colorSquare_UIController.AsyncCoordinateFromColor(color);

        OnChangingColorEvent(color);
    }

    /// <summary>
    /// This method is going to the method of opening the window.
    /// <b>Call it in the method of the opening of the window.</b>
    /// </summary>
    /// <param name="color"></param>
    public void SetStartColor(Color color)
    {
        // The start colour becomes the previous colour, so Cancel returns to it and the previous
        // swatch shows it.
        PreviousColor.style.backgroundColor = color;

        // A full refresh with no flags, so the RGB and HSV sliders and the hex field are all set
        // from the start colour.
        SetColors(color);
        SetTextFieldAsync(color);

        // The texture for the start hue is rebuilt before the pointer is placed from the colour,
        // without reporting the colour under the old pointer position.
        Color.RGBToHSV(color, out var H, out var S, out var L);
        _colorSquare_UIController.CreateTextureAsync(H, true);
        _colorSquare_UIController.CoordinateFromColor(color);
    }

    /// <summary>
    /// Only paints the current swatch. The two flags are not read; they give it the same parameter
    /// shape as SetTextFieldAsync and OnChangingColorEvent, which are subscribed to the same square
    /// event.
    /// </summary>
    public void SetColors(Color newColor, bool fromSlider = false, bool isFromHexField = false)
    {
        CurrentColor.style.backgroundColor = newColor;
    }

    /// <summary>
    /// Reads the working colour back from the swatch and makes it the new previous colour. Then it
    /// lowers any channel above 1 to 1 and publishes the result. Channels below 0 pass through
    /// unchanged.
    /// </summary>
    void OkClick()
    {
        _currentColor = CurrentColor.style.backgroundColor.value;
        PreviousColor.style.backgroundColor = _currentColor;

        _currentColor.r = _currentColor.r > 1 ? 1 : _currentColor.r;
        _currentColor.g = _currentColor.g > 1 ? 1 : _currentColor.g;
        _currentColor.b = _currentColor.b > 1 ? 1 : _currentColor.b;

        OnAcceptColorEvent(_currentColor);
    }

    /// <summary>
    /// Hands the previous colour back through AcceptColorEvent before raising the cancel event.
    /// Listeners that only handle acceptance still receive the restored colour.
    /// </summary>
    void CancelClick()
    {
        _currentColor = PreviousColor.style.backgroundColor.value;
        OnAcceptColorEvent(_currentColor);
        OnCancelColorEvent();
    }

    private async void SetTextFieldAsync(Color currentColor, bool fromSlider = false, bool isFromHexField = false)
    {
        // The third output of Color.RGBToHSV is the HSV value. For example, pure red (1, 0, 0)
        // gives 0, 1 and 1, and the hex text "FF0000".
        Color.RGBToHSV(currentColor, out var H, out var S, out var L);

        // The implicit conversion clamps each channel to 0–1 and rounds it to a byte, so 0.5
        // becomes 128.
        Color32 color32 = currentColor;

        if (!isFromHexField)
            HexField.value = ColorUtility.ToHtmlStringRGB(color32);

        // Both helpers finish their slider writes before they return a completed task, so all
        // sliders are set by the time this await resumes.
        await Task.WhenAll(SetRGBTextAsync(color32, fromSlider),
                           SetHSLTextAsync(H, S, L));
    }

    /// <summary>
    /// Shared by the hue, saturation and value drags. It reads the three 0–1 sliders, converts them
    /// with Color.HSVToRGB, and pushes the result to the texture, swatch, hex field, RGB sliders,
    /// pointer and ChangeColorEvent. For example H 0, S 1, value 0.5 gives (0.5, 0, 0), hex
    /// "800000" and RGB sliders 128, 0, 0.
    /// </summary>
    private async Task<Task> ChangingSliderHSL()
    {
        float h = H_slider.value;
        float s = S_slider.value;
        float v = L_slider.value;

        // The texture is rebuilt from the hue alone, so a saturation or value change still
        // rebuilds it with an unchanged hue, without reporting the colour under the old pointer.
        _colorSquare_UIController.CreateTextureAsync(h, true);

        SetColors(Color.HSVToRGB(h, s, v));
        // Only the hex text and RGB sliders are refreshed, so the HSV sliders keep the values
        // being dragged.
        Color32 color32 = Color.HSVToRGB(h, s, v);
        HexField.value = ColorUtility.ToHtmlStringRGB(color32);
        // The returned task is discarded; the helper sets the sliders before it returns.
        _ = SetRGBTextAsync(color32);

        // The pointer is placed and awaited before the change is reported.
        await _colorSquare_UIController.AsyncCoordinateFromColor(Color.HSVToRGB(h, s, v));

        OnChangingColorEvent(Color.HSVToRGB(h, s, v));

        return Task.CompletedTask;
    }

    /// <summary>
    /// Only rebuilds the square texture for the hue of an RGB colour. Pure green (0, 1, 0) gives
    /// hue 1/3.
    /// </summary>
    private async Task<Task> ChangingSliderRGB(Color color)
    {
        Color.RGBToHSV(color, out var H, out var S, out var L);

        _colorSquare_UIController.CreateTextureAsync(H, true);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Writes the three 0–255 channels unless the RGB sliders are the source. These writes raise
    /// value-changed callbacks, which SliderAreChanging drops while isFromSlider is false.
    /// </summary>
    private Task SetRGBTextAsync(Color32 color, bool fromSlider = false)
    {
        if (!fromSlider)
        {
            R_slider.value = color.r;
            G_slider.value = color.g;
            B_slider.value = color.b;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Writes the 0–1 hue, saturation and value. The resulting callbacks are dropped unless an HSV
    /// slider drag is under way.
    /// </summary>
    private Task SetHSLTextAsync(float h, float s, float v)
    {
        H_slider.value = h;
        S_slider.value = s;
        L_slider.value = v;

        return Task.CompletedTask;
    }

    /// <summary>
    /// The window must be hide or show manually. Nothing is automatic here
    /// </summary>
    public void HideWindow()
    {
        if (IsWindowHide)
            return;

        // Hides the inner window element, not this element, so this element stays in the tree and
        // keeps its position.
        color_selector.style.display = DisplayStyle.None;
        IsWindowHide = true;
    }

    public void ShowWindow()
    {
        if (!IsWindowHide)
            return;

        color_selector.style.display = DisplayStyle.Flex;
        IsWindowHide = false;
    }
    #region MISC
    /// <summary>
    /// Places the window beside a reference rectangle, on the side nearer screen centre, with a
    /// 10-unit gap; Y is copied unchanged. The midpoint uses integer division, so with a width of
    /// 1920 it is 960. At x 1200 the window goes to 1200 minus its laid-out width minus 10. At x
    /// 300 with size 200 it goes to 510.
    /// </summary>
    public void CenterTheWindow(Vector2 windowPosition, float windowSize)
    {
        float middleScreenX = Screen.width / 2;

        if (windowPosition.x >= middleScreenX)
        {
            float windowX = windowPosition.x - thisInstance.layout.width - 10;

            thisInstance.transform.position = new Vector3(windowX, windowPosition.y);
        }
        else
        {
            float windowX = windowPosition.x + windowSize + 10;

            thisInstance.transform.position = new Vector3(windowX, windowPosition.y);
        }
    }
    #endregion
    #region EVENTS
    void OnChangingColorEvent(Color color, bool isFromSlider = false, bool isFromHexField = false)
    {
        ChangeColorEvent?.Invoke(color);
    }
    /// <summary>
    /// Hides the window only when some listener is attached. With no listener, OK and Cancel leave
    /// the window open.
    /// </summary>
    void OnAcceptColorEvent(Color color)
    {
        if (AcceptColorEvent != null)
        {
            AcceptColorEvent.Invoke(color);
            HideWindow();
        }
    }
    /// <summary>
    /// Raised only by Cancel, after AcceptColorEvent has already delivered the previous colour.
    /// </summary>
    void OnCancelColorEvent()
    {
        CancellColorEvent?.Invoke();
    }
    #endregion

    #region UI CREATION
    /// <summary>
    /// Order matters: the elements must exist before names, nesting and classes are applied to
    /// them.
    /// </summary>
    private void UICreation()
    {
        CreateInstance();
        SetName();
        SetHierarchy();
        SetStyleSheets();
    }

    /// <summary>
    /// The sliders show numeric input fields and keep the default low value of 0. The RGB sliders
    /// top out at 255 and the HSV sliders at 1.
    /// </summary>
    private void CreateInstance()
    {
        color_selector = new VisualElement();
        bar = new VisualElement();
        bar_title_container = new VisualElement();
        bar_title = new Label
        {
            text = "Color Selector"
        };
        bar_buttons_container = new VisualElement();
        reduce_button = new Button();
        resize_button = new Button();
        close_button = new Button();
        color_selector_container = new VisualElement();
        colorsquare_container = new VisualElement();
        colorsquare_box = new VisualElement();
        ColorSquare = new VisualElement();
        ColorSquare_Pointer = new VisualElement();
        colorsquare_pointer_icon = new VisualElement();
        colorsquare_pointer_center = new VisualElement();
        colorhue_column = new VisualElement();
        colorhue_container = new VisualElement();
        ColorHue = new VisualElement();
        slider_container = new VisualElement();
        Handler = new VisualElement();
        handler_icon = new VisualElement();
        colorcontrollers_container = new VisualElement();
        colorcontrollers_container_top = new VisualElement();
        colorpicked_controller = new VisualElement();
        colorpicked_container = new VisualElement();
        CurrentColor = new VisualElement();
        PreviousColor = new VisualElement();
        buttons_controller = new VisualElement();
        buttons_container = new VisualElement();
        Ok_button = new Button
        {
            text = "OK"
        };
        Cancel_button = new Button
        {
            text = "Cancel"
        };
        colorcontrollers_container_bottom = new VisualElement();
        colors_info_controller = new VisualElement();
        R_container = new VisualElement();
        R_label = new Label
        {
            text = "R:"
        };
        R_label.style.color = Color.white;
        R_slider = new Slider
        {
            showInputField = true,
            highValue = 255
        };
        G_container = new VisualElement();
        G_label = new Label
        {
            text = "G:"
        };
        G_label.style.color = Color.white;
        G_slider = new Slider
        {
            showInputField = true,
            highValue = 255
        };
        B_container = new VisualElement();
        B_label = new Label
        {
            text = "B:"
        };
        B_label.style.color = Color.white;
        B_slider = new Slider
        {
            showInputField = true,
            highValue = 255
        };
        _void = new VisualElement();
        H_container = new VisualElement();
        H_label = new Label
        {
            text = "H:"
        };
        H_label.style.color = Color.white;
        H_slider = new Slider
        {
            showInputField = true,
            highValue = 1
        };
        H_info_label = new Label();
        S_container = new VisualElement();
        S_label = new Label
        {
            text = "S:"
        };
        S_label.style.color = Color.white;
        S_slider = new Slider
        {
            showInputField = true,
            highValue = 1
        };
        S_info_label = new Label();
        L_container = new VisualElement();
        L_label = new Label
        {
            text = "L:"
        };
        L_label.style.color = Color.white;
        L_slider = new Slider
        {
            showInputField = true,
            highValue = 1
        };
        L_info_label = new Label();
        hex_info_container = new VisualElement();
        hex_label = new Label
        {
            text = "#"
        };
        hex_label.style.color = Color.white;
        HexField = new TextField();
    }

    /// <summary>
    /// Builds the tree under this element. It holds the title bar, then a row with the square
    /// (pointer nested inside), the hue column (handle nested inside) and the controls column:
    /// swatches, buttons, slider rows and hex field.
    /// </summary>
    private void SetHierarchy()
    {
        this.Add(color_selector);
        color_selector.Add(bar);
        bar.Add(bar_title_container);
        bar_title_container.Add(bar_title);
        bar.Add(bar_buttons_container);
        bar_buttons_container.Add(reduce_button);
        bar_buttons_container.Add(resize_button);
        bar_buttons_container.Add(close_button);
        color_selector.Add(color_selector_container);
        color_selector_container.Add(colorsquare_container);
        colorsquare_container.Add(colorsquare_box);
        colorsquare_box.Add(ColorSquare);
        ColorSquare.Add(ColorSquare_Pointer);
        ColorSquare_Pointer.Add(colorsquare_pointer_icon);
        colorsquare_pointer_icon.Add(colorsquare_pointer_center);
        color_selector_container.Add(colorhue_column);
        colorhue_column.Add(colorhue_container);
        colorhue_container.Add(ColorHue);
        colorhue_container.Add(slider_container);
        slider_container.Add(Handler);
        Handler.Add(handler_icon);
        color_selector_container.Add(colorcontrollers_container);
        colorcontrollers_container.Add(colorcontrollers_container_top);
        colorcontrollers_container_top.Add(colorpicked_controller);
        colorpicked_controller.Add(colorpicked_container);
        colorpicked_container.Add(CurrentColor);
        colorpicked_container.Add(PreviousColor);
        colorcontrollers_container_top.Add(buttons_controller);
        buttons_controller.Add(buttons_container);
        buttons_container.Add(Ok_button);
        buttons_container.Add(Cancel_button);
        colorcontrollers_container.Add(colorcontrollers_container_bottom);
        colorcontrollers_container_bottom.Add(colors_info_controller);
        colors_info_controller.Add(R_container);
        R_container.Add(R_label);
        R_container.Add(R_slider);
        colors_info_controller.Add(G_container);
        G_container.Add(G_label);
        G_container.Add(G_slider);
        colors_info_controller.Add(B_container);
        B_container.Add(B_label);
        B_container.Add(B_slider);
        colors_info_controller.Add(_void);
        colors_info_controller.Add(H_container);
        H_container.Add(H_label);
        H_container.Add(H_slider);
        H_container.Add(H_info_label);
        colors_info_controller.Add(S_container);
        S_container.Add(S_label);
        S_container.Add(S_slider);
        S_container.Add(S_info_label);
        colors_info_controller.Add(L_container);
        L_container.Add(L_label);
        L_container.Add(L_slider);
        L_container.Add(L_info_label);
        colorcontrollers_container_bottom.Add(hex_info_container);
        hex_info_container.Add(hex_label);
        hex_info_container.Add(HexField);
    }

    /// <summary>
    /// Adds the USS classes. The three RGB rows share one container class and the three HSV rows
    /// share another, so each group can be styled together.
    /// </summary>
    private void SetStyleSheets()
    {
        color_selector.AddToClassList("ColorSelector");
        bar.AddToClassList("Bar");
        bar_title_container.AddToClassList("BarTitleContainer");
        bar_title.AddToClassList("BarTitle");
        bar_buttons_container.AddToClassList("BarButtonContainer");
        reduce_button.AddToClassList("BaseBarButton");
        resize_button.AddToClassList("BaseBarButton");
        close_button.AddToClassList("BaseBarButton");
        color_selector_container.AddToClassList("ColorSelectorContainer");
        colorsquare_container.AddToClassList("colorsquare-container");
        colorsquare_box.AddToClassList("colorsquare-box");
        ColorSquare.AddToClassList("ColorSquare");
        ColorSquare_Pointer.AddToClassList("ColorSquare-Pointer");
        colorsquare_pointer_icon.AddToClassList("colorsquare-pointer-icon");
        colorsquare_pointer_center.AddToClassList("colorsquare-pointer-center");
        colorhue_column.AddToClassList("colorhue-column");
        colorhue_container.AddToClassList("colorhue-container");
        ColorHue.AddToClassList("ColorHue");
        slider_container.AddToClassList("slider-container");
        Handler.AddToClassList("Handler");
        handler_icon.AddToClassList("handler-icon");
        colorcontrollers_container.AddToClassList("colorcontrollers-container");
        colorcontrollers_container_top.AddToClassList("colorcontrollers-container-top");
        colorpicked_controller.AddToClassList("colorpicked-controller");
        colorpicked_container.AddToClassList("colorpicked-container");
        CurrentColor.AddToClassList("CurrentColor");
        PreviousColor.AddToClassList("PreviousColor");
        buttons_controller.AddToClassList("buttons-controller");
        buttons_container.AddToClassList("buttons-container");
        Ok_button.AddToClassList("Ok-button");
        Cancel_button.AddToClassList("Cancel-button");
        colorcontrollers_container_bottom.AddToClassList("colorcontrollers-container-bottom");
        colors_info_controller.AddToClassList("colors-info-controller");
        R_container.AddToClassList("RGB_container");
        R_label.AddToClassList("R-label");
        R_slider.AddToClassList("R-slider");
        G_container.AddToClassList("RGB_container");
        G_label.AddToClassList("G-label");
        G_slider.AddToClassList("G-slider");
        B_container.AddToClassList("RGB_container");
        B_label.AddToClassList("B-label");
        B_slider.AddToClassList("B-slider");
        _void.AddToClassList("void");
        H_container.AddToClassList("HSL-container");
        H_label.AddToClassList("H-label");
        H_slider.AddToClassList("H-slider");
        H_info_label.AddToClassList("H-info-label");
        S_container.AddToClassList("HSL-container");
        S_label.AddToClassList("S-label");
        S_slider.AddToClassList("S-slider");
        S_info_label.AddToClassList("S-info-label");
        L_container.AddToClassList("HSL-container");
        L_label.AddToClassList("L-label");
        L_slider.AddToClassList("L-slider");
        L_info_label.AddToClassList("L-info-label");
        hex_info_container.AddToClassList("hex-info-container");
        hex_label.AddToClassList("hex-label");
        HexField.AddToClassList("HexField");
    }

    /// <summary>
    /// Names let elements be found with Q. The H, S and L sliders get no name here, unlike the RGB
    /// sliders.
    /// </summary>
    private void SetName()
    {
        color_selector.name = "Window";
        bar.name = "bar";
        bar_title_container.name = "bar-title-container";
        bar_title.name = "WindowTitle";
        bar_buttons_container.name = "bar-buttons-container";
        reduce_button.name = "reduce-button";
        resize_button.name = "resize-button";
        close_button.name = "close-button";
        color_selector_container.name = "color-selector-container";
        colorsquare_container.name = "colorsquare-container";
        colorsquare_box.name = "colorsquare-box";
        ColorSquare.name = "ColorSquare";
        ColorSquare_Pointer.name = "ColorSquare-Pointer";
        colorsquare_pointer_icon.name = "colorsquare-pointer-icon";
        colorsquare_pointer_center.name = "colorsquare-pointer-center";
        colorhue_column.name = "colorhue-column";
        colorhue_container.name = "colorhue-container";
        ColorHue.name = "ColorHue";
        slider_container.name = "slider-container";
        Handler.name = "Handler";
        handler_icon.name = "handler-icon";
        colorcontrollers_container.name = "colorcontrollers-container";
        colorcontrollers_container_top.name = "colorcontrollers-container-top";
        colorpicked_controller.name = "colorpicked-controller";
        colorpicked_container.name = "colorpicked-container";
        CurrentColor.name = "CurrentColor";
        PreviousColor.name = "PreviousColor";
        buttons_controller.name = "buttons-controller";
        buttons_container.name = "buttons-container";
        Ok_button.name = "Ok-button";
        Cancel_button.name = "Cancel-button";
        colorcontrollers_container_bottom.name = "colorcontrollers-container-bottom";
        colors_info_controller.name = "colors-info-controller";
        R_container.name = "R-container";
        R_label.name = "R-label";
        R_slider.name = "R-slider";
        G_container.name = "G-container";
        G_label.name = "G-label";
        G_slider.name = "G-slider";
        B_container.name = "B-container";
        B_label.name = "B-label";
        B_slider.name = "B-slider";
        _void.name = "void";
        H_container.name = "H-container";
        H_label.name = "H-label";
        H_info_label.name = "H-info-label";
        S_container.name = "S-container";
        S_label.name = "S-label";
        S_info_label.name = "S-info-label";
        L_container.name = "L-container";
        L_label.name = "L-label";
        L_info_label.name = "L-info-label";
        hex_info_container.name = "hex-info-container";
        hex_label.name = "hex-label";
        HexField.name = "HexField";
    }

    /// <summary>
    /// Lets the element be declared in UXML. Preserve keeps the factory from being removed when
    /// unused code is stripped from a build.
    /// </summary>
    [Preserve]
    public new class UxmlFactory : UxmlFactory<UI_ColorSelector, UxmlTraits>
    {
        
    }

    /// <summary>
    /// Adds no UXML attributes of its own; only the base VisualElement attributes apply.
    /// </summary>
    [Preserve]
    public new class UxmlTraits : VisualElement.UxmlTraits
    {
        
    }
    #endregion
}
