// Stand-in for Unity's TreeView sample (UnityTreeView.TreeViewWithTreeModel<T>, TreeViewItem<T>): a TreeView showing a TreeModel.
using System.Collections.Generic;
using System.Linq;
using UnityEditor.IMGUI.Controls;

namespace UnityTreeView
{
    public class TreeViewItem<T> : TreeViewItem where T : TreeElement
    {
        public T data { get; set; }

        public TreeViewItem(int id, int depth, string displayName, T data) : base(id, depth, displayName)
        {
            this.data = data;
        }
    }

    /// <summary>
    /// Rows are the model's elements under expanded parents (a collapsed parent keeps a placeholder
    /// child list), or with a search every element whose name holds it, as a flat list.
    /// </summary>
    public class TreeViewWithTreeModel<T> : TreeView where T : TreeElement
    {
        public TreeModel<T> treeModel { get; }

        public TreeViewWithTreeModel(TreeViewState state, MultiColumnHeader multiColumnHeader, TreeModel<T> model)
            : base(state, multiColumnHeader)
        {
            treeModel = model;
        }

        protected override TreeViewItem BuildRoot() => new TreeViewItem<T>(treeModel.root.id, -1, treeModel.root.name, treeModel.root);

        protected override IList<TreeViewItem> BuildRows(TreeViewItem root)
        {
            var rows = new List<TreeViewItem>();
            root.children = new List<TreeViewItem>();
            if (hasSearch)
            {
                // The TreeView sample sorts search results by display name, but here they keep the
                // model's depth-first order.
                foreach (T e in Descendants(treeModel.root).Where(e => (e.name ?? "").IndexOf(searchString, System.StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    var item = new TreeViewItem<T>(e.id, 0, e.name, e);
                    root.AddChild(item);
                    rows.Add(item);
                }
            }
            else
            {
                AddChildren(treeModel.root, root, 0, rows);
            }
            return rows;
        }

        void AddChildren(T parent, TreeViewItem parentItem, int depth, List<TreeViewItem> rows)
        {
            if (!parent.hasChildren)
                return;
            foreach (T child in parent.children)
            {
                var item = new TreeViewItem<T>(child.id, depth, child.name, child);
                parentItem.AddChild(item);
                rows.Add(item);
                if (!child.hasChildren)
                    continue;
                if (IsExpanded(child.id))
                    AddChildren(child, item, depth + 1, rows);
                else
                    item.children = CreateChildListForCollapsedParent();
            }
        }

        static IEnumerable<T> Descendants(T e) =>
            e.hasChildren ? e.children.Cast<T>().SelectMany(c => new[] { c }.Concat(Descendants(c))) : Enumerable.Empty<T>();

        /// <summary>From the model, so collapsed parents (whose items are not built) count too.</summary>
        protected override IList<int> GetDescendantsThatHaveChildren(int id)
        {
            T start = treeModel.Find(id);
            if (start == null)
                return new List<int>();
            return new[] { start }.Concat(Descendants(start)).Where(e => e.hasChildren).Select(e => e.id).ToList();
        }

        protected override IList<int> GetAncestors(int id)
        {
            var result = new List<int>();
            for (TreeElement e = treeModel.Find(id)?.parent; e != null; e = e.parent)
                result.Add(e.id);
            return result;
        }
    }

    /// <summary>
    /// This adds nothing to MultiColumnHeader, unlike the sample's class of this name, which also
    /// switches between header modes.
    /// </summary>
    public class MyMultiColumnHeader : MultiColumnHeader
    {
        public MyMultiColumnHeader(MultiColumnHeaderState state) : base(state) { }
    }

    /// <summary>Sorting by a key in either direction.</summary>
    public static class MyExtensionMethods
    {
        public static IOrderedEnumerable<T> Order<T, TKey>(this IEnumerable<T> source, System.Func<T, TKey> selector, bool ascending) =>
            ascending ? source.OrderBy(selector) : source.OrderByDescending(selector);

        public static IOrderedEnumerable<T> ThenBy<T, TKey>(this IOrderedEnumerable<T> source, System.Func<T, TKey> selector, bool ascending) =>
            ascending ? source.ThenBy(selector) : source.ThenByDescending(selector);
    }
}
