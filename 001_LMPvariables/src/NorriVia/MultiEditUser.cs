/*
 * Drives a form for adding a new multi user or editing an existing one, talking to a server script
 * named multiusers.php. Each frame, Update reads the shared Default_Settings singleton. A positive
 * itemID selects edit mode and fetches that user, and any other value clears the form for a new
 * entry. LoadedProduct serves as a shared load flag: 0 asks for the form to be prepared, 1 means
 * loading or ready for a new user, and 2 means an edit record arrived. Saving in edit mode posts
 * the fields back, then clears itemID and returns to the main menu.
 */
using LMP_Settings;
using System.Collections;
using LMP_MainMenu;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Networking;

namespace NorriVia
{
    public class MultiEditUser : MonoBehaviour
    {
        public InputField UserName;
        public InputField Password;
        public Toggle UserActive;
        public GameObject SaveButton;
        public GameObject UpdateButton;
        public int Active;
        public Text ServerMessage;
        public Text PageTitle;
        /// <summary>
        /// Id sent with every request; 0 in add mode, otherwise copied from itemID.
        /// </summary>
        [HideInInspector]
        public int uid;
        public string[] UserArray;

        // Start is called before the first frame update
        void Start()
        {
            SaveButton.SetActive(false);
            UpdateButton.SetActive(false);
            ServerMessage.text = "";
        }

        void Update()
        {
            if (Default_Settings.Instance.itemID > 0)
            {
                // Only a LoadedProduct of 0 starts a fetch, so the request is sent once per load
                // rather than on every frame.
                if (Default_Settings.Instance.LoadedProduct == 0)
                {
                    ServerMessage.text = "";
                    UserName.GetComponent<InputField>().text = "";
                    Password.GetComponent<InputField>().text = "";
                    PageTitle.text = "Edit Multi User";
                    uid = Default_Settings.Instance.itemID;
                    Default_Settings.Instance.doOption = "editMultiUser";
                    // StartCoroutine runs GetMultiUser up to its first yield at once, so
                    // LoadedProduct is already 1 before the next Update and the fetch is not
                    // started twice.
                    StartCoroutine(GetMultiUser());

                    UpdateButton.SetActive(true);
                    SaveButton.SetActive(false);

                }
            }
            else
            {
                if (Default_Settings.Instance.LoadedProduct == 0)
                {
                    uid = 0;
                    UserName.GetComponent<InputField>().text = "";
                    Password.GetComponent<InputField>().text = "";
                    PageTitle.text = "Add New User";
                    SaveButton.SetActive(true);
                    UpdateButton.SetActive(false);

                    // Marks the add form as prepared so the fields are not wiped again on
                    // following frames while the user types.
                    Default_Settings.Instance.LoadedProduct = 1;
                }

            }

            // Mirrors the toggle into Active every frame, so the value UpdateUser sends follows
            // the current toggle state.
            if (UserActive.isOn == true)
            {
                Active = 1;
            }

            if (UserActive.isOn == false)
            {
                Active = 0;
            }

        }

        IEnumerator GetMultiUser()
        {
            Default_Settings.Instance.LoadedProduct = 1;

            WWWForm form = new WWWForm();
            form.AddField("uid", uid);
            form.AddField("option", "single");
            form.AddField("admin_api_key", Default_Settings.Instance.hiddenKey);
            UnityWebRequest www = UnityWebRequest.Post(Default_Settings.Instance.SiteToPostURL + "multiusers.php", form);
            // Suspends the coroutine until the POST completes, letting frames continue meanwhile.
            yield return www.SendWebRequest();

            // On any failure LoadedProduct stays at 1, so Update does not retry and the fields
            // remain empty.
            if (www.result != UnityWebRequest.Result.Success)
            {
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
            }
            else
            {
                // Expects the reply JSON to hold at least one entry in records; only the first
                // entry is read.
                LMP_variables.multiuserJson Produce = JsonUtility.FromJson<LMP_variables.multiuserJson>(www.downloadHandler.text);
                UserName.GetComponent<InputField>().text = Produce.records[0].username;
                Password.GetComponent<InputField>().text = Produce.records[0].password;
                Active = Produce.records[0].active;

                // An active value other than 0 or 1 leaves the toggle unchanged, and the next
                // Update then overwrites Active from the toggle.
                if (Active == 1)
                {
                    UserActive.isOn = true;
                }

                if (Active == 0)
                {
                    UserActive.isOn = false;
                }

                Default_Settings.Instance.LoadedProduct = 2;
            }

        }

        /// <summary>
        /// Wraps the UpdateUser coroutine in a plain void method so callers need not handle the
        /// IEnumerator themselves.
        /// </summary>
        public void DoUpdateUser()
        {
            StartCoroutine(UpdateUser());

        }

        IEnumerator UpdateUser()
        {
            WWWForm form = new WWWForm();
            form.AddField("uid", uid);
            form.AddField("UserName", UserName.text);
            form.AddField("Password", Password.text);
            // Sends 1 or 0, as set from the toggle by Update.
            form.AddField("UserActive", Active);
            form.AddField("option", "update");
            form.AddField("admin_api_key", Default_Settings.Instance.hiddenKey);

            Debug.Log(UserName.text);


            UnityWebRequest www = UnityWebRequest.Post(Default_Settings.Instance.SiteToPostURL + "multiusers.php", form);
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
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
            }
            else
            {

                Debug.Log(www.downloadHandler.text);
                ServerMessage.text = "User Update complete!";

                // Keeps the success message visible for four seconds before the form resets and
                // navigation happens.
                yield return new WaitForSeconds(4.0f);
                ServerMessage.text = "";

                UserName.GetComponent<InputField>().text = "";
                Password.GetComponent<InputField>().text = "";
                UserActive.isOn = true;
                // Clearing itemID makes Update treat the form as add mode on later frames, once
                // LoadedProduct is back at 0.
                Default_Settings.Instance.itemID = 0;
                MainMenu.Instance.GoHome();
            }


        }

    }
}
