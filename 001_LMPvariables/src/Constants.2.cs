using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;
using SFB;


/// <summary>
/// Data class that holds SubElements.
/// </summary>
public class SubElementDictionary
{
    private Dictionary<string, Constants.SubElement> SubElement;
    public SubElementDictionary()
    {
        SubElement = new Dictionary<string, Constants.SubElement>();
    }

    /// <summary>
    /// Add a value to the data.
    /// </summary>
    /// <param name="id">Id of the element</param>
    /// <param name="subElement">Value of the element</param>
    public bool Add(string id, Constants.SubElement subElement)
    {
        // Duplicate ids are rejected, and the existing entry is kept; the return value is false in
        // that case.
        return SubElement.TryAdd(id, subElement);
    }
    /// <summary>
    /// Clears every value.
    /// </summary>
    public void Clear()
    {
        SubElement.Clear();
    }

    public void ChangeName(string id, string newId)
    {

    }
    /// <summary>
    /// Change the IsChecked value.
    /// </summary>
    /// <param name="id">The id of the element</param>
    /// <param name="newValue">The new value</param>
    public bool ChangeIsChecked(string id, bool newValue)
    {
        // For an unknown id, nothing is changed and false is returned.
        if(!SubElement.ContainsKey(id))
        {
            return false;
        }

        // SubElement is replaced as a whole value rather than edited in place. Only the text after
        // the last '/' is kept as id, so "menu/sub/item" stores "item" while the dictionary key
        // stays the full path.
        Constants.SubElement tempSubElement = new Constants.SubElement
        {
            id = id.Substring(id.LastIndexOf('/') + 1),
            path = SubElement[id].path,
            hasSubMenu = SubElement[id].hasSubMenu,
            isCheckable = SubElement[id].isCheckable,
            isChecked = newValue,
        };

        SubElement[id] = tempSubElement;

        return true;
    }

    public void ChangeIsCheckable(string id, bool newValue)
    {

    }

    /// <summary>
    /// Collect a specific element by id.
    /// </summary>
    /// <param name="id">The id of the element you want to collect.</param>
    /// <returns>The specified element, an element with id "null" if the element is not found.</returns>
    public Constants.SubElement GetSubElement(string id)
    {
        // For an unknown id, a placeholder with id "null" is returned instead of throwing; callers
        // compare the id to detect the miss.
        if (SubElement.ContainsKey(id))
        {
            return SubElement[id];
        }

        return new Constants.SubElement
        {
            id = "null",
            hasSubMenu = false,
            isCheckable = false,
            isChecked = false,
        };
    }
    /// <summary>
    /// Collect ALL elements in an array.
    /// </summary>
    /// <returns>Array of elements.</returns>
    public Constants.SubElement[] GetSubElements()
    {
        // The order follows the dictionary's enumeration order, which is not guaranteed to be
        // insertion order.
        Constants.SubElement[] temp = new Constants.SubElement[SubElement.Count];

        int index = 0;

        foreach (var subEle in SubElement)
        {
            temp[index] = subEle.Value;
            index++;
        }

        return temp;
    }
}

public class MessageController : UIBaseController<MessageController.Data>
{
    public class Data
    {
        public string Text;
        public TextAnchor Align;
        public string Title = "Message";
        public bool ShowCloseButton = true;
        public Vector2 Size = new Vector2(400, 200);
    }

    [SerializeField] protected UIDocument document;

    [SerializeField] protected WindowController windowController;

    public override string Name { get => "MessageWindow"; }

    public override UIDocument Document => document;

    public override WindowController WindowController => windowController;

    public Label Message { get; protected set; }

    protected void Start()
    {
        // The label must be looked up before base.Start runs, since Initialize writes to Message.
        Message = document.rootVisualElement.Q<Label>("Message");
        base.Start();
    }

    public override void Initialize(Data data)
    {
        WindowController.CloseWindowController.ShowCloseButton(data.ShowCloseButton);
        Message.text = data.Text;
        Message.style.unityTextAlign = data.Align;
        WindowController.SetTitleWindow(data.Title);
        WindowController.Size = data.Size;
    }
}


