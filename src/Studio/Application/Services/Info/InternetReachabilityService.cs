/*
 * Treats the internet as reachable whenever Unity reports any reachability other than
 * NotReachable, carrier or local network alike.
 */
using UnityEngine;

namespace Studio.Application.Services.Info
{
    public class InternetReachabilityService : IInternetReachabilityService
    {
        public bool IsInternetReachable()
        {
            return UnityEngine.Application.internetReachability != NetworkReachability.NotReachable;
        }
    }
}
