/*
 * Sends one multi-user license's details by mail. The license id, the user id and the typed
 * address are posted with the stored admin key to sendmultiuserinfomation.php. Once the request
 * returns, the form is cleared, the attempt is counted, and the send panel found under the
 * "MultiUserList" tag is hidden.
 */
using LMP_MultiUserList;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

namespace LMP_EmailMultiUserLogin
{
    public class EmailMultiUserLogin : MonoBehaviour
    {
        public Text Usersname;
        public InputField UsersEmailAddress;
        public int userID;
        public int licenseID;
        public string userName;
        public string licenseKey;
        /// <summary>
        /// Counts send attempts on this component, whether they succeed or fail.
        /// </summary>
        public int emailcount;


        /// <summary>
        /// Button entry point that starts the send coroutine.
        /// </summary>
        public void SendMultiUserInformation()
        {
            StartCoroutine(DoSendMultiUserInformation());
        }

        IEnumerator DoSendMultiUserInformation()
        {
            WWWForm form = new WWWForm();
            form.AddField("lid", licenseID);
            form.AddField("uid", userID);
            form.AddField("uemail", UsersEmailAddress.text);
            form.AddField("admin_api_key", LMP_Settings.Default_Settings.Instance.hiddenKey);
            using (UnityWebRequest www = UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "sendmultiuserinfomation.php", form))
            {
                yield return www.SendWebRequest();
                // The form and the stored ids are cleared as soon as the request returns, before
                // its result is checked, so every outcome leaves an empty form.
                Usersname.text = "";
                UsersEmailAddress.text = "";
                userID = 0;
                licenseID = 0;
                userName = "";
                licenseKey = "";
                emailcount = emailcount + 1;
                bool hasError = false;
                switch (www.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                    case UnityWebRequest.Result.DataProcessingError:
                        Debug.LogError(" Error: " + www.error);
                        hasError = true;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        Debug.LogError(" HTTP Error: " + www.error);
                        hasError = true;
                        break;
                    case UnityWebRequest.Result.Success:
                        hasError = false;
                        break;
                }
                // error
                if (hasError)
                {
                    Debug.Log(www.error);
                }
                // success
                else
                {
                    // Only the exact reply text "EmailErrorMessage" is treated as a mail failure
                    // reported by the server.
                    if (www.downloadHandler.text == "EmailErrorMessage")
                    {
                        Usersname.text = "";
                        UsersEmailAddress.text = "";
                        userID = 0;
                        licenseID = 0;
                        userName = "";
                        licenseKey = "";
                    }
                }
            }

            // The panel is hidden after the request for every outcome, failures included.
            GameObject.FindWithTag("MultiUserList").GetComponent<MultiUserList>().SendEmailPanel.SetActive(false);
        }
    }

}
