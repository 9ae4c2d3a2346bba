// The `licence` scene (Unity's "LicenseValidation"): the licence gate (ElraNex/UserLicenseCheck on `License_Checker`),
// asking the site's stand-in, which refuses every licence, so the player scene that the gate would load ("IVE_PLAYER_2")
// is never reached.
using System;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UIElements;

namespace IveStart
{
    public static partial class Scenes
    {
        private static void Licence()
        {
            Site?.Dispose();
            Site = LmpSite.Site.Start(0, Path.Combine(Stage.WorkDir, "outbox"), Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant());

            GameObject camera = Go("Main Camera", null, "MainCamera");
            camera.AddComponent<Camera>();
            GameObject go = Go("License_Checker");
            var check = go.AddComponent<ElraNex.UserLicenseCheck>();
            check.SiteToPostURL = Site.BaseUrl;
            check.hiddenKey = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            check.productID = 1;
            check.LoadScene = true;
            check.LoadSceneName = "";
            check.debugText = new string[0];
            check.LicenseKey = "";
            Set(check, "MainCamera", camera);
            var panel = ScriptableObject.CreateInstance<PanelSettings>();
            check.FormDocument = Document(Go("FormDocument", go.transform), "UI/LicenseForm", panel);
            check.ErrorDocument = Document(Go("ErrorDocument", go.transform), "UI/LicenseError", panel);
        }
    }
}
