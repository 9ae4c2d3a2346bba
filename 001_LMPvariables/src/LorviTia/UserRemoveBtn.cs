using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Networking;




namespace LorviTia{
 /// <summary>
 /// Remove button on a user row; it reads the user ID from the row it belongs to.
 /// </summary>
 public class UserRemoveBtn : MonoBehaviour{

  public int userID;
  int isclicked;
  bool listenerAdded;

  public GameObject UserPrefab;


  void Update(){
   userID = UserPrefab.GetComponent<SelbeNex.userprefab>().userID;
   // The listener is added once, when the ID first becomes positive; it reads the current ID on click.
   if(userID > 0 && !listenerAdded){
    gameObject.GetComponent<Button>().onClick.AddListener(() => RemoveUser(userID));
    listenerAdded = true;
   }
  }

  private void RemoveUser(int id){
   // isclicked blocks every call after the first, so the button acts only once per instance.
   if(isclicked == 0){
    LMP_Settings.Default_Settings.Instance.itemID = id;
    LMP_Settings.Default_Settings.Instance.doOption = "userRemove";
    LMP_MainMenu.MainMenu.Instance.RemoveUserItem(LMP_Settings.Default_Settings.Instance.itemID);
    isclicked = 1;
   }
  }



 }

}
