/*
 * Holds one user row's id and text fields; UserList fills them, and the row's buttons read userID.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;




namespace SelbeNex{
 public class userprefab : MonoBehaviour{

  public int userID;

  public Text userIDText;
  public Text userName;
  public Text userActive;

  public GameObject removeBtn;
  public GameObject editBtn;
  public GameObject licensesBtn;



 }

}
