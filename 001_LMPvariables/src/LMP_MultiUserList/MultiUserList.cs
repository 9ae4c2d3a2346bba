/*
 * Shows one page of multi-user rows and the page-number buttons below them, driven by flags in
 * Default_Settings. Update watches MultiUsersListPageOn and calls MainMenu.reloadMiltiUsers when
 * it changes. When LoadedMultiUsers is 1, Update replaces every tagged row with rows built from
 * the ArrayMultiUsers JSON, sets the flag to 2 and starts PerPageBtns. That coroutine posts option
 * perpage to multiusers.php. If the flag is still 2, it rebuilds the page buttons and sets the
 * flag to 3, so neither rebuild repeats while the flag stays at 3.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LMP_MultiUserList
{
    public class MultiUserList : MonoBehaviour
    {
        [HideInInspector]
        public int page;
        public UnityEngine.GameObject SendEmailPanel;
        public UnityEngine.GameObject MultiUserListItemPrefab;
        public UnityEngine.GameObject PageButton;
        public Transform Spacer;
        public Transform PageSpacerObj;
        [HideInInspector]
        public string PerpageItemsArray;

        [HideInInspector]
        public string[] Perpageids;

        public GameObject ButtonCodes;

        private void Start()
        {
            SendEmailPanel.SetActive(false);
            // Requests the page buttons at once. If LoadedMultiUsers is not yet 2 when the reply
            // arrives, the reply is dropped, and the request is made again after the rows load.
            StartCoroutine(PerPageBtns());
        }

        public void ClosePanel()
        {
            SendEmailPanel.SetActive(false);
        }



        private void Update()
        {
            // The two comparisons together mean the page number changed. page is synced right
            // after, so the reload is called once per change.
            if (LMP_Settings.Default_Settings.Instance.MultiUsersListPageOn < page || LMP_Settings.Default_Settings.Instance.MultiUsersListPageOn > page)
            {
                ButtonCodes.GetComponent<LMP_MainMenu.MainMenu>().reloadMiltiUsers();
            }

            page = LMP_Settings.Default_Settings.Instance.MultiUsersListPageOn;
            // A value of 1 means the list JSON is ready. The block moves the flag to 2 only when
            // there are records; with zero records the flag stays 1, and the block runs every
            // frame, only clearing rows.
            if (LMP_Settings.Default_Settings.Instance.LoadedMultiUsers == 1)
            {
                GameObject[] gameObjects;
                // Old rows are found by the MultiUserListItem tag, so only prefabs with that tag
                // are removed.
                gameObjects = GameObject.FindGameObjectsWithTag("MultiUserListItem");
                foreach (var item in gameObjects)
                {
                    Destroy(item);
                }

                LMP_variables.multiuserJson multiusers;

                multiusers = JsonUtility.FromJson<LMP_variables.multiuserJson>(LMP_Settings.Default_Settings.Instance.ArrayMultiUsers);
                if (multiusers.records.Count != 0){
                    for (int a = 0; a < multiusers.records.Count; a++)
                    {

                        GameObject GetItem = Instantiate(MultiUserListItemPrefab);
                        LMP_MultiUserPrefab.MultiUserPrefab GetItemEdit = GetItem.GetComponent<LMP_MultiUserPrefab.MultiUserPrefab>();
                        GetItemEdit.userID = multiusers.records[a].id;
                        GetItemEdit.userName.text = multiusers.records[a].username.ToString();
                        GetItemEdit.LicenseText.text = multiusers.records[a].license;
                        // licenseID takes the shared itemID rather than a value from the record,
                        // so every row gets the same id.
                        GetItemEdit.licenseID = LMP_Settings.Default_Settings.Instance.itemID;
                        // Only active values 0 and 1 set a status text; any other value leaves the
                        // prefab's own text.
                        if (multiusers.records[a].active == 0)
                        {
                            GetItemEdit.userActive.text = "In-Active";
                        }

                        if (multiusers.records[a].active == 1)
                        {
                            GetItemEdit.userActive.text = "Active";
                        }

                        GetItem.transform.SetParent(Spacer);
                    }
                    LMP_Settings.Default_Settings.Instance.LoadedMultiUsers = 2;
                    // The page buttons are requested only after the rows are in place and the flag
                    // is 2.
                    StartCoroutine(PerPageBtns());
                }
            }
        }


        IEnumerator PerPageBtns()
        {
            PerpageItemsArray = "";
            WWWForm form = new WWWForm();
            // Sends the shared itemID and the current page, plus the admin key from settings.
            form.AddField("id", LMP_Settings.Default_Settings.Instance.itemID);
            form.AddField("pageno", LMP_Settings.Default_Settings.Instance.MultiUsersListPageOn);
            form.AddField("option", "perpage");
            form.AddField("admin_api_key", LMP_Settings.Default_Settings.Instance.hiddenKey);
            var www = UnityEngine.Networking.UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "multiusers.php", form);
            yield return www.SendWebRequest();

            bool isError = false;
            switch (www.result)
            {
                case UnityEngine.Networking.UnityWebRequest.Result.ConnectionError:
                case UnityEngine.Networking.UnityWebRequest.Result.DataProcessingError:
                    Debug.LogError(" Error: " + www.error);
                    isError = true;
                    break;
                case UnityEngine.Networking.UnityWebRequest.Result.ProtocolError:
                    Debug.LogError(" HTTP Error: " + www.error);
                    isError = true;
                    break;
                case UnityEngine.Networking.UnityWebRequest.Result.Success:
                    isError = false;
                    break;

            }
            if (isError)
            {
                Debug.Log(www.error);
            }else{
                // A reply is used only while the flag is 2. That drops the reply to Start's
                // request if it arrives before the rows have loaded.
                if (LMP_Settings.Default_Settings.Instance.LoadedMultiUsers == 2)
                {
                    GameObject[] gameObjects;
                    gameObjects = GameObject.FindGameObjectsWithTag("PerPageBtn");
                    foreach (var item in gameObjects)
                    {
                        Destroy(item);
                    }
                    string jsonString = www.downloadHandler.text;
                    LMP_variables.PerPageJson perpage;

                    perpage = JsonUtility.FromJson<LMP_variables.PerPageJson>(jsonString);
                    // With an empty body no buttons are built, yet the old buttons are already
                    // gone and the flag still moves to 3.
                    if (jsonString != "")
                    {
                        for (int a = 0; a < perpage.records.Count; a++)
                        {


                            GameObject GetItem = Instantiate(PageButton);
                            PerpageItemsArray = PerpageItemsArray + perpage.records[a].pagenum.ToString() + ";";

                            LMP_itemsPerPageUI.itemsPerPageUI GetItemEdit = GetItem.GetComponent<LMP_itemsPerPageUI.itemsPerPageUI>();
                            GetItemEdit.PageNum = perpage.records[a].pagenum;
                            GetItemEdit.PageText.text = perpage.records[a].pagenum.ToString();
                            GetItemEdit.PageOption = "multiusers";
                            GetItem.transform.SetParent(PageSpacerObj);
                        }
                    }
                    // Set to 3 after any used reply, so Update (which waits for 1) and later
                    // replies (which wait for 2) leave the list alone.
                    LMP_Settings.Default_Settings.Instance.LoadedMultiUsers = 3;
                }
            }
        }

    }
}
