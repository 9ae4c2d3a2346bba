/*
 * Runs a Unity form that creates a licence and assigns it to a user and a product. Update polls
 * the Default_Settings singleton every frame: when its LoadedUsers or LoadedProducts flag is 1, it
 * rebuilds the matching dropdown from the stored JSON and sets the flag to 2, so each list is
 * built once per load. The user first picks a product, which reveals the random-licence button.
 * DoGetRandomLicense then asks licenses.php for a code and stores the returned licence id in lID.
 * Once lID and a user id are both positive, the save button appears, and SaveThisLicense posts the
 * licence details with the "updatelicense" option.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using LMP_MainMenu;

namespace LMP_AddLicenseToUser
{
    /// <summary>
    /// Each frame it mirrors the toggles and the subscription dropdown into int fields, and the
    /// save request sends those fields.
    /// </summary>
    public class AddLicenseToUser : MonoBehaviour
    {
        /// <summary>
        /// Licence id from the random-licence response. Together with usertID above 0, it turns the
        /// save button on.
        /// </summary>
        [HideInInspector]
        public int lID;
        [HideInInspector]
        public int usertID;
        /// <summary>
        /// User id to preselect in the dropdown. Zero means none, and Start resets it to 0.
        /// </summary>
        [HideInInspector]
        public int LoadedusertID;
        /// <summary>
        /// 1 once the dropdown has been moved to LoadedusertID, so the lookup stops.
        /// </summary>
        [HideInInspector]
        public int HaveUserSelected;
        [HideInInspector]
        public int productID;
        [HideInInspector]
        public int LoadedproductID;
        [HideInInspector]
        public int HaveProductSelected;
        [HideInInspector]
        public string[] myprodids;
        [HideInInspector]
        public string[] ArrayLicense;
        [HideInInspector]
        public string[] myuserids;

        public Text Username;
        public InputField LicensCode;
        public InputField LicensSubStartDate;
        public InputField LicensSubEndDate;
        public InputField LicensSubCheckedDate;

        public GameObject LicensSubStartDateText;
        public GameObject LicensSubEndDateText;
        public GameObject LicensSubCheckedDateText;


        public Toggle LicenseActive;
        public Toggle LicenseSubscription;
        /// <summary>
        /// 1 or 0 copy of LicenseActive.isOn, sent as the LicenseActive field.
        /// </summary>
        [HideInInspector]
        public int Active;
        /// <summary>
        /// 1 or 0 copy of LicenseSubscription.isOn. It decides whether the dates are parsed and
        /// sent on save.
        /// </summary>
        [HideInInspector]
        public int isSubscription;
        /// <summary>
        /// Subscription length index: 0 adds 7 days, 1 adds 30 days and 2 adds 365 days. Any other
        /// value makes addSubLienghtToSubEnd return 0.
        /// </summary>
        [HideInInspector]
        public int subTypeInt;
        public Dropdown userDropdown;
        public Dropdown productDropdown;

        public Dropdown subType;

        /// <summary>
        /// Maps each username to its id as text. Dropdown option n comes from the nth key, and
        /// DropdownValueChanged reads the nth value back, so the two keep the same order. A
        /// repeated username makes Add throw.
        /// </summary>
        private Dictionary<string, string> dictionary = new Dictionary<string, string>();
        /// <summary>
        /// Same mapping for product names and ids, used by ProductDropdownValueChanged.
        /// </summary>
        private Dictionary<string, string> productdictionary = new Dictionary<string, string>();

        public GameObject randomeLicenseBTN;

        public GameObject saveLicenseBTN;

        [HideInInspector]
        private string realValue;
        [HideInInspector]
        private string productRealValue;

        public Text ServerMessage; //server message area
        /// <summary>
        /// Copy of the settings' LoadedUsers flag. 2 means the options are built, and 3 means the
        /// preselect scan has run.
        /// </summary>
        [HideInInspector]
        public int Loaded;
        [HideInInspector]
        public int LoadedProducts;

        // Start is called before the first frame update
        void Start()
        {
            // Clears any earlier preselection so Update does not move the dropdowns before new ids
            // are set.
            LoadedusertID = 0;
            HaveUserSelected = 0;
            userDropdown.value = 0;

            LoadedproductID = 0;
            HaveProductSelected = 0;
            productDropdown.value = 0;
            // Both buttons start hidden, and Update shows them once a product, or a licence id and
            // a user, exist.
            randomeLicenseBTN.SetActive(false);
            saveLicenseBTN.SetActive(false);

            if (LicenseSubscription.isOn)
            {
                isSubscription = 1;
                subType.gameObject.SetActive(true);
                LicensSubStartDate.gameObject.SetActive(true);
                LicensSubEndDate.gameObject.SetActive(true);
                LicensSubCheckedDate.gameObject.SetActive(true);
                LicensSubStartDateText.gameObject.SetActive(true);
                LicensSubEndDateText.gameObject.SetActive(true);
                LicensSubCheckedDateText.gameObject.SetActive(true);
            }
            else
            {
                isSubscription = 0;
                subType.gameObject.SetActive(false);
                LicensSubStartDate.gameObject.SetActive(false);
                LicensSubEndDate.gameObject.SetActive(false);
                LicensSubCheckedDate.gameObject.SetActive(false);
                LicensSubStartDateText.gameObject.SetActive(false);
                LicensSubEndDateText.gameObject.SetActive(false);
                LicensSubCheckedDateText.gameObject.SetActive(false);
            }
            // The start and checked dates are shown but cannot be edited.
            LicensSubStartDate.interactable = false;
            LicensSubCheckedDate.interactable = false;
            // This format must match the one ParseExact uses in SaveThisLicense, or saving a
            // subscription throws.
            LicensSubStartDate.text = DateTime.UtcNow.ToString("dd/MM/yyyy H:mm:ss");
            // Uses subTypeInt as it stands before the first Update copies the dropdown value into
            // it; a change of the type then moves the end date, as on the licence edit screen.
            LicensSubEndDate.text = UnixTimeStampToDateTime(addSubLienghtToSubEnd()).ToString("dd/MM/yyyy H:mm:ss");
            subType.onValueChanged.AddListener(type => { subTypeInt = type; LicensSubEndDate.text = UnixTimeStampToDateTime(addSubLienghtToSubEnd()).ToString("dd/MM/yyyy H:mm:ss"); });
            // The checked date starts as the text "0", which is sent as it is.
            LicensSubCheckedDate.text = 0.ToString();
        }

        // Update is called once per frame
        void Update()
        {
            // Keeps subTypeInt equal to the dropdown each frame, in addition to the listener set
            // in Start.
            subTypeInt = subType.value;

            // Nothing in this class turns the save button back off.
            if (lID > 0 && usertID > 0)
            {
                saveLicenseBTN.SetActive(true);
            }

            // A value of 1 means fresh product JSON is waiting. Setting the flag to 2 below makes
            // this rebuild run once.
            if (LMP_Settings.Default_Settings.Instance.LoadedProducts == 1)
            {
                LMP_variables.ProductJson productsretrieveVar = JsonUtility.FromJson<LMP_variables.ProductJson>(LMP_Settings.Default_Settings.Instance.ArrayProducts);
                productdictionary.Clear();
                productDropdown.ClearOptions();
                // The placeholder takes index 0 with id "0", so records[j] ends up at dropdown
                // index j + 1.
                productdictionary.Add("Select product", "0");
                for (int j = 0; j < productsretrieveVar.records.Count; j++)
                {
                    productdictionary.Add(productsretrieveVar.records[j].product + "", productsretrieveVar.records[j].id + "");
                }
                if (productDropdown != null)
                {
                    productDropdown.AddOptions(productdictionary.Keys.ToList());
                    productDropdown.onValueChanged.AddListener(ProductDropdownValueChanged);
                }
                HaveProductSelected = 0;
                productDropdown.value = 0;
                LMP_Settings.Default_Settings.Instance.LoadedProducts = 2;
                LoadedProducts = LMP_Settings.Default_Settings.Instance.LoadedProducts;
            }
            //WHEN THE PRODUCTS ARE POPULATED AND WE ARE EDITING A USER
            if (LoadedProducts == 2)
            {
                LMP_variables.ProductJson productsretrieveVar = JsonUtility.FromJson<LMP_variables.ProductJson>(LMP_Settings.Default_Settings.Instance.ArrayProducts);
                if (HaveProductSelected == 0 && LoadedproductID > 0)
                {
                    for (var j = 0; j < productsretrieveVar.records.Count; j++)
                    {
                        GetProductIndexByName(productDropdown, productsretrieveVar.records[j].id, LoadedproductID, j);
                    }

                    // Set to 3 whether or not an id matched, so the scan runs only once.
                    LoadedProducts = 3;//stop calling this multiple time
                }

            }



            //get dropdown ready fill it with data
            if (LMP_Settings.Default_Settings.Instance.LoadedUsers == 1)
            {
                LMP_variables.userJson usersretrieveVar = JsonUtility.FromJson<LMP_variables.userJson>(LMP_Settings.Default_Settings.Instance.ArrayUsers);
                dictionary.Clear();
                userDropdown.ClearOptions();
                dictionary.Add("Select User", "0");
                for (int j = 0; j < usersretrieveVar.records.Count; j++)
                {
                    dictionary.Add(usersretrieveVar.records[j].username + "", usersretrieveVar.records[j].id + "");
                }
                if (userDropdown != null)
                {
                    userDropdown.AddOptions(dictionary.Keys.ToList());
                    userDropdown.onValueChanged.AddListener(DropdownValueChanged);
                }
                HaveUserSelected = 0;
                userDropdown.value = 0;
                LMP_Settings.Default_Settings.Instance.LoadedUsers = 2;
                Loaded = LMP_Settings.Default_Settings.Instance.LoadedUsers;
            }
            //WHEN THE USERS ARE POPULATED AND WE ARE EDITING A USER
            if (Loaded == 2)
            {
                LMP_variables.userJson usersretrieveVar = JsonUtility.FromJson<LMP_variables.userJson>(LMP_Settings.Default_Settings.Instance.ArrayUsers);

                // Moves the user dropdown to LoadedusertID once the options exist.
                if (HaveUserSelected == 0 && LoadedusertID > 0)
                {
                    for (var j = 0; j < usersretrieveVar.records.Count; j++)
                    {
                        GetIndexByName(userDropdown, usersretrieveVar.records[j].id, LoadedusertID, j);
                    }

                    Loaded = 3;//stop calling this multiple time
                }

            }

            #region is Subscription

            // Shows the subscription type, the dates and their labels only while the toggle is on.
            if (LicenseSubscription.isOn)
            {
                isSubscription = 1;
                subType.gameObject.SetActive(true);
                LicensSubStartDate.gameObject.SetActive(true);
                LicensSubEndDate.gameObject.SetActive(true);
                LicensSubCheckedDate.gameObject.SetActive(true);

                LicensSubStartDateText.gameObject.SetActive(true);
                LicensSubEndDateText.gameObject.SetActive(true);
                LicensSubCheckedDateText.gameObject.SetActive(true);
            }
            else
            {
                isSubscription = 0;
                subType.gameObject.SetActive(false);
                LicensSubStartDate.gameObject.SetActive(false);
                LicensSubEndDate.gameObject.SetActive(false);
                LicensSubCheckedDate.gameObject.SetActive(false);
                LicensSubStartDateText.gameObject.SetActive(false);
                LicensSubEndDateText.gameObject.SetActive(false);
                LicensSubCheckedDateText.gameObject.SetActive(false);
            }
            #endregion

            if (LicenseActive.isOn)
            {
                Active = 1;
            }
            else
            {
                Active = 0;
            }
            // A random licence can only be asked for after a real product is chosen. The
            // placeholder yields id 0.
            if(productID > 0)
            {
                randomeLicenseBTN.SetActive(true);
            }
            else
            {
                randomeLicenseBTN.SetActive(false);
            }
            
            
        }
        public void GetRandomLicense()
        {
            StartCoroutine(DoGetRandomLicense());
        }
        /// <summary>
        /// Posts the product id and the admin key. On success, the licence id and code are read
        /// from the first returned record, so the response must hold at least one. The code field
        /// is then locked.
        /// </summary>
        IEnumerator DoGetRandomLicense()
        {
            WWWForm form = new WWWForm();

            form.AddField("pID", productID);
            form.AddField("admin_api_key", LMP_Settings.Default_Settings.Instance.hiddenKey);
            form.AddField("option", "randomlicense");
            using (UnityWebRequest www = UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "licenses.php", form))
            {
                yield return www.SendWebRequest();
                bool Error = false;
                switch (www.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                    case UnityWebRequest.Result.DataProcessingError:
                        Debug.LogError(" Error: " + www.error);
                        Error = true;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        Debug.LogError(" HTTP Error: " + www.error);
                        Error = true;
                        break;
                    case UnityWebRequest.Result.Success:
                        Error = false;
                        break;
                }

                // On any failure result, the error text is shown and the fields stay unchanged.
                if (Error)
                {
                    ServerMessage.text = www.error;
                    Debug.Log(www.error);
                }
                else
                {
                    LMP_variables.LicenseJson jsonVariables = JsonUtility.FromJson<LMP_variables.LicenseJson>(www.downloadHandler.text);
                    lID = jsonVariables.records[0].id;
                    LicensCode.GetComponent<InputField>().text = jsonVariables.records[0].license;
                    LicensCode.interactable = false;
                }
            }
        }
        /// <summary>
        /// j is the record index. Adding 1 skips the placeholder option. For example, if
        /// records[2].id equals loadeduid, the dropdown value becomes 3. Called once for each
        /// record, so only a matching id changes anything.
        /// </summary>
        public void GetIndexByName(Dropdown newDropdown, int selecteduid, int loadeduid, int j)
        {
            j++;
            if (loadeduid == selecteduid)
            {
                HaveUserSelected = 1;
                newDropdown.value = j;
            }
        }
        /// <summary>
        /// Same index rule as GetIndexByName, applied to the product dropdown and
        /// HaveProductSelected.
        /// </summary>
        public void GetProductIndexByName(Dropdown newDropdown, int selectedpid, int loadedpid, int j)
        {
            j++;
            if (loadedpid == selectedpid)
            {
                HaveProductSelected = 1;
                newDropdown.value = j;
            }
        }
        /// <summary>
        /// Reads the value at the chosen position of productdictionary, which works because the
        /// dictionary is only cleared and refilled in option order. Position 0 gives productID 0.
        /// </summary>
        private void ProductDropdownValueChanged(int newPosition)
        {
            productRealValue = productdictionary.Values.ElementAt(newPosition);
            productID = int.Parse(productRealValue);
        }
        /// <summary>
        /// Turns the chosen user position into its id the same way. The placeholder gives 0, which
        /// keeps the save button hidden.
        /// </summary>
        private void DropdownValueChanged(int newPosition)
        {
            realValue = dictionary.Values.ElementAt(newPosition);
            usertID = int.Parse(realValue);
        }

        /// <summary>
        /// Returns the current Unix time in seconds plus the chosen length. For example, subTypeInt
        /// 1 gives now + 30 × 86,400 = now + 2,592,000. A value outside 0 to 2 returns 0, which
        /// shows as 01/01/1970 0:00:00.
        /// </summary>
        public int addSubLienghtToSubEnd()
        {
            int subToAdd = 0;
            if (subTypeInt == 0)
            {
                subToAdd = (int)UnixTimeNow(DateTime.UtcNow) + (7 * 24 * 3600);
            }
            else if (subTypeInt == 1)
            {
                subToAdd = (int)UnixTimeNow(DateTime.UtcNow) + (30 * 24 * 3600);
            }
            else if (subTypeInt == 2)
            {
                subToAdd = (int)UnixTimeNow(DateTime.UtcNow) + (365 * 24 * 3600);
            }
            return subToAdd;
        }
        /// <summary>
        /// Whole seconds between the given date and 1970-01-01 00:00:00. The cast drops any
        /// fraction, and the DateTime Kind plays no part in the subtraction.
        /// </summary>
        public long UnixTimeNow(DateTime date)
        {
            var timeSpan = (date - new DateTime(1970, 1, 1, 0, 0, 0));
            return (long)timeSpan.TotalSeconds;
        }
        /// <summary>
        /// Inverse of UnixTimeNow. It adds the seconds to the epoch and returns the result for
        /// formatting.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(long unixTimeStamp)
        {
            // Unix timestamp is seconds past epoch
            System.DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            dtDateTime = dtDateTime.AddSeconds(unixTimeStamp);
            return dtDateTime;
        }
        public void DoSaveLicense()
        {
            StartCoroutine(SaveThisLicense());
        }
        /// <summary>
        /// Builds and posts the licence record. The request carries the ids, the active flag, Unix
        /// start and end seconds, the subscription flag and type, and the checked-date text.
        /// </summary>
        IEnumerator SaveThisLicense()
        {
            // For a licence that is not a subscription, both timestamps are sent as 0.
            long SubEnd1 = 0;
            long SubStart1 = 0;
            
            if (isSubscription == 1)
            {

                // The end date can be edited, so text not in "dd/MM/yyyy H:mm:ss" makes ParseExact
                // throw before anything is sent. A null provider means the current culture is
                // used.
                DateTime parsedDate = DateTime.ParseExact(LicensSubEndDate.text, "dd/MM/yyyy H:mm:ss", null);
                SubEnd1 = UnixTimeNow(parsedDate);
                DateTime parsedDateST = DateTime.ParseExact(LicensSubStartDate.text, "dd/MM/yyyy H:mm:ss", null);
                SubStart1 = UnixTimeNow(parsedDateST);
            }
            
            
            WWWForm form = new WWWForm();
            form.AddField("lID", lID);
            form.AddField("usertID", usertID);
            form.AddField("LicenseActive", Active);
            form.AddField("LicenseSubStart", SubStart1.ToString());
            form.AddField("LicenseSubEnd", SubEnd1.ToString());
            form.AddField("LicenseIsSub", isSubscription);
            form.AddField("LicenseSubCheckedDate", LicensSubCheckedDate.text);
            // Sends the dropdown value directly, which Update keeps equal to subTypeInt.
            form.AddField("LicenseSubType", subType.value);
            form.AddField("option", "updatelicense");
            form.AddField("admin_api_key", LMP_Settings.Default_Settings.Instance.hiddenKey);

            using (UnityWebRequest www = UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "licenses.php", form))
            {
                yield return www.SendWebRequest();
                switch (www.result)
                {
                    case UnityWebRequest.Result.Success:
                        break;
                    case UnityWebRequest.Result.ConnectionError:
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        break;
                }
                if (www.result != UnityWebRequest.Result.Success || www.downloadHandler.text == "servererror")
                {
                    ServerMessage.text = www.error ?? "Server error check server logs!";
                    yield break;
                }
            }


            // The success message stays for 4 seconds. The form fields are then reset, the main
            // menu goes home and the selected item id is cleared.
            ServerMessage.text = "License Update complete!";
            yield return new WaitForSeconds(4.0f);
            ServerMessage.text = "";
            Username.text = "";
            LicensCode.text = "";
            LicenseActive.isOn = true;
            MainMenu.Instance.GoHome();
            LMP_Settings.Default_Settings.Instance.itemID = 0;
        }
    }
}
