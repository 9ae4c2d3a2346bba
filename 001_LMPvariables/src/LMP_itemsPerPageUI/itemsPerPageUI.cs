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
        private bool listenerAdded;

        // Update is called once per frame
        void Update()
        {
            // Page 0 or below never gets a listener. The listener is added once and reads the
            // current values on each click.
            if (PageNum > 0 && !listenerAdded)
            {
                gameObject.GetComponent<Button>().onClick.AddListener(() => ProductPageNum(PageNum, PageOption));
                listenerAdded = true;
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
