/*
 * Drives an editor window for the items of the carousel that the manager reports as current. The
 * controller's events write into EditedItem, an in-memory copy, while OriginalItem holds the last
 * saved state; Changes compares the two and Reset copies OriginalItem back. Each LateUpdate
 * refreshes the video and NDI source lists, re-reads the current carousel, follows the wheel's
 * selected item and locks or unlocks fields depending on whether the wheel has an item detached to
 * the foreground. Adding an item runs as a coroutine that loads and checks the item in the wheel
 * before writing its XML element and voice command, and reordering rewrites the whole carousel
 * element.
 */
using System.Xml.Linq;
using System.Collections;
using InfiniteWheel;
using UnityEngine;
using UnityEngine.UIElements;

public class FitoutCarouselItemAction : BaseAction
{
    /// <summary>
    /// Window controller fetched in Start; every handler reads and writes the UI through it.
    /// </summary>
    FitoutCarouselItemController           controller;
    /// <summary>
    /// Carousel last reported by the manager; null when there is none, and then GetCurrentCarousel
    /// disables this component.
    /// </summary>
    IVE_Settings.Carousel                  currentCarousel;
    /// <summary>
    /// Scroll of currentCarousel's wheel, cleared to null together with it.
    /// </summary>
    IVE_InfiniteWheelScroll scroll;
    /// <summary>
    /// Offset captured when switching to camera-relative input; OffsetPosition adds the camera-axis
    /// input to this base.
    /// </summary>
    Vector3 cameraCoordinateStartPos;

    // IWindowController interface
    public override bool MouseOver          => controller.MouseOver;
    protected override TabController tabController      => controller.tabController;

    // ICoordinateController interface
    public override bool GlobalCoordinate   => controller.PositionV3Controller.GlobalCoordinate;

    protected void Start()
    {
        base.Start();

        removeitem_callback              = OnItemRemoved;

        controller                       = UIManager.GetWindowController<FitoutCarouselItemController>();
        InitWindowController(controller.WindowController);

        // These lambdas write straight into EditedItem and its step[0], so they rely on Reset
        // having created EditedItem and on the item having at least one step.
        controller.OnChangeIdFieldChanged += value => EditedItem.id = value;
        controller.OnChangeDescriptionFieldChanged += value => EditedItem.description = value;
        controller.OnItemSelected        += OnItemSelected;
        controller.OnScaleChanged        += OnItemScale;
        controller.OnAnimationTimeChanged+= value => EditedItem.step[0].animationTime = value;
        controller.OnClickItButton       += () => StartCoroutine(ClickSimulation());
        controller.OnCarouselPositionChanged += CarouselPositionChanged;
        controller.OnCoordinateButtonClicked += OnCoordinateButtonClicked;
        controller.OnPositionChanged     += OffsetPosition;
        controller.OnRotationChanged     += OffsetRotation;
        controller.OnOffsetScaleChanged  += OffsetScale;

        controller.OnArcPathChanged      += value => EditedItem.step[0].arc = value;

        // The passed value is ignored; the selection is read from the dropdown's index instead.
        controller.OnEditVideoInputDropChanged += value => VideoSelection(controller.EditVideoInputDrop.index);
        controller.OnEditNdiInputDropChanged   += NdiSelection;

        // The book editor takes over while this window is collapsed; OnHideBookWindow restores it
        // and unsubscribes itself, so the handler does not pile up across repeated edits.
        controller.OnEditBookButton      += () =>
        {
            CollapseAndDisable();

            UIManager.ShowWindowBottomLeft<FitoutCarouselItemController>();
            ActionManager.Instance.BookAction.Edit(EditedItem);
            ActionManager.Instance.BookAction.CloseWindowController.OnHideWindow += OnHideBookWindow;
        };

        controller.OnAddButton           += AddItem;
        controller.OnResetButton         += Reset;
        controller.OnApplyButton         += ApplyChanges;
        controller.OnRemoveItemButton    += RemoveItem;
    }

