// Stand-in for the engine's Unity.Collections package (UnsafeHashMap<TKey, TValue>), written from the program's calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections.LowLevel.Unsafe
{
    /// <summary>A hash map in unmanaged memory without safety checks; copies share the same table.</summary>
    public unsafe struct UnsafeHashMap<TKey, TValue> : IDisposable, IEnumerable<KVPair<TKey, TValue>>
        where TKey : unmanaged, IEquatable<TKey>
        where TValue : unmanaged
    {
        internal HashMapData<TKey, TValue>* m_Data;

        public UnsafeHashMap(int initialCapacity, Allocator allocator)
        {
            m_Data = HashMapData<TKey, TValue>.Create(initialCapacity, allocator);
        }

        public bool IsCreated => m_Data != null;

        public int Count => m_Data->Count;

        public TValue this[TKey key]
        {
            get
            {
                var index = m_Data->Find(key);
                if (index < 0)
                {
                    throw new ArgumentException($"Key: {key} is not present.");
                }
                return m_Data->Values[index];
            }
            set
            {
                // The index is found first: adding may grow the table and move Values.
                var index = m_Data->FindOrAdd(key, out _);
                m_Data->Values[index] = value;
            }
        }

        public bool TryGetValue(TKey key, out TValue item)
        {
            var index = m_Data->Find(key);
            item = index >= 0 ? m_Data->Values[index] : default;
            return index >= 0;
        }

        public bool ContainsKey(TKey key)
        {
            return m_Data->Find(key) >= 0;
        }

        public void Dispose()
        {
            if (m_Data == null)
            {
                return;
            }
            HashMapData<TKey, TValue>.Destroy(m_Data);
            m_Data = null;
        }

        public NativeHashMap<TKey, TValue>.Enumerator GetEnumerator()
        {
            return new NativeHashMap<TKey, TValue>.Enumerator { m_Data = m_Data, m_Index = -1 };
        }

        IEnumerator<KVPair<TKey, TValue>> IEnumerable<KVPair<TKey, TValue>>.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
