using UnityEngine.Analytics;

namespace Studio.Application.Services.Info
{
    /// <summary>
    /// A service that provides this applications launch ID
    /// </summary>
    public class AppLaunchIDService : IAppLaunchIDService
    {
        /// <summary>
        /// Comes from the Unity Analytics session id, so it changes with every analytics session.
        /// </summary>
        public long CurrentAppLaunchID => AnalyticsSessionInfo.sessionId;
    }
}