    void OnItemScale(Vector3 scale)
    {
        // An editedItemIndex below zero means no item is selected (SetCurrentItem sets -1), so
        // scale input is dropped.
        if(currentCarousel.editedItemIndex < 0)
            return;

        EditedItem.place.scale = scale;
        EditedItem.SetLocalScale();
    }

    void OnHideBookWindow()
    {
        RiseAndEnable();

        ActionManager.Instance.BookAction.CloseWindowController.OnHideWindow -= OnHideBookWindow;
    }

    /// <summary>
    /// Open() rebuilds the lists first; the item is then selected by id in the dropdown and tab 1
    /// is shown.
    /// </summary>
    public void Open(IVE_Settings.Item item)
    {
        Open();

        controller.SelectItemDrop.value = item.id;
        controller.tabController.OpenTab(1);
    }

    public override void Open()
    {
        Init();
        UIManager.ShowWindow<FitoutCarouselItemController>(10,50,false);

        UpdatePylon();
    }

    /// <summary>
    /// The carousel is fetched first because ItemListInit and Reset both read currentCarousel.
    /// Values are set without notify so filling the dropdowns does not fire selection handlers.
    /// </summary>
    void Init()
    {
        GetCurrentCarousel();
        controller.Initialize(false);

        InitVideoList(controller.VideoInputDrop);
        // The edit dropdown gets its own copy of the choices; LateUpdate re-copies them whenever
        // the source list changes.
        controller.EditVideoInputDrop.choices = new System.Collections.Generic.List<string>(controller.VideoInputDrop.choices);
        if(controller.VideoInputDrop.choices.Count > 0)
        {
            controller.VideoInputDrop.SetValueWithoutNotify(controller.VideoInputDrop.choices[0]);
            controller.EditVideoInputDrop.SetValueWithoutNotify(controller.VideoInputDrop.choices[0]);
        }

        InitNdiList(controller.NdiSourceDrop);
        controller.EditNdiInputDrop.choices = new System.Collections.Generic.List<string>(controller.NdiSourceDrop.choices);
        if(controller.NdiSourceDrop.choices.Count > 0)
        {
            controller.NdiSourceDrop.SetValueWithoutNotify(controller.NdiSourceDrop.choices[0]);
            controller.EditNdiInputDrop.SetValueWithoutNotify(controller.NdiSourceDrop.choices[0]);
        }

        ItemListInit();
        Reset();
    }

    protected override void Reset()
    {
        // With no current carousel there is no wheel or item to restore.
        if (currentCarousel == null) return;

        // A playing animation is stopped and a detached item reattached before the form is
        // restored, so the wheel is back in its resting state.
        var go = scroll.GetChoosenObject();
        if(!ReferenceEquals(go, null))
        {
            IVE_Animation anim = go.GetComponent<IVE_Animation>();
            if (anim.playing) anim.Stop();
        }

        if (scroll.detached)
            scroll.Attach();

        ResetVideoSelection();
        controller.ResetItem(OriginalItem);

        // The slider shows the edited item's position in itemList.
        controller.CarouselPosSlider.SetValueWithoutNotify(currentCarousel.editedItemIndex);

        // The first Reset may run before any item exists, so it may have to create the instance.
        if(EditedItem == null)
            EditedItem = new IVE_Settings.Item();
       
        EditedItem.CopyFrom(OriginalItem);
        EditedItem.SetLocalScale();
        // Prompt text built with the current id, shown when unsaved changes must be confirmed.
        saveMsg = "Vuoi salvare le modifiche dell'Item " + EditedItem.id + "?";

        // Reapplies the coordinate mode so the position field shows either the stored offset or
        // zero for camera-relative input.
        OnCoordinateButtonClicked(GlobalCoordinate);
    }

