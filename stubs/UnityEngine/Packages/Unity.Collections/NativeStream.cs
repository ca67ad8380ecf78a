// Stand-in for the engine's Unity.Collections package (NativeStream with its Writer and Reader), written from the program's calls.
using System;
using System.Runtime.CompilerServices;

namespace Unity.Collections
{
    /// <summary>
    /// A set of ForEachCount independent byte streams ("for-each indices"). A Writer fills one
    /// index between BeginForEachIndex and EndForEachIndex; a Reader reads an index back in write
    /// order and must read every item before EndForEachIndex. Copies share the data.
    /// </summary>
    public unsafe struct NativeStream : IDisposable
    {
        internal struct Range
        {
            public byte* Data;
            public int Size;
            public int Capacity;
            public int Count;
            public int Written;
        }

        internal struct StreamData
        {
            public Range* Ranges;
            public int ForEachCount;
            public Allocator Allocator;
        }

        internal StreamData* m_Data;
        internal SafetyHandle m_Safety;

        public NativeStream(int bufferCount, Allocator allocator)
        {
            if (bufferCount < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(bufferCount), "bufferCount must be >= 0");
            }
            m_Data = (StreamData*)NativeHeap.Allocate(sizeof(StreamData), allocator, true);
            m_Data->Ranges = (Range*)NativeHeap.Allocate((long)Math.Max(bufferCount, 1) * sizeof(Range), allocator, true);
            m_Data->ForEachCount = bufferCount;
            m_Data->Allocator = allocator;
            m_Safety = SafetyHandle.Create();
        }

        public bool IsCreated => m_Data != null;

        public int ForEachCount
        {
            get
            {
                m_Safety.CheckExists();
                return m_Data->ForEachCount;
            }
        }

        /// <summary>Total number of items written to all indices.</summary>
        public int Count()
        {
            m_Safety.CheckExists();
            var count = 0;
            for (var i = 0; i < m_Data->ForEachCount; i++)
            {
                count += m_Data->Ranges[i].Count;
            }
            return count;
        }

        public Writer AsWriter()
        {
            m_Safety.CheckExists();
            return new Writer { m_Data = m_Data, m_Safety = m_Safety, m_ForEachIndex = -1 };
        }

        public Reader AsReader()
        {
            m_Safety.CheckExists();
            return new Reader { m_Data = m_Data, m_Safety = m_Safety, m_ForEachIndex = -1 };
        }

        public void Dispose()
        {
            if (m_Data == null)
            {
                return;
            }
            m_Safety.Release();
            for (var i = 0; i < m_Data->ForEachCount; i++)
            {
                NativeHeap.Free(m_Data->Ranges[i].Data);
            }
            NativeHeap.Free(m_Data->Ranges);
            NativeHeap.Free(m_Data);
            m_Data = null;
        }

        private static void CheckIndex(StreamData* data, int foreachIndex)
        {
            if ((uint)foreachIndex >= (uint)data->ForEachCount)
            {
                throw new ArgumentOutOfRangeException(nameof(foreachIndex), $"Index {foreachIndex} is out of restricted IJobParallelFor range [0...{data->ForEachCount - 1}] in NativeStream.");
            }
        }

        public struct Writer
        {
            internal StreamData* m_Data;
            internal SafetyHandle m_Safety;
            internal int m_ForEachIndex;

            public int ForEachCount
            {
                get
                {
                    m_Safety.CheckExists();
                    return m_Data->ForEachCount;
                }
            }

            /// <summary>Opens an index for writing; each index can be written only once.</summary>
            public void BeginForEachIndex(int foreachIndex)
            {
                m_Safety.CheckExists();
                if (m_ForEachIndex != -1)
                {
                    throw new ArgumentException("BeginForEachIndex must be followed by EndForEachIndex before the next index.");
                }
                CheckIndex(m_Data, foreachIndex);
                if (m_Data->Ranges[foreachIndex].Written != 0)
                {
                    throw new ArgumentException($"BeginForEachIndex can only be called once for the same index ({foreachIndex}).");
                }
                m_Data->Ranges[foreachIndex].Written = 1;
                m_ForEachIndex = foreachIndex;
            }

            public void EndForEachIndex()
            {
                m_Safety.CheckExists();
                if (m_ForEachIndex == -1)
                {
                    throw new ArgumentException("EndForEachIndex must be called after BeginForEachIndex.");
                }
                m_ForEachIndex = -1;
            }

            public void Write<T>(T value) where T : unmanaged
            {
                m_Safety.CheckExists();
                if (m_ForEachIndex == -1)
                {
                    throw new ArgumentException("Write must be called between BeginForEachIndex and EndForEachIndex.");
                }
                var range = &m_Data->Ranges[m_ForEachIndex];
                var size = sizeof(T);
                if (range->Size + size > range->Capacity)
                {
                    var capacity = Math.Max(range->Capacity * 2, Math.Max(range->Size + size, 256));
                    var data = (byte*)NativeHeap.Allocate(capacity, m_Data->Allocator, false);
                    if (range->Data != null)
                    {
                        Buffer.MemoryCopy(range->Data, data, capacity, range->Size);
                        NativeHeap.Free(range->Data);
                    }
                    range->Data = data;
                    range->Capacity = capacity;
                }
                Unsafe.WriteUnaligned(range->Data + range->Size, value);
                range->Size += size;
                range->Count++;
            }
        }

        public struct Reader
        {
            internal StreamData* m_Data;
            internal SafetyHandle m_Safety;
            internal int m_ForEachIndex;
            internal int m_Offset;
            internal int m_Remaining;

            public int ForEachCount
            {
                get
                {
                    m_Safety.CheckExists();
                    return m_Data->ForEachCount;
                }
            }

            /// <summary>Items not yet read from the open index.</summary>
            public int RemainingItemCount => m_Remaining;

            /// <summary>Opens an index for reading and returns how many items it holds.</summary>
            public int BeginForEachIndex(int foreachIndex)
            {
                m_Safety.CheckExists();
                CheckIndex(m_Data, foreachIndex);
                m_ForEachIndex = foreachIndex;
                m_Offset = 0;
                m_Remaining = m_Data->Ranges[foreachIndex].Count;
                return m_Remaining;
            }

            /// <summary>Closes the open index; every item must have been read.</summary>
            public void EndForEachIndex()
            {
                m_Safety.CheckExists();
                if (m_Remaining != 0)
                {
                    throw new ArgumentException($"Not all elements (Count) have been read. If this is intentional, simply skip calling EndForEachIndex();");
                }
                m_ForEachIndex = -1;
            }

            public T Read<T>() where T : unmanaged
            {
                m_Safety.CheckExists();
                if (m_ForEachIndex == -1)
                {
                    throw new ArgumentException("Read must be called after BeginForEachIndex.");
                }
                var range = &m_Data->Ranges[m_ForEachIndex];
                if (m_Remaining <= 0 || m_Offset + sizeof(T) > range->Size)
                {
                    throw new ArgumentException("There are no more elements to read in this index.");
                }
                var value = Unsafe.ReadUnaligned<T>(range->Data + m_Offset);
                m_Offset += sizeof(T);
                m_Remaining--;
                return value;
            }

            public int Count()
            {
                m_Safety.CheckExists();
                var count = 0;
                for (var i = 0; i < m_Data->ForEachCount; i++)
                {
                    count += m_Data->Ranges[i].Count;
                }
                return count;
            }
        }
    }
}
