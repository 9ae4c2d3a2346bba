/*
 * Wires a license row's button to open the multi-user list for that license. Each frame it reads
 * LicenseID from the row's LicenseItemUI. Once that id is positive, a click stores it with the
 * "multiuserList" option in the shared settings and passes it to
 * MainMenu.ListMultiUsersForLicense.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LMP_MultiUserListBtn
{
    public class MultiUserListBtn : MonoBehaviour
    {
        public int lID;
        int isclicked;
        bool listenerAdded;
        public GameObject LicensePrefab;
        void Update()
        {
            // This is read every frame, so the handler passes the id the row holds when it is
            // clicked.
            lID = LicensePrefab.GetComponent<LMP_LicenseItemUI.LicenseItemUI>().LicenseID;
            if (lID > 0 && !listenerAdded){
                // The listener is added once; isclicked ensures a single navigation.
                GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => { ListMultiUsersLicense(lID); });
                listenerAdded = true;
            }
            
        }

        void ListMultiUsersLicense(int id)
        {
            if (isclicked == 0)
            {
                LMP_Settings.Default_Settings.Instance.itemID = id;
                LMP_Settings.Default_Settings.Instance.doOption = "multiuserList";
                LMP_MainMenu.MainMenu.Instance.ListMultiUsersForLicense(LMP_Settings.Default_Settings.Instance.itemID);
                isclicked = 1;
            }
        }
    }
}
