/*
 * Shows one page of licenses and the page buttons under it. Each frame it compares the shared
 * LicenseListPageOn with its own page and asks MainMenu on ButtonCodes to reload when they differ.
 * When the shared LoadedLicenses flag reads 1, it replaces the rows with one per record in the
 * stored license JSON and sets the flag to 2. It then fetches the page list from licenses.php and
 * builds one button per page; a click on one sets LicenseListPageOn again.
 */
using LMP_LicenseItemUI;
using LMP_MainMenu;
using System.Collections;
using UnityEngine;

namespace LMP_LicenseList
{
    public class LicenseList : MonoBehaviour
    {
        /// <summary>
        /// Page shown last; compared with the shared page each frame.
        /// </summary>
        [HideInInspector]
        public int page;

        public GameObject LicenseItemPrefab;
        public GameObject PageButton;
        public Transform Spacer;
        public Transform PageSpacerObj;

        /// <summary>
        /// Page numbers from every fetched list, each followed by a semicolon, so pages 1 and 2 add
        /// "1;2;". Nothing in this class clears it.
        /// </summary>
        [HideInInspector]
        public string PerpageItemsArray;
        [HideInInspector]
        public string[] Perpageids;

        public GameObject ButtonCodes;

        // Update is called once per frame
        void Update()
        {
            // A change of the shared page requests a reload. page starts at 0, so a positive
            // shared page also triggers one on the first frame.
            if (LMP_Settings.Default_Settings.Instance.LicenseListPageOn < page || LMP_Settings.Default_Settings.Instance.LicenseListPageOn > page)
            {
                ButtonCodes.GetComponent<MainMenu>().reloadLicense();
            }
            // Copying the shared page right after the check makes the reload fire once per change.
            page = LMP_Settings.Default_Settings.Instance.LicenseListPageOn;

            if (LMP_Settings.Default_Settings.Instance.LoadedLicenses == 1)
            {
                // Old rows are found by tag before the new ones are made; Destroy takes effect at
                // the end of the frame.
                foreach (GameObject g in GameObject.FindGameObjectsWithTag("LicenseItem"))
                {
                    Destroy(g);
                }
                LMP_variables.LicenseJson JsonObject = JsonUtility.FromJson<LMP_variables.LicenseJson>(LMP_Settings.Default_Settings.Instance.ArrayLicenses);
                for (int i = 0; i < JsonObject.records.Count; i++)
                {
                    GameObject license = Instantiate(LicenseItemPrefab);
                    LicenseItemUI _LicenseItemUI = license.GetComponent<LicenseItemUI>();
                    // LicenseID is the value the row's edit and email buttons wait for before
                    // wiring their clicks.
                    _LicenseItemUI.LicenseID = JsonObject.records[i].id;
                    _LicenseItemUI.LicenseIDText.text = JsonObject.records[i].id.ToString();
                    _LicenseItemUI.ProdID.text = JsonObject.records[i].productname;
                    _LicenseItemUI.UserID.text = JsonObject.records[i].username;
                    _LicenseItemUI.isMultiUser = JsonObject.records[i].isMultiUser;
                    _LicenseItemUI.MaxMultiUsers = JsonObject.records[i].MaxMultiUser;
                    _LicenseItemUI.UsedMultiUsers = JsonObject.records[i].MultiUserCount;
                    // Parenting to Spacer puts the row inside the list's container.
                    license.transform.SetParent(Spacer);
                }
                LMP_Settings.Default_Settings.Instance.LoadedLicenses = 2;
                StartCoroutine(PerPageBtns());
            }
        }

        IEnumerator PerPageBtns()
        {
            WWWForm form = new WWWForm();
            // The same filter as the shown rows is sent: a product's or a user's licenses by
            // itemID. Any other doOption sends no filter fields.
            if (LMP_Settings.Default_Settings.Instance.doOption == "productLicenses")
            {
                form.AddField("do", "productLicenses");
                form.AddField("id", LMP_Settings.Default_Settings.Instance.itemID.ToString());
            }
            else if (LMP_Settings.Default_Settings.Instance.doOption == "userLicense")
            {
                form.AddField("do", "userLicense");
                form.AddField("id", LMP_Settings.Default_Settings.Instance.itemID.ToString());
            }
            // pageno carries the page currently shown.
            form.AddField("pageno", page);
            form.AddField("option", "perpage");
            form.AddField("admin_api_key", LMP_Settings.Default_Settings.Instance.hiddenKey);
            using (var unityWebRequest = UnityEngine.Networking.UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "licenses.php", form))
            {
                yield return unityWebRequest.SendWebRequest();
                bool hasError = false;
                switch (unityWebRequest.result)
                {
                    case UnityEngine.Networking.UnityWebRequest.Result.ConnectionError:
                    case UnityEngine.Networking.UnityWebRequest.Result.DataProcessingError:
                        Debug.LogError(" Error: " + unityWebRequest.error);
                        hasError = true;
                        break;
                    case UnityEngine.Networking.UnityWebRequest.Result.ProtocolError:
                        Debug.LogError(" HTTP Error: " + unityWebRequest.error);
                        hasError = true;
                        break;
                    case UnityEngine.Networking.UnityWebRequest.Result.Success:
                        hasError = false;
                        break;
                }
                // error
                if (hasError)
                {
                    Debug.Log(unityWebRequest.error);
                }
                // success
                else
                {
                    // Old page buttons are removed only on a successful reply, so a failed fetch
                    // leaves the previous buttons in place.
                    foreach (GameObject g in GameObject.FindGameObjectsWithTag("PerPageBtn"))
                    {
                        Destroy(g);
                    }
                    LMP_variables.PerPageJson JsonObject = JsonUtility.FromJson<LMP_variables.PerPageJson>(unityWebRequest.downloadHandler.text);
                    for (int i = 0; i < (JsonObject.records.Count); i++)
                    {
                        GameObject perPageBtn = Instantiate(PageButton);
                        PerpageItemsArray = PerpageItemsArray + (JsonObject.records[i].pagenum + ";").ToString();
                        LMP_itemsPerPageUI.itemsPerPageUI _itemsPerPageUI = perPageBtn.GetComponent<LMP_itemsPerPageUI.itemsPerPageUI>();
                        _itemsPerPageUI.PageNum = JsonObject.records[i].pagenum;
                        _itemsPerPageUI.PageText.text = JsonObject.records[i].pagenum.ToString();
                        // PageOption "License" makes a click on the button set LicenseListPageOn,
                        // which the page check in Update turns into a reload.
                        _itemsPerPageUI.PageOption = "License";
                        perPageBtn.transform.SetParent(PageSpacerObj);
                    }
                }
            }
        }
    }
}
