/*
 * Runs a UI Toolkit panel with two tabs: one builds a new scene item, and the other edits an item
 * that already exists. Start finds each control by name and connects its change or click callback
 * to a public event. It also builds the tab and vector sub-controllers. The controller mostly
 * switches which controls are visible and passes values on; subscribers do the work on the data.
 * On the add tab, the type dropdown picks which input is shown, and GetItemToAdd reads those
 * controls back into a new item. On the edit tab, choosing an entry asks the OnItemSelected
 * subscriber for the item, and ResetItem loads it into the edit controls.
 */
using SFB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Initialize takes the bool type argument and never reads it. Initialize, ResetItem, ShowButtons
/// and GetItemToAdd use fields that are only set in Start, so Start must run before them.
/// </summary>
public class FitoutEditItemController : UIBaseController<bool>
{
    [SerializeField] private UIDocument document;
    [SerializeField] private WindowController windowController;

    public override string Name => "FitoutEditItem";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;
    /// <summary>
    /// Holds the two tab buttons, each paired with its own container, so one button switches to its
    /// matching container.
    /// </summary>
    public TabController tabController { get; private set; }
    /// <summary>
    /// The position controller is public, while the rotation and scale controllers are private.
    /// Only position forwards OnCoordinateButtonClicked.
    /// </summary>
    public VectorController PositionV3Controller { get; private set; }
    private VectorController rotationV3Controller;
    private VectorController scaleV3Controller;

    public DropdownField VideoInputDrop { get; private set; }
    public DropdownField NdiSourceDrop { get; private set; }
    public Toggle CameraToggle { get; private set; }
    public DropdownField SelectItemDrop { get; private set; }
    public DropdownField EditVideoInputDrop { get; private set; }
    public DropdownField EditNdiInputDrop { get; private set; }

    public event Action<string> OnIdFieldValueChanged;
    public event Action<string> OnIdDropChanged;
    public event Action<string> OnIdDescriptionFieldChanged;
    public event Action<string> OnIdPathFieldChanged;
    public event Action<string> OnBrowserPathSelected;
    public event Action<string> OnInputDropChanged;
    public event Action<string> OnNdiDropChanged;
    public event Action<string> OnTypeDropChanged;
    public event Action<bool> OnCameraValueChanged;
    public event Action OnAddButton;
    /// <summary>
    /// This is a Func, not an Action: the selection handler passes its result to ResetItem. With no
    /// subscriber, or a subscriber that returns null, a blank new item is shown. With several
    /// subscribers, only the last one's return value is used.
    /// </summary>
    public event Func<string,IVE_Settings.Item> OnItemSelected;
    public event Action<string> OnChangeIdFieldChanged;
    public event Action<string> OnChangeDescriptionFieldChanged;
    public event Action<string> OnEditVideoInputDropChanged;
    public event Action<string> OnEditNdiInputDropChanged;
    public event Action OnMovieSettingsButton;
    public event Action OnEditBookButton;
    public event Action<bool> OnFreezeValueChanged;
    public event Action<Vector3> OnPositionChanged;
    public event Action<Vector3> OnRotationChanged;
    public event Action<Vector3> OnScaleChanged;
    public event Action OnApplyButton;
    public event Action OnResetButton;
    public event Action OnRemoveItemButton;
    public event Action OnDuplicateItemButton;
    public event Action<bool> OnCoordinateButtonClicked;

    private Button AddItemTabBtn, EditItemTabBtn;
    private VisualElement ItemSelectedContainer;
    private TextField IdField;
    private DropdownField IdDrop;
    private Toggle FreezeToggle;
    private TextField DescriptionField;
    private TextField PathField;
    private VisualElement PathContainer;
    private Label PathMsgLabel;
    private Button OpenFSBtn, AddBtn;
    private DropdownField TypeDrop;
    private TextField ChangeIdField, ChangeDescriptionField;
    private Button MovieSettingsBtn, EditBookBtn;
    private VisualElement PositionV3, RotationV3, ScaleV3;
    private Button ApplyBtn, ResetBtn, RemoveItemBtn, DuplicateItemBtn;
    /// <summary>
    /// These hold the button captions read in Start. They are used as string.Format templates, with
    /// the selected entry's name as argument {0}.
    /// </summary>
    private string RemoveItemBtnTemplate, DuplicateItemBtnTemplate;
    private Label PlaceLabel;

