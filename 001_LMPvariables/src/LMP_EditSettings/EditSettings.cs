/*
 * Fills a settings form from the shared Default_Settings instance and posts the edited values back
 * to the site's settings.php. Update polls the shared LoadedSettings flag. At 2 it copies each
 * stored value into the form, rebuilds the user-group dropdown from the settings JSON, tries to
 * preselect the stored default group, and sets the flag to 3 so the fill runs once per load. The
 * dropdown's change listener records the chosen group id in realValue, which the save sends,
 * falling back to the stored default_group. A successful save waits four seconds and then returns
 * to the main menu.
 */
using LMP_MainMenu;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

namespace LMP_EditSettings
{
    public class EditSettings : MonoBehaviour
    {
        public int id;
        public InputField fromemail;
        public InputField emailMessage;
        public InputField emailmultiusermessage;
        public InputField secretKey;
        public InputField uploadsperpage;
        public Dropdown usergroupDropdown;
        public InputField siteURL;
        public InputField sitename;
        public InputField filetypes;
        public InputField imagetypes;
        public InputField currencysymbol;
        public InputField taxfee;
        public InputField paypal_currency_code;
        public InputField paypal_shopping_url;
        public InputField paypal_cancel_return;
        public InputField paypal_return;
        public Toggle paypal_live_sandbox;
        public InputField paypal_business_email;
        public Toggle use_paypal;
        public Toggle use_stripe;
        public InputField stripe_currency_code;
        public InputField stripe_publishable_key;
        public InputField stripe_secret_key;
        public InputField site_logo;
        public InputField admin_api_key;

        /// <summary>
        /// Group id of the option last chosen in the dropdown, as text; null until the dropdown
        /// reports a change.
        /// </summary>
        string realValue;

        /// <summary>
        /// Maps each dropdown label to its group id as text. Its keys become the option list, so
        /// option n of the dropdown and entry n of this dictionary must describe the same group.
        /// </summary>
        Dictionary<string, string> dictionary = new Dictionary<string, string>();

        /// <summary>
        /// Becomes 1 once the stored default group has been found and selected; while it is 1,
        /// later loads skip the preselection.
        /// </summary>
        public int HaveUserSelected;
        /// <summary>
        /// Stored default group id, copied from the shared settings on each load; 0 or below means
        /// there is nothing to preselect.
        /// </summary>
        public int LoadedusertID;

        private void Start()
        {
            // Starts on the placeholder option at index 0.
            usergroupDropdown.value = 0;
        }

