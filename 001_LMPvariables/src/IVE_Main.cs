/*
 * Starts the player and loads its scenes. Start runs Init, which chains three coroutines:
 * LoadComponent starts Engine with the IVE_PLAYER settings and finds the layers, components and
 * scene objects that other classes reach through the static fields here; InitScene waits for
 * Engine and BookUtils to start and reads the scene file; LoadScene builds each scene's items,
 * movies and timeline media. Load repeats the read and LoadScene for another file, reached from
 * outside through LoadXml and the instance kept by Awake. Key strings from the input handlers go
 * through Interazione to switch scene, view or carousel, or to attach or detach the selected
 * carousel item.
 */
using System.Collections;
using UnityEngine;
using System.IO;
using LightBuzz;
using System;
using UnityEngine.Networking;
using UnityEngine.Video;
using System.Collections.Generic;
using static IVE_Gesture;

/*
 * Main app
 * 
 * Riferimento e gestisce tutte il resto dell'app
 * 
 * */
public class IVE_Main : MonoBehaviour
{
    /// <summary>
    /// Runs an enumerator as a coroutine on owner and copies each value it yields into result.
    /// After the coroutine ends, result still holds the last yielded value, so a caller yields
    /// coroutine to wait and then reads result, as LoadTimeline does for audio clips.
    /// </summary>
    public class CoroutineWithData
    {
        public Coroutine coroutine { get; private set; }
        public object result;
        private IEnumerator target;
        public CoroutineWithData(MonoBehaviour owner, IEnumerator target)
        {
            this.target = target;
            this.coroutine = owner.StartCoroutine(Run());
        }

        private IEnumerator Run()
        {
            while (target.MoveNext())
            {
                result = target.Current;
                yield return result;
            }
        }
    }

    private VoiceGui VoiceGUI;
    public static IVE_Grammar PlayerGrammar { get; protected set; } = null;

    public static string IveSceneManager = "";
    public static GameObject IVE_ROOT = null;
    public static IVE_Settings.Manager manager = new IVE_Settings.Manager();
    public static IVE_Gesture IVE_Gesture = null;
    public static BookUtils BookUtils = null;
    public static IVE_Loader IVE_Loader = null;
    public static IVE_Menu IVE_Menu = null;
    public static GameObject Environment = null;
    public static Transform SplineObjects = null;
    public static UpdateStats Stats = null;
    public static GameObject EventSystem = null;
    public static ForceRenderRate ForceRenderRate = null;
    public static IVE_Settings.ComponentManager Components = new IVE_Settings.ComponentManager();
    public static bool Initialized { get; protected set; } = false;
    public static bool EnvironmentLoaded { get; protected set; } = false;
    public static List<string> ExcludeLiveCamera { get; protected set; } = new List<string>();
    public static MiscellaneousAction.Data MiscellaneousData = new MiscellaneousAction.Data(); // Miscellaneous menu data

    protected static IVE_Main mInstance;

    /// <summary>
    /// LoadXml starts its coroutine on this stored instance, so it only works once Awake has run.
    /// </summary>
    protected void Awake()
    {
        mInstance = this;
    }

    private void Start()
    {
        StartCoroutine(Init());
    }

    protected bool ComponentLoaded()
    {
        // True only once Engine has started, BookUtils has been found and BookUtils itself reports
        // started; InitScene waits on this.
        return (Engine.HasStarted && BookUtils && BookUtils.HasStarted) ? true : false;
    }

    /// <summary>
    /// The main camera is shrunk to a zero-size viewport inside LoadComponent and is only given the
    /// full screen again here, after the scenes are loaded.
    /// </summary>
    protected virtual IEnumerator Init()
    {
        const string component_base_xml = "IVE_PLAYER";

        yield return StartCoroutine(LoadComponent(component_base_xml));
        // Only an Engine failure ends Init here; the other early exits in LoadComponent show an
        // error and return normally.
        if (Engine.Failed)
        {
            yield break;
        }

        yield return StartCoroutine(InitScene());
        yield return StartCoroutine(LoadScene());

        Camera.main.rect = new Rect(0, 0, 1, 1);
        Initialized = true;
    }

