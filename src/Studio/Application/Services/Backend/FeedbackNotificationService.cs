/*
 * Loads feedback prompts from the content API at startup, keeps only those not yet confirmed or
 * dismissed too often, groups them by feature tag, and raises NotificationReadyToShow when use of
 * a feature reaches a prompt's threshold. Initialize starts the load and subscribes to
 * FeatureTagActivatedSignal. Each signal handler first awaits the load's completion source, so
 * signals that arrive early wait for the dictionary to be filled. Use counts, dismissal counts and
 * confirmation flags are stored through the preferences object, while last-activation times and
 * the once-per-session flag are held only in memory. The UI reports back through the confirmed and
 * dismissed handlers, which reset the use count and can drop a prompt from memory.
 */
using StudioFeatureTag = Script.Supports.StudioFeatureTag;
using System;
using System.Collections.Generic;
using System.Linq;
using PriviNex.Studio.BFF;
using Cysharp.Threading.Tasks;
using Script.PriviNex.Analytics;
using Studio.Application.Preferences;
using Studio.Application.Services.Info;
using Studio.Application.Signals;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using Zenject;
using static Studio.Application.Mapping.BFFModelExtension;

namespace Studio.Application.Services.Backend
{
    public class FeedbackNotificationService : IFeedbackNotificationService, IInitializable, IDisposable
    {
        public event Action<FeedbackNotification> NotificationReadyToShow;

        private readonly IAppVersionService _appVersionService;
        private readonly ISystemInfoService _systemInfoService;
        private readonly IContentAPI _contentAPI;
        private readonly IFeedbackNotificationPreferences _notificationPreferences;
        private readonly IStudioAnalyticsService _studioAnalyticsService;
        private readonly SignalBus _signalBus;
        
        /// <summary>
        /// Gates signal handling until the dictionary is filled; if loading fails or is cancelled,
        /// waiting handlers get that fault or cancellation and stop before reading the dictionary.
        /// </summary>
        private readonly UniTaskCompletionSource _initializationCompletionSource = new UniTaskCompletionSource();
        private readonly Dictionary<StudioFeatureTag, List<FeedbackNotification>> _notificationsByFeatureTag = new Dictionary<StudioFeatureTag, List<FeedbackNotification>>();
        /// <summary>
        /// Lets at most one prompt be raised between Initialize calls; once it is set, later
        /// qualifying activations are still counted but raise nothing.
        /// </summary>
        private bool _hasShownNotificationThisSession;

        public FeedbackNotificationService(IAppVersionService appVersionService, ISystemInfoService systemInfoService, IContentAPI contentAPI, IFeedbackNotificationPreferences notificationPreferences, IStudioAnalyticsService studioAnalyticsService, SignalBus signalBus)
        {
            _appVersionService = appVersionService;
            _systemInfoService = systemInfoService;
            _contentAPI = contentAPI;
            _notificationPreferences = notificationPreferences;
            _studioAnalyticsService = studioAnalyticsService;
            _signalBus = signalBus;
        }

        public void Initialize()
        {
            InitializeAsync().Forget();
            // The load is already running, so a signal received at this point simply waits on the
            // completion source.
            _signalBus.Subscribe<FeatureTagActivatedSignal>(HandleFeatureTagActivatedSignal);

            _hasShownNotificationThisSession = false;
        }

        public void Dispose()
        {
            _signalBus.TryUnsubscribe<FeatureTagActivatedSignal>(HandleFeatureTagActivatedSignal);
        }

        private void HandleFeatureTagActivatedSignal(FeatureTagActivatedSignal signal)
        {
            HandleFeatureTagActivatedSignalAsync(signal).Forget();
        }

        private async UniTask HandleFeatureTagActivatedSignalAsync(FeatureTagActivatedSignal signal)
        {
            // Captured before awaiting initialization, so the cooldown is measured from when the
            // feature was used rather than from when loading finished.
            DateTime timeOfSignal = DateTime.UtcNow;
            await _initializationCompletionSource.Task;

            if (!_notificationsByFeatureTag.TryGetValue(signal.FeatureTag, out List<FeedbackNotification> notifications) || notifications.Count == 0)
            {
                return;
            }

            for (int i = 0; i < notifications.Count; i++)
            {
                FeedbackNotification notification = notifications[i];
                // Activations inside the cooldown neither count nor move LastActivation; for
                // example, with a one-hour cooldown and a last activation 30 minutes ago, this
                // prompt is skipped.
                if ((timeOfSignal - notification.LastActivation) < notification.ActivationCooldown)
                {
                    continue;
                }

                // The counter is read, incremented and written back through preferences, so it
                // outlasts the session until a confirm or dismiss resets it to 0.
                int usesToday = _notificationPreferences.GetFeatureUsesForFeedbackNotification(notification.Id);
                usesToday++;
                _notificationPreferences.SetFeatureUsesForFeedbackNotification(notification.Id, usesToday);

                notification.LastActivation = timeOfSignal;

                // With MinUses 3, the third activation outside the cooldown raises the event; the
                // loop continues so other prompts for the same tag still have their uses counted.
                if (usesToday >= notification.MinUses && !_hasShownNotificationThisSession)
                {
                    _hasShownNotificationThisSession = true;
                    NotificationReadyToShow?.Invoke(notification);
                }
            }
        }

