/*
 * Editor tree view that lists database elements in three columns: a type icon, the name with an
 * enable toggle, and an editable description. The base TreeViewWithTreeModel builds the rows. If
 * the header has a sorted column, the top-level items are then reordered by the header's sort keys
 * and flattened back into the row list depth first. Toggling a row cascades its enabled state to
 * all descendants. A rename is rejected when another element in MainMenu.treeElements of the same
 * dbType already has that name.
 */
using System;
using System.Linq;
using UnityEditor;
using UnityEditor.IMGUI.Controls;
using UnityEngine;
using System.Collections.Generic;
using UnityTreeView;

namespace SyreTia
{
    class DbTreeView : UnityTreeView.TreeViewWithTreeModel<DbTreeElement>
    {

        public enum SortOption
        {
            Name,
            Description
        }
        const float kRowHeights = 20f;
        const float kToggleWidth = 18f;
        public bool showControls = true;

        enum MyColumns
        {
            Icon,
            Name,
            Description
        }


        /// <summary>
        /// Indexed by column number in MyColumns order; the icon column maps to Name, so every
        /// column index has a sort key.
        /// </summary>
        SortOption[] m_SortOptions =
        {
        SortOption.Name,
        SortOption.Name,
        SortOption.Description
    };

        public DbTreeView(TreeViewState state, MultiColumnHeader multicolumnHeader, TreeModel<DbTreeElement> model) : base(state, multicolumnHeader, model)
        {

            rowHeight = kRowHeights;
            // Foldouts go in the Name column (index 1), not the icon column.
            columnIndexForTreeFoldouts = 1;
            showAlternatingRowBackgrounds = true;
            showBorder = true;
            // With a single line height of 18 the offset would be (20 - 18) * 0.5 = 1.
            customFoldoutYOffset = (kRowHeights - EditorGUIUtility.singleLineHeight) * 0.5f; // center foldout in the row since we also center content. See RowGUI
            // Reserves room before the label for the toggle that CellGUI draws.
            extraSpaceBeforeIconAndLabel = kToggleWidth;
            multicolumnHeader.sortingChanged += OnSortingChanged;

            // Reload builds the rows through BuildRows, so the header's sort is applied straight
            // away.
            Reload();
        }


        protected override IList<TreeViewItem> BuildRows(TreeViewItem root)
        {
            var rows = base.BuildRows(root);
            // Sorting runs on every rebuild so the header's order survives reloads such as the one
            // after a rename.
            SortIfNeeded(root, rows);
            return rows;
        }

        void OnSortingChanged(MultiColumnHeader multiColumnHeader)
        {
            SortIfNeeded(rootItem, GetRows());
        }

        void SortIfNeeded(TreeViewItem root, IList<TreeViewItem> rows)
        {
            // With zero or one row there is nothing to reorder.
            if (rows.Count <= 1)
                return;

            if (multiColumnHeader.sortedColumnIndex == -1)
            {
                return; // No column to sort for (just use the order the data are in)
            }

            // Sort the roots of the existing tree
            SortByMultipleColumns();
            // Only the root's direct children are reordered; the row list is then rebuilt from the
            // tree so nested items follow their reordered parents.
            TreeToList(root, rows);
            Repaint();
        }

        void SortByMultipleColumns()
        {

            var sortedColumns = multiColumnHeader.state.sortedColumns;

            if (sortedColumns.Length == 0)
                return;

            var myTypes = rootItem.children.Cast<TreeViewItem<DbTreeElement>>();
            var orderedQuery = InitialOrder(myTypes, sortedColumns);
            // The first sorted column is the primary key; each later one in sortedColumns adds a
            // tie-breaker with its own direction, e.g. columns [1, 2] sort by name, then by
            // description for equal names.
            for (int i = 1; i < sortedColumns.Length; i++)
            {
                SortOption sortOption = m_SortOptions[sortedColumns[i]];
                bool ascending = multiColumnHeader.IsSortedAscending(sortedColumns[i]);

                switch (sortOption)
                {
                    case SortOption.Name:
                        orderedQuery = orderedQuery.ThenBy(l => l.data.name, ascending);
                        break;
                    case SortOption.Description:
                        orderedQuery = orderedQuery.ThenBy(l => l.data.description, ascending);
                        break;
                }
            }

            // Replacing rootItem.children is what changes the order; TreeToList reads it
            // afterwards.
            rootItem.children = orderedQuery.Cast<TreeViewItem>().ToList();
        }


