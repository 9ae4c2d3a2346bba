/*
 * Drives the remove-user screen. Update copies the shared itemID; while LoadedProduct is 0 and the
 * id is positive, it starts GetUser. GetUser posts option single to users.php, shows the first
 * record's username and logs any request error. doRemoveUserItem starts RemoveTheUser, which posts
 * option removeuser with the id under uid. RemoveTheUser shows the outcome for four seconds, then
 * clears the message and goes home on both paths.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LMP_RemoveUser
{
    public class RemoveUser : MonoBehaviour
    {
        /// <summary>
        /// Refreshed from itemID every frame. It is sent as id when loading and as uid when
        /// removing.
        /// </summary>
        [HideInInspector]
        public int uID;
        [HideInInspector]
        public string[] ArrayUser;

        public UnityEngine.UI.Text Username;
        public UnityEngine.UI.Text ServerMessage;

        [HideInInspector]
        public int Loaded;


        // Update is called once per frame
        void Update()
        {
            uID = LMP_Settings.Default_Settings.Instance.itemID;
            if (LMP_Settings.Default_Settings.Instance.LoadedProduct == 0 && uID > 0)
            {
                StartCoroutine(GetUser());
            }
            
        }


        IEnumerator GetUser()
        {
            // The flag is set to 1 at once, so Update starts no more requests while this one is
            // in flight or after it fails.
            LMP_Settings.Default_Settings.Instance.LoadedProduct = 1;
            WWWForm form = new WWWForm();
            form.AddField("id", uID);
            form.AddField("option", "single");
            form.AddField("admin_api_key", LMP_Settings.Default_Settings.Instance.hiddenKey);
            var www = UnityEngine.Networking.UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "users.php", form);

            yield return www.SendWebRequest();

            // Every result other than Success counts as an error and skips parsing; the flag
            // stays 1, so Update does not retry.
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
            }
            else
            {
                string jsonString = www.downloadHandler.text;
                // The body is parsed as userJson and only records[0] is read, so a non-empty body
                // must hold at least one record.
                LMP_variables.userJson usersInfo = JsonUtility.FromJson<LMP_variables.userJson>(jsonString);
                if (jsonString != "")
                {


                    // Names shorter than two characters show as blank: "x" gives an empty label,
                    // while "xy" is shown.
                    if (usersInfo.records[0].username.Length < 2 || usersInfo.records[0].username == null)
                    {
                        Username.text = "";
                    }
                    else
                    {
                        Username.text = usersInfo.records[0].username;
                    }
                }
                // The flag stays 1 after success too, so Update does not load again.
                LMP_Settings.Default_Settings.Instance.LoadedProduct = 1;
            }
        }

        public void doRemoveUserItem()
        {
            // Public entry point for the remove action; the request uses the uID current when it
            // starts.
            StartCoroutine(RemoveTheUser());

        }

        IEnumerator RemoveTheUser()
        {
            WWWForm form = new WWWForm();
            form.AddField("uid", uID);
            form.AddField("option", "removeuser");
            form.AddField("admin_api_key", LMP_Settings.Default_Settings.Instance.hiddenKey);
            var www = UnityEngine.Networking.UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "users.php", form);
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
            // The literal "servererror" body, and any network or HTTP error, is shown as a
            // failure.
            if (www.result != UnityEngine.Networking.UnityWebRequest.Result.Success || www.downloadHandler.text == "servererror")
            {
                ServerMessage.text = www.error;
                yield return new WaitForSeconds(4);
            }else{
                ServerMessage.text = "User Removed complete!";
                yield return new WaitForSeconds(4);
            }
            // Cleared on both paths before GoHome is called.
            ServerMessage.text = "";
            LMP_MainMenu.MainMenu.Instance.GoHome();
        }
    }
}
