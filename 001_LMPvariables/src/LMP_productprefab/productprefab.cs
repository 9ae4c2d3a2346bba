/*
 * Holds one product row's id and UI references. The row's edit, remove and licenses button scripts
 * read prodID from here.
 */
using UnityEngine;

namespace LMP_productprefab
{
    public class productprefab : MonoBehaviour
    {
        public int prodID;
        public UnityEngine.UI.Text prodIDText;
        public UnityEngine.UI.Text productTitle;
        public UnityEngine.UI.Text productActive;
        public UnityEngine.GameObject removeBtn;
        public UnityEngine.GameObject editBtn;
        public UnityEngine.GameObject licensesBtn;
        public UnityEngine.GameObject MenuOptions;
    }
}
