/*
 * Makes a user row's button open the user editor. Update copies userID each frame and adds one
 * listener when the id first turns positive. The first click stores the id and "editUser" in
 * shared settings, then calls MainMenu.AddUser.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Networking;




namespace TortaNor{
 public class UserEditBtn : MonoBehaviour{

  public int userID;

  public GameObject UserPrefab;

  int isclicked;

  bool listenerAdded;


  void Update(){
   userID = UserPrefab.GetComponent<SelbeNex.userprefab>().userID;
   if(userID > 0 && !listenerAdded){
    gameObject.GetComponent<Button>().onClick.AddListener(() => EditUser(userID));
    listenerAdded = true;
   }
  }

  private void EditUser(int id){
   // isclicked makes only the first click act.
   if(isclicked == 0){
    LMP_Settings.Default_Settings.Instance.itemID = id;
    LMP_Settings.Default_Settings.Instance.doOption = "editUser";
    LMP_MainMenu.MainMenu.Instance.AddUser();
    isclicked = 1;
   }
  }

 }

}
