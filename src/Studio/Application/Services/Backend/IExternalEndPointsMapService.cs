namespace Studio.Application.Services.Backend
{
    /// <summary>
    /// Maps back-end endpoint URIs to the redirect URIs of the local endpoints map file.
    /// </summary>
    public interface IExternalEndPointsMapService
    {
        void EnsureInitialized();
        bool TryGetRedirectUriString(string originalUriString, out string redirectUri);
    }
}
