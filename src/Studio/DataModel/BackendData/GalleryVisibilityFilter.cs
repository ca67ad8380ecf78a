/*
 * Names the visibility choices a gallery list may be filtered by.
 */
namespace Studio.DataModel.BackendData
{
    public enum GalleryVisibilityFilter
    {
        AllDesigns,
        ForDisplayOnly,
        Downloadable,
        All,
        PublicOnly,
        Public,
        Private,
        LegallyUsableOnly,
    }
}
