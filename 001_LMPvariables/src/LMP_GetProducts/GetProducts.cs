/*
 * Generates batches of license keys for a chosen product and posts each one to the site's
 * licenses.php. Update polls the shared LoadedProducts flag; at 1 it rebuilds the product dropdown
 * from the stored product JSON and sets the flag to 2. DoSaveLicenses resets the counters and
 * starts DoMakeLicenses, which makes one key every half second through generate_license. Each key
 * starts its own UpdateLicenses post, so several replies can be pending at once. These coroutines
 * share licensecount, errors and productID, and the reply that finds the full count reached ends
 * the batch and goes home.
 */
using LMP_MainMenu;
using LMP_variables;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;

namespace LMP_GetProducts
{
    public class GetProducts : MonoBehaviour
    {
        public int productID;
        public InputField numberLicense;
        public InputField numberSegments;
        public InputField numberSegChars;
        /// <summary>
        /// Product id of the option last chosen, as text.
        /// </summary>
        string realValue;

        /// <summary>
        /// Keys generated in the current batch; it is raised before each key's request goes out,
        /// not when its reply arrives.
        /// </summary>
        [HideInInspector]
        public int licensecount;
        [HideInInspector]
        public int numbc;
        [HideInInspector]
        public int numbs;
        public Dropdown userDropdown;
        public Text ServerMessage;

        /// <summary>
        /// Set to 1 by any failed post in the batch; while it is 1, the progress line shows the
        /// server error message.
        /// </summary>
        int errors;

        /// <summary>
        /// One shared cryptographic generator serves every key character.
        /// </summary>
        static readonly RandomNumberGenerator secureRandom = RandomNumberGenerator.Create();

        private void Start()
        {
            errors = 0;
        }

        // Update is called once per frame
        void Update()
        {
            // The flag limits the rebuild to a frame where it reads 1.
            if (LMP_Settings.Default_Settings.Instance.LoadedProducts == 1)
            {
                ServerMessage.text = "";
                // A new product list resets the batch size to 10 and clears the message and the
                // error flag.
                numberLicense.GetComponent<InputField>().text = "10";
                errors = 0;
                productID = 0; // the rebuilt dropdown shows "Select Product"
                dictionary.Clear();
                ProductJson JsonObject = JsonUtility.FromJson<ProductJson>(LMP_Settings.Default_Settings.Instance.ArrayProducts);
                dictionary.Add("Select Product", "0");
                for (int i = 0; i < JsonObject.records.Count; i++)
                {
                    // A repeated product name gets its id appended, so every product keeps its own entry.
                    string key = JsonObject.records[i].product ?? "";
                    // With two products named "Basic" with ids 4 and 7, the second is listed as
                    // "Basic (7)".
                    if (dictionary.ContainsKey(key)) key += " (" + JsonObject.records[i].id + ")";
                    dictionary.Add(key, JsonObject.records[i].id.ToString() ?? "");
                }
                if (userDropdown != null)
                {
                    userDropdown.ClearOptions();
                    userDropdown.AddOptions(dictionary.Keys.ToList());
                    userDropdown.onValueChanged.AddListener(DropdownValueChanged);
                }
                LMP_Settings.Default_Settings.Instance.LoadedProducts = 2;
            }
        }

        void DropdownValueChanged(int newPosition)
        {
            realValue = dictionary.Values.ElementAt(newPosition);
            // int.Parse turns the stored id back into a number; the "Select Product" placeholder
            // gives 0.
            productID = int.Parse(realValue);
        }

        /// <summary>
        /// Shows the key pattern for the current inputs in the message line. Three segments of four
        /// characters give "XXXX-XXXX-XXXX": each segment adds its X's and a hyphen, and the last
        /// hyphen is cut off. A segment count of 0 or below leaves the line empty, and text that is
        /// not an integer makes int.Parse throw.
        /// </summary>
        public void updateoninputchange()
        {
            string numbers = "";
            if (int.Parse(numberSegChars.GetComponent<InputField>().text) > 0)
            {
                for (int i = 0; i < int.Parse(numberSegChars.GetComponent<InputField>().text); i++)
                {
                    numbers = numbers + "X";
                }
            }

            numbers = "";
            if (int.Parse(numberSegments.GetComponent<InputField>().text) > 0)
            {
                for (int i = 0; i < int.Parse(numberSegments.GetComponent<InputField>().text); i++)
                {
                    for (int j = 0; j < int.Parse(numberSegChars.GetComponent<InputField>().text); j++)
                    {
                        numbers = numbers + "X";
                    }
                    numbers = numbers + "-";
                }
                numbers = numbers.Substring(0, numbers.Length - 1);
            }
            ServerMessage.text = numbers;
        }

