// Stand-in for Unity's UnityEditor.IMGUI.Controls.MultiColumnHeaderState: the columns of a multi-column tree
// view with their widths, visibility and sort order (the most recently sorted column first).
using System;
using System.Linq;
using UnityEngine;

namespace UnityEditor.IMGUI.Controls
{
    public class MultiColumnHeaderState
    {
        public class Column
        {
            public GUIContent headerContent = new GUIContent();
            public string contextMenuText;
            public TextAlignment headerTextAlignment = TextAlignment.Left;
            public TextAlignment sortingArrowAlignment = TextAlignment.Center;
            public bool sortedAscending = true, canSort = true, autoResize = true, allowToggleVisibility = true;
            public float width = 50, minWidth = 20, maxWidth = 1000000;
        }

        public Column[] columns;
        public int[] visibleColumns;
        public int[] sortedColumns = new int[0];

        public MultiColumnHeaderState(Column[] columns)
        {
            this.columns = columns;
            visibleColumns = Enumerable.Range(0, columns.Length).ToArray();
        }

        // Setting moves the column to the front of the sort history; -1 clears it.
        public int sortedColumnIndex
        {
            get => sortedColumns.Length > 0 ? sortedColumns[0] : -1;
            set => sortedColumns = value < 0 ? new int[0] : new[] { value }.Concat(sortedColumns.Where(c => c != value)).ToArray();
        }

        public static bool CanOverwriteSerializedFields(MultiColumnHeaderState source, MultiColumnHeaderState destination) =>
            source != null && destination != null && source.columns != null && destination.columns != null &&
            source.columns.Length == destination.columns.Length;

        // Keeps what the user changed (widths, sort directions, visible and sorted columns) in the new state.
        public static void OverwriteSerializedFields(MultiColumnHeaderState source, MultiColumnHeaderState destination)
        {
            if (!CanOverwriteSerializedFields(source, destination)) return;
            destination.visibleColumns = source.visibleColumns.ToArray();
            destination.sortedColumns = source.sortedColumns.ToArray();
            for (int i = 0; i < source.columns.Length; i++)
            {
                destination.columns[i].width = source.columns[i].width;
                destination.columns[i].sortedAscending = source.columns[i].sortedAscending;
            }
        }
    }
}
