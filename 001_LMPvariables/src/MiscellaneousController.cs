using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using SFB;

/// <summary>
/// Binds the Miscellaneous window's logo, mouse-sensitivity and live-camera widgets to
/// LogoController, Engine.camera and the public callbacks below. Initialize then fills those
/// widgets from saved data without firing their change handlers.
/// </summary>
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
    /// <summary>
    /// The ListView currently inside CameraListContainer, kept so the next SetCarouselListElements
    /// call can remove it before adding a new one. It is null while the list is empty.
    /// </summary>
    private ListView oldList;
    private Button AddCameraButton, RemoveCameraButton;
    /// <summary>
    /// Name of the last camera picked in the list. The remove button ignores clicks while this is
    /// null or empty.
    /// </summary>
    private string selectedListElement;

    /// <summary>
    /// These are raised by button clicks and may be left unassigned. Each is invoked with ?. so a
    /// click with no handler does nothing.
    /// </summary>
    public Action OnResetButton, OnApplyButton, OnAddCameraButton;
    public Action<string> OnRemoveCameraList;

    public override string Name => "Miscellaneous";

    public override UIDocument Document => document;

    public override WindowController WindowController => windowController;

    /// <summary>
    /// Every lookup uses a fixed element name. Q returns null when no element matches, so a missing
    /// name makes the later RegisterCallback or field use fail.
    /// </summary>
    private void Start()
    {
        Button LogoTab = Document.rootVisualElement.Q<Button>("logo_tab");
        Button MouseTab = Document.rootVisualElement.Q<Button>("mouse_tab");
        Button CameraTab = Document.rootVisualElement.Q<Button>("live-camera_tab");

        VisualElement LogoContainer = Document.rootVisualElement.Q<VisualElement>("logo-container");
        VisualElement MouseContainer = Document.rootVisualElement.Q<VisualElement>("mouse-container");
        VisualElement CameraContainer = Document.rootVisualElement.Q<VisualElement>("live-camera-container");

        // Each tuple pairs a tab button with the container it belongs to.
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

            // The Length check skips the rest when the panel returns no path, for example when the
            // dialog is cancelled.
            if (path.Length > 0)
            {
                // The logo is stored relative to the working directory with forward slashes. For
                // example, working directory C:\App and file C:\App\img\logo.png give
                // img\logo.png, then img/logo.png. Where both separators are already '/', the
                // Replace changes nothing.
                var relative = Path.GetRelativePath(Directory.GetCurrentDirectory(), path[0]);
                relative = relative.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

                LogoField.value = relative;

                LogoController.Instance.SetLogo(relative);
                // SetValueWithoutNotify shows the new image's original size on the slider without
                // running the slider handler, which would write Size back a second time.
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
        LogoPositionController.SetMin(0, 0f, float.MinValue);
        LogoPositionController.SetMax(1920, 1080f, float.MaxValue);

        LogoPositionController.OnVectorChanged += vector =>
        {
            LogoController.Instance.Position = vector;
        };

        // Each corner button moves the logo through LogoController, then copies the resulting
        // Position back into the vector fields so they match the new placement.
        document.rootVisualElement.Q<Button>("logo-position-top-left").RegisterCallback<ClickEvent>(evt =>
        {
            LogoController.Instance.SetPosition(LogoController.VertexPosition.TopLeft);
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
            // Size is already set on the previous line, so the slider is updated without
            // notification to avoid running its handler again.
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
            // One slider value drives both axes of the rotation speed. Initialize reads back only
            // the x component, so saved data with different x and y values displays the x value.
            Engine.camera.RotateSpeed = new Vector2(evt.newValue, evt.newValue);
        });

        CameraPan = document.rootVisualElement.Q<Slider>("mouse-sensitivity-pan");

        CameraPan.RegisterValueChangedCallback(evt =>
        {
            // The pan speed is handled the same way as tilt: equal x and y, and only x is shown on
            // load.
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
            // Nothing is removed until an item has been selected in the current list.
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

        // Called only after every field above has been assigned, so base logic that runs during
        // Start sees the queried widgets.
        base.Start();
    }

    public override void Dispose()
    {
        base.Dispose();
    }

    /// <summary>
    /// Relies on Start having assigned the widget fields; if it is called earlier, those fields are
    /// still null. LogoController is synced last from the same data.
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

        LogoController.Instance.Initialize(data);
    }

    public void SetCarouselListElements(params string[] elements)
    {
        // Each rebuild resets the remove button to disabled with its generic label, because a
        // fresh list has no selection yet.
        RemoveCameraButton.text = "Remove Camera";
        RemoveCameraButton.SetEnabled(false);

        // Takes the previous list out of the container so that lists never stack up across calls.
        if(oldList != null)
        {
            CameraListContainer.Remove(oldList);
        }

        // Empty input, such as a call with no arguments, shows the empty label and leaves no list
        // in place.
        if (elements.Length == 0)
        {
            EmptyLabel.style.display = DisplayStyle.Flex;
            oldList = null;
            return;
        }

        // Items have a fixed height of 27. The first delegate makes a styled Label, and the second
        // writes elements[i] into whichever label the ListView reuses for row i.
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
            // FirstOrDefault yields null when the selection is cleared. In that case the button is
            // still enabled and reads "Remove Camera ", but clicks stop at the null check.
            // Selecting "Cam2" instead sets the text to "Remove Camera Cam2".
            var selectedListElement = obj.FirstOrDefault() as string;
            this.selectedListElement = selectedListElement;
            RemoveCameraButton.SetEnabled(true);
            RemoveCameraButton.text = "Remove Camera " + selectedListElement;
        };

        CameraListContainer.Add(listView);
        // Hides the empty label once a list with at least one element is shown.
        EmptyLabel.style.display = DisplayStyle.None;
        oldList = listView;
    }
}
