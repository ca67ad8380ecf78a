namespace PartnerTool.PartnerToolBackend
{
    /// <summary>
    /// Where the partner backend is and the key it is called with.
    /// </summary>
    public interface IPartnerToolConfig
    {
        string Endpoint { get; set; }
        string ApiKey { get; set; }
    }
}
