/*
 * Extends the startup sequence service so a non-critical failure can also show a popup. A
 * ConnectionException shows a connection error dialog, and an API or web service exception shows
 * the backend error dialog. Whether a popup has been shown is kept on the critical notification UI
 * service, so after either dialog this path shows no further popup.
 */
using Cysharp.Threading.Tasks;
using Script.Services;
using Studio.Application.Configuration;
using Studio.Common.Client;
using Studio.Application.Exceptions;
using Studio.Application.Services.Info;
using Studio.Presentation.UI.Presenters;
using Studio.Startup.Initialization;
using Studio.View.Dialogs;
using System;
using System.Threading;
using UnityEngine;

namespace Studio.Startup.Services
{
    public class InitializationSequenceServiceForInitializationMode : InitializationSequenceService
    {
        private static readonly IOkayDialog.InitializationData s_ConnectionErrorData = new IOkayDialog.InitializationData()
        {
            Title = "Connection Error",
            Content = "There was an error connecting to Studio's backend services. Please check your internet connection and try again. You may continue to use Studio, but online functionality will not work."
        };

        private readonly IStartupCriticalNotificationUIService _criticalNotificationUIService;

        public InitializationSequenceServiceForInitializationMode(
            IInitializationSequence initializationSequence,
            IInternetReachabilityService internetReachabilityService,
            ILoadedFileService loadedFileService,
            IFeatureFlags featureFlags,
            IOkayDialog.Factory okayDialogFactory,
            IProgressBox.Factory progressBoxFactory,
            IErrorTroubleshootingPresenter.Factory errorTroubleshootingPresenterFactory,
            IStartupCriticalNotificationUIService criticalNotificationUIService) : base(initializationSequence, internetReachabilityService, loadedFileService, featureFlags, okayDialogFactory, progressBoxFactory, errorTroubleshootingPresenterFactory)
        {
            _criticalNotificationUIService = criticalNotificationUIService;
        }

        protected override async UniTask ShowNonCriticalErrorDialogAsync(Exception ex, CancellationToken token)
        {
            if (ex is not ConnectionException ce)
                Debug.LogException(ex);

            // The logging above still runs when the popup was already shown; only the dialog is
            // skipped.
            if (_criticalNotificationUIService.HasShownConnectionErrorPopup) return;

            //Special case connection exceptions
            if (ex is ConnectionException connEx)
            {
                await ShowOkDialog(s_ConnectionErrorData, token);
                _criticalNotificationUIService.HasShownConnectionErrorPopup = true;
            }
            else if (ex is APIException || ex is StudioWebServiceException)
            {
                await ShowOkDialog(s_APIErrorData, token);
                _criticalNotificationUIService.HasShownConnectionErrorPopup = true;
            }

            // Reached even when no dialog was shown, for example for an exception type that
            // matches neither branch, so a cancelled token always raises
            // OperationCanceledException here.
            token.ThrowIfCancellationRequested();
        }
    }
}