    /// <summary>
    /// Selection and reorder handlers are detached while choices and slider change, so programmatic
    /// updates do not run them, and are reattached at the end.
    /// </summary>
    void ItemListInit(string nameSelected = "None")
    {
        controller.OnItemSelected               -= OnItemSelected;
        controller.OnCarouselPositionChanged    -= CarouselPositionChanged;

        controller.SelectItemDrop.choices.Clear();
        // "None" sits at choice 0, so dropdown choices are shifted by one against itemList, while
        // the slider uses itemList indices. Example: items A,B,C and nameSelected "B" give choices
        // None,A,B,C, index 1 and highValue 2; an unknown name leaves index 0.
        controller.SelectItemDrop.choices.Add("None");

        int index = 0;
        if (currentCarousel != null)
        {
            for (int i=0; i < currentCarousel.itemList.Count; i++)
            {
                controller.SelectItemDrop.choices.Add(currentCarousel.itemList[i].id);
                if(currentCarousel.itemList[i].id == nameSelected)
                    index = i;
            }

            controller.SelectItemDrop.value = nameSelected;

            controller.CarouselPosSlider.highValue = currentCarousel.itemList.Count - 1;
        }
        else
            controller.CarouselPosSlider.highValue = 0;

        controller.CarouselPosSlider.SetValueWithoutNotify(index);

        controller.OnItemSelected               += OnItemSelected;
        controller.OnCarouselPositionChanged    += CarouselPositionChanged;
    }

    /// <summary>
    /// Returns the newly edited item to the controller; the slider follows editedItemIndex, which
    /// is -1 when SetEditedItem finds no item for the chosen value.
    /// </summary>
    IVE_Settings.Item OnItemSelected(string value)
    {
        SetCurrentItem(false);
        controller.CarouselPosSlider.SetValueWithoutNotify(currentCarousel.editedItemIndex);

        return EditedItem;
    }

    /// <summary>
    /// Called every LateUpdate; a "(*)" prefix marks unsaved edits.
    /// </summary>
    void SetTitle()
    {
        string str = "Carousel: " + currentCarousel.id;
        
        if (controller.SelectItemDrop.value != "None")
            str += "; Item: " + controller.SelectItemDrop.value;

        if (Changes())
            str = "(*)" + str;

        controller.WindowController.SetTitleWindow(str);
    }

    /// <summary>
    /// The base AddItem overload returning false stops the add before any coroutine starts.
    /// </summary>
    void AddItem()
    {
        var item = controller.GetItemToAdd();
        if(!AddItem(item, controller.VideoInputDrop.index, controller.NdiSourceDrop.value))
            return;

        StartCoroutine(AddItemToCarousel(item, currentCarousel));
    }

