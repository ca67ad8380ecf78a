/*
 * Shows the analytics consent dialog on initial startup. The dialog is skipped when the
 * preferences record that the opt-in dialog was already displayed. Otherwise the step waits until
 * the dialog closes.
 */
using Cysharp.Threading.Tasks;
using Studio.Application.Configuration;
using Studio.Application.Preferences;
using Studio.DataModel.Info;
using Studio.Presentation.UI.Presenters;
using System;
using System.Threading;
using Zenject;

namespace Studio.Startup.Initialization.Steps
{
    public class CheckUnityAnalyticsConsentStep : IInitializationStep
    {
        private readonly IUnityAnalyticsPreferences _unityAnalyticsPreferences;
        private readonly IUnityAnalyticsConsentPresenter.Factory _consentControllerFactory;

        public bool IsCritical => false;
        public bool RequiresInternetConnection => false;
        public OptionalFeature? RequiredFeature => null;
        public InitializationType InitializationType => InitializationType.Initial;

        public CheckUnityAnalyticsConsentStep(
            IUnityAnalyticsPreferences unityAnalyticsPreferences,
            IUnityAnalyticsConsentPresenter.Factory consentControllerFactory)
        {
            _unityAnalyticsPreferences = unityAnalyticsPreferences;
            _consentControllerFactory = consentControllerFactory;
        }

        public virtual async UniTask ExecuteAsync(CancellationToken cancellationToken,
            IProgress<BasicProgressData> progress = null)
        {
            // The step checks only whether the dialog was displayed, not what the user chose.
            if (_unityAnalyticsPreferences.HasDisplayedOptInDialog.Value)
                return;

            // A new presenter is created from the factory, and the step waits for it to close.
            // Nothing in this step sets the displayed flag.
            await _consentControllerFactory.Create().WaitUntilClosed();
            // Cancellation is seen only after the dialog closes, because WaitUntilClosed takes no
            // token.
            cancellationToken.ThrowIfCancellationRequested();
        }
    }
}
