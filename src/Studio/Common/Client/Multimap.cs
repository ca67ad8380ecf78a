/*
 * Keeps a list of values for each key on top of a Dictionary, so a query or header name can carry
 * several values. The Add overloads append instead of replacing or throwing: each creates the
 * key's list on first use and extends it afterwards. The indexer setter and the remaining
 * IDictionary members pass straight to the inner dictionary, so they replace or remove whole
 * lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Studio.Common.Client
{
    /// <summary>
    /// A dictionary in which one key may hold several values, used for query and header
    /// parameters.
    /// </summary>
    public class Multimap<TKey, TValue> : IDictionary<TKey, IList<TValue>>
    {
        /// <summary>
        /// Every key maps to a list. Add with a single value always creates a one-item list. Add
        /// with a list may create an empty one. The indexer setter may store any list, null
        /// included.
        /// </summary>
        private readonly Dictionary<TKey, IList<TValue>> _dictionary;

        public Multimap()
        {
            _dictionary = new Dictionary<TKey, IList<TValue>>();
        }

        /// <summary>
        /// The comparer decides which keys share a list; e.g. StringComparer.OrdinalIgnoreCase puts
        /// "Accept" and "accept" under one key.
        /// </summary>
        public Multimap(IEqualityComparer<TKey> comparer)
        {
            _dictionary = new Dictionary<TKey, IList<TValue>>(comparer);
        }

        public IList<TValue> this[TKey key]
        {
            // Throws KeyNotFoundException for an absent key, as Dictionary does; TryGetValue
            // avoids that.
            get => _dictionary[key];
            // Replaces the whole list and stores the caller's list itself, so later changes to
            // that list show through here.
            set => _dictionary[key] = value;
        }

        public ICollection<TKey> Keys => _dictionary.Keys;

        public ICollection<IList<TValue>> Values => _dictionary.Values;

        public int Count => _dictionary.Count;

        public bool IsReadOnly => false;

        /// <summary>
        /// Appends the value to the values already held under the key.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            // A null value is dropped without creating the key; for a value type this test is
            // never true.
            if (value == null)
            {
                return;
            }

            if (_dictionary.TryGetValue(key, out var list))
            {
                list.Add(value);
            }
            else
            {
                _dictionary.Add(key, new List<TValue> { value });
            }
        }

        /// <summary>
        /// Appends every value of the list under the key.
        /// </summary>
        public void Add(TKey key, IList<TValue> value)
        {
            if (value == null)
            {
                return;
            }

            if (_dictionary.TryGetValue(key, out var list))
            {
                foreach (var item in value)
                {
                    list.Add(item);
                }
            }
            else
            {
                // A new key gets a copy, so the caller's list is not shared; an existing key has
                // the items appended, e.g. Add("a", [1]) then Add("a", [2, 3]) leaves "a" holding
                // [1, 2, 3].
                _dictionary.Add(key, new List<TValue>(value));
            }
        }

        public void Add(KeyValuePair<TKey, IList<TValue>> item)
        {
            // Unlike Dictionary, a key that is already present is extended here rather than
            // throwing.
            Add(item.Key, item.Value);
        }

        /// <summary>
        /// Merges all keys and values of another multimap into this one.
        /// </summary>
        public void Add(Multimap<TKey, TValue> multimap)
        {
            if (multimap == null)
            {
                return;
            }

            // Each key goes through the list overload, so keys both maps hold get the other's
            // values after their own.
            foreach (var item in multimap)
            {
                Add(item.Key, item.Value);
            }
        }

        public bool ContainsKey(TKey key)
        {
            return _dictionary.ContainsKey(key);
        }

        public bool Remove(TKey key)
        {
            return _dictionary.Remove(key);
        }

        public bool TryGetValue(TKey key, out IList<TValue> value)
        {
            return _dictionary.TryGetValue(key, out value);
        }

        public void Clear()
        {
            _dictionary.Clear();
        }

        public bool Contains(KeyValuePair<TKey, IList<TValue>> item)
        {
            // The key must match, and then the list by default equality, which for List is
            // identity, so a separate list with equal items does not count.
            return ((ICollection<KeyValuePair<TKey, IList<TValue>>>)_dictionary).Contains(item);
        }

        public void CopyTo(KeyValuePair<TKey, IList<TValue>>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, IList<TValue>>>)_dictionary).CopyTo(array, arrayIndex);
        }

        public bool Remove(KeyValuePair<TKey, IList<TValue>> item)
        {
            // Removes only when the stored list matches in the same way as Contains; otherwise the
            // key stays.
            return ((ICollection<KeyValuePair<TKey, IList<TValue>>>)_dictionary).Remove(item);
        }

        public IEnumerator<KeyValuePair<TKey, IList<TValue>>> GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
