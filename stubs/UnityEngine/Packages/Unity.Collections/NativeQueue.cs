// Stand-in for the engine's Unity.Collections package (NativeQueue<T>), written from the program's calls.
using System;

namespace Unity.Collections
{
    /// <summary>A first-in first-out queue in unmanaged memory; every copy shares the same queue.</summary>
    public unsafe struct NativeQueue<T> : IDisposable where T : unmanaged
    {
        internal struct QueueData
        {
            public T* Items;
            public int Head;
            public int Count;
            public int Capacity;
            public Allocator Allocator;
        }

        internal QueueData* m_Data;
        internal SafetyHandle m_Safety;

        public NativeQueue(Allocator allocator)
        {
            m_Data = (QueueData*)NativeHeap.Allocate(sizeof(QueueData), allocator, true);
            m_Data->Allocator = allocator;
            m_Data->Capacity = 16;
            m_Data->Items = (T*)NativeHeap.Allocate(16L * sizeof(T), allocator, false);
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

        public bool IsEmpty() => Count == 0;

        public void Enqueue(T value)
        {
            m_Safety.CheckExists();
            var data = m_Data;
            if (data->Count == data->Capacity)
            {
                var items = (T*)NativeHeap.Allocate(2L * data->Capacity * sizeof(T), data->Allocator, false);
                for (var i = 0; i < data->Count; i++)
                {
                    items[i] = data->Items[(data->Head + i) % data->Capacity];
                }
                NativeHeap.Free(data->Items);
                data->Items = items;
                data->Head = 0;
                data->Capacity *= 2;
            }
            data->Items[(data->Head + data->Count) % data->Capacity] = value;
            data->Count++;
        }

        public bool TryDequeue(out T item)
        {
            m_Safety.CheckExists();
            var data = m_Data;
            if (data->Count == 0)
            {
                item = default;
                return false;
            }
            item = data->Items[data->Head];
            data->Head = (data->Head + 1) % data->Capacity;
            data->Count--;
            return true;
        }

        public T Dequeue()
        {
            if (!TryDequeue(out var item))
            {
                throw new InvalidOperationException("Trying to dequeue from an empty queue");
            }
            return item;
        }

        public void Clear()
        {
            m_Safety.CheckExists();
            m_Data->Head = 0;
            m_Data->Count = 0;
        }

        public void Dispose()
        {
            if (m_Data == null)
            {
                return;
            }
            m_Safety.Release();
            NativeHeap.Free(m_Data->Items);
            NativeHeap.Free(m_Data);
            m_Data = null;
        }
    }
}
