// Stand-in for the engine's Unity.Collections package (NativeDisableUnsafePtrRestriction), written from the program's calls.
using System;

namespace Unity.Collections.LowLevel.Unsafe
{
    /// <summary>Allows raw pointer fields in a job struct; plain marker.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NativeDisableUnsafePtrRestrictionAttribute : Attribute
    {
    }
}
