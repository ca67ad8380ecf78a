/*
 * After a set import, lists the set's building-instruction files in the success view, each with a
 * cover image and a click that opens the file's URL. The constructor creates its own texture cache
 * and starts the fetch in the background. The view's loading flag is on while fetching and is
 * reset in a finally block. Closing the view cancels the shared token and clears the cache.
 */
using Cysharp.Threading.Tasks;
using Studio.Application.Services.Backend;
using Studio.Application.Services.LEGOSetImport;
using Studio.DataModel.BackendData;
using Studio.UI.Components;
using Studio.UI.Handler;
using Studio.View.Dialogs;
using System.Threading;
using UnityEngine;

namespace Studio.Presentation.UI.Presenters.LEGOSetImporter
{
    public class LEGOSetImportSuccessPresenter : ILEGOSetImportSuccessPresenter
    {
        public string SetNumber { get; }

        private readonly ILEGOSetImportSuccessView _view;
        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly ILEGOSetInfoService _setInfoService;
        private readonly ILinkHandler _linkHandler;
        private readonly IWebCache<Texture2D> _textureCache;

        public LEGOSetImportSuccessPresenter(
            string setNumber,
            ILEGOSetImportSuccessView view,
            ILEGOSetInfoService setInfoService,
            ILinkHandler linkhandler,
            IWebCache<Texture2D>.Factory textureCacheFactory
        )
        {
            SetNumber = setNumber;
            _view = view;
            _setInfoService = setInfoService;
            _linkHandler = linkhandler;
            // This cache belongs to this presenter alone, so ClearCache on close drops only the
            // covers loaded here.
            _textureCache = textureCacheFactory.Create();
            _cancellationTokenSource = new CancellationTokenSource();

            _view.Closed += HandleViewClosed;
            UpdateInstructionLinksAsync(_cancellationTokenSource.Token).Forget();
        }

        private async UniTaskVoid UpdateInstructionLinksAsync(CancellationToken token)
        {
            // Cleared first so the list holds only items from this fetch.
            _view.InstructionLinkList.ClearItems();
            _view.IsLoading = true;

            try
            {
                var files = await _setInfoService.GetBuildingInstructionsAsync(SetNumber, token);
                // Set false as soon as the fetch returns; the finally block repeats this for a
                // failed or cancelled fetch.
                _view.IsLoading = false;

                // A null result leaves the list empty.
                if (files == null)
                {
                    return;
                }

                foreach (var file in files)
                {
                    // Items are created with default data and appear before their covers;
                    // LoadInstructionImageAsync fills in each texture later.
                    var viewComponent = _view.InstructionLinkList.CreateItem(default);
                    LoadInstructionImageAsync(viewComponent, file.CoverUrl, token).Forget();

                    // The lambda captures this iteration's file and item, so each item opens its
                    // own FileUrl; IsCurrent is reset to false on click.
                    viewComponent.Clicked += () =>
                    {
                        viewComponent.IsCurrent = false;
                        _linkHandler.OpenLink(file.FileUrl);
                    };
                }
            }
            finally
            {
                _view.IsLoading = false;
            }
        }

        private async UniTaskVoid LoadInstructionImageAsync(
            IImageSlideViewComponent viewComponent,
            string imageUrl,
            CancellationToken cancellationToken
        )
        {
            var image = await _textureCache.GetOrDownload(imageUrl);
            // Checked only after the download, so a cancelled load leaves the item without a
            // texture.
            cancellationToken.ThrowIfCancellationRequested();

            viewComponent.Data = new ImageSlideData()
            {
                Texture = image,
            };
        }

        private void HandleViewClosed()
        {
            _cancellationTokenSource.Cancel();
            // Cancelling first makes cover downloads still in flight stop at their token check
            // instead of assigning textures.
            _textureCache.ClearCache();
        }
    }
}
