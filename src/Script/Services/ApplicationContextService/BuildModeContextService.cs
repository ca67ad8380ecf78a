/*
 * Supplies the application context for analytics reports. Zenject calls Initialize once to cache
 * the local repository's version string, using "N/A" when no version info is returned. Each
 * GetApplicationContext call then builds a fresh ApplicationContext from GetApplicationState and
 * the model context loaded at that moment.
 */
using Studio.Application.Analytics.Context;
using Studio.Application.Analytics.FPSReporting;
using Studio.Application.RuntimeInfo.DataTypes;
using Studio.Application.Services;
using Studio.DataModel.Contexts;
using Zenject;

namespace Script.Services.ApplicationContextService
{
    public partial class BuildModeContextService : IApplicationContextService, IInitializable
    {
        private readonly LocalRepository _localRepository;
        private readonly IFPSMonitoringService _fpsMonitoringService;
        private readonly IModelContextService _modelContextService;
        private readonly StudioMode _mode;

        /// <summary>
        /// Assigned only in Initialize, so it stays null until Zenject has initialized this
        /// service.
        /// </summary>
        private string _version;

        public BuildModeContextService(
            LocalRepository localRepository,
            IFPSMonitoringService fpsMonitoringService,
            IModelContextService modelContextService,
            StudioMode studioMode)
        {
            _localRepository = localRepository;
            _fpsMonitoringService = fpsMonitoringService;
            _modelContextService = modelContextService;
            _mode = studioMode;
        }

        public void Initialize()
        {
            _version = _localRepository.getVersionInfo()?.version.ToString() ?? "N/A";
        }

        public ApplicationContext GetApplicationContext()
        {
            // Queried on every call rather than cached, so each report reflects whichever model is
            // loaded when it is built.
            var modelContext = _modelContextService.GetLoadedModelContext();
            return new ApplicationContext
            (
                GetApplicationState(),
                modelContext
            );
        }
    }
}
