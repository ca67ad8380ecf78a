/*
 * Starts the startup initialization sequence in the background and decides how a failed step is
 * reported. Initialize launches ExecuteSequenceAsync without awaiting it, passing a token that
 * Dispose cancels. HandleFailureAsync splits failures on the step's flags. A critical failure
 * closes the progress box, waits for the troubleshooting presenter to finish, then quits the
 * application. A non-critical failure goes to ShowNonCriticalErrorDialogAsync, which in this class
 * only logs. The dialog methods are virtual so a derived service can change how errors are shown.
 */
using Cysharp.Threading.Tasks;
using Script.Services;
using Studio.Application.Configuration;
using Studio.Application.Services.Info;
using Studio.Common.Client;
using Studio.Presentation.UI.Presenters;
using Studio.Startup.Initialization;
using Studio.UI;
using Studio.View.Dialogs;
using System;
using System.Threading;
using UnityEngine;
using Zenject;

namespace Studio.Startup.Services
{
    public partial class InitializationSequenceService : IInitializable, IDisposable
    {
        private readonly IInitializationSequence _initializationSequence;
        private readonly IInternetReachabilityService _internetReachabilityService;
        private readonly ILoadedFileService _loadedFileService;
        private readonly IFeatureFlags _featureFlags;
        private readonly IOkayDialog.Factory _okayDialogFactory;
        private readonly IProgressBox.Factory _progressBoxFactory;
        private readonly IErrorTroubleshootingPresenter.Factory _errorTroubleshootingPresenterFactory;
        private readonly DiContainer _container;
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Protected, so instances are created through a derived class such as the one that adds
        /// connection error popups.
        /// </summary>
        protected InitializationSequenceService(
            IInitializationSequence initializationSequence,
            IInternetReachabilityService internetReachabilityService,
            ILoadedFileService loadedFileService,
            IFeatureFlags featureFlags,
            IOkayDialog.Factory okayDialogFactory,
            IProgressBox.Factory progressBoxFactory,
            IErrorTroubleshootingPresenter.Factory errorTroubleshootingPresenterFactory
        )
        {
            _initializationSequence = initializationSequence;
            _internetReachabilityService = internetReachabilityService;
            _loadedFileService = loadedFileService;
            _featureFlags = featureFlags;
            _okayDialogFactory = okayDialogFactory;
            _progressBoxFactory = progressBoxFactory;
            _errorTroubleshootingPresenterFactory = errorTroubleshootingPresenterFactory;
        }

        public virtual void Initialize()
        {
            // Forget discards the returned task, so Initialize returns at once and errors from the
            // sequence are not rethrown here.
            ExecuteSequenceAsync(_cancellationTokenSource.Token).Forget();
        }

        public virtual void Dispose()
        {
            // Cancel runs before Dispose so pending awaits see the cancellation. Nulling the field
            // makes a second Dispose call do nothing.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
        }

        protected virtual async UniTask HandleFailureAsync(IInitializationStep step, Exception exception, IProgressBox progressBox, CancellationToken token)
        {
            if (step.IsCritical)
            {
                if (step.RequiresInternetConnection)
                {
                    // Such a step is still handled as critical; the log only flags the
                    // combination.
                    Debug.LogError($"A step that requires internet connection is marked as critical: {step}");
                }

                progressBox.Dispose();

                await ShowCriticalErrorDialogAsync(exception, token);
                // Quit is requested only after the user has finished with the troubleshooting
                // presenter.
                UnityEngine.Application.Quit();
            }
            else
            {
                await ShowNonCriticalErrorDialogAsync(exception, token);
            }
        }

        protected virtual async UniTask ShowCriticalErrorDialogAsync(Exception ex, CancellationToken token)
        {
            Debug.LogException(ex);
            await _errorTroubleshootingPresenterFactory.Create(new IErrorTroubleshootingPresenter.InitializationData { Exception = ex }).AwaitCompletion();
            // Checked after the presenter completes, so a Dispose during the wait ends the caller
            // with OperationCanceledException before the quit is requested.
            token.ThrowIfCancellationRequested();
        }

        protected virtual UniTask ShowNonCriticalErrorDialogAsync(Exception ex, CancellationToken token)
        {
            // ConnectionException is left out of the log, other exceptions are logged, and no
            // dialog is shown.
            if (ex is not ConnectionException ce)
                Debug.LogException(ex);
            return UniTask.CompletedTask;
        }

        protected virtual async UniTask ShowOkDialog(IOkayDialog.InitializationData data, CancellationToken token)
        {
            await _okayDialogFactory.Create(data).AwaitClose();
            token.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Static and shared by all instances; the derived service shows it for backend API
        /// failures.
        /// </summary>
        protected static readonly IOkayDialog.InitializationData s_APIErrorData = new IOkayDialog.InitializationData()
        {
            Title = "Backend Error",
            Content = "There was a problem with Studio's backend services. You may continue to use Studio, but online functionality may not work correctly.",
        };
    }
}