    public bool ItemAdded   { get; protected set; }
    /// <summary>
    /// Public coroutine that can target any carousel; ItemAdded is true only when it reaches the
    /// end, so callers can check it after yielding on it.
    /// </summary>
    public IEnumerator AddItemToCarousel(IVE_Settings.Item item, IVE_Settings.Carousel carousel)
    {
        ItemAdded = false;
        // A duplicate id is rejected before anything is changed.
        if (carousel.itemList.FindIndex(x => x.id == item.id) >= 0)
        {
            Engine.Message("Un oggetto con id " + item.id + System.Environment.NewLine +
                           "Esiste gia' nel Carousel " + carousel.id);
            yield break;
        }

        controller.SelectItemDrop.index = 0;

        if(currentCarousel == null)
            currentCarousel = carousel;

        item.parentType = IVE_Settings.ParentType.CAROUSEL;

        // The caller's item is copied, and only the copy gets the appended Foreground step.
        IVE_Settings.Item newItem = new IVE_Settings.Item();
        newItem.CopyFrom(item);
        newItem.step.Add(new IVE_Settings.Foreground());

        if (item.type == IVE_Settings.ItemType.DATABASE)
            newItem.path = System.IO.Path.Combine(newItem.path, newItem.id + ".xml");

        newItem.SetRelativePath();

        // The item joins the list and the whole wheel is reloaded with loader errors hidden; the
        // wheel's error text is captured right after Load for use if the item fails.
        carousel.itemList.Add(newItem);
        IVE_Main.IVE_Loader.ShowError = false;
        carousel.WheelCarousel.Load();
        string error = carousel.WheelCarousel.error;
        yield return StartCoroutine(IVE_Main.IVE_Loader.CheckItemErrors(carousel.itemList));
        yield return new WaitForSeconds(0.5f);

        // No GameObject after loading means the load failed: the loader's error is shown and the
        // item leaves the list.
        if(ReferenceEquals(newItem.go, null))
        {
            Engine.Message(error);
            carousel.itemList.Remove(newItem);
            yield break;
        }

        if(!newItem.go.GetComponent<Collider>())
        {
            Engine.Message("Non trovo la componente Collider nell'item " + newItem.id);
            IVE_Main.IVE_Loader.RemoveObject(newItem, false);
            yield break;
        }

        // The scene name is read from the carousel object's grandparent transform.
        string sceneName = carousel.go.transform.parent.parent.name;
        XElement sceneElement = IVE_Main.manager.GetSceneElement(sceneName);
        if(sceneElement == null)
        {
            Engine.Message("Non trovo la scena " + sceneName + " del carousel " + carousel.id);
            IVE_Main.IVE_Loader.RemoveObject(newItem, false);
            yield break;
        }

        XElement carouselElement = IVE_Main.manager.GetSceneCarouselElement(sceneElement, carousel.id);
        if(carouselElement == null)
        {
            Engine.Message("Non trovo il carousel " + carousel.id);
            IVE_Main.IVE_Loader.RemoveObject(newItem, false);
            yield break;
        }

        // The new element goes before a <config> child if there is one, otherwise at the end of
        // the carousel element.
        XElement configElement = carouselElement.Element("config");
        if(configElement == null)
            carouselElement.Add(newItem.GetElement(true));
        else
            configElement.AddBeforeSelf(newItem.GetElement(true));

        IVE_Main.manager.Save();

        IVE_Main.manager.AddVoiceCommand("OggettoCarousel", newItem.id);
        IVE_Main.manager.SaveVoiceCommandFile();

        Engine.Message("Aggiunto l'oggetto " + newItem.id + " al carousel " + carousel.id);

        // OriginalItem becomes a fresh copy of the saved item, so Changes compares against what
        // was written.
        OriginalItem = new IVE_Settings.Item();
        OriginalItem.CopyFrom(newItem);

        // The new item becomes the edited one, as a selection makes it (SetCurrentItem).
        EditedItem = carousel.SetEditedItem(newItem.id);

        controller.ResetItem(EditedItem);
        ItemListInit(newItem.id);

        ItemAdded = true;
    }

    void RemoveItem()
    {
        // Removal uses OriginalItem, so it targets the saved id even if the id field has been
        // edited.
        RemoveItemConfirm(OriginalItem);
    }

    void OnItemRemoved()
    {
        ItemListInit();
        Reset();
    }

    protected override bool Changes()
    {
        // With no item or carousel nothing counts as changed; otherwise the two items are compared
        // with Equals.
        if(EditedItem == null || currentCarousel == null)   return false;
        else                                                return !EditedItem.Equals(OriginalItem);
    }

    void LateUpdate()
    {
        if (!CanUpdate) return;

        // The edit dropdowns are re-copied only when the source list update reports a change.
        if(UpdateNdiList(controller.NdiSourceDrop))
            controller.EditNdiInputDrop.choices = new System.Collections.Generic.List<string>(controller.NdiSourceDrop.choices);

        if(UpdateVideoList(controller.VideoInputDrop))
            controller.EditVideoInputDrop.choices = new System.Collections.Generic.List<string>(controller.VideoInputDrop.choices);

        GetCurrentCarousel();
        UpdateCurrentEditedItem();
        SetTitle();
    }

