// Stand-in for Unity's UnityEditor.IMGUI.Controls.TreeView: rows built from the item tree (expanded items, or the
// items whose name holds the search string), selection, expansion and renaming; OnGUI draws the header and
// calls RowGUI for each row so its controls are recorded. Clicking a row selects it; clicking the selected row
// again counts as a double click. Keys: up/down move the selection, F2 renames, Escape ends a rename.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityStandIn;

namespace UnityEditor.IMGUI.Controls
{
    public abstract class TreeView
    {
        public struct RowGUIArgs
        {
            public TreeViewItem item;
            public string label;
            public Rect rowRect;
            public int row;
            public bool selected, focused, isRenaming;
            internal MultiColumnHeader header;

            public int GetNumVisibleColumns() => header != null ? header.state.visibleColumns.Length : 1;
            public int GetColumn(int visibleColumnIndex) => header != null ? header.state.visibleColumns[visibleColumnIndex] : 0;
            public Rect GetCellRect(int visibleColumnIndex) => header != null ? header.GetColumnRect(rowRect, visibleColumnIndex) : rowRect;
        }

        public struct RenameEndedArgs
        {
            public bool acceptedRename;
            public int itemID;
            public string originalName, newName;
        }

        public struct CanStartDragArgs
        {
            public TreeViewItem draggedItem;
            public IList<int> draggedItemIDs;
        }

        const float IndentWidth = 14f, FoldoutWidth = 14f;

        IList<TreeViewItem> m_Rows = new List<TreeViewItem>();
        TreeViewItem m_RenamingItem;
        string m_RenameText;
        readonly string m_FocusName;

        public TreeViewState state { get; }
        public MultiColumnHeader multiColumnHeader { get; set; }
        public Rect treeViewRect { get; private set; }
        public bool isInitialized { get; private set; }
        protected TreeViewItem rootItem { get; private set; }
        protected float rowHeight { get; set; } = 16f;
        protected int columnIndexForTreeFoldouts { get; set; }
        /// <summary>
        /// This flag and the two below are stored, but nothing in the stub reads them, whereas
        /// Unity's TreeView draws alternating row backgrounds, a border and the foldout offset from
        /// them.
        /// </summary>
        protected bool showAlternatingRowBackgrounds { get; set; }
        protected bool showBorder { get; set; }
        protected float customFoldoutYOffset { get; set; }
        protected float extraSpaceBeforeIconAndLabel { get; set; }

        public TreeView(TreeViewState state) : this(state, null) { }

        public TreeView(TreeViewState state, MultiColumnHeader multiColumnHeader)
        {
            this.state = state;
            this.multiColumnHeader = multiColumnHeader;
            m_FocusName = "TreeView#" + GetHashCode();
        }

        protected abstract TreeViewItem BuildRoot();

        // Expanded items in tree order; with a search, every item whose displayName holds the search string.
        protected virtual IList<TreeViewItem> BuildRows(TreeViewItem root)
        {
            var rows = new List<TreeViewItem>();
            if (hasSearch) AddMatches(root, rows);
            else AddExpanded(root, rows);
            return rows;
        }

        void AddExpanded(TreeViewItem parent, List<TreeViewItem> rows)
        {
            if (parent.children == null) return;
            foreach (var child in parent.children)
            {
                if (child == null) continue;
                rows.Add(child);
                if (child.hasChildren && IsExpanded(child.id)) AddExpanded(child, rows);
            }
        }

        void AddMatches(TreeViewItem parent, List<TreeViewItem> rows)
        {
            if (parent.children == null) return;
            foreach (var child in parent.children)
            {
                if (child == null) continue;
                if ((child.displayName ?? "").IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0) rows.Add(child);
                AddMatches(child, rows);
            }
        }

        public void Reload()
        {
            isInitialized = true;
            rootItem = BuildRoot() ?? throw new NullReferenceException("BuildRoot should ensure the root item is not null");
            m_Rows = BuildRows(rootItem) ?? new List<TreeViewItem>();
        }

        public virtual IList<TreeViewItem> GetRows() => m_Rows;

        /// <summary>
        /// Does nothing here, whereas Unity's TreeView.Repaint asks the window that draws the tree
        /// to repaint.
        /// </summary>
        public void Repaint() { }

