/*
 * Shows a camera's render in a UI window through a RenderTexture, and lets the user step the
 * output resolution up or down with two keys. Start builds the image element, then waits for the
 * engine before reading any key overrides from the settings. Initialize attaches a camera and
 * renders at the current resolution. Update steps through the resolution list and calls
 * SetResolution again, which resizes the container and the window to match.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class SplineCameraController : UIBaseController<Camera>
{
    [SerializeField] protected UIDocument document = default;
    [SerializeField] protected WindowController windowController = default;


    /// <summary>
    /// Resolutions are written as "WIDTHxHEIGHT" and parsed by SetResolution. Their order, from
    /// smallest to largest, sets which way the increase and decrease keys move.
    /// </summary>
    List<string> resolution = new List<string>
        {
            "640x360",
            "960x540",
            "1280x720",
            "1920x1080"
        };
    /// <summary>
    /// These are the default keys. Start replaces them with the values from the settings when the
    /// settings supply them.
    /// </summary>
    KeyCode IncreaseCameraSpline = KeyCode.KeypadPlus;
    KeyCode DecreaseCameraSpline = KeyCode.KeypadMinus;


    RenderTexture texture;
    /// <summary>
    /// Starts at 0, so the first render is 640x360. Update keeps it within 0 and resolution.Count -
    /// 1.
    /// </summary>
    int resolutionIndex;
    #region Visual Elements
    VisualElement container;
    Image view;
    #endregion

    #region Getters
    public override string Name => "SplineCameraWindow";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    #endregion

    private Camera cameraSpline;







    protected IEnumerator Start()
    {
        container = document.rootVisualElement.Q<VisualElement>("camera-container");

        view = new Image();
        view.name = "element";
        view.style.borderBottomLeftRadius = view.style.borderBottomRightRadius = 15;
        container.Add(view);
        this.WindowController.CloseWindowController.ShowCloseButton(false);
        base.Start();

        // Key overrides are read only after Engine.HasStarted, because the settings are read
        // through Engine.
        yield return new WaitUntil(() => Engine.HasStarted);
        KeyCode value = IncreaseCameraSpline;
        if (Engine.setting.getKeyCodeVal("IncreaseCameraSpline", ref value))
        {
            IncreaseCameraSpline = value;
        }

        value = DecreaseCameraSpline;
        if (Engine.setting.getKeyCodeVal("DecreaseCameraSpline", ref value))
        {
            DecreaseCameraSpline = value;
        }
    }

 

    public override void Initialize(Camera camera)
    {
        cameraSpline = camera;
        SetResolution();
    }


    /// <summary>
    /// Precondition: Start has already created container and view, and Initialize has set
    /// cameraSpline.
    /// </summary>
    void SetResolution()
    {

        // For example, "1280x720" gives a size of 1280 by 720, and the window becomes 1285 by 780
        // after the 5 by 60 border.
        string[] resolutions = resolution[resolutionIndex].Split('x');
        Vector2Int size = new Vector2Int(int.Parse(resolutions[0]), int.Parse(resolutions[1]));
        RenderTexture previous = texture;
        texture = new RenderTexture(size.x, size.y, 16, UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_UNorm)
        {
            antiAliasing = 8,
            depthStencilFormat = UnityEngine.Experimental.Rendering.GraphicsFormat.D32_SFloat_S8_UInt
        };
        container.style.width = size.x;
        container.style.height = size.y;
        this.WindowController.Size = size + new Vector2Int(5, 60);


        // The new texture is attached to the image and to the camera before the old one is
        // released, so the camera never points at a released texture.
        view.image = texture;
        cameraSpline.targetTexture = texture;
        if (previous != null)
        {
            previous.Release();
            Destroy(previous);
        }
    }



    private void Update()
    {
        // Key presses are ignored while the window is hidden.
        if (windowController.CloseWindowController.IsWindowHide)
        {
            return;
        }

        if (Input.GetKeyDown(DecreaseCameraSpline))
        {
            Engine.setting.PrintHelpFile();
            if (resolutionIndex > 0)
            {
                resolutionIndex--;
                SetResolution();
            }
        }
        if (Input.GetKeyDown(IncreaseCameraSpline))
        {
            if (resolutionIndex < resolution.Count - 1)
            {
                resolutionIndex++;
                SetResolution();
            }

        }
    }
}