public class MiscellaneousController : UIBaseController<MiscellaneousAction.Data>
{
    [SerializeField]
    private UIDocument document;

    [SerializeField]
    private WindowController windowController;

    private TextField LogoField;
    private Toggle LogoToggle;
    private Slider LogoAlpha, CameraZoom, CameraPan, CameraTilt;
    private VectorController LogoPositionController;
    private SliderInt LogoSize;
    private VisualElement CameraListContainer;
    private Label EmptyLabel;
    private ListView oldList;
    private Button AddCameraButton, RemoveCameraButton;
    private string selectedListElement;

    public Action OnResetButton, OnApplyButton, OnAddCameraButton;
    public Action<string> OnRemoveCameraList;

    public override string Name => "Miscellaneous";

    public override UIDocument Document => document;

    public override WindowController WindowController => windowController;

    private void Start()
    {
        Button LogoTab = Document.rootVisualElement.Q<Button>("logo_tab");
        Button MouseTab = Document.rootVisualElement.Q<Button>("mouse_tab");
        Button CameraTab = Document.rootVisualElement.Q<Button>("live-camera_tab");

        VisualElement LogoContainer = Document.rootVisualElement.Q<VisualElement>("logo-container");
        VisualElement MouseContainer = Document.rootVisualElement.Q<VisualElement>("mouse-container");
        VisualElement CameraContainer = Document.rootVisualElement.Q<VisualElement>("live-camera-container");

        TabController tabController = new TabController(
            (LogoTab, LogoContainer),
            (MouseTab, MouseContainer),
            (CameraTab, CameraContainer)
            );

        LogoField = document.rootVisualElement.Q<TextField>("select-logo_field");

        document.rootVisualElement.Q<Button>("select-logo_btn").RegisterCallback<ClickEvent>(evt =>
        {
            ExtensionFilter[] ext = new[] { new ExtensionFilter("Image Files", Constants.ImageExt) };

            string[] path = StandaloneFileBrowser.OpenFilePanel("Choose an image", "", ext, false);

            if (path.Length > 0)
            {
                // The stored path is made relative to the working directory and uses '/' on every
                // platform. For example, "C:\app\img\logo.png" with working directory "C:\app"
                // becomes "img/logo.png".
                var relative = Path.GetRelativePath(Directory.GetCurrentDirectory(), path[0]);
                relative = relative.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

                LogoField.value = relative;

                LogoController.Instance.SetLogo(relative);
                // SetValueWithoutNotify moves the slider to the new image's original size without
                // raising the size callback, so the logo is not resized a second time.
                LogoSize.SetValueWithoutNotify(LogoController.Instance.OriginalSize);
            }
        });

        LogoToggle = document.rootVisualElement.Q<Toggle>("show-logo_toggle");
        LogoToggle.RegisterValueChangedCallback(evt =>
        {
            LogoController.Instance.Visible = evt.newValue;
        });

        LogoAlpha = document.rootVisualElement.Q<Slider>("alpha-logo_slider");

        LogoAlpha.RegisterValueChangedCallback(evt =>
        {
            LogoController.Instance.Transparency = evt.newValue;
        });

        VisualElement LogoContainerPosition = document.rootVisualElement.Q<VisualElement>("logo-position");
        LogoPositionController = new VectorController(VectorController.VectorType.Vector2, LogoContainerPosition, false, false, false);
        LogoPositionController.Accuracy = 0;
        // The X range is 0..1920 and the Y range is 0..1080. The third component is left unbounded
        // and is unused for a Vector2.
        LogoPositionController.SetMin(0, 0f, float.MinValue);
        LogoPositionController.SetMax(1920, 1080f, float.MaxValue);

        LogoPositionController.OnVectorChanged += vector =>
        {
            LogoController.Instance.Position = vector;
        };

        document.rootVisualElement.Q<Button>("logo-position-top-left").RegisterCallback<ClickEvent>(evt =>
        {
            LogoController.Instance.SetPosition(LogoController.VertexPosition.TopLeft);
            // Refreshes the position fields from where the logo actually ended up, so the fields
            // match the snapped corner.
            LogoPositionController.SetValue(LogoController.Instance.Position);
        });

        document.rootVisualElement.Q<Button>("logo-position-top-right").RegisterCallback<ClickEvent>(evt =>
        {
            LogoController.Instance.SetPosition(LogoController.VertexPosition.TopRight);
            LogoPositionController.SetValue(LogoController.Instance.Position);
        });

        document.rootVisualElement.Q<Button>("logo-position-bottom-left").RegisterCallback<ClickEvent>(evt =>
        {
            LogoController.Instance.SetPosition(LogoController.VertexPosition.BottomLeft);
            LogoPositionController.SetValue(LogoController.Instance.Position);
        });

        document.rootVisualElement.Q<Button>("logo-position-bottom-right").RegisterCallback<ClickEvent>(evt =>
        {
            LogoController.Instance.SetPosition(LogoController.VertexPosition.BottomRight);
            LogoPositionController.SetValue(LogoController.Instance.Position);
        });

        LogoSize = document.rootVisualElement.Q<SliderInt>("logo-size");
        LogoSize.RegisterValueChangedCallback(evt =>
        {
            LogoController.Instance.Size = evt.newValue;
        });

        document.rootVisualElement.Q<Button>("logo-original-size_btn").RegisterCallback<ClickEvent>(evt =>
        {
            LogoController.Instance.Size = LogoController.Instance.OriginalSize;
            LogoSize.SetValueWithoutNotify(LogoController.Instance.OriginalSize);
        });

        CameraZoom = document.rootVisualElement.Q<Slider>("mouse-sensitivity-zoom");

        CameraZoom.RegisterValueChangedCallback(evt =>
        {
            Engine.camera.ZoomSpeed = evt.newValue;
        });

        CameraTilt = document.rootVisualElement.Q<Slider>("mouse-sensitivity-tilt");

        CameraTilt.RegisterValueChangedCallback(evt =>
        {
            // A single slider drives both axes, so the speed is always uniform. Initialize reads
            // back only the x component.
            Engine.camera.RotateSpeed = new Vector2(evt.newValue, evt.newValue);
        });

        CameraPan = document.rootVisualElement.Q<Slider>("mouse-sensitivity-pan");

        CameraPan.RegisterValueChangedCallback(evt =>
        {
            Engine.camera.PanSpeed = new Vector2(evt.newValue, evt.newValue);
        });

        CameraListContainer = document.rootVisualElement.Q<VisualElement>("list-container");

        EmptyLabel = document.rootVisualElement.Q<Label>("empty-list-label");

        AddCameraButton = document.rootVisualElement.Q<Button>("add-camera-button");
        AddCameraButton.RegisterCallback<ClickEvent>(evt => 
        {
            OnAddCameraButton?.Invoke();
        });
        RemoveCameraButton = document.rootVisualElement.Q<Button>("remove-camera-button");
        RemoveCameraButton.RegisterCallback<ClickEvent>(evt => 
        {
            // Nothing is reported when no camera name has been selected.
            if (String.IsNullOrEmpty(selectedListElement))
                return;

            OnRemoveCameraList?.Invoke(selectedListElement);
        });

        document.rootVisualElement.Q<Button>("reset-button").RegisterCallback<ClickEvent>(evt =>
        {
            OnResetButton?.Invoke();
        });

        document.rootVisualElement.Q<Button>("apply-changes-button").RegisterCallback<ClickEvent>(evt =>
        {
            OnApplyButton?.Invoke();
        });

        base.Start();
    }

