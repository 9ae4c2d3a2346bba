/*
 * Makes a user-group row's button open the permissions list. Once the row's role_id is positive,
 * one listener is added, and its first click stores the id and option in shared settings.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Networking;




namespace CaldaLia{
 public class UserGrouppermissionsEditBtn : MonoBehaviour{

  public int groupID;

  public GameObject UserGroupPrefab;

  int isclicked;

  bool listenerAdded;


  void Update(){
   groupID = UserGroupPrefab.GetComponent<VelteRel.Usergroupprefab>().role_id;
   if(groupID > 0 && !listenerAdded){
    // The lambda reads the groupID field at click time, so it passes the latest role_id that
    // Update copied.
    gameObject.GetComponent<Button>().onClick.AddListener(() => EditUser(groupID));
    listenerAdded = true;
   }
  }

  private void EditUser(int id){
   // isclicked lets the button act only once.
   if(isclicked == 0){
    LMP_Settings.Default_Settings.Instance.itemID = id;
    LMP_Settings.Default_Settings.Instance.doOption = "editUserGroupPermissions";
    LMP_MainMenu.MainMenu.Instance.PermissionsList();
    isclicked = 1;
   }
  }

 }

}
