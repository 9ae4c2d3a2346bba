/*
 * Holds the Text reference for a permissions section title.
 */
using UnityEngine;

namespace LMP_PermissionsTitlePrefab
{
    public class PermissionsTitlePrefab : MonoBehaviour
    {
        public UnityEngine.UI.Text PermissionsTitle;
    }
}
