using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SFB;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

/// <summary>
/// Templates of <seealso cref="UIBaseController{TData}"/> implementing the ui behaviours of an item to add in the carousel.
/// </summary>
public class FitoutCarouselItemController : UIBaseController<bool>
{
    [SerializeField] private UIDocument document;
    public override string Name => "FitoutCarouselItem";
    public override UIDocument Document => document;

    [SerializeField] private WindowController windowController;
    public override WindowController WindowController => windowController;

    public TabController tabController { get; private set; }
    public VectorController scaleV3Controller { get; private set; }

    // Event called when the text field value is changed
    public event Action<string> OnIdFieldValueChanged;
    private VectorController rotationV3Controller;

    private VectorController offsetScaleV3Controller;
    private VectorController arcPathV3Controller;
    public VectorController PositionV3Controller { get; private set; }

    // Event called when the drop value is changed
    public event Action<string> OnIdDropChanged;

    // Event called when the text field value is changed
    public event Action<string> OnIdDescriptionFieldChanged;

    // Event called when the text field value is changed
    public event Action<string> OnIdPathFieldChanged;

    // Event called when the browser path is selected
    public event Action<string> OnBrowserPathSelected;

    // Event called when the input drop value is changed
    public event Action<string> OnInputDropChanged;

    // Event called when the ndi drop value is changed
    public event Action<string> OnNdiDropChanged;

    // Event called when the type drop value is changed
    public event Action<string> OnTypeDropChanged;

    // Event called when the add button is pressed
    public event Action OnAddButton;

    // Event called when an item is selected in the carousel
    public event Func<string, IVE_Settings.Item> OnItemSelected;

    // Event called when the simulate click button is pressed
    public event Action OnClickItButton;

    // Event called when the text field value is changed
    public event Action<string> OnChangeIdFieldChanged;

    // Event called when the text field value is changed
    public event Action<string> OnChangeDescriptionFieldChanged;

    // Event called when the carousel position slider value is changed
    public event Action<int, int> OnCarouselPositionChanged;

    // Event called when the edit book button is pressed
    public event Action OnEditBookButton;

    // Event called when the input drop value is changed
    public event Action<string> OnEditVideoInputDropChanged;

    // Event called when the ndi drop value is changed
    public event Action<string> OnEditNdiInputDropChanged;

    // Event called when the scale value is changed
    public event Action<Vector3> OnScaleChanged;

    // Event called when the position value is changed
    public event Action<Vector3> OnPositionChanged;

    // Event called when the coordinate button is pressed
    public event Action<bool> OnCoordinateButtonClicked;

    // Event called when the rotation value is changed
    public event Action<Vector3> OnRotationChanged;

    // Event called when the offset scale value is changed
    public event Action<Vector3> OnOffsetScaleChanged;

    // Event called when the arc path value is changed
    public event Action<Vector3> OnArcPathChanged;

    // Event called when the animation time value is changed
    public event Action<float> OnAnimationTimeChanged;

    // Event called when the apply button is pressed
    public event Action OnApplyButton;

    // Event called when the reset button is pressed
    public event Action OnResetButton;

    // Event called when the remove item button is pressed
    public event Action OnRemoveItemButton;

    private Button AddItemTabBtn;
    private Button EditItemTabBtn;

    private VisualElement ItemSelectedContainer;
    private TextField IdField;
    private DropdownField IdDrop;
    private TextField DescriptionField;
    private TextField PathField;
    private VisualElement PathContainer;
    private Label PathMsgLabel;
    private Button OpenFSBtn;
    private DropdownField TypeDrop;
    private Button AddBtn;
    private Button ClickItBtn;
    private VisualElement PositionV3;
    private VisualElement RotationV3;
    private VisualElement OffsetScaleV3;
    private VisualElement ArcPathV3;
    private Slider AnimationTimeSlider;
    private Button ApplyBtn;
    private Button ResetBtn;

    public DropdownField VideoInputDrop { get; private set; }
    public DropdownField NdiSourceDrop { get; private set; }
    public DropdownField EditVideoInputDrop { get; private set; }
    public DropdownField EditNdiInputDrop { get; private set; }
    public DropdownField SelectItemDrop { get; private set; }
    public TextField ChangeIdField { get; private set; }
    public TextField ChangeDescriptionField { get; private set; }
    public SliderInt CarouselPosSlider { get; private set; }
    public VisualElement ScaleV3 { get; private set; }
    public Button EditBookBtn { get; private set; }
    public Button RemoveItemBtn { get; private set; }

