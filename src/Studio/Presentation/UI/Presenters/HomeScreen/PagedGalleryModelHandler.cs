/*
 * Specializes the generic paged model handler for gallery models. It takes page size and pages per
 * load from HomeScreenPresentationConfiguration, creates one gallery item presenter per model and
 * identifies each by ModelId. Every presenter shares one like-status updater built from the token,
 * login-dialog and gallery services. UpdateLikedStatus asks that updater to refresh the liked flag
 * of the presenters currently held.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Studio.Application.Services.Backend;
using Studio.Application.Services.Backend.Gallery;
using Studio.DataModel.BackendData;
using Studio.Presentation.Services;
using Studio.Presentation.UI.Configuration;
using Studio.UI.Components;
using Studio.View.SubComponents.HomeScreen.Items;
using UnityEngine;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{
    public class PagedGalleryModelHandler : PagedModelHandler<GalleryModel, IGalleryItemViewComponent, IGalleryItemPresenter>
    {
        private readonly IGalleryItemPresenter.Factory _galleryItemControllerFactory;
        private readonly GalleryModelLikeStatusUpdater _likeStatusUpdater;
        private readonly IWebCache<Texture2D> _textureCache;
        
        public PagedGalleryModelHandler(IBffAccessTokenService tokenService, IBffLoginDialogService loginDialogService, IGalleryItemPresenter.Factory galleryItemControllerFactory, 
            IGalleryModelService galleryModelService, IVirtualListViewComponent<IGalleryItemViewComponent> listViewComponent,
            IWebCache<Texture2D> textureCache, 
            System.Action<bool> changeLoadingStateAction,
            System.Action<GalleryModel> openDetailsAction,
            System.Action<int?> setTotalItemCountAction,
            System.Func<List<int>, int, UniTask<ModelResult<GalleryModel>>> getModelsFunc) : base(null, listViewComponent, changeLoadingStateAction, openDetailsAction, setTotalItemCountAction, getModelsFunc,
                null, HomeScreenPresentationConfiguration.PageSize, HomeScreenPresentationConfiguration.PagesPerLoad, HomeScreenPresentationConfiguration.PagesPerLoad)
        {
            _galleryItemControllerFactory = galleryItemControllerFactory;
            
            _likeStatusUpdater = new GalleryModelLikeStatusUpdater(tokenService, loginDialogService, galleryModelService);

            CreateControllerFunc = CreateController;
            GetModelIdFunc = model => model.ModelId;
            _textureCache = textureCache;
        }

        private IGalleryItemPresenter CreateController(GalleryModel model)
        {
            return _galleryItemControllerFactory.Create(model, 
                _likeStatusUpdater,
                _textureCache);
        }

        /// <summary>
        /// Passes an array of the presenters held at the time of the call, together with the
        /// gallery refresh's cancellation token.
        /// </summary>
        public void UpdateLikedStatus()
        {
            _likeStatusUpdater.UpdateModelsLikedStatus(ControllerByModelID.Values.ToArray(), RefreshGalleryCancellationToken.Token);
        }
    }
}