    public override void Dispose()
    {
        base.Dispose();
    }

    /// <summary>
    /// Initialize fills the controls with SetValueWithoutNotify, so loading data never fires the
    /// change callbacks that write into LogoController or the camera. Start must have run first,
    /// because the controls are looked up there.
    /// </summary>
    public override void Initialize(MiscellaneousAction.Data data)
    {
        LogoField.SetValueWithoutNotify(data.LogoName);
        LogoToggle.SetValueWithoutNotify(data.ShowLogo);
        LogoAlpha.SetValueWithoutNotify(data.LogoTransparancy);
        LogoPositionController.SetValue(data.LogoPosition);
        LogoSize.SetValueWithoutNotify(data.LogoSize);

        CameraZoom.SetValueWithoutNotify(data.CameraZoomSpeed);
        CameraTilt.SetValueWithoutNotify(data.CameraRotateSpeed.x);
        CameraPan.SetValueWithoutNotify(data.CameraPanSpeed.x);

        // LogoController receives the data after the controls are filled, so the logo itself is
        // set up from the same values.
        LogoController.Instance.Initialize(data);
    }

    public void SetCarouselListElements(params string[] elements)
    {
        // The remove button is reset to disabled until a row is selected in the rebuilt list.
        // selectedListElement still holds the earlier name until a new selection replaces it.
        RemoveCameraButton.text = "Remove Camera";
        RemoveCameraButton.SetEnabled(false);

        // The previous list is removed before a new one is built, so repeated calls never stack
        // several lists in the container.
        if(oldList != null)
        {
            CameraListContainer.Remove(oldList);
        }

        // With no cameras, the empty label is shown and no ListView is created. oldList is cleared
        // so the next call does not remove a list twice.
        if (elements.Length == 0)
        {
            EmptyLabel.style.display = DisplayStyle.Flex;
            oldList = null;
            return;
        }

        // Each row is 27 pixels high. Rows are recycled, so the bind callback sets the label text
        // for row index i each time.
        ListView listView = new ListView(elements, 27f, () =>
        {
            var label = new Label();
            label.AddToClassList("CustomLabelListElement");
            return label;
        }, (label, i) =>
        {
            (label as Label).text = elements[i];
        });

        listView.style.flexGrow = 1;
        listView.selectionType = SelectionType.Single;
        listView.onSelectionChange += obj =>
        {
            // With single selection, FirstOrDefault gives the one chosen name, or null when the
            // selection is cleared. The remove handler then ignores null or empty names, but the
            // button is still enabled.
            var selectedListElement = obj.FirstOrDefault() as string;
            this.selectedListElement = selectedListElement;
            RemoveCameraButton.SetEnabled(true);
            RemoveCameraButton.text = "Remove Camera " + selectedListElement;
        };

        CameraListContainer.Add(listView);
        EmptyLabel.style.display = DisplayStyle.None;
        oldList = listView;
    }
}


