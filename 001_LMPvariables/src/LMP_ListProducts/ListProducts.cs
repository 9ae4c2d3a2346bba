/*
 * Shows one page of products and the page buttons under them. Update asks MainMenu to reload when
 * the shared ProductsListPageOn differs from the page it last saw. When LoadedProducts is 1, it
 * replaces every ProductItem-tagged row with rows built from ArrayProducts, sets the flag to 2 and
 * refreshes the page buttons. PerPageBtns posts to products.php and rebuilds the PerPageBtn
 * buttons from the reply.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LMP_Settings;
using LMP_MainMenu;
using LMP_productprefab;
using LMP_itemsPerPageUI;

namespace LMP_ListProducts
{
	public class ListProducts : MonoBehaviour
	{

		[HideInInspector]
		public int page;

		public GameObject productListItemProfab;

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
			// page starts at 0, so a nonzero page number in the settings also asks for a reload on
			// the first frame.
			if (Default_Settings.Instance.ProductsListPageOn < page || Default_Settings.Instance.ProductsListPageOn > page)
			{
				ButtonCodes.GetComponent<MainMenu>().reloadproducts();
			}
			page = Default_Settings.Instance.ProductsListPageOn;
			if (Default_Settings.Instance.LoadedProducts != 1)
			{
				return;
			}
			LMP_variables.ProductJson productJson = JsonUtility.FromJson<LMP_variables.ProductJson>(Default_Settings.Instance.ArrayProducts);
			GameObject[] array = GameObject.FindGameObjectsWithTag("ProductItem");
			foreach (GameObject obj in array)
			{
				Destroy(obj);
			}
			// With no records the old rows are already removed, and the method returns with
			// LoadedProducts still 1 and the page buttons unchanged.
			if (productJson.records.Count == 0)
			{
				return;
			}
			for (int j = 0; j < productJson.records.Count; j++)
			{
				GameObject gameObject = Instantiate(productListItemProfab) as GameObject;
				productprefab component = gameObject.GetComponent<productprefab>();
				component.prodID = productJson.records[j].id;
				component.prodIDText.text = productJson.records[j].id.ToString();
				component.productTitle.text = productJson.records[j].product;
				component.MenuOptions = ButtonCodes;
				// An active value other than 0 or 1 leaves the prefab's own text.
				if (productJson.records[j].active == 0)
				{
					component.productActive.text = "In-Active";
				}
				if (productJson.records[j].active == 1)
				{
					component.productActive.text = "Active";
				}
				gameObject.transform.SetParent(Spacer);
			}
			// Setting 2 keeps the rows from being rebuilt until the flag is set to 1 again.
			Default_Settings.Instance.LoadedProducts = 2;
			StartCoroutine(PerPageBtns());
		}
		
		private IEnumerator PerPageBtns()
		{
			WWWForm form = new WWWForm();
			// Called from Start, this sends page 0, because Update has not yet copied the setting.
			form.AddField("pageno", page);
			form.AddField("option", "perpage");
			form.AddField("admin_api_key", Default_Settings.Instance.hiddenKey);
			UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Post(Default_Settings.Instance.SiteToPostURL + "products.php", form);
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
				// Old buttons are removed only after a successful reply, so a failed request
				// leaves them in place.
				GameObject[] array = GameObject.FindGameObjectsWithTag("PerPageBtn");
				foreach (GameObject obj in array)
				{
					Destroy(obj);
				}
				string text = www.downloadHandler.text;
				LMP_variables.PerPageJson perPageJson = JsonUtility.FromJson<LMP_variables.PerPageJson>(text);
				
				// An empty body returns after the old buttons are removed, leaving none.
				if (text == "")
				{
					yield break;
				}
				for (int j = 0; j < perPageJson.records.Count; j++)
				{
					GameObject gameObject = Instantiate(PageButton) as GameObject;
					// The string is not reset here, so each call appends to it. Example: pages 1
					// and 2 loaded twice give "1;2;1;2;".
					PerpageItemsArray = PerpageItemsArray + perPageJson.records[j].pagenum.ToString() + ";";
					itemsPerPageUI component = gameObject.GetComponent<itemsPerPageUI>();
					component.PageNum = perPageJson.records[j].pagenum;
					component.PageText.text = perPageJson.records[j].pagenum.ToString();
					component.PageOption = "Product";
					gameObject.transform.SetParent(PageSpacerObj);
				}
			}
		}
	}
}
