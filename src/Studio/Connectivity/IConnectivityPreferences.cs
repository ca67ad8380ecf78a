/*
 * Exposes two read-only switches, one for axle snap-in and one for axle-pin snap-in.
 */
namespace Studio.Connectivity
{
    public interface IConnectivityPreferences
    {
        bool UseAxleSnapIn { get; }
        bool UseAxlePinSnapIn { get; }
    }
}