    private string RemoveItemBtnTemplate;

    // Clean up event subscriptions
    public override void Dispose()
    {
        OnIdFieldValueChanged = null;
        OnIdDropChanged = null;
        OnIdDescriptionFieldChanged = null;
        OnIdPathFieldChanged = null;
        OnBrowserPathSelected = null;
        OnNdiDropChanged = null;
        OnInputDropChanged = null;
        OnTypeDropChanged = null;
        OnAddButton = null;
        OnItemSelected = null;
        OnClickItButton = null;
        OnChangeIdFieldChanged = null;
        OnChangeDescriptionFieldChanged = null;
        OnCarouselPositionChanged = null;
        OnEditBookButton = null;
        OnEditVideoInputDropChanged = null;
        OnEditNdiInputDropChanged = null;
        OnScaleChanged = null;
        OnPositionChanged = null;
        OnRotationChanged = null;
        OnOffsetScaleChanged = null;
        OnArcPathChanged = null;
        OnAnimationTimeChanged = null;
        OnApplyButton = null;
        OnResetButton = null;
        OnRemoveItemButton = null;
        base.Dispose();
    }

    #region UNITY

    private void Start()
    {
        // get elements from root ui
        AddItemTabBtn = document.rootVisualElement.Q<Button>("add-item_tab");
        EditItemTabBtn = document.rootVisualElement.Q<Button>("edit-item_tab");
        VisualElement AddItemTabContainer = document.rootVisualElement.Q<VisualElement>("add-item-container");
        VisualElement EditItemTabContainer = document.rootVisualElement.Q<VisualElement>("edit-item-container");

        tabController = new TabController((AddItemTabBtn, AddItemTabContainer), (EditItemTabBtn, EditItemTabContainer));

        IdField = document.rootVisualElement.Q<TextField>("id_field");
        IdField.RegisterValueChangedCallback(evt => OnIdFieldValueChanged?.Invoke(evt.newValue));

        IdDrop = document.rootVisualElement.Q<DropdownField>("id_drop");
        IdDrop.RegisterValueChangedCallback(evt => OnIdDropChanged?.Invoke(evt.newValue));

        DescriptionField = document.rootVisualElement.Q<TextField>("description_field");
        DescriptionField.RegisterValueChangedCallback(evt => OnIdDescriptionFieldChanged?.Invoke(evt.newValue));

        PathContainer = document.rootVisualElement.Q<VisualElement>("path-container");
        PathField = document.rootVisualElement.Q<TextField>("path_field");
        PathField.RegisterValueChangedCallback(evt => OnBrowserPathSelected?.Invoke(evt.newValue));
        PathMsgLabel = document.rootVisualElement.Q<Label>("path-msg_label");
        OpenFSBtn = document.rootVisualElement.Q<Button>("open-fs_btn");
        OpenFSBtn.RegisterCallback<ClickEvent>(evt =>
        {
#if UNITY_IOS
            IdField.isReadOnly = false;
            PathContainer.style.display = DisplayStyle.Flex;
            VideoInputDrop.style.display = DisplayStyle.None;
            PathMsgLabel.style.display = DisplayStyle.None;
            string[] paths = new string[] { };

            ExtensionFilter[] extensions = new ExtensionFilter[] { };
            string text = TypeDrop.value.ToLower();
            switch (text)
            {
                case "none":
                    PathMsgLabel.text = "Selezionare una tipologia di item prima di aprire il file browser";
                    PathMsgLabel.style.display = DisplayStyle.Flex;
                    break;
                case "database":
                    paths = StandaloneFileBrowser.OpenFolderPanel("", "", false);
                    if (paths.Length == 0) break;
                    string[] files = Directory.GetFiles(paths[0], "*.xml");
                    IdDrop.choices.Clear();
                    IdDrop.choices.AddRange(files.Length == 0
                        ? new List<string>()
                        : files.Select(path => Path.GetFileNameWithoutExtension(path)).ToList());
                    IdDrop.index = 0;
                    break;
                case "image":
                    extensions = new ExtensionFilter[] { new ExtensionFilter("Image Files", Constants.ImageExt) };
                    paths = StandaloneFileBrowser.OpenFilePanel("Choose an image", "", extensions, false);
                    if (paths.Length == 0) break;
                    IdField.value = Path.GetFileNameWithoutExtension(paths[0]);
                    break;
                case "movie":
                    extensions = new ExtensionFilter[]
                        { new ExtensionFilter("Video files", Constants.VideoExt) };
                    paths = StandaloneFileBrowser.OpenFilePanel("Choose a movie", "", extensions, false);
                    if (paths.Length == 0) break;
                    IdField.value = Path.GetFileNameWithoutExtension(paths[0]);
                    break;
                case "url":
                    PathMsgLabel.text = "Item di tipo url non ancora implementati";
                    PathMsgLabel.style.display = DisplayStyle.Flex;
                    break;
                case "book":
                    extensions = new ExtensionFilter[] { new ExtensionFilter("Book files", "xml") };
                    paths = StandaloneFileBrowser.OpenFilePanel("Choose a book", "", extensions, false);
                    if (paths.Length == 0) break;
                    IdField.value = Path.GetFileNameWithoutExtension(paths[0]);
                    break;
            }

            if (paths.Length == 0) return;
            PathField.value = paths[0];
            OnBrowserPathSelected?.Invoke(paths[0]);

#elif  UNITY_STANDALONE_WIN
			IdField.isReadOnly = false;
			PathContainer.style.display = DisplayStyle.Flex;
			VideoInputDrop.style.display = DisplayStyle.None;
			PathMsgLabel.style.display = DisplayStyle.None;
			string[] paths = new string[] { };

            ExtensionFilter[] extensions = new ExtensionFilter[] { };
			string text = TypeDrop.value.ToLower();
			switch (text)
			{
				case "none":
					PathMsgLabel.text = "Selezionare una tipologia di item prima di aprire il file browser";
					PathMsgLabel.style.display = DisplayStyle.Flex;
					break;
				case "database":
					paths = StandaloneFileBrowser.OpenFolderPanel("", "", false);
					if (paths.Length == 0) break;
					string[] files = Directory.GetFiles(paths[0], "*.xml");
					IdDrop.choices.Clear();
					IdDrop.choices.AddRange(files.Length == 0 ? new List<string>() : files.Select(path => Path.GetFileNameWithoutExtension(path)).ToList());
					IdDrop.index = 0;
					break;
				case "image":
					extensions = new ExtensionFilter[] { new ExtensionFilter("Image Files", Constants.ImageExt) };
					paths = StandaloneFileBrowser.OpenFilePanel("Choose an image", "", extensions, false);
					if (paths.Length == 0) break;
					IdField.value = Path.GetFileNameWithoutExtension(paths[0]);
					break;
				case "movie":
					extensions = new ExtensionFilter[] { new ExtensionFilter("Video files", Constants.VideoExt) };
					paths = StandaloneFileBrowser.OpenFilePanel("Choose a movie", "", extensions, false);
					if (paths.Length == 0) break;
					IdField.value = Path.GetFileNameWithoutExtension(paths[0]);
					break;
				case "url":
					PathMsgLabel.text = "Item di tipo url non ancora implementati";
					PathMsgLabel.style.display = DisplayStyle.Flex;
					break;
				case "book":
					extensions = new ExtensionFilter[] {new ExtensionFilter("Book files", "xml")};
					paths = StandaloneFileBrowser.OpenFilePanel("Choose a book", "", extensions, false);
					if (paths.Length == 0) break;
					IdField.value = Path.GetFileNameWithoutExtension(paths[0]);
					break;
			}

			if (paths.Length == 0) return;
			PathField.value = paths[0];
			OnBrowserPathSelected?.Invoke(paths[0]);

#elif  UNITY_ANDROID
			Debug.Log("non ancora implementato android");
#endif
        }, TrickleDown.NoTrickleDown);

        VideoInputDrop = document.rootVisualElement.Q<DropdownField>("input_drop");
        VideoInputDrop.RegisterValueChangedCallback(evt => OnInputDropChanged?.Invoke(evt.newValue));

        NdiSourceDrop = document.rootVisualElement.Q<DropdownField>("ndi_drop");
        NdiSourceDrop.RegisterValueChangedCallback(evt => OnNdiDropChanged?.Invoke(evt.newValue));

        TypeDrop = document.rootVisualElement.Q<DropdownField>("type_drop");
        TypeDrop.choices = new List<string>()
        {
            "None", "Database", "Book", "Image", "Movie", "Video", "NDI", "Url"
        };
        TypeDrop.index = 0;
        TypeDrop.RegisterValueChangedCallback(evt =>
        {
            string text = evt.newValue.ToLower();
            IdField.isReadOnly = text == "video" || text == "ndi"; //se video o ndi l'id non e' editabile
            PathContainer.style.display =
                text == "video" || text == "ndi"
                    ? DisplayStyle.None
                    : DisplayStyle.Flex; //se sono input il path container non serve piu'
            PathField.value = String.Empty;
            VideoInputDrop.style.display = text == "video" ? DisplayStyle.Flex : DisplayStyle.None;
            NdiSourceDrop.style.display = text == "ndi" ? DisplayStyle.Flex : DisplayStyle.None;
            IdDrop.style.display = text == "database" ? DisplayStyle.Flex : DisplayStyle.None;
            IdDrop.choices = new List<string>() { "None" };
            IdDrop.index = 0;
            IdField.style.display = text == "database" ? DisplayStyle.None : DisplayStyle.Flex;
            OnTypeDropChanged?.Invoke(evt.newValue);
        });

        // add button
        AddBtn = document.rootVisualElement.Q<Button>("add_btn");
        AddBtn.RegisterCallback<ClickEvent>(evt => OnAddButton?.Invoke(), TrickleDown.NoTrickleDown);

        // edit item container and components
        ItemSelectedContainer = document.rootVisualElement.Q<VisualElement>("item-selected-container");
        SelectItemDrop = document.rootVisualElement.Q<DropdownField>("select-item_drop");
        SelectItemDrop.choices = new List<string>() { "None", "Test item" };
        SelectItemDrop.RegisterValueChangedCallback(evt =>
        {
            ItemSelectedContainer.style.display =
                string.IsNullOrEmpty(evt.newValue) || evt.newValue.ToLower() == "none"
                    ? DisplayStyle.None
                    : DisplayStyle.Flex;
            RemoveItemBtn.text = string.Format(RemoveItemBtnTemplate, evt.newValue);
            ResetItem(OnItemSelected?.Invoke(evt.newValue));
        });

        ChangeIdField = document.rootVisualElement.Q<TextField>("change-id_field");
        ChangeIdField.RegisterValueChangedCallback(evt => OnChangeIdFieldChanged?.Invoke(evt.newValue));

        ChangeDescriptionField = document.rootVisualElement.Q<TextField>("change-description_field");
        ChangeDescriptionField.RegisterValueChangedCallback(evt =>
            OnChangeDescriptionFieldChanged?.Invoke(evt.newValue));

        CarouselPosSlider = document.rootVisualElement.Q<SliderInt>("carousel-pos_slider");
        CarouselPosSlider.RegisterValueChangedCallback(evt => OnCarouselPositionChanged?.Invoke(evt.newValue, evt.previousValue));

        EditVideoInputDrop = document.rootVisualElement.Q<DropdownField>("edit-input_drop");
        EditVideoInputDrop.RegisterValueChangedCallback(evt => OnEditVideoInputDropChanged?.Invoke(evt.newValue));

        EditNdiInputDrop = document.rootVisualElement.Q<DropdownField>("ndi-input_drop");
        EditNdiInputDrop.RegisterValueChangedCallback(evt => OnEditNdiInputDropChanged?.Invoke(evt.newValue));

        ScaleV3 = document.rootVisualElement.Q<VisualElement>("scale_v3");
        scaleV3Controller = new VectorController(VectorController.VectorType.Vector3, ScaleV3, false, true, false);
        scaleV3Controller.OnVectorChanged += vector => OnScaleChanged?.Invoke(vector);

        EditBookBtn = document.rootVisualElement.Q<Button>("edit-book_btn");
        EditBookBtn.RegisterCallback<ClickEvent>(evt => OnEditBookButton?.Invoke(), TrickleDown.NoTrickleDown);

        // simulate click
        ClickItBtn = document.rootVisualElement.Q<Button>("simulate-click_btn");
        ClickItBtn.RegisterCallback<ClickEvent>(evt => OnClickItButton?.Invoke(), TrickleDown.NoTrickleDown);

        PositionV3 = document.rootVisualElement.Q<VisualElement>("position_v3");
        PositionV3Controller = new VectorController(VectorController.VectorType.Vector3, PositionV3, true, false, false);
        PositionV3Controller.OnVectorChanged += vector => OnPositionChanged?.Invoke(vector);
        PositionV3Controller.OnCoordinateButtonClicked += value => OnCoordinateButtonClicked?.Invoke(value);

        RotationV3 = document.rootVisualElement.Q<VisualElement>("rotation_v3");
        rotationV3Controller =
            new VectorController(VectorController.VectorType.Vector3, RotationV3, false, false, true);
        rotationV3Controller.OnVectorChanged += vector => OnRotationChanged?.Invoke(vector);

        OffsetScaleV3 = document.rootVisualElement.Q<VisualElement>("offset-scale_v3");
        offsetScaleV3Controller =
            new VectorController(VectorController.VectorType.Vector3, OffsetScaleV3, false, true, false);
        offsetScaleV3Controller.OnVectorChanged += vector => OnOffsetScaleChanged?.Invoke(vector);
        offsetScaleV3Controller.Accuracy = 2;
        offsetScaleV3Controller.SetMin(0.1f);
        ArcPathV3 = document.rootVisualElement.Q<VisualElement>("arcpath_v3");
        arcPathV3Controller = new VectorController(VectorController.VectorType.Vector3, ArcPathV3, false, false, false);
        arcPathV3Controller.OnVectorChanged += vector => OnArcPathChanged?.Invoke(vector);

        AnimationTimeSlider = document.rootVisualElement.Q<Slider>("animation-time_slider");
        AnimationTimeSlider.RegisterValueChangedCallback(evt => OnAnimationTimeChanged?.Invoke(evt.newValue));

        ApplyBtn = document.rootVisualElement.Q<Button>("apply_btn");
        ApplyBtn.RegisterCallback<ClickEvent>(evt => OnApplyButton?.Invoke(), TrickleDown.NoTrickleDown);
        ResetBtn = document.rootVisualElement.Q<Button>("reset_btn");
        ResetBtn.RegisterCallback<ClickEvent>(evt => OnResetButton?.Invoke(), TrickleDown.NoTrickleDown);

        RemoveItemBtn = document.rootVisualElement.Q<Button>("remove-item_btn");
        RemoveItemBtn.RegisterCallback<ClickEvent>(evt => OnRemoveItemButton?.Invoke(), TrickleDown.NoTrickleDown);
        RemoveItemBtnTemplate = RemoveItemBtn.text;

        base.Start();
    }

