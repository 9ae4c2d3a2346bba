using LMP_Settings;
using UnityEngine;
using UnityEngine.UI;

namespace LMP_itemsPerPageUI
{
    /// <summary>
    /// Page-number button shared by several lists. PageOption chooses which list's page setting a
    /// click writes.
    /// </summary>
    public class itemsPerPageUI : MonoBehaviour
    {
        public int PageNum;
        public Text PageText;
        public string PageOption;

        // Update is called once per frame
        void Update()
        {
            // Page 0 or below never gets a listener. Listeners from other frames pile up, but each
            // one writes the same value.
            if (PageNum > 0)
            {
                gameObject.GetComponent<Button>().onClick.AddListener(() => ProductPageNum(PageNum, PageOption));
            }
        }

        /// <summary>
        /// An unknown PageOption changes nothing. The names must match exactly, including case.
        /// </summary>
        void ProductPageNum(int id, string PageOption)
        {
            if (PageOption == "Product")
                Default_Settings.Instance.ProductsListPageOn = id;
            if (PageOption == "User")
                Default_Settings.Instance.UsersListPageOn = id;
            if (PageOption == "License")
                Default_Settings.Instance.LicenseListPageOn = id;
            if (PageOption == "multiusers")
                Default_Settings.Instance.MultiUsersListPageOn = id;
            if (PageOption == "Usergroups")
                Default_Settings.Instance.UsergroupsListPageOn = id;
        }
    }
}