    private bool LayerExist(string name)
    {
        // NameToLayer gives -1 for a layer name that is not defined, so any negative value means
        // the layer is missing.
        if (LayerMask.NameToLayer(name) < 0)
        {
            Engine.ShowError("Layer " + name + " must be assigned in Layer Manager.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Engine.Start must finish first, because Components.Init reads Engine's settings root and the
    /// component checks below depend on it. Each required layer, component or object that is
    /// missing shows an error and ends the coroutine, leaving the later static fields unset.
    /// </summary>
    protected IEnumerator LoadComponent(string baseXml)
    {
        yield return StartCoroutine(Engine.Start(baseXml));
        if (Engine.Failed)
        {
            yield break;
        }

        // Zero width and height keep the main camera from drawing anything while the rest loads.
        Camera.main.rect = new Rect(0, 0, 0, 0);

        Components.Init(Engine.setting.settingsRoot);

        IVE_ROOT = new GameObject("Interactive Virtual Environment");


        if (!LayerExist("IVE_Item"))
        {
            yield break;
        }
        if (!LayerExist("BelneTec"))
        {
            yield break;
        }
        if (!LayerExist("IVE_Spline"))
        {
            yield break;
        }

        BookUtils = GetComponent<BookUtils>();
        if (BookUtils == null)
        {
            Engine.ShowError("Could not find BookUtils component in Main GameObject");
            yield break;
        }
        BookUtils.Init();

        IVE_Loader = GetComponent<IVE_Loader>();
        if (IVE_Loader == null)
        {
            Engine.ShowError("Could not find IVE_Utils component in Main GameObject");
            yield break;
        }

        Environment = GameObject.Find("Environment");
        if (Environment == null)
        {
            Engine.ShowError("Could not find Environment GameObject");
            yield break;
        }

        EventSystem = GameObject.Find("EventSystem");
        if (EventSystem == null)
        {
            Engine.ShowError("Could not find EventSystem GameObject");
            yield break;
        }

        SplineObjects = Environment.transform.Find("SplineObjects");
        if (SplineObjects == null)
        {
            Engine.ShowError("Could not find SplineObjects GameObject");
            yield break;
        }

        Transform stats = transform.Find("Stats");
        if (stats == null)
        {
            Engine.ShowError("Could not find Stats GameObject");
            yield break;
        }
        Stats = stats.GetComponent<UpdateStats>();
        if (Stats == null)
        {
            Engine.ShowError("Could not find UpdateStats component in Stats GameObject");
            yield break;
        }

        ForceRenderRate = stats.GetComponent<ForceRenderRate>();
        if (ForceRenderRate == null)
        {
            Engine.ShowError("Could not find ForceRenderRate component in Stats GameObject");
            yield break;
        }

        // Gesture and Voice are optional: their components are looked up only when enabled in the
        // component settings, and only then are they required.
        if (Components.Enabled("Gesture"))
        {
            IVE_Gesture = GetComponent<IVE_Gesture>();
            if (IVE_Gesture == null)
            {
                Engine.ShowError("Could not find IVE_Gesture component in Main GameObject");
                yield break;
            }
            IVE_Gesture.SetAction(Tool.Action.ForeBack);
            IVE_Gesture.isStarted = true;
        }

        if (Components.Enabled("Voice"))
        {
            VoiceGUI = GetComponent<VoiceGui>();
            if (VoiceGUI == null)
            {
                Engine.ShowError("Could not find VoiceGui component in Main GameObject");
                yield break;
            }
            // With voice on its command list is shown (the phrases of the grammar loaded last); X closes it.
            VoiceGUI.enabled = true;

            PlayerGrammar = GetComponent<IVE_Grammar>();

            if (PlayerGrammar == null)
            {
                Engine.ShowError("Could not find PlayerGrammar component in Main GameObject");
                yield break;
            }
        }
    }

    /// <summary>
    /// Waits until ComponentLoaded is true before touching the scene file, since the load needs
    /// Engine's settings. A path already set in IveSceneManager is used as it is and is not
    /// replaced by the setting; if that file is absent nothing is loaded and no message is shown.
    /// </summary>
    protected IEnumerator InitScene()
    {
        yield return new WaitUntil(() => ComponentLoaded());

        bool fileExists = File.Exists(IveSceneManager);
        if (IveSceneManager.Length == 0)
        {
            IveSceneManager = Engine.setting.getStringVal("IveSceneManager");
            fileExists = File.Exists(IveSceneManager);
            // An empty setting means no scene file and gives no message; only a named file that is
            // absent is reported, then written as the default one, as Load does.
            if ((IveSceneManager.Length > 0) & !fileExists)
            {
                Engine.Message("Non trovo il file " + System.Environment.NewLine + Path.GetFullPath(IveSceneManager));
                manager.SaveDefault(IveSceneManager);
                fileExists = true;
            }
        }

        // Loads only when a name is known and the file exists, either found or just written with
        // defaults above.
        if ((IveSceneManager.Length > 0) & fileExists)
        {
            manager.Load(IveSceneManager);
        }

        Engine.camera.enabled = false;
    }

    /// <summary>
    /// Entry point for other classes to load another scene file, run as a coroutine on the instance
    /// kept by Awake.
    /// </summary>
    static public void LoadXml(string file)
    {
        mInstance.StartCoroutine(mInstance.Load(file));
    }

    /// <summary>
    /// A missing file is first written with defaults, so manager.Load always has a file to read.
    /// EnvironmentLoaded stays false until LoadScene finishes.
    /// </summary>
    protected virtual IEnumerator Load(string file)
    {
        if (!File.Exists(file))
        {
            manager.SaveDefault(file);
        }

        EnvironmentLoaded = false;

        Engine.ShowLoading(true, false);

        // Waits one frame after turning on the loading display before the load itself starts.
        yield return null;

        IveSceneManager = file;
        manager.Load(IveSceneManager);

        yield return StartCoroutine(LoadScene());
        BaseMenu.EnableNoSceneVoice();
    }

    /// <summary>
    /// Each scene object is placed under IVE_ROOT and made active only while its items load, then
    /// hidden again; manager.Init runs once after all scenes are built. The status bar then shows
    /// the full path of the scene file, or nothing when that file does not exist.
    /// </summary>
    public IEnumerator LoadScene()
    {
        IVE_Gesture.Gesture.SetKeyCode();
        SetExcludeLiveCamera();

        foreach (IVE_Settings.Scene s in manager.GetScenes())
        {
            s.Go.transform.SetParent(IVE_ROOT.transform);
            // Loaded movies need an active hierarchy, because IVE_Movie.IsPrepared returns false
            // while its player's object is inactive.
            s.Go.SetActive(true);

            // Carousels and non-movie items are loaded first, movies second.
            yield return StartCoroutine(LoadItem(s, false));
            yield return StartCoroutine(LoadItem(s, true));

            s.Go.SetActive(false);

            yield return StartCoroutine(LoadTimeline(s));
        }

        yield return null;
        manager.Init();
        Engine.ShowLoading(false, false);

        if (File.Exists(IveSceneManager))
        {
            UIManager.MenuBarController.SetStatusLabel(Path.GetFullPath(IveSceneManager));
        }
        else
        {
            UIManager.MenuBarController.SetStatusLabel("");
        }
        UIManager.PanelResolution(MiscellaneousData.UI_Size);
        EnvironmentLoaded = true;
    }

    /// <summary>
    /// With movie false, each carousel wheel is loaded and its items checked one carousel at a
    /// time, then every non-movie item is loaded with no scene; with movie true, only MOVIE items
    /// are loaded, each with the scene. Both passes then wait for the error check on all items and
    /// move each item that has a game object under the scene's Object3D.
    /// </summary>
    private IEnumerator LoadItem(IVE_Settings.Scene s, bool movie)
    {
        if (movie)
        {
            foreach (IVE_Settings.Item i in s.object3dList)
            {
                if (i.type == IVE_Settings.ItemType.MOVIE)
                {
                    IVE_Loader.Load(i, s);
                }
            }
        }
        else
        {
            foreach (IVE_Settings.Carousel carousel in s.carouselList)
            {
                carousel.WheelCarousel.Load();
                yield return StartCoroutine(IVE_Loader.CheckItemErrors(carousel.itemList));
            }


            foreach (IVE_Settings.Item item in s.object3dList)
            {
                if (item.type != IVE_Settings.ItemType.MOVIE)
                {
                    IVE_Loader.Load(item, null);
                }
            }
        }

        yield return StartCoroutine(IVE_Loader.CheckItemErrors(s.object3dList));
        foreach (IVE_Settings.Item item in s.object3dList)
        {
            if (item.go)
            {
                bool doTransform = true;
                // A movie playing on an object whose path starts with the carousel root name,
                // compared ignoring case, keeps its parent; for example a first path part of
                // "Carousels" matches a root named "carousels".
                if (item.movie.playOnObject && item.movie.PathSplit[0].ToLower().Equals(s.Carousels.name.ToLower()))
                {
                    doTransform = false;
                }
                if (doTransform)
                {
                    item.go.transform.SetParent(s.Object3D.transform);
                }
            }
        }
    }

    /// <summary>
    /// Fills every timeline event with the media it plays: an AudioPlay event gets a clip, a
    /// MoviePlay event gets the IVE_Movie of the track's item. Events are handled one after
    /// another, each waiting for its media.
    /// </summary>
    protected IEnumerator LoadTimeline(IVE_Settings.Scene s)
    {
        foreach (IVE_Settings.Timeline t in s.Timelines)
        {
            foreach (IVE_Settings.Track tr in t.Tracks)
            {
                foreach (IVE_Settings.Event evt in tr.Events)
                {
                    if (evt.Type == IVE_Settings.EventType.AudioPlay)
                    {
                        // Runs LoadAudio through the wrapper so the clip it yields last can be
                        // read here. The file is the track's item, as for movies: the event's own
                        // Item is only given it by Timeline.Reset, later in manager.Init.
                        CoroutineWithData cd = new CoroutineWithData(this, IVE_Loader.LoadAudio(tr.Item));
                        yield return cd.coroutine;
                        try
                        {
                            // A last yielded value that is not an AudioClip makes the cast throw;
                            // the exception is swallowed and Audio keeps its earlier value.
                            evt.Audio = (AudioClip)cd.result;
                        }
                        catch { }
                    }

                    if (evt.Type == IVE_Settings.EventType.MoviePlay)
                    {
                        GameObject parent;
                        GameObject go = s.Find(tr.Item, out parent);
                        if (go)
                        {
                            IVE_Settings.Item item = s.object3dList.Find(x => x.go == go);
                            if (item != null)
                            {
                                evt.Movie = item.go.GetComponent<IVE_Movie>();
                                if (evt.Movie)
                                {
                                    // Prepared is set by IVE_Movie.FirstFrame once preparation has
                                    // completed, so the loop waits here for each movie in turn.
                                    yield return new WaitUntil(() => evt.Movie.Prepared);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// PlayerGrammar is only found when Voice is enabled, so the grammar is loaded under the same
    /// check.
    /// </summary>
    public static void InitGrammar()
    {
        if (Components.Enabled("Voice"))
        {
            PlayerGrammar.Init(manager.GetCurrentVoiceCommandFile());
        }
    }

    /// <summary>
    /// Reads the miscellaneous settings and applies them to the camera speeds and the logo before
    /// any scene is built.
    /// </summary>
    private void SetExcludeLiveCamera()
    {
        MiscellaneousData.Read();

        Engine.camera.ZoomSpeed = MiscellaneousData.CameraZoomSpeed;
        Engine.camera.PanSpeed = MiscellaneousData.CameraPanSpeed;
        Engine.camera.RotateSpeed = MiscellaneousData.CameraRotateSpeed;

        LogoController.Instance.Initialize(MiscellaneousData);
        // The names are copied into a new list; IVE_Video.Init skips live camera devices whose
        // name is in it.
        ExcludeLiveCamera = new List<string>(MiscellaneousData.excludedLiveCameras);
    }

    /// <summary>
    /// Nothing happens while carousel is null. Otherwise it moves to its next configuration, and
    /// that configuration's index is then applied through SetCarouselConfig.
    /// </summary>
    public static void SwitchCarouselConfig()
    {
        if (carousel == null)
        {
            return;
        }
        carousel.SwitchConfig();
        SetCarouselConfig(carousel.GetConfig());
    }

    /// <summary>
    /// The index is stored on the current settings carousel, and the configuration it selects is
    /// then pushed to the current wheel.
    /// </summary>
    public static void SetCarouselConfig(int index)
    {
        if (carousel == null)
        {
            return;
        }
        IVE_Settings.Carousel c = manager.GetCurrentCarousel();
        c.SetCurrentConfig(index);
        IVE_Settings.CarouselConfig conf = c.GetCurrentConfig();
        manager.GetCurrentWheelCarousel().Set(conf);
    }

    /// <summary>
    /// Activation of the selected item is left to OnAnimationEnd, which runs after the item's
    /// animation has finished.
    /// </summary>
    protected void CarouselDetach()
    {
        InfiniteWheel.Carousel wheel = manager.GetCurrentWheelCarousel();
        if (wheel == null)
        {
            return;
        }
        IVE_Settings.Item item = wheel.GetSelectedItem();
        StartCoroutine(OnAnimationEnd(item));

    }

    private IEnumerator OnAnimationEnd(IVE_Settings.Item item)
    {
        IVE_Animation iveAniamtion = item.go.GetComponent<IVE_Animation>();
        // Waiting first for playing to become true keeps the coroutine from passing straight
        // through when the animation has not started yet; the second wait then lasts until it
        // stops.
        yield return new WaitUntil(() => iveAniamtion.playing == true);
        yield return new WaitWhile(() => iveAniamtion.playing);

        switch (item.type)
        {
            case IVE_Settings.ItemType.BOOK:
                IVE_BookPro book = BookUtils.GetBook(item.go);
                if (book != null)
                {
                    book.interactable = true;
                }
                break;
            case IVE_Settings.ItemType.MOVIE:
                IVE_Movie movie = item.go.GetComponent<IVE_Movie>();
                movie.Play();
                break;
            case IVE_Settings.ItemType.DATABASE:
                Animation animation = item.go.GetComponent<Animation>();
                if (animation)
                {
                    animation.Play();
                }
                break;
        }
    }

    /// <summary>
    /// Undoes what OnAnimationEnd enables, right away and without waiting: the overlay texture is
    /// cleared, a book is reset and locked, a movie is paused and a database animation is stopped.
    /// </summary>
    protected void CarouselAttach()
    {
        InfiniteWheel.Carousel wheel = manager.GetCurrentWheelCarousel();
        if (wheel == null)
        {
            return;
        }
        IVE_Settings.Item item = wheel.GetSelectedItem();
        if (item == null)
        {
            return;
        }
        BookUtils.ClearOverlayTexture(item.go);
        switch (item.type)
        {
            case IVE_Settings.ItemType.BOOK:
                IVE_BookPro book = BookUtils.GetBook(item.go);
                if (book != null)
                {
                    book.ReleasePage();
                    // The book goes back to its first paper and redraws its pages before it is
                    // made non-interactable.
                    book.CurrentPaper = 0;
                    book.UpdatePages();
                    book.interactable = false;
                }
                break;
            case IVE_Settings.ItemType.MOVIE:
                IVE_Movie movie = item.go.GetComponent<IVE_Movie>();
                movie.Pause();
                break;
            case IVE_Settings.ItemType.DATABASE:
                Animation animation = item.go.GetComponent<Animation>();
                if (animation)
                {
                    animation.Stop();
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// These three handlers all take the first element of the array as a key string and pass it to
    /// Interazione.
    /// </summary>
    protected void GUITouchScroll(object[] objs)
    {
        this.Interazione((string)objs[0]);
    }

    protected void Keyboard(object[] objs)
    {
        this.Interazione((string)objs[0]);
    }

    protected void Carousel(object[] objs)
    {
        this.Interazione((string)objs[0]);
    }

    /// <summary>
    /// Keys are ignored until Init has finished, and any key not listed does nothing.
    /// </summary>
    protected virtual void Interazione(string key)
    {
        if (!Initialized)
        {
            return;
        }
        // Matching is case-insensitive, so "detach" and "DETACH" act alike.
        switch (key.ToUpper())
        {
            case "S":
                manager.SwitchScene();
                break;
            case "V":
                manager.SwitchView();
                break;
            case "C":
                manager.GetCurrentScene().NextCarousel();
                break;
            case "DETACH":
                CarouselDetach();
                break;
            case "ATTACH":
                CarouselAttach();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Runs the same ForeBack action a gesture would, on a new interaction built for the given
    /// object; a null object is ignored.
    /// </summary>
    public static void Click(GameObject go)
    {
        if (go == null)
        {
            return;
        }
        IVE_Interaction interaction = new IVE_Interaction();
        interaction.SetAction(Tool.Action.ForeBack);
        interaction.SetSelectedItem(go);
        interaction.PerformAction(true);

    }
}
