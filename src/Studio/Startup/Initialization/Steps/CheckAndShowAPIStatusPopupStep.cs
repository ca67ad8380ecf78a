/*
 * Waits for two earlier initialization steps, the API status and the patch info, and shows a
 * critical notice whenever the status is anything other than Active. The status result is awaited
 * first, then the patch info, and cancellation is checked only once both have arrived. The notice
 * text depends on whether a Deprecated status came with a sunset date. The patch info only decides
 * whether the Update button is enabled. Before the notice is shown, the shared notification
 * service is marked as having shown its connection error popup.
 */
using Cysharp.Threading.Tasks;
using Studio.Application.Configuration;
using Studio.BFF.Model;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using Studio.Startup.Services;
using System;
using System.Threading;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace Studio.Startup.Initialization.Steps
{
    /// <summary>
    /// Waits for the API status and patch info steps, then shows a blocking notice when this
    /// version is no longer Active.
    /// </summary>
    public class CheckAndShowAPIStatusPopupStep : IInitializationStep
    {
        #region Notification Strings
        
        private const string k_VersionNotificationTitle = "Unsupported Studio Version";

        /// <summary>
        /// The {0} placeholder receives the sunset date formatted by ToShortDateString, which
        /// follows the current culture's date format.
        /// </summary>
        private const string k_DeprecatedNotificationContentFormat =
            "<p>The version of Studio you are using is no longer supported. Please update by {0} to continue using online features.</p>";

        private const string k_SunsetNotificationContent =
            "<p>The version of Studio you are using is no longer supported. Please update to the latest version to continue using online features. You may continue to use this version of Studio, but online functionality will not work.</p>";

        private const string k_VersionNotificationConfirmText = "OK";
        private const string k_VersionNotificationUpdateText = "Update";
        private const string k_VersionNotificationLinkText = "Download page";

        private const string k_VersionNotificationLinkUrl =
            "https://www.privinex.com/v3/studio/download.page";
        
        #endregion

        private readonly IInitializationStepWithResult<APIStatusResponseDTO> _statusProvider;
        private readonly IInitializationStepWithResult<StudioPatchInfo> _patchInfoProvider;
        private readonly IStartupCriticalNotificationUIService _criticalNotificationUIService;

        public bool IsCritical => false;
        public bool RequiresInternetConnection => true;
        public OptionalFeature? RequiredFeature => null;
        public InitializationType InitializationType => InitializationType.Initial;

        public CheckAndShowAPIStatusPopupStep(
            IInitializationStepWithResult<APIStatusResponseDTO> statusProvider,
            IInitializationStepWithResult<StudioPatchInfo> patchInfoProvider,
            IStartupCriticalNotificationUIService criticalNotificationUIService)
        {
            _statusProvider = statusProvider;
            _patchInfoProvider = patchInfoProvider;
            _criticalNotificationUIService = criticalNotificationUIService;
        }

        public virtual async UniTask ExecuteAsync(CancellationToken cancellationToken,
            IProgress<BasicProgressData> progress = null)
        {
            // Neither await takes the cancellation token, so a cancellation is noticed only on the
            // check below, after both results arrive.
            var statusResponse = await _statusProvider.AwaitResultAsync();
            var patchInfo = await _patchInfoProvider.AwaitResultAsync();
            cancellationToken.ThrowIfCancellationRequested();

            // Only Active skips the notice. Deprecated without a sunset date falls back to the
            // sunset text.
            if (statusResponse.Status == APIStatusTypeDTO.Active)
                return;
            
            // For example, Deprecated with a SunsetDate gets the dated text, while Deprecated with
            // a null SunsetDate, or any other non-Active status, gets the general unsupported
            // text.
            var content = statusResponse is { Status: APIStatusTypeDTO.Deprecated, SunsetDate: not null }
            ? string.Format(k_DeprecatedNotificationContentFormat, statusResponse.SunsetDate.Value.ToShortDateString())
            : k_SunsetNotificationContent;

            // Id and ImageUrl are left null and dismissing is disabled. Update is enabled when the
            // patch info reports updates, and it is always enabled in the editor.
            var criticalNotification = new CriticalNotification()
            {
                Id = null,
                Title = k_VersionNotificationTitle,
                Content = content,
                ImageUrl = null,
                ConfirmText = k_VersionNotificationConfirmText,
                EnableDismiss = false,
                DismissText = null,
                EnableUpdate = patchInfo.HasUpdates || UnityEngine.Application.isEditor,
                UpdateText = k_VersionNotificationUpdateText,
                LinkTitle = k_VersionNotificationLinkText,
                LinkUrl = k_VersionNotificationLinkUrl
            };

            // Set before showing, so a later connection error popup is suppressed while this
            // notice covers the same cause.
            _criticalNotificationUIService.HasShownConnectionErrorPopup = true;
            // The step finishes only when this call completes, and the cancellation token is
            // passed through to it.
            await _criticalNotificationUIService.ShowCriticalNotificationAsync(criticalNotification, false, cancellationToken);
        }
    }
}
