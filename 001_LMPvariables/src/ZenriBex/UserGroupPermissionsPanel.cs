/*
 * Builds and saves a user group's permission toggles. Update waits for the shared
 * ArrayUsergroupPermissions string to be non-empty, then builds once while HasLoaded is false. It
 * clears old rows and adds one title row per permission group, each followed by one toggle row per
 * permission. savePermissions posts each toggle's state to usergroups.php as its own request; each
 * success waits four seconds, clears itemID and goes home.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

namespace ZenriBex{

 public class UserGroupPermissionsPanel : MonoBehaviour{


  public Text PageTitle;

  public GameObject PermisstionsTitlePrefab;
  public GameObject PermisstionsOptionPrefab;
  public Transform Spacer;
  public GameObject ButtonCodes;


  /// <summary>
  /// Toggle rows built in Update, in build order; savePermissions reads their id and toggle state.
  /// </summary>
  public List<GameObject> myoptions;

  /// <summary>
  /// Set to true after a build; while it is true, Update ignores the shared string.
  /// </summary>
  public bool HasLoaded;


  void Update(){
   //start checking for permissions to load
   if(LMP_Settings.Default_Settings.Instance.ArrayUsergroupPermissions.Length > 0 && !HasLoaded){
    LMP_variables.UsergrouppermissionsJson grouppermissions = JsonUtility.FromJson<LMP_variables.UsergrouppermissionsJson>(LMP_Settings.Default_Settings.Instance.ArrayUsergroupPermissions);

    // Objects tagged "PermissionItems" from an earlier build are destroyed before the new rows are
    // added.
    GameObject[] removeperms = GameObject.FindGameObjectsWithTag ("PermissionItems");
    foreach (GameObject item in removeperms)
    {
     Destroy (item);
    }

    // Only the first record is read, so the reply must contain at least one.
    PageTitle.text = "Edit (" + grouppermissions.records[0].role_name + ") Permissions";


    // Titles and options share one Spacer in build order. For example, two titles with 3 and 1
    // options give the sequence T, O, O, O, T, O.
    for (int i = 0; i < grouppermissions.records[0].permissiontitles.titles.Count; i++) {
     GameObject PermissionTitlespacer = (GameObject)Instantiate (PermisstionsTitlePrefab);
     PermissionTitlespacer.GetComponent <LMP_PermissionsTitlePrefab.PermissionsTitlePrefab> ().PermissionsTitle.text = grouppermissions.records[0].permissiontitles.titles[i].permission_title;
     PermissionTitlespacer.transform.SetParent (Spacer);

     for(int p = 0; p < grouppermissions.records[0].permissiontitles.titles[i].perams.perams.Count; p++){
      GameObject Permissionsspacer = (GameObject)Instantiate (PermisstionsOptionPrefab);
      LMP_PermisstionsOptionPrefab.PermisstionsOptionPrefab thepermission = Permissionsspacer.GetComponent <LMP_PermisstionsOptionPrefab.PermisstionsOptionPrefab> ();
      thepermission.id = grouppermissions.records[0].permissiontitles.titles[i].perams.perams[p].id;
      thepermission.PermissionsTitle.text = grouppermissions.records[0].permissiontitles.titles[i].perams.perams[p].perm_desc;
      thepermission.PermissionsDescription.text = grouppermissions.records[0].permissiontitles.titles[i].perams.perams[p].description;
      // Only 1 turns the toggle on; any other value leaves it off.
      if(grouppermissions.records[0].permissiontitles.titles[i].perams.perams[p].haspermissions == 1){
       thepermission.AvtiveDeactive.isOn = true;
      }else{
       thepermission.AvtiveDeactive.isOn = false;
      }
      Permissionsspacer.transform.SetParent (Spacer);
      // MainMenu.PermissionsList clears myoptions before each load, so only this build's toggles
      // get posted on save.
      myoptions.Add(Permissionsspacer);
     }


    }

    HasLoaded = true;
   }
  }


  public void savePermissions(){

   // All requests start at once and none waits for another, so with N rows GoHome can run up to N
   // times, once per successful reply.
   for(int t = 0; t < myoptions.Count; t++){
    int newActive = 0;
    int id = myoptions[t].GetComponent<LMP_PermisstionsOptionPrefab.PermisstionsOptionPrefab>().id;
    if(myoptions[t].GetComponent<LMP_PermisstionsOptionPrefab.PermisstionsOptionPrefab>().AvtiveDeactive.isOn){
     newActive = 1;
    }else{
     newActive = 0;
    }
    StartCoroutine(UpdatePermissions(id, newActive));
   }


  }

  /// <summary>
  /// Posts one permission's state. A failed request or a "servererror" reply is shown in the title,
  /// and the user stays on the panel.
  /// </summary>
  private IEnumerator UpdatePermissions(int id, int active){

   WWWForm form = new WWWForm();
   form.AddField("pid", id);
   form.AddField("haspermission", active);
   form.AddField("option", "savepermissions");
   form.AddField("admin_api_key", LMP_Settings.Default_Settings.Instance.hiddenKey);
   UnityWebRequest www = UnityWebRequest.Post(LMP_Settings.Default_Settings.Instance.SiteToPostURL + "usergroups.php", form);
   yield return www.SendWebRequest();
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
   // A "servererror" body counts as a failure even when the HTTP request succeeded.
   string jsonArrayStuff = www.downloadHandler.text;
   if(www.result != UnityWebRequest.Result.Success || jsonArrayStuff == "servererror"){
    PageTitle.text = "There was an error sending your request! \n Please check you have the PHP files setup correct.";
    yield break;
   }
   yield return new WaitForSeconds(4.0f);
   LMP_Settings.Default_Settings.Instance.itemID = 0;
   LMP_MainMenu.MainMenu.Instance.GoHome();
  }


 }

}
