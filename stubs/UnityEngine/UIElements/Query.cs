// Stand-in for the game engine's UI Toolkit (UnityEngine.UIElements), written from the program's calls: Q/Query over
// an element and its descendants, matched by type, name and class.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public struct UQueryBuilder<T> : IEquatable<UQueryBuilder<T>> where T : VisualElement
    {
        private readonly VisualElement _root;
        private readonly List<Func<VisualElement, bool>> _rules;

        public UQueryBuilder(VisualElement visualElement)
        {
            _root = visualElement;
            _rules = new List<Func<VisualElement, bool>>();
        }

        private UQueryBuilder<T> With(Func<VisualElement, bool> rule)
        {
            _rules.Add(rule);
            return this;
        }

        public UQueryBuilder<T> Class(string classname) => With(e => e.ClassListContains(classname));
        public UQueryBuilder<T> Name(string id) => With(e => e.name == id);

        /// <summary>
        /// This returns the builder itself, while the engine's Build gives a separate
        /// UQueryState&lt;T&gt;; in this stub, ToList, First and ForEach run straight on the
        /// builder.
        /// </summary>
        public UQueryBuilder<T> Build() => this;

        private bool Matches(VisualElement e)
        {
            if (!(e is T)) return false;
            foreach (var r in _rules)
            {
                if (!r(e)) return false;
            }
            return true;
        }

        /// <summary>The matches in depth-first order, the root element included.</summary>
        private void Collect(VisualElement e, List<T> into, bool firstOnly)
        {
            if (firstOnly && into.Count > 0) return;
            if (Matches(e)) into.Add((T)e);
            for (var i = 0; i < e.hierarchy.childCount; i++) Collect(e.hierarchy[i], into, firstOnly);
        }

        public List<T> ToList()
        {
            var list = new List<T>();
            if (_root != null) Collect(_root, list, false);
            return list;
        }

        public T First()
        {
            var list = new List<T>();
            if (_root != null) Collect(_root, list, true);
            return list.Count > 0 ? list[0] : null;
        }

        public void ForEach(Action<T> funcCall)
        {
            foreach (var e in ToList()) funcCall(e);
        }

        public bool Equals(UQueryBuilder<T> other) => _root == other._root && _rules == other._rules;
        public override bool Equals(object obj) => obj is UQueryBuilder<T> other && Equals(other);
        public override int GetHashCode() => _root?.GetHashCode() ?? 0;
    }

    public static class UQueryExtensions
    {
        internal static UQueryBuilder<T> AddNameAndClasses<T>(UQueryBuilder<T> b, string name, string[] classes) where T : VisualElement
        {
            if (name != null) b = b.Name(name);
            if (classes != null)
            {
                foreach (var c in classes)
                {
                    if (c != null) b = b.Class(c);
                }
            }
            return b;
        }

        public static T Q<T>(this VisualElement e, string name = null, params string[] classes) where T : VisualElement => e.Query<T>(name, classes).First();

        public static VisualElement Q(this VisualElement e, string name = null, params string[] classes) => e.Query<VisualElement>(name, classes).First();

        public static T Q<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement => e.Query<T>(name, className).First();

        public static VisualElement Q(this VisualElement e, string name = null, string className = null) => e.Query<VisualElement>(name, className).First();

        public static UQueryBuilder<VisualElement> Query(this VisualElement e, string name = null, params string[] classes) => e.Query<VisualElement>(name, classes);

        public static UQueryBuilder<VisualElement> Query(this VisualElement e, string name = null, string className = null) => e.Query<VisualElement>(name, className);

        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, params string[] classes) where T : VisualElement => AddNameAndClasses(new UQueryBuilder<T>(e), name, classes);

        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement => AddNameAndClasses(new UQueryBuilder<T>(e), name, className == null ? null : new[] { className });

        public static UQueryBuilder<VisualElement> Query(this VisualElement e) => new UQueryBuilder<VisualElement>(e);
    }
}
