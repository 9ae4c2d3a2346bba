using UnityEngine.Events;

/// <summary>
/// One row of a menu bar sub-menu, as MenuBarController copies it from a Constants.SubElement for UI_SubMenu.
/// </summary>
public record SubMenuElement(string Voice, string Path, bool IsDisabled, UnityEvent<Constants.SubElement> EventOnClick, bool IsCheckable, bool HasSubMenu, bool IsChecked);
