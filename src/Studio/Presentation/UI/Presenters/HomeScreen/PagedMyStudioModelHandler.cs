/*
 * Specializes the paged gallery handler for the user's own gallery models, with pages of 10 items,
 * three pages loaded at first and three more per fetch, so 30 items show initially. Controllers
 * come from an injected factory that also receives a shared texture cache, and models are
 * identified by their ModelId.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Studio.Application.Services.Backend;
using Studio.DataModel.BackendData;
using Studio.UI.Components;
using Studio.View.SubComponents.HomeScreen.Items;
using UnityEngine;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{
    public class PagedMyStudioModelHandler : PagedModelHandler<GalleryModel, IMyStudioItemViewComponent, IMyStudioItemPresenter>
    {
        private readonly IMyStudioItemPresenter.Factory _myStudioItemControllerFactory;
        private readonly IWebCache<Texture2D> _textureCache;
        private const int k_PageSize = 10;

        public PagedMyStudioModelHandler
        (
            IMyStudioItemPresenter.Factory myStudioItemControllerFactory,
            IVirtualListViewComponent<IMyStudioItemViewComponent> listViewComponent,
            IWebCache<Texture2D> textureCache,
            Action<bool> changeLoadingStateAction,
            Action<GalleryModel> openDetailsAction,
            Action<int?> setTotalItemCountAction,
            Func<List<int>,int, UniTask<ModelResult<GalleryModel>>> getModelsFunc
        ) : base
        (
            null,
            listViewComponent,
            changeLoadingStateAction,
            openDetailsAction,
            setTotalItemCountAction,
            getModelsFunc,
            null,
            k_PageSize,
            initialPageCount: 3,
            additionalPageCount: 3
        )
        {
            _myStudioItemControllerFactory = myStudioItemControllerFactory;
            // The controller factory and the ID function are set here rather than passed to the
            // base constructor, because a base-call argument cannot refer to this instance's
            // methods or fields.
            CreateControllerFunc = CreateController;
            GetModelIdFunc = model => model.ModelId;
            _textureCache = textureCache;
        }

        private IMyStudioItemPresenter CreateController(GalleryModel model)
        {
            return _myStudioItemControllerFactory.Create(model, _textureCache);
        }
    }
}
