/// <summary>
/// A building palette panel (insert, replace, replace-suggest): the palette it shows, its search
/// keyword and the events raised when either changes.
/// </summary>
public interface IBuildingPalettePanel
{
    event VoidDelegate onSearchKeywordChanged;

    event VoidDelegate onCurrentBrickPaletteChanged;

    /// <summary>
    /// Raised before the current palette is replaced, while the old one is still current.
    /// </summary>
    event VoidDelegate onPreCurrentBrickPaletteChanged;

    string SearchKeyword { get; set; }

    BrickPalette BrickPaletteInstance { get; set; }
}