    /// <summary>
    /// Removes the subscribers of the events listed here before the base class disposes, so outside
    /// handlers are not called afterwards.
    /// </summary>
    public override void Dispose()
    {
        OnIdFieldValueChanged = default;
        OnIdDropChanged = default;
        OnIdDescriptionFieldChanged = default;
        OnIdPathFieldChanged = default;
        OnBrowserPathSelected = default;
        OnInputDropChanged = default;
        OnNdiDropChanged = default;
        OnTypeDropChanged = default;
        OnCameraValueChanged = default;
        OnAddButton = default;
        OnItemSelected = default;
        OnChangeIdFieldChanged = default;
        OnChangeDescriptionFieldChanged = default;
        OnEditVideoInputDropChanged = default;
        OnEditNdiInputDropChanged = default;
        OnMovieSettingsButton = default;
        OnFreezeValueChanged = default;
        OnPositionChanged = default;
        OnRotationChanged = default;
        OnScaleChanged = default;
        OnApplyButton = default;
        OnResetButton = default;
        OnRemoveItemButton = default;
        OnDuplicateItemButton = default;
        OnCoordinateButtonClicked = default;

        base.Dispose();
    }
    private void Start()
    {
        AddItemTabBtn = Document.rootVisualElement.Q<Button>("add-item_tab");
        EditItemTabBtn = Document.rootVisualElement.Q<Button>("edit-item_tab");

        var addItemContainer = Document.rootVisualElement.Q<VisualElement>("add-item-container");
        var editItemContainer = Document.rootVisualElement.Q<VisualElement>("edit-item-container");

        tabController = new TabController((AddItemTabBtn, addItemContainer), (EditItemTabBtn, editItemContainer));

        IdField = document.rootVisualElement.Q<TextField>("id_field");
        // Each simple control only passes its new value on to the matching event. This controller
        // stores no copy of the value.
        IdField.RegisterValueChangedCallback(evt =>
        {
            OnIdFieldValueChanged?.Invoke(evt.newValue);
        });

        IdDrop = document.rootVisualElement.Q<DropdownField>("id_drop");
        IdDrop.RegisterValueChangedCallback(evt =>
        {
            OnIdDropChanged?.Invoke(evt.newValue);
        });

        DescriptionField = document.rootVisualElement.Q<TextField>("description_field");
        DescriptionField.RegisterValueChangedCallback(evt =>
        {
            OnIdDescriptionFieldChanged?.Invoke(evt.newValue);
        });

        PathContainer = document.rootVisualElement.Q<VisualElement>("path-container");
        PathField = document.rootVisualElement.Q<TextField>("path_field");
        // Typing in the path field raises the same event as choosing a path in the browser.
        // Subscribers cannot tell the two apart.
        PathField.RegisterValueChangedCallback(evt =>
        {
            OnBrowserPathSelected?.Invoke(evt.newValue);
        });

        PathMsgLabel = document.rootVisualElement.Q<Label>("path-msg_label");

        OpenFSBtn = document.rootVisualElement.Q<Button>("open-fs_btn");
        // Makes the id editable again, shows the path controls, and hides the video input and
        // message label. Then it branches on the type. paths starts empty, so "none", "url" and
        // unmatched types ("video", "ndi") reach the final check and leave PathField unchanged.
        OpenFSBtn.RegisterCallback<ClickEvent>(evt =>
        {
            IdField.isReadOnly = false;
            PathContainer.style.display = DisplayStyle.Flex;
            VideoInputDrop.style.display = DisplayStyle.None;
            PathMsgLabel.style.display = DisplayStyle.None;
            var paths = new string[] { };
            ExtensionFilter[] filter = new ExtensionFilter[] { };
            // The comparison is lowercase, so the dropdown choice "Database" matches "database".
            switch (TypeDrop.value.ToLower())
            {
                case "none":
                    PathMsgLabel.text = "Selezionare una tipologia di item prima di aprire il file browser";
                    PathMsgLabel.style.display = DisplayStyle.Flex;
                    break;
                // Uses a folder picker. Each .xml file in the folder becomes a choice without its
                // extension. For example, a folder holding a.xml and b.xml gives the choices "a"
                // and "b", and "a" is selected.
                case "database":
                    paths = StandaloneFileBrowser.OpenFolderPanel("", "", false);
                    // Cancelling returns here, before IdDrop is cleared, so the earlier choices
                    // stay.
                    if (paths.Length == 0) return;
                    var choices = Directory.GetFiles(paths[0], "*.xml");
                    IdDrop.choices.Clear();
                    IdDrop.choices.AddRange(choices.Length == 0 ? new List<string>() : choices.Select(path => Path.GetFileNameWithoutExtension(path)).ToList());
                    IdDrop.index = 0;
                    break;
                case "book":
                    filter = new[] { new ExtensionFilter("Book files", new[] { "xml" }) };
                    // The picked file name without its extension becomes the id. For example,
                    // C:\books\guide.xml gives "guide".
                    paths = StandaloneFileBrowser.OpenFilePanel("Choose a book", "", filter, false);
                    if (paths.Length != 0)
                        IdField.value = Path.GetFileNameWithoutExtension(paths[0]);
                    break;
                case "image":
                    filter = new[] { new ExtensionFilter("Image Files", Constants.ImageExt) };
                    paths = StandaloneFileBrowser.OpenFilePanel("Choose an image", "", filter, false);
                    if (paths.Length == 0) return;
                    IdField.value = Path.GetFileNameWithoutExtension(paths[0]);
                    break;
                case "movie":
                    filter = new[] { new ExtensionFilter("Video files", Constants.VideoExt) };
                    paths = StandaloneFileBrowser.OpenFilePanel("Choose a movie", "", filter, false);
                    if (paths.Length == 0) return;
                    IdField.value = Path.GetFileNameWithoutExtension(paths[0]);
                    break;
                case "url":
                    PathMsgLabel.text = "Item di tipo url non ancora implementati";
                    PathMsgLabel.style.display = DisplayStyle.Flex;
                    break;
                default:
                    break;
            }
            // After a successful pick, the full path goes into PathField. Setting the field fires
            // its change callback only if the value changed, so the event is also raised directly
            // here, even when the same path is picked again.
            if (paths.Length == 0) return;
            PathField.value = paths[0];
            OnBrowserPathSelected?.Invoke(paths[0]);
        });

        VideoInputDrop = document.rootVisualElement.Q<DropdownField>("input_drop");
        VideoInputDrop.RegisterValueChangedCallback(evt =>
        {
            OnInputDropChanged?.Invoke(evt.newValue);
        });

        NdiSourceDrop = document.rootVisualElement.Q<DropdownField>("ndi_drop");
        NdiSourceDrop.RegisterValueChangedCallback(evt =>
        {
            OnNdiDropChanged?.Invoke(evt.newValue);
        });

        CameraToggle = document.rootVisualElement.Q<Toggle>("camera_check");
        CameraToggle.RegisterValueChangedCallback(evt =>
        {
            OnCameraValueChanged?.Invoke(evt.newValue);
        });

        TypeDrop = document.rootVisualElement.Q<DropdownField>("type_drop");
        // Index 0 ("None") is set before the callback is registered, so no type-change event fires
        // for the starting value. The browser button then shows the prompt message until a type is
        // chosen.
        TypeDrop.choices = new List<string> { "None", "Database", "Book", "Image", "Movie", "Video", "NDI", "Url" };
        TypeDrop.index = 0;
        TypeDrop.RegisterValueChangedCallback(evt =>
        {
            var type = evt.newValue.ToLower();
            IdField.isReadOnly = type == "video" || type == "ndi"; // campi identificativi in sola lettura se ndi o livevideo
            // Read-only types start with an empty id, so a typed id is not carried over.
            if (IdField.isReadOnly) IdField.value = "";

            PathContainer.style.display = (type == "video" || type == "ndi") ? DisplayStyle.None : DisplayStyle.Flex; // pulsanti file browser non necessari se ndi o livevideo

            // Changing the type clears the path and resets IdDrop to a single "None". A folder
            // listing or path from the previous type therefore cannot reach GetItemToAdd.
            PathField.value = string.Empty;
            VideoInputDrop.style.display = type == "video" ? DisplayStyle.Flex : DisplayStyle.None;
            NdiSourceDrop.style.display = type == "ndi" ? DisplayStyle.Flex : DisplayStyle.None;
            IdDrop.style.display = type == "database" ? DisplayStyle.Flex : DisplayStyle.None;
            IdDrop.choices = new List<string> { "None" };
            IdDrop.index = 0;
            // GetItemToAdd checks whether IdField is hidden to choose between IdField and IdDrop,
            // so this display state decides where the id comes from.
            IdField.style.display = type == "database" ? DisplayStyle.None : DisplayStyle.Flex;
            OnTypeDropChanged?.Invoke(evt.newValue);
        });

        AddBtn = document.rootVisualElement.Q<Button>("add_btn");
        AddBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnAddButton?.Invoke();
        });

        ItemSelectedContainer = document.rootVisualElement.Q<VisualElement>("item-selected-container");

        SelectItemDrop = document.rootVisualElement.Q<DropdownField>("select-item_drop");

        // "None" is the entry that hides the edit details.
        SelectItemDrop.choices = new List<string> { "None", "Test item" };
        SelectItemDrop.RegisterValueChangedCallback(evt =>
        {
            // The details are hidden for an empty value or for "none" in any letter case. Any
            // other entry shows them.
            ItemSelectedContainer.style.display = (string.IsNullOrEmpty(evt.newValue) || evt.newValue.ToLower() == "none") ?
                DisplayStyle.None : DisplayStyle.Flex;

            // RemoveItemBtn and its template are set later in Start. This callback only runs on
            // later selections, after Start has finished, so they are already assigned by then.
            RemoveItemBtn.text = string.Format(RemoveItemBtnTemplate, evt.newValue);
            DuplicateItemBtn.text = string.Format(DuplicateItemBtnTemplate, evt.newValue);

            // The looked-up item refills every edit control, and a null result blanks them.
            ResetItem(OnItemSelected?.Invoke(evt.newValue));
        });

        ChangeIdField = document.rootVisualElement.Q<TextField>("change-id_field");
        ChangeIdField.RegisterValueChangedCallback(evt =>
        {
            OnChangeIdFieldChanged?.Invoke(evt.newValue);
        });

        ChangeDescriptionField = document.rootVisualElement.Q<TextField>("change-description_field");
        ChangeDescriptionField.RegisterValueChangedCallback(evt =>
        {
            OnChangeDescriptionFieldChanged?.Invoke(evt.newValue);
        });

        EditVideoInputDrop = document.rootVisualElement.Q<DropdownField>("edit-input_drop");
        EditVideoInputDrop.RegisterValueChangedCallback(evt =>
        {
            OnEditVideoInputDropChanged?.Invoke(evt.newValue);
        });

        EditNdiInputDrop = document.rootVisualElement.Q<DropdownField>("ndi-input_drop");
        EditNdiInputDrop.RegisterValueChangedCallback(evt =>
        {
            OnEditNdiInputDropChanged?.Invoke(evt.newValue);
        });

        MovieSettingsBtn = document.rootVisualElement.Q<Button>("movie-settings_btn");
        MovieSettingsBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnMovieSettingsButton?.Invoke();
        });

        EditBookBtn = document.rootVisualElement.Q<Button>("edit-book_btn");
        EditBookBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnEditBookButton?.Invoke();
        });

        FreezeToggle = document.rootVisualElement.Q<Toggle>("freeze_check");
        FreezeToggle.RegisterValueChangedCallback(evt =>
        {
            OnFreezeValueChanged?.Invoke(evt.newValue);
        });

        PlaceLabel = document.rootVisualElement.Q<Label>("place_label");

        PositionV3 = document.rootVisualElement.Q<VisualElement>("position_v3");
        // Position is built with a different flag pattern from rotation and scale. It is the only
        // one whose coordinate-button event is forwarded.
        PositionV3Controller = new VectorController(VectorController.VectorType.Vector3, PositionV3, true, false, false);
        PositionV3Controller.OnVectorChanged += (vector) => OnPositionChanged?.Invoke(vector);
        PositionV3Controller.OnCoordinateButtonClicked += (value) => OnCoordinateButtonClicked?.Invoke(value);

        RotationV3 = document.rootVisualElement.Q<VisualElement>("rotation_v3");
        rotationV3Controller = new VectorController(VectorController.VectorType.Vector3, RotationV3, false, false, true);
        rotationV3Controller.OnVectorChanged += (vector) => OnRotationChanged?.Invoke(vector);

        ScaleV3 = document.rootVisualElement.Q<VisualElement>("scale_v3");
        scaleV3Controller = new VectorController(VectorController.VectorType.Vector3, ScaleV3, false, true, false);
        scaleV3Controller.OnVectorChanged += (vector) => OnScaleChanged?.Invoke(vector);

        ApplyBtn = document.rootVisualElement.Q<Button>("apply_btn");
        ApplyBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnApplyButton?.Invoke();
        });
        ResetBtn = document.rootVisualElement.Q<Button>("reset_btn");
        ResetBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnResetButton?.Invoke();
        });
        RemoveItemBtn = document.rootVisualElement.Q<Button>("remove-item_btn");
        RemoveItemBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnRemoveItemButton?.Invoke();
        });
        // The caption is captured once. Later selections always format from this original text,
        // not from the last formatted caption.
        RemoveItemBtnTemplate = RemoveItemBtn.text;

        DuplicateItemBtn = document.rootVisualElement.Q<Button>("duplicate-item_btn");
        DuplicateItemBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnDuplicateItemButton?.Invoke();
        });
        DuplicateItemBtnTemplate = DuplicateItemBtn.text;
        // base.Start is called only after every field above is assigned.
        base.Start();
    }
    /// <summary>
    /// Clears the add form's id and path, turns the camera toggle on, and blanks the edit tab.
    /// Setting these values raises their change events whenever they differ from the current
    /// values.
    /// </summary>
    public override void Initialize(bool data = false)
    {
        IdField.value = "";
        PathField.value = "";
        CameraToggle.value = true;
        ResetItem(null);
    }
    /// <summary>
    /// Loads an item into the edit tab. null stands for an empty item built with the Item defaults,
    /// so the same code path clears the form.
    /// </summary>
    public void ResetItem(IVE_Settings.Item item)
    {
        if (item == null)
        {
            item = new IVE_Settings.Item();
        }
        ChangeIdField.value = item.id;
        // VIDEO and NDI ids are read-only here, matching how the add tab treats those types.
        ChangeIdField.isReadOnly = item.type == IVE_Settings.ItemType.VIDEO || item.type == IVE_Settings.ItemType.NDI;
        ChangeDescriptionField.value = item.description;

        // Resets the position controller's global coordinate state before the new position is
        // written into it.
        PositionV3Controller.ResetGlobalCoordinate();

        PositionV3Controller.SetValue(item.place.pos);
        rotationV3Controller.SetValue(item.place.rot);
        scaleV3Controller.SetValue(item.place.scale);

        // For a movie that plays on an object, the freeze toggle, place label and all three vector
        // editors are hidden. Every other item shows them.
        var isMovie = item.type == IVE_Settings.ItemType.MOVIE && item.movie.playOnObject;
        FreezeToggle.style.display = isMovie ? DisplayStyle.None : DisplayStyle.Flex;
        PositionV3.style.display = isMovie ? DisplayStyle.None : DisplayStyle.Flex;
        RotationV3.style.display = isMovie ? DisplayStyle.None : DisplayStyle.Flex;
        ScaleV3.style.display = isMovie ? DisplayStyle.None : DisplayStyle.Flex;
        PlaceLabel.style.display = isMovie ? DisplayStyle.None : DisplayStyle.Flex;

        // Uses Unity's object-to-bool conversion, which is false for a missing or destroyed
        // object. If there is no object or no IVE_Video component, the video dropdown keeps its
        // previous value.
        if (item.go)
        {
            if (item.go.GetComponent<IVE_Video>() is IVE_Video iVE_Video)
                EditVideoInputDrop.SetValueWithoutNotify(iVE_Video.Result);
        }

        // SetValueWithoutNotify loads the dropdowns without firing OnEditVideoInputDropChanged or
        // OnEditNdiInputDropChanged, so subscribers don't mistake loading for a user edit.
        EditNdiInputDrop.SetValueWithoutNotify(item.id);
        // Shows only the extra control that matches the type: the video input, NDI input, movie
        // settings or book editor. Other types show none of them.
        EditVideoInputDrop.style.display = item.type == IVE_Settings.ItemType.VIDEO ? DisplayStyle.Flex : DisplayStyle.None;
        EditNdiInputDrop.style.display = item.type == IVE_Settings.ItemType.NDI ? DisplayStyle.Flex : DisplayStyle.None;
        MovieSettingsBtn.style.display = item.type == IVE_Settings.ItemType.MOVIE ? DisplayStyle.Flex : DisplayStyle.None;
        EditBookBtn.style.display = item.type == IVE_Settings.ItemType.BOOK ? DisplayStyle.Flex : DisplayStyle.None;
    }
    /// <summary>
    /// true shows both the remove and duplicate buttons, and false hides both.
    /// </summary>
    public void ShowButtons(bool mode)
    {
        RemoveItemBtn.style.display = mode ? DisplayStyle.Flex : DisplayStyle.None;
        DuplicateItemBtn.style.display = mode ? DisplayStyle.Flex : DisplayStyle.None;
    }
    /// <summary>
    /// Builds a new item from the add form.
    /// </summary>
    public IVE_Settings.Item GetItemToAdd()
    {
        IVE_Settings.Item newItem = new IVE_Settings.Item();
        // If IdField is hidden (the database type), the id is the chosen IdDrop entry. Otherwise
        // it is the typed or file-derived id.
        newItem.id = IdField.style.display == DisplayStyle.None ? IdDrop.value : IdField.value;
        newItem.description = DescriptionField.value;
        // Parsing ignores case, so "Movie" gives MOVIE. The return value is ignored: when parsing
        // fails, type is left at the enum's default value.
        Enum.TryParse<IVE_Settings.ItemType>(TypeDrop.value, true, out newItem.type);
        // The path is the raw PathField text. For database items it is the folder, not the chosen
        // file.
        newItem.path = PathField.value;

        return newItem;
    }
}
