namespace Studio.DataModel.Physics
{
    public struct NativeConnectivityInfo
    {
    }
}
