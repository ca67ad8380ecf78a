using StudioConnectivityType = Studio.Connectivity.ConnectivityType;
using Unity.Mathematics;

namespace Studio.DataModel.Physics
{
    /// <summary>
    /// A connection point for the native pipeline: its index in the connectivity list, world
    /// position (w = 1), direction with its length in w, kind and sub-type.
    /// </summary>
    public struct NativeConnectivityInfo
    {
        public int Index;
        public float4 WorldPos;
        public float4 DirVectorAndLength;
        public StudioConnectivityType ConnectivityType;
        public int SubType;

        public NativeConnectivityInfo(int index)
        {
            Index = index;
            WorldPos = float4.zero;
            DirVectorAndLength = float4.zero;
            ConnectivityType = default;
            SubType = 0;
        }
    }
}
