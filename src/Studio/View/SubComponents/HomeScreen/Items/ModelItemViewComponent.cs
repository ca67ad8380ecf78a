/*
 * Shared base for home-screen model cards. It finds the image button, thumbnail and name label by
 * name, forwards image clicks as ImageButtonPressed, and keeps a tooltip on the name label that
 * shows the name. Assigning Data stores it and calls the virtual UpdateUI, which derived cards
 * override to draw their extra fields after calling the base version. The constructor only stores
 * the initial data, and the first draw comes from the [Inject] method.
 */
using System;
using Studio.UI;
using Studio.UI.Handler;
using Studio.UI.Utility;
using Studio.View.Data;
using Studio.View.Manipulators;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;
namespace Studio.View.SubComponents.HomeScreen.Items
{
    public abstract class ModelItemViewComponent<T> : IModelItemViewComponent<T>, IToolkitViewComponent, IDataViewComponent<T> where T : struct, IModelItemViewComponent<T>.IData
    {
        private const string k_ImageButtonName = "ImageButton";

        private const string k_ThumbnailImageName = "ThumbnailImage";

        private const string k_NameLabelName = "NameLabel";

        private const string k_LoadingSpinnerName = "LoadingSpinner";

        public const string LoadingClassName = "item--loading";

        public const string NoThumbnailClassName = "file-card--no-thumbnail";

        private readonly StudioTooltipManipulator _tooltipManipulator;

        private T _data;

        public VisualElement RootElement { get; }

        public Button ImageButton { get; }

        public VisualElement ThumbnailImage { get; }

        public Label NameLabel { get; }

        public T Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
                UpdateUI();
            }
        }

        /// <summary>
        /// Derived cards return false to keep the loading style off when there is no thumbnail.
        /// </summary>
        protected virtual bool UseLoadingClass
        {
            get
            {
                return true;
            }
        }

        public event Action ImageButtonPressed;

        public ModelItemViewComponent(VisualElement rootElement, T data, ITooltipHandler<TooltipViewData> tooltipHandler)
        {
            RootElement = rootElement;
            ImageButton = rootElement.Q<Button>("ImageButton");
            ThumbnailImage = rootElement.Q<VisualElement>("ThumbnailImage");
            NameLabel = rootElement.Q<Label>("NameLabel");
            ImageButton.clicked += OnImageButtonPressed;
            _tooltipManipulator = new StudioTooltipManipulator(tooltipHandler, data.Name);
            NameLabel.AddManipulator(_tooltipManipulator);
            // UpdateUI is not called here, because an override would then run before the derived
            // constructor had found its own elements.
            _data = data;
        }

        private void OnImageButtonPressed()
        {
            this.ImageButtonPressed?.Invoke();
        }

        /// <summary>
        /// Zenject calls [Inject] methods after construction, so the initial data is drawn once
        /// derived fields are set; virtual dispatch runs the derived override.
        /// </summary>
        [Inject]
        protected virtual void UpdateUI()
        {
            NameLabel.text = _data.Name;
            _tooltipManipulator.TooltipText = _data.Name;
            // A live Texture2D sets the image and tints the button with its top-left pixel, since
            // texture row height-1 is the top row. A destroyed texture falls through to the
            // clearing branch.
            if (_data.Thumbnail is Texture2D texture2D && (bool)texture2D)
            {
                ThumbnailImage.style.backgroundImage = new StyleBackground(texture2D);
                ImageButton.style.backgroundColor = new StyleColor(texture2D.GetPixel(0, _data.Thumbnail.height - 1));
            }
            else if (_data.Thumbnail is RenderTexture renderTexture)
            {
                // A RenderTexture has no GetPixel, so the tint goes back to the stylesheet value.
                ThumbnailImage.style.backgroundImage = new StyleBackground(Background.FromRenderTexture(renderTexture));
                ImageButton.style.backgroundColor = new StyleColor(StyleKeyword.Null);
            }
            else
            {
                ThumbnailImage.style.backgroundImage = new StyleBackground(StyleKeyword.Null);
                ImageButton.style.backgroundColor = new StyleColor(StyleKeyword.Null);
            }
            // Without a live thumbnail, the card gets item--loading (when UseLoadingClass is true)
            // and file-card--no-thumbnail; both are removed once one is set.
            if (UseLoadingClass)
            {
                RootElement.SetContainsClass("item--loading", !_data.Thumbnail);
            }
            RootElement.SetContainsClass("file-card--no-thumbnail", !_data.Thumbnail);
        }
    }
}
