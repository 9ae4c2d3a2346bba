// Stand-in for Unity's UI Toolkit ListView (UnityEngine.UIElements): one row a source item, made with makeItem and bound with bindItem; clicking a row selects it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public class ListView : VisualElement
    {
        public static readonly string ussClassName = "unity-list-view";
        public static readonly string itemUssClassName = "unity-list-view__item";
        public static readonly string itemSelectedVariantUssClassName = "unity-collection-view__item--selected";

        readonly ScrollView scrollView = new ScrollView { name = "unity-list-view__scroll-view" };
        readonly List<int> selection = new List<int>();
        readonly List<VisualElement> rows = new List<VisualElement>();
        IList source;

        public ListView()
        {
            AddToClassList(ussClassName);
            hierarchy.Add(scrollView);
            focusable = true;
        }

        public ListView(IList itemsSource, float itemHeight = -1, Func<VisualElement> makeItem = null, Action<VisualElement, int> bindItem = null) : this()
        {
            if (itemHeight >= 0) fixedItemHeight = itemHeight;
            this.makeItem = makeItem;
            this.bindItem = bindItem;
            this.itemsSource = itemsSource;
        }

        public override VisualElement contentContainer => scrollView.contentContainer;
        public ScrollView scrollViewElement => scrollView;

        public IList itemsSource { get => source; set { source = value; selection.Clear(); Rebuild(); } }
        public Func<VisualElement> makeItem { get; set; }
        public Action<VisualElement, int> bindItem { get; set; }
        public Action<VisualElement, int> unbindItem { get; set; }
        public Action<VisualElement> destroyItem { get; set; }
        public float fixedItemHeight { get; set; } = 22;
        public SelectionType selectionType { get; set; } = SelectionType.Single;
        public bool showBorder { get; set; }
        public bool reorderable { get; set; }
        public bool showAlternatingRowBackgrounds { get; set; }

        public event Action<IEnumerable<object>> onItemsChosen;
        public event Action<IEnumerable<object>> itemsChosen { add => onItemsChosen += value; remove => onItemsChosen -= value; }
        public event Action<IEnumerable<object>> onSelectionChange;
        public event Action<IEnumerable<object>> selectionChanged { add => onSelectionChange += value; remove => onSelectionChange -= value; }
        public event Action<IEnumerable<int>> onSelectedIndicesChange;
        public event Action<IEnumerable<int>> selectedIndicesChanged { add => onSelectedIndicesChange += value; remove => onSelectedIndicesChange -= value; }

        public int selectedIndex { get => selection.Count == 0 ? -1 : selection[0]; set => SetSelection(value); }
        public IEnumerable<int> selectedIndices => selection.ToArray();
        public object selectedItem => selectedIndex >= 0 && source != null && selectedIndex < source.Count ? source[selectedIndex] : null;
        public IEnumerable<object> selectedItems => selection.Where(i => source != null && i < source.Count).Select(i => source[i]).ToArray();

        // Makes one row an item (the default row is a Label showing the item's text).
        public void Rebuild()
        {
            for (int i = 0; i < rows.Count; i++) unbindItem?.Invoke(rows[i], i);
            foreach (var r in rows) { destroyItem?.Invoke(r); r.RemoveFromHierarchy(); }
            rows.Clear();
            if (source == null) return;
            // One row is made and kept for every source item, so row count equals item count;
            // Unity's ListView virtualises and makes only enough rows for the visible area.
            for (int i = 0; i < source.Count; i++)
            {
                var row = makeItem != null ? makeItem() : new Label();
                row.AddToClassList(itemUssClassName);
                row.style.height = fixedItemHeight;
                row.RegisterCallback<ClickEvent>(OnRowClicked);
                rows.Add(row);
                scrollView.Add(row);
            }
            RefreshItems();
        }

        public void RefreshItems()
        {
            if (source == null || rows.Count != source.Count) { Rebuild(); return; }
            for (int i = 0; i < rows.Count; i++) RefreshItem(i);
        }

        public void Refresh() => RefreshItems();

        public void RefreshItem(int index)
        {
            if (index < 0 || index >= rows.Count) return;
            var row = rows[index];
            if (bindItem != null) bindItem(row, index);
            else if (row is Label label) label.text = source[index]?.ToString() ?? "";
            row.EnableInClassList(itemSelectedVariantUssClassName, selection.Contains(index));
        }

        void OnRowClicked(ClickEvent evt)
        {
            int index = rows.IndexOf(evt.currentTarget as VisualElement);
            if (index < 0) return;
            // Only Ctrl toggles a row in Multiple mode here; Shift-click range selection, which
            // Unity's ListView supports, is not handled and falls through to a single selection.
            if (selectionType == SelectionType.Multiple && evt.ctrlKey)
            {
                if (selection.Contains(index)) RemoveFromSelection(index); else AddToSelection(index);
            }
            else SetSelection(index);
            // Items are chosen only by a double click here; Unity's ListView also raises
            // itemsChosen when Submit (Enter) is pressed on a selection.
            if (evt.clickCount >= 2) onItemsChosen?.Invoke(new[] { source[index] });
        }

        public void SetSelection(int index) => SetSelection(index < 0 ? new int[0] : new[] { index });
        public void SetSelection(IEnumerable<int> indices) => ChangeSelection(indices, true);
        public void SetSelectionWithoutNotify(IEnumerable<int> indices) => ChangeSelection(indices, false);
        public void AddToSelection(int index) => SetSelection(selection.Append(index).ToArray());
        public void RemoveFromSelection(int index) => SetSelection(selection.Where(i => i != index).ToArray());
        public void ClearSelection() => SetSelection(new int[0]);

        void ChangeSelection(IEnumerable<int> indices, bool notify)
        {
            if (selectionType == SelectionType.None) return;
            var wanted = indices.Where(i => source != null && i >= 0 && i < source.Count).Distinct().ToList();
            if (selectionType == SelectionType.Single && wanted.Count > 1) wanted = wanted.Take(1).ToList();
            if (wanted.SequenceEqual(selection)) return;
            selection.Clear();
            selection.AddRange(wanted);
            for (int i = 0; i < rows.Count; i++) rows[i].EnableInClassList(itemSelectedVariantUssClassName, selection.Contains(i));
            if (!notify) return;
            onSelectedIndicesChange?.Invoke(selectedIndices);
            onSelectionChange?.Invoke(selectedItems);
        }

        public void ScrollToItem(int index) { if (index >= 0 && index < rows.Count) scrollView.ScrollTo(rows[index]); }

        internal bool IsRow(VisualElement e, out int index) { index = rows.IndexOf(e); return index >= 0; }

        internal override string Describe() => $"{source?.Count ?? 0} items" + (selection.Count > 0 ? ", selected " + string.Join(",", selection) : "");
    }
}