        /// <summary>
        /// Marking the prompt confirmed makes FilterNotification drop it on every later load, and
        /// removing it here stops it from firing again in this session.
        /// </summary>
        public void HandleFeedbackNotificationConfirmed(FeedbackNotification notification, int rating)
        {
            _notificationPreferences.SetFeedbackNotificationConfirmed(notification.Id, true);
            _notificationPreferences.SetFeatureUsesForFeedbackNotification(notification.Id, 0);
            
            SubmitRating(notification, rating);
            RemoveNotification(notification);
        }

        /// <summary>
        /// Each dismissal adds to a stored counter and resets the use count, so the prompt needs
        /// MinUses fresh activations before it can appear again.
        /// </summary>
        public void HandleFeedbackNotificationDismissed(FeedbackNotification notification)
        {
            int timesDismissed = _notificationPreferences.GetTimesFeedbackNotificationDismissed(notification.Id);
            timesDismissed++;
            _notificationPreferences.SetTimesFeedbackNotificationDismissed(notification.Id, timesDismissed);
            _notificationPreferences.SetFeatureUsesForFeedbackNotification(notification.Id, 0);

            // A negative MaxAppearances means no limit. With MaxAppearances 2, the second
            // dismissal removes the prompt now, and FilterNotification applies the same test on
            // later loads.
            if (notification.MaxAppearances >= 0 && timesDismissed >= notification.MaxAppearances)
            {
                RemoveNotification(notification);
            }
        }

        private void RemoveNotification(FeedbackNotification notification)
        {
            // Prompts are removed by tag and then by List.Remove, so a prompt that is no longer
            // listed is simply ignored.
            if (_notificationsByFeatureTag.TryGetValue(notification.FeatureTag, out List<FeedbackNotification> notifications))
            {
                notifications.Remove(notification);
            }
        }

        private void SubmitRating(FeedbackNotification notification, int rating)
        {
            _studioAnalyticsService.ReportAnalyticsEvent(
                new FeedbackNotificationSubmittedAnalyticsEvent(
                    notification.Id, 
                    notification.FeatureTag.ToString(),
                    rating));
        }

        private async UniTask InitializeAsync()
        {
            try
            {
                var feedbackNotifications = await LoadFeedbackNotificationsAsync();
                // Filtering runs on the DTOs before mapping, so entries whose feature tag does not
                // parse as a StudioFeatureTag never reach the dictionary.
                List<FeedbackNotification> notifications = feedbackNotifications.Where(FilterNotification).Select(MapToDataModel).ToList();
                _notificationsByFeatureTag.Clear();
                foreach (FeedbackNotification notification in notifications)
                {
                    if (!_notificationsByFeatureTag.TryGetValue(notification.FeatureTag, out List<FeedbackNotification> notificationsWithTag))
                    {
                        notificationsWithTag = new List<FeedbackNotification>();
                        _notificationsByFeatureTag.Add(notification.FeatureTag, notificationsWithTag);
                    }

                    notificationsWithTag.Add(notification);
                }

                // Only after the dictionary is fully built are waiting signal handlers released.
                _initializationCompletionSource.TrySetResult();
            }
            catch (OperationCanceledException)
            {
                // Cancellation passes through to waiting handlers without being logged.
                _initializationCompletionSource.TrySetCanceled();
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
                // Any other failure, including an unsupported OS from the request setup, is logged
                // and faults the source, so waiting handlers stop.
                _initializationCompletionSource.TrySetException(ex);
            }
        }

        private async UniTask<List<FeedbackNotificationDTO>> LoadFeedbackNotificationsAsync()
        {
            // The request is described by release channel, app version, OS family and OS version,
            // with the language fixed to "en".
            AppTypeDTO appType = _appVersionService.IsEarlyAccess ? AppTypeDTO.EarlyAccess : AppTypeDTO.General; 
            string version = _appVersionService.AppVersion.ToString();
            // Both Windows variants map to one DTO value; any other OS type throws before the
            // request is sent.
            OSTypeDTO osType = _systemInfoService.OSType switch
            {
                OSType.Windows32 or OSType.Windows64 => OSTypeDTO.Windows,
                OSType.Mac => OSTypeDTO.Mac,
                OSType.Linux => OSTypeDTO.Linux,
                _ => throw new NotSupportedException("Unsupported OS")
            };
            string osVersion = _systemInfoService.OSVersion;
            
            var response = await _contentAPI.GetFeedbackNotificationsAsync(appType, version, osType, osVersion, "en");
            // A non-OK status is logged and treated as "no prompts", so initialization still
            // completes without error.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                UnityEngine.Debug.LogError($"Failed to load feedback notifications: {response.StatusCode} ({response.ErrorText})");
                return new List<FeedbackNotificationDTO>();
            }

            // A missing payload or a missing list also gives an empty list.
            return response.Data?.FeedbackNotifications ?? new List<FeedbackNotificationDTO>();
        }

        /// <summary>
        /// Keeps a DTO only if it was never confirmed, has dismissals below its MaxAppearances when
        /// that value is non-negative, and has a feature tag that names a StudioFeatureTag member.
        /// </summary>
        private bool FilterNotification(FeedbackNotificationDTO notification)
        {
            if (_notificationPreferences.IsFeedbackNotificationConfirmed(notification.Id))
            {
                return false;
            }

            if (notification.MaxAppearances >= 0 
                && _notificationPreferences.GetTimesFeedbackNotificationDismissed(notification.Id) >= notification.MaxAppearances)
            {
                return false;
            }

            if (!Enum.TryParse(notification.FeatureTag, out StudioFeatureTag _))
            {
                return false;
            }
            
            return true;
        }
    }
}
