/*
 * Binds one ImageSlideData to a slide element and relays the slide's clicks. The constructor first
 * resolves the RadioButton and ImageElement references from the root element, then assigns Data.
 * The Data setter puts the texture into the image background, tints the radio button and marks the
 * root as loading while there is no texture. Clicks on the radio button are re-raised as Clicked,
 * and IsCurrent reads and writes the radio button's value directly.
 */
using System;
using Cysharp.Threading.Tasks;
using Beltarel.Core;
using Studio.UI.Utility;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.UIElements;
using Zenject;

namespace Studio.UI.Components
{
    public class ImageSlideViewComponent : IToolkitViewComponent, IImageSlideViewComponent, IDataViewComponent<ImageSlideData>
    {
        /// <summary>
        /// Zenject placeholder factory keyed by slide data; as an IFactory&lt;ImageSlideData,
        /// ImageSlideViewComponent&gt; it can be handed to ListViewComponent to build items.
        /// </summary>
        public class Factory : PlaceholderFactory<ImageSlideData, ImageSlideViewComponent> { }

        public VisualElement RootElement { get; }

        [VisualElementReference]
        public RadioButton RadioButton { get; private set; }
        
        [VisualElementReference]
        public VisualElement ImageElement { get; private set; }

        public const string LoadingClassName = "item--loading";

        private ImageSlideData _data;

        public ImageSlideData Data
        {
            get => _data;
            set
            {
                _data = value;

                ImageElement.style.backgroundImage = new StyleBackground(_data.Texture);
                // The radio button takes the colour of the texture's top-left pixel, because
                // GetPixel counts y from the bottom and height-1 is the top row. GetPixel needs a
                // CPU-readable texture. A null texture clears the inline colour with
                // StyleKeyword.Null.
                RadioButton.style.backgroundColor = _data.Texture != null ? _data.Texture.GetPixel(0, _data.Texture.height-1) : StyleKeyword.Null;
                    
                // A null texture means the image is not there yet, so the loading class follows
                // whether Texture is null.
                RootElement.SetContainsClass(LoadingClassName, _data.Texture == null);
            }
        }

        public event Action Clicked;

        public bool IsCurrent
        {
            get => RadioButton.value;
            set => RadioButton.value = value;
        }

        public ImageSlideViewComponent(VisualElement rootElement, ImageSlideData data)
        {
            RootElement = rootElement;
            
            // This must run before Data is assigned, because the Data setter dereferences
            // ImageElement and RadioButton.
            VisualElementUtility.GetVisualElementReferences(this, rootElement);

            Data = data;

            // The callback is registered after the initial Data assignment, which raises no events
            // itself.
            RadioButton.RegisterCallback<ClickEvent>(HandleRadioButtonClicked);
        }

        void HandleRadioButtonClicked(ClickEvent evt)
        {
            Clicked?.Invoke();
        }
    }
}
