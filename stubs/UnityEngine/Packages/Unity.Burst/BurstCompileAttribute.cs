// Stand-in for the engine's Unity.Burst package (BurstCompile), written from the program's calls.
using System;

namespace Unity.Burst
{
    /// <summary>Marks code for the engine's native compiler; here a plain marker, the code runs as it is.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Assembly)]
    public sealed class BurstCompileAttribute : Attribute
    {
        public bool CompileSynchronously { get; set; }

        public bool DisableSafetyChecks { get; set; }
    }
}