    void GetCurrentCarousel()
    {
        var carousel = IVE_Main.manager.GetCurrentCarousel();
        // The item list is rebuilt only when the manager's current carousel changes or there is
        // none; with no carousel, updates stop by disabling this component until a carousel is
        // current again.
        if(currentCarousel != carousel || carousel == null)
        {
            currentCarousel = carousel;
            ItemListInit();

            if (currentCarousel == null)
            {
                scroll = null;
                enabled = false;
            }
            else
            {
                scroll = currentCarousel.WheelCarousel.Scroll;
                enabled = true;
            }
        }
    }

    void UpdateCurrentEditedItem()
    {
        if(currentCarousel == null) return;

        // Nothing is synced while the chosen wheel object is animating, so state is not read
        // mid-transition.
        var go = scroll.GetChoosenObject();
        if(!ReferenceEquals(go, null))
        {
            IVE_Animation anim = go.GetComponent<IVE_Animation>();
            if (anim.playing) return;
        }

        var item = currentCarousel.GetEditedItem();

        // When the wheel's edited item differs by id, SetCurrentItem(true) re-selects from the
        // dropdown value and resets the form.
        if (item != null && item.id != EditedItem.id)
            SetCurrentItem(true);

        UpdatePylon();

        // While an item is detached to the foreground only the offset controls stay usable: tab 0,
        // removal, source, id and position fields are locked until it is reattached.
        if(scroll.detached)
        {
            // se sono attaccato al foreground, controllo se e' cambiata la selezione dell'item
            if(scroll.DetachedItem.itemIve.id != controller.SelectItemDrop.value)
                controller.SelectItemDrop.value = scroll.DetachedItem.itemIve.id;

            controller.tabController.OpenTab(1);
            controller.tabController.DisableTab(0);
            
            controller.RemoveItemBtn.SetEnabled(false);
            controller.EditVideoInputDrop.SetEnabled(false);
            controller.EditNdiInputDrop.SetEnabled(false);
            controller.SelectItemDrop.SetEnabled(false);
            controller.ChangeIdField.SetEnabled(false);
            controller.ChangeDescriptionField.SetEnabled(false);
            controller.CarouselPosSlider.SetEnabled(false);
            controller.ScaleV3.SetEnabled(false);
            controller.EditBookBtn.SetEnabled(false);

            controller.EnableForeground(true);
        }
        else
        {
            controller.tabController.EnableTab(0);
            
            controller.RemoveItemBtn.SetEnabled(true);
            controller.EditVideoInputDrop.SetEnabled(true);
            controller.EditNdiInputDrop.SetEnabled(true);
            controller.SelectItemDrop.SetEnabled(true);
            controller.ChangeIdField.SetEnabled(true);
            controller.ChangeDescriptionField.SetEnabled(true);
            controller.CarouselPosSlider.SetEnabled(true);
            controller.ScaleV3.SetEnabled(true);
            controller.EditBookBtn.SetEnabled(true);

            controller.EnableForeground(false);
        }
    }

    void SetCurrentItem(bool needReset)
    {
        // Unsaved edits are offered for saving before EditedItem is replaced.
        if(Changes())
            SaveQuestion(true);

        EditedItem = currentCarousel.SetEditedItem(controller.SelectItemDrop.value);
        if (EditedItem != null)
        {
            // OriginalItem must already exist here; it takes the newly selected item's values as
            // the saved baseline.
            OriginalItem.CopyFrom(EditedItem);
            if (needReset)
            {
                controller.SelectItemDrop.SetValueWithoutNotify(EditedItem.id);
                Reset();
            }
        }
        else
            currentCarousel.editedItemIndex = -1;
    }

    void UpdatePylon()
    {
        // The pylon is shown only for a current carousel with no items.
        if(FitoutCarouselEditAction.Pylon_Carousel)
            FitoutCarouselEditAction.Pylon_Carousel.SetActive(currentCarousel != null && 
                                                              currentCarousel.itemList.Count == 0);
    }

