// Stand-in for what a user does with Unity's UI Toolkit panels: the start's `show`, `click`, `drag`, `type` and `choose` act on every enabled UIDocument.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityStandIn;

namespace UnityEngine.UIElements
{
    internal class UIToolkitSystem : IUISystem
    {
        List<VisualElement> hovered = new List<VisualElement>();
        VisualElement lastClicked;
        int lastClickFrame;

        static IEnumerable<UIDocument> Documents()
            => UIDocument.Enabled.Where(d => d != null && d.isActiveAndEnabled).OrderByDescending(d => d.sortingOrder).ToList();

        // Visible elements, front document first, each tree in order; display:none subtrees are left out,
        // hidden elements too (their children may still be visible).
        static IEnumerable<(VisualElement element, int depth)> Visible(VisualElement e, int depth)
        {
            if (e.resolvedStyle.display == DisplayStyle.None) yield break;
            bool shown = e.resolvedStyle.visibility == Visibility.Visible;
            if (shown) yield return (e, depth);
            var children = e.contentContainer == e ? e.hierarchy.Children().Where(c => !c.isPart) : e.Children();
            foreach (var c in children)
                foreach (var d in Visible(c, shown ? depth + 1 : depth)) yield return d;
        }

        static IEnumerable<VisualElement> AllVisible() => Documents().SelectMany(d => Visible(d.rootVisualElement, 0).Select(v => v.element));

        public void Show(TextWriter w)
        {
            // Back to front; a document with nothing visible (a closed window) is left out.
            foreach (var doc in Documents().Reverse())
            {
                var root = doc.rootVisualElement;
                var lines = Visible(root, 0).Where(v => v.element != root).ToList();
                if (lines.Count == 0) continue;
                w.WriteLine($"[UI Toolkit] {doc.name} (sorting {doc.sortingOrder})");
                foreach (var (e, depth) in lines) w.WriteLine(new string(' ', 2 * Math.Max(depth, 1)) + Line(e));
            }
        }

        static string Line(VisualElement e)
        {
            string s = e.GetType().Name;
            if (!string.IsNullOrEmpty(e.name)) s += " #" + e.name;
            string value = e.Describe();
            if (!string.IsNullOrEmpty(value)) s += ": " + value.Replace("\n", "\\n");
            if (!e.enabledInHierarchy) s += " [disabled]";
            return s;
        }

        static string Text(VisualElement e)
            => e is TextElement t ? t.text : e is Toggle tg ? tg.text ?? tg.label : e is RadioButton r ? r.text ?? r.label : e is Foldout f ? f.text : null;

        static string Label(VisualElement e) => e.GetType().GetProperty("label")?.GetValue(e) as string;

