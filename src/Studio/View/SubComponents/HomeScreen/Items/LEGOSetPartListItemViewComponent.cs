/*
 * Shows one row of a part list: thumbnail, quantity, part number as a clickable catalog link,
 * name, and the pair of in/not-in Studio icons. The constructor binds the attributed references,
 * assigns Data, and then attaches link-click and link-cursor manipulators to the number label.
 * Every Data assignment, including the first, redraws the whole row through UpdateView.
 */
using Studio.UI;
using Studio.UI.Handler;
using Studio.UI.Manipulators;
using Studio.UI.Utility;
using Studio.View.Data;
using Studio.View.Manipulators;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;
namespace Studio.View.SubComponents.HomeScreen.Items
{
    public class LEGOSetPartListItemViewComponent : ILEGOSetPartListItemViewComponent, IDataViewComponent<ILEGOSetPartListItemViewComponent.InitializationData>, IToolkitViewComponent
    {
        public class Factory : PlaceholderFactory<ILEGOSetPartListItemViewComponent.InitializationData, LEGOSetPartListItemViewComponent>
        {
        }

        /// <summary>
        /// Width divided by height of the box the thumbnail is fitted into; UpdateView compares
        /// each thumbnail's own ratio against it.
        /// </summary>
        public const float PartImageAspectRatio = 2.4f;

        private ILEGOSetPartListItemViewComponent.InitializationData _data;

        public VisualElement RootElement { get; }

        [VisualElementReference]
        public VisualElement IconInStudio { get; private set; }

        [VisualElementReference]
        public VisualElement IconNotInStudio { get; private set; }

        [VisualElementReference]
        public VisualElement PartImage { get; private set; }

        [VisualElementReference]
        public Label QuantityLabel { get; private set; }

        [VisualElementReference]
        public Label ItemNumberLabel { get; private set; }

        [VisualElementReference]
        public Label ItemNameLabel { get; private set; }

        public ILEGOSetPartListItemViewComponent.InitializationData Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
                UpdateView();
            }
        }

        public LEGOSetPartListItemViewComponent(VisualElement rootElement, ILEGOSetPartListItemViewComponent.InitializationData data, ILinkHandler linkHandler, ICursorHandler<CursorState> cursorHandler)
        {
            RootElement = rootElement;
            // References must be bound before Data is assigned, because the setter runs UpdateView
            // against them.
            VisualElementUtility.GetVisualElementReferences(this, rootElement);
            Data = data;
            ItemNumberLabel.AddManipulator(new LinkClickManipulator(linkHandler));
            ItemNumberLabel.AddManipulator(new StudioCursorManipulator(cursorHandler, CursorState.Link, true));
        }

        private void UpdateView()
        {
            // item--loading stays on while there is no live thumbnail, meaning it is null or
            // destroyed.
            RootElement.SetContainsClass("item--loading", !Data.Thumbnail);
            PartImage.style.backgroundImage = new StyleBackground(Data.Thumbnail);
            // Wraps the part number in a link that targets CatalogURL. The closing tags appended
            // here have to match what the opening tag from FormatLabelLinkOpeningTag opens.
            ItemNumberLabel.text = VisualElementUtility.FormatLabelLinkOpeningTag(Data.CatalogURL) + _data.PartNumber + "</u></color></link>";
            ItemNameLabel.text = Data.PartName;
            QuantityLabel.text = Data.Quantity.ToString();
            IconInStudio.style.display = ((!Data.ExistsInStudio) ? DisplayStyle.None : DisplayStyle.Flex);
            IconNotInStudio.style.display = ((!Data.ExistsInStudio) ? DisplayStyle.Flex : DisplayStyle.None);
            // Fits the image inside the 2.4 box while keeping its own ratio. A 480x100 image
            // (ratio 4.8) gets width 100% and height 50%; a 120x100 image (ratio 1.2) gets width
            // 50% and height 100%. flexGrow is zeroed so the element does not grow past these
            // sizes.
            if ((bool)Data.Thumbnail)
            {
                float aspectRatio = (float)Data.Thumbnail.width / (float)Data.Thumbnail.height;
                PartImage.style.flexGrow = new StyleFloat(0f);
                if (aspectRatio > 2.4f)
                {
                    PartImage.style.width = new StyleLength(Length.Percent(100f));
                    PartImage.style.height = new StyleLength(Length.Percent(100f * 2.4f / aspectRatio));
                }
                else
                {
                    PartImage.style.width = new StyleLength(Length.Percent(100f * aspectRatio / 2.4f));
                    PartImage.style.height = new StyleLength(Length.Percent(100f));
                }
            }
        }
    }
}
