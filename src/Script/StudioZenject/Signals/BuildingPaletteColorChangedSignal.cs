namespace Script.StudioZenject.Signals
{
    /// <summary>
    /// Whenever changing a color in the palette
    /// </summary>
    public class BuildingPaletteColorChangedSignal
    {
        /// <summary>
        /// The integer code of the palette colour that changed.
        /// </summary>
        public int ColorCode { get; }

        public BuildingPaletteColorChangedSignal(int colorCode) => ColorCode = colorCode;
    }
}
