/*
 * Binds a UI Toolkit book editor panel to a Data snapshot and re-exposes its controls as C#
 * events. Start looks up each named element, wires its change or click callback to the matching
 * event, then calls base.Start. Initialize and UpdateLabels push a Data snapshot back into the
 * controls without raising those events, and UpdateLabels keeps the last snapshot in CurrentData.
 * Dispose drops all subscribers before handing off to the base class.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class BookNewController : UIBaseController<BookNewController.Data>
{
    [SerializeField] private UIDocument document;
    [SerializeField] private WindowController windowController;

    /// <summary>
    /// Created in Start around the "scale_v2" element; its vector changes are forwarded through
    /// OnScaleV2Changed.
    /// </summary>
    VectorController scaleVectorController;

    /// <summary>
    /// Snapshot the owner passes in to fill the panel; a page index of -1 means that page does not
    /// exist, which hides its button.
    /// </summary>
    public class Data
    {
        public string bookId = "";

        public int currentPaper;
        public int numOfPapers;

        public List<string> scenes = new List<string>();
        public List<string> carousels = new List<string>();

        public int frontPage = -1;
        public int rearPage = -1;
        public int p2Page = -1;
        public int p3Page = -1;

        public Vector3 scale = Vector3.one;
    }

    public override string Name => "BookNew";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    public event System.Action<string> OnAddSceneDropChanged;

    public DropdownField AddSceneDrop { get; protected set; }

    public event System.Action<string> OnAddCarouselDropChanged;

    public DropdownField AddCarouselDrop { get; protected set; }

    public event System.Action<string> OnAddBookIdFieldChanged;
    TextField BookIdField;

    Label CurrentPaperLabel;
    string CurrentPaperLabelTemplate;

    public event System.Action OnPreviousPaperBtn;
    Button PreviousPaperBtn;

    public event System.Action OnNextPaperBtn;
    Button NextPaperBtn;

    public event System.Action OnAddPaperBtn;
    Button AddPaperBtn;

    public event System.Action OnRemovePaperBtn;
    Button RemovePaperBtn;

    public event System.Action OnAddImageP2Btn;
    Button AddImageP2Btn;

    public event System.Action OnAddImageP3Btn;
    Button AddImageP3Btn;

    public event System.Action<Vector2> OnScaleV2Changed;
    VisualElement ScaleV2;

    public Data CurrentData { get; protected set; }

    /// <summary>
    /// Setting each event to null releases every subscriber's delegate, so handlers added by owners
    /// do not outlive the panel.
    /// </summary>
    public override void Dispose()
    {
        OnAddSceneDropChanged = null;
        OnAddCarouselDropChanged = null;
        OnAddBookIdFieldChanged = null;
        OnPreviousPaperBtn = null;
        OnNextPaperBtn = null;
        OnAddPaperBtn = null;
        OnRemovePaperBtn = null;
        OnAddImageP2Btn = null;
        OnAddImageP3Btn = null;
        OnScaleV2Changed = null;
        base.Dispose();
    }

    void Start()
    {
        // Every control field is assigned here, so Initialize, UpdateLabels and
        // ShowSceneCarouselDrop must not run before Start or they hit null fields.
        AddSceneDrop = Document.rootVisualElement.Q<DropdownField>("add-scene_drop");
        AddSceneDrop.RegisterValueChangedCallback(evt => OnAddSceneDropChanged?.Invoke(evt.newValue));

        AddCarouselDrop = Document.rootVisualElement.Q<DropdownField>("add-carousel_drop");
        AddCarouselDrop.RegisterValueChangedCallback(evt => OnAddCarouselDropChanged?.Invoke(evt.newValue));

        BookIdField = Document.rootVisualElement.Q<TextField>("bookid_field");
        BookIdField.RegisterValueChangedCallback(evt => OnAddBookIdFieldChanged?.Invoke(evt.newValue));

        CurrentPaperLabel = Document.rootVisualElement.Q<Label>("current-paper_label");
        CurrentPaperLabelTemplate = CurrentPaperLabel.text;

        PreviousPaperBtn = Document.rootVisualElement.Q<Button>("previous-paper_btn");
        PreviousPaperBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnPreviousPaperBtn?.Invoke();
        });

        NextPaperBtn = Document.rootVisualElement.Q<Button>("next-paper_btn");
        NextPaperBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnNextPaperBtn?.Invoke();
        });

        AddPaperBtn = Document.rootVisualElement.Q<Button>("add-paper_btn");
        AddPaperBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnAddPaperBtn?.Invoke();
        });

        RemovePaperBtn = Document.rootVisualElement.Q<Button>("remove-paper_btn");
        RemovePaperBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnRemovePaperBtn?.Invoke();
        });

        AddImageP2Btn = Document.rootVisualElement.Q<Button>("add-image-p2_btn");
        AddImageP2Btn.RegisterCallback<ClickEvent>(evt =>
        {
            OnAddImageP2Btn?.Invoke();
        });

        AddImageP3Btn = Document.rootVisualElement.Q<Button>("add-image-p3_btn");
        AddImageP3Btn.RegisterCallback<ClickEvent>(evt =>
        {
            OnAddImageP3Btn?.Invoke();
        });



        ScaleV2 = Document.rootVisualElement.Q<VisualElement>("scale_v2");
        // Scale is edited as a Vector2 here, while Data.scale is a Vector3 passed to SetValue in
        // Initialize.
        scaleVectorController = new VectorController(VectorController.VectorType.Vector2, ScaleV2, false, true, false);
        scaleVectorController.OnVectorChanged += (vector) => OnScaleV2Changed?.Invoke(vector);

        base.Start();
    }

    /// <summary>
    /// SetValueWithoutNotify is used throughout so filling the panel from data does not fire the
    /// change events back at the owner.
    /// </summary>
    public override void Initialize(Data data)
    {
        BookIdField.SetValueWithoutNotify(data.bookId);

        // Choices are rebuilt from scratch with "None" always first; a scene or carousel itself
        // named "None" would appear twice.
        AddSceneDrop.choices.Clear();
        AddSceneDrop.choices.Add("None");
        foreach (var scene in data.scenes)
        {
            AddSceneDrop.choices.Add(scene);
        }

        AddCarouselDrop.choices.Clear();
        AddCarouselDrop.choices.Add("None");
        foreach (var carousel in data.carousels)
        {
            AddCarouselDrop.choices.Add(carousel);
        }

        // Both dropdowns return to "None" on every Initialize, so a previous selection never
        // carries over.
        AddSceneDrop.SetValueWithoutNotify("None");
        AddCarouselDrop.SetValueWithoutNotify("None");

        scaleVectorController.SetValue(data.scale);

        UpdateLabels(data);
    }

    /// <summary>
    /// Each page button appears only when its page index is 0 or more; for example frontPage 4 and
    /// rearPage 5 shows "Remove Current Paper (Page 4 and Page 5)", while either being -1 hides the
    /// button.
    /// </summary>
    public void UpdateLabels(Data data)
    {
        CurrentPaperLabel.text = $"CurrentPaper: {data.currentPaper} of {data.numOfPapers}";
        if(data.frontPage >= 0 && data.rearPage >= 0)
        {
            RemovePaperBtn.text = $"Remove Current Paper (Page {data.frontPage} and Page {data.rearPage})";
            RemovePaperBtn.style.display = DisplayStyle.Flex;
        }
        else
        {
            RemovePaperBtn.style.display = DisplayStyle.None;
        }

        if(data.p2Page >= 0)
        {
            AddImageP2Btn.text = $"Add Image to Page {data.p2Page}";
            AddImageP2Btn.style.display = DisplayStyle.Flex;
        }
        else
        {
            AddImageP2Btn.style.display = DisplayStyle.None;
        }

        if (data.p3Page >= 0)
        {
            AddImageP3Btn.text = $"Add Image to Page {data.p3Page}";
            AddImageP3Btn.style.display = DisplayStyle.Flex;
        }
        else
        {
            AddImageP3Btn.style.display = DisplayStyle.None;
        }

        // Stored last, so CurrentData always holds the snapshot the visible labels were built
        // from, including the one passed through Initialize.
        CurrentData = data;
    }

    public void ShowSceneCarouselDrop(bool mode)
    {
        if (mode)
        {
            AddSceneDrop.style.display = DisplayStyle.Flex;
            AddCarouselDrop.style.display = DisplayStyle.Flex;
        }
        else
        {
            AddSceneDrop.style.display = DisplayStyle.None;
            AddCarouselDrop.style.display = DisplayStyle.None;
        }
    }
}
