/*
 * Wires a multi-user row's remove button. Each frame it copies userID from the row's
 * MultiUserPrefab. Once that id is positive, a click stores it with the "MultiuserRemove" option
 * in the shared settings and calls MainMenu.RemoveMultiUserItem.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LMP_MultiUserRemoveBtn
{
    public class MultiUserRemoveBtn : MonoBehaviour
    {
        public int userID;
        int isclicked;
        bool listenerAdded;
        public GameObject UserPrefab;
        void Update()
        {
            // This is refreshed every frame; the lambda reads the field only when the button is
            // clicked.
            userID = UserPrefab.GetComponent<LMP_MultiUserPrefab.MultiUserPrefab>().userID;
            if (userID > 0 && !listenerAdded){
                // Adds the listener once the id is positive; isclicked lets only the
                // first click act.
                GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => { RemoveUser(userID); });
                listenerAdded = true;
            }
            
        }

        void RemoveUser(int id)
        {
            if (isclicked == 0)
            {
                LMP_Settings.Default_Settings.Instance.itemID = id;
                LMP_Settings.Default_Settings.Instance.doOption = "MultiuserRemove";
                LMP_MainMenu.MainMenu.Instance.RemoveMultiUserItem(LMP_Settings.Default_Settings.Instance.itemID);
                isclicked = 1;
            }
        }
    }
}
