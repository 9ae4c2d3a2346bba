/*
 * Drives the remove screen for a multi-user entry. Update copies the shared itemID; while
 * LoadedProduct is 0 and the id is positive, it clears the message and starts GetUser. GetUser
 * posts option single to multiusers.php and shows the first record's username. doRemoveUserItem
 * starts RemoveTheUser, which posts option remove for the same id. RemoveTheUser shows the error
 * on failure; on success it reports for four seconds and returns home.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LMP_RemoveMultiUser
{
    public class RemoveMultiUser : MonoBehaviour
    {
        /// <summary>
        /// Refreshed from itemID every frame and sent as uid by both requests.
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
            // LoadedProduct is the same flag the license, product and user remove screens test.
            // Here a positive itemID with the flag at 0 starts this load.
            if (LMP_Settings.Default_Settings.Instance.LoadedProduct == 0 && uID > 0)
            {
                // Clears any text left in ServerMessage before the load begins.
                ServerMessage.text = "";
                StartCoroutine(GetUser());
            }

        }


        IEnumerator GetUser()
        {
            // Set to 1 at once, so no other request starts in the meantime.
            LMP_Settings.Default_Settings.Instance.LoadedProduct = 1;
            WWWForm form = new WWWForm();
            form.AddField("uid", uID);
            form.AddField("option", "single");
            form.AddField("admin_api_key", LMP_Settings.Default_Settings.Instance.hiddenKey);
            var www = UnityEngine.Networking.UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "multiusers.php", form);

            yield return www.SendWebRequest();

            // A failed request ends the load before the body is parsed.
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

            if (www.result != UnityEngine.Networking.UnityWebRequest.Result.Success)
            {
                LMP_Settings.Default_Settings.Instance.LoadedProduct = 1;
                yield break;
            }

            string jsonString = www.downloadHandler.text;
            // Only records[0] is read, so a non-empty body must hold at least one record.
            LMP_variables.multiuserJson usersInfo = JsonUtility.FromJson<LMP_variables.multiuserJson>(jsonString);
            if (jsonString != "")
            {


                // Names shorter than two characters show as blank: "a" gives an empty label, while
                // "ab" is shown.
                if (usersInfo.records[0].username.Length < 2 || usersInfo.records[0].username == null)
                {
                    Username.text = "";
                }
                else
                {
                    Username.text = usersInfo.records[0].username;
                }
            }
            // The flag stays 1 after a successful load as well, so Update does not start it again.
            LMP_Settings.Default_Settings.Instance.LoadedProduct = 1;
        }

        public void doRemoveUserItem()
        {
            // Public entry point for the remove action; the request uses the uID current at that
            // moment.
            StartCoroutine(RemoveTheUser());

        }

        /// <summary>
        /// Posts the removal and, if the request succeeds, reports success for four seconds, then clears the message
        /// and goes home.
        /// </summary>
        IEnumerator RemoveTheUser()
        {
            WWWForm form = new WWWForm();
            form.AddField("uid", uID);
            form.AddField("option", "remove");
            form.AddField("admin_api_key", LMP_Settings.Default_Settings.Instance.hiddenKey);
            var www = UnityEngine.Networking.UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "multiusers.php", form);
            yield return www.SendWebRequest();
            switch (www.result)
            {
                case UnityEngine.Networking.UnityWebRequest.Result.Success:
                    break;
                case UnityEngine.Networking.UnityWebRequest.Result.ConnectionError:
                    break;
                case UnityEngine.Networking.UnityWebRequest.Result.ProtocolError:
                    break;
                case UnityEngine.Networking.UnityWebRequest.Result.DataProcessingError:
                    break;

            }

            if (www.result != UnityEngine.Networking.UnityWebRequest.Result.Success)
            {
                // The error text is shown and the coroutine ends, so a failed removal stays on
                // this screen with no wait or redirect.
                ServerMessage.text = www.error;
                yield break;
            }

            // Shown when the request succeeds; the reply body is not inspected.
            ServerMessage.text = "User Removed complete!";
            // The success text stays for four seconds of scaled time, then it is cleared before
            // going home.
            yield return new WaitForSeconds(4);

            ServerMessage.text = "";
            LMP_MainMenu.MainMenu.Instance.GoHome();
        }
    }
}
