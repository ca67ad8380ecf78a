using Cysharp.Threading.Tasks;

namespace Studio.Application.Services.Backend
{
    /// <summary>
    /// Tells whether the third-party back-end services are up.
    /// </summary>
    public interface IThirdPartyServicesStatusService
    {
        UniTask<bool> IsPriviNexServiceAvailableAsync();
    }
}
