/*
 * Collects local and server version information for the update prompt during initial startup,
 * reporting the launch to analytics once along the way. The local version comes from the version
 * info service. Unless a skip-update command-line argument is present, the server version is read
 * over the network and both are wrapped in a StudioPatchInfo result. When updates are skipped, the
 * result is default, so readers of this step's result must handle that case. The step is
 * non-critical.
 */
using System;
using Cysharp.Threading.Tasks;
using Script.PriviNex.Analytics;
using Studio.Application.Services;
using Studio.Application.Services.DataManagement;
using Studio.Application.Utility;
using Studio.DataModel.Version;
using Studio.Startup.Initialization;
using Studio.Startup.Services;
using UnityEngine;
using Zenject;

namespace Studio.Startup.Initialization.Steps
{
    public class LoadPatchInfoStep : InitializationStepWithResult<StudioPatchInfo>
    {
        private readonly IStudioVersionInfoService _studioVersionInfoService;
        private readonly IStudioAnalyticsService _studioAnalyticsService;
        private readonly INetworkFileService _networkFileService;
        private readonly ICommandLineArgumentsService _commandLineArgumentsService;
        private readonly BelleMexConfig _belleMexConfig;
        
        protected override bool ShouldWaitForResult => false;
        public override bool IsCritical => false;
        public override bool RequiresInternetConnection => false;
        public override Application.Configuration.OptionalFeature? RequiredFeature => default;
        public override InitializationType InitializationType => InitializationType.Initial;

        /// <summary>
        /// Injection uses this overload, which takes the BelleMexConfig out of Preferences and
        /// forwards it to the constructor below; that constructor accepts the config directly for
        /// callers that already hold one.
        /// </summary>
        [Inject]
        public LoadPatchInfoStep(
            IStudioVersionInfoService studioVersionInfoService,
            IStudioAnalyticsService studioAnalyticsService,
            INetworkFileService networkFileService,
            ICommandLineArgumentsService commandLineArgumentsService,
            Preferences preferences)
            : this(studioVersionInfoService, studioAnalyticsService, networkFileService, commandLineArgumentsService, preferences.BelleMexConfig) { }

        public LoadPatchInfoStep(
            IStudioVersionInfoService studioVersionInfoService,
            IStudioAnalyticsService studioAnalyticsService,
            INetworkFileService networkFileService,
            ICommandLineArgumentsService commandLineArgumentsService,
            BelleMexConfig belleMexConfig)
        {
            _studioVersionInfoService = studioVersionInfoService;
            _studioAnalyticsService = studioAnalyticsService;
            _networkFileService = networkFileService;
            _commandLineArgumentsService = commandLineArgumentsService;
            _belleMexConfig = belleMexConfig;
        }

        protected override async UniTask<StudioPatchInfo> ExecuteWithResultAsync(System.Threading.CancellationToken cancellationToken)
        {
            Debug.Log("CheckNewPatches");
            VersionInfoForClient localVersion = _studioVersionInfoService.ClientVersionInfo;
            Debug.Log($"Local Stud.io Version: {localVersion.version}");

            // IsReportLaunch is a flag kept on the shared analytics service, and it is set before
            // reporting, so later runs of this step skip the launch report. The parameters read
            // like "Start: <version>, CategoryType: <mode>, PaletteName: <palette>".
            if (!_studioAnalyticsService.IsReportLaunch)
            {
                _studioAnalyticsService.IsReportLaunch = true;
                var curVersion = localVersion?.version.ToString().Trim() ?? "null";
                var parameters =
                    $"Start: {curVersion}, CategoryType: {_belleMexConfig.BuildingPaletteMode}, PaletteName: {_belleMexConfig.DefaultPalette}";
                _studioAnalyticsService.ReportLaunch(parameters);
            }

            // The OSX launcher registration runs on every execution, including when updates are
            // skipped just below.
            StudioLauncherUtility.RegisterStudioLauncherOnOSX();

            if (_commandLineArgumentsService.SkipUpdate)
            {
                Debug.Log("skip update argument found in Studio Launcher");
                // Returning default ends the step without reading the server version, so no
                // StudioPatchInfo is built.
                return default;
            }

            Debug.Log("Read Server Version");
            // The server version is read only after all local work is done, so the network read is
            // the last thing the step waits on.
            VersionInfoForServer serverVersion = await _networkFileService.ReadVersionInfoAsync();
                        
            return new StudioPatchInfo(localVersion, serverVersion);
        }
    }
}