        // ---- search ----
        public string searchString
        {
            get => state.searchString ?? "";
            set
            {
                if ((value ?? "") == searchString) return;
                state.searchString = value ?? "";
                if (isInitialized) Reload();
            }
        }

        public bool hasSearch => searchString.Length > 0;

        // ---- expansion ----
        public bool IsExpanded(int id) => state.expandedIDs.Contains(id);

        public void SetExpanded(IList<int> ids)
        {
            state.expandedIDs = ids.Distinct().OrderBy(i => i).ToList();
            if (isInitialized) Reload();
        }

        public bool SetExpanded(int id, bool expanded)
        {
            if (expanded == IsExpanded(id)) return false;
            if (expanded) state.expandedIDs.Add(id);
            else state.expandedIDs.Remove(id);
            state.expandedIDs.Sort();
            if (isInitialized) Reload();
            return true;
        }

        public void ExpandAll() => SetExpanded(GetDescendantsThatHaveChildren(rootItem.id));
        public void CollapseAll() => SetExpanded(new List<int>());

        protected virtual IList<int> GetDescendantsThatHaveChildren(int id)
        {
            var result = new List<int>();
            var start = FindItem(id, rootItem);
            var stack = new Stack<TreeViewItem>();
            if (start != null) stack.Push(start);
            while (stack.Count > 0)
            {
                var item = stack.Pop();
                if (!item.hasChildren) continue;
                result.Add(item.id);
                foreach (var c in item.children) if (c != null) stack.Push(c);
            }
            return result;
        }

        protected virtual IList<int> GetAncestors(int id)
        {
            var result = new List<int>();
            for (var item = FindItem(id, rootItem)?.parent; item != null; item = item.parent) result.Add(item.id);
            return result;
        }

        // A collapsed parent holds one null child, so it shows as having children without building them.
        protected static List<TreeViewItem> CreateChildListForCollapsedParent() => new List<TreeViewItem> { null };

        protected TreeViewItem FindItem(int id, TreeViewItem searchFromThisItem)
        {
            if (searchFromThisItem == null) return null;
            if (searchFromThisItem.id == id) return searchFromThisItem;
            if (searchFromThisItem.children == null) return null;
            foreach (var c in searchFromThisItem.children)
            {
                var found = FindItem(id, c);
                if (found != null) return found;
            }
            return null;
        }

        // ---- selection and focus ----
        public IList<int> GetSelection() => state.selectedIDs.ToList();
        public bool IsSelected(int id) => state.selectedIDs.Contains(id);
        public void SetSelection(IList<int> selectedIDs) => state.selectedIDs = selectedIDs.ToList();
        public bool HasFocus() => GUIRecorder.FocusedName == m_FocusName;
        public void SetFocus() => GUIRecorder.FocusedName = m_FocusName;

        // Gives the tree keyboard focus and selects the first row when nothing shown is selected.
        public void SetFocusAndEnsureSelectedItem()
        {
            SetFocus();
            if (m_Rows.Count > 0 && !m_Rows.Any(r => r != null && IsSelected(r.id))) Select(m_Rows[0]);
        }

        void Select(TreeViewItem item)
        {
            SetSelection(new List<int> { item.id });
            state.lastClickedID = item.id;
            SelectionChanged(GetSelection());
        }

        protected virtual void SelectionChanged(IList<int> selectedIds) { }
        protected virtual void DoubleClickedItem(int id) { }
        protected virtual bool CanMultiSelect(TreeViewItem item) => true;
        protected virtual bool CanStartDrag(CanStartDragArgs args) => false;

        // ---- renaming ----
        protected virtual bool CanRename(TreeViewItem item) => false;
        protected virtual void RenameEnded(RenameEndedArgs args) { }

        public bool BeginRename(TreeViewItem item)
        {
            if (item == null || !CanRename(item)) return false;
            m_RenamingItem = item;
            m_RenameText = item.displayName ?? "";
            return true;
        }

        void FinishRename(bool accepted)
        {
            var item = m_RenamingItem;
            m_RenamingItem = null;
            RenameEnded(new RenameEndedArgs { acceptedRename = accepted, itemID = item.id, originalName = item.displayName, newName = m_RenameText });
        }

        protected virtual Rect GetRenameRect(Rect rowRect, int row, TreeViewItem item)
        {
            float x = GetContentIndent(item) + extraSpaceBeforeIconAndLabel;
            return new Rect(rowRect.x + x, rowRect.y, Mathf.Max(0, rowRect.width - x), EditorGUIUtility.singleLineHeight);
        }

