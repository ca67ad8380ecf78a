namespace Studio.DataModel.Info
{
    /// <summary>
    /// Material kind of a color, taken from its category name ("Solid Colors", "Chrome Colors", ...).
    /// Metal names Metallic.
    /// </summary>
    public enum ColorType
    {
        Unknown,
        Solid,
        Transparent,
        Chrome,
        Metallic,
        Speckle,
        Pearl,
        Glitter,
        Milky,
        Rubber,
        Satin,
        Metal = Metallic,
    }
}
