/*
 * Turns the home screen's open and closed signals into feature-usage reports, each sent with the
 * same feature name and an Open or Close action. Initialize subscribes the two handlers to the
 * signal bus and Dispose removes them, so reports flow only between those two calls.
 */
using System;
using Script.PriviNex.Analytics;
using Studio.Application.Signals;
using Zenject;

namespace Script.ActivityTracking.Services
{
    /// <summary>
    /// Reports each opening and closing of the home screen as a feature usage.
    /// </summary>
    public class HomeScreenTrackingService : IInitializable, IDisposable
    {
        public const string FeatureName = "HomeScreen";
        public const string OpenAction = "Open";
        public const string CloseAction = "Close";

        private readonly SignalBus _signalBus;
        private readonly IStudioAnalyticsService _studioAnalyticsService;

        public HomeScreenTrackingService(SignalBus signalBus, IStudioAnalyticsService studioAnalyticsService)
        {
            _signalBus = signalBus;
            _studioAnalyticsService = studioAnalyticsService;
        }

        public void Initialize()
        {
            _signalBus.Subscribe<HomeScreenOpenSignal>(HandleHomeScreenOpened);
            _signalBus.Subscribe<HomeScreenClosedSignal>(HandleHomeScreenClosed);
        }

        public void Dispose()
        {
            // TryUnsubscribe does not fail when a handler is not subscribed, so Dispose also runs
            // cleanly when Initialize never ran.
            _signalBus.TryUnsubscribe<HomeScreenOpenSignal>(HandleHomeScreenOpened);
            _signalBus.TryUnsubscribe<HomeScreenClosedSignal>(HandleHomeScreenClosed);
        }

        /// <summary>
        /// The signal carries nothing this handler reads, so every opening is reported the same
        /// way.
        /// </summary>
        private void HandleHomeScreenOpened()
        {
            _studioAnalyticsService.ReportFeatureUsage(FeatureName, OpenAction);
        }

        private void HandleHomeScreenClosed()
        {
            _studioAnalyticsService.ReportFeatureUsage(FeatureName, CloseAction);
        }
    }
}