        IOrderedEnumerable<TreeViewItem<DbTreeElement>> InitialOrder(IEnumerable<TreeViewItem<DbTreeElement>> myTypes, int[] history)
        {
            SortOption sortOption = m_SortOptions[history[0]];
            bool ascending = multiColumnHeader.IsSortedAscending(history[0]);
            switch (sortOption)
            {
                case SortOption.Name:
                    return myTypes.Order(l => l.data.name, ascending);
                case SortOption.Description:
                    return myTypes.Order(l => l.data.description, ascending);
            }
            // default
            return myTypes.Order(l => l.data.name, ascending);
        }

        /// <summary>
        /// Order must match the indices GetIconIndex returns: folder, scene, object, animation; the
        /// last entry is an empty texture.
        /// </summary>
        private static Texture2D[] s_TestIcons =
        {
        EditorGUIUtility.FindTexture ("Folder Icon"),
        EditorGUIUtility.IconContent ("Assets/DALTARA/Icons/studio.png").image as Texture2D,
        EditorGUIUtility.IconContent ("Assets/DALTARA/Icons/object.png").image as Texture2D,
        EditorGUIUtility.IconContent ("Assets/DALTARA/Icons/animation.png").image as Texture2D,
        new Texture2D(0,0)
    };

        int GetIconIndex(TreeViewItem<DbTreeElement> item)
        {
            // Depth-0 elements are drawn as folders whatever their dbType; deeper ones by dbType,
            // with unknown types using the object icon.
            if (item.data.originalDepth == 0)
            {
                return 0;
            }
            else
            {
                switch (item.data.dbType)
                {
                    case "Scene":
                        return 1;
                    case "Object3d":
                        return 2;
                    case "Animation":
                        return 3;
                    default:
                        return 2;
                }
            }
        }

        protected override void RowGUI(RowGUIArgs args)
        {
            var item = (TreeViewItem<DbTreeElement>)args.item;

            // Only visible columns are drawn; GetColumn maps each visible position back to its
            // MyColumns index, so hiding the icon column still routes cells correctly.
            for (int i = 0; i < args.GetNumVisibleColumns(); ++i)
            {
                CellGUI(args.GetCellRect(i), item, (MyColumns)args.GetColumn(i), ref args);
            }

        }

