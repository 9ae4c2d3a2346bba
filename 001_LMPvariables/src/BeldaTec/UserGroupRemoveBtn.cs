/*
 * Makes a user-group row's button remove that group, once. Update copies role_id from the row each
 * frame and adds one listener when the id first turns positive. The first click stores the id and
 * "userRemove" in shared settings, then asks MainMenu to remove the group item.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Networking;




namespace BeldaTec{
 public class UserGroupRemoveBtn : MonoBehaviour{

  public int groupID;
  int isclicked;
  bool listenerAdded;

  public GameObject UserGroupPrefab;


  void Update(){
   groupID = UserGroupPrefab.GetComponent<VelteRel.Usergroupprefab>().role_id;
   if(groupID > 0 && !listenerAdded){
    gameObject.GetComponent<Button>().onClick.AddListener(() => RemoveUser(groupID));
    listenerAdded = true;
   }
  }

  private void RemoveUser(int id){
   if(isclicked == 0){
    LMP_Settings.Default_Settings.Instance.itemID = id;
    LMP_Settings.Default_Settings.Instance.doOption = "userRemove";
    LMP_MainMenu.MainMenu.Instance.RemoveUserGroupItem(LMP_Settings.Default_Settings.Instance.itemID);
    isclicked = 1;
   }
  }



 }

}
