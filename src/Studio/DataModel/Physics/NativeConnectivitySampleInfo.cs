using Unity.Mathematics;

namespace Studio.DataModel.Physics
{
    /// <summary>
    /// One screen-space sample of a connection point.
    /// </summary>
    public struct NativeConnectivitySampleInfo
    {
        public NativeConnectivityInfo Connectivity;
        public float2 ScreenPosition;
        public int2 ScreenPositionRounded;
        public bool IsHollowStudConnectingToBar;
        public bool IsHollowStudConnectingToHole;
    }
}
