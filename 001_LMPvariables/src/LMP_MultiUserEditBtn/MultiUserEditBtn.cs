/*
 * Wires a multi-user row's edit button to the edit panel. Each frame it copies userID from the
 * row's MultiUserPrefab. Once that id is positive, a click stores it in the shared settings with
 * the "MultieditUser" option and opens the panel through MainMenu.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LMP_MultiUserEditBtn
{
    public class MultiUserEditBtn : MonoBehaviour
    {
        public int userID;
        public GameObject UserPrefab;
        int isclicked;
        bool listenerAdded;
        void Update()
        {
            // This is copied every frame, so the lambda passes whatever id the row holds when it
            // is clicked.
            userID = UserPrefab.GetComponent<LMP_MultiUserPrefab.MultiUserPrefab>().userID;
            if (userID > 0 && !listenerAdded){
                // A listener is added once, when the id is first positive; isclicked lets only the
                // first click act.
                GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => { EditUser(userID); });
                listenerAdded = true;
            }
            
        }

        void EditUser(int id)
        {
            if (isclicked == 0)
            {
                // itemID and doOption are written before MultiEditUserPanel is called, so both are
                // already set when it runs.
                LMP_Settings.Default_Settings.Instance.itemID = id;
                LMP_Settings.Default_Settings.Instance.doOption = "MultieditUser";
                LMP_MainMenu.MainMenu.Instance.MultiEditUserPanel();
                isclicked = 1;
            }
        }
    }
}
