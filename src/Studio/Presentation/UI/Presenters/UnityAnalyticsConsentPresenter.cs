/*
 * Shows the analytics consent dialog filled in from stored preferences and writes the user's
 * choice back. On submit it stores the opt-in value, records that the dialog was shown and fires a
 * data-deletion signal if deletion was requested. Closing sets a flag that WaitUntilClosed polls
 * once per frame.
 */
using Zenject;
using Cysharp.Threading.Tasks;
using System;
using Studio.View.Dialogs;
using Studio.Application.Preferences;
using Studio.Application.Signals;

namespace Studio.Presentation.UI.Presenters
{
    public class UnityAnalyticsConsentPresenter : IUnityAnalyticsConsentPresenter
    {
        private readonly IUnityAnalyticsConsentView _view;
        private readonly IUnityAnalyticsPreferences _unityAnalyticsPreferences;
        private readonly SignalBus _signalBus;
        /// <summary>
        /// Set only by the Closed event; submitting alone does not end WaitUntilClosed.
        /// </summary>
        private bool _isClosed;

        public UnityAnalyticsConsentPresenter(
            IUnityAnalyticsConsentView view,
            IUnityAnalyticsPreferences unityAnalyticsPreferences,
            SignalBus signalBus
        )
        {
            _view = view;
            _unityAnalyticsPreferences = unityAnalyticsPreferences;
            _signalBus = signalBus;

            _view.Submitted += HandleViewSubmitted;
            _view.Closed += HandleViewClosed;

            // The stored values let a repeated dialog show the earlier choice and whether data was
            // already tracked.
            _view.Data = new IUnityAnalyticsConsentView.InitializationData
            {
                IsOptedIn = _unityAnalyticsPreferences.IsOptedIn.Value,
                HasPreviouslyConfirmed = _unityAnalyticsPreferences.HasDisplayedOptInDialog.Value,
                HasPreviouslyTrackedData = _unityAnalyticsPreferences.HasPreviouslyTrackedData.Value
            };
        }

        public async UniTask WaitUntilClosed()
        {
            // Yields one player-loop frame per check until Closed fires; returns at once if the
            // view is already closed.
            while (!_isClosed)
            {
                await UniTask.Yield();
            }
        }

        private void HandleViewClosed()
        {
            _isClosed = true;
        }

        private void HandleViewSubmitted(IUnityAnalyticsConsentView.Result result)
        {
            _unityAnalyticsPreferences.IsOptedIn.Value = result.IsOptedIn;
            // Set true on every submit, whether the user opted in or out.
            _unityAnalyticsPreferences.HasDisplayedOptInDialog.Value = true;

            if (result.DeleteData)
            {
                // Deletion is only requested here through the SignalBus; this presenter removes no
                // data itself.
                _signalBus.Fire<UnityAnalyticsDataDeletionRequestedSignal>();
            }
        }
    }
}
