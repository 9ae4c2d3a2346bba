/*
 * Drives a window for editing the carousels of the current scene: it places, rotates and scales a
 * carousel, picks its first item, and adds, renames or removes carousels. Start wires the window
 * controller's events to handlers that edit `EditedConfig` and the carousel's transform live,
 * while `OriginalConfig` keeps the saved baseline. `Changes` compares the two. `ApplyChanges`
 * writes the differences into the scene XML held by `IVE_Main.manager` and saves it. `LateUpdate`
 * polls the current scene and carousel every frame and rebuilds the window when either changes
 * from outside. `InitCarousels` is the common rebuild step after each add, remove, save or
 * selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

public class FitoutCarouselEditAction : BaseAction
{
    public override bool MouseOver
    {
        get { return controller.MouseOver; }
    }

    /// <summary>
    /// Set in Start; every handler and property below reads it, so none of them works before Start
    /// has run.
    /// </summary>
    private FitoutCarouselEditController controller;

    /// <summary>
    /// Marker object shown only while the current carousel has no items; `UpdateCurrentElements`
    /// moves it onto the carousel.
    /// </summary>
    public static GameObject Pylon_Carousel;

    private KeyCode CarouselKeyCode;

    private IVE_Settings.Scene currentScene;
    private IVE_Settings.Carousel currentCarousel;
    /// <summary>
    /// `OriginalConfig` is the saved baseline and `EditedConfig` the working copy that the handlers
    /// change; `Changes` and `Reset` rely on them staying separate objects.
    /// </summary>
    private IVE_Settings.CarouselConfig OriginalConfig, EditedConfig;

    public override bool GlobalCoordinate
    {
        get { return controller.PositionV3Controller.GlobalCoordinate; }
    }

    /// <summary>
    /// Anchor for camera-relative positioning, taken when the position fields switch to local mode.
    /// </summary>
    private Vector3 cameraCoordinateStartPos;

    // Use this for initialization
    private IEnumerator Start()
    {
        base.Start();
        Pylon_Carousel = Instantiate(Resources.Load("Pylon_Carousel", typeof (GameObject))) as GameObject;
        if (!Pylon_Carousel)
        {
            Debug.LogError("Could not Instantiate Pylon_Carousel as GameObject");
        }
        else
        {
            Pylon_Carousel.SetActive(false);
        }

        controller = UIManager.GetWindowController<FitoutCarouselEditController>();
        InitWindowController(controller.WindowController);

        controller.OnAddCarouselBtn += OnAddCarousel;
        controller.OnNextCarouselBtn += () =>
        {
            // `SaveQuestion` runs before `NextCarousel`, so it still sees the carousel being left.
            SaveQuestion(true);
            currentScene.NextCarousel(true);
            controller.UpdateTitle(currentCarousel, Changes());
        };
        controller.OnNextConfigurationBnt += () =>
        {
            // Switching configuration discards pending edits: the baseline and the edited copy are
            // reloaded from the newly active config.
            IVE_Main.SwitchCarouselConfig();
            OriginalConfig = currentCarousel.GetCurrentConfig();
            EditedConfig.CopyFrom(OriginalConfig);
            if (currentCarousel.WheelCarousel != null)
                currentCarousel.WheelCarousel.Scroll = IVE_Gesture.carousel;
            controller.Initialize(currentCarousel);
            
            controller.UpdateTitle(currentCarousel, Changes());
        };
        controller.OnFirstItemValueChanged += value =>
        {
            // `FindIndex` gives -1 when no item has the chosen id, and that -1 is stored as the
            // starting item.
            EditedConfig.startingItem = currentCarousel.itemList.FindIndex(x => x.id == value);
            controller.UpdateTitle(currentCarousel, Changes());
        };
        controller.OnSelectCarouselDropChanged += value =>
        {
            SaveQuestion(true);
            currentScene.SetCarousel(value, true);
            InitCarousels();
        };
        
        controller.OnAmplitudChanged += value =>
        {
            IVE_Gesture.carousel.SetAmplitud(value);
        };
        controller.OnCoordinateButtonClicked += OnCoordinateButtonClicked;
        controller.OnPositionChanged += Position;
        // The chained assignment updates the visible transform and the edited config in one step;
        // the scale handler below does the same.
        controller.OnRotationChanged += value => currentCarousel.go.transform.eulerAngles = EditedConfig.place.rot = value;
        controller.OnScaleChanged += value => currentCarousel.go.transform.localScale = EditedConfig.place.scale = value;

        controller.OnResetBtn += Reset;
        controller.OnApplyChangesBtn += ApplyChanges;
        controller.OnRemoveCarouselBtn += () =>
        {
            Engine.window.AttivaMessaggio(WindowType.Richiesta, RemoveCarousel,
                    "Vuoi rimuovere il carousel " + currentCarousel.id + " dalla scena " + currentScene.id + "?");
        };

        CarouselKeyCode = KeyCode.C;
        // The coroutine waits here until the engine has either started or failed; on failure the
        // default C key is kept.
        yield return new WaitUntil(() => Engine.HasStarted || Engine.Failed);
        if (Engine.HasStarted)
        {
            Engine.setting.getKeyCodeVal("SwitchCarousel", ref CarouselKeyCode);
        }
    }

    public void Open(string id)
    {
        // Opening first rebuilds the dropdown's choices, so the given id can then be selected
        // among them.
        Open();
        controller.SelectCarouselDrop.SetValueWithoutNotify(id);
    }

    public override void Open()
    {
        UpdateCurrentElements(true);
        UIManager.ShowWindow<FitoutCarouselEditController>();
    }

    /// <summary>
    /// Restores the carousel to the baseline: its transform, its active config index and the
    /// gesture's config. It then builds a fresh `EditedConfig`, so later edits never write into
    /// `OriginalConfig`.
    /// </summary>
    protected override void Reset()
    {
        if (OriginalConfig != null)
        {
            OriginalConfig.place.SetTransform(currentCarousel.go.transform);
            currentCarousel.SetCurrentConfig(OriginalConfig.index);
            if (IVE_Gesture.carousel != null)
            {
                IVE_Gesture.carousel.SetConfig(OriginalConfig.index, OriginalConfig.amplitud);
            }

            EditedConfig = new IVE_Settings.CarouselConfig();
            EditedConfig.CopyFrom(OriginalConfig);
        }

        controller.Initialize(currentCarousel);
    }

    /// <summary>
    /// In global mode the fields show the world position. In local mode the current position
    /// becomes the anchor and the fields restart at zero, so they hold an offset from it.
    /// </summary>
    private void OnCoordinateButtonClicked(bool global)
    {
        if (global)
        {
            controller.PositionV3Controller.SetValue(currentCarousel.go.transform.position);
        }
        else
        {
            cameraCoordinateStartPos = currentCarousel.go.transform.position;

            controller.PositionV3Controller.SetValue(Vector3.zero);
        }
    }

    /// <summary>
    /// In local mode the value is an offset along the camera's axes from the anchor. For example,
    /// with the anchor at (1,0,2), a value of (0,0,3) and the camera facing along +z, the new
    /// position is (1,0,5).
    /// </summary>
    private void Position(Vector3 value)
    {
        if (GlobalCoordinate)
        {
            EditedConfig.place.pos = value;
            currentCarousel.go.transform.position = value;
        }
        else
        {
            var newPos = cameraCoordinateStartPos + Camera.main.transform.right.normalized * value.x +
                         Camera.main.transform.up.normalized * value.y +
                         Camera.main.transform.forward.normalized * value.z;

            EditedConfig.place.pos = newPos;
            currentCarousel.go.transform.position = newPos;
        }
    }



    /// <summary>
    /// The new id is built from the current time down to the second, so two adds within one second
    /// clash and the second add stops at `CarouselExist`. The carousel is placed from the camera,
    /// made current, and written into the scene XML and into each view's XML before one save.
    /// </summary>
    private void OnAddCarousel()
    {
        string id = "Carousel_" + DateTime.Now.ToString("yy_MM_dd_H_mm_ss");
        if (CarouselExist(id)) return;

        var newcarousel = new IVE_Settings.Carousel { id = id };
        newcarousel.Init(currentScene.Carousels.transform);
        newcarousel.SetConfigPosFrom(Camera.main);
        currentScene.carouselList.Add(newcarousel);
        currentCarousel = currentScene.SetCarousel(currentScene.carouselList.Count - 1, true);
        currentScene.SetAllCarousel();
        newcarousel.go.SetActive(true);
        IVE_Main.manager.GetCurrentSceneElement().Element("Carousels").Add(newcarousel.GetElement(false));
        //Item l'ho aggiunto a currentscene, ora è ora di aggiungerlo a tutte le viste
        foreach (IVE_Settings.View view in currentScene.viewList)
        {
            view.carousels.Add(id);
            var carouselXml = new XElement("carousel");
            carouselXml.SetAttributeValue("id", newcarousel.id);
            IVE_Main.manager.GetViewElement(currentScene.id, view.id).Add(carouselXml);
        }
        IVE_Main.manager.Save();

        InitCarousels();
        currentScene.SetCarousel(newcarousel.id, true);
    }

    /// <summary>
    /// Reports a clash to the user as a side effect, so callers need not show their own message.
    /// </summary>
    private bool CarouselExist(string name)
    {
        var exist = currentScene.carouselList.Find(x => x.id == name) !=
                   null;
        if (exist)
        {
            Engine.Message("Esiste gia' un Carousel di nome " + name);
        }
        return exist;
    }

    /// <summary>
    /// Callback of the confirmation window. Any answer but No removes the carousel from the scene
    /// XML, the gesture, the scene list, the hierarchy and every view, then saves and rebuilds the
    /// window.
    /// </summary>
    private void RemoveCarousel(WindowButton button, int key, string value)
    {
        if (button == WindowButton.No) return;

        var xml = IVE_Main.manager.GetCurrentSceneCarouselElement();
        xml?.Remove();
        IVE_Gesture.carousel = null;
        var scene = IVE_Main.manager.GetCurrentScene();
        scene.carouselList.Remove(currentCarousel);
        scene.Reset();
        Destroy(currentCarousel.go);
        foreach (IVE_Settings.View view in scene.viewList)
        {
            view.carousels.Remove(currentCarousel.id);
        }

        // Every view lists every carousel, so the removed one's entry is dropped from each view, as
        // from the views' lists above.
        foreach (XElement viewXml in IVE_Main.manager.GetCurrentSceneElement().Element("Views").Elements("view"))
        {
            foreach (XElement carouselXml in viewXml.Elements("carousel"))
                if ((string)carouselXml.Attribute("id") == currentCarousel.id)
                {
                    carouselXml.Remove();
                    break;
                }
        }

        scene.SetAllCarousel();

        IVE_Main.manager.Save();

        InitCarousels();
    }

    /// <summary>
    /// Refills the dropdown from the scene's list. With a current carousel it takes its active
    /// config as the baseline and calls `Reset` to build the working copy. Without one it clears
    /// both configs and the save prompt.
    /// </summary>
    private void InitCarousels()
    {
        controller.SelectCarouselDrop.choices.Clear();
        foreach (var x in currentScene.carouselList)
        {
            controller.SelectCarouselDrop.choices.Add(x.id);
        }

        if (currentCarousel != null)
        {
            OriginalConfig = currentCarousel.GetCurrentConfig();

            currentScene.ViewCarousel();
            saveMsg = "Vuoi salvare le modifiche del Carousel " + currentCarousel.id + "?";

            controller.SelectCarouselDrop.SetValueWithoutNotify(currentCarousel.id);
            Reset();
        }
        else
        {
            OriginalConfig = EditedConfig = null;
            saveMsg = "";
        }

        UpdatePylon();
        controller.Initialize(currentCarousel);
    }


    private void UpdatePylon()
    {
        if (!Pylon_Carousel) return;

        // The pylon shows only while a carousel is selected and it has no items yet.
        Pylon_Carousel.SetActive(currentCarousel != null && currentCarousel.itemList.Count == 0);
    }

    protected override void OnHide()
    {
        Pylon_Carousel.SetActive(false);
        base.OnHide();
    }

    /// <summary>
    /// Works in two phases, rename and then config, and saves once if either phase changed
    /// something. A rename to an id that already exists is skipped with a message, while config
    /// changes still apply.
    /// </summary>
    protected override void ApplyChanges()
    {
        bool modified = false;

        string newid = controller.CarouselNameField.text;
        // The rename has to reach the scene XML, every view's XML, the views' lists, the scene
        // list and the GameObject name, or these would stop matching by id.
        if (newid != currentCarousel.id && !CarouselExist(newid))
        {
            //Modifico xml della scena carousel
            IVE_Main.manager.GetCurrentSceneCarouselElement().SetAttributeValue("id", newid);
            //Amplio l'azione anche a tutte le viste
            foreach (XElement viewXml in IVE_Main.manager.GetCurrentSceneElement().Element("Views").Elements("view"))
            {
                foreach (XElement carouselXml in viewXml.Elements("carousel"))
                {
                    if (carouselXml.Attribute("id").Value == currentCarousel.id)
                        carouselXml.SetAttributeValue("id", newid);
                }
            }

            //Modifico item in scena e all'interno di ogni vista
            var scene = IVE_Main.manager.GetCurrentScene();
            foreach (IVE_Settings.View view in scene.viewList)
            {
                int ind = view.carousels.FindIndex(x => x == currentCarousel.id);
                if (ind >= 0)
                    view.carousels[ind] = newid;
            }

            IVE_Settings.Carousel item =
                scene.carouselList.Find(x => x.id == currentCarousel.id);
            if (item != null)
            {
                item.id = newid;
            }

            currentCarousel.go.name = newid;
            modified = true;
        }

        if (Changes())
        {
            // `Set` runs before the element is built, and the baseline then copies the edited
            // config, so `Changes` turns false after saving.
            EditedConfig.Set();
            var xml = IVE_Main.manager.GetCurrentSceneCarouselElement();
            // Replace the earlier element of this config, so the carousel XML holds one per index.
            xml.Elements("config").FirstOrDefault(x => (int?)x.Attribute("index") == EditedConfig.index)?.Remove();
            xml.Add(EditedConfig.GetElement());

            OriginalConfig.CopyFrom(EditedConfig);
            modified = true;
        }

        if (modified)
        {
            IVE_Main.manager.Save();
            InitCarousels();

            Engine.Message("Salvato il carousel " + currentCarousel.id + " della scena " + currentScene.id);
        }
    }

    /// <summary>
    /// A changed name in the field counts as a change even when the config is equal to the
    /// baseline.
    /// </summary>
    protected override bool Changes()
    {
        if (currentCarousel == null || OriginalConfig == null) return false;
        if (controller.CarouselNameField.text != currentCarousel.id) return true;
        return !OriginalConfig.Equals(EditedConfig);
    }

    private void LateUpdate()
    {
        // Polling stops while the base class's `CanUpdate` is false.
        if (!CanUpdate) return;

        UpdateCurrentElements();
    }

    /// <summary>
    /// Catches scene or carousel switches made outside this window and rebuilds it then, or always
    /// when `forceInit` is set.
    /// </summary>
    private void UpdateCurrentElements(bool forceInit = false)
    {
        bool changes = false;
        IVE_Settings.Scene scene = IVE_Main.manager.GetCurrentScene();
        IVE_Settings.Carousel carousel = scene.GetCurrentCarousel();
        IVE_Settings.CarouselConfig config = null;
        if (carousel != null)
            config = carousel.GetCurrentConfig();
        if (scene != currentScene)
        {
            changes = true;
            currentScene = scene;
            currentCarousel = carousel;
        }
        else if (carousel != currentCarousel)
        {
            changes = true;
            currentCarousel = carousel;
        }

        if (forceInit || changes)
            InitCarousels();

        if (config == null)
        {
            EditedConfig = null;
        }
        else if (EditedConfig.index != config.index)
        {
            EditedConfig = config;
        }

        // Keeps the visible pylon on the current carousel each frame.
        if (currentCarousel != null && Pylon_Carousel && Pylon_Carousel.activeSelf)
        {
            Pylon_Carousel.transform.position = currentCarousel.go.transform.position;
        }
    }
}
