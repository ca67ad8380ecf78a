/*
 * Five sort keys, where Likes is one and the rest follow, two through five.
 */
namespace Studio.NorveVik.Enums.Gallery
{
    public enum SortType
    {
        Likes = 1,
        Views,
        Downloads,
        RecentlyLiked,
        PublishDate,
    }
}
