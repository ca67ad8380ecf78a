namespace Studio.DataModel.Physics
{
    public struct NativeConnectivityTestCase
    {
    }
}
