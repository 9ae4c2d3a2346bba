using UnityEngine;

namespace LMP_productlicenses
{
    /// <summary>
    /// Licences button on a product row; opens the licence list filtered to that product.
    /// </summary>
    public class productlicenses : MonoBehaviour
    {
        public int prodID;
        public UnityEngine.UI.Text productTitle;
        int isclicked;
        bool listenerAdded;
        public GameObject ProductButton;

        private void Start()
        {
            // Explicit reset; the field already defaults to 0.
            isclicked = 0;
        }
        void Update()
        {
            prodID = ProductButton.GetComponent<LMP_productprefab.productprefab>().prodID;
            if (prodID > 0 && !listenerAdded){
                // The listener is added once, on the first frame with a positive id; the isclicked
                // guard limits the action to the first click.
                GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => { LicenseProduct(prodID); });
                listenerAdded = true;
            }
            
        }

        void LicenseProduct(int id)
        {
            if (isclicked == 0)
            {
                // itemID must be set before LicensesList runs so the list can filter by product.
                LMP_Settings.Default_Settings.Instance.itemID = id;
                LMP_Settings.Default_Settings.Instance.doOption = "productLicenses";
                LMP_MainMenu.MainMenu.Instance.LicensesList();
                isclicked = 1;
            }
        }

    }
}
