using Unity.Mathematics;

namespace Studio.DataModel.Physics
{
    /// <summary>
    /// A bending spring that holds the first (IsHead) or last mass along DirectionVector, with
    /// stiffness K.
    /// </summary>
    public struct NativeTorqueSpringForEndMass
    {
        public bool IsHead;
        public float3 DirectionVector;
        public float K;
    }
}
