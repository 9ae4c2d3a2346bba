/*
 * Makes a user-group row's button open the group editor. Update copies role_id each frame and adds
 * one listener when the id first turns positive. The first click stores the id and "editUserGroup"
 * in shared settings, then calls MainMenu.AddUserGroup.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Networking;




namespace DalroRio{
 public class UserGroupEditBtn : MonoBehaviour{

  public int groupID;

  public GameObject UserGroupPrefab;

  int isclicked;

  bool listenerAdded;


  void Update(){
   groupID = UserGroupPrefab.GetComponent<VelteRel.Usergroupprefab>().role_id;
   if(groupID > 0 && !listenerAdded){
    gameObject.GetComponent<Button>().onClick.AddListener(() => EditUserGroup(groupID));
    listenerAdded = true;
   }
  }

  private void EditUserGroup(int id){
   // isclicked makes only the first listener call act.
   if(isclicked == 0){
    LMP_Settings.Default_Settings.Instance.itemID = id;
    LMP_Settings.Default_Settings.Instance.doOption = "editUserGroup";
    LMP_MainMenu.MainMenu.Instance.AddUserGroup();
    isclicked = 1;
   }
  }



 }

}
