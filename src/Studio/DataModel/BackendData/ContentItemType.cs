/*
 * Names the kinds of content item, such as text, image or media file.
 */
namespace Studio.DataModel.BackendData
{
    public enum ContentItemType
    {
        TEXT,
        IMAGE,
        EXTERNAL_LINK,
        Model,
        Part,
        Minifig,
        HTML,
        MediaFile,
        ExternalLink,
    }
}