    protected override void OnHide()
    {
        // The pylon is hidden before the base hide logic runs.
        FitoutCarouselEditAction.Pylon_Carousel.SetActive(false);
        base.OnHide();
    }

    /// <summary>
    /// Replays a click on the saved item: a running animation is stopped, a detached item is
    /// clicked back first, and unless that was the item itself the wheel scrolls to it and it is
    /// clicked.
    /// </summary>
    IEnumerator ClickSimulation()
    {
        var scrollChoosenObject = scroll.GetChoosenObject();
        var scrollAnimation = scrollChoosenObject.GetComponent<IVE_Animation>();
        if (scrollAnimation.playing)
        {
            scrollAnimation.Stop();
            // A background-state stop still needs the item to finish reattaching before the next
            // click.
            if(scrollAnimation.fbStatus == IVE_Animation.ForeBack.Background)
                yield return new WaitWhile(()=> scroll.detached);
        }

        if (scroll.detached)
        {
            IVE_Main.Click(scrollChoosenObject);

            yield return new WaitWhile(() => scrollAnimation.playing);
            if (scrollChoosenObject == OriginalItem.go)
                yield break;
        }

        scroll.MoveToObject(OriginalItem.id);
        yield return new WaitWhile(() => scroll.Moving());

        IVE_Main.Click(OriginalItem.go);
        yield return new WaitWhile(() => scrollAnimation.playing);
    }

    void OnCoordinateButtonClicked(bool global)
    {
        if(currentCarousel.editedItemIndex < 0) return;

        // Global mode shows the stored offset. Local mode keeps it as base and zeroes the field,
        // so input is a delta along camera axes.
        if(global)
        {
            controller.PositionV3Controller.SetValue(EditedItem.step[0].offsetPos);
            return;
        }

        cameraCoordinateStartPos = EditedItem.step[0].offsetPos;
        controller.PositionV3Controller.SetValue(Vector3.zero);
    }

    void OffsetPosition(Vector3 value)
    {
        if(currentCarousel.editedItemIndex < 0) return;

        // Example of the local case: base (1,0,0), camera right along world x, input (2,0,0) gives
        // offset (3,0,0). Each call adds the input to the same base, so values do not accumulate
        // between calls.
        if (GlobalCoordinate)
            EditedItem.step[0].offsetPos = value;
        else
            EditedItem.step[0].offsetPos = cameraCoordinateStartPos       + 
                                           Camera.main.transform.right.normalized   * value.x +
                                           Camera.main.transform.up.normalized      * value.y +
                                           Camera.main.transform.forward.normalized * value.z;

        UpdateForegroundPlace();
    }

    void OffsetRotation(Vector3 value)
    {
        if(currentCarousel.editedItemIndex < 0) return;

        EditedItem.step[0].offsetRot = value;
        UpdateForegroundPlace();
    }
    
    void OffsetScale(Vector3 value)
    {
        if(currentCarousel.editedItemIndex < 0) return;

        EditedItem.step[0].offsetScale = value;
        UpdateForegroundPlace();
    }

    void UpdateForegroundPlace()
    {
        // Only the item detached to the foreground and not animating is moved, using the
        // animation's pose for step[0], so edits show at once.
        if(scroll && scroll.DetachedItem && scroll.DetachedItem.gameObject == EditedItem.go)
        {
            var anim = EditedItem.go.GetComponent<IVE_Animation>();
            if(!anim.playing)
            {
                EditedItem.go.transform.position    = anim.Position(EditedItem.step[0]);
                EditedItem.go.transform.eulerAngles = anim.Rotation(EditedItem.step[0]);
                EditedItem.go.transform.localScale  = anim.Scale(EditedItem.step[0]);
            }
        }
    }

