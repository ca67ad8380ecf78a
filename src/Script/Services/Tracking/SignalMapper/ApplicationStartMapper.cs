/*
 * Turns each ApplicationStartSignal into a DesktopContext describing the machine, and declares
 * that signal as the only type it can map.
 */
using System;
using Studio.Application.Mapping.StudioSnowplowTracking;
using Studio.Application.Signals;
using Studio.Snowplow.Tracking;
using Studio.Snowplow.Tracking.DataModels;

namespace Script.Services.Tracking.SignalMapper
{
    public class ApplicationStartMapper : ISignalToTrackingContextMapper
    {
        public System.Collections.Generic.IEnumerable<Type> MappableSignals { get; } = new[] { typeof(ApplicationStartSignal) };

        /// <summary>
        /// An application start is reported with the desktop the application runs on.
        /// </summary>
        public bool TryMap(object signal, out ITrackingContext trackingContext)
        {
            // Any other signal yields false with a null context, and the tracking service then
            // skips it.
            if (!(signal is ApplicationStartSignal))
            {
                trackingContext = null;
                return false;
            }

            // The OS family, full OS string, 64-bit OS flag, device model and processor count come
            // from Unity's SystemInfo and the .NET Environment; the third and fifth arguments are
            // left null.
            trackingContext = new DesktopContext(
                UnityEngine.SystemInfo.operatingSystemFamily.ToString(),
                UnityEngine.SystemInfo.operatingSystem,
                null,
                System.Environment.Is64BitOperatingSystem,
                null,
                UnityEngine.SystemInfo.deviceModel,
                UnityEngine.SystemInfo.processorCount);
            return true;
        }
    }
}
