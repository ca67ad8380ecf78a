// Stand-in for the engine's Unity.Collections package (native allocation and the safety handles
// that turn use after Dispose into an exception), written from the program's calls.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Unity.Collections
{
    /// <summary>Unmanaged memory for the native containers.</summary>
    internal static unsafe class NativeHeap
    {
        public static void* Allocate(long size, Allocator allocator, bool clear)
        {
            if (allocator <= Allocator.None)
            {
                throw new ArgumentException("Allocator must be Temp, TempJob or Persistent", nameof(allocator));
            }
            if (size < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(size), "Length must be >= 0");
            }
            var ptr = System.Runtime.InteropServices.NativeMemory.AlignedAlloc((nuint)Math.Max(size, 1), 16);
            if (clear)
            {
                System.Runtime.InteropServices.NativeMemory.Clear(ptr, (nuint)Math.Max(size, 1));
            }
            return ptr;
        }

        public static void Free(void* ptr)
        {
            if (ptr != null)
            {
                System.Runtime.InteropServices.NativeMemory.AlignedFree(ptr);
            }
        }

        public static void CheckElementType<T>()
        {
            if (RuntimeHelpers.IsReferenceOrContainsReferences<T>())
            {
                throw new InvalidOperationException($"{typeof(T)} used in a native container must be unmanaged (contain no managed types).");
            }
        }
    }

    /// <summary>
    /// A versioned slot shared by every copy of one container: Dispose bumps the version, so a
    /// copy made before it throws ObjectDisposedException instead of touching freed memory.
    /// </summary>
    internal struct SafetyHandle
    {
        private const int k_ChunkBits = 12;
        private const int k_ChunkSize = 1 << k_ChunkBits;

        private static readonly int[][] s_Chunks = new int[1 << 16][];
        private static readonly Stack<int> s_Free = new Stack<int>();
        private static readonly object s_Lock = new object();
        private static int s_Next = 1;

        private int _index;
        private int _version;

        public bool IsValid => _index != 0;

        public static SafetyHandle Create()
        {
            lock (s_Lock)
            {
                int index;
                if (s_Free.Count > 0)
                {
                    index = s_Free.Pop();
                }
                else
                {
                    index = s_Next++;
                    var chunk = index >> k_ChunkBits;
                    if (s_Chunks[chunk] == null)
                    {
                        s_Chunks[chunk] = new int[k_ChunkSize];
                    }
                }
                return new SafetyHandle { _index = index, _version = Volatile.Read(ref Slot(index)) };
            }
        }

        private static ref int Slot(int index)
        {
            return ref s_Chunks[index >> k_ChunkBits][index & (k_ChunkSize - 1)];
        }

        /// <summary>True while the container this handle belongs to has not been disposed.</summary>
        public bool IsAlive => _index != 0 && Volatile.Read(ref Slot(_index)) == _version;

        public void CheckExists()
        {
            if (_index == 0)
            {
                throw new NullReferenceException("The native container has not been allocated.");
            }
            if (Volatile.Read(ref Slot(_index)) != _version)
            {
                throw new ObjectDisposedException("The native container has been deallocated, it is not allowed to access it.");
            }
        }

        /// <summary>Invalidates every copy sharing this handle and returns the slot to the pool.</summary>
        public void Release()
        {
            CheckExists();
            lock (s_Lock)
            {
                Interlocked.Increment(ref Slot(_index));
                s_Free.Push(_index);
            }
        }
    }
}
