/*
 * Emails a license's details to its user. Update watches the shared itemID; when it turns
 * positive, it fetches that license as JSON from licenses.php, and on a non-empty reply it posts
 * the first record's id to senduserinformation.php. The reply to that post decides between the
 * failure panel and a return to the main menu. gotAnID keeps one fetch running at a time. It is
 * cleared after a failed fetch or a finished send, which lets a later frame start again.
 */
using LMP_MainMenu;
using System.Collections;
using UnityEngine;

namespace LMP_LicenseEmailUser
{
    public class LicenseEmailUser : MonoBehaviour
    {
        /// <summary>
        /// Id of the license being handled, copied from the shared itemID each frame.
        /// </summary>
        public int lID;
        public string ArrayLicense;
        public int emailcount;
        /// <summary>
        /// True while a fetch or send is under way; Update starts nothing while it is set.
        /// </summary>
        public bool gotAnID;

        private void Start()
        {
            gotAnID = false;
        }

        // Update is called once per frame
        void Update()
        {
            lID = LMP_Settings.Default_Settings.Instance.itemID;
            if (lID > 0 && !gotAnID)
            {
                gotAnID = true;
                StartCoroutine(GetUserLicenseInformation());
            }
        }

        IEnumerator GetUserLicenseInformation()
        {
            LMP_Settings.Default_Settings.Instance.LoadedProduct = 0;
            WWWForm form = new WWWForm();
            form.AddField("id", lID);
            form.AddField("option", "single");
            form.AddField("admin_api_key", LMP_Settings.Default_Settings.Instance.hiddenKey);
            using (var unityWebRequest = UnityEngine.Networking.UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "licenses.php", form))
            {
                yield return unityWebRequest.SendWebRequest();
                switch (unityWebRequest.result)
                {
                    case UnityEngine.Networking.UnityWebRequest.Result.ConnectionError:
                    case UnityEngine.Networking.UnityWebRequest.Result.DataProcessingError:
                        Debug.LogError(" Error: " + unityWebRequest.error);
                        break;
                    case UnityEngine.Networking.UnityWebRequest.Result.ProtocolError:
                        Debug.LogError(" HTTP Error: " + unityWebRequest.error);
                        break;
                    case UnityEngine.Networking.UnityWebRequest.Result.Success:
                        break;
                }
                // A failed request or an empty body counts as failure and lets a new fetch start
                // five seconds later.
                // Otherwise the text goes on to the email step.
                var TargetText = unityWebRequest.downloadHandler.text;
                if (unityWebRequest.result != UnityEngine.Networking.UnityWebRequest.Result.Success || TargetText == "")
                {
                    Debug.Log(unityWebRequest.error);
                    yield return new WaitForSeconds(5f);
                    gotAnID = false;
                }
                else
                {
                    ArrayLicense = TargetText;
                    Debug.Log(ArrayLicense);
                    StartCoroutine(EmailUserLicenseInformation());
                }
            }
        }

        IEnumerator EmailUserLicenseInformation()
        {
            // The reply must hold at least one record, and only records[0].id is used.
            LMP_variables.LicenseJson JsonObject = JsonUtility.FromJson<LMP_variables.LicenseJson>(ArrayLicense);

            LMP_Settings.Default_Settings.Instance.LoadedProduct = 0;
            WWWForm form = new WWWForm();
            form.AddField("lid", JsonObject.records[0].id);
            form.AddField("admin_api_key", LMP_Settings.Default_Settings.Instance.hiddenKey);
            Debug.Log(JsonObject.records[0].id);
            using (var unityWebRequest = UnityEngine.Networking.UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "senduserinformation.php", form))
            {
                yield return unityWebRequest.SendWebRequest();
                // Local state is cleared and gotAnID dropped as soon as the request returns, so
                // the next frame starts a new fetch if the shared itemID is still above zero.
                lID = 0;
                ArrayLicense = "";
                // The sent panel is shown first and is swapped for the failed one only when the
                // reply says so.
                MainMenu.Instance.SendingEmailSent.SetActive(true);
                MainMenu.Instance.SendingEmailFailed.SetActive(false);
                gotAnID = false;
                emailcount = emailcount + 1;
                switch (unityWebRequest.result)
                {
                    case UnityEngine.Networking.UnityWebRequest.Result.ConnectionError:
                    case UnityEngine.Networking.UnityWebRequest.Result.DataProcessingError:
                        break;
                    case UnityEngine.Networking.UnityWebRequest.Result.ProtocolError:
                        break;
                    case UnityEngine.Networking.UnityWebRequest.Result.Success:
                        break;
                }
                var TargetText = unityWebRequest.downloadHandler.text;
                Debug.Log(TargetText);
                // Only the exact text "EmailErrorMessage" counts as a failed mail; any other reply
                // text leads to GoHome.
                if (TargetText == "EmailErrorMessage")
                {
                    //we have an eamil error display email sent failed
                    lID = 0;
                    ArrayLicense = "";
                    MainMenu.Instance.SendingEmailFailed.SetActive(true);
                    MainMenu.Instance.SendingEmailSent.SetActive(false);
                }
                else
                {
                    MainMenu.Instance.GoHome();
                }
            }
        }
    }

}
