// Stand-in for Unity's UI Toolkit UQuery (UQueryExtensions, UQueryBuilder<T>): finds elements by type, name and class, depth first, the root included.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public static class UQueryExtensions
    {
        public static VisualElement Q(this VisualElement e, string name = null, string className = null) => e.Query<VisualElement>(name, className).First();
        public static T Q<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement => e.Query<T>(name, className).First();
        public static UQueryBuilder<VisualElement> Query(this VisualElement e, string name = null, string className = null) => e.Query<VisualElement>(name, className);
        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
            => new UQueryBuilder<T>(e, name, className == null ? null : new[] { className });
    }

    public struct UQueryBuilder<T> where T : VisualElement
    {
        readonly VisualElement root;
        readonly string name;
        readonly string[] classes;

        public UQueryBuilder(VisualElement root, string name, string[] classes)
        {
            this.root = root;
            this.name = name;
            this.classes = classes?.Where(c => c != null).ToArray();
        }

        static IEnumerable<VisualElement> Walk(VisualElement e)
        {
            yield return e;
            foreach (var c in e.hierarchy.Children())
                foreach (var d in Walk(c)) yield return d;
        }

        bool Matches(VisualElement e)
        {
            if (!(e is T)) return false;
            if (name != null && e.name != name) return false;
            if (classes != null) foreach (var c in classes) if (!e.ClassListContains(c)) return false;
            return true;
        }

        IEnumerable<T> All()
        {
            if (root == null) return Enumerable.Empty<T>();
            var self = this;
            return Walk(root).Where(self.Matches).Cast<T>();
        }

        public UQueryBuilder<T> Name(string n) => new UQueryBuilder<T>(root, n, classes);
        public UQueryBuilder<T> Class(string c) => new UQueryBuilder<T>(root, name, (classes ?? new string[0]).Append(c).ToArray());
        public T First() => All().FirstOrDefault();
        public T Last() => All().LastOrDefault();
        public T AtIndex(int index) => All().ElementAtOrDefault(index);
        public List<T> ToList() => All().ToList();
        public void ToList(List<T> results) => results.AddRange(All());
        public void ForEach(Action<T> funcCall) { foreach (var e in All().ToList()) funcCall(e); }
        public List<T2> ForEach<T2>(Func<T, T2> funcCall) => All().Select(funcCall).ToList();
        /// <summary>
        /// Build returns the builder itself in this stub; in Unity it returns a
        /// UQueryState&lt;T&gt;, which holds the finished query.
        /// </summary>
        public UQueryBuilder<T> Build() => this;
    }
}
