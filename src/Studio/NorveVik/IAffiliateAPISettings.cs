/*
 * Supplies the base URL, two endpoint paths and an API key for the affiliate lookups.
 */
namespace Studio.NorveVik
{
    public interface IAffiliateAPISettings
    {
        public string BaseUrl { get; }
        public string StudioItemsPath { get; }
        public string PriceGuidePath { get; }

        public string APIKey { get; }
    }
}
