namespace Studio.Application.Services.Backend
{
    /// <summary>
    /// Looks up the URL of an external link by its key.
    /// </summary>
    public interface IExternalLinksService
    {
        bool TryGetExternalLink(ExternalLinkKeyEnum key, out string linkURL);
    }
}
