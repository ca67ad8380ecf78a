namespace Studio.DataModel.Physics
{
    public struct NativeConnectivitySampleInfo
    {
    }
}
