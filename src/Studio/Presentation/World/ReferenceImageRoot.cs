/*
 * Keeps one ReferenceImageView child per reference image in step with the reference image service.
 * Add and remove events from the service create or destroy views under this object, and a
 * dictionary maps each image to its view. The service and factory arrive through the
 * Zenject-injected Init, which must run before Start subscribes, while Awake creates the map.
 * LoadReferenceImagesFromOpenFile rebuilds every view from the service's images for the open file.
 */
using System.Collections.Generic;
using Studio.Application.Services;
using Studio.DataModel.Model;
using UnityEngine;
using Zenject;

namespace Studio.Presentation.World
{
    public class ReferenceImageRoot : MonoBehaviour
    {
        private IReferenceImageService _referenceImageService;
        private ReferenceImageView_Factory _referenceImageViewFactory;

        private Dictionary<ReferenceImage, ReferenceImageView> _referenceImageToElementDic;

        private void Awake()
        {
            _referenceImageToElementDic = new Dictionary<ReferenceImage, ReferenceImageView>();
        }

        private void Start()
        {
            _referenceImageService.ReferenceImageAdded += OnAddReferenceImage;
            _referenceImageService.ReferenceImageRemoved += OnRemoveReferenceImage;
        }

        private void OnDestroy()
        {
            // Unsubscribing keeps the service from calling into this root after it is destroyed.
            _referenceImageService.ReferenceImageAdded -= OnAddReferenceImage;
            _referenceImageService.ReferenceImageRemoved -= OnRemoveReferenceImage;
        }

        private void OnAddReferenceImage(ReferenceImage image)
        {
            // The texture is loaded on demand here, so the view's materials receive it during
            // Initialize.
            if (image.Texture == null)
            {
                image.LoadTexture();
            }

            var view = _referenceImageViewFactory.Create();
            view.transform.SetParent(transform, false);
            view.Initialize(image);
            // Adding the same image twice makes the map point at the newest view only.
            _referenceImageToElementDic[image] = view;
        }

        private void OnRemoveReferenceImage(ReferenceImage image)
        {
            if (!_referenceImageToElementDic.TryGetValue(image, out var view))
            {
                return;
            }

            // Unity's overloaded bool check skips a view whose object was already destroyed
            // elsewhere.
            if (view)
            {
                Destroy(view.gameObject);
            }

            _referenceImageToElementDic.Remove(image);
        }

        public void LoadReferenceImagesFromOpenFile()
        {
            // Clearing first keeps images already shown from getting a second view when the file's
            // images are re-added.
            ClearAllReferenceImages();
            foreach (var img in _referenceImageService.GetLoadedFileReferenceImages())
            {
                OnAddReferenceImage(img);
            }
        }

        /// <summary>
        /// Destroys every mapped view object and forgets the mapping.
        /// </summary>
        public void ClearAllReferenceImages()
        {
            foreach (var view in _referenceImageToElementDic.Values)
            {
                if (view)
                {
                    Destroy(view.gameObject);
                }
            }

            _referenceImageToElementDic.Clear();
        }

        /// <summary>
        /// Zenject calls this method to supply the dependencies that Start, OnDestroy and the add
        /// handler rely on.
        /// </summary>
        [Inject]
        public void Init(IReferenceImageService referenceImageService,
            ReferenceImageView_Factory referenceImageViewFactory)
        {
            _referenceImageService = referenceImageService;
            _referenceImageViewFactory = referenceImageViewFactory;
        }
    }
}
