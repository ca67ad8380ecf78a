/*
 * Provides two static Unity profiler markers, one named "File IO" and one "Debug Logs", for shared
 * use.
 */
using Unity.Profiling;

namespace Studio.Application.Profiling
{
    public static class SharedProfilerMarkers
    {
        public static readonly ProfilerMarker FileIOMarker = new ProfilerMarker("File IO");
        public static readonly ProfilerMarker DebugLogMarker = new ProfilerMarker("Debug Logs");
    }
}
