using LMP_MainMenu;
using UnityEngine;
using UnityEngine.UI;

namespace LMP_LicenseEmailBtn
{
    /// <summary>
    /// Email button on a license row. It passes that row's LicenseID to MainMenu.EmailLicenseInfo.
    /// </summary>
    public class LicenseEmailBtn : MonoBehaviour
    {
        public int lID;
        int isclicked;
        bool listenerAdded;

        public GameObject LicensePrefab;
        void Update()
        {
            lID = LicensePrefab.GetComponent<LMP_LicenseItemUI.LicenseItemUI>().LicenseID;
            if (lID > 0 && !listenerAdded)
            {
                // The listener is added once, on the first frame with lID > 0.
                // isclicked limits the action to one run per button instance.
                gameObject.GetComponent<Button>().onClick.AddListener(() => EmailLicense(lID));
                listenerAdded = true;
            }
        }

        void EmailLicense(int id)
        {
            // After the first click, later clicks on this button do nothing.
            if (isclicked == 0)
            {
                LMP_Settings.Default_Settings.Instance.itemID = id;
                MainMenu.Instance.EmailLicenseInfo(LMP_Settings.Default_Settings.Instance.itemID);
                isclicked = 1;
            }
        }
    }
}
