/// <summary>
/// How the building palette groups its parts (BelleMexConfig.BuildingPaletteMode, stored by name).
/// </summary>
public enum BuildingPaletteMode
{
    Shape,
    Color,
    Part,
    BL,
    BL_Mode,
    BLCategory,
}
