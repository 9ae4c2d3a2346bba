using UnityEngine;

/// <summary>
/// The component that SettingManager.settingTreeView puts on its own GameObject for a tree of settings. No code
/// in the project adds nodes to it, so Init has nothing to build.
/// </summary>
public class TreeView : MonoBehaviour
{
    public void Init()
    {
    }
}
