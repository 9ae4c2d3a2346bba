/*
 * Shows one page of users and the page-number buttons. Update watches the shared page number and
 * asks MainMenu to reload users when it changes. When the shared LoadedUsers flag reads 1, Update
 * rebuilds the rows from the shared JSON string, sets the flag to 2 and refreshes the page
 * buttons. PerPageBtns posts the current page to users.php and builds one button per returned page
 * number.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Windows;


namespace FenneVik{

 public class UserList : MonoBehaviour
 {

  /// <summary>
  /// The last page number this list acted on, compared each frame with the shared UsersListPageOn.
  /// </summary>
  [HideInInspector]public int page;
  public GameObject UserListItemPrefab;
  public GameObject PageButton;
  public Transform Spacer;
  public Transform PageSpacerObj;
  public GameObject ButtonCodes;

  [HideInInspector]public string PerpageItemsArray;
  [HideInInspector]public string[] Perpageids;



  /// <summary>
  /// Start runs before the first Update, so this first request is sent before page is synced to the
  /// shared page number.
  /// </summary>
  void Start()
  {
   StartCoroutine(PerPageBtns());
  }

  // Update is called once per frame
  void Update()
  {
   // Together the two tests mean "not equal". Because page is synced right after, each change of
   // the shared page triggers one reload.
   if(LMP_Settings.Default_Settings.Instance.UsersListPageOn < page || LMP_Settings.Default_Settings.Instance.UsersListPageOn > page)
   {
    ButtonCodes.GetComponent<LMP_MainMenu.MainMenu>().reloadusers();
   }
   page = LMP_Settings.Default_Settings.Instance.UsersListPageOn;

   // 1 means new user JSON is waiting; setting it to 2 below stops the rows from being rebuilt
   // every frame.
   if(LMP_Settings.Default_Settings.Instance.LoadedUsers == 1)
   {
    //clear all items from user spacer
    GameObject[] removeall = GameObject.FindGameObjectsWithTag ("UserListItem");
    LMP_variables.userJson listUsers = JsonUtility.FromJson<LMP_variables.userJson>(LMP_Settings.Default_Settings.Instance.ArrayUsers);
    foreach (GameObject item in removeall)
    {
     Destroy (item);
    }

    for (int i = 0; i < listUsers.records.Count; i++) {
     GameObject UserListItem = (GameObject)Instantiate (UserListItemPrefab);
     SelbeNex.userprefab userprefab = UserListItem.GetComponent <SelbeNex.userprefab> ();
     userprefab.userID = listUsers.records [i].id;
     userprefab.userIDText.text = listUsers.records [i].id.ToString ();
     userprefab.userName.text = listUsers.records [i].username;
     // Only 0 and 1 set the status text; any other value keeps the prefab's own text.
     if(listUsers.records[i].active == 0){
      userprefab.userActive.text = "In-Active";
     }
     if(listUsers.records[i].active == 1){
      userprefab.userActive.text = "Active";
     }
     UserListItem.transform.SetParent (Spacer);
    }
    LMP_Settings.Default_Settings.Instance.LoadedUsers = 2;
    // The page buttons are rebuilt after every user load, not only at start.
    StartCoroutine(PerPageBtns());

   }
  }

  private IEnumerator PerPageBtns(){
   WWWForm form = new WWWForm();
   form.AddField("pageno", page);
   form.AddField("option", "perpage");
   form.AddField("admin_api_key", LMP_Settings.Default_Settings.Instance.hiddenKey);
   UnityWebRequest www = UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "users.php", form);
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
   // On failure the old page buttons stay, because they are removed only in the success branch.
   if(hasError) {
    Debug.Log(www.error);
   }
   else{
    //clear all items from perpage spacer
    GameObject[] removebtn = GameObject.FindGameObjectsWithTag ("PerPageBtn");
    foreach (GameObject item in removebtn)
    {
     Destroy (item);
    }

    string jsonArrayStuff = www.downloadHandler.text;
    LMP_variables.PerPageJson itemsperpage = JsonUtility.FromJson<LMP_variables.PerPageJson>(jsonArrayStuff);
    if(jsonArrayStuff != ""){
     // Each record yields one button. For example, page numbers 1 and 2 give two buttons and
     // append "1;2;" to PerpageItemsArray.
     for (int i = 0; i < itemsperpage.records.Count; i++) {
      GameObject pagebtn = (GameObject)Instantiate (PageButton);
      PerpageItemsArray += itemsperpage.records[i].pagenum.ToString() + ";";
      LMP_itemsPerPageUI.itemsPerPageUI pagebtnitem = pagebtn.GetComponent <LMP_itemsPerPageUI.itemsPerPageUI> ();
      pagebtnitem.PageNum = itemsperpage.records[i].pagenum;
      pagebtnitem.PageText.text = itemsperpage.records[i].pagenum.ToString ();
      pagebtnitem.PageOption = "User";
      pagebtn.transform.SetParent (PageSpacerObj);
     }

    }
   }

  }


 }

}