        // By name first, then by the text it shows (a button's text, a row's label), then by a field's label,
        // then by a USS class.
        // "NAME#N" takes the Nth of them (windows built from one template repeat their names).
        static VisualElement Find(string name, Func<VisualElement, bool> kind)
        {
            int nth = 1, hash = name.LastIndexOf('#');
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out nth)) name = name.Substring(0, hash);
            else nth = 1;
            var all = AllVisible().Where(kind).ToList();
            var found = all.Where(e => e.name == name).ToList();
            if (found.Count == 0) found = all.Where(e => Text(e) == name).ToList();
            if (found.Count == 0) found = all.Where(e => Label(e) == name).ToList();
            if (found.Count == 0) found = all.Where(e => e.ClassListContains(name)).ToList();
            return nth >= 1 && nth <= found.Count ? found[nth - 1] : null;
        }

        public bool Click(string name)
        {
            var e = Find(name, _ => true);
            if (e == null) return false;
            if (!e.enabledInHierarchy) { Runtime.Log($"click: '{name}' is disabled"); return true; }
            if (e is Foldout f) e = f.Q<Toggle>();
            Hover(e);
            // A second click on the same element within half a second is a double click.
            int count = e == lastClicked && Runtime.FrameCount - lastClickFrame <= 0.5f / Runtime.FrameStep ? 2 : 1;
            lastClicked = e;
            lastClickFrame = Runtime.FrameCount;
            var at = e.worldBound.center;
            var mods = UISystems.Modifiers;
            Send(e, new MouseDownEvent { mousePosition = at, clickCount = count, modifiers = mods });
            Send(e, new PointerDownEvent { position = at, clickCount = count, modifiers = mods });
            Send(e, new MouseUpEvent { mousePosition = at, clickCount = count, modifiers = mods });
            Send(e, new PointerUpEvent { position = at, clickCount = count, modifiers = mods });
            Send(e, new ClickEvent { position = at, clickCount = count, modifiers = mods });
            return true;
        }

        // A press on the element, a move BY pixels and a release; the move and the release go to the element that
        // holds the mouse, if one took it.
        public bool Drag(string name, Vector2 by)
        {
            var e = Find(name, _ => true);
            if (e == null) return false;
            if (!e.enabledInHierarchy) { Runtime.Log($"drag: '{name}' is disabled"); return true; }
            Hover(e);
            Vector2 from = e.worldBound.center, to = from + by;
            var mods = UISystems.Modifiers;
            Send(e, new MouseDownEvent { mousePosition = from, clickCount = 1, modifiers = mods });
            Send(e, new PointerDownEvent { position = from, clickCount = 1, modifiers = mods });
            // One move covers the whole distance, while a real drag in Unity gives a move event
            // for each frame the pointer moves.
            Send(Holder(e), new MouseMoveEvent { mousePosition = to, mouseDelta = by, pressedButtons = 1, modifiers = mods });
            Send(Holder(e), new PointerMoveEvent { position = to, deltaPosition = by, pressedButtons = 1, modifiers = mods });
            Send(Holder(e), new MouseUpEvent { mousePosition = to, modifiers = mods });
            Send(Holder(e), new PointerUpEvent { position = to, modifiers = mods });
            return true;
        }

        static VisualElement Holder(VisualElement e) => MouseCaptureController.Captured as VisualElement ?? e;

        static void Send(VisualElement target, EventBase e)
        {
            e.target = target;
            target.SendEvent(e);
        }

        // The pointer moves onto the element: leave what it leaves, enter what it enters.
        void Hover(VisualElement e)
        {
            // Only mouse enter, leave, over and out events are sent, while Unity also sends the
            // matching PointerEnter, PointerLeave, PointerOver and PointerOut events.
            var path = new List<VisualElement>();
            for (var p = e; p != null; p = p.parent) path.Insert(0, p);
            foreach (var old in hovered.AsEnumerable().Reverse().Where(h => !path.Contains(h)))
                Send(old, new MouseLeaveEvent { mousePosition = e.worldBound.center });
            if (hovered.Count > 0 && hovered.Last() != e) Send(hovered.Last(), new MouseOutEvent { mousePosition = e.worldBound.center });
            foreach (var now in path.Where(p => !hovered.Contains(p)))
                Send(now, new MouseEnterEvent { mousePosition = e.worldBound.center });
            if (hovered.Count == 0 || hovered.Last() != e) Send(e, new MouseOverEvent { mousePosition = e.worldBound.center });
            hovered = path;
        }

        public bool Type(string name, string text)
        {
            var e = Find(name, x => x is INotifyValueChanged<string> && !(x is DropdownField));
            if (e == null) return false;
            if (!e.enabledInHierarchy || e is TextField tf && tf.isReadOnly) { Runtime.Log($"type: '{name}' is not editable"); return true; }
            // The whole text replaces the value in one change, while typing in Unity inserts at
            // the cursor, and a field that is not delayed changes with each keystroke.
            e.Focus();
            ((INotifyValueChanged<string>)e).value = text;
            e.Blur();
            return true;
        }

        public bool Choose(string name, string value)
        {
            var e = Find(name, x => x is ListView || x.GetType().GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(INotifyValueChanged<>)));
            if (e == null) return false;
            if (!e.enabledInHierarchy) { Runtime.Log($"choose: '{name}' is disabled"); return true; }
            bool ok = true;
            switch (e)
            {
                case DropdownField d:
                    int di = IndexIn(d.choices, value);
                    if (ok = di >= 0) d.value = d.choices[di];
                    break;
                case RadioButtonGroup g:
                    int gi = IndexIn(g.choices.ToList(), value);
                    if (ok = gi >= 0) g.value = gi;
                    break;
                case ListView l:
                    var items = l.itemsSource?.Cast<object>().Select(o => o?.ToString()).ToList() ?? new List<string>();
                    var rowTexts = l.Children().Select(Text).ToList();
                    int li = IndexIn(items, value);
                    if (li < 0) li = IndexIn(rowTexts, value);
                    if (ok = li >= 0) l.selectedIndex = li;
                    break;
                case INotifyValueChanged<float> f:
                    if (ok = float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var fv)) f.value = fv;
                    break;
                case INotifyValueChanged<int> i:
                    if (ok = int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var iv)) i.value = iv;
                    break;
                case INotifyValueChanged<bool> b:
                    var bv = value.ToLowerInvariant();
                    if (ok = bv == "true" || bv == "false" || bv == "on" || bv == "off") b.value = bv == "true" || bv == "on";
                    break;
                case INotifyValueChanged<string> s:
                    s.value = value;
                    break;
                default:
                    ok = false;
                    break;
            }
            if (!ok) Runtime.Log($"choose: '{value}' is not a value of '{name}'");
            return true;
        }

        // The choice with that text (any case), or a number taken as its index.
        static int IndexIn(List<string> choices, string value)
        {
            if (choices == null) return -1;
            int i = choices.IndexOf(value);
            if (i < 0) i = choices.FindIndex(c => string.Equals(c, value, StringComparison.OrdinalIgnoreCase));
            if (i < 0 && int.TryParse(value, out var n) && n >= 0 && n < choices.Count) i = n;
            return i;
        }

        // After each frame, as Unity does after its layout pass: elements whose layout changed get a GeometryChangedEvent.
        internal static void ReportGeometry()
        {
            foreach (var doc in Documents()) Report(doc.rootVisualElement);
        }

        static void Report(VisualElement e)
        {
            var now = e.layout;
            var before = e.reportedLayout;
            if (before == null || before.Value != now)
            {
                e.reportedLayout = now;
                using (var evt = GeometryChangedEvent.GetPooled(before ?? Rect.zero, now))
                {
                    evt.target = e;
                    e.SendEvent(evt);
                }
            }
            foreach (var c in e.hierarchy.Children()) Report(c);
        }
    }
}
