/*
 * Reports a launch event tagged with the client version, starts the external patcher and ends the
 * application.
 */
using Script.PriviNex.Analytics;
using Studio.Application.Services;
using Studio.Application.Utility;
using System;
using UnityEngine;

namespace Studio.Startup.Services
{
    public class PatcherService : IPatcherService
    {
        private readonly IStudioVersionInfoService _studioVersionInfoService;
        private readonly IStudioAnalyticsService _studioAnalyticsService;

        public PatcherService(IStudioVersionInfoService studioVersionInfoService, IStudioAnalyticsService studioAnalyticsService)
        {
            _studioVersionInfoService = studioVersionInfoService;
            _studioAnalyticsService = studioAnalyticsService;
        }
        public void LaunchPatcherAndExit()
        {
            var clientVersionInfo = _studioVersionInfoService.ClientVersionInfo;
            // A version whose text is " 1.2.3 " is reported as "Patch: 1.2.3".
            var analyticsString = $"Patch: {clientVersionInfo.version.ToString().Trim()}";

            _studioAnalyticsService.ReportLaunch(analyticsString);

            StudioLauncherUtility.LaunchPatcher();
            UnityEngine.Application.Quit();
            // Quit only requests shutdown, so the throw stops the caller from carrying on with
            // startup.
            throw new OperationCanceledException();
        }
    }
}
