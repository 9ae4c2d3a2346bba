/*
 * Runs an operator desk drawn with IMGUI inside this object's camera viewport, for watching and
 * steering the environment the main program has loaded. Start waits for the environment to load,
 * sets up sliders and textures, then InitFinalize builds one preview camera per view of the
 * current scene and sets Inizialized, which gates Update, OnGUI and RefreshAllCameras. Each frame
 * Update derives GuiSize from DeskCamera.rect and starts UpdateCurrents, which compares the
 * manager's scene, view and carousel with the cached ones and rebuilds cameras, selectors and the
 * next-view index when they change. OnGUI then draws the sections in a fixed order, because
 * ShowCameras computes ShowCamerasY, which SwitchCamera and RefreshCamera read afterwards. Preview
 * cameras, the current and next clones, DeskCamera and the script reference are static and shared,
 * so Enable can switch them all at once.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static SettingManager;
using static SettingGUI;
using Windows.Kinect;
using SimpleFileBrowser;

public class DirectionDesk : MonoBehaviour
{
    /// <summary>
    /// One preview camera per view of the current scene, in viewList order, so index i stands for
    /// view i; OnMouseDown, SwitchCamera and SetNextViewIndex all rely on that match.
    /// </summary>
    public static List<Camera> CameraList = new List<Camera>();
    /// <summary>
    /// The camera on this object; its viewport rect sets GuiSize and is the bound that
    /// GetCameraRect clips every preview to.
    /// </summary>
    public static Camera DeskCamera = null;

    /// <summary>
    /// Clone of the current view's preview camera, shown large on the left under the views strip;
    /// Update copies Camera.main's pose onto it each frame so it shows the live view.
    /// </summary>
    private static GameObject CurrentCamera;
    /// <summary>
    /// Clone of the preview at NextViewIndex, shown large on the right; it gets no FadeCamera
    /// component.
    /// </summary>
    private static GameObject NextCamera;
    /// <summary>
    /// Index into CameraList and viewList of the view that the move button goes to.
    /// PreviousNextViewIndex holds the index NextCamera was last built for, and SwitchCamera
    /// rebuilds NextCamera when the two differ.
    /// </summary>
    private int NextViewIndex = 0;
    private int PreviousNextViewIndex = 0;

    /// <summary>
    /// Viewport y (bottom origin) of the bottom edge of the preview strip; ShowCameras recomputes
    /// it and SwitchCamera and RefreshCamera read it, so ShowCameras must run first in each GUI
    /// pass.
    /// </summary>
    private float ShowCamerasY = 1f;
    /// <summary>
    /// Sizes are fractions of the screen; Update replaces them, scaled by the desk viewport,
    /// whenever the GUI area changes.
    /// </summary>
    public Vector2 ShowCamerasSize = new Vector2(0.15f, 0.15f);
    public Vector2 SwitchCameraSize = new Vector2(0.25f, 0.25f);
    /// <summary>
    /// Horizontal and vertical gaps between previews, also as screen fractions.
    /// </summary>
    private Vector2 CameraSpace = new Vector2(0.02f, 0.01f);
    /// <summary>
    /// Only y is used as padding at the start and end of rows; both parts are passed to box.Show
    /// for section headers.
    /// </summary>
    private Vector2 offset = new Vector2(0f, 14f);

    /// <summary>
    /// Slots the &gt;&gt; button keeps filled: it shifts left only while more than this many views
    /// remain from the scroll position. With 7 views ViewScroll can reach -2, since -2 + 7 = 5 is
    /// not above 5.
    /// </summary>
    private readonly int slotViewNumber = 5;
    private readonly float sectionSpace = 40f;
    /// <summary>
    /// Rect of the &lt;&lt; &gt;&gt; row, captured only on Repaint events and used to place the
    /// strip below it.
    /// </summary>
    private Rect ViewsRect;

    /// <summary>
    /// Desk area in GUI pixels (top-left origin), derived from DeskCamera.rect in Update.
    /// </summary>
    public Rect GuiSize;
    /// <summary>
    /// Zero or negative: how many slots the preview strip is shifted to the left.
    /// </summary>
    public int ViewScroll = 0;
    private Vector2 deskScrollPosition;
    private Vector2 sceneScrollPosition;
    private Vector2 carouselScrollPosition;
    private Vector2 carouselActivatePosition;

    private settingSlider carouselActivateDelay;

    /// <summary>
    /// Cached copies of the manager's current scene, view and carousel; UpdateCurrents compares
    /// them by reference to detect changes.
    /// </summary>
    protected IVE_Settings.Scene currentScene;
    private IVE_Settings.View currentView;
    protected IVE_Settings.Carousel currentCarousel;

    private settingSlider movementTime;
    private settingSlider fixedFrameRate;

    private FadeCamera MainCameraFade;
    private FadeCamera CurrentCameraFade;

    /// <summary>
    /// Set once InitFinalize has built the cameras; it is not reset when another file is opened.
    /// </summary>
    public static bool Inizialized { get; protected set; } = false;
    /// <summary>
    /// Recreated on each OnGUI call by GetlabelAndBox and shared by every drawing method, which
    /// mutate Text, width and Color per control; methods set width before drawing because an
    /// earlier control may have left another value.
    /// </summary>
    protected guiLayoutLabel label;
    protected guiLayoutBox box;

    /// <summary>
    /// 1x1 textures used as the box background of the status squares.
    /// </summary>
    private Texture2D greenBackground;
    private Texture2D redBBackground;

    /// <summary>
    /// Expanded state of each collapsible section; UpdateScene collapses all four.
    /// </summary>
    private bool showCarousel = false;
    private bool showAnimation = false;
    private bool showActivable = false;
    private bool showTimeline = false;

    protected settingSelection timelineSelector = new settingSelection();
    private settingSelection animationSelector = new settingSelection();
    private settingSelection activableSelector = new settingSelection();

    /// <summary>
    /// Set in Start; the static Enable method reaches the component through it.
    /// </summary>
    protected static DirectionDesk script;

    public bool scrollActive = false;

    /// <summary>
    /// False while the chroma key is on: the first GreenScreen press turns it off and the next
    /// press restores it.
    /// </summary>
    private bool EnableGreenScreen = false;
    /// <summary>
    /// Chroma index saved when the green screen is turned off and restored when it is turned on
    /// again.
    /// </summary>
    private int currentChroma = 0;

    /// <summary>
    /// Name of the camera under the mouse, set by OnMouseOver in Update and drawn by ShowCameras;
    /// empty means no tooltip.
    /// </summary>
    private string toolTip = "";

    /// <summary>
    /// Handle of the running MoveTo coroutine so the stop button can end it.
    /// </summary>
    private Coroutine CameraMovement;

    /// <summary>
    /// Screen.width / 3840, set in Update when the GUI area changes; scales fixed spacings, e.g. 20
    /// * 0.5 = 10 px on a 1920 px wide screen.
    /// </summary>
    protected float resolutionFactor;

    /// ENABLE / DISABLE ///

    public static void Enable(bool mode)
    {
        // Switches the previews, both clones and this component together; script is assigned in
        // Start, so this needs Start to have run.
        foreach (Camera cam in CameraList) cam.enabled = mode;
        if (CurrentCamera != null) CurrentCamera.GetComponent<Camera>().enabled = mode;
        if (NextCamera != null) NextCamera.GetComponent<Camera>().enabled = mode;
        script.enabled = mode;
    }

    /// INITIALIZE ///

    protected void Start()
    {
        // Keeps a static reference for Enable.
        script = GetComponent<DirectionDesk>();
        // Init runs as a coroutine because it has to wait for the environment.
        StartCoroutine(Init());
    }

    private IEnumerator Init()
    {
        // Nothing is built until the main program reports the environment loaded, since cameras
        // come from the scene's view list.
        yield return new WaitUntil(() => IVE_Main.EnvironmentLoaded == true);

        // InitComponent only prepares state; InitFinalize then builds cameras and sets the
        // Inizialized flag.
        InitComponent();
        yield return StartCoroutine(InitFinalize());
    }

    protected void InitComponent()
    {
        // Tools and the Kinect colour map start off; the Interaction section has buttons to turn
        // them on.
        IVE_GestureGreenBox.Instance.toolSnap.gameObject.SetActive(false);
        KinectManager.Instance.computeColorMap = false;

        // movementTime is the camera move duration in seconds (0 to 60), fixedFrameRate mirrors
        // the forced render rate (20 to 120, default 30) and carouselActivateDelay is the delay
        // passed when activating a carousel item (0 to 3, default 0.5).
        movementTime = new settingSlider("movementTime") { MinValue = 0, MaxValue = 60, Accuracy = 1 };
        fixedFrameRate = new settingSlider("fixedFrameRate") { MinValue = 20, MaxValue = 120, Accuracy = 2, DefaultValue = 30 };
        carouselActivateDelay = new settingSlider("carouselActivateDelay") { MinValue = 0, MaxValue = 3, Accuracy = 2, DefaultValue = 1f / 2f };

        // FadeCamera fades the main camera through this component, so Camera.main needs one
        // attached.
        MainCameraFade = Camera.main.gameObject.GetComponent<FadeCamera>();

        DeskCamera = GetComponent<Camera>();
        // Depth starts at 2 and drops to 1 in InitFinalize, where the preview cameras use depth 2
        // and draw over the desk.
        DeskCamera.depth = 2;

        // Solid green and red textures for InteractionStatus; Apply uploads the pixel.
        greenBackground = new Texture2D(1, 1);
        greenBackground.SetPixel(0, 0, Color.green);
        greenBackground.Apply();
        redBBackground = new Texture2D(1, 1);
        redBBackground.SetPixel(0, 0, Color.red);
        redBBackground.Apply();

        // Selects the first view, then collapses all sections.
        IVE_Main.manager.SetView(0, true);
        UpdateScene();
    }

    protected IEnumerator InitFinalize()
    {
        // On the first run currentScene is still null, so UpdateCurrents takes the scene branch
        // and builds selectors and preview cameras before anything is drawn.
        yield return StartCoroutine(UpdateCurrents());
        // The component is off for one frame while the depth changes, so Update and OnGUI skip
        // that frame.
        enabled = false;


        yield return null;
        DeskCamera.depth = 1;
        enabled = true;

        // From here on OnGUI, Update and RefreshAllCameras do their work.
        Inizialized = true;

        yield return null;
        yield return new WaitForEndOfFrame();
        // RefreshAllCameras returns at once while Inizialized is false, so the refresh inside the
        // first UpdateCurrents did nothing; this call builds the current and next clones once the
        // frame has finished.
        yield return StartCoroutine(RefreshAllCameras());
        // Brings the hand in line with the tools and gesture state set above.
        HandCallback();
    }

    /// <summary>
    /// Picks the view after the current one as the next view, wrapping to 0: with 3 views and
    /// current view 2, 3 &gt;= 3 gives 0.
    /// </summary>
    private IEnumerator SetNextViewIndex()
    {
        int currentView = IVE_Main.manager.GetCurrentScene().currentView;
        // Both indices are set equal so SwitchCamera does not rebuild NextCamera; the
        // RefreshAllCameras call below rebuilds it instead.
        NextViewIndex = PreviousNextViewIndex = currentView + 1;
        if (NextViewIndex >= IVE_Main.manager.GetCurrentScene().viewList.Count)
            NextViewIndex = PreviousNextViewIndex = 0;

        yield return StartCoroutine(RefreshAllCameras());
    }

    /// CAMERAS ///

    private void Clear()
    {
        // Resets the next index and strip scroll, since the indices belong to the old view list.
        NextViewIndex = PreviousNextViewIndex = ViewScroll = 0;
        // DestroyImmediate removes the old objects at once, so CreateCameras in the same frame
        // does not find them by name.
        foreach (Camera cam in CameraList)
            DestroyImmediate(cam.gameObject);

        if (CurrentCamera != null)
            DestroyImmediate(CurrentCamera);
        if (NextCamera != null)
            DestroyImmediate(NextCamera);
        CameraList.Clear();
    }

    private void CreateCameras()
    {
        // A fresh list of objects named by view id, parented to the desk; the current view's
        // camera is later found by name, so when two views share an id the first one is found.
        CameraList = new List<Camera>();
        foreach (var view in IVE_Main.manager.GetCurrentScene().viewList)
        {
            GameObject g = new GameObject(view.id);
            g.transform.SetParent(transform);

            Camera camera = g.AddComponent<Camera>();
            // Depth 2 draws the previews over the desk camera, which sits at depth 1 after init.
            camera.depth = 2;
            // Full viewport for now; ShowCameras sets the real slot rect on the next GUI pass.
            camera.rect = new Rect(0f, 0f, 1f, 1f);
            // Copies the view's stored camera settings onto the preview.
            view.camera.ApplyTo(camera);

            CameraList.Add(camera);
        }
    }

    /// GUI ///

    protected void OnGUI()
    {
        // Nothing is drawn until cameras and selectors exist.
        if (Inizialized == false) return;

        // The desk is drawn in its camera's area, scrolled as a whole.
        GetlabelAndBox();
        GUILayout.BeginArea(GuiSize);
        deskScrollPosition = GUILayout.BeginScrollView(deskScrollPosition);
        ShowAll();
        GUILayout.EndScrollView();
        GUILayout.EndArea();
    }

    protected void GetlabelAndBox()
    {
        // Text colour comes from the TextHelpFontColor setting.
        label = new guiLayoutLabel() { Color = Engine.setting.getColorVal("TextHelpFontColor") };
        box = new guiLayoutBox();
        // Header boxes use the label's font size and white text.
        box.option.FontSize = label.FontSize;
        box.option.Color = Color.white;
    }

    /// <summary>
    /// The parameter showCarousel hides the field of the same name, so here it decides whether the
    /// carousel section is drawn at all; ShowCarousel itself reads the field for its expanded
    /// state.
    /// </summary>
    protected virtual void ShowAll(bool showCarousel = true, bool showNextCarousel = true)
    {
        ShowEnvironment(label);
        // While the file browser is open only the top row is drawn.
        if (FileBrowser.IsOpen) return;

        GUILayout.Space(sectionSpace);
        ShowInteraction();

        GUILayout.Space(sectionSpace);
        ShowScenes();

        // Views section labels are drawn white, then the previous colour is restored.
        Color color = label.Color;
        label.Color = Color.white;

        GUILayout.Space(sectionSpace);
        // Must run before SwitchCamera, which positions itself from the ShowCamerasY value
        // computed here.
        ShowCameras(label, box);

        label.Color = color;

        GUILayout.Space(sectionSpace);
        SwitchCamera(label);

        // The carousel section is hidden while a camera move still has time left.
        if (showCarousel && Engine.camera.MovementTimeLeft == 0f) ShowCarousel(label, box, showNextCarousel);
        ShowTimeline(label, box);

        ShowAnimation(label, box);

        ShowActivable(label, box);
    }

    /// <summary>
    /// Toggles the performer's chroma key: switching on restores the saved index and enables the
    /// ckag component, switching off saves the manager's index, sets index 0 and disables it.
    /// </summary>
    private void GreenScreen()
    {
        if (EnableGreenScreen == true)
        {
            IVE_Main.manager.SetChromaKey(currentChroma);
            // The performer always gets the manager's key after the change, so the two stay in
            // step.
            Performer.SetChromaKey(IVE_Main.manager.GetChromaKey());
            Performer.Play.ckag.enabled = true;
        }
        else
        {
            currentChroma = IVE_Main.manager.currentChroma;
            IVE_Main.manager.SetChromaKey(0);
            Performer.SetChromaKey(IVE_Main.manager.GetChromaKey());
            Performer.Play.ckag.enabled = false;
        }
        // Flipped last, so the flag describes what the next press will do.
        EnableGreenScreen = !EnableGreenScreen;
    }

    private void ShowEnvironment(guiLayoutLabel label)
    {
        GUILayout.BeginHorizontal();

        GUILayout.Space(offset.y);

        label.Text = " Quit ";
        if (Engine.gui.GuiLayoutButton(label)) Application.Quit();

        GUILayout.Space(10f);

        label.Text = " Open ";
        if (Engine.gui.GuiLayoutButton(label)) Open();

        GUILayout.Space(20f);

        // The full file path is tried first; when it is wider than the desk, only the file name
        // without extension is shown.
        label.Text = "Playing Environment: " + IVE_Main.manager.xmlFile;
        if (label.textSize.x > GuiSize.width) label.Text = "Playing Environment: " + Path.GetFileNameWithoutExtension(IVE_Main.manager.xmlFile);
        Engine.gui.GuiLayoutLabel(label);

        GUILayout.FlexibleSpace();

        label.Text = "FPS";
        // The slider shows the forced render rate and sets it only when moved, so a rate set elsewhere stays.
        fixedFrameRate.CurrentValue = IVE_Main.ForceRenderRate.Rate;
        float shownRate = fixedFrameRate.CurrentValue;
        // GuiLayoutSlider returns the slider value, and it only counts as a change when it differs
        // from the rate shown before drawing.
        if (Engine.gui.GuiLayoutSlider(label, fixedFrameRate, 200f) != shownRate) IVE_Main.ForceRenderRate.Rate = fixedFrameRate.CurrentValue;

        GUILayout.Space(20f);

        Color color = label.Color;
        // Green when the measured frame rate is within 1 of the forced rate: with rate 30, 29.5 is
        // green and 28.9 is red.
        label.Color = Mathf.Abs(IVE_Main.Stats.FPS - IVE_Main.ForceRenderRate.Rate) < 1 ? Color.green : Color.red;
        label.width = 0f;
        // Format "000.00" pads to three integer digits, e.g. 29.5 shows as 029.50.
        label.Text = $"Live FPS: {IVE_Main.Stats.FPS.ToString("000.00")}";
        Engine.gui.GuiLayoutLabel(label);
        label.Color = color;

        GUILayout.Space(20f);

        label.Text = "Reset";
        // Reset runs as a coroutine on this component.
        if (Engine.gui.GuiLayoutButton(label))
            StartCoroutine(IVE_Main.ForceRenderRate.Reset());

        GUILayout.Space(offset.y);
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Walks every scene, not only the current one, reloading images and book pages of 3D objects
    /// and carousel items.
    /// </summary>
    protected virtual void Reload()
    {
        foreach (IVE_Settings.Scene scene in IVE_Main.manager.GetScenes())
        {
            foreach (IVE_Settings.Item genericObject in scene.object3dList)
                ReloadImage(genericObject);
            foreach (IVE_Settings.Carousel carousel in scene.carouselList)
                foreach (IVE_Settings.Item item in carousel.itemList)
                    ReloadImage(item);
        }
    }

    /// <summary>
    /// Only IMAGE and BOOK items are reloaded; other types are skipped.
    /// </summary>
    private void ReloadImage(IVE_Settings.Item item)
    {
        if (item.type == IVE_Settings.ItemType.IMAGE)
            IVE_Main.IVE_Loader.ReloadImage(item);
        else if (item.type == IVE_Settings.ItemType.BOOK)
            IVE_Main.BookUtils.ReloadPages(item.go);
    }

    /// <summary>
    /// Draws one row of status squares with toggles for voice, tracking, gesture, Kinect view,
    /// swipe direction and tools.
    /// </summary>
    private void ShowInteraction()
    {
        box.Show(GuiSize.width, "Interaction", null, offset.x, offset.y);
        GUILayout.Space(10f);
        GUILayout.BeginHorizontal();
        GUILayout.Space(offset.y);

        label.width = 0f;

        label.Text = "Recognizing ";
        Engine.gui.GuiLayoutLabel(label);
        // Recognizing is green only with at least one microphone and a language status of exactly
        // "OK".
        InteractionStatus(Microphone.devices.Length > 0 && IVE_Main.PlayerGrammar.LanguagesStatus == "OK", RecognizingCallback);
        GUILayout.Space(20f * resolutionFactor);

        label.Text = "Voice Command ";
        Engine.gui.GuiLayoutLabel(label);
        InteractionStatus(IVE_Main.PlayerGrammar.Enabled, VoiceCallback);
        GUILayout.Space(20f * resolutionFactor);

        // The button text names the action, so it reads Disable while commands are enabled.
        label.Text = IVE_Main.PlayerGrammar.Enabled ? "Disable" : "Enable";
        if (Engine.gui.GuiLayoutButton(label))
        {
            IVE_Main.PlayerGrammar.Enabled = !IVE_Main.PlayerGrammar.Enabled;
        }
        GUILayout.FlexibleSpace();

        label.Text = "Tracking ";
        Engine.gui.GuiLayoutLabel(label);
        // Tracking is green only when the Kinect manager exists, is initialized and sees at least
        // one user.
        InteractionStatus(KinectManager.Instance && KinectManager.Instance.IsInitialized() && KinectManager.Instance.GetUsersCount() > 0, TrackingCallback);
        GUILayout.Space(20f * resolutionFactor);

        label.Text = "Gesture Command ";
        Engine.gui.GuiLayoutLabel(label);
        InteractionStatus(IVE_GestureGreenBox.Instance.Enabled, GestureCallback);
        GUILayout.Space(20f * resolutionFactor);

        label.Text = IVE_GestureGreenBox.Instance.Enabled ? "Disable" : "Enable";
        if (Engine.gui.GuiLayoutButton(label))
        {
            // The hand is switched together with gestures, then HandCallback turns it back off if
            // tools are inactive.
            IVE_GestureGreenBox.Instance.Enabled = !IVE_GestureGreenBox.Instance.Enabled;
            IVE_GestureGreenBox.Instance.Hand.Enabled = IVE_GestureGreenBox.Instance.Enabled;
            HandCallback();
        }
        GUILayout.Space(20f * resolutionFactor);

        label.Text = KinectManager.Instance.computeColorMap ? "Hide Kinect View" : "Show Kinect View";
        if (Engine.gui.GuiLayoutButton(label))
            KinectManager.Instance.computeColorMap = !KinectManager.Instance.computeColorMap;
        GUILayout.Space(20f * resolutionFactor);

        label.Text = "Flip Swipe Gesture";
        if (Engine.gui.GuiLayoutButton(label))
            IVE_GestureGreenBox.Instance.FlipSwipeLR = !IVE_GestureGreenBox.Instance.FlipSwipeLR;

        GUILayout.FlexibleSpace();

        label.Text = "Tools ";
        Engine.gui.GuiLayoutLabel(label);
        InteractionStatus(IVE_GestureGreenBox.Instance.toolSnap.gameObject.activeSelf, ToolsCallback);
        GUILayout.Space(20f * resolutionFactor);

        label.Text = IVE_GestureGreenBox.Instance.toolSnap.gameObject.activeSelf ? "Disable" : "Enable";
        if (Engine.gui.GuiLayoutButton(label))
        {
            // The tool action is set to ForeBack before tools are switched, in either direction.
            IVE_GestureGreenBox.Instance.SetAction(Tool.Action.ForeBack);
            IVE_GestureGreenBox.Instance.toolSnap.gameObject.SetActive(!IVE_GestureGreenBox.Instance.toolSnap.gameObject.activeSelf);
            HandCallback();
        }

        GUILayout.Space(offset.y);
        GUILayout.EndHorizontal();
        GUILayout.Space(10f);
    }

    /// <summary>
    /// Draws a square box of 40 * resolutionFactor px (20 px on a 1920 px screen) with a green or
    /// red background; its button invokes callback to report the status.
    /// </summary>
    private void InteractionStatus(bool mode, Action callback)
    {
        // The shared skin's box background is swapped for this one box and restored at the end, so
        // boxes drawn later keep their normal look.
        Texture2D previous = GUI.skin.box.normal.background;
        float buttonSize = 40f * resolutionFactor;
        GUI.skin.box.normal.background = mode ? greenBackground : redBBackground;
        GUILayout.BeginHorizontal("", "Box", GUILayout.Width(buttonSize), GUILayout.Height(buttonSize));
        if (GUILayout.Button("", GUILayout.Width(buttonSize), GUILayout.Height(buttonSize)))
            callback?.Invoke();
        GUILayout.EndHorizontal();
        GUI.skin.box.normal.background = previous;
    }
    /// <summary>
    /// Builds the message from the same test as the status square.
    /// </summary>
    private void RecognizingCallback()
    {
        string message;
        if (Microphone.devices.Length > 0 && IVE_Main.PlayerGrammar.LanguagesStatus == "OK")
            message = "Recognizing working";
        else
        {
            // Both problems can appear: a missing microphone and a bad language status give two
            // lines; with a microphone present but a bad status the message starts with a line
            // break.
            message = "";
            if (Microphone.devices.Length == 0)
                message = "Microphone not found";
            if (IVE_Main.PlayerGrammar.LanguagesStatus != "OK")
                message += Environment.NewLine + IVE_Main.PlayerGrammar.LanguagesStatus;
        }
        Engine.Message(message);
    }
    private void VoiceCallback()
    {
        Engine.Message(IVE_Main.PlayerGrammar.Enabled ? "Voice Command Enabled" : "Voice Command Disbled");
    }
    /// <summary>
    /// Reports the first failing tracker condition, in this order: no instance, sensor not open,
    /// sensor not available, not initialized, no users.
    /// </summary>
    private void TrackingCallback()
    {
        string message;
        if (KinectManager.Instance && KinectManager.Instance.IsInitialized() && KinectManager.Instance.GetUsersCount() > 0)
            message = "Tracking working";
        else
        {
            // The sensor is only known when the interface is a Kinect2Interface; otherwise it is
            // null and the open and available checks are skipped.
            var _sensor = (KinectManager.Instance.GetSensorData().sensorInterface as Kinect2Interface)?.kinectSensor;
            message = "";
            if (KinectManager.Instance == null)
                message = "No tracker instance";
            else if (_sensor != null && !_sensor.IsOpen)
                message = "Tracker not open";
            else if (_sensor != null && !_sensor.IsAvailable)
                message = "Tracker not available";
            else if (!KinectManager.Instance.IsInitialized())
                message = "Tracker not ready to use";
            else if (KinectManager.Instance.GetUsersCount() == 0)
                message = "User not found";
        }
        // If no condition matches, an empty message is sent.
        Engine.Message(message);
    }
    private void GestureCallback()
    {
        Engine.Message(IVE_GestureGreenBox.Instance.Enabled ? "Gesture Command Enabled" : "Gesture Command Disbled");
    }
    private void ToolsCallback()
    {
        Engine.Message(IVE_GestureGreenBox.Instance.toolSnap.gameObject.activeSelf ? "Tools Enabled" : "Tools Disbled");
    }
    /// <summary>
    /// The hand is off whenever tools are inactive and on when tools are active and gestures
    /// enabled; with tools active and gestures disabled it is left as it was.
    /// </summary>
    private void HandCallback()
    {
        if (IVE_GestureGreenBox.Instance.toolSnap.gameObject.activeSelf == false)
            IVE_GestureGreenBox.Instance.Hand.Enabled = false;
        else if (IVE_GestureGreenBox.Instance.Enabled == true)
            IVE_GestureGreenBox.Instance.Hand.Enabled = true;
    }

    private void ShowScenes()
    {
        box.Show(GuiSize.width, "Scenes", null, offset.x, offset.y);

        // The scroll view is one row high with a single scene and two rows when other scenes can
        // be chosen, each row being text height + 18 px.
        int elem = IVE_Main.manager.Scenes.Count > 1 ? 2 : 1;
        sceneScrollPosition = GUILayout.BeginScrollView(sceneScrollPosition, GUILayout.Width(GuiSize.width), GUILayout.Height(elem * (label.textSize.y + 18f)));
        GUILayout.BeginHorizontal();
        GUILayout.Space(offset.y);

        label.width = GuiSize.width;
        label.Text = "Scena corrente: " + IVE_Main.manager.GetCurrentScene().id;
        Engine.gui.GuiLayoutLabel(label);

        GUILayout.Space(10f);

        label.width = 0f;
        label.Text = " GreenScreen ";
        if (Engine.gui.GuiLayoutButton(label)) GreenScreen();

        GUILayout.Space(offset.y);
        GUILayout.EndHorizontal();

        if (IVE_Main.manager.Scenes.Count > 1)
        {
            GUILayout.BeginHorizontal();

            label.width = 0f;
            label.Text = "Seleziona un'altra scena:";
            GUILayout.Label(label.Text, label.style, GUILayout.Width(label.textSize.x + 4));
            GUILayout.Space(10f);

            foreach (IVE_Settings.Scene scene in IVE_Main.manager.Scenes)
            {
                // The current scene gets no button; every other scene does.
                if (scene.id != IVE_Main.manager.GetCurrentScene().id)
                {
                    label.width = 0f;
                    label.Text = scene.id;
                    if (Engine.gui.GuiLayoutButton(label))
                    {
                        // After SetScene, the next UpdateCurrents sees a new scene and rebuilds
                        // cameras and selectors; UpdateScene collapses the sections.
                        IVE_Main.manager.SetScene(scene.id);
                        UpdateScene();
                    }
                    GUILayout.Space(10f);
                }
            }

            GUILayout.EndHorizontal();
        }
        GUILayout.EndScrollView();

    }

    private void ShowCameras(guiLayoutLabel label, guiLayoutBox box)
    {
        label.width = 0f;
        box.Show(GuiSize.width, "Views", null, offset.x, offset.y);

        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();

        label.Text = " << ";
        // << moves the strip right one slot, but never past ViewScroll 0.
        if (Engine.gui.GuiLayoutButton(label) && ViewScroll < 0) ViewScroll += 1;

        GUILayout.FlexibleSpace();

        label.Text = " >> ";
        // >> moves the strip left one slot while more than slotViewNumber views lie from the
        // scroll position onwards.
        if (Engine.gui.GuiLayoutButton(label) && ViewScroll + IVE_Main.manager.GetCurrentScene().viewList.Count > slotViewNumber) ViewScroll -= 1;

        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        // GetLastRect is only valid on Repaint, so the rect from the last repaint is used for
        // other events.
        if (Event.current.type == EventType.Repaint) ViewsRect = GUILayoutUtility.GetLastRect();

        // Turns GUI pixels (top origin) into viewport y (bottom origin) by dividing by
        // Screen.height. With DeskCamera.rect (0,0,1,1), no scroll, gap 0.01, size 0.15 and the
        // button row ending at 200 of 1000 px: 1 - 0.01 - 0.15 - 0.2 = 0.64.
        ShowCamerasY = (deskScrollPosition.y / Screen.height) + DeskCamera.rect.height - DeskCamera.rect.y - CameraSpace.y - ShowCamerasSize.y - (ViewsRect.y + ViewsRect.height) / Screen.height;
        // The first slot starts ViewScroll slot widths (size plus gap) from the desk's left edge,
        // less the horizontal desk scroll.
        Vector2 pos = new Vector2(DeskCamera.rect.x + ViewScroll * (ShowCamerasSize.x + CameraSpace.x) - deskScrollPosition.x / Screen.width, ShowCamerasY);

        for (int i = 0; i < CameraList.Count; i++)
        {
            // Rounded to two decimals (0.3449 becomes 0.34); slots whose left edge falls outside 0
            // to 1 get an empty rect and show nothing.
            pos.x = Mathf.Round(pos.x * 100f) / 100f;
            if (pos.x >= 0 && pos.x <= 1)
            {
                // A slot that starts inside but runs past the edge is clipped by GetCameraRect.
                CameraList[i].rect = GetCameraRect(new Rect(pos, ShowCamerasSize));
                // Names are drawn only for slots starting at or right of the desk's left edge,
                // converted back into GUI area pixels.
                if (pos.x * Screen.width >= GuiSize.x)
                    GUI.Label(new Rect(CameraList[i].rect.x * Screen.width + deskScrollPosition.x - GuiSize.x, ViewsRect.y + label.textSize.y * 1.5f, ShowCamerasSize.x * Screen.width, 50f), CameraList[i].name, label.style);
            }
            else CameraList[i].rect = new Rect();
            pos.x += ShowCamerasSize.x + CameraSpace.x;
        }

        // Cameras draw outside the layout, so space equal to the strip plus two gaps is reserved
        // for it here.
        GUILayout.Space(Screen.height * (ShowCamerasSize.y + CameraSpace.y * 2f));

        // The tooltip sits above the mouse, centred by half the label width; mouse y is
        // bottom-origin, so it is flipped against the area height.
        if (toolTip.Length > 0) GUI.Label(new Rect(Input.mousePosition.x - GuiSize.x - label.textSize.x / 2, GuiSize.height - Input.mousePosition.y - label.textSize.y, ShowCamerasSize.x * Screen.width, 50f), toolTip, label.style);
    }

    /// <summary>
    /// Clips a viewport rect to DeskCamera.rect by shrinking width or height rather than moving it:
    /// with the desk at x 0.2, a rect at x 0.1 and width 0.15 becomes x 0.2 and width 0.05. The
    /// bottom is clipped at 0, not at the desk's y.
    /// </summary>
    private Rect GetCameraRect(Rect start)
    {
        if (start.x < DeskCamera.rect.x)
            start = new Rect(DeskCamera.rect.x, start.y, start.width - (DeskCamera.rect.x - start.x), start.height);
        if (start.xMax > DeskCamera.rect.xMax)
            start = new Rect(start.x, start.y, start.width - (start.xMax - DeskCamera.rect.xMax), start.height);
        if (start.y < 0)
            start = new Rect(start.x, 0f, start.width, start.height + start.y);
        if (start.yMax > DeskCamera.rect.yMax)
            start = new Rect(start.x, start.y, start.width, start.height - (start.yMax - DeskCamera.rect.yMax));
        return start;
    }

    private void SwitchCamera(guiLayoutLabel label)
    {
        // The control area sits between the two large previews: it starts 10 px right of the left
        // one, and its width leaves the same margin on the right.
        float xStart = Screen.width * SwitchCameraSize.x + 10f + deskScrollPosition.x;
        float yStart = Screen.height * (DeskCamera.rect.height - ShowCamerasY + CameraSpace.y) + deskScrollPosition.y;
        float width = GuiSize.width - 2 * xStart;
        // At least five rows of text high, so the five rows below always fit.
        float height = Mathf.Max(GuiSize.height * SwitchCameraSize.y, (label.textSize.y + 16f) * 5);
        GUILayout.BeginArea(new Rect(xStart, yStart, width, height));

        GUILayout.BeginHorizontal();
        label.Text = "Vista Corrente: " + IVE_Main.manager.GetCurrentView().id;
        Engine.gui.GuiLayoutLabel(label);

        GUILayout.FlexibleSpace();
        label.Text = $"Prossima Vista: {CameraList[NextViewIndex].gameObject.name}";
        Engine.gui.GuiLayoutLabel(label);
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        label.Text = $"Vai alla prossima vista in {movementTime.CurrentValue.ToString()} secondi";
        // Any carousel in gesture use is attached first, then the move to the next view starts and
        // its handle is kept for the stop button.
        if (Engine.gui.GuiLayoutButton(label))
        {
            if (IVE_Gesture.carousel != null) IVE_Gesture.carousel.Attach();
            IVE_Settings.View view = IVE_Main.manager.GetCurrentScene().viewList[NextViewIndex];
            CameraMovement = StartCoroutine(MoveTo(view));
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Space(50f * resolutionFactor);
        label.Text = "";
        movementTime.CurrentValue = Engine.gui.GuiLayoutSlider(label, movementTime, 4);
        GUILayout.Space(50f * resolutionFactor);
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        // Counts down while Engine.camera is moving; the carousel section reappears when it
        // reaches 0.
        label.Text = $"Tempo rimanente {Engine.camera.MovementTimeLeft.ToString("N2")}";
        Engine.gui.GuiLayoutLabel(label);
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        label.Text = $"Ferma Movimento Camera";
        if (Engine.gui.GuiLayoutButton(label))
        {
            // Stops both the engine's camera move and the coroutine that would call UpdateCurrents
            // after it.
            Engine.camera.StopMove();
            if (CameraMovement != null)
                StopCoroutine(CameraMovement);
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        GUILayout.EndArea();

        // Clone names equal view ids, so a name mismatch means the current view changed and the
        // left clone is rebuilt.
        if (CurrentCamera == null || CurrentCamera.name != IVE_Main.manager.GetCurrentView().id)
        {
            Camera cam = CameraList.Find(x => x.gameObject.name == IVE_Main.manager.GetCurrentView().id);
            RefreshCamera(cam, true);
        }
        // A click in OnMouseDown changes NextViewIndex; the right clone is rebuilt once and the
        // index recorded.
        if (NextCamera == null || NextViewIndex != PreviousNextViewIndex)
        {
            Camera cam = CameraList[NextViewIndex];
            RefreshCamera(cam, false);
            PreviousNextViewIndex = NextViewIndex;
        }
        // Reserves layout space for the control area, which was drawn in its own area.
        GUILayout.Space(height + GuiSize.height * CameraSpace.y);
    }

    /// <summary>
    /// Rebuilds the left (current) or right (next) large preview by cloning a strip camera; a null
    /// camera, e.g. no view with that id, leaves things as they are.
    /// </summary>
    private void RefreshCamera(Camera cam, bool current)
    {
        if (cam == null) return;

        // Both large previews sit one gap below the bottom of the strip.
        float rectY = ShowCamerasY - (SwitchCameraSize.y + CameraSpace.y);
        if (current)
        {
            // The old clone is destroyed first so only one exists per side.
            DestroyImmediate(CurrentCamera);
            CurrentCamera = Instantiate(cam.gameObject);
            // Only the current clone gets a fade component; FadeCamera fades it together with the
            // main camera.
            CurrentCameraFade = CurrentCamera.AddComponent<FadeCamera>();
            // Instantiate gives clones a "(Clone)" suffix; the view id is restored because
            // SwitchCamera compares the name with the current view's id.
            CurrentCamera.name = cam.gameObject.name;
            CurrentCamera.GetComponent<Camera>().rect = GetCameraRect(new Rect(DeskCamera.rect.x - deskScrollPosition.x / Screen.width,
                                                                               rectY,
                                                                               SwitchCameraSize.x,
                                                                               SwitchCameraSize.y));
        }
        else
        {
            DestroyImmediate(NextCamera);
            NextCamera = Instantiate(cam.gameObject);
            NextCamera.name = cam.gameObject.name;
            // The next preview is pinned to the right edge of the screen at 1 - width, less
            // horizontal scroll.
            NextCamera.GetComponent<Camera>().rect = GetCameraRect(new Rect(1f - SwitchCameraSize.x - deskScrollPosition.x / Screen.width,
                                                                            rectY,
                                                                            SwitchCameraSize.x,
                                                                            SwitchCameraSize.y));
        }
    }

    /// <summary>
    /// Rebuilds both large previews one frame later, after a GUI pass has updated ShowCamerasY and
    /// the scroll values; does nothing before init.
    /// </summary>
    private IEnumerator RefreshAllCameras()
    {
        if (Inizialized == false) yield break;
        yield return null;

        Camera cam = CameraList.Find(x => x.gameObject.name == IVE_Main.manager.GetCurrentView().id);
        RefreshCamera(cam, true);
        cam = CameraList[NextViewIndex];
        RefreshCamera(cam, false);
    }

    /// CAROUSEL ///

    private void ShowCarousel(guiLayoutLabel label, guiLayoutBox box, bool showNextCarousel = true)
    {
        // Nothing is drawn when there is no carousel, the wheel has no chosen object, or that
        // object has no IVE_Item.
        if (currentCarousel == null) return;

        InfiniteWheel.IVE_InfiniteWheelScroll scroll = currentCarousel.WheelCarousel.Scroll;
        GameObject current = scroll.GetChoosenObject();
        if (current == null) return;
        var iveItem = current.GetComponent<IVE_Item>();
        if (iveItem == null) return;

        GUILayout.Space(sectionSpace);
        // Collapsed: only the header with a Show button, whose press result expands the section.
        if (!showCarousel)
        {
            label.Text = " Show ";
            showCarousel = box.Show(GuiSize.width, $"Carousel {currentCarousel.id}", label, offset.x, offset.y);
            return;
        }

        label.Text = " Hide ";
        // Expanded: pressing Hide collapses it from the next pass on.
        showCarousel = !box.Show(GuiSize.width, $"Carousel {currentCarousel.id}", label, offset.x, offset.y);

        if (scroll.detached == false)
        {
            // Next Carousel is offered only while the item is in the wheel and the current view
            // has more than one carousel.
            if (showNextCarousel && currentView.carousels.Count > 1)
            {
                label.width = 0f;
                label.Text = "Next Carousel";
                if (Engine.gui.GuiLayoutButton(label))
                    currentScene.NextCarousel(true);
                GUILayout.Space(10f);
            }
        }

        float space = 10f;
        GUILayout.BeginHorizontal();
        GUILayout.Space(offset.y);

        // A detached item can be sent back, an attached one brought forward; both are done by
        // clicking the item's object.
        string dir = scroll.detached ? " Background" : " Foreground";
        label.Text = "Move Item " + GetItemType(iveItem.Item) + dir;
        if (Engine.gui.GuiLayoutButton(label)) IVE_Main.Click(iveItem.gameObject);
        GUILayout.Space(space);

        // Page buttons appear only for a detached book that has an AutoFlip.
        if (scroll.detached && iveItem.Item.type == IVE_Settings.ItemType.BOOK)
        {
            AutoFlip book = IVE_Main.BookUtils.GetAutoFlip(iveItem.Item.go);
            if (book != null)
            {
                label.Text = "Go to Previuos Page";
                if (Engine.gui.GuiLayoutButton(label)) book.FlipLeftPage();

                label.Text = "Go to Next Page";
                if (Engine.gui.GuiLayoutButton(label)) book.FlipRightPage();
            }
        }

        GUILayout.Space(offset.y);
        GUILayout.EndHorizontal();


        // Fixed width of the label column, shared by the Scroll to and Activate rows so they line
        // up.
        float width = label.style.CalcSize(new GUIContent("Scroll to Item:    ")).x;
        if (scroll.detached == false)
        {
            GUILayout.Space(space);
            GUILayout.BeginHorizontal();
            GUILayout.Space(offset.y);

            // Neighbours wrap around the wheel: with 4 items, index 0 has right item 1 and left
            // item 3, and index 3 has right item 0.
            int index = scroll.GetSelectedIndex();

            IVE_Settings.Item rightItem, leftItem;
            int lstIndex = scroll.wheelController.items.Count - 1;
            if (index < lstIndex)
                rightItem = scroll.wheelController.items[index + 1].GetComponent<IVE_Item>().Item;
            else
                rightItem = scroll.wheelController.items[0].GetComponent<IVE_Item>().Item;
            if (index > 0)
                leftItem = scroll.wheelController.items[index - 1].GetComponent<IVE_Item>().Item;
            else
                leftItem = scroll.wheelController.items[lstIndex].GetComponent<IVE_Item>().Item;


            // MoveRight brings the left neighbour to the centre, so its button names leftItem, and
            // MoveLeft names rightItem.
            label.Text = "Scroll Right to Item " + GetItemType(leftItem);
            if (Engine.gui.GuiLayoutButton(label)) scroll.MoveRight(1);

            label.Text = "Scroll Left to Item " + GetItemType(rightItem);
            if (Engine.gui.GuiLayoutButton(label)) scroll.MoveLeft(1);

            GUILayout.Space(space);
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Space(offset.y);

            label.Text = "Scroll to Item: ";
            label.width = width;
            Engine.gui.GuiLayoutLabel(label);
            GUILayout.Space(10f);

            // The item list scrolls horizontally in the width left beside the label column.
            carouselScrollPosition = GUILayout.BeginScrollView(carouselScrollPosition, GUILayout.Width(GuiSize.width - label.width - 10f), GUILayout.Height(label.textSize.y + 24f));
            GUILayout.BeginHorizontal();

            label.width = 0f;
            foreach (IVE_Settings.Item ItemInfo in currentCarousel.itemList)
            {
                label.Text = GetItemType(ItemInfo);
                if (Engine.gui.GuiLayoutButton(label))
                    scroll.MoveToObject(ItemInfo.id);
                GUILayout.Space(10f);
            }

            GUILayout.EndHorizontal();
            GUILayout.EndScrollView();

            GUILayout.EndHorizontal();
        }

        GUILayout.BeginHorizontal();
        GUILayout.Space(offset.y);

        label.Text = "Activate Item: ";
        label.width = width;
        Engine.gui.GuiLayoutLabel(label);
        GUILayout.Space(10);

        carouselActivatePosition = GUILayout.BeginScrollView(carouselActivatePosition, GUILayout.Width(GuiSize.width - label.width - 10f), GUILayout.Height(label.textSize.y + 24f));
        GUILayout.BeginHorizontal();

        label.width = 0f;
        foreach (IVE_Settings.Item item in currentCarousel.itemList)
        {
            label.Text = GetItemType(item);
            if (Engine.gui.GuiLayoutButton(label))
                StartCoroutine(IVE_Main.PlayerGrammar.RecognizerEnable(item.id, carouselActivateDelay.CurrentValue, false));
            GUILayout.Space(10f);
        }

        GUILayout.EndHorizontal();
        GUILayout.EndScrollView();

        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Space(offset.y);

        label.Text = "Activate Item Delay: ";
        // The delay slider drives the delay used by the activate buttons above.
        carouselActivateDelay.CurrentValue = Engine.gui.GuiLayoutSlider(label, carouselActivateDelay, 400f);

        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        GUILayout.Space(space);
    }

    private void ShowAnimation(guiLayoutLabel label, guiLayoutBox box)
    {
        // The section is hidden when the current scene has no animators.
        List<IVE_AnimatorManager> animators = IVE_Main.manager.GetCurrentScene().animationList;
        if (animators.Count == 0) return;

        GUILayout.Space(sectionSpace);
        if (!showAnimation)
        {
            label.Text = " Show ";
            showAnimation = box.Show(GuiSize.width, "Animazioni", label, offset.x, offset.y);
            return;
        }

        label.Text = " Hide ";
        showAnimation = !box.Show(GuiSize.width, "Animazioni", label, offset.x, offset.y);

        GUILayout.BeginHorizontal();
        GUILayout.Space(offset.y);

        label.width = 0f;
        label.Text = "Select Animation  ";
        Engine.gui.GuiLayoutSelection(label, animationSelector, true);
        GUILayout.Space(10f);

        // The selector holds names; the first animator with the chosen name is used.
        IVE_AnimatorManager animator = animators.Find(x => x.name == animationSelector.CurrentValue);
        if (animator != null)
        {
            label.width = 0f;
            label.Text = $"{AnimationPlayMode.FORWARD.ToString()}";
            if (Engine.gui.GuiLayoutButton(label)) animator.PlayAnimation(AnimationPlayMode.FORWARD);
            GUILayout.Space(10f);

            label.Text = $"{AnimationPlayMode.BACKWARD.ToString()}";
            if (Engine.gui.GuiLayoutButton(label)) animator.PlayAnimation(AnimationPlayMode.BACKWARD);
            GUILayout.Space(10f);

            label.Text = $"{AnimationPlayMode.CHANGE.ToString()}";
            if (Engine.gui.GuiLayoutButton(label)) animator.PlayAnimation(AnimationPlayMode.CHANGE);
            GUILayout.Space(10f);

            label.Text = $"{AnimationPlayMode.STOP.ToString()}";
            if (Engine.gui.GuiLayoutButton(label)) animator.PlayAnimation(AnimationPlayMode.STOP);
            GUILayout.Space(10f);

            label.Text = "RESET";
            if (Engine.gui.GuiLayoutButton(label)) animator.Reset();
        }

        GUILayout.Space(offset.y);
        GUILayout.EndHorizontal();

        // When the dropdown is open, space for its list is reserved so it does not cover the next
        // section.
        SelectorSpace(animationSelector);
    }

    private void ShowActivable(guiLayoutLabel label, guiLayoutBox box)
    {
        List<IVE_Activate> activables = IVE_Main.manager.GetCurrentScene().activableList;
        if (activables.Count == 0) return;

        GUILayout.Space(sectionSpace);
        if (!showActivable)
        {
            label.Text = " Show ";
            showActivable = box.Show(GuiSize.width, "Abilita/Disabilita", label, offset.x, offset.y);
            return;
        }

        label.Text = " Hide ";
        showActivable = !box.Show(GuiSize.width, "Abilita/Disabilita", label, offset.x, offset.y);

        GUILayout.BeginHorizontal();
        GUILayout.Space(offset.y);

        label.width = 0f;
        label.Text = "Select Activable Object  ";
        Engine.gui.GuiLayoutSelection(label, activableSelector, true);
        GUILayout.Space(10f);

        // Activables are matched by their object's name, first match winning.
        IVE_Activate activable = activables.Find(x => x.g.name == activableSelector.CurrentValue);
        if (activable != null)
        {
            label.width = 0f;
            label.Text = "SHOW";
            if (Engine.gui.GuiLayoutButton(label)) activable.Activate(true);
            GUILayout.Space(10f);

            label.Text = "HIDE";
            if (Engine.gui.GuiLayoutButton(label)) activable.Activate(false);
            GUILayout.Space(10f);

            label.Text = "SWITCH";
            if (Engine.gui.GuiLayoutButton(label)) activable.Switch();
            GUILayout.Space(10f);

            label.Text = "RESET";
            if (Engine.gui.GuiLayoutButton(label)) activable.Reset();
        }

        GUILayout.Space(offset.y);
        GUILayout.EndHorizontal();

        SelectorSpace(activableSelector);
    }

    private void ShowTimeline(guiLayoutLabel label, guiLayoutBox box)
    {
        // The section is hidden when the current scene has no timelines.
        List<IVE_Settings.Timeline> timelines = IVE_Main.manager.GetCurrentScene().Timelines;
        if (timelines.Count == 0) return;

        GUILayout.Space(sectionSpace);
        if (!showTimeline)
        {
            label.Text = " Show ";
            showTimeline = box.Show(GuiSize.width, "Catena di Eventi", label, offset.x, offset.y);
            return;
        }

        label.Text = " Hide ";
        showTimeline = !box.Show(GuiSize.width, "Catena di Eventi", label, offset.x, offset.y);

        GUILayout.BeginHorizontal();
        GUILayout.Space(offset.y);

        label.width = 0f;
        label.Text = "Select Events Chain  ";
        // The index before the selector is drawn, to detect a new choice in this pass.
        int previousTimeline = timelineSelector.CurrentIndex;
        Engine.gui.GuiLayoutSelection(label, timelineSelector, true);
        GUILayout.Space(10f);

        IVE_Settings.Timeline current = timelines.Find(x => x.id == timelineSelector.CurrentValue);
        // The previously chosen timeline is looked up by the list text at the old index.
        IVE_Settings.Timeline previous = timelines.Find(x => x.id == timelineSelector.comboBoxControl.listContent[previousTimeline].text);
        // On a new choice the old timeline is stopped first, then the new one.
        if (previousTimeline != timelineSelector.CurrentIndex)
            StartCoroutine(OnTimelineSelected(previous, current));

        if (current != null)
        {
            label.width = 0f;
            label.Text = "PLAY";
            // Play and Stop run as coroutines on this component.
            if (Engine.gui.GuiLayoutButton(label)) StartCoroutine(IVE_Timeline.Instance.Play(current));
            GUILayout.Space(10f);

            label.Text = "STOP";
            if (Engine.gui.GuiLayoutButton(label)) StartCoroutine(IVE_Timeline.Instance.Stop_Coroutine(current, true));
        }

        GUILayout.Space(offset.y);
        GUILayout.EndHorizontal();

        SelectorSpace(timelineSelector);
    }

    /// <summary>
    /// Stops previous and current timelines in sequence; the bool passed differs between the two
    /// calls (false, then true).
    /// </summary>
    private IEnumerator OnTimelineSelected(IVE_Settings.Timeline previous, IVE_Settings.Timeline current)
    {
        yield return StartCoroutine(IVE_Timeline.Instance.Stop_Coroutine(previous, false));
        yield return StartCoroutine(IVE_Timeline.Instance.Stop_Coroutine(current, true));
    }

    /// <summary>
    /// Reserves the open dropdown's list height, else the usual section gap.
    /// </summary>
    private void SelectorSpace(settingSelection s)
    {
        if (s.comboBoxControl.isOpened())
            GUILayout.Space(s.comboBoxControl.getListHeight());
        else
            GUILayout.Space(sectionSpace);
    }

    private void UpdateScene()
    {
        // Collapses every section, so a new scene starts with closed panels.
        showCarousel = showAnimation = showActivable = showTimeline = false;
    }

    /// UTILITY ///

    private string GetItemType(IVE_Settings.Item item)
    {
        // Items are labelled by their id.
        return item.id;
    }

    /// FILE BROWSER ///

    public void Open()
    {
        // Opens only one dialog at a time, limited to .xml files; OnSuccess gets the chosen path.
        if (!FileBrowser.IsOpen)
        {
            FileBrowser.SetFilters(false, ".xml");
            FileBrowser.ShowLoadDialog(OnSuccess, OnCancel, false, null, "Open a IVE file", "Select");
        }
    }

    private void OnSuccess(string path)
    {
        if (path != null)
        {
            // Loads the new file, then reruns Init, which waits for the environment and rebuilds
            // sliders and textures; Inizialized stays true, so Update and OnGUI keep running
            // meanwhile.
            IVE_Main.LoadXml(path);
            StartCoroutine(Init());
        }
    }

    /// <summary>
    /// Cancelling leaves the current environment as it is.
    /// </summary>
    private void OnCancel()
    {

    }

    /// MOUSE AND UPDATE ///

    protected void Update()
    {
        // Nothing runs before init.
        if (Inizialized == false) return;

        // Started every frame; a detected change is applied at end of frame, so the next frame's
        // comparison already sees the new value and rebuilds only once.
        StartCoroutine(UpdateCurrents());

        Rect destSize = new Rect(GuiSize);
        // Viewport y counts from the bottom and GUI y from the top, so the top edge is
        // Screen.height * (1 - height - y): rect (0.5, 0, 0.5, 1) on 1920x1080 gives (960, 0, 960,
        // 1080).
        GuiSize = new Rect(Screen.width * DeskCamera.rect.x,
                            Screen.height * (1f - DeskCamera.rect.height - DeskCamera.rect.y),
                            Screen.width * DeskCamera.rect.width,
                            Screen.height * DeskCamera.rect.height);
        // Sizes are recomputed only when the area changes, scaled by the smaller side of the desk
        // viewport: a rect 0.5 wide and 1 high gives previews of 0.075 of the screen.
        if (destSize.Equals(GuiSize) == false)
        {
            resolutionFactor = Screen.width / 3840f;
            ShowCamerasSize = new Vector2(0.15f, 0.15f) * Mathf.Min(DeskCamera.rect.width, DeskCamera.rect.height);
            SwitchCameraSize = new Vector2(0.25f, 0.25f) * Mathf.Min(DeskCamera.rect.width, DeskCamera.rect.height);
            CameraSpace = new Vector2(0.02f * DeskCamera.rect.width, 0.01f * DeskCamera.rect.height);
            StartCoroutine(RefreshAllCameras());
        }

        if (CurrentCamera)
        {
            // The current preview copies the main camera's position and rotation, so it shows the
            // live view.
            CurrentCamera.transform.position = Camera.main.transform.position;
            CurrentCamera.transform.rotation = Camera.main.transform.rotation;
        }

        // Hover sets the tooltip each frame; a left click may pick the next view.
        OnMouseOver();
        if (Input.GetMouseButtonDown(0))
            OnMouseDown();

        Vector3 point = DeskCamera.ScreenToViewportPoint(Input.mousePosition);
        // The system cursor is shown only over the desk viewport.
        if (point.x >= 0 && point.x <= 1 && point.y >= 0 && point.y <= 1)
            Cursor.visible = true;
        else
            Cursor.visible = false;
    }

    /// <summary>
    /// Applies at most one kind of change per run, in priority order: scene, then view, then
    /// carousel; the scene and view branches stop after updating.
    /// </summary>
    private IEnumerator UpdateCurrents()
    {
        if (currentScene != IVE_Main.manager.GetCurrentScene())
        {
            // Waits for end of frame so the rebuild happens after the current frame has rendered.
            yield return new WaitForEndOfFrame();
            currentScene = IVE_Main.manager.GetCurrentScene();
            currentView = IVE_Main.manager.GetCurrentView();
            currentCarousel = IVE_Main.manager.GetCurrentCarousel();

            // Each selector is refilled from the new scene with the first entry chosen, or emptied
            // when the scene has none.
            if (currentScene.Timelines.Count > 0)
            {
                List<string> lstTimelines = new List<string>();
                foreach (IVE_Settings.Timeline timeline in currentScene.Timelines) lstTimelines.Add(timeline.id);
                timelineSelector.Init(lstTimelines, lstTimelines[0]);
            }
            else timelineSelector.Init();

            if (currentScene.animationList.Count > 0)
            {
                List<string> lstAnimators = new List<string>();
                foreach (IVE_AnimatorManager animator in currentScene.animationList) lstAnimators.Add(animator.name);
                animationSelector.Init(lstAnimators, lstAnimators[0]);
            }
            else animationSelector.Init();

            if (currentScene.activableList.Count > 0)
            {
                List<string> lstActivable = new List<string>();
                foreach (IVE_Activate activable in currentScene.activableList) lstActivable.Add(activable.g.name);
                activableSelector.Init(lstActivable, lstActivable[0]);
            }
            else activableSelector.Init();

            // Old previews are destroyed before new ones are created for the new view list.
            Clear();
            CreateCameras();
            yield return StartCoroutine(SetNextViewIndex());
            yield break;
        }
        // A new view keeps the cameras and only moves the next index.
        if (currentView != IVE_Main.manager.GetCurrentView())
        {
            yield return new WaitForEndOfFrame();
            currentView = IVE_Main.manager.GetCurrentView();
            currentCarousel = IVE_Main.manager.GetCurrentCarousel();
            yield return StartCoroutine(SetNextViewIndex());
            yield break;
        }
        if (currentCarousel != IVE_Main.manager.GetCurrentCarousel())
        {
            yield return new WaitForEndOfFrame();
            var carousel = IVE_Main.manager.GetCurrentCarousel();

            if (carousel != null)
            {
                // A carousel that belongs to the current view is adopted; otherwise the scene is
                // set back to the cached carousel, or to "" when none was cached. A null carousel
                // is ignored.
                if (currentView.carousels.Contains(carousel.id))
                    currentCarousel = carousel;
                else if (currentCarousel == null)
                    currentScene.SetCarousel("", true);
                else
                    currentScene.SetCarousel(currentCarousel.id, true);
            }
        }
        // The label exists only after the first OnGUI.
        if (label == null) yield break;
        // When the label's font size differs from the TextHelpFontSize setting, both large
        // previews are rebuilt after the frame, since text height moves the layout.
        if (label.FontSize != Engine.setting.getIntVal("TextHelpFontSize"))
        {
            yield return new WaitForEndOfFrame();
            yield return StartCoroutine(RefreshAllCameras());
        }
    }

    private void OnMouseDown()
    {
        // Mouse position as a screen fraction with bottom origin, the same space as Camera.rect.
        Vector3 point = new Vector3(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height);
        for (int i = 0; i < CameraList.Count; i++)
        {
            // The first preview hit wins; hidden slots have empty rects, so they are never hit.
            if (CameraList[i].rect.Contains(point))
            {
                // Clicking the current view's preview leaves the next view unchanged.
                if (IVE_Main.manager.GetCurrentScene().currentView == i)
                    break;

                NextViewIndex = i;
                break;
            }
        }
    }

    /// <summary>
    /// Checks strip previews first, then the current clone, then the next clone, and shows the
    /// first name found.
    /// </summary>
    private void OnMouseOver()
    {
        Vector3 point = new Vector3(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height);

        toolTip = "";

        for (int i = 0; i < CameraList.Count; i++)
        {
            if (CameraList[i].rect.Contains(point))
            {
                toolTip = CameraList[i].name;
                return;
            }
        }

        if (CurrentCamera != null)
            if (CurrentCamera.GetComponent<Camera>().rect.Contains(point))
            {
                toolTip = CurrentCamera.name;
                return;
            }
        if (NextCamera != null)
            if (NextCamera.GetComponent<Camera>().rect.Contains(point))
                toolTip = NextCamera.name;
    }

    /// MOVEMENT ///

    private IEnumerator MoveTo(IVE_Settings.View view)
    {
        // Moves the camera from the cached view to the target over the slider's seconds, then
        // syncs the cached scene, view and carousel.
        yield return StartCoroutine(IVE_Timeline.Instance.CameraMove(currentView, view, movementTime.CurrentValue, 0f, true));
        yield return StartCoroutine(UpdateCurrents());
    }

    /// <summary>
    /// Splits duration into 45% fade-out and 55% fade-in: 2 seconds give 0.9 s out and 1.1 s in.
    /// Needs a current clone, since only it carries CurrentCameraFade.
    /// </summary>
    public IEnumerator FadeCamera(float duration)
    {
        float slot = 0.45f;

        MainCameraFade.FadeOut(duration * slot);
        CurrentCameraFade.FadeOut(duration * slot);
        yield return new WaitForSeconds(duration * slot);

        // The view switches to NextViewIndex while the screen is faded out.
        IVE_Main.manager.SetView(NextViewIndex, true);
        yield return null;
        // The sync starts one frame after the switch and is not awaited, so the fade-in begins at
        // once.
        StartCoroutine(UpdateCurrents());

        MainCameraFade.FadeIn(duration * (1f - slot));
        CurrentCameraFade.FadeIn(duration * (1f - slot));
    }
}
