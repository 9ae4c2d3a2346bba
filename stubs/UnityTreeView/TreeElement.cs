// Stand-in for Unity's TreeView sample (UnityTreeView.TreeElement): an element of a tree kept as a depth-first list.
using System;
using System.Collections.Generic;

namespace UnityTreeView
{
    [Serializable]
    public class TreeElement
    {
        public int id;
        public string name;
        /// <summary>-1 for the root, 0 for its children, and so on.</summary>
        public int depth;
        [NonSerialized] public TreeElement parent;
        [NonSerialized] public List<TreeElement> children;

        public bool hasChildren => children != null && children.Count > 0;

        public TreeElement() { }

        public TreeElement(string name, int depth, int id)
        {
            this.name = name;
            this.depth = depth;
            this.id = id;
        }
    }
}
