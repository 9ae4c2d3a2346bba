// Stand-in for Unity's UnityEditor.IMGUI.Controls.TreeViewItem and TreeViewState: a node of a tree view, and the
// view's selection, expansion and search kept between reloads.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEditor.IMGUI.Controls
{
    public class TreeViewItem
    {
        public virtual int id { get; set; }
        public virtual int depth { get; set; }
        public virtual string displayName { get; set; }
        public virtual Texture2D icon { get; set; }
        public virtual TreeViewItem parent { get; set; }
        public virtual List<TreeViewItem> children { get; set; }
        public virtual bool hasChildren => children != null && children.Count > 0;

        public TreeViewItem() { }
        public TreeViewItem(int id) { this.id = id; }
        public TreeViewItem(int id, int depth) { this.id = id; this.depth = depth; }
        public TreeViewItem(int id, int depth, string displayName) { this.id = id; this.depth = depth; this.displayName = displayName; }

        public void AddChild(TreeViewItem child)
        {
            children ??= new List<TreeViewItem>();
            children.Add(child);
            if (child != null) child.parent = this;
        }
    }

    [Serializable]
    public class TreeViewState
    {
        public List<int> selectedIDs = new List<int>();
        public List<int> expandedIDs = new List<int>();
        public int lastClickedID;
        public string searchString = "";
        /// <summary>
        /// Nothing in the stub's TreeView reads or writes scrollPos, whereas Unity's keeps the
        /// rows' scroll offset in it.
        /// </summary>
        public Vector2 scrollPos;
    }
}
