/*
 * Presents one gallery model in an item view that can be swapped at any time. It binds to
 * whichever view component is assigned and pushes a freshly built data record whenever the model,
 * the thumbnail or the liked override changes. It relays the view's image press as
 * OpenDetailsRequested and hands like presses to the shared like-status updater. That updater sets
 * OverrideDisplayAsLiked for instant feedback, then calls UpdateViewFromModelLikeStatus to drop
 * the override once ModelInfo holds the final state. UpdateImage fetches the thumbnail through the
 * texture cache, and Dispose cancels that fetch along with like toggles started from here.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Application.Services.Backend;
using Studio.DataModel.BackendData;
using Studio.Presentation.Services;
using Studio.Presentation.Utility;
using Studio.View.SubComponents.HomeScreen.Items;
using UnityEngine;
using Zenject;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{
    public class GalleryItemPresenter : IGalleryItemPresenter
    {
        IGalleryItemViewComponent _viewComponent;
        /// <summary>
        /// The view can be reassigned, for example when a list reuses item components. The setter
        /// unhooks the old view's events and blanks its data, so that view no longer shows this
        /// model or calls back here. It then hooks the new view and fills it at once. Assigning the
        /// same view again does nothing, which prevents double subscription.
        /// </summary>
        public IGalleryItemViewComponent ViewComponent
        {
            get => _viewComponent;
            set
            {
                if (_viewComponent == value) { return; }

                if (_viewComponent != null)
                {
                    _viewComponent.LikeButtonPressed -= HandleViewComponentLikeButtonPressed;
                    _viewComponent.ImageButtonPressed -= HandleViewComponentImageButtonPressed;
                    _viewComponent.Data = default;
                }

                _viewComponent = value;

                if (_viewComponent != null)
                {
                    _viewComponent.LikeButtonPressed += HandleViewComponentLikeButtonPressed;
                    _viewComponent.ImageButtonPressed += HandleViewComponentImageButtonPressed;
                    UpdateViewInternal();
                }
            }
        }

        public GalleryModel ModelInfo { get; }

        /// <summary>
        /// Null means the view shows the model's own IsModelLiked. A value overrides that in the
        /// view only, without touching ModelInfo. Setting an equal value skips the view update.
        /// </summary>
        public bool? OverrideDisplayAsLiked
        {
            get => _overrideDisplayAsLiked;
            set
            {
                if (_overrideDisplayAsLiked == value) { return; }
                _overrideDisplayAsLiked = value;

                UpdateViewInternal();
            }
        }

        public event Action OpenDetailsRequested;

        /// <summary>
        /// Cancelled in Dispose. Its token stops thumbnail loading and the like toggles this
        /// presenter started.
        /// </summary>
        readonly CancellationTokenSource _disposeCancellationTokenSource = new CancellationTokenSource();

        readonly IGalleryModelLikeStatusUpdater _likeStatusUpdater;
        readonly IWebCache<Texture2D> _textureCache;

        readonly IBffLoginDialogService _loginDialogService;
        readonly IBffAccessTokenService _tokenService;
        
        bool? _overrideDisplayAsLiked;

        Texture2D _thumbnail;

        public GalleryItemPresenter(IBffLoginDialogService loginDialogService,
            IBffAccessTokenService tokenService,
            GalleryModel modelInfo,
            IGalleryModelLikeStatusUpdater likeStatusUpdater,
            IWebCache<Texture2D> textureCache)
        {
            _likeStatusUpdater = likeStatusUpdater;
            _loginDialogService = loginDialogService;
            _tokenService = tokenService;
            ModelInfo = modelInfo;
            _textureCache = textureCache;
        }

        public async UniTask UpdateImage(CancellationToken cancellationToken)
        {
            // Links the caller's token with the dispose token, so the fetch stops when either one
            // is cancelled.
            CancellationTokenSource linkedToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken,
                _disposeCancellationTokenSource.Token);

            Texture2D tex = await ImageUtility.FetchTextureForModel(_textureCache, ModelInfo, linkedToken.Token);

            // A null or destroyed texture (Unity's bool conversion) leaves the previous thumbnail
            // in place and skips the view update.
            if (!tex)
            {
                return;
            }

            _thumbnail = tex;

            UpdateViewInternal();
        }

        void HandleViewComponentLikeButtonPressed()
        {
            // Fire-and-forget, because the updater itself sets the override and later resets the
            // view through this presenter.
            _likeStatusUpdater.ToggleModelLikeAsync(this, _disposeCancellationTokenSource.Token).Forget();
        }

        void HandleViewComponentImageButtonPressed()
        {
            OpenDetailsRequested?.Invoke();
        }

        public void UpdateViewFromModel()
        {
            // Clears the override so the view again reflects ModelInfo, which the updater has
            // already set to the confirmed state by the time it calls in here.
            _overrideDisplayAsLiked = null;
            UpdateViewInternal();
        }

        public void UpdateViewFromModelLikeStatus()
        {
            UpdateViewFromModel();
        }

        void UpdateViewInternal()
        {
            // With no view bound there is nothing to update; the ViewComponent setter calls this
            // again once a view is assigned.
            if (_viewComponent == null) { return; }
            // A whole new record is assigned each time, so every field is rebuilt from ModelInfo,
            // the thumbnail and the override.
            _viewComponent.Data = new()
            {
                Name = ModelInfo.ModelName,
                LikeCount = ModelInfo.LikeCount,
                Thumbnail = _thumbnail,
                IsLikedByMe = _overrideDisplayAsLiked ?? ModelInfo.IsModelLiked,
                IsDownloadable = ModelInfo.IsDownloadable
            };
        }

        public void Dispose()
        {
            // Cancel comes before Dispose so linked fetches and toggles observe the cancellation.
            _disposeCancellationTokenSource.Cancel();
            _disposeCancellationTokenSource.Dispose();
        }
    }
}
