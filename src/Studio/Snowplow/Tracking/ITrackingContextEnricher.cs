using System.Collections.Generic;

namespace Studio.Snowplow.Tracking
{
    /// <summary>
    /// Adds contexts (hardware, experience, ...) to every tracked event.
    /// </summary>
    public interface ITrackingContextEnricher
    {
        /// <summary>
        /// The contexts to send along with trackedContext; an empty list when there are none.
        /// </summary>
        List<ITrackingContext> GetAdditionalContexts(ITrackingContext trackedContext);
    }
}