        /// <summary>
        /// Unity's integer Random.Range excludes its upper bound, so both counts fall between 3 and
        /// 7.
        /// </summary>
        public void AutoLicense()
        {
            numberSegments.GetComponent<InputField>().text = Random.Range(3, 8).ToString();
            numberSegChars.GetComponent<InputField>().text = Random.Range(3, 8).ToString();
            updateoninputchange();
        }

        public void DoSaveLicenses()
        {
            licensecount = errors = 0; // a batch counts its own keys, also after one the site refused
            StartCoroutine(DoMakeLicenses());
        }

        IEnumerator DoMakeLicenses()
        {
            // The batch size is read from the field again on each pass, so editing it during a
            // batch changes where the loop stops.
            for (int ImportArraycount = 0; ImportArraycount < int.Parse(numberLicense.GetComponent<InputField>().text); ImportArraycount++)
            {
                // Building the key is synchronous; only the post it starts runs in the background.
                generate_license(int.Parse(numberSegments.GetComponent<InputField>().text), int.Parse(numberSegChars.GetComponent<InputField>().text));
                if (errors == 1)
                {
                    ServerMessage.text = "Server error check server logs!";
                }
                else
                {
                    ServerMessage.text = "Licenses Added (" + licensecount + " Of " + int.Parse(numberLicense.GetComponent<InputField>().text) + ")";
                }
                // The half-second pause spaces out the posts and lets the progress line update.
                yield return new WaitForSeconds(.5f);
            }
        }

        Dictionary<string, string> dictionary = new Dictionary<string, string>();

        /// <summary>
        /// Returns a uniform index in [0, max); max must be above zero because it is a divisor.
        /// Draws at or above limit, the largest multiple of max not above uint.MaxValue, are drawn
        /// again so that each remainder is equally likely. For max 32, limit is 4294967295 - 31 =
        /// 4294967264, so the top 32 values are redrawn.
        /// </summary>
        static int SecureRandomIndex(int max)
        {
            byte[] bytes = new byte[4];
            uint limit = uint.MaxValue - (uint.MaxValue % (uint)max);
            uint value;
            do
            {
                secureRandom.GetBytes(bytes);
                value = System.BitConverter.ToUInt32(bytes, 0);
            } while (value >= limit);
            return (int)(value % (uint)max);
        }

        /// <summary>
        /// Builds a key of Segments groups of Chars characters joined by hyphens, so 2 and 3 give a
        /// shape like "K7P-2QX"; 0 segments give an empty key. Each key is posted right away.
        /// </summary>
        public void generate_license(int Segments, int Chars)
        {
            int numSections = Segments;
            int sectionLength = Chars;
            string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            string license = "";

            //first build the license section. Depending on how many chars...
            for (int i = 0; i < numSections; i++)
            {
                string theSeg = "";
                for (int j = 0; j < sectionLength; j++)
                {
                    theSeg += chars[SecureRandomIndex(chars.Length)];
                }

                license += theSeg;

                //add hyphen divider between sections
                if (i < numSections - 1)
                {
                    license += "-";
                }
            }

            licensecount = licensecount + 1;
            StartCoroutine(UpdateLicenses(license));
        }

        IEnumerator UpdateLicenses(string license)
        {
            WWWForm form = new WWWForm();
            form.AddField("productID", productID);
            form.AddField("licensekey", license);
            form.AddField("option", "addlicensekey");
            form.AddField("admin_api_key", LMP_Settings.Default_Settings.Instance.hiddenKey);
            using (var unityWebRequest = UnityEngine.Networking.UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "licenses.php", form))
            {
                yield return unityWebRequest.SendWebRequest();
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
                // A failed request or the exact text "servererror" counts as failure; only a
                // successful reply counts the key as added.
                if (unityWebRequest.result == UnityEngine.Networking.UnityWebRequest.Result.Success && TargetText != "servererror")
                {
                    // The batch ends on a successful reply that finds licensecount equal to the
                    // batch size. The fields are then reset, and the menu goes home after four
                    // seconds.
                    if (licensecount == int.Parse(numberLicense.GetComponent<InputField>().text))
                    {
                        ServerMessage.text = "Licenses Added complete!";
                        yield return new WaitForSeconds(4f);
                        ServerMessage.text = "";
                        licensecount = 0;
                        numberLicense.GetComponent<InputField>().text = "";
                        numberSegments.GetComponent<InputField>().text = "0";
                        numberSegChars.GetComponent<InputField>().text = "0";
                        MainMenu.Instance.GoHome();
                    }
                }
                else
                {
                    // A failed or refused post raises the error flag, which DoMakeLicenses shows
                    // on its next pass.
                    errors = 1;
                }
            }
        }
    }
}
