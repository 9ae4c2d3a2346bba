using UnityEngine;
using LMP_Settings;
using LMP_MainMenu;
using UnityEngine.Networking;
using LMP_LicenseItemUI;

namespace LMP_LicenseRemoveBtn
{
	public class LicenseRemoveBtn : MonoBehaviour
	{
		public int lID;

		private int isclicked;

		public GameObject LicensePrefab;

		private void Update()
		{
			lID = LicensePrefab.GetComponent<LicenseItemUI>().LicenseID;
			if (lID > 0)
			{
				// Update adds a fresh listener every frame, so one click calls RemoveLicense many
				// times; isclicked keeps the removal to once.
				GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate
				{
					RemoveLicense(lID);
				});
			}
		}

		private void RemoveLicense(int id)
		{
			// isclicked is never reset, so each button removes at most once in its lifetime.
			if (isclicked == 0)
			{
				Default_Settings.Instance.itemID = id;
				Default_Settings.Instance.doOption = "removeLicense";
				MainMenu.Instance.RemoveLicenseItem(Default_Settings.Instance.itemID);
				isclicked = 1;
			}
		}
	}
}