    void CarouselPositionChanged(int selectedIndex, int previousIndex)
    {
        // Negative indices, an empty wheel or no selected item leave the order unchanged.
        if (selectedIndex < 0 || previousIndex < 0) return;
        if (currentCarousel.WheelCarousel.Controller.items.Count == 0) return;
        if(currentCarousel.editedItemIndex < 0) return;

        // The two slots are swapped, not shifted: moving position 2 to 0 in A,B,C gives C,B,A.
        // Wheel items, itemList entries and carouselControllerIndex values are swapped together so
        // they stay aligned.
        InfiniteWheelItem wheelItem = currentCarousel.WheelCarousel.Controller.items[previousIndex];
        InfiniteWheelItem wheelNext = currentCarousel.WheelCarousel.Controller.items[selectedIndex];
        currentCarousel.WheelCarousel.Controller.items[selectedIndex] = wheelItem;
        currentCarousel.WheelCarousel.Controller.items[previousIndex] = wheelNext;

        IVE_Settings.Item item = currentCarousel.itemList[previousIndex];
        IVE_Settings.Item next = currentCarousel.itemList[selectedIndex];
        currentCarousel.itemList[selectedIndex] = item;
        currentCarousel.itemList[previousIndex] = next;

        int index = next.carouselControllerIndex;
        next.carouselControllerIndex = item.carouselControllerIndex;
        item.carouselControllerIndex = index;

        // The whole carousel element is rewritten because the order of several items changed.
        IVE_Main.manager.GetCurrentSceneCarouselElement().ReplaceWith(currentCarousel.GetElement(false));
        IVE_Main.manager.Save();

        currentCarousel.SetEditedItem(item.id);
        OriginalItem.CopyFrom(EditedItem);

        controller.SelectItemDrop.value = item.id;
    }

    protected override void ApplyChanges()
    {
        // The XML element is found by the saved id, since the edited id may differ.
        XElement itemElement = IVE_Main.manager.GetCurrentCarouselItemElement(OriginalItem.id);
        if(itemElement == null)
        {
            Engine.Message("Non trovo l'elemento <item id=\"" + OriginalItem.id + "\"> nel file xml" + IVE_Main.IveSceneManager);
            return;
        }

        if(EditedItem.id != OriginalItem.id)
        {
            // A rename is rejected if another item already uses the new id; the voice command and
            // GameObject name follow the new id.
            if (currentCarousel.itemList.FindIndex(x => x != EditedItem && x.id == EditedItem.id) >= 0)
            {
                Engine.Message("Un item con id " + EditedItem.id + System.Environment.NewLine +
                               "Esiste gia' nel Carousel corrente " + currentCarousel.id);
                return;
            }

            IVE_Main.manager.RenameVoiceCommand("OggettoCarousel", OriginalItem.id, EditedItem.id);
            IVE_Main.manager.SaveVoiceCommandFile();

            OriginalItem.id = OriginalItem.go.name = EditedItem.id;
            ItemListInit(EditedItem.id);
        }

        // The step is also copied into the item held by the object's IVE_Item component.
        EditedItem.go.GetComponent<IVE_Item>().Item.step[0].CopyFrom(EditedItem.step[0]);

        IVE_Animation anim          = EditedItem.go.GetComponent<IVE_Animation>();
        // The object's current pose becomes the animation target, so the placement shown is what
        // later animations move to.
        anim.targetPos              = EditedItem.go.transform.position;
        anim.targetRot.eulerAngles  = EditedItem.go.transform.eulerAngles;
        anim.journeyTime            = EditedItem.step[0].animationTime;

        // Inserting the new element after the old one before removing it keeps the item's position
        // in the file.
        itemElement.AddAfterSelf(EditedItem.GetElement(true));
        itemElement.Remove();
        IVE_Main.manager.Save();
        // After saving, OriginalItem matches EditedItem, so Changes reports no edits.
        OriginalItem.CopyFrom(EditedItem);

        Engine.Message("Aggiornati i dati dell'item " + EditedItem.id + System.Environment.NewLine + "Per il Carousel " + currentCarousel.id);
    }
}
