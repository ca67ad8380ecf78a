/*
 * Logs a "Start" action to analytics, running for every initialization type rather than only the
 * initial one. The step is non-critical and completes without awaiting anything.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.PriviNex.Analytics;
using Zenject;

namespace Studio.Startup.Initialization.Steps
{
    public class LogStartActionStep : IInitializationStep
    {
        private readonly IStudioAnalyticsService _analyticsService;

        public bool IsCritical => false;
        public bool RequiresInternetConnection => false;
        public Application.Configuration.OptionalFeature? RequiredFeature => null;
        public InitializationType InitializationType => InitializationType.All;

        public LogStartActionStep(IStudioAnalyticsService analyticsService)
        {
            _analyticsService = analyticsService;
        }

        public UniTask ExecuteAsync(CancellationToken cancellationToken, System.IProgress<DataModel.Info.BasicProgressData> progress = null)
        {
            // The logging call is not awaited; the step returns an already completed task right
            // after making it.
            _analyticsService.LogAction("Start");
            return UniTask.CompletedTask;
        }
    }
}
