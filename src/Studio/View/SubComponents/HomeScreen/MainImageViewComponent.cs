/*
 * Shows an image slide by using the slide's texture as the background of a single element, and
 * marks that element as loading whenever the texture is missing.
 */
using Studio.UI;
using Studio.UI.Components;
using Studio.UI.Controls;
using Studio.UI.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Cysharp.Threading.Tasks;
using Studio.UI.Handler;
using Zenject;

namespace Studio.View.SubComponents.HomeScreen
{
    public class MainImageViewComponent : IDataViewComponent<ImageSlideData>
    {
        private ImageSlideData _data;
        private readonly VisualElement _imageElement;

        public ImageSlideData Data
        {
            get => _data;
            set
            {
                _data = value;
                _imageElement.style.backgroundImage = new StyleBackground(_data.Texture);
                // A null texture adds the "item--loading" class and a non-null one removes it, so
                // the class always matches the data that was set last.
                _imageElement.SetContainsClass("item--loading", _data.Texture == null);
            }
        }

        public MainImageViewComponent(VisualElement imageElement)
        {
            _imageElement = imageElement;
        }
    }
}
