/*
 * Holds the id, title text, description text and active toggle for one permission option row.
 */
using UnityEngine;

namespace LMP_PermisstionsOptionPrefab
{
    public class PermisstionsOptionPrefab : MonoBehaviour
    {
        public int id;
        public UnityEngine.UI.Text PermissionsTitle;
        public UnityEngine.UI.Text PermissionsDescription;
        public UnityEngine.UI.Toggle AvtiveDeactive;
    }
}
