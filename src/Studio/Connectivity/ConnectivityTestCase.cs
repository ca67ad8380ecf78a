namespace Studio.Connectivity
{
    /// <summary>
    /// Holds two ConnectivityInfos to diagnose if two connectivities are accessible
    /// </summary>
    public struct ConnectivityTestCase
    {
        /// <summary>
        /// The two connectivities whose reachability is tested, with their distances on screen and
        /// in world space.
        /// </summary>
        public ConnectivityInfo ConnectionInfoFrom;
        public ConnectivityInfo ConnectionInfoTo;
        public float ScreenDistance;
        public float WorldDistance;
    }
}
