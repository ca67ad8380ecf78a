using Unity.Mathematics;

namespace Studio.DataModel.Physics
{
    /// <summary>
    /// A mass point of a flexible part's simulation, in the form the simulation jobs use.
    /// </summary>
    public struct NativeFlexibleMass
    {
        public float3 Pos;

        /// <summary>
        /// Position before the last step.
        /// </summary>
        public float3 Last;

        public float3 Force;
        public float3 Vel;
        public float3 TargetPos;
        public float MassValue;
        public bool IsEndNode;
        public bool IsLocked;
        public bool IsControllable;
        public bool IsActiveTargetPos;
        public bool IsForceToTargetPos;
    }
}
