/*
 * Supplies only the base URL for analytics requests.
 */
namespace Studio.NorveVik
{
    public interface IAnalyticsAPISettings
    {
        public string BaseUrl { get; }
    }
}
