// Stand-in plumbing (no Unity counterpart): reaches the uGUI and TMPro controls for the start's show/click/type/choose.
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityStandIn.UI
{
    public sealed class UGUISystem : IUISystem
    {
        [ModuleInitializer]
        internal static void Register()
        {
            UISystems.Register(new UGUISystem(), 1);
        }

        // Enabled, active in the hierarchy and not under a CanvasGroup faded to nothing.
        static bool Visible(Behaviour b)
        {
            if (b == null || !b.enabled || !b.gameObject.activeInHierarchy) return false;
            for (Transform t = b.transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled && g.alpha <= 0f) return false;
            }
            return true;
        }

        static List<MonoBehaviour> VisibleBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>())
            {
                if (Visible(b)) list.Add(b);
            }
            return list;
        }

        static string PathOf(Transform t)
        {
            return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
        }

        // A name matches the GameObject's name or the end of its path ("Row3/EditBtn"); exact case first.
        // "NAME#N" takes the Nth match only (rows cloned from one prefab share their names).
        static List<GameObject> Named(List<MonoBehaviour> candidates, string name)
        {
            int hash = name.LastIndexOf('#');
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out int nth))
            {
                List<GameObject> all = Named(candidates, name.Substring(0, hash));
                return nth >= 1 && nth <= all.Count ? new List<GameObject> { all[nth - 1] } : new List<GameObject>();
            }
            var found = new List<GameObject>();
            foreach (bool ignoreCase in new[] { false, true })
            {
                var cmp = ignoreCase ? System.StringComparison.OrdinalIgnoreCase : System.StringComparison.Ordinal;
                foreach (MonoBehaviour b in candidates)
                {
                    string path = PathOf(b.transform);
                    if ((string.Equals(path, name, cmp) || path.EndsWith("/" + name, cmp)) && !found.Contains(b.gameObject))
                        found.Add(b.gameObject);
                }
                if (found.Count > 0) break;
            }
            return found;
        }

        public void Show(TextWriter w)
        {
            var shown = new Dictionary<Transform, List<string>>();
            foreach (MonoBehaviour b in VisibleBehaviours())
            {
                if (!(b is IShownControl c)) continue;
                string line = c.Shown;
                if (line == null) continue;
                if (!shown.TryGetValue(b.transform, out List<string> lines)) shown[b.transform] = lines = new List<string>();
                lines.Add(line);
            }
            if (shown.Count == 0) return;

            // Every ancestor of a shown object is kept, so the output is a tree.
            var keep = new HashSet<Transform>();
            var roots = new List<Transform>();
            foreach (Transform s in shown.Keys)
            {
                for (Transform t = s; t != null; t = t.parent)
                {
                    if (!keep.Add(t)) break;
                    if (t.parent == null) roots.Add(t);
                }
            }
            w.WriteLine("uGUI:");
            foreach (Transform r in roots) Print(w, r, 1, keep, shown);
        }

        static void Print(TextWriter w, Transform t, int depth, HashSet<Transform> keep, Dictionary<Transform, List<string>> shown)
        {
            string line = new string(' ', depth * 2) + t.name;
            if (shown.TryGetValue(t, out List<string> lines)) line += ": " + string.Join("; ", lines);
            w.WriteLine(line.Replace("\r", "").Replace("\n", "\\n"));
            for (int i = 0; i < t.childCount; i++)
            {
                Transform child = t.GetChild(i);
                if (keep.Contains(child)) Print(w, child, depth + 1, keep, shown);
            }
        }

        // A click is pointer down, up and click on the first visible object of that name that takes one.
        public bool Click(string name)
        {
            var candidates = new List<MonoBehaviour>();
            foreach (MonoBehaviour b in VisibleBehaviours())
            {
                if (b is Selectable s && !s.IsInteractable()) continue;
                if (b is IPointerClickHandler || b is IPointerDownHandler || b is IPointerUpHandler) candidates.Add(b);
            }
            List<GameObject> found = Named(candidates, name);
            if (found.Count == 0) return false;
            GameObject go = found[0];
            // Unlike a Unity click, which comes from input through raycasts and the input module,
            // here the three events go straight to the found object, with a PointerEventData whose
            // position, delta and dragging stay at their defaults.
            var data = new PointerEventData(EventSystem.current);
            foreach (IPointerDownHandler h in Handlers<IPointerDownHandler>(go)) h.OnPointerDown(data);
            foreach (IPointerUpHandler h in Handlers<IPointerUpHandler>(go)) h.OnPointerUp(data);
            foreach (IPointerClickHandler h in Handlers<IPointerClickHandler>(go)) h.OnPointerClick(data);
            return true;
        }

        static List<T> Handlers<T>(GameObject go) where T : class
        {
            var list = new List<T>();
            foreach (MonoBehaviour b in go.GetComponents<MonoBehaviour>())
            {
                if (b is T h && b.enabled) list.Add(h);
            }
            return list;
        }

        public bool Type(string name, string text)
        {
            foreach (IShownControl c in Controls(name))
            {
                if (c.Type(text)) return true;
            }
            return false;
        }

        public bool Choose(string name, string value)
        {
            foreach (IShownControl c in Controls(name))
            {
                if (c.Choose(value)) return true;
            }
            return false;
        }

        static List<IShownControl> Controls(string name)
        {
            var candidates = new List<MonoBehaviour>();
            foreach (MonoBehaviour b in VisibleBehaviours())
            {
                if (b is IShownControl) candidates.Add(b);
            }
            var controls = new List<IShownControl>();
            foreach (GameObject go in Named(candidates, name))
            {
                foreach (MonoBehaviour b in go.GetComponents<MonoBehaviour>())
                {
                    if (b is IShownControl c && candidates.Contains(b)) controls.Add(c);
                }
            }
            return controls;
        }
    }
}
