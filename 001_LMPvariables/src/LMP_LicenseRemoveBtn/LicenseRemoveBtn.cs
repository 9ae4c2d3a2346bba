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
		private bool listenerAdded;

		public GameObject LicensePrefab;

		private void Update()
		{
			lID = LicensePrefab.GetComponent<LicenseItemUI>().LicenseID;
			if (lID > 0 && !listenerAdded)
			{
				// The listener is added once, when lID first becomes positive; it reads the current
				// lID on click, and isclicked keeps the removal to once.
				GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate
				{
					RemoveLicense(lID);
				});
				listenerAdded = true;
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
