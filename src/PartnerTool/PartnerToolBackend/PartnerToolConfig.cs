/*
 * Holds the endpoint and API key, saved and loaded as JSON by the config file service.
 */
namespace PartnerTool.PartnerToolBackend
{
    public class PartnerToolConfig : IPartnerToolConfig
    {
        public string Endpoint { get; set; }
        public string ApiKey { get; set; }
    }
}
