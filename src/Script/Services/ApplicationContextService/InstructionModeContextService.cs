/*
 * Gives analytics the context of instruction mode. Initialize caches the application version
 * string once. GetApplicationContext then pairs the application state with the context of the
 * currently loaded model, which it gets from IModelContextService on each call.
 */
using Script.Services.ApplicationContextService;
using Studio.Application;
using Studio.Application.Analytics;
using Studio.Application.Analytics.Context;
using Studio.Application.Analytics.FPSReporting;
using Studio.Application.Services;
using Studio.DataModel;
using Studio.DataModel.Contexts;

namespace Script.Services.ApplicationContextService
{
    public partial class InstructionModeContextService : IApplicationContextService, Zenject.IInitializable
    {
        private readonly IFPSMonitoringService _fpsMonitoringService;
        private readonly LocalRepository _localRepository;
        private readonly IModelContextService _modelContextService;
        private readonly Studio.Application.RuntimeInfo.DataTypes.StudioMode _mode;
        private string _version;

        private InstructionModeUIManager _instructionModeUIManager;

        public InstructionModeContextService(LocalRepository localRepository, IFPSMonitoringService fpsMonitoringService,
            IModelContextService modelContextService, Studio.Application.RuntimeInfo.DataTypes.StudioMode studioMode)
        {
            _localRepository = localRepository;
            _fpsMonitoringService = fpsMonitoringService;
            _modelContextService = modelContextService;
            _mode = studioMode;
        }

        public void Initialize()
        {
            // If getVersionInfo returns null, the version is recorded as "N/A" instead of failing.
            _version = _localRepository.getVersionInfo()?.version.ToString() ?? "N/A";
        }

        public ApplicationContext GetApplicationContext()
        {
            var modelContext = _modelContextService.GetLoadedModelContext();
            return new ApplicationContext(GetApplicationState(), modelContext);
        }
    }
}
