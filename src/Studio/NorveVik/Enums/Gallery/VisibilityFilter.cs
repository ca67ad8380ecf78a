/*
 * Three visibility filters with implicit values zero, one and two.
 */
namespace Studio.NorveVik.Enums.Gallery
{
    public enum VisibilityFilter
    {
        AllDesigns,
        ForDisplayOnly,
        Downloadable,
    }
}
