/*
 * Connects a UI Toolkit panel of chroma key controls to C# events and to an
 * IVE_Settings.ChromaSetting value. Start looks up each button, dropdown and slider by element
 * name under the document root. It registers callbacks that only forward a click or a new value to
 * the matching public event, so listeners subscribe to events and never touch the elements.
 * Initialize copies a ChromaSetting into the sliders and Get reads them back into a new one; both
 * need Start to have assigned the element fields first. Dispose clears the slider and button event
 * subscribers before calling the base Dispose.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class FitoutChromaKeyController : UIBaseController<IVE_Settings.ChromaSetting>
{
    public override string Name => "FitoutChromaKey";

    /// <summary>
    /// Set in the Inspector; Start reads every element through this document's rootVisualElement,
    /// so it must be assigned and its visual tree loaded before Start runs.
    /// </summary>
    [SerializeField] UIDocument document;
    public override UIDocument Document => document;

    [SerializeField] WindowController windowController;
    public override WindowController WindowController => windowController;

    Button NextChromaBtn;
    public event Action OnNextChromaBtn;

    /// <summary>
    /// Public with a private setter so other code can read or fill the dropdown after Start; it is
    /// null until Start assigns it.
    /// </summary>
    public DropdownField SelectChromaDrop { get; private set; }
    /// <summary>
    /// Raised with the dropdown's newly selected string on each value change.
    /// </summary>
    public event Action<string> OnSelectChromaChanged;

    Slider TopSlider;
    public event Action<float> OnTopChanged;

    Slider BottomSlider;
    public event Action<float> OnBottomChanged;

    Slider LeftSlider;
    public event Action<float> OnLeftChanged;

    Slider RightSlider;
    public event Action<float> OnRightChanged;

    Slider DChromaSider;
    public event Action<float> OnDChromaSider;

    Slider DChromaTSlider;
    public event Action<float> OnDChromaTChanged;

    Slider DLumaSlider;
    public event Action<float> OnDLumaChanged;

    Slider DLumaTSlider;
    public event Action<float> OnDLumaTChanged;

    Slider BlurXSlider;
    public event Action<float> OnBlurXChanged;
    
    Slider BlurYSlider;
    public event Action<float> OnBlurYChanged;

    SliderInt BlurIteractionsSlider;
    public event Action<int> OnBlurIteractionsChanged;

    Slider AlphaEdgeSlider;
    public event Action<float> OnAlphaEdgeChanged;

    Slider AlphaPowSlider;
    public event Action<float> OnAlphaPowChanged;

    SliderInt HueSlider;
    public event Action<int> OnHueChanged;

    Slider SaturationSlider;
    public event Action<float> OnSaturationChanged;

    Slider BrightnessSlider;
    public event Action<float> OnBrightnessChanged;

    Slider ContrastSlider;
    public event Action<float> OnContrastChanged;


    /// <summary>
    /// Reset, Apply and Remove each raise a parameterless event, so what they do is left to the
    /// subscribers.
    /// </summary>
    Button ResetBtn;
    public event Action OnResetBtn;
    Button ApplyBtn;
    public event Action OnApplyBtn;
    Button RemoveBtn;
    public event Action OnRemoveBtn;

	/// <summary>
	/// Setting an event to null drops every handler attached to it. The element callbacks
	/// registered in Start still fire afterwards, but their null-conditional Invoke then does
	/// nothing for those events. The base Dispose runs last, after the subscribers are gone.
	/// </summary>
	public override void Dispose()
	{
		OnNextChromaBtn = null;
		OnTopChanged = null;
		OnBottomChanged = null;
		OnLeftChanged = null;
		OnRightChanged = null;
		OnDChromaSider = null;
		OnDChromaTChanged = null;
		OnDLumaChanged = null;
		OnDLumaTChanged = null;
		OnBlurXChanged = null;
		OnBlurYChanged = null;
		OnBlurIteractionsChanged = null;
		OnAlphaEdgeChanged = null;
		OnAlphaPowChanged = null;
		OnHueChanged = null;
		OnSaturationChanged = null;
		OnBrightnessChanged = null;
		OnContrastChanged = null;
		OnResetBtn = null;
		OnApplyBtn = null;
		OnRemoveBtn = null;

		base.Dispose();
	}

	/// <summary>
	/// Each Q&lt;T&gt; call returns the first descendant of type T with that exact name, or null if
	/// none matches. A renamed element, or one with a different type in the UXML, therefore throws
	/// on the registration line that follows.
	/// </summary>
	void Start()
    {
        NextChromaBtn = Document.rootVisualElement.Q<Button>("next-chroma_btn");
        // Buttons listen for ClickEvent and ignore the event argument, raising a parameterless
        // event.
        NextChromaBtn.RegisterCallback<ClickEvent>((evt)
            => OnNextChromaBtn?.Invoke());

        SelectChromaDrop = Document.rootVisualElement.Q<DropdownField>("select-chroma_drop");
        SelectChromaDrop.RegisterValueChangedCallback((evt)
            => OnSelectChromaChanged?.Invoke(evt.newValue));

        TopSlider = Document.rootVisualElement.Q<Slider>("top_slider");
        TopSlider.RegisterValueChangedCallback((evt)
            => OnTopChanged?.Invoke(evt.newValue));
        BottomSlider = Document.rootVisualElement.Q<Slider>("bottom_slider");
        BottomSlider.RegisterValueChangedCallback((evt)
            => OnBottomChanged?.Invoke(evt.newValue));
        LeftSlider = Document.rootVisualElement.Q<Slider>("left_slider");
        LeftSlider.RegisterValueChangedCallback((evt)
            => OnLeftChanged?.Invoke(evt.newValue));
        RightSlider = Document.rootVisualElement.Q<Slider>("right_slider");
        RightSlider.RegisterValueChangedCallback((evt)
            => OnRightChanged?.Invoke(evt.newValue));
        DChromaSider = Document.rootVisualElement.Q<Slider>("d-chroma_slider");
        DChromaSider.RegisterValueChangedCallback((evt)
            => OnDChromaSider?.Invoke(evt.newValue));
        DChromaTSlider = Document.rootVisualElement.Q<Slider>("d-chroma-t_slider");
        DChromaTSlider.RegisterValueChangedCallback((evt)
            => OnDChromaTChanged?.Invoke(evt.newValue));
        DLumaSlider = Document.rootVisualElement.Q<Slider>("d-luma_slider");
        DLumaSlider.RegisterValueChangedCallback((evt)
            => OnDLumaChanged?.Invoke(evt.newValue));
        DLumaTSlider = Document.rootVisualElement.Q<Slider>("d-luma-t_slider");
        DLumaTSlider.RegisterValueChangedCallback((evt)
            => OnDLumaTChanged?.Invoke(evt.newValue));
        BlurXSlider = Document.rootVisualElement.Q<Slider>("blur-x_slider");
        BlurXSlider.RegisterValueChangedCallback((evt)
            => OnBlurXChanged?.Invoke(evt.newValue));
        BlurYSlider = Document.rootVisualElement.Q<Slider>("blur-y_slider");
        BlurYSlider.RegisterValueChangedCallback((evt)
            => OnBlurYChanged?.Invoke(evt.newValue));
        // SliderInt reports int values, so the iterations and hue events carry ints while every
        // other slider event carries a float.
        BlurIteractionsSlider = Document.rootVisualElement.Q<SliderInt>("blur-iterations_slider");
        BlurIteractionsSlider.RegisterValueChangedCallback((evt)
            => OnBlurIteractionsChanged?.Invoke(evt.newValue));
        AlphaEdgeSlider = Document.rootVisualElement.Q<Slider>("alpha-edge_slider");
        AlphaEdgeSlider.RegisterValueChangedCallback((evt)
            => OnAlphaEdgeChanged?.Invoke(evt.newValue));
        AlphaPowSlider = Document.rootVisualElement.Q<Slider>("alpha-pow_slider");
        AlphaPowSlider.RegisterValueChangedCallback((evt)
            => OnAlphaPowChanged?.Invoke(evt.newValue));
        HueSlider = Document.rootVisualElement.Q<SliderInt>("hue_slider");
        HueSlider.RegisterValueChangedCallback((evt)
            => OnHueChanged?.Invoke(evt.newValue));
        SaturationSlider = Document.rootVisualElement.Q<Slider>("saturation_slider");
        SaturationSlider.RegisterValueChangedCallback((evt)
            => OnSaturationChanged?.Invoke(evt.newValue));
        BrightnessSlider = Document.rootVisualElement.Q<Slider>("brightness_slider");
        BrightnessSlider.RegisterValueChangedCallback((evt)
            => OnBrightnessChanged?.Invoke(evt.newValue));
        ContrastSlider = Document.rootVisualElement.Q<Slider>("contrast_slider");
        ContrastSlider.RegisterValueChangedCallback((evt)
            => OnContrastChanged?.Invoke(evt.newValue));

        ResetBtn = Document.rootVisualElement.Q<Button>("reset_btn");
        ResetBtn.RegisterCallback<ClickEvent>((evt)
            => OnResetBtn?.Invoke());
        ApplyBtn = Document.rootVisualElement.Q<Button>("apply_btn");
        ApplyBtn.RegisterCallback<ClickEvent>((evt)
            => OnApplyBtn?.Invoke());
        RemoveBtn = Document.rootVisualElement.Q<Button>("remove_btn");
        RemoveBtn.RegisterCallback<ClickEvent>((evt)
            => OnRemoveBtn?.Invoke());

		// base.Start runs only after every element field is assigned and every callback is
		// registered.
		base.Start();
	}

	/// <summary>
	/// Must be called after Start, because the slider fields are null until then. Assigning .value
	/// clamps to the slider's range and sends a ChangeEvent when the value changes, so the matching
	/// On...Changed event fires for each slider that moves. For example, if Top was 0 and data.Top
	/// is 0.2, OnTopChanged is raised with 0.2. The dropdown is not set here.
	/// </summary>
	public override void Initialize(IVE_Settings.ChromaSetting data)
    {
        TopSlider.value = data.Top;
        BottomSlider.value = data.Bottom;
        LeftSlider.value = data.Left;
        RightSlider.value = data.Right;
        DChromaSider.value = data.dChroma;
        DChromaTSlider.value = data.dChromaT;
        DLumaSlider.value = data.dLuma;
        DLumaTSlider.value = data.dLumaT;
        BlurXSlider.value = data.blurX;
        BlurYSlider.value = data.blurY;
        BlurIteractionsSlider.value = data.blurIterations;
        AlphaEdgeSlider.value = data.alphaEdge;
        AlphaPowSlider.value = data.alphaPow;
        HueSlider.value = data.hue;
        SaturationSlider.value = data.saturation;
        BrightnessSlider.value = data.brightness;
        ContrastSlider.value = data.contrast;
    }

    /// <summary>
    /// Builds a new ChromaSetting on each call from the sliders' current values, so it includes any
    /// user edits made since Initialize. Because the sliders clamp, a value passed to Initialize
    /// outside a slider's range comes back clamped. With a range of 0 to 1, a Top of 1.5 is
    /// returned as 1. The dropdown's selection is not part of the result.
    /// </summary>
    public IVE_Settings.ChromaSetting Get()
    {
        return new IVE_Settings.ChromaSetting()
        {
            dChroma = DChromaSider.value,
            dChromaT = DChromaTSlider.value,
            dLuma = DLumaSlider.value,
            dLumaT = DLumaTSlider.value,
            blurX = BlurXSlider.value,
            blurY = BlurYSlider.value,
            blurIterations = BlurIteractionsSlider.value,
            alphaEdge = AlphaEdgeSlider.value,
            alphaPow = AlphaPowSlider.value,
            hue = HueSlider.value,
            saturation = SaturationSlider.value,
            brightness = BrightnessSlider.value,
            contrast = ContrastSlider.value,
            Top = TopSlider.value,
            Bottom = BottomSlider.value,
            Left = LeftSlider.value,
            Right = RightSlider.value
        };
    }
}
