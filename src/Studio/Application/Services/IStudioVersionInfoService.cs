/*
 * Exposes client version info and the parts database version, which can be reloaded on demand.
 */
using Studio.DataModel.Version;

namespace Studio.Application.Services
{
    public interface IStudioVersionInfoService
    {
        VersionInfoForClient ClientVersionInfo { get; }
        int PartsDBVersion { get; }
        void ReloadVersionInfo();
    }
}
