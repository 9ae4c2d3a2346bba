/*
 * Wires a license row's edit button once the row's LicenseItemUI holds a positive LicenseID. A
 * click stores that id and the "editLicense" option in the shared settings and asks MainMenu to
 * load the license.
 */
using LMP_MainMenu;
using UnityEngine;
using UnityEngine.UI;

namespace LMP_LicenseEditBtn
{
    public class LicenseEditBtn : MonoBehaviour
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
                // The listener is added once. isclicked makes sure the edit opens only once.
                gameObject.GetComponent<Button>().onClick.AddListener(() => EditLicense(lID));
                listenerAdded = true;
            }
        }

        void EditLicense(int id)
        {
            if (isclicked == 0)
            {
                LMP_Settings.Default_Settings.Instance.itemID = id;
                LMP_Settings.Default_Settings.Instance.doOption = "editLicense";
                MainMenu.Instance.GetLicenseInfo(LMP_Settings.Default_Settings.Instance.itemID);
                isclicked = 1;
            }
        }
    }
}
