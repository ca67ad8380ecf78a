/*
 * Supplies the base URL plus the consumer and token key-secret pairs for store requests.
 */
namespace Studio.NorveVik
{
    public interface IStoreAPISettings
    {
        public string BaseUrl { get; }
        public string ConsumerKey { get; }
        public string ConsumerSecret { get; }
        public string Token { get; }
        public string TokenSecret { get; }
    }
}
