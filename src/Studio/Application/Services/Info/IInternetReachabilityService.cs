using UnityEngine;

namespace Studio.Application.Services.Info
{
    /// <summary>
    /// Tells whether the internet can be reached.
    /// </summary>
    public interface IInternetReachabilityService
    {
        bool IsInternetReachable();
    }
}
