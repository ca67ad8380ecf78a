// Stand-in for the engine's Unity.Collections package (Allocator, NativeArrayOptions), written from the program's calls.
namespace Unity.Collections
{
    /// <summary>Which allocator a native container uses. Memory comes from the process heap for every kind.</summary>
    public enum Allocator
    {
        Invalid = 0,
        None = 1,
        Temp = 2,
        TempJob = 3,
        Persistent = 4,
    }

    public enum NativeArrayOptions
    {
        UninitializedMemory = 0,
        ClearMemory = 1,
    }
}
