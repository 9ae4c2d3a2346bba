/*
 * Shows a submenu panel whose rows are built from a list of SubMenuElements. Each row's events are
 * re-raised with the submenu's context: hover adds this submenu, and checkbox clicks add its name.
 * Rows report their width, the panel widens to the widest row, and it broadcasts the new width so
 * every row stretches to match. A submenu can host one nested child submenu, and
 * SetSubMenuPosition places it either at a menu element's world position or beside a parent row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.UIElements;

public class UI_SubMenu : VisualElement
{

    VisualElement SubMenuContainer;
    /// <summary>
    /// Holds at most one nested submenu at a time; SetSubMenuChild replaces it.
    /// </summary>
    UI_SubMenu SubMenuChild;

    public event Action<float> OnChangeWidth;
    public event Action<UI_SubMenu, VisualElement, string, bool> OnMouseOnSubMenuExtendible;
    public event Action OnLeaveMouse;
    public event Action OnEnterMouse;
    public event Action<string> OnSubMenuRowClicked;
    public event Action<bool, string, string> OnSubMenuRowCheckClicked;
    public event Action<bool> OnCheckableClicked;

    List<UI_SubMenuRow> SubMenuRows;

    public UI_SubMenu()
    {
        SubMenuContainer = new VisualElement();
        Add(SubMenuContainer);

        // The submenu itself gets the "UI_SubMenuRow" class, while its inner container gets
        // "SubMenuContainer".
        AddToClassList("UI_SubMenuRow");

        SubMenuContainer.name = "SubMenuContainer";

        SubMenuContainer.AddToClassList("SubMenuContainer");

        SubMenuContainer.RegisterCallback<MouseEnterEvent>(evt => OnEnterMouse?.Invoke());
        SubMenuContainer.RegisterCallback<MouseLeaveEvent>(evt => OnLeaveMouse?.Invoke());
    }
    public void AddButtonsToSubMenu(List<SubMenuElement> elements)
    {
        // The list is replaced on each call, but rows already added to SubMenuContainer are not
        // removed here.
        SubMenuRows = new();

        foreach (var element in elements)
        {
            var subrow = new UI_SubMenuRow();
            subrow.SetSubMenuRow(this, element.Voice, element.Path, element.IsDisabled, element.EventOnClick, element.IsCheckable, element.HasSubMenu, element.IsChecked);
            SubMenuContainer.Add(subrow);

            // The panel only ever widens. If a row reports a width larger than the current width,
            // the panel takes that width and raises OnChangeWidth, which each row handles in
            // SetSizeSubMenuRow. For example, at width 120 a row reporting 150 sets the width to
            // 150, and a later row reporting 140 changes nothing. A width equal to 0 skips this
            // check.
            subrow.OnSubMenuRowGetSize += (newWidth) =>
            {
                if (style.width != 0)
                {
                    if (newWidth > style.width.value.value)
                    {
                        style.width = newWidth;
                        OnChangeWidth?.Invoke(newWidth);
                    }
                }
            };


            //sub menu extendable
            subrow.OnMouseOnSubMenuExtendible += (row, id, hassubmenu) =>
          {
              // Adds this submenu as the first argument, so the listener knows which panel the
              // hovered row belongs to.
              OnMouseOnSubMenuExtendible?.Invoke(this, row, id, hassubmenu);
          };
            //last
            subrow.OnSubMenuRowClicked += (id) =>
            {

                OnSubMenuRowClicked?.Invoke(id);

            };
            //checkable
            subrow.OnSubMenuRowCheckClicked += (isChecked, id) =>
            {

                // Adds this element's name as the third argument, next to the row's state and
                // path-based id.
                OnSubMenuRowCheckClicked?.Invoke(isChecked, id, name);

            };
            SubMenuRows.Add(subrow);

        }
    }

    /// <summary>
    /// Replacing the child first removes the old one and clears SubMenuRows; the row elements
    /// themselves stay in the container. Passing null only removes the current child.
    /// </summary>
    public void SetSubMenuChild(UI_SubMenu subMenuChild)
    {
        if (SubMenuChild != null)
        {
            Remove(SubMenuChild); // Remove existing child if any
            SubMenuRows.Clear();
            SubMenuChild = null;
        }
        if (subMenuChild != null)
        {
            SubMenuChild = subMenuChild;
            Add(SubMenuChild);
        }

    }
    /// <summary>
    /// With isFromMenu, the submenu is moved to nearVisualElement's world position. Otherwise it
    /// goes to the right edge of nearVisualElement and up by that element's height, measured from
    /// the row's top. For example, a parent at x 100 with width 150 and height 40, and a row top of
    /// 60, gives (250, 20).
    /// </summary>
    public void SetSubMenuPosition(VisualElement nearVisualElement, VisualElement row, float offset, bool isFromMenu = false)
    {
        if (isFromMenu)
        {
            var fatherWorldBound = nearVisualElement.worldTransform.GetPosition();
            transform.position = new Vector3(fatherWorldBound.x, fatherWorldBound.y, fatherWorldBound.z);
        }
        else
        {

            var textWidthFather = nearVisualElement.resolvedStyle.width;
            var fatherXPositon = nearVisualElement.transform.position.x + textWidthFather;
            var cursorHeight = nearVisualElement.resolvedStyle.height;
            var cursorPosition = row.resolvedStyle.top + -cursorHeight;
            transform.position = new Vector3(fatherXPositon, cursorPosition, 0);



        }
    }

    //-----------------------------XML-Settings--------------------------
    [Preserve]
    public new class UxmlFactory : UxmlFactory<UI_SubMenu, UxmlTraits> { }

    [Preserve]
    public new class UxmlTraits : VisualElement.UxmlTraits { }




}
