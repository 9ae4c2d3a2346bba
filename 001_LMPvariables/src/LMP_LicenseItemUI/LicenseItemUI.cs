/*
 * Holds the values shown in one license row, which LicenseList fills in. Each frame it shows the
 * multi-user object when isMultiUser is 1, and the single-user object for any other value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LMP_LicenseItemUI
{
    public class LicenseItemUI : MonoBehaviour
    {
        public GameObject NotMultiUser;
        public GameObject IsMultiUser;
        public int LicenseID;
        public Text LicenseIDText;
        public Text ProdID;
        public Text UserID;
        public int isMultiUser;
        public int MaxMultiUsers;
        public int UsedMultiUsers;

        void Update()
        {
            if (isMultiUser == 1)
            {
                NotMultiUser.SetActive(false);
                IsMultiUser.SetActive(true);
            }
            else
            {
                NotMultiUser.SetActive(true);
                IsMultiUser.SetActive(false);
            }
        }
    }
}
