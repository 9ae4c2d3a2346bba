// Stand-in for Unity's TreeView sample (UnityTreeView.TreeModel<T>): links a depth-first element list into a tree.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityTreeView
{
    /// <summary>
    /// The data is a depth-first list whose first element is the root (depth -1); each element's
    /// parent is the nearest earlier element one level up.
    /// </summary>
    public class TreeModel<T> where T : TreeElement
    {
        IList<T> data;

        public T root { get; private set; }

        public TreeModel(IList<T> data)
        {
            SetData(data);
        }

        public void SetData(IList<T> data)
        {
            this.data = data ?? throw new ArgumentNullException(nameof(data));
            if (data.Count == 0)
                throw new ArgumentException("the tree needs at least its root element");
            if (data[0].depth != -1)
                throw new ArgumentException("the first element must be the root, with depth -1");
            var stack = new List<TreeElement>();
            foreach (T e in data)
            {
                e.parent = null;
                e.children = null;
                while (stack.Count > 0 && stack[stack.Count - 1].depth >= e.depth)
                    stack.RemoveAt(stack.Count - 1);
                if (stack.Count > 0)
                {
                    if (e.depth != stack[stack.Count - 1].depth + 1)
                        throw new ArgumentException("element " + e.id + " is more than one level below its parent");
                    e.parent = stack[stack.Count - 1];
                    (e.parent.children ??= new List<TreeElement>()).Add(e);
                }
                else if (e != data[0])
                {
                    throw new ArgumentException("element " + e.id + " is not under the root");
                }
                stack.Add(e);
            }
            root = data[0];
        }

        public T Find(int id) => data.FirstOrDefault(e => e.id == id);
    }
}
