/*
 * Tracks contexts with optional extra contexts, sets the user subject, and starts or stops
 * tracking.
 */
namespace Studio.Snowplow.Tracking
{
    public interface ITracking
    {
        void Track(ITrackingContext trackingContext, ITrackingContext[] optionalContexts = null);
        void SetSubject(string userId, string ipAddress = null);
        void StartEventTracking();
        void StopEventTracking();
    }
}
