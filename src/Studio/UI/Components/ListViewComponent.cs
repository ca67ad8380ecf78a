/*
 * Keeps a list of concrete view components in step with the children of RootElement. Each item is
 * built by the factory from its data, its RootElement is appended, and ListChanged is raised after
 * every add, removal, range removal or clear. Callers see items as TAbstract while the list stores
 * TConcrete, so methods taking an abstract item type-test it first and return false or -1 for
 * other objects. Lookup and removal by data use EqualityComparer<TData>.Default and act on the
 * first match only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UIElements;
using Zenject;

namespace Studio.UI.Components
{
    /// <summary>
    /// TConcrete must be a class that implements TAbstract and also has a RootElement and Data,
    /// which is what lets the list attach elements and match items by data.
    /// </summary>
    public class ListViewComponent<TData, TAbstract, TConcrete> : IListViewComponent<TData, TAbstract>
        where TData : IEquatable<TData>
        where TConcrete : class, TAbstract, IToolkitViewComponent, IDataViewComponent<TData>
    {
        public event Action ListChanged;
        public VisualElement RootElement { get; }
        public int Count => Items.Count;
        public TAbstract this[int index] => Items[index];
        /// <summary>
        /// RemoveRange removes RootElement children at the same indexes as Items, so it stays
        /// correct only while RootElement holds exactly these items' elements in this order.
        /// </summary>
        public List<TConcrete> Items { get; } = new();

        readonly IFactory<TData, TConcrete> _itemFactory; 

        public ListViewComponent(VisualElement rootElement, IFactory<TData, TConcrete> itemFactory)
        {
            RootElement = rootElement;
            _itemFactory = itemFactory;
        }

        public TAbstract CreateItem(TData data)
        {
            TConcrete concreteItem = _itemFactory.Create(data);
            Items.Add(concreteItem);
            RootElement.Add(concreteItem.RootElement);
            // The event fires after both the list and the visual tree hold the new item, so
            // handlers see it in both.
            ListChanged?.Invoke();

            return concreteItem;
        }
        
        public bool TryGetItem(TData data, out TAbstract item)
        {
            foreach (var existingItem in Items)
            {
                // Items are scanned in order; with duplicate data only the earliest matching item
                // is returned.
                if (EqualityComparer<TData>.Default.Equals(data, existingItem.Data))
                {
                    item = existingItem;
                    return true;
                }
            }

            item = default;
            return false;
        }

        public bool RemoveItem(TAbstract item)
        {
            // An object of another type cannot be in Items, so it is rejected without searching.
            if (item is not TConcrete concreteItem) return false;
            
            bool removed = Items.Remove(concreteItem);
            
            // List.Remove returns false when the item is absent, and in that case the tree is left
            // alone and no event is raised.
            if (removed)
            {
                RootElement.Remove(concreteItem.RootElement);
                ListChanged?.Invoke();
            }

            return removed;
        }

        public bool RemoveItem(TData data, out TAbstract removedItem)
        {
            var comparer = EqualityComparer<TData>.Default;
            
            // An index loop lets RemoveAt drop the match directly instead of searching the list a
            // second time.
            for (int index = 0; index < Items.Count; index++)
            {
                TConcrete item = Items[index];
                if (comparer.Equals(data, item.Data))
                {
                    Items.RemoveAt(index);
                    RootElement.Remove(item.RootElement);
                    ListChanged?.Invoke();
                    removedItem = item;
                    return true;
                }
            }

            removedItem = default;
            return false;
        }

        public void RemoveRange(int index, int count)
        {
            // List.RemoveRange throws on a bad index or count before any child is touched.
            Items.RemoveRange(index, count);
            // Children are removed from the highest index down so each removal leaves the lower
            // indexes still to be removed unchanged; for example, index 2 and count 3 remove
            // children 4, 3 and then 2.
            for (int i = index + count - 1; i >= index; i--)
                RootElement.RemoveAt(i);
            // The event is raised even when count is 0.
            ListChanged?.Invoke();
        }

        public void ClearItems()
        {
            Items.Clear();
            // Clear removes every child of RootElement, not only those added through CreateItem.
            RootElement.Clear();
            ListChanged?.Invoke();
        }

        public bool Contains(TAbstract item)
        {
            return item is TConcrete concreteItem && Items.Contains(concreteItem);
        }

        public int IndexOf(TAbstract item)
        {
            if (item is not TConcrete concreteItem)
                return -1;
            return Items.IndexOf(concreteItem);
        }

        /// <summary>
        /// Returning the struct lets foreach over this type run without boxing an enumerator.
        /// </summary>
        public Enumerator GetEnumerator()
        {
            return new Enumerator(Items.GetEnumerator());
        }

        IEnumerator<TAbstract> IEnumerable<TAbstract>.GetEnumerator()
        {
            // This relies on the covariance of IEnumerator<out T>, which works because the class
            // constraint makes TConcrete a reference type.
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        public struct Enumerator : IEnumerator<TAbstract>
        {
            List<TConcrete>.Enumerator _enumerator;

            public Enumerator(List<TConcrete>.Enumerator enumerator)
            {
                _enumerator = enumerator;
            }

            public bool MoveNext()
            {
                return _enumerator.MoveNext();
            }

            /// <summary>
            /// Current is only meaningful after MoveNext has returned true.
            /// </summary>
            public TAbstract Current => _enumerator.Current;

            void IEnumerator.Reset()
            {
                // List<T>.Enumerator implements Reset only explicitly. Casting boxes a copy, so
                // the copy is reset and then unboxed back into the field; resetting the box alone
                // would leave the field unchanged.
                var thiz = (IEnumerator)_enumerator;
                thiz.Reset();
                _enumerator = (List<TConcrete>.Enumerator)thiz;
            }

            object IEnumerator.Current => _enumerator.Current;

            public void Dispose()
            {
                _enumerator.Dispose();
            }
        }
    }
}
