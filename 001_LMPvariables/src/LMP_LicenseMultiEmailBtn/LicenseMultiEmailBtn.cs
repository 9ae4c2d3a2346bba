/*
 * Wires a license row's button to the shared send-email panel. Each frame, Update finds the object
 * tagged MultiUserList and copies the license and user ids from the row's MultiUserPrefab; once
 * both ids are positive it attaches one click listener. A click stores the license id in
 * Default_Settings, opens the list's SendEmailPanel and fills its EmailMultiUserLogin with the
 * row's user name, license text and both ids.
 */
using UnityEngine;
using LMP_Settings;
using UnityEngine.Networking;
using LMP_MultiUserPrefab;

namespace LMP_LicenseMultiEmailBtn
{
	public class LicenseMultiEmailBtn : MonoBehaviour
	{
		public int lID;
		public int UID;
		private int isclicked;
		private bool listenerAdded;

		public GameObject LicensePrefab, MUL;
		public MultiUserPrefab MUP;

		private void Update()
		{
			MUL = GameObject.FindGameObjectWithTag("MultiUserList");
			MUP = LicensePrefab.GetComponent<MultiUserPrefab>();
			lID = MUP.licenseID;
			UID = MUP.userID;
			if (lID > 0 && UID > 0 && !listenerAdded)
			{
				// The listener is added once, when both ids are first positive, so one click calls
				// EmailLicense once.
				GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate
				{
					// The delegate reads the lID field when the button is clicked, not when the
					// listener is added, so it passes the value Update copied most recently.
					EmailLicense(lID);
				});
				listenerAdded = true;
			}
		}

		private void EmailLicense(int id)
		{
			// isclicked is never set here, so every click fills the panel again with the current
			// values.
			if (isclicked == 0) {
				Default_Settings.Instance.itemID = id;
				MUL.GetComponent<LMP_MultiUserList.MultiUserList>().SendEmailPanel.SetActive(true);
				MUL.GetComponent<LMP_MultiUserList.MultiUserList>().SendEmailPanel.GetComponent<LMP_EmailMultiUserLogin.EmailMultiUserLogin>().Usersname.text = MUP.userName.text;
				MUL.GetComponent<LMP_MultiUserList.MultiUserList>().SendEmailPanel.GetComponent<LMP_EmailMultiUserLogin.EmailMultiUserLogin>().userName = MUP.userName.text;
				MUL.GetComponent<LMP_MultiUserList.MultiUserList>().SendEmailPanel.GetComponent<LMP_EmailMultiUserLogin.EmailMultiUserLogin>().licenseKey = MUP.LicenseText.text;
				MUL.GetComponent<LMP_MultiUserList.MultiUserList>().SendEmailPanel.GetComponent<LMP_EmailMultiUserLogin.EmailMultiUserLogin>().userID = UID;
				MUL.GetComponent<LMP_MultiUserList.MultiUserList>().SendEmailPanel.GetComponent<LMP_EmailMultiUserLogin.EmailMultiUserLogin>().licenseID = lID;
			}
		}
	}
}