public class MovieSettingsController : UIBaseController<IVE_Settings.Movie>
{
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
        // Clearing every subscriber drops the outside handlers, so a disposed window raises no
        // more events.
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
            // The container, the slider and the selected-object row are shown only while
            // play-on-object is checked. Initialize applies the same rule when data is loaded.
            PlayObjectContainer.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;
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

        base.Start();
    }

    public override void Initialize(IVE_Settings.Movie data)
    {
        PlayAwakeToggle.SetValueWithoutNotify(data.playOnAwake);
        PlayObjectToggle.SetValueWithoutNotify(data.playOnObject);
        // The value is set before highValue is raised, so an index above the old range may be
        // clamped by the slider; data.originalRenderer must be non-null. With 3 materials the
        // range is 0..2; with none it stays 0 instead of -1.
        MaterialIndexSlider.SetValueWithoutNotify(data.materialIndex);
        MaterialIndexSlider.highValue = Mathf.Max(0, data.originalRenderer.materials.Length - 1);

        FlipHorizontalToggle.SetValueWithoutNotify(data.flipHorizontal);
        FlipVerticalToggle.SetValueWithoutNotify(data.flipVertical);

        SelectedObjectLabel.text = data.path;
        
        PlayObjectContainer.style.display = data.playOnObject ? DisplayStyle.Flex : DisplayStyle.None;
        MaterialIndexSlider.style.display = data.playOnObject ? DisplayStyle.Flex : DisplayStyle.None;
        SelectedObjectContainer.style.display = data.playOnObject ? DisplayStyle.Flex : DisplayStyle.None;
    }
}
