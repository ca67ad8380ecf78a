/*
 * Offers the user an application update during initial startup, based on the patch info that
 * another step produces and this step awaits. For a required update the user can only update or
 * exit; an optional update can be declined, and startup then continues. Both prompts wait on a
 * completion source that the window's submit and cancel events resolve. The step does nothing in
 * the editor, is non-critical and needs internet.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Application.Services.DataManagement;
using Studio.DataModel.Info;
using Studio.Startup;
using Studio.Startup.Initialization;
using Studio.Startup.Services;
using UnityEngine;

namespace Studio.Startup.Initialization.Steps
{
    public class PromptForApplicationUpdateStep : IInitializationStep
    {
        private readonly IInitializationStepWithResult<StudioPatchInfo> _patchInfoProvider;
        private readonly IPatcherService _patcherService;

        public bool IsCritical => false;
        public bool RequiresInternetConnection => true;
        public Application.Configuration.OptionalFeature? RequiredFeature => default;
        public InitializationType InitializationType => InitializationType.Initial;

        public PromptForApplicationUpdateStep(IInitializationStepWithResult<StudioPatchInfo> patchInfoProvider, IPatcherService patcherService)
        {
            _patchInfoProvider = patchInfoProvider;
            _patcherService = patcherService;
        }
        
        public virtual async UniTask ExecuteAsync(CancellationToken cancellationToken, System.IProgress<BasicProgressData> progress = null)
        {
            // In the editor the step returns before awaiting the patch info, so no prompt is ever
            // shown there.
            if (UnityEngine.Application.isEditor) return;

            StudioPatchInfo patchInfo = await _patchInfoProvider.AwaitResultAsync();
            var latestVersion = "";

            // The version named in the message is the last entry of the server's patch list, which
            // must therefore be non-empty whenever either update flag is set.
            if (patchInfo.HasRequiredUpdates || patchInfo.HasUpdates) {
                var versions = patchInfo.ServerVersion.patchVersionList;
                latestVersion = versions[versions.Count - 1].ToString();
            }

            if (patchInfo.HasRequiredUpdates)
            {
                var updateWindow = UpdateCancelWindow.Instantiate(
                    $"Studio {latestVersion} has been released and is required to run." + "\r\n" +
                    "Please update now to continue using the application.",
                    "");

                // The required prompt relabels its buttons to Exit and Update; the optional prompt
                // keeps the window's default labels.
                updateWindow.CancelText = "Exit";
                updateWindow.UpdateNowText = "Update";

                // Submit completes the source and cancel marks it canceled, so awaiting its task
                // either proceeds to the patcher or throws OperationCanceledException.
                var tcs = new UniTaskCompletionSource();
                updateWindow.onSubmit += () => tcs.TrySetResult();
                updateWindow.onCancel += () => tcs.TrySetCanceled();

                try
                {
                    await tcs.Task;
                    _patcherService.LaunchPatcherAndExit();
                }
                catch (OperationCanceledException)
                {
                    // Quit is requested and the cancellation is rethrown, so the caller also sees
                    // this step end canceled when a required update is refused.
                    UnityEngine.Application.Quit();
                    throw;
                }
            }
            else if (patchInfo.HasUpdates)
            {
                var updateWindow = UpdateCancelWindow.Instantiate(
                    $"Studio {latestVersion} has been released." + "\r\n" + 
                    "Would you like to update now?",
                    "");

                var tcs = new UniTaskCompletionSource();
                updateWindow.onSubmit += () => tcs.TrySetResult();
                updateWindow.onCancel += () => tcs.TrySetCanceled();

                try
                {
                    await tcs.Task;
                    _patcherService.LaunchPatcherAndExit();
                }
                catch (OperationCanceledException)
                {
                    // Declining is caught and only logged, so startup continues on the current
                    // version.
                    Debug.Log("User declined optional update.");
                }
            }
            else
            {
                Debug.Log("No patches to update to.");
            }
        }
    }
}
