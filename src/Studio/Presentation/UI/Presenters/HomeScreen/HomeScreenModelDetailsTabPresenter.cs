/*
 * Shows the detail page for one gallery model and lets the user like it, import it, or open it in
 * the web gallery. LoadModelDetailsAsync fills the view at once from the summary model, then
 * fetches the full details to add stats, slideshow images and description, and finally records a
 * view. Each load creates one CancellationTokenSource, and every background image load, like
 * toggle and download uses its token, so a newer load or Deactivate stops stale results reaching
 * the view. Liking goes through a GalleryModelLikeStatusUpdater that targets only this presenter,
 * and OverrideDisplayAsLiked can temporarily override the displayed liked flag. Import reuses or
 * downloads the model's cached .io file and hands it to the home screen presenter.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using RestSharp.Contrib;
using Studio.Application.Configuration.Path;
using Studio.Application.Services.Backend;
using Studio.Application.Services.Backend.Gallery;
using Studio.Application.Signals;
using Studio.DataModel.BackendData;
using Studio.Presentation.Services;
using Studio.UI;
using Studio.UI.Components;
using Studio.UI.Handler;
using Studio.View.Dialogs;
using Studio.View.Overlay;
using Studio.View.SubComponents.HomeScreen.Tabs;
using UnityEngine;
using Zenject;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{
    public class HomeScreenModelDetailsTabPresenter : IHomeScreenModelDetailsTabPresenter, ITabListener, IPresenterWithLikeStatus
    {
        /// <summary>
        /// Filled with the gallery search URL and the model id; a base of "gallery" and id 42 gives
        /// "gallery?idModel=42".
        /// </summary>
        public const string GalleryModelUrlTemplate = "{0}?idModel={1}";
        /// <summary>
        /// Filled with the model name and shown on the loading overlay while a download runs.
        /// </summary>
        private const string k_LoadingTextTemplate = "Importing {0}...";

        private readonly SignalBus _signalBus;
        private readonly IGalleryModelService _galleryModelService;
        private readonly IBffAccessTokenService _tokenService;
        private readonly IBffLoginDialogService _loginDialogService;
        private readonly Script.PriviNex.Analytics.IStudioAnalyticsService _studioAnalyticsService;
        /// <summary>
        /// Cache root plus a "model" folder; model 42 is stored at &lt;root&gt;/model/42/42.io.
        /// </summary>
        private readonly string _cacheDirectory;
        private readonly ILoadingOverlayView.Factory _loadingOverlayFactory;
        private readonly IHomeScreenPresenter _homeScreenPresenter;
        private readonly IHomeScreenModelDetailsTabViewComponent _viewComponent;
        private readonly IWebCache<Texture2D> _textureCache;
        private readonly IExternalLinksService _externalLinksService;
        private readonly ILinkHandler _linkHandler;

        /// <summary>
        /// Null means no override, so the view shows ModelInfo.IsModelLiked.
        /// </summary>
        private bool? _overrideDisplayAsLiked;
        /// <summary>
        /// Replaced on each LoadModelDetailsAsync and cancelled, disposed and set to null by
        /// Deactivate.
        /// </summary>
        private CancellationTokenSource _currentLoadCancellationToken;
        private readonly GalleryModelLikeStatusUpdater _likeStatusUpdater;
        /// <summary>
        /// Holds only this presenter, so login changes can refresh its like status without building
        /// a new array each time.
        /// </summary>
        private readonly IPresenterWithLikeStatus[] _updateLikeStatusArray;

        public GalleryModel ModelInfo { get; private set; }

        /// <summary>
        /// Assigning the current value does nothing; any other value is pushed to the view
        /// immediately.
        /// </summary>
        public bool? OverrideDisplayAsLiked
        {
            get => _overrideDisplayAsLiked;
            set
            {
                if (_overrideDisplayAsLiked == value)
                {
                    return;
                }

                _overrideDisplayAsLiked = value;

                UpdateViewFromOverriddenLikeStatus();
            }
        }

        public HomeScreenModelDetailsTabPresenter(
            SignalBus signalBus,
            IGalleryModelService galleryModelService,
            IBffAccessTokenService tokenService,
            IBffLoginDialogService loginDialogService,
            Script.PriviNex.Analytics.IStudioAnalyticsService studioAnalyticsService,
            StudioPath.CachedGalleryDataDirectory cacheDirectory,
            ILoadingOverlayView.Factory loadingOverlayFactory,
            IHomeScreenPresenter homeScreenPresenter,
            IHomeScreenModelDetailsTabViewComponent viewComponent,
            IWebCache<Texture2D> textureCache,
            IExternalLinksService externalLinksService,
            ILinkHandler linkHandler)
        {
            _signalBus = signalBus;
            _galleryModelService = galleryModelService;
            _tokenService = tokenService;
            _loginDialogService = loginDialogService;
            _studioAnalyticsService = studioAnalyticsService;
            _cacheDirectory = Path.Combine(cacheDirectory.Path, "model");
            _loadingOverlayFactory = loadingOverlayFactory;
            _homeScreenPresenter = homeScreenPresenter;
            _viewComponent = viewComponent;
            _textureCache = textureCache;
            _externalLinksService = externalLinksService;
            _linkHandler = linkHandler;

            _updateLikeStatusArray = new IPresenterWithLikeStatus[] { this };

            _likeStatusUpdater = new GalleryModelLikeStatusUpdater(tokenService, loginDialogService,
                galleryModelService);

            // These view events stay subscribed for the presenter's whole lifetime, unlike the
            // login signal, which is only handled between Activate and Deactivate.
            _viewComponent.LikeButtonPressed += HandleViewComponentLikeButtonPressed;
            _viewComponent.ImportButtonPressed += HandleViewComponentImportButtonPressed;
            _viewComponent.ViewInGalleryButtonPressed += HandleViewInGalleryButtonPressed;
        }

        /// <summary>
        /// ModelInfo is set first so the like and import handlers act on the new model before its
        /// details arrive. If the details come back null, an error is logged and only the basic
        /// data stays on screen.
        /// </summary>
        public async UniTask LoadModelDetailsAsync(GalleryModel model, bool registerView)
        {
            ModelInfo = model;

            // Cancelling the previous load makes its pending image callbacks throw instead of
            // writing the old model's images into the view.
            _currentLoadCancellationToken?.Cancel();
            _currentLoadCancellationToken?.Dispose();
            var cts = _currentLoadCancellationToken = new CancellationTokenSource();

            PopulateBasicData(model);
            // The avatar is fetched in the background and merged into Data when it arrives.
            UpdateAvatarAsync(model.Creator.AvatarUrl, cts).Forget();

            var result = await _galleryModelService.GetModelDetailsAsync(model.ModelId, cts.Token);

            // The local cts is checked rather than the field, so a load that a newer one has
            // superseded still counts as cancelled.
            if (cts.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            if (result == null)
            {
                Debug.LogError($"Failed to load model details for {model.ModelId}.");
                return;
            }

            UpdateBasicDataFromDetails(result);
            PopulateImageSlides(result, cts.Token);
            PopulateDescription(result, cts.Token);

            // A view is only recorded when the details loaded and the load was not cancelled.
            await _galleryModelService.ViewGalleryModelAsync(model.ModelId, cts.Token);
        }

        /// <summary>
        /// Builds a fresh InitializationData, so part, lot and colour counts from the previous
        /// model are cleared. The avatar starts as null, and PublishDate falls back to CreationDate
        /// when there is none. The slideshow is emptied, with -1 meaning no current slide.
        /// </summary>
        private void PopulateBasicData(GalleryModel model)
        {
            _viewComponent.Data = new IHomeScreenModelDetailsTabViewComponent.InitializationData
            {
                ModelName = model.ModelName,
                ModelID = model.ModelId,
                Creator = new IHomeScreenView.AccountInfo
                {
                    Username = model.Creator.Username,
                    Avatar = null,
                },
                PublishDate = model.PublishDate ?? model.CreationDate,
                ViewCount = model.ViewCount,
                DownloadCount = model.DownloadCount,
                LikeCount = model.LikeCount,
                IsLikedByMe = model.IsModelLiked,
                IsDownloadable = model.IsDownloadable,
                IsPublished = model.IsPublished,
            };

            _viewComponent.IsMyCreation = IsModelOwnedByLoggedInUser(model);

            _viewComponent.ModelImageSlideShow.Slides = Array.Empty<ImageSlideData>();
            _viewComponent.ModelImageSlideShow.CurrentSlide.Value = -1;
        }

        /// <summary>
        /// Reads Data, changes the stat fields and assigns it back so the view receives the update
        /// through its setter.
        /// </summary>
        private void UpdateBasicDataFromDetails(GalleryModelDetails detail)
        {
            var data = _viewComponent.Data;
            {
                data.PartCount = detail.PartCount;
                data.LotCount = detail.LotCount;
                data.ColorCount = detail.ColorCount;
                data.ContainsCustomParts = detail.HasCustomParts;
            }
            _viewComponent.Data = data;
        }

        /// <summary>
        /// Creates one empty slide per image and selects slide 0 when there are any. Each image
        /// then loads independently and fills its own index, so slides can appear in any order.
        /// </summary>
        private void PopulateImageSlides(GalleryModelDetails detail, CancellationToken cancellationToken)
        {
            _viewComponent.ModelImageSlideShow.Slides = new ImageSlideData[detail.Images.Count];

            _viewComponent.ModelImageSlideShow.CurrentSlide.Value = detail.Images.Count > 0 ? 0 : -1;

            for (int i = 0; i < detail.Images.Count; i++)
            {
                string url = detail.Images[i].Image.Url;
                LoadImage(url, i, cancellationToken).Forget();
            }
        }

        /// <summary>
        /// Entries are added in content order. An image entry starts with a null placeholder, and
        /// LoadContentImage later fills it using the item's index i.
        /// </summary>
        private void PopulateDescription(GalleryModelDetails detail, CancellationToken cancellationToken)
        {
            _viewComponent.ModelDescription.Clear();

            for (int i = 0; i < detail.DescriptionContents.Count; i++)
            {
                var item = detail.DescriptionContents[i];

                switch (item.ContentType)
                {
                    case ContentItemType.TEXT:
                        // The stored text is HTML-entity-encoded, so it is decoded before it is
                        // added as HTML.
                        string html = HttpEncoder.HtmlDecode(item.HTMLText);
                        _viewComponent.ModelDescription.AddHTML(html);
                        break;
                    case ContentItemType.IMAGE:
                        string imageUrl = item.MediaFile.Url;

                        _viewComponent.ModelDescription.AddImage(null);
                        LoadContentImage(i, imageUrl, cancellationToken).Forget();
                        break;
                    case ContentItemType.EXTERNAL_LINK:
                        string linkUrl = item.ExternalLinkUrl;
                        _viewComponent.ModelDescription.AddLink(linkUrl, null);
                        break;
                }
            }
        }

        /// <summary>
        /// Fetches through the shared texture cache. If the token was cancelled during the fetch,
        /// it throws instead of touching the view.
        /// </summary>
        private async UniTask LoadContentImage(int index, string url, CancellationToken token)
        {
            var tex = await _textureCache.GetOrDownload(url);

            if (token.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            _viewComponent.ModelDescription.UpdateImage(index, tex);
        }

        /// <summary>
        /// Takes the source itself, not a token, and checks it after the await. A null avatar
        /// leaves the placeholder in place.
        /// </summary>
        private async UniTask UpdateAvatarAsync(string avatarURL, CancellationTokenSource cts)
        {
            var avatar = await _textureCache.GetOrDownload(avatarURL);

            if (cts.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            if (avatar == null)
            {
                return;
            }

            var data = _viewComponent.Data;
            {
                // Rebuilds the account info, keeping the existing username and adding the avatar.
                data.Creator = new IHomeScreenView.AccountInfo
                {
                    Username = data.Creator.Username,
                    Avatar = avatar,
                };
            }
            _viewComponent.Data = data;
        }

        /// <summary>
        /// Fills slide index with the fetched texture unless the load was cancelled during the
        /// fetch.
        /// </summary>
        private async UniTask LoadImage(string url, int index, CancellationToken token)
        {
            var tex = await _textureCache.GetOrDownload(url);

            if (token.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            _viewComponent.ModelImageSlideShow.SetSlideData(index, new ImageSlideData
            {
                Texture = tex
            });
        }

        public void Activate()
        {
            _signalBus.Subscribe<LoginStateChangedSignal>(HandleLoginStateChanged);
        }

        /// <summary>
        /// Besides unsubscribing, cancels any in-flight image loads and downloads for the current
        /// model.
        /// </summary>
        public void Deactivate()
        {
            _signalBus.Unsubscribe<LoginStateChangedSignal>(HandleLoginStateChanged);
            _currentLoadCancellationToken?.Cancel();
            _currentLoadCancellationToken?.Dispose();
            _currentLoadCancellationToken = null;
        }

        /// <summary>
        /// Clears the override through the field, so the property setter's extra view update does
        /// not run. Then restores both the like count and the liked flag from ModelInfo.
        /// </summary>
        public void UpdateViewFromModelLikeStatus()
        {
            _overrideDisplayAsLiked = null;

            var data = _viewComponent.Data;
            {
                data.LikeCount = ModelInfo.LikeCount;
                data.IsLikedByMe = ModelInfo.IsModelLiked;
            }
            _viewComponent.Data = data;
        }

        /// <summary>
        /// Only the liked flag changes; the like count shown stays as it is.
        /// </summary>
        public void UpdateViewFromOverriddenLikeStatus()
        {
            var data = _viewComponent.Data;
            {
                data.IsLikedByMe = _overrideDisplayAsLiked ?? ModelInfo.IsModelLiked;
            }
            _viewComponent.Data = data;
        }

        /// <summary>
        /// Recomputes ownership for the new user. An unpublished model is only viewable by its
        /// owner, so anyone else is sent back to the last main tab. Otherwise the like status is
        /// refreshed for the new login.
        /// </summary>
        private void HandleLoginStateChanged(LoginStateChangedSignal evt)
        {
            bool isMine = IsModelOwnedByLoggedInUser(ModelInfo);
            _viewComponent.IsMyCreation = isMine;

            if (!isMine && !ModelInfo.IsPublished)
            {
                // Cannot access this page
                // Take us back to our last tab
                _homeScreenPresenter.GoToLastMainTab();
                return;
            }

            _likeStatusUpdater.UpdateModelsLikedStatus(_updateLikeStatusArray, _currentLoadCancellationToken.Token);
        }

        private void HandleViewComponentLikeButtonPressed()
        {
            // Fire-and-forget; the updater performs the toggle and reports back through this
            // presenter's like-status methods.
            _likeStatusUpdater.ToggleModelLikeAsync(this, _currentLoadCancellationToken.Token).Forget();
        }

        private void HandleViewComponentImportButtonPressed()
        {
            // The import only runs once the user is logged in; no second action is passed.
            _loginDialogService.DoLoggedInAction(() =>
            {
                ImportModel(ModelInfo).Forget();
            }, null);
        }

        private void HandleViewInGalleryButtonPressed()
        {
            if (!_externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.gallery_model_search, out string galleryUrl))
            {
                Debug.LogError("Failed to get external link for key gallery model.");
                return;
            }

            string viewInGalleryUrl = string.Format(GalleryModelUrlTemplate, galleryUrl, ModelInfo.ModelId);
            _linkHandler.OpenLink(viewInGalleryUrl);
        }

        private UniTask<bool> ImportModel(GalleryModel model)
        {
            int modelId = model.ModelId;
            string modelName = model.ModelName;
            bool isMine = IsModelOwnedByLoggedInUser(model);
            return ImportModel(modelId, modelName, isMine);
        }

        /// <summary>
        /// The display name is made file-safe by splitting on invalid filename characters and
        /// joining with "_", so "a/b" becomes "a_b". The cache path itself is keyed only by model
        /// id.
        /// </summary>
        private async UniTask<bool> ImportModel(int modelId, string modelName, bool isMine)
        {
            string temporaryModelFilePath = modelName;

            // Sanitize name
            temporaryModelFilePath =
                string.Join("_", temporaryModelFilePath.Split(Path.GetInvalidFileNameChars()));

            try
            {
                string pathToCachedIOFile = Path.Combine(_cacheDirectory, modelId.ToString(), $"{modelId}.io");

                // An already-cached file is opened directly, with no overlay and no network
                // request.
                if (!File.Exists(pathToCachedIOFile))
                {
                    var loadingOverlay = _loadingOverlayFactory.Create(string.Format(k_LoadingTextTemplate, modelName));

                    try
                    {
                        // Download the model from studio and save it to the desired path
                        await _galleryModelService.DownloadModelAsync(modelId, pathToCachedIOFile,
                            _currentLoadCancellationToken.Token);
                    }
                    finally
                    {
                        // The overlay closes whether the download succeeds, fails or is cancelled.
                        loadingOverlay.Close();
                    }
                }

                // Call the import user flow
                _homeScreenPresenter.OpenFile(pathToCachedIOFile, true, temporaryModelFilePath, false);

                _studioAnalyticsService.ReportFeatureUsage("InAppGallery", isMine ? "Import_Mine" : "Import");
                return true;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                Debug.LogException(e);

                return false;
            }
        }

        private bool IsModelOwnedByLoggedInUser(GalleryModel model)
        {
            // Returns false when nobody is logged in.
            return _tokenService.LoggedInUser != null && model?.Creator?.UserId == _tokenService.LoggedInUser.UserId;
        }
    }
}
