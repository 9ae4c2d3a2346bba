// Stand-in for Unity's UI Toolkit UIDocument (UnityEngine.UIElements): builds rootVisualElement from its VisualTreeAsset when enabled, empties it when disabled.
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public class UIDocument : MonoBehaviour
    {
        internal static readonly List<UIDocument> Enabled = new List<UIDocument>();

        VisualTreeAsset asset;
        VisualElement root;
        bool built;

        public PanelSettings panelSettings { get; set; }
        public float sortingOrder { get; set; }
        /// <summary>
        /// Never assigned here, so it is always null, while in Unity it is the UIDocument on a
        /// parent GameObject, if there is one.
        /// </summary>
        public UIDocument parentUI { get; private set; }

        public VisualTreeAsset visualTreeAsset
        {
            get => asset;
            set
            {
                asset = value;
                if (built) Build();
            }
        }

        public VisualElement rootVisualElement
        {
            get
            {
                if (root == null)
                {
                    root = new VisualElement { name = name + "-container", pickingMode = PickingMode.Ignore };
                    root.elementPanel = new Panel(this, root);
                }
                return root;
            }
        }

        void OnEnable()
        {
            Build();
            if (!Enabled.Contains(this)) Enabled.Add(this);
        }

        void OnDisable()
        {
            Enabled.Remove(this);
            rootVisualElement.Clear();
            built = false;
        }

        void Build()
        {
            var r = rootVisualElement;
            r.Clear();
            asset?.CloneTree(r);
            built = true;
        }
    }
}
