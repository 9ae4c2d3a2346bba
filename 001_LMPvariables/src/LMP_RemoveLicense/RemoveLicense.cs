/*
 * Drives the remove-license screen. Update reads the shared itemID; while LoadedProduct is 0 and
 * the id is positive, it shows the stored message and starts GetLicense. GetLicense posts option
 * single to licenses.php and fills the product, user and key texts from the first record.
 * doRemoveLicenseItem starts RemoveTheLicense, which posts option removelicense for the same id
 * and reports the outcome in ServerMessage. LoadedProduct in Default_Settings is shared state, and
 * the load starts only while it is 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LMP_RemoveLicense
{
    public class RemoveLicense : MonoBehaviour
    {
        /// <summary>
        /// Copied from the shared itemID every frame. It is sent as id by the load request and as
        /// lID by the removal request.
        /// </summary>
        [HideInInspector]
        public int lID;
        [HideInInspector]
        public string[] ArrayLicense;

        public UnityEngine.UI.Text ProductTitle;
        public UnityEngine.UI.Text LicenseKey;
        public UnityEngine.UI.Text LicenseUser;
        public UnityEngine.UI.Text ServerMessage;

        [HideInInspector]
        public string ServerMessagetext;

        [HideInInspector]
        public int Loaded;


        // Update is called once per frame
        void Update()
        {
            lID = LMP_Settings.Default_Settings.Instance.itemID;
            if (LMP_Settings.Default_Settings.Instance.LoadedProduct == 0 && lID > 0)
            {
                // Turns each literal backslash-n pair into a line break. Text typed as Remove
                // this?\nIt cannot be undone shows on two lines.
                ServerMessagetext = ServerMessagetext.Replace("\\n", "\n");
                ServerMessage.text = ServerMessagetext;
                StartCoroutine(GetLicense());
            }
            
        }


        IEnumerator GetLicense()
        {
            // Set to 1 at once, so the message rewrite and the request do not repeat in the
            // meantime.
            LMP_Settings.Default_Settings.Instance.LoadedProduct = 1;
            WWWForm form = new WWWForm();
            form.AddField("id", lID);
            form.AddField("option", "single");
            form.AddField("admin_api_key", LMP_Settings.Default_Settings.Instance.hiddenKey);
            var www = UnityEngine.Networking.UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "licenses.php", form);

            yield return www.SendWebRequest();
           

            // Any non-success result skips parsing; the flag stays 1, so Update does not retry.
            bool isError = false;
            switch (www.result)
            {
                case UnityEngine.Networking.UnityWebRequest.Result.ConnectionError:
                case UnityEngine.Networking.UnityWebRequest.Result.DataProcessingError:
                    isError = true;
                    break;
                case UnityEngine.Networking.UnityWebRequest.Result.ProtocolError:

                    isError = true;
                    break;
                case UnityEngine.Networking.UnityWebRequest.Result.Success:
                    isError = false;
                    break;
            }

            if (!isError)
            {
                string jsonString = www.downloadHandler.text;
                // The body is parsed before the empty check. A non-empty body must hold at least
                // one record, since records[0] is read for all three texts.
                LMP_variables.LicenseJson licenseInfo = JsonUtility.FromJson<LMP_variables.LicenseJson>(jsonString);
                if (jsonString != "")
                {
                    ProductTitle.text = licenseInfo.records[0].productname;
                    LicenseUser.text = licenseInfo.records[0].username;
                    LicenseKey.text = licenseInfo.records[0].license;
                    
                }
                // Leaves the flag at 1, the value set at the start, so a successful load is not
                // repeated either.
                LMP_Settings.Default_Settings.Instance.LoadedProduct = 1;
            }
        }

        public void doRemoveLicenseItem()
        {
            // Public entry point for the remove action. The request uses whatever lID holds when
            // the coroutine builds its form.
            StartCoroutine(RemoveTheLicense());

        }

        /// <summary>
        /// Posts the removal; on success shows the success text for four seconds, clears the local id,
        /// then goes home. On failure shows the request error and stays on this screen.
        /// </summary>
        IEnumerator RemoveTheLicense()
        {
            WWWForm form = new WWWForm();
            // The removal sends the id under the field lID, while the load sends it under id.
            form.AddField("lID", lID);
            form.AddField("option", "removelicense");
            form.AddField("admin_api_key", LMP_Settings.Default_Settings.Instance.hiddenKey);
            var www = UnityEngine.Networking.UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "licenses.php", form);
            yield return www.SendWebRequest();
            switch (www.result)
            {
                case UnityEngine.Networking.UnityWebRequest.Result.Success:
                    break;
                case UnityEngine.Networking.UnityWebRequest.Result.ConnectionError:
                    // Error Codes
                    ServerMessage.text = www.error;
                    yield break;
                case UnityEngine.Networking.UnityWebRequest.Result.ProtocolError:
                    // Error Codes
                    ServerMessage.text = www.error;
                    yield break;
                case UnityEngine.Networking.UnityWebRequest.Result.DataProcessingError:
                    ServerMessage.text = www.error;
                    yield break;
            }

            // Shown only when the request succeeded.
            ServerMessage.text = "License Removed complete!";
            // WaitForSeconds uses scaled time, so the four seconds stretch if Time.timeScale is
            // below 1.
            yield return new WaitForSeconds(4);
            // Update copies itemID into lID again on the next frame while this object is active.
            lID = 0;
            LMP_MainMenu.MainMenu.Instance.GoHome();
        }
    }
}
