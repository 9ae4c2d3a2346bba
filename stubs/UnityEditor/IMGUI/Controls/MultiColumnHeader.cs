// Stand-in for Unity's UnityEditor.IMGUI.Controls.MultiColumnHeader: draws a header button per visible column;
// clicking a sortable one sorts by it (again: flips its direction) and raises sortingChanged.
using UnityEngine;
using UnityStandIn;

namespace UnityEditor.IMGUI.Controls
{
    public class MultiColumnHeader
    {
        public delegate void HeaderCallback(MultiColumnHeader multiColumnHeader);

        public event HeaderCallback sortingChanged;
        public MultiColumnHeaderState state { get; set; }
        public float height { get; set; } = 27f;

        public MultiColumnHeader(MultiColumnHeaderState state) { this.state = state; }

        public int sortedColumnIndex
        {
            get => state.sortedColumnIndex;
            set
            {
                if (value == state.sortedColumnIndex) return;
                state.sortedColumnIndex = value;
                OnSortingChanged();
            }
        }

        public bool IsSortedAscending(int columnIndex) => state.columns[columnIndex].sortedAscending;

        public void SetSorting(int columnIndex, bool sortAscending)
        {
            state.columns[columnIndex].sortedAscending = sortAscending;
            state.sortedColumnIndex = columnIndex;
            OnSortingChanged();
        }

        protected virtual void OnSortingChanged() => sortingChanged?.Invoke(this);

        // The rect of the n-th visible column, the columns laid side by side from the rect's left.
        public Rect GetColumnRect(Rect rect, int visibleColumnIndex)
        {
            float x = rect.x;
            for (int i = 0; i < visibleColumnIndex; i++) x += state.columns[state.visibleColumns[i]].width;
            return new Rect(x, rect.y, state.columns[state.visibleColumns[visibleColumnIndex]].width, rect.height);
        }

        // Keeps every column inside its minimum and maximum width.
        public void ResizeToFit()
        {
            foreach (var c in state.columns) c.width = Mathf.Clamp(c.width, c.minWidth, Mathf.Max(c.minWidth, c.maxWidth));
        }

        public virtual void OnGUI(Rect rect, float xScroll)
        {
            foreach (int i in state.visibleColumns)
            {
                var c = state.columns[i];
                var label = new GUIContent(c.headerContent.text.Length > 0 ? c.headerContent.text : c.contextMenuText ?? "");
                string sort = sortedColumnIndex == i ? (c.sortedAscending ? "ascending" : "descending") : null;
                if (GUIRecorder.Button("HeaderColumn", label, sort) && c.canSort)
                {
                    if (sortedColumnIndex == i) SetSorting(i, !c.sortedAscending);
                    else sortedColumnIndex = i;
                }
            }
        }
    }
}
