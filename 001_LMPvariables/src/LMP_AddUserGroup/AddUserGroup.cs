/*
 * Runs a form that adds a new user group, or loads and renames an existing one, through form POSTs
 * to usergroups.php. Each frame, Update checks the shared Default_Settings itemID and
 * LoadedUsergroups values. It sets the form up only while LoadedUsergroups is 0, then moves that
 * flag off 0 so setup happens once. A positive itemID starts GetUserGroup; otherwise the field is
 * cleared for adding. After a successful save or update, the coroutines wait four seconds, clear
 * the field, zero itemID and return to the main menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using LMP_MainMenu;
using LMP_Settings;

namespace LMP_AddUserGroup {
public class AddUserGroup : MonoBehaviour
{

public InputField UserGroupName;
public GameObject SaveButton;
public GameObject UpdateButton;
/// <summary>
/// Id of the group being edited, taken from itemID; 0 in add mode.
/// </summary>
[HideInInspector] public int uid;
public Text ServerMessage;
public Text PageTitle;
/// <summary>
/// Set true by Start and by edit setup, and set false once GetUserGroup begins.
/// </summary>
bool startloading = true;

// Start is called before the first frame update
void Start()
{
 SaveButton.SetActive(false);
 UpdateButton.SetActive(false);
 ServerMessage.text = "";
 startloading = true;
}

// Update is called once per frame
void Update()
{
    if(Default_Settings.Instance.itemID > 0)
        {
        if(Default_Settings.Instance.LoadedUsergroups == 0)
            {
            startloading = true;
            ServerMessage.text = "";
            UserGroupName.GetComponent<InputField>().text = "";
            PageTitle.text = "Update User Group"; 
            uid = Default_Settings.Instance.itemID;
            Default_Settings.Instance.doOption = "editUsergroup";
            if(startloading == true)
                {
                StartCoroutine(GetUserGroup());
                }
                  UpdateButton.SetActive(true);
                SaveButton.SetActive(false);
            // Order matters here. GetUserGroup runs to its first yield inside StartCoroutine and
            // sets LoadedUsergroups to 0, then this line sets it to 2, so setup does not repeat
            // while the reply is pending. A successful reply later sets it to 1, and a failed one
            // leaves it at 2.
            Default_Settings.Instance.LoadedUsergroups = 2;
            }
        }
        else
        {
            if(Default_Settings.Instance.LoadedUsergroups == 0)
            {
                   uid = 0;
                UserGroupName.GetComponent<InputField>().text = "";
                PageTitle.text = "Add New User Group";    
                SaveButton.SetActive(true);
                UpdateButton.SetActive(false);
                Default_Settings.Instance.LoadedUsergroups = 1;
            }
        }

}


 IEnumerator GetUserGroup()
    {

      startloading = false;
      Default_Settings.Instance.LoadedUsergroups = 0;
      WWWForm form = new WWWForm();
      form.AddField("id", uid);
      form.AddField("option","single");
      form.AddField("admin_api_key",Default_Settings.Instance.hiddenKey);
      // The script name is appended directly to SiteToPostURL, which must therefore end in a
      // slash.
      UnityWebRequest www = UnityWebRequest.Post(Default_Settings.Instance.SiteToPostURL+"usergroups.php",form);
    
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

    // A servererror body counts as failure even if the HTTP request succeeded; the name field then
    // stays empty.
    if(www.result != UnityWebRequest.Result.Success || page == "servererror")
    {
        ServerMessage.text = "There was an error sending your request! \n Please check you have the PHP files setup correct.";
    }
    else
    {
    // Only records[0] is read from the reply.
    LMP_variables.UsergroupJson Pagload = JsonUtility.FromJson<LMP_variables.UsergroupJson>(page);

    UserGroupName.GetComponent<InputField>().text = Pagload.records[0].role_name;

    Default_Settings.Instance.LoadedUsergroups = 1;
    }
  
 
    }


 
/// <summary>
/// Public wrappers, because the coroutines need StartCoroutine on this MonoBehaviour.
/// </summary>
public void DoUpdateUserGroup()
{
  StartCoroutine (UpdateUserGroup());
}

public void DoSaveUserGroup()
{
  StartCoroutine(SaveUserGroupInfo());
}


IEnumerator SaveUserGroupInfo()
    {
      
      WWWForm form = new WWWForm();
      // The add request sends the group name under the key UserName, while UpdateUserGroup uses
      // UserGroupName together with uid.
      form.AddField("UserName", UserGroupName.text);
      form.AddField("option","addusergroup");
      form.AddField("admin_api_key",Default_Settings.Instance.hiddenKey);
      UnityWebRequest www = UnityWebRequest.Post(Default_Settings.Instance.SiteToPostURL+"usergroups.php",form);
    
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
    ServerMessage.text ="User Group Saved complete!";
    yield return new WaitForSeconds(4);
   ServerMessage.text ="";
    UserGroupName.GetComponent<InputField>().text = "";
    // Zeroing itemID sends the next setup into the add branch, once LoadedUsergroups is 0 again.
    Default_Settings.Instance.itemID = 0;
    MainMenu.Instance.GoHome();
    
    }


IEnumerator UpdateUserGroup()
    {
      
      WWWForm form = new WWWForm();
      form.AddField("uid", uid);
      form.AddField("UserGroupName", UserGroupName.text);
      form.AddField("option","updateusergroup");
       form.AddField("admin_api_key",Default_Settings.Instance.hiddenKey);
      UnityWebRequest www = UnityWebRequest.Post(Default_Settings.Instance.SiteToPostURL+"usergroups.php",form);
    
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
    ServerMessage.text ="User Group Update complete!";
    yield return new WaitForSeconds(4);
    ServerMessage.text ="";
    UserGroupName.GetComponent<InputField>().text = "";
    Default_Settings.Instance.itemID = 0;
    MainMenu.Instance.GoHome();
    }




}
}
