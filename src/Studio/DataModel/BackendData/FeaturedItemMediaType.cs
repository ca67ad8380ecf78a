/*
 * Names the kinds of media a featured item may carry: image, video or GIF.
 */
namespace Studio.DataModel.BackendData
{
    public enum FeaturedItemMediaType
    {
        IMAGE,
        VIDEO,
        GIF,
    }
}
