namespace Studio.DataModel.Physics
{
    /// <summary>
    /// A pair of connection samples close on screen, to be tested for connecting.
    /// </summary>
    public struct NativeConnectivityTestCase
    {
        public NativeConnectivitySampleInfo ConnectionInfoFrom;
        public NativeConnectivitySampleInfo ConnectionInfoTo;
        public float ScreenDistance;
    }
}