        void Update()
        {
            // Update runs every frame, so the flag gates the fill: it happens only in a frame
            // where the flag reads 2, and the flag moves to 3 at the end.
            if (LMP_Settings.Default_Settings.Instance.LoadedSettings == 2)
            {
                fromemail.text = LMP_Settings.Default_Settings.Instance.fromemail;
                emailMessage.text = LMP_Settings.Default_Settings.Instance.emailMessage;
                emailmultiusermessage.text = LMP_Settings.Default_Settings.Instance.emailmultiusermessage;
                secretKey.text = LMP_Settings.Default_Settings.Instance.secretKey;
                //set the groups dd
                dictionary.Clear();
                usergroupDropdown.ClearOptions();
                // The placeholder takes index 0 and maps to "0", which shifts each group one place
                // down in the dropdown.
                dictionary.Add("Select Usergroup", "0");
                // Only the first record's group list is read, so the JSON must hold at least one
                // record.
                LMP_variables.SettingsJson JsonObject = JsonUtility.FromJson<LMP_variables.SettingsJson>(LMP_Settings.Default_Settings.Instance.settingsjsondata);
                for (int i = 0; i < JsonObject.records[0].group_Array.groups.Count; i++)
                {
                    // Role names are the dictionary keys, so they must be distinct, because
                    // Dictionary.Add throws on a repeated key. A null name is stored as the empty
                    // string.
                    dictionary.Add(JsonObject.records[0].group_Array.groups[i].role_name ?? "", JsonObject.records[0].group_Array.groups[i].role_id.ToString() ?? "");
                }
                if (usergroupDropdown != null)
                {
                    usergroupDropdown.AddOptions(dictionary.Keys.ToList());
                    usergroupDropdown.onValueChanged.AddListener(DropdownValueChanged);
                }
                LoadedusertID = LMP_Settings.Default_Settings.Instance.default_group;
                // The preselection runs only while no group has been matched yet and a positive
                // default is stored.
                if (HaveUserSelected == 0 && LoadedusertID > 0)
                {
                    for (int i = 0; i < JsonObject.records[0].group_Array.groups.Count; i++)
                    {
                        // Each group's id is compared with the stored default; index i is passed
                        // so that a match can be turned into its dropdown position.
                        GetIndexByName(usergroupDropdown, JsonObject.records[0].group_Array.groups[i].role_id, LoadedusertID, i);
                    }
                }
                // Numeric settings are shown through ToString, and their text is sent back as is
                // when saving.
                uploadsperpage.text = LMP_Settings.Default_Settings.Instance.uploadsperpage.ToString();
                siteURL.text = LMP_Settings.Default_Settings.Instance.siteURL;
                sitename.text = LMP_Settings.Default_Settings.Instance.sitename;
                filetypes.text = LMP_Settings.Default_Settings.Instance.filetypes;
                imagetypes.text = LMP_Settings.Default_Settings.Instance.imagetypes;
                currencysymbol.text = LMP_Settings.Default_Settings.Instance.currencysymbol;
                taxfee.text = LMP_Settings.Default_Settings.Instance.taxfee.ToString();
                paypal_currency_code.text = LMP_Settings.Default_Settings.Instance.paypal_currency_code;
                paypal_shopping_url.text = LMP_Settings.Default_Settings.Instance.paypal_shopping_url;
                paypal_cancel_return.text = LMP_Settings.Default_Settings.Instance.paypal_cancel_return;
                paypal_return.text = LMP_Settings.Default_Settings.Instance.paypal_return;
                // The two checks copy the stored flag onto the toggle; for a bool exactly one of
                // them applies.
                if (LMP_Settings.Default_Settings.Instance.paypal_live_sandbox == true)
                {
                    paypal_live_sandbox.isOn = true;
                }
                if (LMP_Settings.Default_Settings.Instance.paypal_live_sandbox == false)
                {
                    paypal_live_sandbox.isOn = false;
                }
                paypal_business_email.text = LMP_Settings.Default_Settings.Instance.paypal_business_email;
                if (LMP_Settings.Default_Settings.Instance.use_paypal == true)
                {
                    use_paypal.isOn = true;
                }
                if (LMP_Settings.Default_Settings.Instance.use_paypal == false)
                {
                    use_paypal.isOn = false;
                }
                if (LMP_Settings.Default_Settings.Instance.use_stripe == true)
                {
                    use_stripe.isOn = true;
                }
                if (LMP_Settings.Default_Settings.Instance.use_stripe == false)
                {
                    use_stripe.isOn = false;
                }
                stripe_currency_code.text = LMP_Settings.Default_Settings.Instance.stripe_currency_code;
                stripe_publishable_key.text = LMP_Settings.Default_Settings.Instance.stripe_publishable_key;
                stripe_secret_key.text = LMP_Settings.Default_Settings.Instance.stripe_secret_key;
                site_logo.text = LMP_Settings.Default_Settings.Instance.site_logo;
                admin_api_key.text = LMP_Settings.Default_Settings.Instance.admin_api_key;
                // Moving the flag past 2 stops further fills until something sets it back to 2.
                LMP_Settings.Default_Settings.Instance.LoadedSettings = 3;
            }
        }

