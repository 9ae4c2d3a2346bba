/*
 * Holds one multi-user row's ids and UI references. The list fills them in, and the row's edit and
 * remove buttons read userID from here.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LMP_MultiUserPrefab
{
    public class MultiUserPrefab : MonoBehaviour
    {
        public int userID;
        public int licenseID;
        public UnityEngine.UI.Text userName;
        public UnityEngine.UI.Text userActive;
        public UnityEngine.UI.Text LicenseText;
        public UnityEngine.GameObject removeBtn;
        public UnityEngine.GameObject editBtn;
    }
}
