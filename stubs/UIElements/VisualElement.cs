// Stand-in for Unity's UI Toolkit VisualElement (UnityEngine.UIElements): a real element tree with names, classes, inline style, enabled state, a plain layout and event dispatch.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public partial class VisualElement : Focusable
    {
        public static readonly string disabledUssClassName = "unity-disabled";

        readonly List<VisualElement> children = new List<VisualElement>();
        readonly List<string> classes = new List<string>();
        VisualElement hierarchyParent;
        bool enabledSelfValue = true;
        internal IPanel elementPanel;          // set on the root of a UIDocument

        public VisualElement()
        {
            style = new InlineStyle();
            transform = new ElementTransform();
            resolvedStyle = new ResolvedStyle(this);
            styleSheets = new VisualElementStyleSheetSet();
        }

        public string name { get; set; }
        public object userData { get; set; }
        public string tooltip { get; set; }
        public string viewDataKey { get; set; }
        public PickingMode pickingMode { get; set; }
        public IStyle style { get; }
        public IResolvedStyle resolvedStyle { get; }
        public ITransform transform { get; }
        public VisualElementStyleSheetSet styleSheets { get; }
        public Hierarchy hierarchy => new Hierarchy(this);

        // ---- tree ----
        public virtual VisualElement contentContainer => this;
        public VisualElement parent => hierarchyParent;
        public IPanel panel { get { var e = this; while (e.hierarchyParent != null) e = e.hierarchyParent; return e.elementPanel; } }

        public void Add(VisualElement child)
        {
            if (contentContainer == this) hierarchy.Add(child); else contentContainer?.Add(child);
        }
        public void Insert(int index, VisualElement element)
        {
            if (contentContainer == this) hierarchy.Insert(index, element); else contentContainer?.Insert(index, element);
        }
        public void Remove(VisualElement element)
        {
            if (contentContainer == this) hierarchy.Remove(element); else contentContainer?.Remove(element);
        }
        public void RemoveAt(int index)
        {
            if (contentContainer == this) hierarchy.RemoveAt(index); else contentContainer?.RemoveAt(index);
        }
        public void Clear()
        {
            if (contentContainer == this) hierarchy.Clear(); else contentContainer?.Clear();
        }
        public void RemoveFromHierarchy() => hierarchyParent?.hierarchy.Remove(this);

        public int childCount => contentContainer == this ? children.Count : contentContainer?.childCount ?? 0;
        public VisualElement this[int key] => ElementAt(key);
        public VisualElement ElementAt(int index) => contentContainer == this ? children[index] : contentContainer[index];
        public int IndexOf(VisualElement element) => contentContainer == this ? children.IndexOf(element) : contentContainer?.IndexOf(element) ?? -1;
        /// <summary>
        /// Hands out a copy, so the caller may change the tree while walking it; Unity returns the
        /// live child list, which must not change during the walk.
        /// </summary>
        public IEnumerable<VisualElement> Children() => contentContainer == this ? children.ToArray() : contentContainer?.Children() ?? Enumerable.Empty<VisualElement>();
        public bool Contains(VisualElement child) { for (var e = child; e != null; e = e.hierarchyParent) if (e == this) return true; return false; }

        public void BringToFront() { var p = hierarchyParent; if (p == null) return; p.children.Remove(this); p.children.Add(this); }
        public void SendToBack() { var p = hierarchyParent; if (p == null) return; p.children.Remove(this); p.children.Insert(0, this); }
        public void PlaceBehind(VisualElement sibling) => PlaceNear(sibling, 0);
        public void PlaceInFront(VisualElement sibling) => PlaceNear(sibling, 1);
        void PlaceNear(VisualElement sibling, int offset)
        {
            // Here the element is taken from any parent and inserted beside the sibling, and a
            // null sibling throws ArgumentException; Unity throws unless both elements already
            // share one parent.
            var p = sibling?.hierarchyParent;
            if (p == null) throw new ArgumentException("Cannot place an element next to one that has no parent");
            RemoveFromHierarchy();
            p.hierarchy.Insert(p.children.IndexOf(sibling) + offset, this);
        }

        // The element's own children, including the parts that a control builds, whatever contentContainer says.
        public struct Hierarchy
        {
            readonly VisualElement owner;
            internal Hierarchy(VisualElement owner) { this.owner = owner; }
            public VisualElement parent => owner.hierarchyParent;
            public int childCount => owner.children.Count;
            public VisualElement this[int index] => owner.children[index];
            public VisualElement ElementAt(int index) => owner.children[index];
            public int IndexOf(VisualElement e) => owner.children.IndexOf(e);
            public IEnumerable<VisualElement> Children() => owner.children.ToArray();
            public void Add(VisualElement child) => Insert(owner.children.Count, child);
            public void Insert(int index, VisualElement child)
            {
                if (child == null) throw new ArgumentNullException(nameof(child));
                if (child == owner || child.Contains(owner)) throw new InvalidOperationException("Cannot insert an element into itself or its children");
                if (child.hierarchyParent == owner) { int old = owner.children.IndexOf(child); owner.children.RemoveAt(old); if (old < index) index--; }
                else child.RemoveFromHierarchy();
                owner.children.Insert(Math.Min(index, owner.children.Count), child);
                child.hierarchyParent = owner;
            }
            public void Remove(VisualElement child)
            {
                if (child == null || child.hierarchyParent != owner) throw new ArgumentException("This VisualElement is not my child");
                owner.children.Remove(child);
                child.hierarchyParent = null;
            }
            public void RemoveAt(int index) => Remove(owner.children[index]);
            public void Clear() { foreach (var c in owner.children.ToArray()) Remove(c); }
        }

        // ---- classes ----
        public void AddToClassList(string className) { if (!string.IsNullOrEmpty(className) && !classes.Contains(className)) classes.Add(className); }
        public void RemoveFromClassList(string className) => classes.Remove(className);
        public bool ClassListContains(string cls) => classes.Contains(cls);
        public void ToggleInClassList(string className) { if (classes.Contains(className)) classes.Remove(className); else classes.Add(className); }
        public void EnableInClassList(string className, bool enable) { if (enable) AddToClassList(className); else RemoveFromClassList(className); }
        public void ClearClassList() => classes.Clear();
        public IEnumerable<string> GetClasses() => classes.ToArray();

        // ---- state ----
        public bool enabledSelf => enabledSelfValue;
        public bool enabledInHierarchy => enabledSelfValue && (hierarchyParent == null || hierarchyParent.enabledInHierarchy);
        public void SetEnabled(bool value)
        {
            enabledSelfValue = value;
            EnableInClassList(disabledUssClassName, !value);
        }
        public bool visible
        {
            get => resolvedStyle.visibility == Visibility.Visible;
            set => style.visibility = value ? Visibility.Visible : Visibility.Hidden;
        }
        /// <summary>
        /// Does nothing here; in Unity it asks the panel to redraw the element.
        /// </summary>
        public void MarkDirtyRepaint() { }

        // ---- events ----
        internal override void Dispatch(EventBase e)
        {
            var target = e.target as VisualElement ?? this;
            var path = new List<VisualElement>();
            for (var p = target.hierarchyParent; p != null; p = p.hierarchyParent) path.Insert(0, p);
            bool Skip(VisualElement ve) => e.skipDisabled && !ve.enabledInHierarchy;
            if (e.tricklesDown)
                foreach (var ve in path)
                {
                    if (e.isPropagationStopped) break;
                    if (!Skip(ve)) ve.Invoke(e, PropagationPhase.TrickleDown);
                }
            if (!e.isPropagationStopped && !Skip(target)) target.Invoke(e, PropagationPhase.AtTarget);
            if (e.bubbles)
                for (int i = path.Count - 1; i >= 0; i--)
                {
                    if (e.isPropagationStopped) break;
                    if (!Skip(path[i])) path[i].Invoke(e, PropagationPhase.BubbleUp);
                }
            e.currentTarget = null;
            e.propagationPhase = PropagationPhase.None;
            if (!e.isDefaultPrevented && !Skip(target)) target.ExecuteDefaultAction(e);
        }

        // What a control does itself once its callbacks have run (a button press, a toggle flip...).
        protected virtual void ExecuteDefaultAction(EventBase evt) { }

        public T GetFirstAncestorOfType<T>() where T : class
        {
            for (var p = hierarchyParent; p != null; p = p.hierarchyParent) if (p is T t) return t;
            return null;
        }

        // For the start's `show`: the text or value that a user would read on this element.
        internal virtual string Describe() => null;
        // A part that a control builds for itself (a field's label or input); `show` does not list it.
        internal bool isPart;
        // The layout last reported through GeometryChangedEvent.
        internal Rect? reportedLayout;

        /// <summary>
        /// Gives only the type and name; Unity's ToString also appends the layout and the world
        /// bound.
        /// </summary>
        public override string ToString() => GetType().Name + (string.IsNullOrEmpty(name) ? "" : " " + name);
    }
}
