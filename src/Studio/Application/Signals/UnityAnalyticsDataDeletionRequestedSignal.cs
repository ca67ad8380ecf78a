/*
 * Holds no fields or properties; an instance conveys only its type.
 */
namespace Studio.Application.Signals
{
    public class UnityAnalyticsDataDeletionRequestedSignal
    {
        public UnityAnalyticsDataDeletionRequestedSignal()
        {
        }
    }
}
