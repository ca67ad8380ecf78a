/*
 * Presents one LEGO set as a list item. It keeps the display data in _cachedData, pushes it to
 * whichever view is attached, and raises OpenDetailsRequested when that view's image button is
 * pressed. The view can be swapped or removed at any time, while data loads independently and is
 * applied only while a view is attached. UpdateInfo fills in the name and part count, then fetches
 * the set's main image through the info service and the web cache.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Studio.Application.Services.Backend;
using Studio.Application.Services.LEGOSetImport;
using Studio.DataModel.BackendData;
using Studio.View.SubComponents.HomeScreen.Items;
using UnityEngine;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{
    public class LEGOSetItemPresenter : ILEGOSetItemPresenter
    {
        private readonly IWebCache<Texture2D> _webCache;
        private readonly ILEGOSetInfoService _infoService;

        public LEGOSetInfo SetInfo { get; }
        
        private ILEGOSetItemViewComponent _viewComponent;
        /// <summary>
        /// Starts with the set name, a part count of -1 and no thumbnail until UpdateInfo supplies
        /// the real count.
        /// </summary>
        private ILEGOSetItemViewComponent.InitializationData _cachedData;

        public ILEGOSetItemViewComponent ViewComponent
        {
            get => _viewComponent;
            set
            {
                if (_viewComponent == value)
                {
                    return;
                }

                // The old view loses its data and its button handler, so it neither keeps showing
                // this set nor raises OpenDetailsRequested here.
                if (_viewComponent != null)
                {
                    _viewComponent.ImageButtonPressed -= HandleViewComponentImageButtonPressed;
                    _viewComponent.Data = default;
                }

                // Set and update
                _viewComponent = value;

                if (_viewComponent != null)
                {
                    _viewComponent.ImageButtonPressed += HandleViewComponentImageButtonPressed;
                    UpdateView();
                }
            }
        }

        public event Action OpenDetailsRequested;
        
        public LEGOSetItemPresenter(LEGOSetInfo setInfo, IWebCache<Texture2D> webCache, ILEGOSetInfoService infoService)
        {
            SetInfo = setInfo;
            _webCache = webCache;
            _infoService = infoService;

            _cachedData = new ILEGOSetItemViewComponent.InitializationData
            {
                Name = setInfo.SetName,
                PartCount = -1,
                Thumbnail = null
            };
        }

        private void HandleViewComponentImageButtonPressed()
        {
            OpenDetailsRequested?.Invoke();
        }

        public async UniTask UpdateInfo(CancellationToken cancellationToken)
        {
            // Rebuilding the data drops any thumbnail already shown until the new image arrives.
            _cachedData = new ILEGOSetItemViewComponent.InitializationData
            {
                Name = SetInfo.SetName,
                PartCount = SetInfo.PartCount,
                Thumbnail = null
            };

            UpdateView();

            await UpdateImage(cancellationToken);
        }

        public async UniTask UpdateImage(CancellationToken cancellationToken)
        {
            var setImages = await _infoService.GetSetImagesAsync(SetInfo.SetNumber, cancellationToken);

            // When there is no image data or the URL is empty, a cleared thumbnail is still pushed
            // to the view so an older image does not remain.
            if (setImages == null || string.IsNullOrEmpty(setImages.MainImageURL))
            {
                _cachedData.Thumbnail = null;
                UpdateView();
                return;
            }
            
            var setTexture = await _webCache.GetOrDownload(setImages.MainImageURL);

            // Cancellation is checked only after the download finishes; a cancelled call throws
            // instead of applying the texture.
            if (cancellationToken.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            _cachedData.Thumbnail = setTexture;
            
            UpdateView();
        }

        private void UpdateView()
        {
            if (_viewComponent == null)
            {
                return;
            }

            _viewComponent.Data = _cachedData;
        }

        public void Dispose()
        {
        }
    }
}
