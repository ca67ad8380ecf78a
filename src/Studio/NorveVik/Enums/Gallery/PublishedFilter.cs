/*
 * Four time-window filters with implicit values zero through three.
 */
namespace Studio.NorveVik.Enums.Gallery
{
    public enum PublishedFilter
    {
        AnyTime,
        Past24Hours,
        PastWeek,
        PastMonth,
    }
}
