/*
 * Routes pointer input to scene items. Interaction stores click state and screen position in a
 * shared PointerEventData and picks an item under the pointer on a fresh press. PerformAction then
 * applies the current Tool.Action to the selected IVE_Item, or begins or ends a press. Starting or
 * ending a press can move an item between the carousel background and the foreground. The pointer
 * data's dragging flag is the press-in-progress marker read by IsBusy, selection and action code;
 * PerformAction sets it when a press starts and clears it on release, which also clears the
 * selection.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

[Serializable]
public class Tool
{
    public enum Action
    {
        None = 0,
        ForeBack,
        Pan,
        Zoom,
        Drag
    };

    /// <summary>
    /// Case-insensitive parse; a name that matches no member yields None. Enum.TryParse also
    /// accepts numeric strings, so "2" gives Pan.
    /// </summary>
    public static Action GetActionFromName(string name)
    {
        Action a;

        if (Enum.TryParse(name, true, out a))
        {
            return a;
        }
        else
        {
            return Action.None;
        }
    }

}

[Serializable]
public class IVE_Zoom
{
    /// <summary>
    /// Value is the running zoom input. IVE_Item multiplies the change in Value by Sensitivity and
    /// divides by 1000, then keeps the object between Near and Far of the camera plane.
    /// </summary>
    public float Value = 0.0f;
    public float Sensitivity = 3.0f;

    public float Near = 0.2f;
    public float Far = 10;
}

[Serializable]
public class IVE_EventData
{
    public Tool.Action action;

    /// <summary>
    /// Built without an EventSystem. Its dragging flag marks a press in progress and is driven by
    /// PerformAction rather than by Unity's input modules.
    /// </summary>
    public PointerEventData ped = new PointerEventData(null);

    public bool IsBusy()
    {
        return ped.dragging;
    }
}

[Serializable]
public class IVE_Interaction
{
    public IVE_Animation selectedAnimation { get; protected set; }
    public IVE_Item selectedItem;
    public float dragSensitivity = 25;
    public IVE_Zoom zoom = new IVE_Zoom();
    public IVE_EventData fed = new IVE_EventData();
    public Vector2 pointOnScreenPosition = new Vector2();
    public bool click = false;
    public bool dragging = false;
    public float startSTime;

    public void SetAction(Tool.Action action)
    {
        fed.action = action;
    }

    /// <summary>
    /// Busy while a press is in progress, or while the selected object's animation is playing.
    /// </summary>
    public bool IsBusy()
    {
        bool busy = fed.IsBusy();

        if (selectedAnimation)
        {
            busy |= selectedAnimation.playing;
        }

        return busy;
    }

    /// <summary>
    /// Either component can come back null when it is missing; a null object clears both.
    /// </summary>
    public void SetSelected(GameObject go)
    {
        if (go)
        {
            selectedItem = go.GetComponent<IVE_Item>();
            selectedAnimation = go.GetComponent<IVE_Animation>();
        }
        else
        {
            selectedItem = null;
            selectedAnimation = null;
        }
    }

    public void Interaction(bool click)
    {
        Interaction(click, Vector2.zero);
    }

    public void Interaction(bool click, Vector2 screenPosition)
    {
        this.click = click;
        dragging = fed.ped.dragging;
        pointOnScreenPosition = screenPosition;

        // The delta is taken before position is overwritten, so it is the movement since the
        // previous call. Example: from (100,100) to (102,103) the delta is (2,3).
        fed.ped.delta = pointOnScreenPosition - fed.ped.position;
        fed.ped.position = pointOnScreenPosition;

        // Picking only happens on a press with no drag running and no item selected. The collider
        // bounds test runs first, and a raycast against the "IVE_Item" layer is used only when it
        // finds nothing.
        if (!dragging & click && selectedItem == null)
        {
            GameObject chosenItem = null;

            Vector3 point = Camera.main.ScreenToWorldPoint(fed.ped.position);

            foreach (IVE_Settings.Item item in IVE_Main.manager.GetCurrentScene().GetAllItems())
            {
                Collider collider = item.go.GetComponent<Collider>();

                if (collider && collider.bounds.Contains(point))
                {
                    chosenItem = item.go;
                    break;
                }
            }

            if (chosenItem == null)
            {
                Ray ray = Camera.main.ScreenPointToRay(fed.ped.position);
                int layerMask = LayerMask.GetMask("IVE_Item");

                if (Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, layerMask))
                {
                    chosenItem = hit.transform.gameObject;
                }
            }

            if (chosenItem != selectedItem)
            {
                SetSelectedItem(chosenItem);
            }
        }

        PerformAction(click);
    }

    public void SetSelectedItem(GameObject item)
    {
        // Exit and enter notifications are skipped while a press is active, so a held item keeps
        // its pointer state.
        if (!fed.ped.dragging && (selectedItem != null))
        {
            selectedItem.OnPointerExit(fed.ped);
        }

        SetSelected(item);

        if (!fed.ped.dragging && (selectedItem != null))
        {
            selectedItem.OnPointerEnter(fed.ped);
        }
    }

    public void PerformAction(bool click)
    {
        this.click = click;

        if (selectedItem == null)
        {
            return;
        }

        if (click)
        {
            if (selectedAnimation && selectedAnimation.fbStatus == IVE_Animation.ForeBack.Foreground && fed.ped.dragging)
            {
                // While a foreground item is being dragged, the tool decides the effect. Drag and
                // Zoom first copy the shared zoom settings into the item.
                switch (fed.action)
                {
                    case Tool.Action.Drag:
                        selectedItem.zoom.Sensitivity = zoom.Sensitivity;
                        selectedItem.zoom.Value = zoom.Value;
                        selectedItem.OnDragAndZoom(fed.ped);
                        break;

                    case Tool.Action.Pan:
                        selectedItem.OnDrag(fed.ped);
                        break;
                    case Tool.Action.Zoom:
                        selectedItem.zoom.Sensitivity = zoom.Sensitivity;
                        selectedItem.zoom.Value = zoom.Value;
                        selectedItem.OnZoom();
                        break;
                }
            }
            else if (fed.ped.delta.sqrMagnitude < dragSensitivity && !fed.ped.dragging)
            {
                fed.ped.dragging = true;

                selectedItem.OnPointerDown(fed.ped, zoom.Value);

                // With ForeBack, a background item that is the carousel's chosen object is
                // detached and its animation brought to the foreground. Any other background item
                // loses selectedAnimation, and a foreground item is sent back to the background.
                if (fed.action == Tool.Action.ForeBack && selectedAnimation)
                {
                    if (selectedAnimation.fbStatus == IVE_Animation.ForeBack.Background)
                    {
                        if (IVE_Gesture.carousel)
                        {
                            GameObject carouselObject = IVE_Gesture.carousel.GetChoosenObject();
                            if (carouselObject != null && carouselObject == selectedItem.gameObject)
                            {
                                SetSelected(IVE_Gesture.carousel.Detach());
                                if (selectedAnimation)
                                {
                                    selectedAnimation.OnForeground(this);
                                }
                            }
                            else
                            {
                                selectedAnimation = null;
                            }
                        }
                    }
                    else
                    {
                        selectedAnimation.OnBackground(selectedItem.Item);
                    }
                }
            }
        }
        else
        {
            // Release ends the press, notifies the item with the current zoom value, and clears
            // the selection so the next press picks again.
            fed.ped.dragging = false;

            selectedItem.OnPointerUp(fed.ped, zoom.Value);

            SetSelected(null);
        }
    }
}
