namespace Studio.DataModel.Physics
{
    public enum StudioGridType
    {
        None,
        InverseInstability,
        Axle,
        Bar,
        Technic_Beam,
        TJunctionBetween,
        HalfPitchTJunctionBetween,
        Snot,
        Obsidian,
    }
}
