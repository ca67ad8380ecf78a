// Stand-in for the engine's Unity.Collections package (job field attributes), written from the program's calls.
using System;

namespace Unity.Collections
{
    /// <summary>Marks a job field as only read; plain marker, no access checks.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }

    /// <summary>Marks a job field as only written; plain marker, no access checks.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class WriteOnlyAttribute : Attribute
    {
    }
}
