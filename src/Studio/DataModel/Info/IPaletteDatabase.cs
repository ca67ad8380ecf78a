namespace Studio.DataModel.Info
{
    /// <summary>
    /// The user's building palettes.
    /// </summary>
    public interface IPaletteDatabase
    {
        /// <summary>
        /// The palette parts are picked from; reading it first time loads the palettes.
        /// </summary>
        BrickPalette ActiveBuildingPalette { get; }

        bool IsNewPaletteName(string newName);

        BrickPalette CreateNewPalette(string newName);
    }
}
