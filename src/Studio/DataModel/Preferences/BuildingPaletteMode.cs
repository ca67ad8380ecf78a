// Callers name the type both bare and as Studio.DataModel.Preferences.BuildingPaletteMode; the
// alias lets the bare name reach the one declaration.
global using BuildingPaletteMode = Studio.DataModel.Preferences.BuildingPaletteMode;

namespace Studio.DataModel.Preferences
{
    /// <summary>
    /// How the building palette groups its parts (BelleMexConfig.BuildingPaletteMode, stored by
    /// name).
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
}
