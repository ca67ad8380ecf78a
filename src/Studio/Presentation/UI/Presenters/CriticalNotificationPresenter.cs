/*
 * Builds a critical-notification popup from one backend notification and routes the popup's button
 * events. The constructor first subscribes to the view's events. It then fills the view's data
 * with the notification's texts, using placeholder texts where a field is empty, renders the HTML
 * content and starts downloading the image in the background. Closing the view cancels the shared
 * token, so an image that arrives late is never written to the view. Confirm closes the popup and,
 * if the dismiss toggle is on, asks the service to dismiss the notification; Update raises
 * UpdateRequested and then closes.
 */
using Cysharp.Threading.Tasks;
using Studio.Application.Services.Backend;
using Studio.DataModel.BackendData;
using Studio.UI.Handler;
using Studio.View.Dialogs;
using System;
using System.Threading;
using UnityEngine;

namespace Studio.Presentation.UI.Presenters
{
    public class CriticalNotificationPresenter : ICriticalNotificationPresenter
    {
        public event Action UpdateRequested;

        #region Constants

        /// <summary>
        /// Used when the notification's Content is null or empty; each placeholder below likewise
        /// replaces a null or empty label from the backend.
        /// </summary>
        public const string PlaceholderContent = "<p>No content has been configured for this notification.</p>";
        public const string PlaceholderLearnMoreText = "Learn more";
        public const string PlaceholderDismissText = "Don't show again";
        public const string PlaceholderConfirmText = "Confirm";
        public const string PlaceholderUpdateText = "Update";

        #endregion

        #region Fields

        private readonly CriticalNotification _notification;
        private readonly IWebCache<Texture2D> _textureCache;
        private readonly ICriticalNotificationService _notificationService;
        private readonly ILinkHandler _linkHandler;
        /// <summary>
        /// Owned by this presenter and cancelled only from the view's Closed event; UpdateImage
        /// checks it after the download finishes.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource;

        #endregion

        #region Properties

        public ICriticalNotificationPopupView View { get; }

        #endregion

        #region Constructor

        public CriticalNotificationPresenter(
            ICriticalNotificationPresenter.InitializationData data,
            ICriticalNotificationPopupView view,
            IWebCache<Texture2D> textureCache,
            ICriticalNotificationService notificationService,
            ILinkHandler linkhandler
        )
        {
            _notification = data.Notification;
            View = view;
            _textureCache = textureCache;
            _notificationService = notificationService;
            _linkHandler = linkhandler;
            _cancellationTokenSource = new CancellationTokenSource();

            View.Closed += HandleViewClosed;
            View.LearnMoreLinkClicked += HandleLearnMoreLinkClicked;
            View.ConfirmButtonClicked += HandleConfirmButtonClicked;
            View.UpdateButtonClicked += HandleUpdateButtonClicked;

            // Image starts null, while HasImage is already true whenever ImageUrl is set, before
            // any texture exists. For example, an empty ConfirmText shows "Confirm" and an empty
            // LinkTitle shows "Learn more".
            View.Data = new ICriticalNotificationPopupView.InitializationData()
            {
                Title = _notification.Title,
                Image = null,
                HasImage = !string.IsNullOrEmpty(_notification.ImageUrl),
                LearnMoreText = string.IsNullOrEmpty(_notification.LinkTitle) ? PlaceholderLearnMoreText : _notification.LinkTitle,
                ShowDismissToggle = _notification.EnableDismiss,
                DismissText = string.IsNullOrEmpty(_notification.DismissText) ? PlaceholderDismissText : _notification.DismissText,
                ConfirmText = string.IsNullOrEmpty(_notification.ConfirmText) ? PlaceholderConfirmText : _notification.ConfirmText,
                ShowUpdateButton = _notification.EnableUpdate,
                UpdateText = string.IsNullOrEmpty(_notification.UpdateText) ? PlaceholderUpdateText : _notification.UpdateText,
                HasMoreNotifications = data.HasMoreNotifications
            };

            // Clears the content first, so the view ends up with exactly one HTML block: either
            // the notification's content or the placeholder.
            View.ContentView.Clear();
            if (!string.IsNullOrEmpty(_notification.Content))
            {
                View.ContentView.AddHTML(_notification.Content);
            }
            else
            {
                View.ContentView.AddHTML(PlaceholderContent);
            }

            // Runs in the background; the constructor returns before the image arrives.
            UpdateImage(_cancellationTokenSource.Token).Forget();
        }

        #endregion



        #region Private

        private void HandleViewClosed() => _cancellationTokenSource.Cancel();
        private void HandleLearnMoreLinkClicked() => _linkHandler.OpenLink(_notification.LinkUrl);

        private void HandleConfirmButtonClicked()
        {
            // DismissValue is read after Close, so this relies on the toggle keeping its value
            // once the view has closed.
            View.Close();

            // The service is told to dismiss the notification only when the toggle is on;
            // confirming without it just closes the popup.
            if (View.DismissValue.Value)
            {
                _notificationService.DismissCriticalNotification(_notification);
            }
        }

        private void HandleUpdateButtonClicked()
        {
            // Subscribers run before Close, while the view is still open; with no subscribers the
            // null-conditional skips the call.
            UpdateRequested?.Invoke();
            View.Close();
        }

        private async UniTask UpdateImage(CancellationToken token)
        {
            if (string.IsNullOrEmpty(_notification.ImageUrl))
            {
                return;
            }

            // The token is not passed to the download; it is checked afterwards, so a view closed
            // mid-download leaves View.Data unchanged and the task ends with
            // OperationCanceledException.
            var image = await _textureCache.GetOrDownload(_notification.ImageUrl);
            token.ThrowIfCancellationRequested();

            // Reads the whole Data, changes Image and assigns it back, so the view receives the
            // texture through its Data setter.
            var data = View.Data;
            data.Image = image;
            View.Data = data;
        }

        #endregion
    }
}
