/*
 * Maps signal objects of the listed types to tracking contexts. TryMap returns false when a signal
 * can't be mapped.
 */
using System;
using System.Collections.Generic;
using Studio.Snowplow.Tracking;

namespace Studio.Application.Mapping.StudioSnowplowTracking
{
    public interface ISignalToTrackingContextMapper
    {
        IEnumerable<Type> MappableSignals { get; }
        bool TryMap(object signal, out ITrackingContext trackingContext);
    }
}