    #endregion

    public override void Initialize(bool data = false)
    {
        IdField.value = "";
        PathField.value = "";

        ResetItem(null);
    }

    public void ResetItem(IVE_Settings.Item item)
    {
        item ??= new IVE_Settings.Item();
        if (item.step.Count == 0) item.step.Add(new IVE_Settings.Foreground());
        var firstStep = item.step[0];

        ChangeIdField.SetValueWithoutNotify(item.id);
        ChangeIdField.isReadOnly = item.type == IVE_Settings.ItemType.VIDEO || item.type == IVE_Settings.ItemType.NDI;
        ChangeDescriptionField.SetValueWithoutNotify(item.description);
        scaleV3Controller.SetValue(item.place.scale);
        PositionV3Controller.SetValue(firstStep.offsetPos);
        PositionV3Controller.ResetGlobalCoordinate();
        rotationV3Controller.SetValue(firstStep.offsetRot);
        offsetScaleV3Controller.SetValue(firstStep.offsetScale);
        arcPathV3Controller.SetValue(firstStep.arc);
        AnimationTimeSlider.SetValueWithoutNotify(firstStep.animationTime);

        if (item.go)
        {
            if (item.go.GetComponent<IVE_Video>() is { } iveVideo)
                EditVideoInputDrop.SetValueWithoutNotify(iveVideo.Result);
        }

        EditNdiInputDrop.SetValueWithoutNotify(item.id);

        EditVideoInputDrop.style.display = item.type == IVE_Settings.ItemType.VIDEO ? DisplayStyle.Flex : DisplayStyle.None;
        EditNdiInputDrop.style.display = item.type == IVE_Settings.ItemType.NDI ? DisplayStyle.Flex : DisplayStyle.None;
        EditBookBtn.style.display = item.type == IVE_Settings.ItemType.BOOK ? DisplayStyle.Flex : DisplayStyle.None;
    }

    public IVE_Settings.Item GetItemToAdd()
    {
        IVE_Settings.Item item = new IVE_Settings.Item();
        item.id = IdField.style.display == DisplayStyle.None ? IdDrop.value : IdField.value;
        item.description = DescriptionField.value;
        Enum.TryParse(TypeDrop.value, true, out item.type);
        item.path = PathField.value;
        return item;
    }

    public void EnableForeground(bool mode)
    {
        PositionV3.style.display = mode ? DisplayStyle.Flex : DisplayStyle.None;
        RotationV3.style.display = mode ? DisplayStyle.Flex : DisplayStyle.None;
        OffsetScaleV3.style.display = mode ? DisplayStyle.Flex : DisplayStyle.None;
        ArcPathV3.style.display = mode ? DisplayStyle.Flex : DisplayStyle.None;
    }
}
