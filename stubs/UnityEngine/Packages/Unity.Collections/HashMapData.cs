// Stand-in for the engine's Unity.Collections package (the storage behind the hash maps and set), written from the program's calls.
using System;

namespace Unity.Collections
{
    /// <summary>
    /// Chained hash table in unmanaged memory: entries 0..Count-1 hold keys and values, Buckets
    /// holds the first entry of each chain and Next the following one (-1 ends a chain).
    /// </summary>
    internal unsafe struct HashMapData<TKey, TValue>
        where TKey : unmanaged, IEquatable<TKey>
        where TValue : unmanaged
    {
        public TKey* Keys;
        public TValue* Values;
        public int* Next;
        public int* Buckets;
        public int Count;
        public int Capacity;
        public int BucketMask;
        public Allocator Allocator;

        public static HashMapData<TKey, TValue>* Create(int capacity, Allocator allocator)
        {
            var data = (HashMapData<TKey, TValue>*)NativeHeap.Allocate(sizeof(HashMapData<TKey, TValue>), allocator, true);
            data->Allocator = allocator;
            data->Resize(Math.Max(capacity, 4));
            return data;
        }

        public static void Destroy(HashMapData<TKey, TValue>* data)
        {
            NativeHeap.Free(data->Keys);
            NativeHeap.Free(data->Values);
            NativeHeap.Free(data->Next);
            NativeHeap.Free(data->Buckets);
            NativeHeap.Free(data);
        }

        private int Bucket(in TKey key)
        {
            var hash = (uint)key.GetHashCode();
            hash ^= hash >> 16;
            hash *= 0x7feb352d;
            hash ^= hash >> 15;
            return (int)(hash & (uint)BucketMask);
        }

        private void Resize(int capacity)
        {
            var keys = (TKey*)NativeHeap.Allocate((long)capacity * sizeof(TKey), Allocator, false);
            var values = (TValue*)NativeHeap.Allocate((long)capacity * sizeof(TValue), Allocator, false);
            var next = (int*)NativeHeap.Allocate((long)capacity * sizeof(int), Allocator, false);
            if (Keys != null)
            {
                Buffer.MemoryCopy(Keys, keys, (long)capacity * sizeof(TKey), (long)Count * sizeof(TKey));
                Buffer.MemoryCopy(Values, values, (long)capacity * sizeof(TValue), (long)Count * sizeof(TValue));
                NativeHeap.Free(Keys);
                NativeHeap.Free(Values);
                NativeHeap.Free(Next);
                NativeHeap.Free(Buckets);
            }
            Keys = keys;
            Values = values;
            Next = next;
            Capacity = capacity;

            var bucketCount = 1;
            while (bucketCount < capacity * 2)
            {
                bucketCount <<= 1;
            }
            BucketMask = bucketCount - 1;
            Buckets = (int*)NativeHeap.Allocate((long)bucketCount * sizeof(int), Allocator, false);
            new Span<int>(Buckets, bucketCount).Fill(-1);
            for (var i = 0; i < Count; i++)
            {
                var bucket = Bucket(Keys[i]);
                Next[i] = Buckets[bucket];
                Buckets[bucket] = i;
            }
        }

        public int Find(in TKey key)
        {
            for (var i = Buckets[Bucket(key)]; i >= 0; i = Next[i])
            {
                if (Keys[i].Equals(key))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>Adds the key unless present; returns the entry index and whether it was added.</summary>
        public int FindOrAdd(in TKey key, out bool added)
        {
            var index = Find(key);
            if (index >= 0)
            {
                added = false;
                return index;
            }
            if (Count == Capacity)
            {
                Resize(Capacity * 2);
            }
            index = Count++;
            Keys[index] = key;
            Values[index] = default;
            var bucket = Bucket(key);
            Next[index] = Buckets[bucket];
            Buckets[bucket] = index;
            added = true;
            return index;
        }

        public void Clear()
        {
            Count = 0;
            new Span<int>(Buckets, BucketMask + 1).Fill(-1);
        }
    }
}
