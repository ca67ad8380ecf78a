// Stand-in for the engine's Unity.Collections package (UnsafeUtility and the GetUnsafePtr extensions), written from the program's calls.
using System;
using SysUnsafe = System.Runtime.CompilerServices.Unsafe;

namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class UnsafeUtility
    {
        public static int SizeOf<T>() where T : struct
        {
            return SysUnsafe.SizeOf<T>();
        }

        public static void MemCpy(void* destination, void* source, long size)
        {
            Buffer.MemoryCopy(source, destination, size, size);
        }

        /// <summary>
        /// Copies count elements of elementSize bytes, stepping sourceStride bytes through the
        /// source and destinationStride bytes through the destination.
        /// </summary>
        public static void MemCpyStride(void* destination, int destinationStride, void* source, int sourceStride, int elementSize, int count)
        {
            var dst = (byte*)destination;
            var src = (byte*)source;
            for (var i = 0; i < count; i++)
            {
                Buffer.MemoryCopy(src + (long)i * sourceStride, dst + (long)i * destinationStride, elementSize, elementSize);
            }
        }

        public static void MemSet(void* destination, byte value, long size)
        {
            new Span<byte>(destination, checked((int)size)).Fill(value);
        }

        public static void MemClear(void* destination, long size)
        {
            new Span<byte>(destination, checked((int)size)).Clear();
        }
    }

    public static unsafe class NativeArrayUnsafeUtility
    {
        public static void* GetUnsafePtr<T>(this NativeArray<T> nativeArray) where T : struct
        {
            nativeArray.m_Safety.CheckExists();
            return nativeArray.m_Buffer;
        }

        public static void* GetUnsafeReadOnlyPtr<T>(this NativeArray<T> nativeArray) where T : struct
        {
            nativeArray.m_Safety.CheckExists();
            return nativeArray.m_Buffer;
        }
    }

    public static unsafe class NativeListUnsafeUtility
    {
        public static void* GetUnsafePtr<T>(this NativeList<T> list) where T : unmanaged
        {
            list.m_Safety.CheckExists();
            return list.m_ListData->Ptr;
        }

        public static void* GetUnsafeReadOnlyPtr<T>(this NativeList<T> list) where T : unmanaged
        {
            list.m_Safety.CheckExists();
            return list.m_ListData->Ptr;
        }
    }
}
