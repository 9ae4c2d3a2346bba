/*
 * A settings panel for a movie item. Start looks up its toggles, slider, button and toolbar by
 * element name, and passes each user change on through an event. Initialize fills the controls
 * from an IVE_Settings.Movie without raising those events. The play-on-object choice decides
 * whether the play-on container, the material slider and the selected-object area are shown, both
 * when the user toggles it and when Initialize loads a movie. Dispose drops all subscribers before
 * the base dispose.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class MovieSettingsController : UIBaseController<IVE_Settings.Movie>
{
    /// <summary>
    /// These events fire only for user edits, since Initialize sets values without notification.
    /// </summary>
    public event Action<bool> OnPlayAwakeValueChanged;
    public event Action<bool> OnPlayObjectValueChanged;
    public event Action OnPlayOnBtn;
    public event Action<int> OnMaterialIndexChanged;
    public event Action<bool> OnFlipHorizontalValueChanged;
    public event Action<bool> OnFlipVerticalValueChanged;

    [SerializeField]
    private UIDocument document;

    [SerializeField]
    private WindowController windowController;

    private Toggle PlayAwakeToggle;

    private VisualElement PlayObjectContainer;
    private Toggle PlayObjectToggle;
    private Button PlayOnBtn;
    private SliderInt MaterialIndexSlider;

    private VisualElement PlayerToolbarContainer;
    public PlayToolbarController ToolbarController { get; private set; }

    public VisualElement SelectedObjectContainer { get; private set; }
    private Label SelectedObjectLabel;

    private Toggle FlipHorizontalToggle;
    private Toggle FlipVerticalToggle;

    public override string Name => "MovieSettings";

    public override UIDocument Document =>  document;

    public override WindowController WindowController => windowController;

    public override void Dispose()
    {
        // Setting each event to null removes every handler at once.
        OnPlayAwakeValueChanged = null;
        OnPlayObjectValueChanged = null;
        OnPlayOnBtn = null;
        OnMaterialIndexChanged = null;
        OnFlipHorizontalValueChanged = null;
        OnFlipVerticalValueChanged = null;
        base.Dispose();
    }

    private void Start()
    {
        PlayAwakeToggle = Document.rootVisualElement.Q<Toggle>("play-awake_check");
        PlayAwakeToggle.RegisterValueChangedCallback(evt =>
        {
            OnPlayAwakeValueChanged?.Invoke(evt.newValue);
        });

        PlayObjectContainer = Document.rootVisualElement.Q<VisualElement>("play-on-container");
        SelectedObjectContainer = Document.rootVisualElement.Q<VisualElement>("selected-object-container");
        SelectedObjectLabel = Document.rootVisualElement.Q<Label>("selected-obj_label");

        PlayObjectToggle = Document.rootVisualElement.Q<Toggle>("play-object_check");
        PlayObjectToggle.RegisterValueChangedCallback(evt =>
        {
            // The three areas show only while playing on an object, the same rule Initialize
            // applies.
            PlayObjectContainer.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;
            // MaterialIndexSlider is assigned further down in Start; this callback only runs on
            // later changes, when it is already set.
            MaterialIndexSlider.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;
            SelectedObjectContainer.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;
            OnPlayObjectValueChanged?.Invoke(evt.newValue);
        });

        PlayOnBtn = Document.rootVisualElement.Q<Button>("play-on_btn");
        PlayOnBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnPlayOnBtn?.Invoke();
        });

        MaterialIndexSlider = Document.rootVisualElement.Q<SliderInt>("material-index_slider");
        MaterialIndexSlider.RegisterValueChangedCallback(evt =>
        {
            OnMaterialIndexChanged?.Invoke(evt.newValue);
        });

        PlayerToolbarContainer = Document.rootVisualElement.Q<VisualElement>("player_toolbar");
        // The toolbar wraps the player_toolbar element, with all seven flags false.
        ToolbarController = new PlayToolbarController(PlayerToolbarContainer, false, false, false, false, false, false, false);

        FlipHorizontalToggle = Document.rootVisualElement.Q<Toggle>("flip-horizontal_check");
        FlipHorizontalToggle.RegisterValueChangedCallback(evt =>
        {
            OnFlipHorizontalValueChanged?.Invoke(evt.newValue);
        });

        FlipVerticalToggle = Document.rootVisualElement.Q<Toggle>("flip-vertical_check");
        FlipVerticalToggle.RegisterValueChangedCallback(evt =>
        {
            OnFlipVerticalValueChanged?.Invoke(evt.newValue);
        });

        // The base start runs only after every element has been found.
        base.Start();
    }

    public override void Initialize(IVE_Settings.Movie data)
    {
        // SetValueWithoutNotify raises no events and skips the toggle callbacks, so the area
        // visibility is set by hand below.
        PlayAwakeToggle.SetValueWithoutNotify(data.playOnAwake);
        PlayObjectToggle.SetValueWithoutNotify(data.playOnObject);
        MaterialIndexSlider.SetValueWithoutNotify(data.materialIndex);
        // The slider's top is the last material index, never below 0: three materials give 0 to 2,
        // none gives 0. originalRenderer must not be null.
        MaterialIndexSlider.highValue = Mathf.Max(0, data.originalRenderer.materials.Length - 1);

        FlipHorizontalToggle.SetValueWithoutNotify(data.flipHorizontal);
        FlipVerticalToggle.SetValueWithoutNotify(data.flipVertical);

        // The movie's path is what the selected-object label shows.
        SelectedObjectLabel.text = data.path;
        
        // Repeats the visibility rule of the play-object callback, which SetValueWithoutNotify did
        // not trigger.
        PlayObjectContainer.style.display = data.playOnObject ? DisplayStyle.Flex : DisplayStyle.None;
        MaterialIndexSlider.style.display = data.playOnObject ? DisplayStyle.Flex : DisplayStyle.None;
        SelectedObjectContainer.style.display = data.playOnObject ? DisplayStyle.Flex : DisplayStyle.None;
    }
}
