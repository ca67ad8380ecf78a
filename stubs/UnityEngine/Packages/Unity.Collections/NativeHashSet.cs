// Stand-in for the engine's Unity.Collections package (NativeHashSet<T>), written from the program's calls.
using System;

namespace Unity.Collections
{
    /// <summary>A hash set in unmanaged memory; every copy shares the same table.</summary>
    public unsafe struct NativeHashSet<T> : IDisposable where T : unmanaged, IEquatable<T>
    {
        internal HashMapData<T, byte>* m_Data;
        internal SafetyHandle m_Safety;

        public NativeHashSet(int initialCapacity, Allocator allocator)
        {
            m_Data = HashMapData<T, byte>.Create(initialCapacity, allocator);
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

        /// <summary>Returns false when the item was already in the set.</summary>
        public bool Add(T item)
        {
            m_Safety.CheckExists();
            m_Data->FindOrAdd(item, out var added);
            return added;
        }

        public bool Contains(T item)
        {
            m_Safety.CheckExists();
            return m_Data->Find(item) >= 0;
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
            HashMapData<T, byte>.Destroy(m_Data);
            m_Data = null;
        }
    }
}
