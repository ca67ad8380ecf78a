/*
 * Turns feedback notifications raised by the feedback notification service into dialogs. The
 * constructor subscribes to NotificationReadyToShow, and each event starts a task that is not
 * awaited: it waits for the notification's ShowDelay, creates the view through the factory, and
 * wires the view's Confirmed and Dismissed events back to the service. When a confirmation image
 * URL is set, the view is created with a null image and the texture is assigned once the web cache
 * returns it. Every pending task and callback shares one cancellation source, which Dispose
 * cancels after unsubscribing.
 */
using System;
using Cysharp.Threading.Tasks;
using Studio.Application.Services.Backend;
using Studio.DataModel.BackendData;
using Studio.UI;
using Studio.View.Dialogs;
using Zenject;

namespace Studio.Presentation.Services
{
    /// <summary>
    /// Pushes feedback notification dialogs to the view stack.
    /// </summary>
    public class FeedbackNotificationViewService : IDisposable
    {
        private readonly IViewStack _viewStack;
        private readonly IFeedbackNotificationView.Factory _feedbackNotificationViewFactory;
        private readonly IWebCache<UnityEngine.Texture2D> _imageCache;
        private readonly IFeedbackNotificationService _feedbackNotificationService;
        /// <summary>
        /// Shared by every pending show task and by the view callbacks; Dispose cancels and
        /// disposes it.
        /// </summary>
        private readonly System.Threading.CancellationTokenSource _cancellationTokenSource;
        
        
        public FeedbackNotificationViewService(IViewStack viewStack,
                                               IFeedbackNotificationView.Factory feedbackNotificationViewFactory,
                                               IWebCache<UnityEngine.Texture2D> imageCache,
                                               IFeedbackNotificationService feedbackNotificationService)
        {
            _viewStack = viewStack;
            _feedbackNotificationViewFactory = feedbackNotificationViewFactory;
            _imageCache = imageCache;
            _feedbackNotificationService = feedbackNotificationService;
            _cancellationTokenSource = new System.Threading.CancellationTokenSource();
            
            // connect events
            _feedbackNotificationService.NotificationReadyToShow += HandleNotificationReadyToShow;
        }

        public void Dispose()
        {
            _feedbackNotificationService.NotificationReadyToShow -= HandleNotificationReadyToShow;
            // Cancel comes before Dispose so that delays still waiting in
            // ShowFeedbackNotificationAsync end instead of opening a dialog after teardown.
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
        }

        private void HandleNotificationReadyToShow(FeedbackNotification notification)
        {
            // The event raiser returns at once, and several notifications can be pending at the
            // same time, each with its own delay.
            ShowFeedbackNotificationAsync(notification, _cancellationTokenSource.Token).Forget();
        }

        private async UniTask ShowFeedbackNotificationAsync(FeedbackNotification notification, System.Threading.CancellationToken cancellationToken)
        {
            // delay if required
            if (notification.ShowDelay > 0)
            {
                // ShowDelay is in seconds, so 2.5 waits two and a half seconds. A zero or negative
                // value skips the wait. Cancellation ends the wait with an exception, so no view
                // is created.
                await UniTask.Delay(TimeSpan.FromSeconds(notification.ShowDelay), cancellationToken: cancellationToken);
            }
            
            // check confirmation image
            bool showConfirmationImage = !string.IsNullOrEmpty(notification.ConfirmationImageUrl);
            
            // create view
            var initData = new IFeedbackNotificationView.InitializationData
            {
                Title = notification.Title,
                Prompt = notification.Prompt,
                ConfirmText = notification.ConfirmText,
                DismissText = notification.DismissText,
                ConfirmationTitle = notification.ConfirmationTitle,
                ConfirmationText = notification.ConfirmationText,
                HasConfirmationImage = showConfirmationImage,
                ConfirmationImage = null
            };
            // The view exists before any download starts, so the dialog appears without waiting
            // for the network.
            var view = _feedbackNotificationViewFactory.Create(initData);
            
            // connect events
            view.Confirmed += rating => HandleFeedbackNotificationConfirmed(notification, rating);
            // Each lambda captures its own notification, so answers from several open dialogs
            // reach the service with the right one.
            view.Dismissed += () => HandleFeedbackNotificationDismissed(notification);
            
            if (showConfirmationImage)
            {
                var confirmationImage = await _imageCache.GetOrDownload(notification.ConfirmationImageUrl);
                view.ConfirmationImage = confirmationImage;
            }
        }

        private void HandleFeedbackNotificationConfirmed(FeedbackNotification notification, int rating)
        {
            // Throws instead of forwarding once Dispose has run.
            _cancellationTokenSource.Token.ThrowIfCancellationRequested();
            _feedbackNotificationService.HandleFeedbackNotificationConfirmed(notification, rating);
        }
        
        private void HandleFeedbackNotificationDismissed(FeedbackNotification notification)
        {
            _cancellationTokenSource.Token.ThrowIfCancellationRequested();
            _feedbackNotificationService.HandleFeedbackNotificationDismissed(notification);
        }
    }
}
