using System;
using System.Net.Http;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Common.Client;
using Studio.DataModel.Info;
using Studio.Presentation.UI.Presenters;
using Studio.Startup.Initialization;
using UnityEngine;

namespace Studio.Startup.Services
{
    public partial class InitializationSequenceService
    {
        /// <summary>
        /// Runs the steps in order behind one progress box. Steps whose feature flag is off are
        /// skipped, and so are Initial steps once a model is loaded (build mode entered again). A
        /// step that needs the internet fails with a ConnectionException while none is reachable.
        /// A failed critical step ends the sequence; a failed non-critical step is reported and the
        /// sequence goes on.
        /// </summary>
        protected virtual async UniTask ExecuteSequenceAsync(CancellationToken token)
        {
            var steps = _initializationSequence.GetSteps();
            var isInitial = _loadedFileService.LoadedFile == null;
            var progressBox = _progressBoxFactory.Create(new IProgressBox.InitializationData(false));
            var progress = new Progress<BasicProgressData>(progressBox.SetProgressInfo);

            for (var i = 0; i < steps.Count; i++)
            {
                var step = steps[i];
                token.ThrowIfCancellationRequested();

                if (step.RequiredFeature.HasValue && !_featureFlags.GetFlag(step.RequiredFeature.Value))
                    continue;
                if (step.InitializationType == InitializationType.Initial && !isInitial)
                    continue;

                Debug.Log($"Initialization step {i + 1}/{steps.Count}: {step.GetType().Name}");
                progressBox.SetProgressInfo(new BasicProgressData(steps.Count, i, string.Empty));
                try
                {
                    if (step.RequiresInternetConnection && !_internetReachabilityService.IsInternetReachable())
                        throw new ConnectionException(new HttpRequestException("No internet connection is reachable."));

                    await step.ExecuteAsync(token, progress);
                }
                catch (OperationCanceledException) when (token.IsCancellationRequested)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    await HandleFailureAsync(step, exception, progressBox, token);
                    if (step.IsCritical)
                        return;
                }
            }

            progressBox.SetProgressInfo(new BasicProgressData(steps.Count, steps.Count, string.Empty));
            progressBox.Complete();
            progressBox.Dispose();
        }
    }
}
