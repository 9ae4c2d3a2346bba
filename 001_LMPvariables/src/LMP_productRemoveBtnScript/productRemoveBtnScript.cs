/*
 * Wires a product row's remove button. Each frame it reads prodID from the row's productprefab.
 * Once prodID is positive, a click stores it with the "removeProduct" option in the shared
 * settings and passes it to MainMenu.RemoveProductItem.
 */
using UnityEngine;

namespace LMP_productRemoveBtnScript
{
    public class productRemoveBtnScript : MonoBehaviour
    {
        public int prodID;
        public UnityEngine.UI.Text productTitle;
        int isclicked;
        bool listenerAdded;
        public GameObject ProductButton;
        void Update()
        {
            prodID = ProductButton.GetComponent<LMP_productprefab.productprefab>().prodID;
            if (prodID > 0 && !listenerAdded){
                // Adds the listener once, on the first frame with a positive id; the handler reads
                // the current prodID when clicked.
                GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => { RemoveProduct(prodID); });
                listenerAdded = true;
            }
            
        }

        void RemoveProduct(int id)
        {
            // Only the first click acts. isclicked is set to 1 and never cleared here, so this
            // row's button acts once.
            if (isclicked == 0)
            {
                LMP_Settings.Default_Settings.Instance.itemID = id;
                LMP_Settings.Default_Settings.Instance.doOption = "removeProduct";
                LMP_MainMenu.MainMenu.Instance.RemoveProductItem(LMP_Settings.Default_Settings.Instance.itemID);
                isclicked = 1;
            }
        }
    }
}
