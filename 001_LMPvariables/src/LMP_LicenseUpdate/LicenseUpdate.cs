/*
 * Edits one license in a form driven by flags in the shared Default_Settings. Each frame, Update
 * starts GetLicense when LoadedProduct is 0 and an item id is set, rebuilds the user dropdown once
 * LoadedUsers reaches 1, then selects the license owner in it. Update also copies the toggle
 * states into the int fields and shows or hides the subscription and multi-user inputs. GetLicense
 * fills the form from licenses.php, and DoUpdateLicense posts the edited values back, then clears
 * the form and returns home. Dates travel as Unix seconds and are shown as "dd/MM/yyyy H:mm:ss" in
 * UTC.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LMP_Settings;
using LMP_variables;
using LMP_MainMenu;
using UnityEngine.UI;

namespace LMP_LicenseUpdate
{
	public class LicenseUpdate : MonoBehaviour
	{
		[HideInInspector]
		public int lID;

		[HideInInspector]
		public int usertID;

		[HideInInspector]
		public int LoadedusertID;

		[HideInInspector]
		public int HaveUserSelected;

		public string[] ArrayLicense;

		[HideInInspector]
		public string[] myuserids;

		public Text Username;

		public Text Product;

		public InputField LicensCode;

		public InputField LicensSubStartDate;

		public InputField LicensSubEndDate;

		public InputField LicensSubCheckedDate;

		public InputField MaxUsersPerLicenseInput;

		public GameObject LicensSubStartDateText;

		public GameObject LicensSubEndDateText;

		public GameObject LicensSubCheckedDateText;

		public GameObject MaxUsersPerLicenseTitle;

		public Toggle LicenseActive;

		public Toggle LicenseSubscription;

		public Toggle LicenseMultiUser;

		[HideInInspector]
		public int Active;

		[HideInInspector]
		public int isSubscription;

		[HideInInspector]
		public int subTypeInt;

		[HideInInspector]
		public int isMultiuser;

		public Dropdown userDropdown;

		public Dropdown subType;

		[HideInInspector]
		private string realValue;

		public Text ServerMessage;

		[HideInInspector]
		public int Loaded;

		private Dictionary<string, string> dictionary = new Dictionary<string, string>();

		/// <summary>
		/// Sets the subscription inputs' visibility from the toggle before the first frame; Update
		/// then repeats the same check every frame.
		/// </summary>
		private void Start()
		{
			if (LicenseSubscription.isOn)
			{
				isSubscription = 1;
				subType.gameObject.SetActive(true);
				LicensSubStartDate.gameObject.SetActive(true);
				LicensSubEndDate.gameObject.SetActive(true);
				LicensSubCheckedDate.gameObject.SetActive(true);
				LicensSubStartDateText.gameObject.SetActive(true);
				LicensSubEndDateText.gameObject.SetActive(true);
				LicensSubCheckedDateText.gameObject.SetActive(true);
			}
			else
			{
				isSubscription = 0;
				subType.gameObject.SetActive(false);
				LicensSubStartDate.gameObject.SetActive(false);
				LicensSubEndDate.gameObject.SetActive(false);
				LicensSubCheckedDate.gameObject.SetActive(false);
				LicensSubStartDateText.gameObject.SetActive(false);
				LicensSubEndDateText.gameObject.SetActive(false);
				LicensSubCheckedDateText.gameObject.SetActive(false);
			}
		}

		private void Update()
		{
			// Copied every frame so addSubLienghtToSubEnd uses the length currently chosen in the
			// dropdown.
			subTypeInt = subType.value;
			lID = Default_Settings.Instance.itemID;
			// LoadedProduct 0 with an item id triggers a fetch; GetLicense sets it to 3 at once and
			// to 1 when done, so no refetch starts.
			if (Default_Settings.Instance.LoadedProduct == 0 && lID > 0)
			{
				ServerMessage.text = "";
				LoadedusertID = 0;
				HaveUserSelected = 0;
				userDropdown.value = 0;
				StartCoroutine(GetLicense());
			}
			if (Default_Settings.Instance.LoadedUsers == 1)
			{
				userJson userJson = JsonUtility.FromJson<userJson>(Default_Settings.Instance.ArrayUsers);
				dictionary.Clear();
				userDropdown.ClearOptions();
				// "Select User" takes dropdown index 0, so user record i lands at index i + 1, and
				// DropdownValueChanged maps index 0 back to id "0".
				dictionary.Add("Select User", "0");
				for (int i = 0; i < userJson.records.Count; i++)
				{
					dictionary.Add(userJson.records[i].username ?? "", userJson.records[i].id + "" ?? "");
				}
				if (userDropdown != null)
				{
					userDropdown.AddOptions(dictionary.Keys.ToList());
					userDropdown.onValueChanged.AddListener(DropdownValueChanged);
				}
				HaveUserSelected = 0;
				userDropdown.value = 0;
				Default_Settings.Instance.LoadedUsers = 2;
				// Loaded moves to 2 so the block below can select the owner once GetLicense has
				// supplied LoadedusertID.
				Loaded = Default_Settings.Instance.LoadedUsers;
			}
			if (Loaded == 2)
			{
				userJson userJson2 = JsonUtility.FromJson<userJson>(Default_Settings.Instance.ArrayUsers);
				// LoadedusertID is reset to 0 when a fetch starts, so the scan waits for
				// GetLicense. Example: record ids [5, 9] and owner 9 match at j = 1, and the
				// dropdown is set to index 2.
				if (HaveUserSelected == 0 && LoadedusertID > 0)
				{
					for (int j = 0; j < userJson2.records.Count; j++)
					{
						GetIndexByName(userDropdown, userJson2.records[j].id, LoadedusertID, j);
					}
					// Set to 3 after one scan, whether or not a record matched, so the scan is not
					// repeated.
					Loaded = 3;
				}
			}
			if (LicenseSubscription.isOn)
			{
				isSubscription = 1;
				subType.gameObject.SetActive(true);
				// This runs every frame while subscription is on; the listener is taken off before
				// it is added, so it is there once.
				subType.onValueChanged.RemoveListener(subTypeValueChanged);
				subType.onValueChanged.AddListener(subTypeValueChanged);
				LicensSubStartDate.gameObject.SetActive(true);
				LicensSubEndDate.gameObject.SetActive(true);
				LicensSubCheckedDate.gameObject.SetActive(true);
				LicensSubStartDateText.gameObject.SetActive(true);
				LicensSubEndDateText.gameObject.SetActive(true);
				LicensSubCheckedDateText.gameObject.SetActive(true);
			}
			else
			{
				isSubscription = 0;
				subType.gameObject.SetActive(false);
				LicensSubStartDate.gameObject.SetActive(false);
				LicensSubEndDate.gameObject.SetActive(false);
				LicensSubCheckedDate.gameObject.SetActive(false);
				LicensSubStartDateText.gameObject.SetActive(false);
				LicensSubEndDateText.gameObject.SetActive(false);
				LicensSubCheckedDateText.gameObject.SetActive(false);
			}
			if (LicenseActive.isOn)
			{
				Active = 1;
			}
			else
			{
				Active = 0;
			}
			if (LicenseMultiUser.isOn)
			{
				isMultiuser = 1;
				MaxUsersPerLicenseInput.gameObject.SetActive(true);
				MaxUsersPerLicenseTitle.gameObject.SetActive(true);
			}
			else
			{
				isMultiuser = 0;
				MaxUsersPerLicenseInput.gameObject.SetActive(false);
				MaxUsersPerLicenseTitle.gameObject.SetActive(false);
			}
		}

		public void GetIndexByName(Dropdown newDropdown, int selecteduid, int loadeduid, int j)
		{
			// Shifts past the "Select User" entry at index 0. Setting the value fires
			// onValueChanged, so DropdownValueChanged then sets usertID.
			j++;
			if (loadeduid == selecteduid)
			{
				HaveUserSelected = 1;
				newDropdown.value = j;
			}
		}

		private void subTypeValueChanged(int newPosition)
		{
			subTypeInt = subType.value;
			// A new length sets the end date from the current time, not from the start date.
			// Example: choosing index 1 gives now plus 7 days.
			LicensSubEndDate.text = UnixTimeStampToDateTime(addSubLienghtToSubEnd()).ToString("dd/MM/yyyy H:mm:ss");
		}

		private void DropdownValueChanged(int newPosition)
		{
			// Maps the dropdown position back to the user id through the dictionary's values, in
			// the order the options were added.
			realValue = dictionary.Values.ElementAt(newPosition);
			usertID = int.Parse(realValue);
		}

		private IEnumerator GetLicense()
		{
			// Set to 3 so Update starts no other fetch before the reply arrives or after a failure.
			Default_Settings.Instance.LoadedProduct = 3;
			WWWForm form = new WWWForm();
			form.AddField("id", lID);
			form.AddField("option", "single");
			form.AddField("admin_api_key", Default_Settings.Instance.hiddenKey);
			UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Post(Default_Settings.Instance.SiteToPostURL + "licenses.php", form);
			yield return www.SendWebRequest();
			switch (www.result)
			{
				case UnityEngine.Networking.UnityWebRequest.Result.Success:
					break;
				case UnityEngine.Networking.UnityWebRequest.Result.ConnectionError:
					break;
				case UnityEngine.Networking.UnityWebRequest.Result.DataProcessingError:
					break;
				case UnityEngine.Networking.UnityWebRequest.Result.ProtocolError:
					break;
			}
			if (www.result != UnityEngine.Networking.UnityWebRequest.Result.Success)
			{
				Debug.Log(www.error);
				yield break;
			}
			string text = www.downloadHandler.text;
			// Besides a failed request, only the literal "servererror" body is treated as a
			// failure; any other body is parsed and records[0] must exist.
			if (text == "servererror")
			{
				Debug.Log(www.error);
			}
			else if (Default_Settings.Instance.LoadedProduct == 3)
			{
				LicenseJson licenseJson = JsonUtility.FromJson<LicenseJson>(text);
				// Only the first record of the reply is used.
				Product.text = licenseJson.records[0].productname;
				Username.text = licenseJson.records[0].username;
				LicensCode.GetComponent<InputField>().text = licenseJson.records[0].license;
				Active = licenseJson.records[0].active;
				LoadedusertID = licenseJson.records[0].uid;
				// The loaded owner is kept unless the dropdown changes it, also when it is not among the users loaded.
				usertID = LoadedusertID;
				isSubscription = licenseJson.records[0].isSub;
				// The dates are written after this assignment, so the loaded end date replaces any
				// end date the change listener computes from the new subtype.
				subType.value = licenseJson.records[0].SubT;
				LicensSubStartDate.interactable = false;
				LicensSubCheckedDate.interactable = true;
				if (licenseJson.records[0].startDate > 0)
				{
					LicensSubStartDate.text = UnixTimeStampToDateTime(licenseJson.records[0].startDate).ToString("dd/MM/yyyy H:mm:ss");
				}
				else
				{
					// A start date of 0 or less shows the current UTC time instead.
					LicensSubStartDate.text = System.DateTime.UtcNow.ToString("dd/MM/yyyy H:mm:ss");
				}
				if (licenseJson.records[0].endDate > 0)
				{
					LicensSubEndDate.text = UnixTimeStampToDateTime(licenseJson.records[0].endDate).ToString("dd/MM/yyyy H:mm:ss");
				}
				else
				{
					// With no stored end date, the end date is computed from now plus the loaded
					// subscription length.
					LicensSubEndDate.text = UnixTimeStampToDateTime(addSubLienghtToSubEnd()).ToString("dd/MM/yyyy H:mm:ss");
				}
				if (licenseJson.records[0].lastChecked > 0)
				{
					LicensSubCheckedDate.text = UnixTimeStampToDateTime(licenseJson.records[0].lastChecked).ToString("dd/MM/yyyy H:mm:ss");
				}
				else
				{
					// With no check date, the field shows "0", and UpdateLicense sends this text
					// back as it is.
					LicensSubCheckedDate.text = 0.ToString();
				}
				isMultiuser = licenseJson.records[0].isMultiUser;
				MaxUsersPerLicenseInput.text = licenseJson.records[0].MaxMultiUser.ToString();
				LicensCode.interactable = false;
				// The toggles are set from the loaded values; on the next frames Update reads them
				// back into isMultiuser, isSubscription and Active.
				if (isMultiuser == 1)
				{
					LicenseMultiUser.isOn = true;
				}
				else
				{
					LicenseMultiUser.isOn = false;
				}
				if (isSubscription == 1)
				{
					LicenseSubscription.isOn = true;
				}
				else
				{
					LicenseSubscription.isOn = false;
				}
				if (Active == 1)
				{
					LicenseActive.isOn = true;
				}
				else
				{
					LicenseActive.isOn = false;
				}
				// Update starts no new fetch while this stays 1; it takes a 0 again to load
				// another license.
				Default_Settings.Instance.LoadedProduct = 1;
			}
		}
		
		/// <summary>
		/// Maps subtype 0, 1, 2 and 3 to 1, 7, 30 and 365 days from now; any other value returns 0,
		/// which displays as 01/01/1970 0:00:00.
		/// </summary>
		public int addSubLienghtToSubEnd()
		{
			int result = 0;
			if (subTypeInt == 0)
			{
				result = (int)UnixTimeNow(System.DateTime.UtcNow + new System.TimeSpan(1, 0, 0, 0));
			}
			else if (subTypeInt == 1)
			{
				result = (int)UnixTimeNow(System.DateTime.UtcNow + new System.TimeSpan(7, 0, 0, 0));
			}
			else if (subTypeInt == 2)
			{
				result = (int)UnixTimeNow(System.DateTime.UtcNow + new System.TimeSpan(30, 0, 0, 0));
			}
			else if (subTypeInt == 3)
			{
				result = (int)UnixTimeNow(System.DateTime.UtcNow + new System.TimeSpan(365, 0, 0, 0));
			}
			return result;
		}

		public long UnixTimeNow(System.DateTime date)
		{
			// Kind is ignored when subtracting, so the date is treated as UTC. Example: 02/01/1970
			// 0:00:00 gives 86400; fractions of a second are truncated.
			System.TimeSpan timeSpan = date - new System.DateTime(1970, 1, 1, 0, 0, 0);
			return (long)timeSpan.TotalSeconds;
		}

		/// <summary>
		/// Inverse of UnixTimeNow. Example: 86400 gives 02/01/1970 0:00:00. The result has an
		/// unspecified Kind.
		/// </summary>
		public static System.DateTime UnixTimeStampToDateTime(long unixTimeStamp)
		{
			System.DateTime dateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0);
			dateTime = dateTime.AddSeconds(unixTimeStamp);
			return dateTime;
		}

		public void DoUpdateLicense()
		{
			StartCoroutine(UpdateLicense());
		}

		private IEnumerator UpdateLicense()
		{
			long value = 0L;
			long value2 = 0L;
			// When the license is not a subscription, both dates are sent as 0.
			if (isSubscription == 1)
			{
				// The parse format is the one the form writes. Text that does not match throws
				// FormatException, and the coroutine stops before anything is sent.
				System.DateTime d = System.DateTime.ParseExact(LicensSubEndDate.text, "dd/MM/yyyy H:mm:ss", null);
				value = UnixTimeNow(d);
				System.DateTime d2 = System.DateTime.ParseExact(LicensSubStartDate.text, "dd/MM/yyyy H:mm:ss", null);
				value2 = UnixTimeNow(d2);
			}
			WWWForm form = new WWWForm();
			form.AddField("lID", lID);
			// usertID is the loaded owner, or the user chosen in the dropdown since.
			form.AddField("usertID", usertID);
			form.AddField("LicenseActive", Active);
			form.AddField("LicenseSubStart", value2.ToString());
			form.AddField("LicenseSubEnd", value.ToString());
			form.AddField("LicenseIsSub", isSubscription);
			form.AddField("LicenseMultiUser", isMultiuser.ToString());
			// The maximum user count is sent as typed; it is not checked here.
			form.AddField("MaxMultiUser", MaxUsersPerLicenseInput.text);
			form.AddField("LicenseSubCheckedDate", LicensSubCheckedDate.text);
			form.AddField("LicenseSubType", subType.value);
			form.AddField("option", "updatelicense");
			form.AddField("admin_api_key", Default_Settings.Instance.hiddenKey);
			UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Post(Default_Settings.Instance.SiteToPostURL + "licenses.php", form);
			yield return www.SendWebRequest();
			switch (www.result)
			{
				case UnityEngine.Networking.UnityWebRequest.Result.Success:
					break;
				case UnityEngine.Networking.UnityWebRequest.Result.ConnectionError:
					break;
				case UnityEngine.Networking.UnityWebRequest.Result.DataProcessingError:
					break;
				case UnityEngine.Networking.UnityWebRequest.Result.ProtocolError:
					break;
			}
			// A failed request or a "servererror" reply keeps the form and shows the error.
			if (www.result != UnityEngine.Networking.UnityWebRequest.Result.Success || www.downloadHandler.text == "servererror")
			{
				ServerMessage.text = www.error ?? "Server error check server logs!";
				yield break;
			}
			ServerMessage.text = "License Update complete!";
			// The success message stays for 4 seconds before the form is cleared.
			yield return new WaitForSeconds(4f);
			ServerMessage.text = "";
			Product.text = "";
			Username.text = "";
			LicensCode.text = "";
			MaxUsersPerLicenseInput.text = "";
			LicenseActive.isOn = true;
			// Clearing itemID keeps Update from fetching this license again.
			Default_Settings.Instance.itemID = 0;
			MainMenu.Instance.GoHome();
		}
	}
}
