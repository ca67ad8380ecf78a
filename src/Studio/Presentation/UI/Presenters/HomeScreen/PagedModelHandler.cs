/*
 * Loads a gallery of models page by page and keeps a virtualized list view bound to per-model
 * controllers. Pages are fetched through a supplied function and copied into one flat model array
 * at offset (page - 1) * PageSize, and the list's item count follows that array's length. When the
 * list binds a view to an index, the model there gets a controller that is created once per model
 * ID and then cached, and each view is tied to at most one controller. Deactivate saves the item
 * count and scroll position before clearing, so Refresh(true) can restore them. Refresh must run
 * before FetchMoreModels, which uses the token source Refresh creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Studio.UI.Components;
using UnityEngine;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{
    public class PagedModelHandler<TModel, TViewComponent, TController>
        where TViewComponent: class
        where TController: IPresenterWithSwappableView<TViewComponent>, IPresenterWithThumbnailAndDetails, IDisposable
    {
        /// <summary>
        /// Created by Refresh and cancelled, disposed and set to null by Clear; its token lets
        /// in-flight page downloads notice that the gallery was reset.
        /// </summary>
        protected CancellationTokenSource RefreshGalleryCancellationToken { get; private set; }

        private readonly IVirtualListViewComponent<TViewComponent> _listViewComponent;
        /// <summary>
        /// Keyed by the value GetModelIdFunc returns, so a controller and its loaded image are
        /// reused whenever the same model is bound again.
        /// </summary>
        protected readonly Dictionary<object, TController> ControllerByModelID = new Dictionary<object, TController>();
        /// <summary>
        /// Maps each currently bound view to its controller; bind and unbind use it to detach the
        /// controller before the view is reused.
        /// </summary>
        protected readonly Dictionary<TViewComponent, TController> ControllerBoundToView = new Dictionary<TViewComponent, TController>();

        protected Func<TModel, TController> CreateControllerFunc;
        protected Action<bool> ChangeLoadingStateAction;
        protected Action<TModel> OpenDetailsAction;
        protected Action<int?> SetTotalItemCountAction;
        protected Func<List<int>,int, UniTask<ModelResult<TModel>>> GetModelsFunc;
        protected Func<TModel, object> GetModelIdFunc;
        
        public int PageSize { get; }
        public int InitialPageCount { get; }
        public int AdditionalPageCount { get; }

        /// <summary>
        /// Flat model array indexed like the list; slots for pages that have not arrived yet stay
        /// default and are skipped by binding.
        /// </summary>
        private TModel[] _models;
        /// <summary>
        /// Highest page number started so far; FetchMoreModels continues from the page after it.
        /// </summary>
        private int _maxPageStarted;
        /// <summary>
        /// Pages whose requests are outstanding; the reported loading state is true while this set
        /// is non-empty.
        /// </summary>
        private readonly HashSet<int> _pagesLoading = new HashSet<int>();
        
        // Saved for loading last gallery state
        private int _savedItemCount;
        private int _savedTotalItemCount;
        private float _savedScrollPosition;

        public PagedModelHandler
        (
            Func<TModel,TController> createControllerFunc,
            IVirtualListViewComponent<TViewComponent> listViewComponent,
            Action<bool> changeLoadingStateAction,
            Action<TModel> openDetailsAction,
            Action<int?> setTotalItemCountAction,
            Func<List<int>,int, UniTask<ModelResult<TModel>>> getModelsFunc,
            Func<TModel, object> getModelIdFunc,
            int pageSize,
            int initialPageCount,
            int additionalPageCount
        ) {
            CreateControllerFunc = createControllerFunc;
            _listViewComponent = listViewComponent;
            ChangeLoadingStateAction = changeLoadingStateAction;
            OpenDetailsAction = openDetailsAction;
            SetTotalItemCountAction = setTotalItemCountAction;
            GetModelsFunc = getModelsFunc;
            GetModelIdFunc = getModelIdFunc;
            PageSize = pageSize;
            InitialPageCount = initialPageCount;
            AdditionalPageCount = additionalPageCount;
            listViewComponent.BindAction = ListViewBindAction;
            listViewComponent.UnbindAction = ListViewUnbindAction;
        }

        private void ListViewBindAction(TViewComponent view, int index)
        {
            // A recycled view may still carry the controller of its previous item, so that link is
            // cut in both directions first.
            if (ControllerBoundToView.TryGetValue(view, out TController controller))
            {
                controller.ViewComponent = null;
                ControllerBoundToView.Remove(view);
            }

            // An index outside the loaded array, or a model that has not arrived yet, leaves the
            // view unbound.
            if (_models is null || index < 0 || index >= _models.Length)
            {
                return;
            }

            TModel model = _models[index];
            if (model == null)
            {
                return;
            }

            // Find our controller
            var modelID = GetModelIdFunc(model);
            if (!ControllerByModelID.TryGetValue(modelID, out controller))
            {
                // A new controller starts loading its image without waiting for it, and its
                // details request opens this model.
                controller = CreateControllerFunc(model);
                _ = controller.UpdateImage(CancellationToken.None);
                controller.OpenDetailsRequested += () => OpenDetailsAction?.Invoke(model);
                ControllerByModelID.Add(modelID, controller);
            }
            else if (controller.ViewComponent != null)
            {
                // If previous model has same identifier just unbind.
                ControllerBoundToView.Remove(controller.ViewComponent);
            }

            // Add would throw if the view were already a key, and the removal at the top of this
            // method prevents that.
            ControllerBoundToView.Add(view, controller);
            controller.ViewComponent = view;
        }
        
        private void ListViewUnbindAction(TViewComponent view, int index)
        {
            if (!ControllerBoundToView.TryGetValue(view, out TController controller))
            {
                return;
            }

            controller.ViewComponent = null;
            ControllerBoundToView.Remove(view);
        }

        /// <summary>
        /// Saves the list's item count and scroll position so a later Refresh(true) can rebuild the
        /// same view, then clears everything.
        /// </summary>
        public void Deactivate()
        {
            _savedItemCount = _listViewComponent.ItemCount;
            _savedScrollPosition = _listViewComponent.ScrollPosition;
            Clear();
        }
        
        /// <summary>
        /// Disposes every cached controller, empties the list, reports an unknown total as null,
        /// cancels pending downloads and resets paging so the next load starts at page 1.
        /// </summary>
        public void Clear()
        {
            foreach (TController presenter in ControllerByModelID.Values)
            {
                presenter.Dispose();
            }
            
            _listViewComponent.Clear();
            ControllerByModelID.Clear();
            SetTotalItemCountAction?.Invoke(null);

            RefreshGalleryCancellationToken?.Cancel();
            RefreshGalleryCancellationToken?.Dispose();
            RefreshGalleryCancellationToken = null;
            
            _models = null;
            _maxPageStarted = 0;
            _pagesLoading.Clear();
        }

        public void Refresh(bool loadSavedPosition)
        {
            var cts = RefreshGalleryCancellationToken = new CancellationTokenSource();
            
            // The saved state is used only when it is asked for and Deactivate recorded a non-zero
            // item count.
            if (_savedItemCount > 0 && loadSavedPosition)
            {
                LoadSavedPosition(cts).Forget();
            }
            else
            {
                LoadInitialPages(cts);
            }
        }
        
        /// <summary>
        /// Attempts to load the saved position and scroll position of the gallery.
        /// </summary>
        /// <remarks>
        /// This is very hacky but we can do better with the implementation of the <see cref="IVirtualListViewComponent{TViewComponent}"/>.
        /// </remarks>
        private async UniTask LoadSavedPosition(CancellationTokenSource cts)
        {
            // The list is sized from the saved count first so that the saved scroll position
            // exists, and the yields let the list process each change before it is refreshed and
            // scrolled.
            _listViewComponent.ItemCount = _savedItemCount;
            SetTotalItemCountAction?.Invoke(_savedTotalItemCount);
            await UniTask.Yield(cts.Token);
            _listViewComponent.Refresh();
            await UniTask.Yield(cts.Token);
            _listViewComponent.ScrollPosition = _savedScrollPosition;
            int itemIndexAtScroll = _listViewComponent.GetItemIndexForScrollPosition(_savedScrollPosition);
            // Pages are loaded from the one under the scroll position outward. For 45 saved items,
            // PageSize 10 and the scroll at item 23, the zero-based page is 2 of 5, so one-based
            // pages 3, 4 and 5 are requested first, then 2 and 1.
            int pageWithScroll = PageSize > 0 ? itemIndexAtScroll / PageSize : 0;
            int numberOfPagesForSavedSize = PageSize > 0 ? Mathf.CeilToInt((float)_savedItemCount / PageSize) : 1;
            for (int i = pageWithScroll; i < numberOfPagesForSavedSize; i++)
            {
                DownloadModels(i+1, cts.Token).Forget();
            }
            for (int i = pageWithScroll - 1; i >= 0; i--)
            {
                DownloadModels(i+1, cts.Token).Forget();
            }
            // Zeroing the count makes the saved state one-shot, so a later Refresh(true) without
            // another Deactivate loads the initial pages instead.
            _savedItemCount = 0;
        }
        
        private void LoadInitialPages(CancellationTokenSource cts)
        {
            for (int i = 0; i < InitialPageCount; i++)
            {
                DownloadModels(i + 1, cts.Token).Forget();
            }
        }

        public void FetchMoreModels()
        {
            // Continues after the highest page started: with _maxPageStarted 3 and
            // AdditionalPageCount 3, pages 4 to 6 are requested.
            int minPage = _maxPageStarted + 1;
            int maxPage = _maxPageStarted + AdditionalPageCount;
            for (int i = minPage; i <= maxPage; i++)
            {
                DownloadModels(i, RefreshGalleryCancellationToken.Token).Forget();
            }
        }

        private async UniTask DownloadModels(int page, CancellationToken cancellationToken)
        {
            // Recorded before the request is sent, so FetchMoreModels does not request this page
            // again while it is loading.
            _maxPageStarted = Mathf.Max(page, _maxPageStarted);
            ChangeLoadingStateAction?.Invoke(true);
            _pagesLoading.Add(page);

            try
            {
                var result = await GetModelsFunc(new List<int> { page }, PageSize);
                // A result that arrives after the gallery was cleared or refreshed is dropped by
                // throwing, so it never touches the new model array.
                if (cancellationToken.IsCancellationRequested)
                {
                    throw new TaskCanceledException();
                }
                
                _pagesLoading.Remove(page);
                if (result.ModelPages != null && result.ModelPages.TryGetValue(page, out TModel[] models))
                {
                    _savedTotalItemCount = result.TotalCount;
                    SetTotalItemCountAction?.Invoke(result.TotalCount);
                    
                    if (models is { Length: > 0 })
                    {
                        // The array grows to cover the end of this page but never shrinks. For
                        // example, page 3 with PageSize 10 and 7 models needs 27 slots, and its
                        // models are copied to index 20.
                        int expectedSize = (page - 1) * PageSize + models.Length;

                        if (_models == null)
                        {
                            _models = new TModel[expectedSize];
                        }
                        else if (_models.Length < expectedSize)
                        {
                            Array.Resize(ref _models, expectedSize);
                        }

                        Array.Copy(models, 0, _models, (page - 1) * PageSize, models.Length);
                        
                        // The list length follows the array, so a later page can arrive before an
                        // earlier one, and the gap shows as unbound slots.
                        _listViewComponent.ItemCount = _models.Length;
                        _listViewComponent.Refresh();
                        _ = _listViewComponent.ItemCount;
                    }
                }
            }
            finally
            {
                // After cancellation the page stays in the set, and the loading state reported
                // below reflects what remains in it.
                if (!cancellationToken.IsCancellationRequested)
                {
                    _pagesLoading.Remove(page);
                }
                ChangeLoadingStateAction?.Invoke(_pagesLoading.Count > 0);
            }
        }
    }

    /// <summary>
    /// Result of one fetch: the overall item count and the models keyed by one-based page number.
    /// </summary>
    public struct ModelResult<TModel>
    {
        public int TotalCount { get; set; }
        public Dictionary<int, TModel[]> ModelPages { get; set; }
    }
}
