/*
 * Holds one user-group row's role_id and UI references; the group's remove, edit and permissions
 * buttons read role_id each frame.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;




namespace VelteRel{
 public class Usergroupprefab : MonoBehaviour{

  public int role_id;

  public Text roleidtext;
  public Text role_name;

  public GameObject removeBtn;
  public GameObject editBtn;
  public GameObject permissionsBtn;
  public GameObject MenuOptions;



 }

}