        void CellGUI(Rect cellRect, TreeViewItem<DbTreeElement> item, MyColumns column, ref RowGUIArgs args)
        {

            CenterRectUsingSingleLineHeight(ref cellRect);
            switch (column)
            {
                case MyColumns.Icon:
                    GUI.DrawTexture(cellRect, s_TestIcons[GetIconIndex(item)], ScaleMode.ScaleToFit);
                    break;
                case MyColumns.Name:
                    // Elements of type None get no toggle; the toggle sits at the item's indent
                    // and is skipped when it would extend past the cell, e.g. when the column is
                    // narrowed.
                    if (item.data.dbType != "None")
                    {
                        Rect toggleRect = cellRect;
                        toggleRect.x += GetContentIndent(item);
                        toggleRect.width = kToggleWidth;
                        if (toggleRect.xMax < cellRect.xMax)
                        {
                            bool enabled = item.data.enabled;
                            item.data.enabled = EditorGUI.Toggle(toggleRect, item.data.enabled);  // hide when outside cell rect 
                            // Only an actual change cascades, so ordinary repaints do not rewrite
                            // the descendants.
                            if (item.data.enabled != enabled)
                            {
                                Enable(item.data, item.data.enabled);
                            }
                        }
                    }

                    // Default icon and label
                    args.rowRect = cellRect;
                    // Moves the cell 2 pixels down before handing it to the base RowGUI, so the
                    // default foldout and label draw inside the Name cell.
                    args.rowRect.y += 2f;
                    base.RowGUI(args);
                    break;
                case MyColumns.Description:
                    // Depth-0 rows show no description; None-typed rows show it read-only.
                    if (item.data.originalDepth > 0)
                    {
                        if (item.data.dbType != "None")
                        {
                            item.data.description = EditorGUI.TextField(cellRect, item.data.description);

                        }
                        else
                        {
                            EditorGUI.LabelField(cellRect, item.data.description);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Sets mode on every descendant, depth first, skipping null children; the item itself is
        /// left alone because CellGUI has already set it.
        /// </summary>
        public void Enable(DbTreeElement item, bool mode)
        {
            if (item.hasChildren)
            {
                foreach (DbTreeElement child in item.children)
                {
                    if (child != null)
                    {
                        child.enabled = mode;
                        Enable(child, mode);
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search below from, returning the first element with that id or null; from
        /// itself is not tested.
        /// </summary>
        public DbTreeElement Find(DbTreeElement from, int id)
        {
            foreach (DbTreeElement element in from.children)
            {
                if (element.id == id)
                {
                    return element;
                }
                if (element.hasChildren)
                {
                    DbTreeElement ele = Find(element, id);
                    if (ele != null)
                    {
                        return ele;
                    }
                }
            }
            return null;
        }

        protected override bool CanStartDrag(CanStartDragArgs args)
        {
            return false;
        }

        protected override bool CanRename(TreeViewItem item)
        {
            TreeViewItem<DbTreeElement> tItem = (TreeViewItem<DbTreeElement>)item;
            if (tItem.data.dbType == "None")
            {
                return false;
            }
            // Renaming is refused for None types and when the name cell is 30 pixels wide or less.
            Rect renameRect = GetRenameRect(treeViewRect, 0, item);
            return renameRect.width > 30;
        }

        protected override void RenameEnded(RenameEndedArgs args)
        {
            if (args.acceptedRename)
            {
                DbTreeElement element = treeModel.Find(args.itemID);
                // The new name must be unique among elements of the same dbType in
                // MainMenu.treeElements, ignoring the element itself; on a clash a dialog is shown
                // and the old name stays.
                DbTreeElement found = MainMenu.treeElements.Find(x => x.id != element.id && x.dbType == element.dbType && x.name == args.newName);
                if (found != null)
                {
                    EditorUtility.DisplayDialog("Attenzione!", "Esiste già un " + element.dbType.ToString() + " di nome " + args.newName, "OK");
                    return;
                }

                element.name = args.newName;
                Reload();
            }
        }

        protected override Rect GetRenameRect(Rect rowRect, int row, TreeViewItem item)
        {
            // The rename field is placed over the foldout column's cell, vertically centred like
            // the row content.
            Rect cellRect = GetCellRectForTreeFoldouts(rowRect);
            CenterRectUsingSingleLineHeight(ref cellRect);
            return base.GetRenameRect(cellRect, row, item);
        }

        protected override bool CanMultiSelect(TreeViewItem item)
        {
            return true;
        }

        // All columns
        public static MultiColumnHeaderState CreateDefaultMultiColumnHeaderState(float treeViewWidth)
        {
            // Column order must match MyColumns; only Name has sorting enabled.
            var columns = new[]
            {
            new MultiColumnHeaderState.Column
            {
                headerContent = new GUIContent( EditorGUIUtility.FindTexture("FilterByLabel") ),
                contextMenuText = "Type",
                headerTextAlignment = TextAlignment.Center,
                canSort = false,
                width = 30,
                minWidth = 30,
                maxWidth = 60,
                autoResize = false,
                allowToggleVisibility = true
            },
            new MultiColumnHeaderState.Column
            {
                headerContent = new GUIContent("Name", "Click to Sort"),
                headerTextAlignment = TextAlignment.Left,
                sortedAscending = true,
                sortingArrowAlignment = TextAlignment.Center,
                width = 200,
                minWidth = 150,
                autoResize = false,
                allowToggleVisibility = false
            },
            new MultiColumnHeaderState.Column
            {
                headerContent = new GUIContent("Description"),
                headerTextAlignment = TextAlignment.Left,
                canSort = false,
                width = 250,
                minWidth = 100,
                autoResize = false,
                allowToggleVisibility = false
            }
        };
            return new MultiColumnHeaderState(columns);

        }

        /// <summary>
        /// Flattens the tree below root into result in depth-first pre-order, excluding root
        /// itself; children are pushed in reverse so they pop in order, e.g. A(A1,A2),B gives A,
        /// A1, A2, B.
        /// </summary>
        public static void TreeToList(TreeViewItem root, IList<TreeViewItem> result)
        {
            if (root == null)
            {
                throw new NullReferenceException("root");
            }
            if (result == null)
            {
                throw new NullReferenceException("result");
            }

            // result is emptied first, so a root with null children yields an empty row list.
            result.Clear();

            if (root.children == null)
                return;

            Stack<TreeViewItem> stack = new Stack<TreeViewItem>();
            for (int i = root.children.Count - 1; i >= 0; i--)
                stack.Push(root.children[i]);

            while (stack.Count > 0)
            {
                TreeViewItem current = stack.Pop();
                result.Add(current);

                // An item whose first child is null is added without descending into its children.
                if (current.hasChildren && current.children[0] != null)
                {
                    for (int i = current.children.Count - 1; i >= 0; i--)
                    {
                        stack.Push(current.children[i]);
                    }
                }
            }
        }
    }
}
