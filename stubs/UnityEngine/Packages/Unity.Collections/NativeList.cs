// Stand-in for the engine's Unity.Collections package (NativeList<T>), written from the program's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Collections.LowLevel.Unsafe;

namespace Unity.Collections
{
    /// <summary>
    /// A growable list in unmanaged memory. Unlike UnsafeList, every copy shares one list header,
    /// so an Add through a copy (a job field) is seen by the owner. Indexing outside [0, Length)
    /// throws IndexOutOfRangeException; after Dispose every copy throws ObjectDisposedException.
    /// </summary>
    public unsafe struct NativeList<T> : IDisposable, IEnumerable<T> where T : unmanaged
    {
        internal UnsafeList<T>* m_ListData;
        internal SafetyHandle m_Safety;

        public NativeList(Allocator allocator)
            : this(1, allocator)
        {
        }

        public NativeList(int initialCapacity, Allocator allocator)
        {
            m_ListData = (UnsafeList<T>*)NativeHeap.Allocate(sizeof(UnsafeList<T>), allocator, true);
            *m_ListData = new UnsafeList<T>(initialCapacity, allocator);
            m_Safety = SafetyHandle.Create();
        }

        public bool IsCreated => m_ListData != null;

        public int Length
        {
            get
            {
                m_Safety.CheckExists();
                return m_ListData->Length;
            }
            set
            {
                m_Safety.CheckExists();
                m_ListData->Resize(value, NativeArrayOptions.ClearMemory);
            }
        }

        public int Capacity
        {
            get
            {
                m_Safety.CheckExists();
                return m_ListData->Capacity;
            }
            set
            {
                m_Safety.CheckExists();
                m_ListData->SetCapacity(value);
            }
        }

        public bool IsEmpty => Length == 0;

        public T this[int index]
        {
            get
            {
                m_Safety.CheckExists();
                return (*m_ListData)[index];
            }
            set
            {
                m_Safety.CheckExists();
                (*m_ListData)[index] = value;
            }
        }

        public void Add(in T value)
        {
            m_Safety.CheckExists();
            m_ListData->Add(value);
        }

        public void AddRange(NativeArray<T> array)
        {
            m_Safety.CheckExists();
            array.m_Safety.CheckExists();
            m_ListData->AddRange(array.m_Buffer, array.Length);
        }

        public void Clear()
        {
            m_Safety.CheckExists();
            m_ListData->Clear();
        }

        /// <summary>A view of the current elements; it is not a copy and must not be disposed.</summary>
        public NativeArray<T> AsArray()
        {
            m_Safety.CheckExists();
            return new NativeArray<T>(m_ListData->Ptr, m_ListData->Length, m_Safety);
        }

        public T[] ToArray()
        {
            return AsArray().ToArray();
        }

        public void Dispose()
        {
            if (m_ListData == null)
            {
                return;
            }
            m_Safety.Release();
            m_ListData->Dispose();
            NativeHeap.Free(m_ListData);
            m_ListData = null;
        }

        public NativeArray<T>.Enumerator GetEnumerator()
        {
            var array = AsArray();
            return new NativeArray<T>.Enumerator(ref array);
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
