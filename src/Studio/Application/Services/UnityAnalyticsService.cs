/*
 * Links Unity Analytics data collection to the user's opt-in preference and handles requests to
 * delete collected data. Initialize cancels any earlier run, starts Unity Services asynchronously
 * and subscribes to the deletion signal. Once the services are ready, collection starts if the
 * user is opted in, and preference changes start or stop it from then on. _listening records
 * whether collection is running, so StopListening flushes only when there is something to send.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Studio.Application.Preferences;
using Studio.Application.Signals;
using UnityEngine;
using Unity.Services.Analytics;
using Zenject;
using Unity.Services.Core;

namespace Studio.Application.Services
{
    public class UnityAnalyticsService : IInitializable, IDisposable
    {
        public UnityAnalyticsService(IUnityAnalyticsPreferences unityAnalyticsPreferences, LazyInject<IAnalyticsService> baseUnityService, SignalBus signalBus)
        {
            _unityAnalyticsPreferences = unityAnalyticsPreferences;
            _baseUnityService = baseUnityService;
            _signalBus = signalBus;
        }

        public void Initialize()
        {
            // Calling StopListening first cancels any pending initialization and removes the
            // preference handler, so calling Initialize again does not stack subscriptions.
            StopListening();

            var initializeCancellationTokenSource = _initializeCancellationTokenSource = new CancellationTokenSource();

            //Initialize unity and listen as listening callback will track the preference changed callback
            InitializeAsync(initializeCancellationTokenSource.Token).Forget();
            
            _signalBus.Subscribe<UnityAnalyticsDataDeletionRequestedSignal>(HandleUnityAnalyticsDataDeletionRequestedSignal);
        }

        public void Dispose()
        {
            StopListening();
            
            // TryUnsubscribe does not throw when the handler was never subscribed.
            _signalBus.TryUnsubscribe<UnityAnalyticsDataDeletionRequestedSignal>(HandleUnityAnalyticsDataDeletionRequestedSignal);
        }

        private void StopListening()
        {
            if (_listening)
            {
                //Resets build internal buffer that could not be sent in the case that force send is disabled.
                _baseUnityService.Value.Flush();
            }
            
            _initializeCancellationTokenSource?.Cancel();
            _initializeCancellationTokenSource?.Dispose();
            
            // Removing the preference handler also works when it was never added, because removing
            // an absent delegate does nothing.
            _unityAnalyticsPreferences.IsOptedIn.ValueChanged -= HandleIsOptedInChanged;

            _listening = false;
        }

        private async UniTaskVoid InitializeAsync(CancellationToken cancellationToken)
        {
            // Nothing below may touch the analytics service until Unity Services have finished
            // initializing. The preference handler is therefore attached only after this point.
            await UnityServices.InitializeAsync();
            
            // A cancellation requested while services were initializing stops the run here, before
            // data collection starts or the handler is attached.
            if (cancellationToken.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }
            
            LogAnalyticsValue();

            if (_unityAnalyticsPreferences.IsOptedIn.Value)
            {
                _baseUnityService.Value.StartDataCollection();
                _listening = true;
            }
            
            _unityAnalyticsPreferences.IsOptedIn.ValueChanged += HandleIsOptedInChanged;
        }
        
        /// <summary>
        /// Opting in marks HasPreviouslyTrackedData, which
        /// HandleUnityAnalyticsDataDeletionRequestedSignal later clears.
        /// </summary>
        private void HandleIsOptedInChanged(bool oldValue, bool newValue)
        {
            if (newValue)
            {
                _baseUnityService.Value.StartDataCollection();

                _unityAnalyticsPreferences.HasPreviouslyTrackedData.Value = true;
            }
            else
            {
                _baseUnityService.Value.StopDataCollection();
            }

            // Mirrors the preference, so a later StopListening flushes only while collection is
            // running.
            _listening = newValue;

            LogAnalyticsValue();
        }
        
        private void HandleUnityAnalyticsDataDeletionRequestedSignal(UnityAnalyticsDataDeletionRequestedSignal signal)
        {
            // Unity Analytics requires opt-out before its own data deletion API will run.
            if (_unityAnalyticsPreferences.IsOptedIn.Value)
            {
                Debug.LogError("Cannot delete data while opted in.");
                return;
            }

            _baseUnityService.Value.RequestDataDeletion();

            // The flag is cleared straight after the request is issued, without waiting for any
            // confirmation.
            _unityAnalyticsPreferences.HasPreviouslyTrackedData.Value = false;
        }

        private void LogAnalyticsValue()
        {
            var userIsOptedIn = _unityAnalyticsPreferences.IsOptedIn.Value;
            
            Debug.Log("Analytics is " + (userIsOptedIn ? "" : "not ") + "enabled. Your Unity Analytics user ID is: " + _baseUnityService.Value.GetAnalyticsUserID());
        }

        private readonly IUnityAnalyticsPreferences _unityAnalyticsPreferences;
        private readonly LazyInject<IAnalyticsService> _baseUnityService;
        private readonly SignalBus _signalBus;

        private CancellationTokenSource _initializeCancellationTokenSource;
        private bool _listening;
    }
}
