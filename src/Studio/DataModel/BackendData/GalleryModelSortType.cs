/*
 * Names the orders a gallery list may be sorted by, from likes and views to name and piece count.
 */
namespace Studio.DataModel.BackendData
{
    public enum GalleryModelSortType
    {
        Unknown,
        Likes,
        Views,
        Downloads,
        RecentlyLiked,
        PublishDate,
        Popularity,
        UploadDate,
        LikeDate,
        Name,
        PublishedDate,
        Pieces,
        Builders,
        ByLike,
        MostLiked,
    }
}
