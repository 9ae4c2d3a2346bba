/*
 * Drives the window that edits items of the current scene: UI events from the controller update
 * EditedItem and move the live GameObject of OriginalItem at once, while ApplyChanges writes the
 * edited copy back to the scene list and the XML scene file. Open runs InitAction and then Init,
 * which fills the video, NDI and item dropdowns and calls Reset to rebuild EditedItem from the
 * selected item. New and duplicated items both go through FinalizeAdd, which gives them a unique
 * id, parents them, registers them and saves; a coroutine then loads them as the edited selection.
 * LateUpdate refreshes device lists, reinitializes when the current scene changes and marks the
 * title with (*) while edits are unapplied. Side windows for movie settings and object selection
 * let a movie be moved onto another object's renderer.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UIElements;
using System.Xml.Linq;

public class FitoutSceneItemAction : BaseAction
{
    /// <summary>
    /// Scene whose items are listed; LateUpdate compares it by reference with the manager's current
    /// scene to detect a scene switch, and FinalizeAdd replaces it with the target scene.
    /// </summary>
    protected IVE_Settings.Scene currentScene = null;

    FitoutEditItemController controller;
    MovieSettingsController movieSettingsController;
    IveSelectionWindowController selectionWindowController;

    public override bool MouseOver => controller.MouseOver;
    public override bool GlobalCoordinate => controller.PositionV3Controller.GlobalCoordinate;
    protected override TabController tabController => controller.tabController;

    protected void Start()
    {
        base.Start();

        removeitem_callback = OnItemRemoved;
        selectionWindowController = UIManager.GetWindowController<IveSelectionWindowController>();
        movieSettingsController = UIManager.GetWindowController<MovieSettingsController>();
        controller = UIManager.GetWindowController<FitoutEditItemController>();
        InitWindowController(controller.WindowController);
        // Closing the edit window also hides both side windows that may be open beside it.
        CloseWindowController.OnHideWindow += () => { UIManager.HideWindow<MovieSettingsController>(); UIManager.HideWindow<IveSelectionWindowController>(); };
        // Restores the controller buttons that OpenMovieSettings hid.
        movieSettingsController.WindowController.CloseWindowController.OnHideWindow += () =>
        {
            UIManager.HideWindow<IveSelectionWindowController>();
            controller.ShowButtons(true);
        };

        controller.OnAddButton += AddItem;

        controller.OnChangeIdFieldChanged += ((string value) => { EditedItem.id = value; });
        controller.OnChangeDescriptionFieldChanged += ((string value) => { EditedItem.description = value; });
        controller.OnItemSelected += OnItemSelected;

        controller.OnPositionChanged += Position;
        controller.OnCoordinateButtonClicked += OnCoordinateButtonClicked;
        // Rotation and scale are applied to the live object immediately and only recorded in
        // EditedItem; scale is multiplied per axis by OriginalItem.ratio, e.g. value (2,2,2) with
        // ratio (0.5,1,1) gives localScale (1,2,2).
        controller.OnRotationChanged += ((Vector3 value) => { EditedItem.place.rot = value; OriginalItem.go.transform.eulerAngles = value; });
        controller.OnScaleChanged += ((Vector3 value) => { EditedItem.place.scale = value; OriginalItem.go.transform.localScale = Vector3.Scale(value, OriginalItem.ratio); });

        // The selection is passed by dropdown index, not by the chosen text.
        controller.OnEditVideoInputDropChanged += (value => { VideoSelection(controller.EditVideoInputDrop.index); });
        controller.OnEditNdiInputDropChanged += NdiSelection;
        controller.OnMovieSettingsButton += OpenMovieSettings;
        // Book editing collapses this window and hands EditedItem to BookAction; OnHideBookWindow
        // restores the window and unsubscribes itself, so the handler does not accumulate across
        // edits.
        controller.OnEditBookButton += () =>
        {
            CollapseAndDisable();
            UIManager.ShowWindowBottomLeft<FitoutEditItemController>();
            ActionManager.Instance.BookAction.Edit(EditedItem);
            ActionManager.Instance.BookAction.CloseWindowController.OnHideWindow += OnHideBookWindow;
        };
        controller.OnRemoveItemButton += () => { RemoveItem(); };
        controller.OnDuplicateItemButton += () => { DuplicateItem(); };
        controller.OnResetButton += Reset;
        controller.OnApplyButton += () => { ApplyChanges(); };
        // Second close handler: disposes both side-window controllers after they are hidden.
        CloseWindowController.OnHideWindow += () =>
        {
            movieSettingsController.Dispose();
            selectionWindowController.Dispose();
        };
    }

    /// <summary>
    /// Subscribes the movie-settings and selection-window handlers; Open calls it before Init.
    /// </summary>
    void InitAction()
    {
        selectionWindowController.OnGameObjectClicked += SetObjectToPlay;

        movieSettingsController.OnPlayOnBtn += OpenSelectionOptions;
        movieSettingsController.OnMaterialIndexChanged += value =>
        {
            EditedItem.movie.UpdatePlayOnObject(value);
            // Applied without a message so the new material target is saved at once.
            ApplyChanges(false);
        };
        movieSettingsController.OnFlipHorizontalValueChanged += (value) =>
        {
            EditedItem.movie.flipHorizontal = value;
            // The flag is stored in the movie settings and also pushed to the shader of the
            // currently selected material as 1 for true, 0 for false.
            EditedItem.movie.materials[EditedItem.movie.materialIndex].SetInt("_Flip_Horizontal", value ? 1 : 0);
        };
        movieSettingsController.OnFlipVerticalValueChanged += (value) =>
        {
            EditedItem.movie.flipVertical = value;
            EditedItem.movie.materials[EditedItem.movie.materialIndex].SetInt("_Flip_Vertical", value ? 1 : 0);
        };
        movieSettingsController.OnPlayAwakeValueChanged += (value) => { EditedItem.movie.playOnAwake = value; };
        movieSettingsController.OnPlayObjectValueChanged += OnPlayObjectChanged;
    }

    void OnHideBookWindow()
    {
        RiseAndEnable();
        ActionManager.Instance.BookAction.CloseWindowController.OnHideWindow -= OnHideBookWindow;
    }

    /// <summary>
    /// Opens the window, switches to tab 1 and selects the item by id; unlike ItemListInit, this
    /// assignment is not wrapped in an unsubscribe of OnItemSelected.
    /// </summary>
    public void Open(string id)
    {
        Open();
        
        controller.tabController.OpenTab(1);
        controller.SelectItemDrop.value = id;
    }

    public override void Open()
    {
        InitAction();
        Init();
        UIManager.ShowWindow<FitoutEditItemController>();
    }

    /// <summary>
    /// Rebuilds all lists for the manager's current scene and then calls Reset, so any pending edit
    /// of a previous selection is discarded.
    /// </summary>
    void Init()
    {
        currentScene = IVE_Main.manager.GetCurrentScene();

        controller.Initialize();

        InitVideoList(controller.VideoInputDrop);
        // The edit dropdown gets its own copy of the choices, not the same list instance.
        controller.EditVideoInputDrop.choices = new List<string>(controller.VideoInputDrop.choices);
        if (controller.VideoInputDrop.choices.Count > 0)
        {
            // SetValueWithoutNotify selects the first entry without firing change handlers.
            controller.VideoInputDrop.SetValueWithoutNotify(controller.VideoInputDrop.choices[0]);
            controller.EditVideoInputDrop.SetValueWithoutNotify(controller.VideoInputDrop.choices[0]);
        }

        InitNdiList(controller.NdiSourceDrop);
        controller.EditNdiInputDrop.choices = new List<string>(controller.NdiSourceDrop.choices);
        if (controller.NdiSourceDrop.choices.Count > 0)
        {
            controller.NdiSourceDrop.SetValueWithoutNotify(controller.NdiSourceDrop.choices[0]);
            controller.EditNdiInputDrop.SetValueWithoutNotify(controller.NdiSourceDrop.choices[0]);
        }

        ItemListInit();
        Reset();
    }

    /// <summary>
    /// E.g. scene "Hall", item "Lamp", unapplied edits give "(*)Scene: Hall; Item: Lamp"; with
    /// "None" selected the item part is omitted.
    /// </summary>
    void SetTitle()
    {
        string title = "Scene: " + currentScene.id;
        if (controller.SelectItemDrop.value != "None")
        {
            title += "; Item: " + controller.SelectItemDrop.value;
        }

        if (Changes())
        {
            title = "(*)" + title;
        }

        controller.WindowController.SetTitleWindow(title);
    }

    /// <summary>
    /// Discards edits: EditedItem becomes a fresh copy of the item returned by SetEditedItem for
    /// the dropdown value, or stays empty and editedItemIndex becomes -1 when that call returns
    /// null.
    /// </summary>
    protected override void Reset()
    {
        ResetVideoSelection();

        EditedItem = new IVE_Settings.Item();
        OriginalItem = currentScene.SetEditedItem(controller.SelectItemDrop.value);
        if (OriginalItem != null)
        {
            EditedItem.CopyFrom(OriginalItem, false);
            if (!EditedItem.movie.playOnObject)
                OriginalItem.Place(); //reposition original object in case edit changes the position 
            movieSettingsController.ToolbarController.SetMovie(EditedItem.go.GetComponent<IVE_Movie>());

            // Refreshes the position fields in the current coordinate mode; in local mode this
            // also re-records the anchor at the object's position.
            OnCoordinateButtonClicked(GlobalCoordinate);
        }
        else
            currentScene.editedItemIndex = -1;
        
        controller.ResetItem(OriginalItem);

        // The null-conditional keeps this working when no item is selected.
        saveMsg = "Vuoi salvare le modifiche dell'Item " + OriginalItem?.id + "?";
    }

    protected override void ApplyChanges() { ApplyChanges(true); }
    /// <summary>
    /// Needs the item's XML element first and aborts with a message if it is missing; on an id
    /// change it rejects duplicates, renames the voice command, the list entry, OriginalItem and
    /// its GameObject, then writes the item to the list, the XML file and OriginalItem.
    /// </summary>
    protected void ApplyChanges(bool showMsg)
    {
        XElement itemEl = IVE_Main.manager.GetCurrentSceneItemElement(OriginalItem.id);
        if (itemEl == null)
        {
            Engine.Message("Non trovo l'elemento <item id=\"" + OriginalItem.id + "\"> nel file " + IVE_Main.IveSceneManager);
            return;
        }

        if (OriginalItem.id != EditedItem.id)
        {
            // EditedItem itself is excluded by reference so it cannot count as its own duplicate.
            if (currentScene.object3dList.FindIndex(x => x != EditedItem && x.id == EditedItem.id) >= 0)
            {
                Engine.Message("Un item con id " + EditedItem.id + System.Environment.NewLine + "Esiste gia' nella Scena corrente " + currentScene.id);
                return;
            }

            IVE_Main.manager.RenameVoiceCommand("OggettoScena", OriginalItem.id, EditedItem.id);
            IVE_Main.manager.SaveVoiceCommandFile(true);

            // Chained assignment runs right to left, so the list entry, OriginalItem and its
            // GameObject name all receive EditedItem.id.
            currentScene.object3dList.Find(x => x.id == OriginalItem.id).id = OriginalItem.id = OriginalItem.go.name = EditedItem.id;
            ItemListInit(OriginalItem.id);
        }
        IVE_Settings.Item item = currentScene.object3dList.Find(x => x.id == OriginalItem.id);
        if (item != null)
            item.CopyFrom(EditedItem, false);
        // The new element is inserted after the old one before removing it, keeping the item's
        // position in the file.
        itemEl.AddAfterSelf(EditedItem.GetElement(false));
        itemEl.Remove();
        IVE_Main.manager.Save();

        OriginalItem.CopyFrom(EditedItem, false);

        if (showMsg)
            Engine.Message("Aggiornati i dati dell'item " + OriginalItem.id + System.Environment.NewLine + "Per la Scena " + currentScene.id);
    }

    /// <summary>
    /// The base AddItem validates the input first; the loader then runs with ShowError off so any
    /// failure is collected in item.error and shown once here.
    /// </summary>
    void AddItem()
    {
        IVE_Settings.Item itemToAdd = controller.GetItemToAdd();

        if (!AddItem(itemToAdd, controller.VideoInputDrop.index, controller.NdiSourceDrop.value))
            return;

        //se c'era un errore non aggiungiamo l'item
        IVE_Settings.Item item = new IVE_Settings.Item();
        item.CopyFrom(itemToAdd, false);

        item.parentType = IVE_Settings.ParentType.OBJECT3D;
        if (itemToAdd.type == IVE_Settings.ItemType.DATABASE)
            item.path = Path.Combine(item.path, item.id + ".xml");

        item.SetRelativePath();

        IVE_Main.IVE_Loader.ShowError = false;
        IVE_Main.IVE_Loader.Load(item, null);

        if (item.error.Length > 0)
        {
            Engine.Message(item.error);
            return;
        }

        FinalizeAdd(IVE_Main.manager.currentScene, item);
    }

    /// <summary>
    /// Always returns true; sceneIndex selects the target scene and also becomes currentScene for
    /// the rest of this window.
    /// </summary>
    public bool FinalizeAdd(int sceneIndex, IVE_Settings.Item item)
    {
        currentScene = IVE_Main.manager.Scenes[sceneIndex];

        // GetName may change the id to stay unique, and the GameObject name follows it.
        item.id = item.go.name = GetName(item);

        if (!IsScene(item) && controller.CameraToggle.value)
            item.PlaceOnCameraFront();

        // After LookAt points the book's forward axis at the camera, the 180° turn points it away;
        // the result is stored in place.rot so the saved rotation matches.
        if (item.type == IVE_Settings.ItemType.BOOK)
        {
            item.go.transform.LookAt(Camera.main.transform);
            item.go.transform.Rotate(Vector3.up, 180);
            item.place.rot = item.go.transform.eulerAngles;
        }

        item.go.transform.SetParent(currentScene.Object3D.transform);

        IVE_Main.manager.Scenes[sceneIndex].object3dList.Add(item);
        IVE_Main.manager.AddAnimation(currentScene, item);
        IVE_Main.manager.AddActivable(currentScene, item);

        //Aggiungiamo il comando vocale
        if (!IsScene(item))
        {
            IVE_Main.manager.AddVoiceCommand("OggettoScena", item.id);
            IVE_Main.manager.SaveVoiceCommandFile(true);
        }

        XElement currentSceneEl = IVE_Main.manager.GetSceneElement(currentScene.id);
        // The scene's object3d element is created on first use.
        XElement obj3dEl = currentSceneEl.Element("object3d");
        if (obj3dEl == null)
        {
            obj3dEl = new XElement("object3d");
            currentSceneEl.Add(obj3dEl);
        }
        obj3dEl.Add(item.GetElement(false));
        IVE_Main.manager.Save();

        ItemListInit(item.id);
        StartCoroutine(UpdateAllValues(currentScene, item));
        return true;
    }

    void RemoveItem()
    {
        RemoveItemConfirm(OriginalItem);
    }

    void OnItemRemoved()
    {
        ItemListInit();
        Reset();
    }

    /// <summary>
    /// Refused while edits are unapplied because the copy is taken from OriginalItem, not
    /// EditedItem; the GameObject is cloned with Instantiate and goes through FinalizeAdd like a
    /// new item.
    /// </summary>
    void DuplicateItem()
    {
        if (Changes())
        {
            Engine.Message("Per duplicare l'item corrente bisogna prima applicare i cambiamenti o effettuare un reset");
            return;
        }
        IVE_Settings.Item newItem = new IVE_Settings.Item();
        newItem.CopyFrom(OriginalItem, false);
        newItem.go = Instantiate(OriginalItem.go);
        if (newItem.type == IVE_Settings.ItemType.MOVIE && !newItem.movie.playOnAwake)
            newItem.go.GetComponent<IVE_Movie>().Init();

        FinalizeAdd(IVE_Main.manager.currentScene, newItem);
    }


    /// <summary>
    /// For movies, waits until the player is prepared or reports an error, then makes the new item
    /// both OriginalItem and EditedItem and shows a message for 0.5 seconds.
    /// </summary>
    IEnumerator UpdateAllValues(IVE_Settings.Scene scene, IVE_Settings.Item item)
    {
        if (item.type == IVE_Settings.ItemType.MOVIE)
        {
            IVE_Movie fmp = item.go.GetComponent<IVE_Movie>();
            yield return new WaitWhile(() => (!fmp.HasError && !fmp.Prepared));
        }

        OriginalItem = new IVE_Settings.Item();
        EditedItem = new IVE_Settings.Item();

        OriginalItem.CopyFrom(item, false);
        EditedItem.CopyFrom(item, false);

        controller.ResetItem(EditedItem);
        StartCoroutine(DisplayMessage("Aggiunto l'oggetto " + item.id + " alla scena " + scene.id, .5f));
    }


    /// <summary>
    /// Appends "^n" to the text before the first '^' until the id is free, changing item.id in
    /// place: with "Lamp" and "Lamp^1" present, "Lamp" and "Lamp^1" both end as "Lamp^2".
    /// </summary>
    string GetName(IVE_Settings.Item item)
    {
        int count = 0;
        string name = item.id.Split('^')[0];
        int index = currentScene.object3dList.FindIndex(x => x.id == item.id);
        while (index >= 0)
        {
            count++;
            item.id = name + "^" + count.ToString();
            index = currentScene.object3dList.FindIndex(x => x.id == item.id);
        }
        return item.id;
    }

    bool IsScene(IVE_Settings.Item item)
    {
        if (item.type == IVE_Settings.ItemType.DATABASE && Path.GetFileName(Path.GetDirectoryName(item.path)) == "Scene")
            return true;

        return false;
    }

    /// <summary>
    /// Global mode shows the world position; local mode records the current position as anchor and
    /// shows zero, so Position reads the fields as offsets from it.
    /// </summary>
    void OnCoordinateButtonClicked(bool global)
    {
        if (global)
            controller.PositionV3Controller.SetValue(OriginalItem.go.transform.position);
        else
        {
            cameraCoordinateStartPos = OriginalItem.go.transform.position;
            controller.PositionV3Controller.SetValue(Vector3.zero);
        }
    }

    private Vector3 cameraCoordinateStartPos;
    void Position(Vector3 value)
    {
        if (GlobalCoordinate)
        {
            EditedItem.place.pos = value;
            OriginalItem.go.transform.position = value;
            return;
        }

        // Offsets run along the camera axes at the moment of the change: anchor (0,0,0), value
        // (1,0,2) and a camera aligned with world axes give (1,0,2).
        Vector3 newPos = cameraCoordinateStartPos +
                         Camera.main.transform.right.normalized * value.x +
                         Camera.main.transform.up.normalized * value.y +
                         Camera.main.transform.forward.normalized * value.z;

        EditedItem.place.pos = newPos;
        OriginalItem.go.transform.position = newPos;
    }

    /// <summary>
    /// "None" is always the first choice; OnItemSelected is detached while the value is set so
    /// rebuilding the list does not trigger SaveQuestion and Reset.
    /// </summary>
    void ItemListInit(string itemSelected = "None")
    {
        controller.SelectItemDrop.choices.Clear();
        controller.SelectItemDrop.choices.Add("None");

        foreach (IVE_Settings.Item item in currentScene.object3dList)
        {
            controller.SelectItemDrop.choices.Add(item.id);
        }

        controller.OnItemSelected -= OnItemSelected;
        controller.SelectItemDrop.value = itemSelected;
        controller.OnItemSelected += OnItemSelected;
    }

    /// <summary>
    /// Offers to save pending edits of the previous item before Reset builds the new EditedItem,
    /// which is returned to the controller.
    /// </summary>
    IVE_Settings.Item OnItemSelected(string value)
    {
        if(OriginalItem != null)
        {
            SaveQuestion();
        }

        Reset();

        return EditedItem;
    }

    private void OpenMovieSettings()
    {
        controller.ShowButtons(false);
        movieSettingsController.WindowController.SetTitleWindow($"{EditedItem.id} movie settings");
        UIManager.ShowAndInitializeBySideWindow<MovieSettingsController, IVE_Settings.Movie>(controller, EditedItem.movie);
    }
    
    private void OpenSelectionOptions()
    {
        // The edited item's own id is passed in the list, so it is kept out of the choices.
        selectionWindowController.InitializeRenderers(currentScene, new List<string> { EditedItem.id });
        selectionWindowController.WindowController.SetTitleWindow("Select an objet to play on");
        UIManager.ShowBySideWindow<MovieSettingsController,IveSelectionWindowController>(false);
    }

    /// <summary>
    /// Switching off an item that already plays on another object needs the PlayOnObjectOff
    /// coroutine; otherwise only the flag changes and the panel refreshes.
    /// </summary>
    private void OnPlayObjectChanged(bool value)
    {
        //nel caso l'item sia gia da parent e l'untente prema off
        if (EditedItem.movie.objectToPlayRoot && !value)
        {
            StartCoroutine(PlayOnObjectOff());
            return;
        }

        EditedItem.movie.playOnObject = value;
        controller.ResetItem(EditedItem);
    }
    protected override IEnumerator PlayOnObjectOff()
    {
        // Waits for the base coroutine to finish before saving and refreshing the settings panel
        // and toolbar.
        yield return StartCoroutine(base.PlayOnObjectOff());

        ApplyChanges(false);
        movieSettingsController.Initialize(EditedItem.movie);
        movieSettingsController.ToolbarController.SetMovie(EditedItem.go.GetComponent<IVE_Movie>());
        controller.ResetItem(EditedItem);
    }

    /// <summary>
    /// Requires a Renderer; the previous target is removed first, via DestroyPlayOnObject if the
    /// movie already plays on an object, otherwise by destroying the item's own GameObject.
    /// </summary>
    private void SetObjectToPlay(GameObject objectToPlay, string path)
    {
        if (!objectToPlay.GetComponent<Renderer>())
        {
            Engine.Message($"Could not find Renderer component in GameObject {objectToPlay.name}");
            return;
        }

        if(EditedItem.movie.objectToPlayRoot)
            EditedItem.movie.DestroyPlayOnObject();
        else
            Destroy(EditedItem.go);

        EditedItem.movie.Reset();
        EditedItem.movie.path = path;
        EditedItem.movie.playOnObject = true;
        StartCoroutine(FinalizeSetObjectToPlay());
    }

    /// <summary>
    /// On success OriginalItem shares the new GameObject, playback is stopped once prepared or
    /// failed, and the change is saved; on failure nothing further happens.
    /// </summary>
    IEnumerator FinalizeSetObjectToPlay()
    {
        //Crea il movie sull'oggetto scelto
        if (IVE_Main.IVE_Loader.CreateMovieOnObject(EditedItem, IVE_Main.manager.GetCurrentScene()))
        {
            OriginalItem.go = EditedItem.go;
            IVE_Movie fmp = EditedItem.go.GetComponent<IVE_Movie>();
            yield return new WaitWhile(() => (!fmp.HasError && !fmp.Prepared));
            fmp.Stop();

            movieSettingsController.Initialize(EditedItem.movie);
            movieSettingsController.ToolbarController.SetMovie(fmp);
            ApplyChanges(false);
        }
    }

    /// <summary>
    /// Reports no changes when either copy is missing, e.g. with "None" selected.
    /// </summary>
    protected override bool Changes()
    {
        if (OriginalItem == null || EditedItem == null)
            return false;

        return !OriginalItem.Equals(EditedItem);
    }

    /// <summary>
    /// Skipped while CanUpdate is false; the edit dropdowns are re-copied only when the list update
    /// reports a change.
    /// </summary>
    void LateUpdate()
    {
        if (!CanUpdate)
            return;

        if (UpdateNdiList(controller.NdiSourceDrop))
            controller.EditNdiInputDrop.choices = new List<string>(controller.NdiSourceDrop.choices);
        if (UpdateVideoList(controller.VideoInputDrop))
            controller.EditVideoInputDrop.choices = new List<string>(controller.VideoInputDrop.choices);

        if (currentScene != IVE_Main.manager.GetCurrentScene())
        {
            Init();
        }

        SetTitle();
    }
}
