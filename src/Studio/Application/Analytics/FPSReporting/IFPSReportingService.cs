/*
 * Declares one call that sets an untyped temporary context for FPS reporting.
 */
namespace Studio.Application.Analytics.FPSReporting
{
    public interface IFPSReportingService
    {
        void SetTemporaryContext(object context);
    }
}
