/*
 * Presents one of the user's own gallery models as a list item. It builds the item's display data
 * from the model plus a thumbnail loaded through the texture cache, and raises
 * OpenDetailsRequested when the view's image button is pressed. A view can be attached, swapped or
 * detached through ViewComponent. The data is rebuilt and pushed whenever a view is attached or a
 * thumbnail arrives.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Application.Services.Backend;
using Studio.DataModel.BackendData;
using Studio.Presentation.Utility;
using Studio.View.SubComponents.HomeScreen.Items;
using UnityEngine;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{
    public class MyStudioItemPresenter : IMyStudioItemPresenter
    {
        private IMyStudioItemViewComponent _viewComponent;
        private readonly IWebCache<Texture2D> _textureCache;
        /// <summary>
        /// Stays null until UpdateImage obtains a texture, so the view first gets a null thumbnail.
        /// </summary>
        private Texture2D _thumbnail;

        public IMyStudioItemViewComponent ViewComponent
        {
            get => _viewComponent;
            set
            {
                if (_viewComponent == value)
                {
                    return;
                }

                // The outgoing view loses this item's data and handler before the new one is
                // attached.
                if (_viewComponent != null)
                {
                    _viewComponent.ImageButtonPressed -= HandleViewComponentImageButtonPressed;
                    _viewComponent.Data = default;
                }
                    
                _viewComponent = value;

                if (_viewComponent != null)
                {
                    _viewComponent.ImageButtonPressed += HandleViewComponentImageButtonPressed;
                    UpdateViewInternal();
                }
            }
        }

        public event Action OpenDetailsRequested;
        public GalleryModel ModelInfo { get; }

        public MyStudioItemPresenter(GalleryModel modelInfo, IWebCache<Texture2D> textureCache)
        {
            ModelInfo = modelInfo;
            _textureCache = textureCache;
        }

        public async UniTask UpdateImage(CancellationToken cancellationToken)
        {
            var texture = await ImageUtility.FetchTextureForModel(_textureCache, ModelInfo, cancellationToken);
            
            // Unity's object truth test treats both null and destroyed textures as false; in
            // either case the previous thumbnail is kept.
            if (!texture)
            {
                return;
            }
            
            _thumbnail = texture;
            
            UpdateViewInternal();
        }

        private void HandleViewComponentImageButtonPressed()
        {
            OpenDetailsRequested?.Invoke();
        }

        private void UpdateViewInternal()
        {
            if (_viewComponent == null)
            {
                return;
            }

            _viewComponent.Data = new IMyStudioItemViewComponent.InitializationData
            {
                Name = ModelInfo.ModelName,
                Thumbnail = _thumbnail,
                IsPublished = ModelInfo.IsPublished,
                ModifiedDate = GetModifiedDate(ModelInfo)
            };
        }

        /// <summary>
        /// A published model shows its publish date, or its creation date when no publish date is
        /// set; an unpublished one shows its last modification date.
        /// </summary>
        private static DateTime GetModifiedDate(GalleryModel galleryModel)
        {
            return galleryModel.IsPublished ? galleryModel.PublishDate ?? galleryModel.CreationDate : galleryModel.ModifiedDate;
        }

        public void Dispose()
        {
        }
    }
}
