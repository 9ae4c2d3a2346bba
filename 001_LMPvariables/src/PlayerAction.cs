/*
 * Drives a player control window. It waits for IVE_Main to finish initializing, then wires the
 * PlayerController's UI events to scene switching, chart fading, chart title saving, camera
 * transitions between views and timeline or spline playback. It also keeps one preview camera per
 * view of the current scene. The cached scene, view and carousel are compared by reference with
 * IVE_Main.manager's current values, and UpdateCurrents rebuilds cameras and tabs when they
 * differ. The controller and UI camera are assigned only in Start, so Display and Enable need
 * Start to have run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using System.Xml.Linq;
using System;

public class PlayerAction : MonoBehaviour
{
    Camera UI_Camera;
    public List<Camera> CameraList { get; protected set; } = new List<Camera>();

    /// <summary>
    /// Replaced in Start by a camera component on a child GameObject named NextCameraView, which
    /// renders to display index 3.
    /// </summary>
    public Camera NextCameraView { get; protected set; } = new Camera();

    /// <summary>
    /// Holds this same component, as fetched in Start; Enable toggles it, which also turns Update
    /// on or off.
    /// </summary>
    protected PlayerAction script;
    private PlayerController controller;

    /// <summary>
    /// These three are reference snapshots of the manager's current state; a mismatch with the
    /// manager is what triggers resynchronisation.
    /// </summary>
    private IVE_Settings.Scene currentScene;
    private IVE_Settings.View currentView;
    private IVE_Settings.Carousel currentCarousel;

    private static PlayerAction _instance;
    public static PlayerAction Instance { get { return _instance; } }

    /// <summary>
    /// Keeps the first instance; any later duplicate destroys its whole GameObject, not just this
    /// component.
    /// </summary>
    private void Awake()
    {
        if(_instance != null && _instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        _instance = this;
    }

    public int Display { 
        get { return UI_Camera.targetDisplay; }
        // Moves the UI camera and the UI document's panel to the same display together, so the
        // rendered window and its input stay on one screen.
        set { 
            UI_Camera.targetDisplay = value;
            controller.Document.panelSettings.targetDisplay = value;
        }
    }

    public bool Started { get; protected set; }

    /// <summary>
    /// Runs as a coroutine so the window stays hidden until IVE_Main is ready. Init runs before any
    /// handler is subscribed, so the first sync cannot be re-entered by UI events. Started becomes
    /// true only at the end, which gates Update.
    /// </summary>
    IEnumerator Start()
    {
        script = GetComponent<PlayerAction>();
        UIManager.HideWindow<PlayerController>();

        yield return new WaitUntil(()=> IVE_Main.Initialized);

        Engine.keyboard.KeyboardEnabled = Engine.keyboard.MouseEnabled = true;
        IVE_GestureGreenBox.Instance.toolSnap.gameObject.SetActive(false);
        KinectManager.Instance.computeColorMap = false;


        UI_Camera = GetComponent<Camera>();

        // The child camera starts with default settings; CreateCameras later copies the main
        // camera's settings into it.
        GameObject nextCameraView = new GameObject("NextCameraView");
        nextCameraView.transform.SetParent(transform);
        NextCameraView = nextCameraView.AddComponent<Camera>();
        NextCameraView.targetDisplay = 3;

        controller = UIManager.GetWindowController<PlayerController>();

        controller.CreateCurrentView();

        Init();

        // Handlers start coroutines because scene switching waits a frame and fading waits for the
        // effect to finish.
        controller.OnSceneChanged += delegate (string scene)
        {
            StartCoroutine(OnSceneChanged(scene));
        };
        controller.OnObjectToDisplayDrop += delegate (string value)
        {
            StartCoroutine(OnShowGraph(value));
        };

        controller.OnShowTitleBtn += delegate () {
            BelneTec.ChartData chdata = IVE_MainChart.ChartDataManager.GetChartData();
            if (chdata != null) {
                chdata.Option.Text3d = controller.ShowTitleField.value;
                IVE_MainChart.ChartDataManager.UpdateTextController();
            }
        };

        // Replaces the scene's first "chart" element with one generated from the current options.
        // It is placed right after "environment" if present, otherwise as the first child, and
        // then the manager saves.
        controller.OnSaveTitleBtn += delegate () {
            BelneTec.ChartData chData = IVE_MainChart.ChartDataManager.GetChartData();
            if (chData != null) {
                chData.Option.Text3d = controller.ShowTitleField.value;
                var elem = IVE_Main.manager.GetCurrentSceneElement();
                var chartElem = elem.Element("chart");
                if (chartElem != null)
                    chartElem.Remove();
                var envElem = elem.Element("environment");
                if (envElem != null)
                    envElem.AddAfterSelf(chData.Option.GetElement());
                else
                    elem.AddFirst(chData.Option.GetElement());

                IVE_Main.manager.Save();
            }
        };

        controller.OnGoNextButton += OnNextView;

        controller.OnStopCameraButton += StopMoveTo;

        controller.ToolbarController.OnPlayButton += OnPlayTimelineSpline;
        controller.ToolbarController.OnStopButton += delegate (ClickEvent evt) {
            StartCoroutine(OnStopTimelineSpline());
        };
        controller.ToolbarController.OnPlaySlider += OnPlaySliderTimelineSpline;

        UIManager.ShowWindow<PlayerController>(false);
        Display = 0;
        Started = true;
    }

    IVE_Settings.Timeline currentTimeline;
    IVE_Settings.Spline currentSpline;

    /// <summary>
    /// Looks up the timeline and spline by the dropdown ids; Find yields null when no id matches,
    /// so either may be null.
    /// </summary>
    void SetCurrentTimelineSpline()
    {
        currentTimeline = null;
        currentSpline = null;

        currentTimeline = currentScene.Timelines.Find(x => x.id == controller.SelectTimelineDrop.value);
        currentSpline = currentScene.Splines.Find(x => x.id == controller.SelectSplineDrop.value);
    }

    /// <summary>
    /// The timeline takes absolute time, but the spline takes a fraction of its length: slider 5
    /// with spline time 10 gives position 0.5.
    /// </summary>
    void OnPlaySliderTimelineSpline(ChangeEvent<float> evt)
    {
        SetCurrentTimelineSpline();

        if (currentTimeline != null)
            IVE_Timeline.Instance.Timeline(currentTimeline, evt.newValue);

        if (currentSpline != null)
            currentSpline.Position(evt.newValue / currentSpline.time);

    }

    /// <summary>
    /// A matching timeline wins; the spline plays only when no timeline matches. Each start pairs
    /// engine playback with a coroutine that mirrors progress onto the slider.
    /// </summary>
    void OnPlayTimelineSpline(ClickEvent a)
    {
        SetCurrentTimelineSpline();
        if (currentTimeline != null)
        {
            StartCoroutine(IVE_Timeline.Instance.Play(currentTimeline));
            StartCoroutine(PlayTimeline());
        }
        else if (currentSpline != null)
        {
            StartCoroutine(IVE_Timeline.Instance.PlaySpline(currentSpline, currentSpline.time));
            StartCoroutine(PlaySpline());
        }
    }

    /// <summary>
    /// Clears the playing flags first so the slider-follow coroutines leave their loops. It then
    /// waits two frames before rewinding the timeline to time 0 and zeroing the slider.
    /// </summary>
    IEnumerator OnStopTimelineSpline()
    {
        if (currentTimeline != null)
        {
            currentTimeline.playing = false;
            yield return StartCoroutine(IVE_Timeline.Instance.Stop_Coroutine(currentTimeline,true));
        }

        if (currentSpline != null)
        {
            currentSpline.playing = false;
            currentSpline.Position(0);
        }

        yield return null;
        yield return null;

        if (currentTimeline != null)
            IVE_Timeline.Instance.Timeline(currentTimeline, 0); ;

        controller.ToolbarController.UpdateSlider(0);
    }
    IEnumerator PlayTimeline()
    {
        // Waits for Play to raise the flag, because the loop below would otherwise exit at once.
        yield return new WaitUntil(()=> currentTimeline.playing);
        while (currentTimeline.playing)
        {
            controller.ToolbarController.UpdateSlider(IVE_Timeline.Instance.currentTime);
            yield return null;
        }

        // Ends on the full duration so the slider shows completion rather than the last sampled
        // frame.
        controller.ToolbarController.UpdateSlider(currentTimeline.Duration);

    }
    IEnumerator PlaySpline()
    {
        yield return new WaitUntil(() => currentSpline.playing);
        while (currentSpline.playing)
        {
            controller.ToolbarController.UpdateSlider(currentSpline.currentTime);
            yield return null;
        }

        controller.ToolbarController.UpdateSlider(currentSpline.time);
    }

    /// <summary>
    /// Keeps the enumerator in moveToCoroutine so StopMoveTo can stop this exact transition.
    /// </summary>
    void OnNextView()
    {
        if (IVE_Gesture.carousel != null)
            IVE_Gesture.carousel.Attach();

        var view = currentScene.viewList[controller.NextViewIndex];
        moveToCoroutine = MoveTo(view);
        StartCoroutine(moveToCoroutine);
    }

    IEnumerator moveToCoroutine;
    float moveToDuration = 0;

    /// <summary>
    /// The duration is read once from the slider, which is then reused to show elapsed time. With a
    /// duration of 4 and 1.5 s left, the slider shows 2.5. SetValueWithoutNotify keeps these
    /// updates from firing change handlers. At the end the slider is restored to the duration so
    /// the next transition reads the same setting.
    /// </summary>
    IEnumerator MoveTo(IVE_Settings.View view)
    {
        moveToDuration = controller.TransitionDurationSlider.value;

        StartCoroutine(IVE_Timeline.Instance.CameraMove(currentView,view, moveToDuration, 0, true));

        while (Engine.camera.MovementTimeLeft > 0)
        {
            controller.TransitionDurationSlider.SetValueWithoutNotify(moveToDuration - Engine.camera.MovementTimeLeft);
            controller.SetRemainingTransitionTime(Engine.camera.MovementTimeLeft);
            yield return null;
        }
        controller.TransitionDurationSlider.SetValueWithoutNotify(moveToDuration);
        controller.SetRemainingTransitionTime(0);

        controller.IsTransitionActive = false;

        UpdateCurrents();
    }

    /// <summary>
    /// Restores the slider the same way MoveTo does on completion, since the coroutine is cut off
    /// before its own cleanup.
    /// </summary>
    void StopMoveTo()
    {
        Engine.camera.StopMove();
        StopCoroutine(moveToCoroutine);
        controller.TransitionDurationSlider.SetValueWithoutNotify(moveToDuration);
        controller.SetRemainingTransitionTime(0);
    }

    /// <summary>
    /// Gives the controller the scene list, then syncs cached state and tabs with the manager.
    /// </summary>
    public void Init()
    {
        controller.Initialize(IVE_Main.manager.Scenes);
        UpdateCurrents();
    }

    /// <summary>
    /// Ignored before initialization; waits one frame after SetScene before reading the manager's
    /// new current scene.
    /// </summary>
    IEnumerator OnSceneChanged(string scene)
    {
        if (!IVE_Main.Initialized)
            yield break;

        IVE_Main.manager.SetScene(scene);
        yield return null;

        UpdateCurrents();
    }

    IEnumerator OnShowGraph(string graph)
    {
        // Effect names are parsed case-insensitively; any name that does not parse falls back to
        // SCALE.
        if (!Enum.TryParse(controller.EffectInDrop.value, true, out BelneTec.FadeEffect fadeIn))
            fadeIn = BelneTec.FadeEffect.SCALE;


        if (!Enum.TryParse(controller.EffectOutDrop.value, true, out BelneTec.FadeEffect fadeOut))
            fadeOut = BelneTec.FadeEffect.SCALE;

        // Show object.
        yield return StartCoroutine(IVE_MainChart.ChartDataManager.FadeObjects(graph, controller.EffectInDurationSlider.value, controller.EffectOutDurationSlider.value, fadeIn, fadeOut));

        controller.InitializeCarouselTab();
    }

    /// <summary>
    /// Coroutines already started by this component keep running after it is disabled; only Update
    /// stops.
    /// </summary>
    public void Enable(bool mode)
    {
        foreach (Camera cam in CameraList)
        {
            cam.enabled = mode;
        }

        controller.CurrentViewCamera.enabled = mode;

        script.enabled = mode;
    }

    /// <summary>
    /// A scene change rebuilds cameras, the view list and every tab. Because UpdateViews refreshes
    /// currentView and currentCarousel, the two later checks then compare against freshly read
    /// values.
    /// </summary>
    void UpdateCurrents()
    {
        if (currentScene != IVE_Main.manager.GetCurrentScene())
        {
            currentScene = IVE_Main.manager.GetCurrentScene();
            controller.SetCurrentScene(currentScene);
            CreateCameras();
            controller.SetViewList(currentScene.viewList);

            UpdateViews();

            controller.UpdateCurrentView();

            // Clear any shown object
            IVE_MainChart.ChartDataManager.ResetFading(BelneTec.FadeEffect.SCALE);

            controller.InitializeCarouselTab();

            controller.InitializeTimelineTab();

            controller.InitializeChartAndGraphTab();

            controller.InitializeScoreTab();

            controller.ShowFirstTab();
        }

        if (currentView != IVE_Main.manager.GetCurrentView())
        {
            UpdateViews();

            controller.InitializeCarouselTab();

            controller.ShowFirstTab();
        }

        if (currentCarousel != IVE_Main.manager.GetCurrentCarousel())
        {
            controller.InitializeCarouselTab();
            controller.ShowFirstTab();
        }
    }

    void UpdateViews()
    {
        currentView = IVE_Main.manager.GetCurrentView();
        currentCarousel = IVE_Main.manager.GetCurrentCarousel();

        controller.SetCurrentViewLabel(currentScene.currentView);
        // The next view wraps around: with 3 views and current view 2, 2 + 1 >= 3 gives 0; from
        // view 0 it gives 1.
        controller.SetNextView(
            ((currentScene.currentView + 1 >= currentScene.viewList.Count) ?
            0 : currentScene.currentView + 1)
        );
    }

    /// <summary>
    /// DestroyImmediate removes the old cameras at once, before same-named replacements are
    /// created. Each view's camera starts as a copy of Camera.main and is then overridden by the
    /// view's own settings. It renders to display 3 with MSAA and HDR off.
    /// </summary>
    void CreateCameras()
    {
        foreach (Camera cam in CameraList)
        {
            DestroyImmediate(cam.gameObject);
        }

        CameraList.Clear();
        CameraList = new List<Camera>();

        foreach (IVE_Settings.View view in currentScene.viewList)
        {
            GameObject camGo = new GameObject(view.id);
            camGo.transform.SetParent(transform);
            var cam = camGo.AddComponent<Camera>();
            cam.CopyFrom(Camera.main);
            cam.targetDisplay = 3;
            cam.allowMSAA = false;
            cam.allowHDR = false;
            view.camera.ApplyTo(cam);
            CameraList.Add(cam);
        }

        NextCameraView.CopyFrom(Camera.main);
    }

    protected void Update()
    {
        if (!IVE_Main.Initialized)
            return;
        
        if (!Started)
            return;

        // A resync happens only when some scene in the manager's list has the same Go as the
        // cached scene.
        if ((currentScene != IVE_Main.manager.GetCurrentScene()) || (currentView != IVE_Main.manager.GetCurrentView()))
        {
            var foundScene = IVE_Main.manager.Scenes.Find(x => x.Go == currentScene?.Go);
            if (foundScene != null)
            {
                UpdateCurrents();
            }
        }
    }
}
