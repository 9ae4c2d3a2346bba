/*
 * Wires a product row's edit button. Each frame it reads prodID from the row's productprefab. Once
 * prodID is positive, a click stores it with the "editProduct" option in the shared settings and
 * calls MainMenu.AddProduct, so that screen opens with the edit option set.
 */
using UnityEngine;

namespace LMP_productEditBtnScript
{
    public class productEditBtnScript : MonoBehaviour
    {
        public int prodID;
        public UnityEngine.UI.Text productTitle;
        int isclicked;
        bool listenerAdded;
        public GameObject ProductButton;

        void Update()
        {
            // This is read every frame, so the handler passes the id the row holds when it is
            // clicked.
            prodID = ProductButton.GetComponent<LMP_productprefab.productprefab>().prodID;
            if (prodID > 0 && !listenerAdded){
                // The listener is added once; the isclicked guard stops repeat actions.
                GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => { EditProduct(prodID); });
                listenerAdded = true;
            }
            
        }

        void EditProduct(int id)
        {
            if (isclicked == 0)
            {
                LMP_Settings.Default_Settings.Instance.itemID = id;
                LMP_Settings.Default_Settings.Instance.doOption = "editProduct";
                LMP_MainMenu.MainMenu.Instance.AddProduct();
                isclicked = 1;
            }
        }
    }
}
