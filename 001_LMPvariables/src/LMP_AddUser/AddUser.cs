/*
 * Runs a form that adds a new user, or loads and edits an existing one, through form POSTs to
 * users.php. Each frame, Update reads the shared Default_Settings itemID and LoadedProduct values.
 * A positive itemID starts GetUser in edit mode, and otherwise the fields are cleared for adding.
 * In both cases LoadedProduct becomes 1, so the setup runs only once. After a successful save or
 * update, the coroutines show a message for four seconds, clear the form, zero itemID and go back
 * to the main menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using LMP_MainMenu;
using LMP_Settings;

namespace LMP_AddUser {
public class AddUser : MonoBehaviour
{
public InputField UserName;
public InputField EmailAddress;
public InputField Password;
public Toggle UserActive;
public GameObject SaveButton;
public GameObject UpdateButton;
/// <summary>
/// Holds 1 when the UserActive toggle is on and 0 when it is off; Update refreshes it every frame,
/// and it is posted as UserActive.
/// </summary>
[HideInInspector] public int Active;
public Text ServerMessage;
public Text PageTitle;
/// <summary>
/// Id of the user being edited, taken from itemID; 0 in add mode.
/// </summary>
[HideInInspector] public int uid;
[HideInInspector] public string[] UserArray;
// Start is called before the first frame update
void Start()
{
 SaveButton.SetActive(false);
 UpdateButton.SetActive(false);
 ServerMessage.text = "";
}

// Update is called once per frame
void Update()
{
    // A positive itemID means a user was picked for editing; zero or below means add mode.
    if(Default_Settings.Instance.itemID > 0)
        {
        if(Default_Settings.Instance.LoadedProduct == 0)
            {
            ServerMessage.text = "";
            UserName.GetComponent<InputField>().text = "";
            EmailAddress.GetComponent<InputField>().text = "";
            Password.GetComponent<InputField>().text = "";
            PageTitle.text = "Update User"; 
             uid = Default_Settings.Instance.itemID;
             Default_Settings.Instance.doOption = "editUser";
            // GetUser runs up to its first yield inside this call and sets LoadedProduct to 1
            // there, so this block does not repeat on the next frame while the request is pending.
            StartCoroutine(GetUser());
             UpdateButton.SetActive(true);
            SaveButton.SetActive(false);
            }
        }
        else
        {
            if(Default_Settings.Instance.LoadedProduct == 0)
            {
                 uid = 0;
                UserName.GetComponent<InputField>().text = "";
                EmailAddress.GetComponent<InputField>().text = "";
                Password.GetComponent<InputField>().text = "";
                PageTitle.text = "Add New User";    
                SaveButton.SetActive(true);
                UpdateButton.SetActive(false);
                Default_Settings.Instance.LoadedProduct = 1;
            }
        }


     if(UserActive.isOn == true)
     {
        Active = 1;
     }
     if(UserActive.isOn == false)
     {
        Active = 0;
     }
}

 IEnumerator GetUser()
    {
    Default_Settings.Instance.LoadedProduct = 1;
      WWWForm form = new WWWForm();
      form.AddField("id", uid);
      form.AddField("option","single");
      form.AddField("admin_api_key",Default_Settings.Instance.hiddenKey);
      // The script name is appended with no separator, so SiteToPostURL must end in a slash: a
      // base ending in LMP/ posts to LMP/users.php.
      UnityWebRequest www = UnityWebRequest.Post(Default_Settings.Instance.SiteToPostURL+"users.php",form);
    
      yield return www.SendWebRequest();
     
 switch (www.result)
        {
        case UnityWebRequest.Result.ConnectionError:
        case UnityWebRequest.Result.DataProcessingError:
        break;
        case UnityWebRequest.Result.ProtocolError:
        break;
        case UnityWebRequest.Result.Success:

        break;
        }
 
    string page = www.downloadHandler.text;

     // A body of exactly servererror counts as failure even when the HTTP request itself
     // succeeded.
     if(www.result != UnityWebRequest.Result.Success || page == "servererror")
    {
        ServerMessage.text = "There was an error sending your request! \n Please check you have the PHP files setup correct.";
    }
    else
    {
     // Only the first record is used, and JsonUtility leaves any key missing from the reply at its
     // default value.
     LMP_variables.userJson Pagload = JsonUtility.FromJson<LMP_variables.userJson>(page);
    UserName.GetComponent<InputField>().text = Pagload.records[0].username; 
    EmailAddress.GetComponent<InputField>().text = Pagload.records[0].email; 
    Password.GetComponent<InputField>().text = Pagload.records[0].password; 
    
    Active = Pagload.records[0].active;
      // Only 1 and 0 move the toggle; any other value leaves it as it was, and Update then
      // overwrites Active from the toggle on the next frame.
      if(Active == 1)
      {
        UserActive.isOn = true;
      }
      if(Active == 0)
      {
        UserActive.isOn = false;
      }
    
    Default_Settings.Instance.LoadedProduct = 1;
    }
  
 
    }


 
/// <summary>
/// Coroutines must be started by StartCoroutine on this MonoBehaviour, so these public methods wrap
/// them.
/// </summary>
public void DoUpdateUser()
{
  StartCoroutine (UpdateUser());
}

public void DoSaveUser()
{
  StartCoroutine(SaveUserInfo());
}


IEnumerator SaveUserInfo()
    {
      
      WWWForm form = new WWWForm();
      form.AddField("UserName", UserName.text);
      form.AddField("EmailAddress", EmailAddress.text);
      form.AddField("Password", Password.text);
      form.AddField("UserActive",Active);
       form.AddField("option","adduser");
        form.AddField("admin_api_key",Default_Settings.Instance.hiddenKey);
      UnityWebRequest www = UnityWebRequest.Post(Default_Settings.Instance.SiteToPostURL+"users.php",form);
    
      yield return www.SendWebRequest();
     
 
 switch (www.result)
        {
        case UnityWebRequest.Result.ConnectionError:
        case UnityWebRequest.Result.DataProcessingError:
        break;
        case UnityWebRequest.Result.ProtocolError:
        break;
        case UnityWebRequest.Result.Success:

        break;
        }


    if(www.result != UnityWebRequest.Result.Success || www.downloadHandler.text == "servererror")
    {
        ServerMessage.text = www.error ?? "There was an error sending your request! \n Please check you have the PHP files setup correct.";
        yield break;
    }
    ServerMessage.text ="User Saved complete!";
    yield return new WaitForSeconds(4);
    ServerMessage.text ="";
    UserName.GetComponent<InputField>().text = "";
    EmailAddress.GetComponent<InputField>().text = "";
    Password.GetComponent<InputField>().text = "";
    UserActive.isOn = true;
    // Clearing itemID makes the next setup take the add branch, once LoadedProduct is back at 0.
    Default_Settings.Instance.itemID = 0;
    MainMenu.Instance.GoHome();
    }


IEnumerator UpdateUser()
    {
      
      WWWForm form = new WWWForm();
      form.AddField("uid", uid);
      form.AddField("UserName", UserName.text);
      form.AddField("EmailAddress", EmailAddress.text);
      // The update request sends the password under UserPassword and adds uid, where the add
      // request uses Password and sends no id.
      form.AddField("UserPassword", Password.text);
      form.AddField("UserActive",Active);
  form.AddField("option","updateuser");
       form.AddField("admin_api_key",Default_Settings.Instance.hiddenKey);
      UnityWebRequest www = UnityWebRequest.Post(Default_Settings.Instance.SiteToPostURL+"users.php",form);
    
      yield return www.SendWebRequest();
     
 
 switch (www.result)
        {
        case UnityWebRequest.Result.ConnectionError:
        case UnityWebRequest.Result.DataProcessingError:
        break;
        case UnityWebRequest.Result.ProtocolError:
        break;
        case UnityWebRequest.Result.Success:

        break;
        }
    if(www.result != UnityWebRequest.Result.Success || www.downloadHandler.text == "servererror")
    {
        ServerMessage.text = www.error ?? "There was an error sending your request! \n Please check you have the PHP files setup correct.";
        yield break;
    }
    ServerMessage.text ="User Update complete!";
    yield return new WaitForSeconds(4);
    ServerMessage.text ="";
    UserName.GetComponent<InputField>().text = "";
    EmailAddress.GetComponent<InputField>().text = "";
    Password.GetComponent<InputField>().text = "";
    UserActive.isOn = true;
    Default_Settings.Instance.itemID = 0;
        MainMenu.Instance.GoHome();
     }




}
}
