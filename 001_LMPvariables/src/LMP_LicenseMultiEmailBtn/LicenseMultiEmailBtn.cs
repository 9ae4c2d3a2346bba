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

		public GameObject LicensePrefab, MUL;
		public MultiUserPrefab MUP;

		private void Update()
		{
			// The multi-user list is looked up by tag each frame; with no object tagged
			// "MultiUserList", MUL is null when emailing.
			MUL = GameObject.FindGameObjectWithTag("MultiUserList");
			MUP = LicensePrefab.GetComponent<MultiUserPrefab>();
			lID = MUP.licenseID;
			UID = MUP.userID;
			if (lID > 0 && UID > 0)
			{
				// A listener is added every frame while both ids are positive, so one click calls
				// EmailLicense many times.
				GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate
				{
					EmailLicense(lID);
				});
			}
		}

		private void EmailLicense(int id)
		{
			// isclicked is never set here, so every queued call runs and the panel is filled
			// repeatedly with the same values.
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
