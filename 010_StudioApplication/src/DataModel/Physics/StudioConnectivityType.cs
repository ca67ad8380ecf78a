namespace Studio.DataModel.Physics
{
    /// <summary>
    /// Kind of a connection point, as the native connectivity pipeline stores it.
    /// </summary>
    public enum StudioConnectivityType
    {
        Connectivity_Axle,
        Connectivity_Hole_Cir,
        Connectivity_Bar_Anyway,
        Connectivity_ClutchPin,
        Connectivity_Technic_Beam,
        Connectivity_BarHole_Cir,
        Connectivity_BarHole_Rect,
        Connectivity_Snot,
    }
}
