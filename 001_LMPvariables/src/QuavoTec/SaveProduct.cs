/*
 * Drives an add/edit product form. Update picks the mode from the shared itemID, acting only while
 * the shared LoadedProduct is 0: a positive id fetches that product through GetProduct and shows
 * the update button, while zero clears the form and shows the save button. Each frame, Active,
 * isSub and SubT are copied from the toggles and dropdown, and SaveProductInfo and UpdateProduct
 * post those fields to products.php. After a successful post the form waits four seconds, clears
 * itself, sets itemID to 0 and returns to MainMenu's home.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Windows;


namespace QuavoTec{
 public class SaveProduct : MonoBehaviour{

  public GameObject SaveButton;
  public GameObject UpdateButton;

  public InputField ProdName;
  public InputField ProdDescription;
  public Toggle ProdActive;
  public Toggle ProdIsSubscription;
  public Dropdown subType;
  public InputField ProdPrice;
  public InputField ProdDiscount;


  /// <summary>
  /// 1/0 copies of the two toggles, plus the dropdown index, refreshed every frame in Update and
  /// sent as form fields.
  /// </summary>
  [HideInInspector]public int Active;
  [HideInInspector]public int isSub;
  [HideInInspector]public int SubT;


  public Text ServerMessage;
  public Text PageTitle;


  /// <summary>
  /// The product id being edited, 0 in add mode; it is sent as "id" on fetch and "pid" on update.
  /// </summary>
  [HideInInspector]public int Pid;
  [HideInInspector]public string ArrayProduct;



  [HideInInspector]public int LoadedProduct;

  /// <summary>
  /// Both buttons start hidden; Update shows the one that matches the mode.
  /// </summary>
  void Start(){
   SaveButton.SetActive(false);
   UpdateButton.SetActive(false);
   ServerMessage.text = "";
  }

  void Update()
  {

   // In edit mode, LoadedProduct 0 starts a fetch; GetProduct sets it to 3 at once and to 1 when
   // done, which stops further fetches.
   if(LMP_Settings.Default_Settings.Instance.itemID > 0){
    if(LMP_Settings.Default_Settings.Instance.LoadedProduct == 0){
     ServerMessage.text = "";
     ProdName.GetComponent<InputField>().text = "";
     ProdDescription.GetComponent<InputField>().text = "";
     PageTitle.text = "Update Product";
     Pid = LMP_Settings.Default_Settings.Instance.itemID;
     LMP_Settings.Default_Settings.Instance.doOption = "editProduct";
     // GetProduct sets LoadedProduct to 3 at once, so Update starts only one GetProduct per
     // load.
     StartCoroutine(GetProduct());
     UpdateButton.SetActive(true);
     SaveButton.SetActive(false);
    }
   }else{
    // Add mode sets LoadedProduct to 1 at once, so the form is cleared only on the first frame.
    if(LMP_Settings.Default_Settings.Instance.LoadedProduct == 0){
     Pid = 0;
     ServerMessage.text = "";
     ProdName.GetComponent<InputField>().text = "";
     ProdDescription.GetComponent<InputField>().text = "";
     PageTitle.text = "Add New Product";
     SaveButton.SetActive(true);
     UpdateButton.SetActive(false);
     LMP_Settings.Default_Settings.Instance.LoadedProduct = 1;
    }
   }

   //updating with any product chages
   if(ProdActive.isOn){
    Active = 1;
   }else if(!ProdActive.isOn){
    Active = 0;
   }

   if(ProdIsSubscription.isOn){
    isSub = 1;
    subType.gameObject.SetActive(true);
   }else if(!ProdIsSubscription.isOn){
    isSub = 0;
    subType.gameObject.SetActive(false);
   }
   // The dropdown's index, not its label, is stored and posted.
   SubT = subType.value;



  }


  /// <summary>
  /// Button entry point; the coroutine posts Pid with the current form values.
  /// </summary>
  public void DoUpdateProduct(){
   StartCoroutine(UpdateProduct());
  }

  public void DoSaveProduct(){
   StartCoroutine(SaveProductInfo());
  }



  private IEnumerator GetProduct(){
   LMP_Settings.Default_Settings.Instance.LoadedProduct = 3;
   WWWForm form = new WWWForm();
   form.AddField("id", Pid);
   form.AddField("option", "single");
   form.AddField("admin_api_key", LMP_Settings.Default_Settings.Instance.hiddenKey);
   UnityWebRequest www = UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "products.php", form);
   // ArrayProduct and Active are reset before the request is sent, so a failed fetch leaves them
   // empty and 0.
   ArrayProduct = "";
   Active = 0;
   yield return www.SendWebRequest();
   // Each case does nothing; the result is tested again below.
   switch (www.result) {
   case UnityWebRequest.Result.ConnectionError:
    break;
   case UnityWebRequest.Result.DataProcessingError:
    break;
   case UnityWebRequest.Result.ProtocolError:
    break;
   case UnityWebRequest.Result.Success:
    break;
   }
   // Only a successful reply reaches FromJson and records[0]; a failed one is not parsed.
   if(www.result == UnityWebRequest.Result.Success && LMP_Settings.Default_Settings.Instance.LoadedProduct == 3) {
    string jsonArrayStuff = www.downloadHandler.text;
    ArrayProduct = jsonArrayStuff;
    // The reply must hold at least one record; only records[0] is read.
    LMP_variables.ProductJson productInfo = JsonUtility.FromJson<LMP_variables.ProductJson>(ArrayProduct);
    ProdName.GetComponent<InputField>().text = productInfo.records[0].product;
    ProdDescription.GetComponent<InputField>().text = productInfo.records[0].description;
    ProdPrice.GetComponent<InputField>().text = productInfo.records[0].price.ToString();
    ProdDiscount.GetComponent<InputField>().text = productInfo.records[0].discount.ToString();
    Active = productInfo.records[0].active;

    isSub = productInfo.records[0].isSub;
    SubT = productInfo.records[0].SubT;

    // Values other than 0 and 1 leave the toggle as it was.
    if(Active == 1){
     ProdActive.isOn = true;
    }else if(Active == 0){
     ProdActive.isOn = false;
    }


    if(isSub == 1){
     ProdIsSubscription.isOn = true;
     subType.gameObject.SetActive(true);
    }else if(isSub == 0){
     ProdIsSubscription.isOn = false;
     subType.gameObject.SetActive(false);
    }
    // SubT is used as the dropdown's option index.
    subType.value = SubT;
    // Marks the load done. A failed request leaves LoadedProduct at 3, so Update does not retry.
    LMP_Settings.Default_Settings.Instance.LoadedProduct = 1;
   }
  }


  private IEnumerator SaveProductInfo(){

   WWWForm form = new WWWForm();
   form.AddField("prodname", ProdName.GetComponent<InputField>().text);
   form.AddField("proddescription", ProdDescription.GetComponent<InputField>().text);
   form.AddField("prodactive", Active);

   form.AddField("prodisSub", isSub);
   form.AddField("prodSubT", SubT);

   // Price and discount go as raw field text, while Active, isSub and SubT go as the numbers from
   // the last Update.
   form.AddField("prodPrice", ProdPrice.GetComponent<InputField>().text);
   form.AddField("prodDiscount", ProdDiscount.GetComponent<InputField>().text);


   form.AddField("option", "saveproduct");
   form.AddField("admin_api_key", LMP_Settings.Default_Settings.Instance.hiddenKey);
   UnityWebRequest www = UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "products.php", form);
   yield return www.SendWebRequest();
   bool hasError = false;
   switch (www.result) {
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
    break;
   }
   // On failure the error text stays on screen and the form is not cleared.
   if(hasError) {
    ServerMessage.text = www.error;
    Debug.Log(www.error);
   }
   else{
    string jsonArrayStuff = www.downloadHandler.text;
    ServerMessage.text = "Product Saved complete!";
    // After the four-second message the fields get default values and itemID goes to 0, so Update
    // takes the add branch the next time LoadedProduct is 0.
    yield return new WaitForSeconds(4.0f);
    ServerMessage.text = "";

    ProdName.GetComponent<InputField>().text = "";
    ProdDescription.GetComponent<InputField>().text = "";
    ProdPrice.GetComponent<InputField>().text = "1.99";
    ProdDiscount.GetComponent<InputField>().text = "0.00";
    ProdActive.isOn = true;
    LMP_Settings.Default_Settings.Instance.itemID = 0;

    LMP_MainMenu.MainMenu.Instance.GoHome();
   }
  }

  /// <summary>
  /// Leaves without posting: clears itemID and the form fields, then goes home.
  /// </summary>
  public void Returnhome(){
   LMP_Settings.Default_Settings.Instance.itemID = 0;
   ServerMessage.text = "";
   ProdName.GetComponent<InputField>().text = "";
   ProdDescription.GetComponent<InputField>().text = "";
   ProdPrice.GetComponent<InputField>().text = "1.99";
   ProdDiscount.GetComponent<InputField>().text = "0.00";
   LMP_MainMenu.MainMenu.Instance.GoHome();
  }

  /// <summary>
  /// Same as SaveProductInfo, but adds "pid" and the option "updateproduct", so the server edits
  /// the product that Pid names.
  /// </summary>
  private IEnumerator UpdateProduct(){
   WWWForm form = new WWWForm();
   form.AddField("pid", Pid);
   form.AddField("prodname", ProdName.GetComponent<InputField>().text);
   form.AddField("proddescription", ProdDescription.GetComponent<InputField>().text);
   form.AddField("prodactive", Active);

   form.AddField("prodisSub", isSub);
   form.AddField("prodSubT", SubT);

   form.AddField("prodPrice", ProdPrice.GetComponent<InputField>().text);
   form.AddField("prodDiscount", ProdDiscount.GetComponent<InputField>().text);

   form.AddField("option", "updateproduct");
   form.AddField("admin_api_key", LMP_Settings.Default_Settings.Instance.hiddenKey);
   UnityWebRequest www = UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "products.php", form);
   yield return www.SendWebRequest();
   bool hasError = false;
   switch (www.result) {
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
   if(hasError) {
    ServerMessage.text = www.error;
   }
   else{
    string jsonArrayStuff = www.downloadHandler.text;
    ServerMessage.text = "Product Update complete!";
    yield return new WaitForSeconds(4.0f);
    ServerMessage.text = "";

    ProdName.GetComponent<InputField>().text = "";
    ProdDescription.GetComponent<InputField>().text = "";
    // Unlike the save path, the price and discount fields are left as they are; Pid is also reset
    // to 0.
    ProdActive.isOn = true;
    LMP_Settings.Default_Settings.Instance.itemID = 0;
    Pid = 0;

    LMP_MainMenu.MainMenu.Instance.GoHome();
   }
  }





 }

}
