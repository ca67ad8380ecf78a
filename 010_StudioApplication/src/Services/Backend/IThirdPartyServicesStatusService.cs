using System;
using System.Threading.Tasks;
using PriviNex.Studio.BFF;
using Cysharp.Threading.Tasks;
using Studio.BFF.API;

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
