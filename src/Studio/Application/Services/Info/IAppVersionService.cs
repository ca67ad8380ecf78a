using Studio.DataModel.Version;

namespace Studio.Application.Services.Info
{
    /// <summary>
    /// The running application's version.
    /// </summary>
    public interface IAppVersionService
    {
        bool IsEarlyAccess { get; }
        Version_Date AppVersion { get; }
    }
}
