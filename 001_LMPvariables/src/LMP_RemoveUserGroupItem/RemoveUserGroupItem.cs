using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LMP_RemoveUserGroupItem
{
    /// <summary>
    /// Confirm-and-remove screen for a user group: loads the group named by the shared itemID,
    /// shows its role name, then posts the removal.
    /// </summary>
    public class RemoveUserGroupItem : MonoBehaviour
    {
        [HideInInspector]
        public int pID;
        [HideInInspector]
        public string ArrayProduct;

        public UnityEngine.UI.Text UserGroupTitle;
        public UnityEngine.UI.Text ServerMessage;

        [HideInInspector]
        public int Loaded;


        // Update is called once per frame
        void Update()
        {
            // itemID is re-read every frame, so this screen always acts on whatever item the
            // shared settings currently name.
            pID = LMP_Settings.Default_Settings.Instance.itemID;
            // The load starts only while LoadedUsergroups is 0 and the id is positive;
            // GetUserGroup sets the flag to 1 at its start, which stops further requests.
            if (LMP_Settings.Default_Settings.Instance.LoadedUsergroups == 0 && pID > 0)
            {
                StartCoroutine(GetUserGroup());
            }
            
        }


        IEnumerator GetUserGroup()
        {
            // The flag is set to 1 at once, so Update starts no more requests during the wait or
            // after a failure.
            LMP_Settings.Default_Settings.Instance.LoadedUsergroups = 1;
            WWWForm form = new WWWForm();
            form.AddField("id", pID);
            form.AddField("option", "single");
            form.AddField("admin_api_key", LMP_Settings.Default_Settings.Instance.hiddenKey);
            var www = UnityEngine.Networking.UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "usergroups.php", form);
            // Clears the text from any earlier load so stale data is not shown while the new
            // request is pending.
            ArrayProduct = "";
            ServerMessage.text = "";
            yield return www.SendWebRequest();

            // None of the cases stops processing; the test below keeps a failed request's body from
            // being parsed.
            switch (www.result)
            {
                case UnityEngine.Networking.UnityWebRequest.Result.Success:
                    break;
                case UnityEngine.Networking.UnityWebRequest.Result.ConnectionError:
                    // Error Codes
                    break;
                case UnityEngine.Networking.UnityWebRequest.Result.ProtocolError:
                    // Error Codes
                    break;
                case UnityEngine.Networking.UnityWebRequest.Result.DataProcessingError:
                    break;

            }

            string jsonString = www.downloadHandler.text;
            // A failed request, or the literal "servererror" the backend answers when its own
            // handling fails, shows the error; any other body is parsed as JSON.
            if (www.result != UnityEngine.Networking.UnityWebRequest.Result.Success || jsonString == "servererror"){
                ServerMessage.text = "There was an error sending your request! \n Please check you have the PHP files setup correct.";
            }else{
                // Only the first record is shown; the single option is expected to return one
                // group.
                LMP_variables.UsergroupJson usersInfo = JsonUtility.FromJson<LMP_variables.UsergroupJson>(jsonString);
                UserGroupTitle.text = usersInfo.records[0].role_name;
                // The flag stays 1, so Update does not reload.
                LMP_Settings.Default_Settings.Instance.LoadedUsergroups = 1;
            }
        }

        public void doRemoveTheGroupItem()
        {
            StartCoroutine(RemoveTheGroup());

        }

        /// <summary>
        /// Posts the removal, shows the outcome for four seconds, then returns to the home screen
        /// either way.
        /// </summary>
        IEnumerator RemoveTheGroup()
        {
            WWWForm form = new WWWForm();
            // The removal request sends the id under the key pid, while the load request uses id.
            form.AddField("pid", pID);
            form.AddField("option", "removegroup");
            form.AddField("admin_api_key", LMP_Settings.Default_Settings.Instance.hiddenKey);
            var www = UnityEngine.Networking.UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "usergroups.php", form);
            yield return www.SendWebRequest();
            switch (www.result)
            {
                case UnityEngine.Networking.UnityWebRequest.Result.Success:
                    break;
                case UnityEngine.Networking.UnityWebRequest.Result.ConnectionError:
                    // Error Codes
                    break;
                case UnityEngine.Networking.UnityWebRequest.Result.ProtocolError:
                    // Error Codes
                    break;
                case UnityEngine.Networking.UnityWebRequest.Result.DataProcessingError:
                    break;

            }
            // A failed request or the literal "servererror" body counts as failure here; only a
            // successful reply shows the success text.
            if (www.result != UnityEngine.Networking.UnityWebRequest.Result.Success || www.downloadHandler.text == "servererror")
            {
                ServerMessage.text = www.error;
                Debug.Log(www.error);
                yield return new WaitForSeconds(4);

            }else{
                ServerMessage.text = "User Group Removed complete!";
                yield return new WaitForSeconds(4);
            }
            // Always runs after the four-second pause, so the user leaves this screen whatever the
            // outcome.
            LMP_MainMenu.MainMenu.Instance.GoHome();
        }
    }
}