        /// <summary>
        /// Selects the dropdown option for a group when its id equals the stored default. j is the
        /// group's index in the JSON list and is raised by one for the placeholder. With groups of
        /// ids 3 and 5 and a stored default of 5, the match comes at j = 1 and the dropdown moves
        /// to option 2.
        /// </summary>
        public void GetIndexByName(Dropdown newDropdown, int selecteduid, int loadeduid, int j)
        {
            j++;
            if (selecteduid == loadeduid)
            {
                HaveUserSelected = 1;
                newDropdown.value = j;
            }
        }

        void DropdownValueChanged(int newPosition)
        {
            // realValue is set only when the dropdown changes. Selecting the default through value
            // fires this too; if nothing fires, the save sends the loaded default_group.
            realValue = dictionary.Values.ElementAt(newPosition);
        }

        /// <summary>
        /// Button entry point; the save runs as a coroutine because it waits on the request with
        /// yield.
        /// </summary>
        public void savettings()
        {
            StartCoroutine(Dosavettings());
        }

        IEnumerator Dosavettings()
        {
            // Every text field is sent as typed, with no checks; numeric fields such as
            // uploadsperpage and taxfee go as their raw text.
            WWWForm form = new WWWForm();
            form.AddField("fromemail", fromemail.text);
            form.AddField("emailMessage", emailMessage.text);
            form.AddField("emailmultiusermessage", emailmultiusermessage.text);
            form.AddField("secretKey", secretKey.text);
            form.AddField("uploadsperpage", uploadsperpage.text);
            form.AddField("siteURL", siteURL.text);
            // realValue stays null until the dropdown has changed; the loaded default group is kept then.
            form.AddField("default_group", realValue ?? LMP_Settings.Default_Settings.Instance.default_group.ToString());
            form.AddField("sitename", sitename.text);
            form.AddField("filetypes", filetypes.text);
            form.AddField("imagetypes", imagetypes.text);
            form.AddField("currencysymbol", currencysymbol.text);
            form.AddField("taxfee", taxfee.text);
            form.AddField("paypal_currency_code", paypal_currency_code.text);
            form.AddField("paypal_shopping_url", paypal_shopping_url.text);
            form.AddField("paypal_cancel_return", paypal_cancel_return.text);
            form.AddField("paypal_return", paypal_return.text);
            form.AddField("paypal_business_email", paypal_business_email.text);
            form.AddField("stripe_currency_code", stripe_currency_code.text);
            form.AddField("stripe_publishable_key", stripe_publishable_key.text);
            form.AddField("stripe_secret_key", stripe_secret_key.text);
            form.AddField("site_logo", site_logo.text);
            form.AddField("admin_api_key", admin_api_key.text);
            //bools
            if (paypal_live_sandbox.isOn == true)
            {
                form.AddField("paypal_live_sandbox", 1);
            }
            else
            {
                form.AddField("paypal_live_sandbox", 0);
            }
            if (use_paypal.isOn == true)
            {
                form.AddField("use_paypal", 1);
            }
            else
            {
                form.AddField("use_paypal", 0);
            }
            if (use_stripe.isOn == true)
            {
                form.AddField("use_stripe", 1);
            }
            else
            {
                form.AddField("use_stripe", 0);
            }
            // The shared key is replaced by the typed one before the request goes out, so later
            // requests use it whatever this save's result.
            LMP_Settings.Default_Settings.Instance.hiddenKey = admin_api_key.text;
            // The option field names the action for settings.php.
            form.AddField("option", "savesettings");
            using (var unityWebRequest = UnityEngine.Networking.UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "settings.php", form))
            {
                yield return unityWebRequest.SendWebRequest();
                bool hasError = false;
                // Connection failures, data-processing failures and HTTP error statuses all mark
                // the save as failed and are logged; only Success lets it go on.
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
                    // After a successful save the form stays for four seconds before
                    // MainMenu.GoHome switches away.
                    yield return new WaitForSeconds(4f);
                    MainMenu.Instance.GoHome();
                }
            }
        }
    }
}
