/*
 * Shows one page of user groups and the page buttons under them. Each frame, Update asks MainMenu
 * to reload when the shared UsergroupsListPageOn differs from its last page. When LoadedUsergroups
 * is 1, it replaces all UsergroupsItem-tagged rows with rows built from ArrayUsergroups, then sets
 * the flag to 2 and calls PerPageBtns, which rebuilds the PerPageBtn buttons from usergroups.php.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LMP_Settings;
using LMP_MainMenu;
using VelteRel;
using LMP_itemsPerPageUI;

namespace LMP_ListUsergroup
{
	public class ListUsergroup : MonoBehaviour
	{
		[HideInInspector]
		public int page;

		public GameObject UsergroupListItemProfab;

		public GameObject PageButton;

		public Transform Spacer;

		public Transform PageSpacerObj;

		[HideInInspector]
		public string PerpageItemsArray;

		[HideInInspector]
		public string[] Perpageids;

		public GameObject ButtonCodes;

		private void Start()
		{
			StartCoroutine(PerPageBtns());
		}

		private void Update()
		{
			// A change in either direction reloads. page starts at 0, so a nonzero setting reloads
			// on the first frame.
			if (Default_Settings.Instance.UsergroupsListPageOn < page || Default_Settings.Instance.UsergroupsListPageOn > page)
			{
				ButtonCodes.GetComponent<MainMenu>().reloadusergroups();
			}
			page = Default_Settings.Instance.UsergroupsListPageOn;
			if (Default_Settings.Instance.LoadedUsergroups != 1)
			{
				return;
			}
			LMP_variables.UsergroupJson usergroupJson = JsonUtility.FromJson<LMP_variables.UsergroupJson>(Default_Settings.Instance.ArrayUsergroups);
			GameObject[] array = GameObject.FindGameObjectsWithTag("UsergroupsItem");
			foreach (GameObject obj in array)
			{
				Object.Destroy(obj);
			}
			// An empty list leaves no rows and returns with LoadedUsergroups still 1, so the page
			// buttons are not refreshed.
			if (usergroupJson.records.Count == 0)
			{
				return;
			}
			for (int j = 0; j < usergroupJson.records.Count; j++)
			{
				GameObject gameObject = Object.Instantiate(UsergroupListItemProfab) as GameObject;
				Usergroupprefab component = gameObject.GetComponent<Usergroupprefab>();
				component.role_id = usergroupJson.records[j].role_id;
				component.roleidtext.text = usergroupJson.records[j].role_id.ToString();
				component.role_name.text = usergroupJson.records[j].role_name;
				component.MenuOptions = ButtonCodes;
				gameObject.transform.SetParent(Spacer);
			}
			// The rows are built once per flag value of 1; something else must set it to 1 again
			// to rebuild them.
			Default_Settings.Instance.LoadedUsergroups = 2;
			StartCoroutine(PerPageBtns());
		}

		private IEnumerator PerPageBtns()
		{
			WWWForm form = new WWWForm();
			// From Start this sends page 0, because Update has not run yet to copy the setting.
			form.AddField("pageno", page);
			form.AddField("option", "perpage");
			form.AddField("admin_api_key", Default_Settings.Instance.hiddenKey);
			UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Post(Default_Settings.Instance.SiteToPostURL + "usergroups.php", form);
			yield return www.SendWebRequest();
			bool isError = false;
			switch (www.result)
			{
				case UnityEngine.Networking.UnityWebRequest.Result.Success:
					isError = false;
					break;
				case UnityEngine.Networking.UnityWebRequest.Result.ConnectionError:
				case UnityEngine.Networking.UnityWebRequest.Result.DataProcessingError:
					Debug.LogError(" Error: " + www.error);
					isError = true;
					break;
				case UnityEngine.Networking.UnityWebRequest.Result.ProtocolError:
					Debug.LogError(" HTTP Error: " + www.error);
					isError = true;
					break;
			}
			if (isError)
			{
				Debug.Log(www.error);
			}
			else
			{
				// Buttons tagged PerPageBtn are removed only on success, including any the product
				// list created under the same tag.
				GameObject[] array = GameObject.FindGameObjectsWithTag("PerPageBtn");
				foreach (GameObject obj in array)
				{
					Object.Destroy(obj);
				}
				string text = www.downloadHandler.text;
				LMP_variables.PerPageJson perPageJson = JsonUtility.FromJson<LMP_variables.PerPageJson>(text);
				
				// An empty reply returns with the old buttons already destroyed.
				if (text == "")
				{
					yield break;
				}
				for (int j = 0; j < perPageJson.records.Count; j++)
				{
					GameObject gameObject = Object.Instantiate(PageButton) as GameObject;
					// Page numbers accumulate with a ";" after each and are never cleared here.
					// Example: pages 1 and 2 give "1;2;", and a second call makes it "1;2;1;2;".
					PerpageItemsArray = PerpageItemsArray + perPageJson.records[j].pagenum.ToString() + ";";
					itemsPerPageUI component = gameObject.GetComponent<itemsPerPageUI>();
					component.PageNum = perPageJson.records[j].pagenum;
					component.PageText.text = perPageJson.records[j].pagenum.ToString();
					component.PageOption = "Usergroups";
					gameObject.transform.SetParent(PageSpacerObj);
				}
			}
		}
	}
}
