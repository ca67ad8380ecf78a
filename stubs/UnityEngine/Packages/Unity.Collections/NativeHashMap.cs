// Stand-in for the engine's Unity.Collections package (NativeHashMap<TKey, TValue>, KVPair), written from the program's calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    /// <summary>A key and value met while enumerating a hash map.</summary>
    public struct KVPair<TKey, TValue>
    {
        internal TKey m_Key;
        internal TValue m_Value;

        public TKey Key => m_Key;

        public TValue Value => m_Value;

        public void GetKeyValue(out TKey key, out TValue value)
        {
            key = m_Key;
            value = m_Value;
        }
    }

    /// <summary>
    /// A hash map in unmanaged memory; every copy shares the same table. Reading a missing key
    /// through the indexer throws ArgumentException; after Dispose every copy throws
    /// ObjectDisposedException.
    /// </summary>
    public unsafe struct NativeHashMap<TKey, TValue> : IDisposable, IEnumerable<KVPair<TKey, TValue>>
        where TKey : unmanaged, IEquatable<TKey>
        where TValue : unmanaged
    {
        internal HashMapData<TKey, TValue>* m_Data;
        internal SafetyHandle m_Safety;

        public NativeHashMap(int initialCapacity, Allocator allocator)
        {
            m_Data = HashMapData<TKey, TValue>.Create(initialCapacity, allocator);
            m_Safety = SafetyHandle.Create();
        }

        public bool IsCreated => m_Data != null;

        public int Count
        {
            get
            {
                m_Safety.CheckExists();
                return m_Data->Count;
            }
        }

        public bool IsEmpty => Count == 0;

        public TValue this[TKey key]
        {
            get
            {
                m_Safety.CheckExists();
                var index = m_Data->Find(key);
                if (index < 0)
                {
                    throw new ArgumentException($"Key: {key} is not present.");
                }
                return m_Data->Values[index];
            }
            set
            {
                m_Safety.CheckExists();
                // The index is found first: adding may grow the table and move Values.
                var index = m_Data->FindOrAdd(key, out _);
                m_Data->Values[index] = value;
            }
        }

        public bool TryGetValue(TKey key, out TValue item)
        {
            m_Safety.CheckExists();
            var index = m_Data->Find(key);
            item = index >= 0 ? m_Data->Values[index] : default;
            return index >= 0;
        }

        public bool ContainsKey(TKey key)
        {
            m_Safety.CheckExists();
            return m_Data->Find(key) >= 0;
        }

        public bool TryAdd(TKey key, TValue item)
        {
            m_Safety.CheckExists();
            var index = m_Data->FindOrAdd(key, out var added);
            if (added)
            {
                m_Data->Values[index] = item;
            }
            return added;
        }

        public void Add(TKey key, TValue item)
        {
            if (!TryAdd(key, item))
            {
                throw new ArgumentException($"An item with the same key has already been added: {key}");
            }
        }

        public void Clear()
        {
            m_Safety.CheckExists();
            m_Data->Clear();
        }

        public void Dispose()
        {
            if (m_Data == null)
            {
                return;
            }
            m_Safety.Release();
            HashMapData<TKey, TValue>.Destroy(m_Data);
            m_Data = null;
        }

        public Enumerator GetEnumerator()
        {
            m_Safety.CheckExists();
            return new Enumerator { m_Data = m_Data, m_Safety = m_Safety, m_Index = -1 };
        }

        IEnumerator<KVPair<TKey, TValue>> IEnumerable<KVPair<TKey, TValue>>.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public struct Enumerator : IEnumerator<KVPair<TKey, TValue>>
        {
            internal HashMapData<TKey, TValue>* m_Data;
            internal SafetyHandle m_Safety;
            internal int m_Index;

            public KVPair<TKey, TValue> Current
            {
                get
                {
                    CheckExists();
                    return new KVPair<TKey, TValue> { m_Key = m_Data->Keys[m_Index], m_Value = m_Data->Values[m_Index] };
                }
            }

            object IEnumerator.Current => Current;

            public bool MoveNext()
            {
                CheckExists();
                return ++m_Index < m_Data->Count;
            }

            public void Reset()
            {
                m_Index = -1;
            }

            public void Dispose()
            {
            }

            // The enumerator of an UnsafeHashMap carries no safety handle.
            private void CheckExists()
            {
                if (m_Safety.IsValid)
                {
                    m_Safety.CheckExists();
                }
            }
        }
    }
}
