/*
 * Base class for the editor windows: it binds a WindowController, tracks whether the window is
 * open, and asks about unsaved edits when the window hides or the application tries to quit. A
 * subclass calls InitWindowController, then overrides Changes, ApplyChanges and Reset; hiding
 * raises OnHide, which calls SaveQuestion, which opens a yes/no dialog whose answer comes back to
 * SaveChanges. On quit, WantsToQuit blocks the first attempt while an open window has edits, and
 * the dialog answer then starts QuitDelay to quit again. It also has helpers for adding and
 * removing items and for keeping NDI and live-camera dropdowns in step with the available sources.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using TMPro;
using System.IO;
using System.Linq;
using Klak.Ndi;
using RenderHeads.Media.AVProLiveCamera;

public class BaseAction : MonoBehaviour
{
    /// <summary>
    /// Text of the save dialog built by SaveMessage.
    /// </summary>
    protected string saveMsg = "";

    /// <summary>
    /// Empty until InitWindowController has supplied a controller.
    /// </summary>
    public string Title => windowController == null ? "" : windowController.Title;

    /// <summary>
    /// Reads through windowController, so it needs InitWindowController to have run first.
    /// </summary>
    public bool IsOpen => !windowController.CloseWindowController.IsWindowHide;
    public virtual bool MouseOver => false;

    public virtual bool GlobalCoordinate => true;

    /// <summary>
    /// Baseline item kept beside EditedItem; PlayOnObjectOff updates both and ResetVideoSelection
    /// reads this one to restore the video input.
    /// </summary>
    protected IVE_Settings.Item OriginalItem = new IVE_Settings.Item();
    protected IVE_Settings.Item EditedItem = new IVE_Settings.Item();

    private bool Initialized = false;

    /// <summary>
    /// Once true, OnHide no longer prompts and SaveChanges ends by scheduling Application.Quit.
    /// </summary>
    protected bool wantsToQuit = false;
    /// <summary>
    /// Lets WantsToQuit show the save dialog only on the first blocked quit.
    /// </summary>
    private bool firstWantsToQuit = true;

    /// <summary>
    /// Set by SaveQuestion and read by SaveChanges to decide whether a declined save rolls edits
    /// back.
    /// </summary>
    private bool saveWithReset = true;
    public WindowController windowController { get; protected set; }

    public CloseWindowController CloseWindowController => windowController.CloseWindowController;
    protected virtual TabController tabController => null;
    public bool CollapsedAndDisabled => windowController.CollapseController.CollapsedAndDisabled && TabButtonsHide();
    /// <summary>
    /// Initialized is tested first, so this is safe to read before a controller is bound, where
    /// IsOpen alone would not be.
    /// </summary>
    protected bool CanUpdate => Initialized && IsOpen;
    /// <summary>
    /// Called by the RemoveItem coroutine right after the object is removed, so it must be assigned
    /// before a removal is confirmed.
    /// </summary>
    protected RemoveItemCallback removeitem_callback;
    protected delegate void RemoveItemCallback();
    protected IVE_Settings.Item itemToRemove = null;

    /// <summary>
    /// Opens a request dialog whose answer is sent to SaveChanges.
    /// </summary>
    private void SaveMessage() => Engine.window.AttivaMessaggio(WindowType.Richiesta, SaveChanges, saveMsg);

    protected void Start()
    {
        // Subscribes every instance to the quit request.
        Application.wantsToQuit += WantsToQuit;
    }

    protected void InitWindowController(WindowController w)
    {
        windowController = w;
        // Ties the hide event to OnHide, which is the path by which closing a window leads to the
        // save prompt.
        windowController.CloseWindowController.OnHideWindow += OnHide;
        Initialized = true;
    }

    bool WantsToQuit()
    {
        // A hidden window never blocks quitting.
        if (!IsOpen) return true;

        wantsToQuit = true;
        // With no edits, quitting goes ahead even though wantsToQuit is now set.
        if (!Changes())
            return true;
        if (firstWantsToQuit)
        {
            firstWantsToQuit = false;
            SaveMessage();
        }
        // Quit is cancelled; the dialog answer reaches SaveChanges, which starts QuitDelay to quit
        // again.
        return false;
    }

    protected IEnumerator QuitDelay()
    {
        // Waits 0.3 seconds before calling Application.Quit again.
        yield return new WaitForSeconds(0.3F);
        Application.Quit();
    }

    public virtual void Close()
    {
        // Before InitWindowController there is no controller to hide, so this does nothing.
        if (!Initialized) return;
        windowController.CloseWindowController.HideWindow();
    }

    protected virtual void OnHide()
    {
        // While quitting, the prompt is already handled by WantsToQuit, so hiding does not ask a
        // second time.
        if (wantsToQuit)
            return;
        SaveQuestion();
    }

    public void SaveQuestion(bool withReset = true)
    {
        // For example, SaveQuestion(false) followed by a No answer leaves the edits in place,
        // while the default true rolls them back through Reset.
        saveWithReset = withReset;
        if (Changes())
            SaveMessage();
    }

    protected virtual void SaveChanges(WindowButton button, int key, string value)
    {
        // Si is the yes button; any other answer skips ApplyChanges and resets only when
        // saveWithReset or wantsToQuit is set.
        if (button == WindowButton.Si)
            ApplyChanges();
        else
        if (saveWithReset || wantsToQuit)
            Reset();

        // Runs for every answer, before the quit check.
        Engine.camera.enabled = true;

        if (wantsToQuit) StartCoroutine(QuitDelay());
    }

    public virtual void Open()
    {
    }

    protected virtual bool Changes() => false;
    protected virtual void ApplyChanges()
    {
    }
    protected virtual void Reset()
    {
    }

    protected void CollapseAndDisable()
    {
        // The rect is stored before the size is set to zero, so RiseAndEnable can put it back with
        // RestoreRect.
        windowController.StoreRect();
        windowController.Size = Vector2.zero;
        windowController.CollapseController.EnableCollapseButton(false);
        tabController?.HideTabButtons();
        windowController.CollapseController.Collapse(true);
    }

    protected void RiseAndEnable()
    {
        windowController.CollapseController.EnableCollapseButton(true);
        tabController?.ShowTabButtons();
        windowController.CollapseController.Collapse(false);
        windowController.RestoreRect();
    }

    protected bool TabButtonsHide()
    {
        // With no tab controller there are no tab buttons, so this counts as hidden.
        if (tabController == null) return true;
        return tabController.TabButtonsHide;
    }

    protected bool AddItem(IVE_Settings.Item item, int videoInputIndex, string ndiSourceValue)
    {
        // Edits item in place and returns false, after a message, when the type is NONE or a
        // file-based item has no path.
        if (item.type == IVE_Settings.ItemType.NONE)
        {
            Engine.Message("Specificare il tipo dell'oggetto da inserire!");
            return false;
        }
        else
        {
            if (item.type == IVE_Settings.ItemType.VIDEO)
            {
                // For example, index 2 gives path "2" and id "video_source_2".
                item.path = videoInputIndex.ToString();
            }
            else if (item.type == IVE_Settings.ItemType.NDI)
            {
                item.path = ndiSourceValue;
            }
            else if (item.path.Length == 0)
            {
                Engine.Message("Specificare il path dell'oggetto da inserire!");
                return false;
            }



            if (item.type == IVE_Settings.ItemType.VIDEO)
            {
                item.id = "video_source_" + item.path;
            }
            else if (item.type == IVE_Settings.ItemType.NDI)
            {
                item.id = item.path;
            }
            else if (item.id.Length == 0)
            {
                item.id = Path.GetFileNameWithoutExtension(item.path);
            }
        }

        return true;
    }

    protected void RemoveItemConfirm(IVE_Settings.Item item)
    {
        // Stored so the dialog callback can reach it.
        itemToRemove = item;

        if (itemToRemove == null)
            return;

        string msg = "Vuoi rimuovere l'item " + itemToRemove.id + Environment.NewLine;
        // Only carousel and 3D-object parents add a second line; other parent types get just the
        // first line.
        switch (itemToRemove.parentType)
        {
            case IVE_Settings.ParentType.CAROUSEL:
                msg += "dal carousel " + IVE_Main.manager.GetCurrentCarousel().id + "?";
                break;
            case IVE_Settings.ParentType.OBJECT3D:
                msg += "dalla scena " + IVE_Main.manager.GetCurrentScene().id + "?";
                break;
        }
        Engine.window.AttivaMessaggio(WindowType.Richiesta, RemoveItem, msg);
    }

    private void RemoveItem(WindowButton button, int key, string value)
    {
        // Any answer other than No goes on to the removal.
        if (button == WindowButton.No)
        {
            return;
        }

        if (itemToRemove == null)
            return;

        StartCoroutine(RemoveItem());
    }

    private IEnumerator RemoveItem()
    {
        // A movie playing on an object is first moved back to a quad through PlayOnObjectOff,
        // which works on EditedItem.
        if (itemToRemove.type == IVE_Settings.ItemType.MOVIE && itemToRemove.movie.objectToPlayRoot)
        {
            yield return StartCoroutine(PlayOnObjectOff());
        }

        IVE_Main.IVE_Loader.RemoveObject(itemToRemove, true);
        removeitem_callback();

        // Built after removal, then shown half a second later by DisplayMessage.
        string msg = "Rimosso l'oggetto " + itemToRemove.id + Environment.NewLine;
        switch (itemToRemove.parentType)
        {
            case IVE_Settings.ParentType.CAROUSEL:
                msg += "dal carousel " + IVE_Main.manager.GetCurrentCarousel().id;
                break;
            case IVE_Settings.ParentType.OBJECT3D:
                msg += "dalla scena " + IVE_Main.manager.GetCurrentScene().id;
                break;
        }
        StartCoroutine(DisplayMessage(msg, .5f));
    }

    protected virtual IEnumerator PlayOnObjectOff()
    {
        // The play-on-object output is destroyed and replaced with a movie quad created for
        // EditedItem.
        EditedItem.movie.DestroyPlayOnObject();

        IVE_Main.IVE_Loader.CreateMovieOnQuad(EditedItem);

        var fmp = EditedItem.go.GetComponent<IVE_Movie>();
        // Waits until IVE_Movie reports either prepared or an error before placing the quad.
        yield return new WaitWhile(() => !fmp.HasError && !fmp.Prepared);

        EditedItem.go.transform.SetParent(IVE_Main.manager.GetCurrentScene().Object3D.transform);
        EditedItem.movie.path = "";
        // Both items share the new GameObject and the movie's ratio so they stay consistent.
        OriginalItem.go = EditedItem.go;
        OriginalItem.ratio = EditedItem.ratio = EditedItem.movie.ratio;
        OriginalItem.Place();
        EditedItem.Place();

        EditedItem.movie.materialIndex = 0;
        EditedItem.movie.playOnObject = false;
    }

    protected IEnumerator DisplayMessage(string msg, float delay)
    {
        yield return new WaitForSeconds(delay);
        Engine.Message(msg);
    }

    protected void InitNdiList(DropdownField dropdown)
    {
        dropdown.choices.Clear();
        // Replaces the choices with the current NDI source names in their given order.
        foreach (var item in NdiFinder.sourceNames)
            dropdown.choices.Add(item);
    }

    protected void InitVideoList(DropdownField dropdown)
    {
        dropdown.choices.Clear();

        for (var i = 0; i < AVProLiveCameraManager.Instance.NumDevices; i++)
        {
            var name = AVProLiveCameraManager.Instance.GetDevice(i).Name;

            // Names in ExcludeLiveCamera never appear in the list.
            if (IVE_Main.ExcludeLiveCamera.Contains(name))
                continue;

            dropdown.choices.Add(name);
        }
    }
    /// <summary>
    /// Returns true only when the list was rebuilt. The order counts: choices ["A","B"] against
    /// sources ["B","A"] cause a rebuild.
    /// </summary>
    protected bool UpdateNdiList(DropdownField dropdown)
    {
        if (NdiFinder.sourceNames.Count() == dropdown.choices.Count)
        {
            for (var i = 0; i < dropdown.choices.Count; i++)
                if (dropdown.choices[i] != NdiFinder.sourceNames.ElementAt(i))
                {
                    InitNdiList(dropdown);
                    return true;
                }
            return false;
        }
        else
        {
            InitNdiList(dropdown);
            return true;
        }
    }
    /// <summary>
    /// The order does not count here. Each device that is not excluded must already be a choice,
    /// and the count must then match; choices ["Cam1","Cam2"] with only Cam1 present give total 1,
    /// so the list is rebuilt and true is returned.
    /// </summary>
    protected bool UpdateVideoList(DropdownField dropdown)
    {
        int total = 0;
        for (int i = 0; i < AVProLiveCameraManager.Instance.NumDevices; i++)
        {
            string name = AVProLiveCameraManager.Instance.GetDevice(i).Name;
            if (IVE_Main.ExcludeLiveCamera.Contains(name))
                continue;
            else if (!dropdown.choices.Contains(name))
            {
                InitVideoList(dropdown);
                return true;
            }
            total++;

        }
        if (total != dropdown.choices.Count)
        {
            InitVideoList(dropdown);
            return true;
        }
        else
        {
            return false;
        }
    }

    protected void VideoSelection(int videoIndex)
    {
        if (EditedItem.type != IVE_Settings.ItemType.VIDEO)
            return;
        var video = EditedItem.go.GetComponent<IVE_Video>();
        if (video == null)
            return;

        // Path and id come from the component's liveCamIndex after Set, not directly from
        // videoIndex.
        video.Set(videoIndex);
        EditedItem.path = video.liveCamIndex.ToString();
        EditedItem.id = "video_source_" + EditedItem.path;
    }

    protected void ResetVideoSelection()
    {
        if (OriginalItem == null || OriginalItem.go == null || OriginalItem.type != IVE_Settings.ItemType.VIDEO)
            return;
        if (OriginalItem.go.GetComponent<IVE_Video>() == null)
            return;
        // Recovers the index from an id made by AddItem, for example "video_source_2" gives 2, and
        // applies it to EditedItem.
        var video_index = OriginalItem.id.Replace("video_source_", "");
        VideoSelection(int.Parse(video_index));
    }

    protected void NdiSelection(string value)
    {
        if (EditedItem.type != IVE_Settings.ItemType.NDI)
            return;
        if (EditedItem.go.GetComponent<NdiReceiver>() == null)
            return;
        // The one value becomes the item's id, its path and the receiver's source name.
        EditedItem.id = EditedItem.path = EditedItem.go.GetComponent<NdiReceiver>().ndiName = value;
    }

    protected void FontStyle(ref BelneTec.Font font, FontStyles styles, bool mode)
    {
        // true ORs the bits in; false XORs them, so bits already set are cleared and bits not set
        // are switched on. For example, Bold|Italic with Bold and false gives Italic.
        if (mode)
            font.Styles |= styles;
        else
            font.Styles ^= styles;
    }

    /// <summary>
    /// On every failure the window closes and (false, null) is returned, with a message only when
    /// showMessage is true.
    /// </summary>
    protected (bool, BelneTec.ChartData) ValidateCluster(bool showMessage)
    {
        if (!IVE_MainChart.ChartDataManager)
        {
            Close();
            return (false, null);
        }
        //No carousel
        if (IVE_MainChart.ChartDataManager.IsCarousel())
        {
            if (showMessage)
                Engine.Message("Operazioni non applicabili su cluster di tipo Carousel");
            Close();
            return (false, null);
        }

        //Ottieni il cluster
        var cluster = IVE_MainChart.ChartDataManager.GetChartData();

        // A null chart and an empty Cluster list are treated the same.
        if (cluster == null || cluster.Cluster.Count == 0)
        {
            if (showMessage)
                Engine.Message("Non vi sono Cluster da editare");
            Close();
            return (false, null);
        }
        return (true, cluster);

    }

    protected IEnumerator BringSelectionOnTop(WindowController controller, UIDocument document, int order)
    {
        // Ends once the window is hidden.
        while(!controller.CloseWindowController.IsWindowHide)
        {
            yield return null; //Wait for sorting of sub-windows
            // Applied each frame after yielding, so it replaces whatever order the sub-windows set
            // during that frame.
            document.sortingOrder = order;
        }
    }
}
