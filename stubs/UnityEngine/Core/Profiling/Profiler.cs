// Stand-in for the game engine (UnityEngine.Profiling): the profiler API; samples are counted, nothing is recorded.
using System;

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }
        public static bool supported => false;
        public static bool enableBinaryLog { get; set; }
        public static string logFile { get; set; }
        public static int maxUsedMemory { get; set; }
        public static long usedHeapSizeLong => GC.GetTotalMemory(false);

        /// <summary>
        /// Does nothing here, while the engine records a named sample between this call and
        /// EndSample whenever profiling is on.
        /// </summary>
        public static void BeginSample(string name)
        {
        }

        public static void BeginSample(string name, Object targetObject)
        {
        }

        public static void EndSample()
        {
        }

        public static void BeginThreadProfiling(string threadGroupName, string threadName)
        {
        }

        public static void EndThreadProfiling()
        {
        }

        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);
        public static long GetTotalReservedMemoryLong() => GC.GetGCMemoryInfo().HeapSizeBytes;
        public static long GetTotalUnusedReservedMemoryLong() => Math.Max(0, GC.GetGCMemoryInfo().HeapSizeBytes - GC.GetTotalMemory(false));
        public static long GetMonoHeapSizeLong() => GC.GetGCMemoryInfo().HeapSizeBytes;
        public static long GetMonoUsedSizeLong() => GC.GetTotalMemory(false);
        /// <summary>
        /// Always 0 in this stub; the engine reports the object's native memory size.
        /// </summary>
        public static long GetRuntimeMemorySizeLong(Object o) => 0;
        public static long GetAllocatedMemoryForGraphicsDriver() => 0;
    }

    public class Sampler
    {
        internal Sampler(string name)
        {
            this.name = name;
        }

        public string name { get; }
        public bool isValid => true;

        public static Sampler Get(string name) => new Sampler(name);
    }

    public sealed class CustomSampler : Sampler
    {
        private CustomSampler(string name) : base(name)
        {
        }

        public static CustomSampler Create(string name) => new CustomSampler(name);
        public static CustomSampler Create(string name, bool collectGpuData) => new CustomSampler(name);

        public void Begin()
        {
        }

        public void Begin(Object targetObject)
        {
        }

        public void End()
        {
        }
    }
}
