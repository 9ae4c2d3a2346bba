using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Networking;




namespace RenroDex{
 /// <summary>
 /// Licences button on a user row; it stores the user ID and opens the licence list.
 /// </summary>
 public class UserLicenseBtn : MonoBehaviour{

  public int userID;
  public int isclicked;

  public GameObject UserPrefab;


  void Update(){
   userID = UserPrefab.GetComponent<SelbeNex.userprefab>().userID;
   if(userID > 0){
    gameObject.GetComponent<Button>().onClick.AddListener(() => LicenseUser(userID));
   }
  }

  private void LicenseUser(int id){
   // isclicked stops repeated calls from the listeners added every frame.
   if(isclicked == 0){
    LMP_Settings.Default_Settings.Instance.itemID = id;
    LMP_Settings.Default_Settings.Instance.doOption = "userLicense";
    LMP_MainMenu.MainMenu.Instance.LicensesList();
    isclicked = 1;
   }
  }

 }

}
