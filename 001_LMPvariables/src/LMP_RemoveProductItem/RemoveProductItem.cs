/*
 * Drives the remove-product screen. Update copies the shared itemID; while LoadedProduct is 0 and
 * the id is positive, it starts GetProduct. GetProduct clears the stored reply and the message,
 * posts option single to products.php and shows the first record's product name.
 * doRemoveProductItem starts RemoveTheProduct, which posts option remove with the id under prodid.
 * RemoveTheProduct then returns home whether or not the removal succeeded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LMP_RemoveProductItem
{
    public class RemoveProductItem : MonoBehaviour
    {
        [HideInInspector]
        public int pID;

        [HideInInspector]
        public string ArrayProduct;

        public UnityEngine.UI.Text ProductTitle;
        public UnityEngine.UI.Text ServerMessage;

        [HideInInspector]
        public int Loaded;


        // Update is called once per frame
        void Update()
        {
            pID = LMP_Settings.Default_Settings.Instance.itemID;
            if (LMP_Settings.Default_Settings.Instance.LoadedProduct == 0 && pID > 0)
            {
                StartCoroutine(GetProduct());
            }
            
        }


        IEnumerator GetProduct()
        {
            // The flag is set to 1 at once, so Update starts no more requests during the wait or
            // after a failure.
            LMP_Settings.Default_Settings.Instance.LoadedProduct = 1;
            WWWForm form = new WWWForm();
            form.AddField("id", pID);
            form.AddField("option", "single");
            form.AddField("admin_api_key", LMP_Settings.Default_Settings.Instance.hiddenKey);
            var www = UnityEngine.Networking.UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "products.php", form);
            // ProductTitle is not cleared here, so after a failed load it keeps whatever text it
            // had before.
            ArrayProduct = "";
            ServerMessage.text = "";

            yield return www.SendWebRequest();
          

            // Connection, data-processing and HTTP errors all skip parsing and leave the flag at
            // 1, so Update does not retry.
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
                ArrayProduct = jsonString;
                // Parsing is skipped for an empty body. A non-empty body must hold at least one
                // record, since records[0] is read.
                if (ArrayProduct != "")
                {


                    LMP_variables.ProductJson productInfo = JsonUtility.FromJson<LMP_variables.ProductJson>(ArrayProduct);
                    ProductTitle.text = productInfo.records[0].product;
                }
                // The flag stays 1 after success too, so the load runs once while itemID stays
                // positive.
                LMP_Settings.Default_Settings.Instance.LoadedProduct = 1;
            }
        }

        public void doRemoveProductItem()
        {
            // Public entry point for the remove action; the request uses the pID current when it
            // starts.
            StartCoroutine(RemoveTheProduct());

        }

        IEnumerator RemoveTheProduct()
        {
            WWWForm form = new WWWForm();
            // The removal sends the id under prodid, while the load sends it under id.
            form.AddField("prodid", pID);
            form.AddField("option", "remove");
            form.AddField("admin_api_key", LMP_Settings.Default_Settings.Instance.hiddenKey);
            var www = UnityEngine.Networking.UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "products.php", form);
            yield return www.SendWebRequest();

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
                    break;
            }

            // On failure the error is shown and GoHome follows with no wait. On success the text
            // is shown for four seconds first.
            if (isError)
            {
                ServerMessage.text = www.error;
                Debug.Log(www.error);
            }else{
                ServerMessage.text = "Product Removed complete!";
                yield return new WaitForSeconds(4);
            }
            // Both paths reach this call, so the screen leaves after every removal attempt that
            // completes.
            LMP_MainMenu.MainMenu.Instance.GoHome();
        }
    }
}
