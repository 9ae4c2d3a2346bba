/*
 * Connects the scene-editing window's UI Toolkit controls to C# events. Start finds each button,
 * the scene name field and the scene dropdown by element name, and turns clicks and value changes
 * into events that other code subscribes to. Picking a scene raises OnSceneChanged and then calls
 * Initialize, which copies the selected scene name into the remove button caption and the name
 * field. Dispose clears every subscriber before calling the base class.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class FitoutEditSceneController : UIBaseController<bool>
{


    [SerializeField] UIDocument document;
    [SerializeField] WindowController windowController;
    //----------------
    //Scene Name
    Button AddNewSceneBtn { get; set; }

    Button NextSceneBtn { get; set; }

    Button ApplyBtn { get; set; }

    Button ResetBtn { get; set; }

    Button RemoveSceneBtn { get; set; }

    string RemoveSceneBtnTemplate { get; set; }

    TextField SceneNameField { get; set; }
    public override string Name => "FitoutEditScene";
    public override UIDocument Document => document;

    public DropdownField SelectSceneDrop { get; private set; }


    public override WindowController WindowController => windowController;

    void Start()
    {
        //scene Name
        AddNewSceneBtn = Document.rootVisualElement.Q<Button>("add-scene_btn");
        // Each callback reads its event when the click happens, so subscribing after Start still
        // works; with no subscriber, ?. makes the click do nothing.
        AddNewSceneBtn.RegisterCallback<UnityEngine.UIElements.ClickEvent>((ClickEvent evt) =>
        {
            OnAddSceneBtn?.Invoke();
        });


        NextSceneBtn = Document.rootVisualElement.Q<Button>("next-scene_btn");
        NextSceneBtn.RegisterCallback<UnityEngine.UIElements.ClickEvent>((ClickEvent evt) =>
        {
            OnNextSceneBtn?.Invoke();
        });


        ApplyBtn = Document.rootVisualElement.Q<Button>("apply_btn");
        ApplyBtn.RegisterCallback<UnityEngine.UIElements.ClickEvent>((ClickEvent evt) =>
        {
            OnApplyBtn?.Invoke();
        });

        ResetBtn = Document.rootVisualElement.Q<Button>("reset_btn");
        ResetBtn.RegisterCallback<UnityEngine.UIElements.ClickEvent>((ClickEvent evt) =>
        {
            OnResetBtn?.Invoke();
        });

        RemoveSceneBtn = Document.rootVisualElement.Q<Button>("remove-scene_btn");
        RemoveSceneBtn.RegisterCallback<UnityEngine.UIElements.ClickEvent>((ClickEvent evt) =>
        {
            OnRemoveSceneBtn?.Invoke();
        });

        RemoveSceneBtnTemplate = RemoveSceneBtn.text;


        SceneNameField = document.rootVisualElement.Q<TextField>("scene-name_field");
        SceneNameField.RegisterValueChangedCallback((ChangeEvent<string> evt) =>
        {
            OnNameChanged?.Invoke(evt.newValue);
        });


        // Q matches the exact element name, so this dropdown is found under select-scene_btn.
        SelectSceneDrop = Document.rootVisualElement.Q<DropdownField>("select-scene_btn");
        SelectSceneDrop.RegisterValueChangedCallback((ChangeEvent<string> evt) =>
        {
            // Subscribers see the new scene before Initialize refreshes the caption and name field
            // from it.
            OnSceneChanged?.Invoke(evt.newValue);
            Initialize();
        });


        windowController.DraggableController.OnBringOnTop += () =>
        {
            UIManager.BringOnTop<FitoutEditSceneController>(this);
        };

        base.Start();
    }


    public event Action OnAddSceneBtn;
    public event Action<string> OnSceneChanged;
    public event Action<string> OnNameChanged;

    public event Action OnNextSceneBtn;
    public event Action OnApplyBtn;
    public event Action OnResetBtn;
    public event Action OnRemoveSceneBtn;



    public override void Dispose()
    {
        // With the events cleared, this controller no longer calls its subscribers or holds
        // references to them after disposal.
        OnAddSceneBtn = null;
        OnSceneChanged = null;
        OnNameChanged = null;
        OnNextSceneBtn = null;
        OnApplyBtn = null;
        OnResetBtn = null;
        OnRemoveSceneBtn = null;

        base.Dispose();
    }

    public override void Initialize(bool data = false)
    {
        // For example, selecting Lobby gives the caption Remove scene - Lobby. Assigning value
        // instead of using SetValueWithoutNotify fires the field's change callback when the text
        // differs, so OnNameChanged is also raised with the selected name.
        RemoveSceneBtn.text = "Remove scene - " + (SelectSceneDrop.value);
        SceneNameField.value = (SelectSceneDrop.value);
    }




}
