/*
 * Names the color families a color may be grouped under, from hues such as red and blue to gray
 * and clear.
 */
namespace Studio.DataModel.Info
{
    public enum StudioColorFamily
    {
        Unspecified,
        ByLDrawColors,
        Achromatic,
        White,
        Red,
        Orange,
        Yellow,
        Green,
        Cyan,
        Blue,
        Purple,
        Clear,
        Gray,
        All,
        BlackWhite,
        ALL,
        BW,
        Neutral,
        Magenta,
        Violet,
    }
}
