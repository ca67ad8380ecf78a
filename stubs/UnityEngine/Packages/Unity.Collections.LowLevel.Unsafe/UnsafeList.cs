// Stand-in for the engine's Unity.Collections package (UnsafeList<T>), written from the program's calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections.LowLevel.Unsafe
{
    /// <summary>
    /// A growable list in unmanaged memory without safety checks. It is a plain value: a copy
    /// shares the buffer but keeps its own Length, so after Add the list has to be stored back.
    /// </summary>
    public unsafe struct UnsafeList<T> : IDisposable, IEnumerable<T> where T : unmanaged
    {
        public T* Ptr;
        public int m_length;
        public int m_capacity;
        public Allocator Allocator;

        public UnsafeList(int initialCapacity, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.UninitializedMemory)
        {
            Ptr = null;
            m_length = 0;
            m_capacity = 0;
            Allocator = allocator;
            SetCapacity(Math.Max(initialCapacity, 1));
            if (options == NativeArrayOptions.ClearMemory)
            {
                new Span<T>(Ptr, m_capacity).Clear();
            }
        }

        public bool IsCreated => Ptr != null;

        public bool IsEmpty => !IsCreated || m_length == 0;

        /// <summary>Setting a larger length grows the buffer; new elements are not cleared.</summary>
        public int Length
        {
            get => m_length;
            set
            {
                if (value > m_capacity)
                {
                    SetCapacity(value);
                }
                m_length = value;
            }
        }

        public int Capacity
        {
            get => m_capacity;
            set => SetCapacity(value);
        }

        public T this[int index]
        {
            get
            {
                CheckIndex(index);
                return Ptr[index];
            }
            set
            {
                CheckIndex(index);
                Ptr[index] = value;
            }
        }

        private void CheckIndex(int index)
        {
            if ((uint)index >= (uint)m_length)
            {
                throw new IndexOutOfRangeException($"Index {index} is out of range in UnsafeList of '{m_length}' Length.");
            }
        }

        public void Resize(int length, NativeArrayOptions options = NativeArrayOptions.UninitializedMemory)
        {
            var oldLength = m_length;
            Length = length;
            if (options == NativeArrayOptions.ClearMemory && length > oldLength)
            {
                new Span<T>(Ptr + oldLength, length - oldLength).Clear();
            }
        }

        public void SetCapacity(int capacity)
        {
            if (capacity < m_length)
            {
                throw new ArgumentOutOfRangeException(nameof(capacity), "Capacity must be >= Length");
            }
            if (capacity == m_capacity && Ptr != null)
            {
                return;
            }
            var newPtr = (T*)NativeHeap.Allocate((long)Math.Max(capacity, 1) * sizeof(T), Allocator, false);
            if (Ptr != null)
            {
                Buffer.MemoryCopy(Ptr, newPtr, (long)capacity * sizeof(T), (long)m_length * sizeof(T));
                NativeHeap.Free(Ptr);
            }
            Ptr = newPtr;
            m_capacity = capacity;
        }

        public void Add(in T value)
        {
            if (m_length == m_capacity)
            {
                SetCapacity(Math.Max(m_capacity * 2, 8));
            }
            Ptr[m_length++] = value;
        }

        public void AddRange(void* ptr, int count)
        {
            if (m_length + count > m_capacity)
            {
                SetCapacity(Math.Max(m_length + count, m_capacity * 2));
            }
            Buffer.MemoryCopy(ptr, Ptr + m_length, (long)count * sizeof(T), (long)count * sizeof(T));
            m_length += count;
        }

        public void Clear()
        {
            m_length = 0;
        }

        public void Dispose()
        {
            if (Ptr == null)
            {
                return;
            }
            NativeHeap.Free(Ptr);
            Ptr = null;
            m_length = 0;
            m_capacity = 0;
        }

        public Enumerator GetEnumerator()
        {
            return new Enumerator { m_Ptr = Ptr, m_Length = m_length, m_Index = -1 };
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public struct Enumerator : IEnumerator<T>
        {
            internal T* m_Ptr;
            internal int m_Length;
            internal int m_Index;

            public T Current => m_Ptr[m_Index];

            object IEnumerator.Current => Current;

            public bool MoveNext()
            {
                return ++m_Index < m_Length;
            }

            public void Reset()
            {
                m_Index = -1;
            }

            public void Dispose()
            {
            }
        }
    }
}
