/*
 * Drives a UI document of lighting, environment and screen-resolution controls, turning every user
 * edit into a public event for listeners to apply. Start looks up each control by name, fills
 * dropdown choices and defaults, and registers callbacks that forward new values. Color boxes go
 * through OnColorPickerBtn with the box's current color and a callback that repaints the box and
 * raises the matching event. Initialize copies a settings object into the controls, LateUpdate
 * keeps the width and height sliders matched to the screen, and Dispose drops every subscriber so
 * a reopened window starts with none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

public class EnvironmentOptionsController : UIBaseController<IVE_Settings.Environment>
{
    [SerializeField] private UIDocument document;
    [SerializeField] private WindowController windowController;
    public override string Name => "EnvironmentOptions";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    private VectorController rotationV2Controller;

    private VisualElement BackgroundColor;
    private VisualElement BackgroundColor_Box;

    private Toggle ActivateToggle;
    private VisualElement RotationV2;
    private Slider IntensitySlider;
    private Slider ShadowSlider;
    private VisualElement LightColor;
    private VisualElement LightColor_Box;

    private Toggle FogToggle;
    private VisualElement EnvLightColor;
    private VisualElement EnvLightColor_Box;
    private VisualElement RealTimeShadowColor;
    private VisualElement RealTimeShadowColor_Box;

    private Button ResetBtn;
    private Button ApplyBtn;

    private Button Ratio169Btn;
    private Button Ratio1610Btn;
    private Button Ratio43Btn;
    private SliderInt WidthSlider, HeightSlider;
    private Button CustomResolutionBtn;

    /// <summary>
    /// Listeners attach from outside; all sixteen events declared in this class are set back to
    /// null in Dispose.
    /// </summary>
    public event Action OnApplyChangesButton, OnResetButton;
    public event Action<string> OnBackgroundTextureChanged;
    public event Action<Color> OnBackgroundColorChanged;

    public event Action<bool> OnActivateValueChanged;
    public event Action<Vector2> OnRotationChanged;
    public event Action<float> OnIntensityChanged;
    public event Action<string> OnShadowTypeValueChanged;
    public event Action<float> OnShadowStrengthValueChanged;
    public event Action<Color> OnLightColorChanged;

    public event Action<string> OnSkyboxMaterialChanged;
    public event Action<Color> OnRealtimeShadowColorChanged;

    public event Action<string> OnEnvLightSourceChanged;
    public event Action<Color> OnEnvLightColorChanged;
    public event Action<bool> OnEnableFogValueChanged;
    /// <summary>
    /// Private setters let outside code reach the dropdowns, for example to change their choices,
    /// while only Start assigns them.
    /// </summary>
    public DropdownField BackgroundDrop { get; private set; }

    public DropdownField ShadowDrop { get; private set; }
    public DropdownField SkyboxDrop { get; private set; }
    public DropdownField EnvLightDrop { get; private set; }

    public override void Dispose()
    {
        // Clearing the events before base.Dispose keeps listeners from one session from receiving
        // changes made in the next; the list also covers OnScreenResolutionChanged, which is
        // declared further down.
        OnApplyChangesButton = null;
        OnResetButton = null;
        OnBackgroundTextureChanged = null;
        OnBackgroundColorChanged = null;

        OnActivateValueChanged = null;
        OnRotationChanged = null;
        OnIntensityChanged = null;
        OnShadowTypeValueChanged = null;
        OnShadowStrengthValueChanged = null;
        OnLightColorChanged = null;

        OnSkyboxMaterialChanged = null;
        OnRealtimeShadowColorChanged = null;

        OnEnvLightSourceChanged = null;
        OnEnvLightColorChanged = null;
        OnEnableFogValueChanged = null;

        OnScreenResolutionChanged = null;
        base.Dispose();
    }
    private void Start()
    {
        #region Background Section

        #region Background Drop variables

        BackgroundDrop = document.rootVisualElement.Q<DropdownField>("background_drop");
        // Index 0 starts on "SolidColor". The choice strings themselves are what
        // OnBackgroundTextureChanged passes on.
        BackgroundDrop.choices = new List<string>() { "SolidColor", "Skybox" };
        BackgroundDrop.index = 0;
        BackgroundDrop.RegisterValueChangedCallback((evt) =>
        {
            OnBackgroundTextureChanged?.Invoke(evt.newValue);
        });

        #endregion

        #region Background Color variables

        BackgroundColor = document.rootVisualElement.Q<VisualElement>("background_color");
        BackgroundColor_Box = BackgroundColor.Q<VisualElement>("ColorBox");

        // A click hands OnColorPickerBtn the box's current color plus a callback. The callback
        // repaints the box before raising the event, so the box shows the same color that
        // listeners receive.
        BackgroundColor_Box.RegisterCallback<MouseDownEvent>((evt) =>
        {
            OnColorPickerBtn(BackgroundColor_Box.style.backgroundColor.value, (color) =>
            {
                BackgroundColor_Box.style.backgroundColor = color;
                OnBackgroundColorChanged?.Invoke(color);
            });
        });

        #endregion

        #endregion

        #region Light Section

        #region Activate Light variables

        ActivateToggle = document.rootVisualElement.Q<Toggle>("activate_check");
        ActivateToggle.RegisterValueChangedCallback((evt) =>
        {
            OnActivateValueChanged?.Invoke(evt.newValue);
        });

        #endregion

        #region Rotation variables 

        RotationV2 = document.rootVisualElement.Q<VisualElement>("rotation_v2");

        // Rotation edits come from this VectorController rather than a UI Toolkit field, so they
        // arrive as a Vector2 through its OnVectorChanged event.
        rotationV2Controller = new VectorController(VectorController.VectorType.Vector2, RotationV2, false, false, true);
        rotationV2Controller.OnVectorChanged += (vector) =>
        {
            OnRotationChanged?.Invoke(vector);
        };

        #endregion

        #region Intensity variables

        IntensitySlider = document.rootVisualElement.Q<Slider>("intensity_slider");
        IntensitySlider.RegisterValueChangedCallback(onIntensityChange);

        void onIntensityChange(ChangeEvent<float> evt)
        {
            OnIntensityChanged?.Invoke(evt.newValue);
        }

        #endregion

        #region Shadow Type variables

        ShadowDrop = document.rootVisualElement.Q<DropdownField>("shadow_drop");
        ShadowDrop.choices = new List<string>() { "None", "Soft", "Hard" };
        // Index 1 starts on "Soft"; Initialize later overwrites it with the settings' shadow type
        // name.
        ShadowDrop.index = 1;
        ShadowDrop.RegisterValueChangedCallback((evt) =>
        {
            OnShadowTypeValueChanged?.Invoke(evt.newValue);
        });

        #endregion

        #region Shadow Strength variables

        ShadowSlider = document.rootVisualElement.Q<Slider>("shadow_slider");
        ShadowSlider.RegisterValueChangedCallback(onShadowChange);

        void onShadowChange(ChangeEvent<float> evt)
        {
            OnShadowStrengthValueChanged?.Invoke(evt.newValue);
        }

        #endregion

        #region Light Color variables

        LightColor = document.rootVisualElement.Q<VisualElement>("light_color");
        LightColor_Box = LightColor.Q<VisualElement>("ColorBox");

        LightColor_Box.RegisterCallback<MouseDownEvent>((evt) =>
        {
            OnColorPickerBtn(LightColor_Box.style.backgroundColor.value, (color) =>
            {
                LightColor_Box.style.backgroundColor = color;
                OnLightColorChanged?.Invoke(color);
            });
        });

        #endregion

        #endregion

        #region Enviroment Section

        #region Skybox Material variables

        SkyboxDrop = document.rootVisualElement.Q<DropdownField>("skybox_drop");
        SkyboxDrop.choices = new List<string>() { "None", "Default", "Skybox_01" };
        // Index 1 starts on "Default". OnSkyboxMaterialChanged receives the chosen name as a
        // string, not a material.
        SkyboxDrop.index = 1;
        SkyboxDrop.RegisterValueChangedCallback((evt) =>
        {
            OnSkyboxMaterialChanged?.Invoke(evt.newValue);
        });

        #endregion

        #region Realtime Shadow variables

        RealTimeShadowColor = document.rootVisualElement.Q<VisualElement>("realtimeshadow_color");
        RealTimeShadowColor_Box = RealTimeShadowColor.Q<VisualElement>("ColorBox");

        RealTimeShadowColor_Box.RegisterCallback<MouseDownEvent>((evt) =>
        {
            OnColorPickerBtn(RealTimeShadowColor_Box.style.backgroundColor.value, (color) =>
            {
                RealTimeShadowColor_Box.style.backgroundColor = color;
                OnRealtimeShadowColorChanged?.Invoke(color);
            });
        });

        #endregion

        #region Env Light Source variables

        EnvLightDrop = document.rootVisualElement.Q<DropdownField>("envlight_drop");
        EnvLightDrop.choices = new List<string>() { "Skybox", "Flat", "Trilight" };
        EnvLightDrop.index = 0;
        EnvLightDrop.RegisterValueChangedCallback((evt) =>
        {
            OnEnvLightSourceChanged?.Invoke(evt.newValue);
        });

        #endregion

        #region Enable Fog variables

        FogToggle = document.rootVisualElement.Q<Toggle>("fog_check");
        FogToggle.RegisterValueChangedCallback((evt) =>
        {
            OnEnableFogValueChanged?.Invoke(evt.newValue);
        });

        #endregion

        EnvLightColor = document.rootVisualElement.Q<VisualElement>("envlight_color");
        EnvLightColor_Box = EnvLightColor.Q<VisualElement>("ColorBox");

        EnvLightColor_Box.RegisterCallback<MouseDownEvent>((evt) =>
        {
            OnColorPickerBtn(EnvLightColor_Box.style.backgroundColor.value, (color) =>
            {
                EnvLightColor_Box.style.backgroundColor = color;
                OnEnvLightColorChanged?.Invoke(color);
            });
        });

        #endregion

        #region OnClickButton variables

        ResetBtn = document.rootVisualElement.Q<Button>("reset_btn");
        ResetBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            OnResetButton?.Invoke();
        });

        ApplyBtn = document.rootVisualElement.Q<Button>("apply_btn");
        ApplyBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            OnApplyChangesButton?.Invoke();
        });

        #endregion

        // Each ratio button derives width from the current height slider, so the aspect ratio
        // reshapes width while height is kept, clamped to at least 200.
        Ratio169Btn = document.rootVisualElement.Q<Button>("16-9_btn");
        Ratio169Btn.RegisterCallback<ClickEvent>((evt) =>
        {
            (int width, int height) = GetResolution(1.7777778f);
            OnScreenResolutionChanged?.Invoke(width, height);
        });
        Ratio1610Btn = document.rootVisualElement.Q<Button>("16-10_btn");
        Ratio1610Btn.RegisterCallback<ClickEvent>((evt) =>
        {
            (int width, int height) = GetResolution(1.6f);
            OnScreenResolutionChanged?.Invoke(width, height);
        });

        Ratio43Btn = document.rootVisualElement.Q<Button>("4-3_btn");
        Ratio43Btn.RegisterCallback<ClickEvent>((evt) =>
        {
            (int width, int height) = GetResolution(1.3333334f);
            OnScreenResolutionChanged?.Invoke(width, height);
        });

        WidthSlider = document.rootVisualElement.Q<SliderInt>("width_slider");
        HeightSlider = document.rootVisualElement.Q<SliderInt>("height_slider");
        CustomResolutionBtn = document.rootVisualElement.Q<Button>("custom-resolution_btn");
        // With no ratio, both sliders are used exactly as they stand. If either slider reads 0,
        // subscribers receive (-1, -1).
        CustomResolutionBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            (int width, int height) = GetResolution();
            OnScreenResolutionChanged?.Invoke(width, height);
        });
        base.Start();
    }



    /// <summary>
    /// Computes a resolution in one of two ways. With a nonzero ratio, height is the height slider
    /// clamped to at least 200, and width is ratio times height rounded to the nearest int: height
    /// 1000 at 1.6 gives 1600 by 1000, while height 150 at 1.7777778 becomes 200 and width
    /// RoundToInt(355.56) = 356. With the default ratio of 0, both values come straight from the
    /// sliders.
    /// </summary>
    private (int width, int height) GetResolution(float ratio = 0f)
    {
        int height = (ratio != 0f) ? Mathf.Max(HeightSlider.value, 200) : 0;
        int width = (ratio != 0f) ? Mathf.RoundToInt(ratio * height) : 0;
        if (ratio == 0f)
        {
            width = WidthSlider.value;
            height = HeightSlider.value;
        }
        // Only the slider path can reach this: on the ratio path height is at least 200, so width
        // is positive for any positive ratio. Failure logs an error and returns (-1, -1) instead
        // of throwing.
        if (height == 0 || width == 0)
        {
            Debug.LogError("Errore durante il parsing delle risoluzioni");
            return (-1, -1);
        }
        return (width, height);
    }
    public event Action<int, int> OnScreenResolutionChanged;
    public override void Initialize(IVE_Settings.Environment data)
    {
        Debug.Log("Inizializzazione finestra -> " + Name);

        // A null settings object leaves every control at its Start defaults or at the values it
        // last showed.
        if (data == null) return;

        // Assigning value, unlike SetValueWithoutNotify, sends a ChangeEvent when the value
        // differs, so each assignment below can raise the matching public event for current
        // subscribers.
        BackgroundDrop.value = data.clearFlag.ToString();
        BackgroundColor_Box.style.backgroundColor = data.backgroundColor;

        ActivateToggle.value = data.light.active;
        rotationV2Controller.Initialize(data.light.rotation);
        IntensitySlider.value = data.light.intensity;
        ShadowDrop.value = data.light.shadowType.ToString();
        ShadowSlider.value = data.light.shadowStrength;
        LightColor_Box.style.backgroundColor = data.light.color;

        // When data.skybox tests false the dropdown shows "None", the first choice; otherwise it
        // shows the skybox's name.
        if (data.skybox)
        {
            SkyboxDrop.value = data.skybox.name;
        }
        else
        {
            SkyboxDrop.value = "None";
        }



        EnvLightDrop.value = data.envLightSource.ToString();
        FogToggle.value = data.fog;
        EnvLightColor_Box.style.backgroundColor = data.envLightColor;
        RealTimeShadowColor_Box.style.backgroundColor = data.realTimeShadowColor;

        // Snapshotting the screen size here stops LateUpdate from rewriting the sliders just after
        // they are set below; it only rewrites them once the screen size actually changes.
        currentResolution[0] = Screen.width;
        currentResolution[1] = Screen.height;

        WidthSlider.value = Screen.width;
        HeightSlider.value = Screen.height;
    }

    /// <summary>
    /// Last screen size seen, stored as width then height. Both stay at zero until Initialize or
    /// the first LateUpdate writes them.
    /// </summary>
    int[] currentResolution = new int[2];
    private void LateUpdate()
    {
        // Runs every frame, but the sliders are written only when the screen size differs from the
        // cached pair. Values a user drags in therefore survive until the screen is resized.
        if (currentResolution[0] != Screen.width || currentResolution[1] != Screen.height)
        {
            // The chained assignment sets the slider and the cache to the same screen dimension in
            // one step.
            currentResolution[0] = WidthSlider.value = Screen.width;
            currentResolution[1] = HeightSlider.value = Screen.height;
        }
    }
}
