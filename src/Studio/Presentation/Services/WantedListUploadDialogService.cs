/*
 * Runs an interactive wanted-list upload. UploadInteractivelyAsync returns a task backed by a
 * completion source that is passed through the whole flow. The login dialog service either runs
 * the upload or cancels that task. Each upload attempt reports an analytics event. A failure logs
 * the exception and offers a retry dialog. Success opens the returned URL, first showing a notice
 * when the list has items without a known number. The task ends only when the URL opens or the
 * user declines, either at login or at the retry prompt.
 */
using System;
using Cysharp.Threading.Tasks;
using Script.PriviNex.Analytics;
using Studio.Application.Services.Backend;
using Studio.DataModel.BackendData;
using Studio.UI.Handler;
using Studio.View.Dialogs;
using Zenject;

namespace Studio.Presentation.Services
{
    public class WantedListUploadDialogService : IWantedListUploadDialogService
    {
        private readonly IBffLoginDialogService _loginDialogService;
        private readonly IWantedListUploadService _wantedListUploadService;
        private readonly ILinkHandler _linkHandler;
        private readonly IStudioAnalyticsService _studioAnalyticsService;
        private readonly IOkayDialog.Factory _okayDialogFactory;
        private readonly ITryAgainDialog.Factory _tryAgainDialogFactory;

        /// <summary>
        /// Static content shared by every retry prompt.
        /// </summary>
        private static readonly ITryAgainDialog.InitializationData s_TryAgainData = new()
        {
            Title = "Add to Wanted List Error Notification",
            Content = "Failed to add to wanted list. Do you want to try again?"
        };

        /// <summary>
        /// Formatted with the unknown-item count and with "part" or "parts".
        /// </summary>
        private const string k_UnknownPartsMessage = "This model includes {0} custom {1} missing BL item no. They won't be added to wanted list.";

        public WantedListUploadDialogService
        (
            IBffLoginDialogService loginDialogService,
            IWantedListUploadService wantedListUploadService,
            ILinkHandler linkhandler,
            IStudioAnalyticsService studioAnalyticsService,
            IOkayDialog.Factory okayDialogFactory,
            ITryAgainDialog.Factory tryAgainDialogFactory
        )
        {
            _loginDialogService = loginDialogService;
            _wantedListUploadService = wantedListUploadService;
            _linkHandler = linkhandler;
            _studioAnalyticsService = studioAnalyticsService;
            _okayDialogFactory = okayDialogFactory;
            _tryAgainDialogFactory = tryAgainDialogFactory;
        }

        public UniTask UploadInteractivelyAsync(WantedList wantedList, AddToWantedListMode mode)
        {
            // Completed or cancelled later from dialog callbacks, so the caller awaits the whole
            // interaction rather than just the upload.
            UniTaskCompletionSource tcs = new();

            _loginDialogService.DoLoggedInAction
            (
                () => UploadAndOpenWantedListLoggedIn(wantedList, mode, tcs).Forget(),
                () => tcs.TrySetCanceled()
            );

            return tcs.Task;
        }

        private async UniTask UploadAndOpenWantedListLoggedIn(WantedList wantedList, AddToWantedListMode mode, UniTaskCompletionSource tcs)
        {
            // The outer catch covers both the upload and the success handling, so an exception
            // from either one shows the retry dialog.
            try
            {
                bool success = false;

                try
                {
                    string url = await _wantedListUploadService.UploadWantedListAsync(wantedList);
                    success = true;

                    HandleSuccessfulWantedListUpload(wantedList, url, tcs);
                }
                finally
                {
                    // Runs on every attempt, so each retry adds another event. The success flag
                    // stays false if the upload throws.
                    _studioAnalyticsService.ReportAnalyticsEvent(new AddToWantedListAnalyticsEvent(success, mode));
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
                HandleFailedWantedListUpload(wantedList, mode, tcs);
            }
        }

        private void HandleFailedWantedListUpload(WantedList wantedList, AddToWantedListMode mode, UniTaskCompletionSource tcs)
        {
            _tryAgainDialogFactory
               .Create(s_TryAgainData)
               .Submitted += retry =>
                {
                    if (retry)
                    {
                        // A retry reuses the same completion source, so the original caller's task
                        // still completes when this attempt succeeds.
                        UploadAndOpenWantedListLoggedIn(wantedList, mode, tcs).Forget();
                        return;
                    }

                    // Declining cancels the caller's task; TrySetCanceled does nothing if the task
                    // has already finished.
                    tcs.TrySetCanceled();
                };
        }

        private void HandleSuccessfulWantedListUpload(WantedList wantedList, string url, UniTaskCompletionSource tcs)
        {
            int unknownItemCount = wantedList.NumberOfUnknownItems;

            // With no unknown items, the URL opens at once. Otherwise a notice is shown first: a
            // count of 1 gives "1 custom part" and a count of 3 gives "3 custom parts".
            switch (unknownItemCount)
            {
                case 0:
                    _linkHandler.OpenLink(url);
                    tcs.TrySetResult();
                    return;
            }

            string textSuffix = unknownItemCount == 1 ? "part" : "parts";
            string content = string.Format(k_UnknownPartsMessage, unknownItemCount, textSuffix);

            IOkayDialog.InitializationData messageBoxData = new()
            {
                Title = "Notification",
                Content = content
            };

            _okayDialogFactory
               .Create(messageBoxData)
               .Closed += () =>
                {
                    _linkHandler.OpenLink(url);
                    tcs.TrySetResult();
                };
        }
    }
}
