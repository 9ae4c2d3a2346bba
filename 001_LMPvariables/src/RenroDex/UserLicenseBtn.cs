/*
 * Makes a user row's button open the licenses list. Once the row's userID is positive, Update adds
 * one listener. The first click stores the id and "userLicense" in shared settings and calls
 * MainMenu.LicensesList.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Networking;




namespace RenroDex{
 public class UserLicenseBtn : MonoBehaviour{

  public int userID;
  public int isclicked;
  bool listenerAdded;

  public GameObject UserPrefab;


  void Update(){
   userID = UserPrefab.GetComponent<SelbeNex.userprefab>().userID;
   if(userID > 0 && !listenerAdded){
    gameObject.GetComponent<Button>().onClick.AddListener(() => LicenseUser(userID));
    listenerAdded = true;
   }
  }

  private void LicenseUser(int id){
   // isclicked makes only the first click act.
   if(isclicked == 0){
    LMP_Settings.Default_Settings.Instance.itemID = id;
    LMP_Settings.Default_Settings.Instance.doOption = "userLicense";
    LMP_MainMenu.MainMenu.Instance.LicensesList();
    isclicked = 1;
   }
  }

 }

}