        // ---- geometry ----
        protected float GetFoldoutIndent(TreeViewItem item) => (hasSearch ? 0 : item.depth) * IndentWidth;
        protected float GetContentIndent(TreeViewItem item) => GetFoldoutIndent(item) + FoldoutWidth;

        protected void CenterRectUsingSingleLineHeight(ref Rect rect)
        {
            float h = EditorGUIUtility.singleLineHeight;
            if (rect.height > h)
            {
                rect.y += (rect.height - h) * 0.5f;
                rect.height = h;
            }
        }

        protected Rect GetCellRectForTreeFoldouts(Rect rowRect)
        {
            if (multiColumnHeader == null) return rowRect;
            int visible = Array.IndexOf(multiColumnHeader.state.visibleColumns, columnIndexForTreeFoldouts);
            return visible < 0 ? rowRect : multiColumnHeader.GetColumnRect(rowRect, visible);
        }

        // ---- drawing ----
        public virtual void OnGUI(Rect rect)
        {
            treeViewRect = rect;
            if (!isInitialized) return;
            HandleKeys();
            float y = rect.y;
            if (multiColumnHeader != null)
            {
                // The header always gets an xScroll of 0 and the rows sit in no scroll view, so
                // state.scrollPos goes unused, whereas Unity's TreeView scrolls the rows and
                // passes the horizontal scroll to the header.
                multiColumnHeader.OnGUI(new Rect(rect.x, y, rect.width, multiColumnHeader.height), 0);
                y += multiColumnHeader.height;
            }
            var rows = m_Rows.ToList();
            // RowGUI runs for every row, even those past the bottom of the rect, whereas Unity
            // calls it only for the rows in view.
            for (int i = 0; i < rows.Count; i++)
            {
                var item = rows[i];
                if (item == null) continue;
                var rowRect = new Rect(rect.x, y + i * rowHeight, rect.width, rowHeight);
                if (item.hasChildren && !hasSearch)
                {
                    bool expanded = GUIRecorder.Toggle(new GUIContent(item.displayName), IsExpanded(item.id), "Foldout");
                    if (expanded != IsExpanded(item.id)) SetExpanded(item.id, expanded);
                }
                RowGUI(new RowGUIArgs
                {
                    item = item, label = item.displayName, rowRect = rowRect, row = i, selected = IsSelected(item.id),
                    focused = HasFocus(), isRenaming = item == m_RenamingItem, header = multiColumnHeader
                });
            }
            if (m_RenamingItem != null)
            {
                GUIRecorder.SetNextControlName("Rename");
                string text = GUIRecorder.Text("TextField", null, m_RenameText);
                // Any change to the field's text ends the rename at once as accepted, so only one
                // edit is taken, whereas Unity keeps the field open until Enter or a click
                // elsewhere ends it.
                if (text != m_RenameText)
                {
                    m_RenameText = text;
                    FinishRename(true);
                }
            }
        }

        // The default row: the item's label, drawn as a selectable row.
        protected virtual void RowGUI(RowGUIArgs args)
        {
            if (!GUIRecorder.Button("TreeRow", new GUIContent(args.label ?? ""), args.selected ? "selected" : null)) return;
            SetFocus();
            if (args.selected) DoubleClickedItem(args.item.id);
            else Select(args.item);
        }

        void HandleKeys()
        {
            var e = Event.current;
            if (e == null || e.type != EventType.KeyDown) return;
            if (m_RenamingItem != null && e.keyCode == KeyCode.Escape) { FinishRename(false); e.Use(); return; }
            if (!HasFocus() || m_Rows.Count == 0) return;
            int current = m_Rows.ToList().FindIndex(r => r != null && r.id == state.lastClickedID && IsSelected(r.id));
            if (e.keyCode == KeyCode.UpArrow || e.keyCode == KeyCode.DownArrow)
            {
                int next = current < 0 ? 0 : Mathf.Clamp(current + (e.keyCode == KeyCode.UpArrow ? -1 : 1), 0, m_Rows.Count - 1);
                if (m_Rows[next] != null) Select(m_Rows[next]);
                e.Use();
            }
            else if (e.keyCode == KeyCode.F2 && current >= 0)
            {
                BeginRename(m_Rows[current]);
                e.Use();
            }
        }
    }
}
