/*
 * Reads the client version info from the local repository once, at construction, and exposes its
 * version; early access is always reported as off.
 */
using Studio.DataModel.Version;

namespace Studio.Application.Services.Info
{
    /// <summary>
    /// Provides information about the app version.
    /// </summary>
    public class AppVersionService : IAppVersionService
    {
        public bool IsEarlyAccess => false;
        
        private readonly LocalRepository _localRepository;
        private readonly VersionInfoForClient _clientVersionInfo;

        public AppVersionService(LocalRepository localRepository)
        {
            _localRepository = localRepository;
         // The version info is cached here and not read again, so later repository changes do not
         // show up in AppVersion.
         _clientVersionInfo = _localRepository.getVersionInfo();   
        }
        
        public Version_Date AppVersion => _clientVersionInfo.version;
    }
}
