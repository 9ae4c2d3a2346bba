/*
 * Builds one submenu row with a check mark, a label and an arrow that marks an extendable entry.
 * SetSubMenuRow must run after construction: it sets the row's id as path/voice, stores the click
 * UnityEvent, and subscribes to the parent submenu's width changes. Hovering reports the id and
 * whether the row opens a submenu. A click either toggles the check state or, on a leaf row,
 * invokes EventOnClick and then closes the submenu through MenuBarController.Instance. A row that
 * opens a submenu does nothing on click. Disabled rows drop both the hover and click callbacks.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Scripting;
using UnityEngine.UIElements;

public class UI_SubMenuRow : VisualElement
{
    //EVENTS
    public event Action<VisualElement, string, bool> OnMouseOnSubMenuExtendible;
    /// <summary>
    /// Raised on every geometry change of the button container with its new width; the parent
    /// UI_SubMenu uses it to widen itself.
    /// </summary>
    public event Action<float> OnSubMenuRowGetSize;
    public event Action<string> OnMouseLeaveSubMenuExtendible;
    public event Action<string> OnSubMenuRowClicked;
    public event Action<bool, string> OnSubMenuRowCheckClicked;

    //----------------------------------------------------
    VisualElement SubMenuButtonsContainer;
    /// <summary>
    /// The label text is the row's caption, and Click also uses it as the id sent to EventOnClick.
    /// </summary>
    public Label SubMenuLabel { get; private set; }
    // CHECKABLE
    VisualElement CheckBox;
    // SUB MENU
    VisualElement ExtendSubMenuContainer;
    VisualElement ExtendSubMenu;
    //-----------------------------------------------------------
    private string id;
    private string path;
    private bool hasSubMenu;
    private bool hasCheckbok;
    public bool IsChecked { get; private set; }
    private bool isDisabled;
    //----------------------------------------------------------
    public UnityEvent<Constants.SubElement> EventOnClick { get; private set; }
    public UnityEvent<bool> CheckableEventOnClick { get; private set; }
    //--------------------------------------------------------
    UI_SubMenu Father;
    public UI_SubMenuRow()
    {
        SubMenuButtonsContainer = new VisualElement();
        CheckBox = new VisualElement();
        SubMenuLabel = new Label();
        ExtendSubMenuContainer = new VisualElement();
        ExtendSubMenu = new VisualElement();

        Add(SubMenuButtonsContainer);
        SubMenuButtonsContainer.Add(CheckBox);
        SubMenuButtonsContainer.Add(SubMenuLabel);
        SubMenuButtonsContainer.Add(ExtendSubMenuContainer);
        ExtendSubMenuContainer.Add(ExtendSubMenu);

        SubMenuButtonsContainer.AddToClassList("SubMenuButtonsContainer");
        CheckBox.AddToClassList("CheckBox");
        SubMenuLabel.AddToClassList("SubMenuLabel");
        ExtendSubMenuContainer.AddToClassList("ExtendSubMenuContainer");
        ExtendSubMenu.AddToClassList("ExtendSubMenu");

        SubMenuButtonsContainer.RegisterCallback<MouseEnterEvent>(MouseEnter);
        SubMenuButtonsContainer.RegisterCallback<ClickEvent>(Click);
        SubMenuButtonsContainer.RegisterCallback<GeometryChangedEvent>(evt =>
        {
            OnSubMenuRowGetSize?.Invoke(evt.newRect.width);


        });

    }
    public void SetSubMenuRow(UI_SubMenu father, string voice, string path, bool isDisabled, UnityEvent<Constants.SubElement> eventOnClick, bool hasCheckbox = false, bool isSubMenuExtendable = false, bool isChecked = false)
    {
        this.path = path;
        SubMenuLabel.text = voice;



        // For example, path "File" and voice "Open" give "File/Open", and an empty path gives
        // "/Open".
        var row_path = $"{path}{'/'}{voice}";
        name = "UI_SubMenuRow-" + row_path;
        SubMenuButtonsContainer.name = "SubMenuButtonsContainer-" + row_path;
        id = row_path;

        this.isDisabled = isDisabled;
        hasCheckbok = hasCheckbox;
        IsChecked = isChecked;

        Father = father;
        // Each row listens for the parent's new width, so all rows in one submenu end up at the
        // same width.
        Father.OnChangeWidth += SetSizeSubMenuRow;
        EventOnClick = eventOnClick;



        // The constructor registered the hover and click callbacks, so disabling must unregister
        // them. The GeometryChangedEvent callback stays, so a disabled row still reports its
        // width.
        if (isDisabled)
        {
            SubMenuButtonsContainer.UnregisterCallback<MouseEnterEvent>(MouseEnter);
            SubMenuButtonsContainer.UnregisterCallback<ClickEvent>(Click);
            SubMenuLabel.style.color = Color.gray;
        }
        // The mark is shown only when the row starts checked. A checkable row that starts
        // unchecked shows nothing until its first click.
        if (!isChecked)
        {
            CheckBox.style.visibility = Visibility.Hidden;
        }
        if (isSubMenuExtendable)
        {
            hasSubMenu = true;
        }
        else
        {
            ExtendSubMenu.style.visibility = Visibility.Hidden;
        }


    }

    /// <summary>
    /// Only grows the row: a width that is not larger than the current resolved width is ignored.
    /// </summary>
    private void SetSizeSubMenuRow(float newWidth)
    {
        if (newWidth > SubMenuButtonsContainer.resolvedStyle.width)
            SubMenuButtonsContainer.style.width = newWidth;
    }

    private void MouseEnter(MouseEnterEvent evt)
    {
        OnMouseOnSubMenuExtendible?.Invoke(this, id, hasSubMenu);
        evt.StopPropagation();
    }
    /// <summary>
    /// A checkable row flips IsChecked (false becomes true and the mark appears) and raises (true,
    /// id). A row that opens a submenu does nothing here. A leaf row fires EventOnClick and then
    /// asks MenuBarController.Instance to remove the submenu, so that singleton must exist at click
    /// time.
    /// </summary>
    private void Click(ClickEvent evt)
    {
        if (hasCheckbok)
        {
            IsChecked = !IsChecked;
            CheckBox.style.visibility = IsChecked ? Visibility.Visible : Visibility.Hidden;
            OnSubMenuRowCheckClicked?.Invoke(IsChecked, id);

        }
        else
        {

            if (!hasSubMenu)
            {

                // The SubElement's id is the caption, not the full path-based id, and its
                // eventOnClick is always null.
                EventOnClick?.Invoke(new Constants.SubElement()
                {
                    id = SubMenuLabel.text,
                    path = path,
                    isCheckable = hasCheckbok,
                    isChecked = IsChecked,
                    hasSubMenu = hasSubMenu,
                    eventOnClick = null,


                }); ;
                MenuBarController.Instance.RemoveSubMenu();
            }
        }
    }
    //-----------------------------XML-Settings--------------------------
    [Preserve]
    public new class UxmlFactory : UxmlFactory<UI_SubMenuRow, UxmlTraits> { }

    [Preserve]
    public new class UxmlTraits : VisualElement.UxmlTraits { }
}
