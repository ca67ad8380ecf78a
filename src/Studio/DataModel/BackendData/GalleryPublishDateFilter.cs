/*
 * Names the publish-date windows a gallery search may be limited to, such as the past week.
 */
namespace Studio.DataModel.BackendData
{
    public enum GalleryPublishDateFilter
    {
        None,
        AnyTime,
        Past24Hours,
        PastWeek,
        PastMonth,
        All,
        Any,
        Last24Hours,
        LastWeek,
        LastMonth,
        AllTime,
    }
}
