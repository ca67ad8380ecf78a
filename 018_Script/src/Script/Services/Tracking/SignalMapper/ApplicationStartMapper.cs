using System;
using Studio.Application.Mapping.StudioSnowplowTracking;
using Studio.Application.Signals;
using Studio.Snowplow.Tracking;
using Studio.Snowplow.Tracking.DataModels;

namespace Script.Services.Tracking.SignalMapper
{
    /// <summary>
    /// Maps only ApplicationStartSignal; the service subscribes to whatever types this list
    /// returns.
    /// </summary>
    public class ApplicationStartMapper : ISignalToTrackingContextMapper
    {
        public System.Collections.Generic.IEnumerable<Type> MappableSignals { get; } = new[] { typeof(ApplicationStartSignal) };
    }
}
