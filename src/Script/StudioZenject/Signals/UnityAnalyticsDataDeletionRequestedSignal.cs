/*
 * Empty marker signal; receiving it carries no data beyond its type.
 */
namespace Script.StudioZenject.Signals
{
    public class UnityAnalyticsDataDeletionRequestedSignal
    {
    }
}
