/*
 * Base for UI Toolkit windows set up by a typed Initialize call: on Start it forwards the window's
 * bring-to-front, show and hide events to UIManager, and keeps MouseOver updated from pointer and
 * focus events on the document root. IController calls are routed to the overridable Show, Hide
 * and SetSort, and ResetMouseOver clears the flag. Show does nothing while CanShow is false, and
 * Hide also clears MouseOver.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public abstract class UIBaseController<TData>: MonoBehaviour, IDisposable, IController
{
    /// <summary>
    /// Set by a wheel event in any ScrollView so that the next MouseLeave on the root is ignored;
    /// the next mouse move clears it again.
    /// </summary>
    private bool eventFromWheel = false;
    public abstract UIDocument Document { get; }
    public abstract WindowController WindowController { get; }
    public virtual string Name { get { return ""; } }
    public bool IsWindowHide
    {
        get { return WindowController.CloseWindowController.IsWindowHide; }
    }
    virtual protected bool CanShow { get; set; } = true;
    public bool MouseOver { get; set; } = false;

    public abstract void Initialize(TData data);
    protected void Awake()
    {
    }

    protected void Start()
    {
        // Either the draggable or the close sub-controller may be null; only those present get
        // handlers.
        if (WindowController != null)
        {
            if (WindowController.DraggableController != null)
            {
                WindowController.DraggableController.OnBringOnTop += () => { UIManager.BringOnTop(this); };
            }
            if (WindowController.CloseWindowController != null)
            {
                WindowController.CloseWindowController.OnShowWindow += () => { UIManager.ShowWindow(this); };
                WindowController.CloseWindowController.OnHideWindow += () => { UIManager.HideWindow(this); };
            }
        }

        Document.rootVisualElement.RegisterCallback<MouseMoveEvent>(evt =>
        {
            MouseOver = true;
            eventFromWheel = false;
        });
        Document.rootVisualElement.RegisterCallback<MouseEnterEvent>(evt =>
        {
            MouseOver = true;
        });
        Document.rootVisualElement.RegisterCallback<MouseLeaveEvent>(evt =>
        {
            // A leave that follows scrolling keeps MouseOver true, and only that one leave is
            // swallowed because the flag is reset here.
            if (eventFromWheel)
            {
                eventFromWheel = false;
                return;
            }
            MouseOver = false;
        });
        Document.rootVisualElement.RegisterCallback<FocusInEvent>(evt =>
        {
            MouseOver = true;
        });
        Document.rootVisualElement.RegisterCallback<FocusOutEvent>(evt =>
        {
            MouseOver = false;
        });
        // Choosing a dropdown value clears MouseOver; only dropdowns and scroll views present at
        // Start get these handlers.
        Document.rootVisualElement.Query<DropdownField>().ForEach(drop =>
        {
            drop.RegisterValueChangedCallback(_ =>
            {
                MouseOver = false;
            });
        });
        Document.rootVisualElement.Query<ScrollView>().ForEach(scroll =>
        {
            scroll.RegisterCallback<WheelEvent>(_ =>
            {
                eventFromWheel = true;
            });
        });
    }

    public virtual void Dispose()
    {
    }

    virtual protected void Hide()
    {
        WindowController.CloseWindowController.HideWindow();
        MouseOver = false;
    }

    virtual protected void Show()
    {
        if (!CanShow) { return; }
        WindowController.CloseWindowController.ShowWindow();
    }

    virtual protected void SetSort(int order) => Document.sortingOrder = order;

    void IController.Show() => Show();
    void IController.Hide() => Hide();
    void IController.SetSort(int order) => SetSort(order);
    void IController.ResetMouseOver() => MouseOver = false;

    virtual protected void OnColorPickerBtn(Color data, Action<Color> callback)
    {
        // Opens the color picker beside this window with the starting color and subscribes the
        // callback only when IsSomeoneSubscripted returns false, so a callback already attached
        // stays the one that receives changes.
        ColorPickerController controller = UIManager.ShowAndInitializeBySideWindow<ColorPickerController, Color>(this, data);

        if (!controller.IsSomeoneSubscripted())
        {
            controller.OnColorChange += callback;
        }
    }
}
