/*
 * Fills a home-screen tab with one gallery model's details: name, creator, publish or upload age,
 * counts, images, description and a link to the gallery page. The constructor fills the marked
 * element properties from the root element and builds the image slideshow, the thumbnail scroll
 * buttons and the description sub-component. It also wires button clicks and the gallery link to
 * the public events. Assigning Data redraws every field through UpdateView, while IsMyCreation
 * only re-evaluates the import button. Both paths end in UpdateDownloadButtonEnabled, which reads
 * the stored data and the creation flag together.
 */
using System;
using Studio.UI;
using Studio.UI.Components;
using Studio.View.Data;
using Studio.View.Manipulators;
using Studio.View.Utility;
using UnityEngine.UIElements;
using Studio.UI.Handler;
using Studio.UI.Manipulators;
using Studio.UI.Utility;
using Zenject;

namespace Studio.View.SubComponents.HomeScreen.Tabs
{
    public class HomeScreenModelDetailsTabViewComponent: IHomeScreenModelDetailsTabViewComponent
    {
        /// <summary>
        /// Placeholder link target that the constructor's link handler maps to
        /// ViewInGalleryButtonPressed. UpdateView writes the same value into the link's opening
        /// tag, so both uses depend on this one constant.
        /// </summary>
        public const string PlaceholderLinkGalleryModel = "#GalleryModel";

        public const string TextTemplatePublishedDatePublished = "Published {0}";
        public const string TextTemplatePublishedDateNotPublished = "Uploaded {0}";
        /// <summary>
        /// N0 groups thousands and drops decimals using the current culture, so 12345 becomes
        /// "12,345 lots" under an English culture.
        /// </summary>
        public const string TextTemplateLotCount = "{0:N0} lots";
        public const string TextTemplatePartCount = "{0:N0} parts";
        public const string TextTemplateColorCount = "{0:N0} colors";
        public const string TextTemplateViewCount = "{0:N0} views";
        public const string TextTemplateDownloadCount = "{0:N0} downloads";
        public const string TextTemplateLikeCount = "{0:N0} likes";
        public const string TextNotDownloadable = "not downloadable";

        public const string SlideButtonClass = "image-slide-button";

        public const string ImportTooltipTextDownloadable = "Open this design in Studio";
        public const string ImportTooltipTextViewOnly = "This design is set to display only, and cannot be downloaded";
        public const string GalleryExternalLinkText = "View more details or report in browser";
        
        /// <summary>
        /// Kept as a field, unlike the count-label tooltips, because UpdateDownloadButtonEnabled
        /// rewrites its text each time the button state is recomputed.
        /// </summary>
        private readonly StudioTooltipManipulator _importButtonTooltip;

        /// <summary>
        /// Last value assigned through Data, read again by UpdateDownloadButtonEnabled whenever
        /// IsMyCreation changes.
        /// </summary>
        private IHomeScreenModelDetailsTabViewComponent.InitializationData _data;
        private bool _isMyCreation;

        [VisualElementReference] public ScrollView ModelDetailsTabScrollView { get; private set; }
        
        [VisualElementReference] public Label ModelNameLabel { get; private set; }
        [VisualElementReference] public VisualElement CreatorAvatarImage { get; private set; }
        [VisualElementReference] public Label CreatorNameLabel { get; private set; }
        [VisualElementReference] public Label PublishDateLabel { get; private set; }
        [VisualElementReference] public Button ImportButton { get; private set; }

        [VisualElementReference] public Button LikeButton { get; private set; }
        [VisualElementReference] public Label LikeButtonLabel { get; private set; }


        [VisualElementReference] public VisualElement MainModelImage { get; private set; }
        [VisualElementReference] public Button MainModelImageScrollRightButton { get; private set; }
        [VisualElementReference] public Button MainModelImageScrollLeftButton { get; private set; }

        [VisualElementReference] public ScrollView ImageScrollView { get; private set; }
        [VisualElementReference] public VisualElement ModelImageList { get; private set; }
        [VisualElementReference] public Button ModelImageListScrollRightButton { get; private set; }
        [VisualElementReference] public VisualElement ModelImageListScrollRightHideElement { get; private set; }
        [VisualElementReference] public Button ModelImageListScrollLeftButton { get; private set; }
        [VisualElementReference] public VisualElement ModelImageListScrollLeftHideElement { get; private set; }

        [VisualElementReference] public VisualElement DescriptionParent { get; private set; }

        [VisualElementReference] public Label LotCountLabel { get; private set; }
        [VisualElementReference] public Label PartCountLabel { get; private set; }
        [VisualElementReference] public Label ColorCountLabel { get; private set; }
        [VisualElementReference] public VisualElement CustomPartMessage { get; private set; }
        
        [VisualElementReference] public Label ViewCountLabel { get; private set; }
        [VisualElementReference] public Label DownloadCountLabel { get; private set; }
        [VisualElementReference] public Label LikeCountLabel { get; private set; }

        [VisualElementReference] public Label GalleryExternalLink { get; private set; }

        public IDataViewComponent<ImageSlideData> MainModelImageView { get; }
        public ListViewComponent<ImageSlideData, ImageSlideViewComponent, ImageSlideViewComponent> SlideList { get; }
        public ScrollButtonsViewComponent ScrollButtons { get; }
        public SlideShowViewComponent<ImageSlideData, ImageSlideViewComponent> ModelImageSlideShow { get; }
        ISlideShowViewComponent<ImageSlideData> IHomeScreenModelDetailsTabViewComponent.ModelImageSlideShow => ModelImageSlideShow;

        public WebContentViewComponent ModelDescription { get; }
        IWebContentViewComponent IHomeScreenModelDetailsTabViewComponent.ModelDescription => ModelDescription;

        public event Action LikeButtonPressed;
        public event Action ViewInGalleryButtonPressed;
        
        /// <summary>
        /// Import button was pressed, import the model
        /// </summary>
        public event Action ImportButtonPressed;

        /// <summary>
        /// Every set redraws the whole view, even when the same value is assigned again.
        /// </summary>
        public IHomeScreenModelDetailsTabViewComponent.InitializationData Data
        {
            get => _data;
            set
            {
                _data = value;
                UpdateView();
            }
        }
        
        public bool IsMyCreation
        {
            get => _isMyCreation;
            set
            {
                // An unchanged value returns early, so only a real change re-evaluates the import
                // button; the other fields stay as last drawn.
                if (_isMyCreation == value) return;
                
                _isMyCreation           = value;
                UpdateDownloadButtonEnabled();
            }
        }

        public HomeScreenModelDetailsTabViewComponent(
            VisualElement rootElement,
            ImageSlideViewComponent.Factory imageSlideFactory,
            ITooltipHandler<TooltipViewData> tooltipHandler,
            ICursorHandler<CursorState> cursorHandler,
            IScrollSettings scrollSettings,
            IHTMLToVisualElementFormatter formatter)
        {
            // Must run first, since every later step reads the VisualElementReference properties
            // that this call fills from rootElement.
            VisualElementUtility.GetVisualElementReferences(this, rootElement);
            
            MainModelImageView = new MainImageViewComponent(MainModelImage);
            SlideList = new ListViewComponent<ImageSlideData, ImageSlideViewComponent, ImageSlideViewComponent>(
                ModelImageList,
                imageSlideFactory);
            // The main image view, its left and right buttons, the thumbnail scroll view and
            // SlideList are all handed to one slideshow, which the interface exposes as
            // ModelImageSlideShow.
            ModelImageSlideShow = new SlideShowViewComponent<ImageSlideData, ImageSlideViewComponent>(
                MainModelImageView,
                MainModelImage,
                MainModelImageScrollLeftButton,
                MainModelImageScrollRightButton,
                ImageScrollView,
                SlideList);
            // The thumbnail strip scrolls with a step of 0.1 under the Percentage scroll type, and
            // the hide elements are passed along with their buttons.
            ScrollButtons = new ScrollButtonsViewComponent(ImageScrollView, ModelImageList, ModelImageListScrollLeftButton, ModelImageListScrollRightButton, ModelImageListScrollLeftHideElement, ModelImageListScrollRightHideElement, 0.1f, ScrollButtonsViewComponent.ScrollType.Percentage);

            ModelDescription = new WebContentViewComponent(DescriptionParent, formatter);
            
            LikeButton.clicked += HandleClickLikeButton;
            ImportButton.clicked += HandleClickImportButton;

            ModelDetailsTabScrollView.mouseWheelScrollSize = scrollSettings.ScrollSpeed;
            VisualElementUtility.DisallowChildScrolling(ModelDetailsTabScrollView);

            _importButtonTooltip = new StudioTooltipManipulator(tooltipHandler);
            ImportButton.AddManipulator(_importButtonTooltip);
            // These tooltips go on the labels' parents rather than the labels, and their text is
            // not set in this class.
            PartCountLabel.parent.AddManipulator(new StudioTooltipManipulator(tooltipHandler));
            LotCountLabel.parent.AddManipulator(new StudioTooltipManipulator(tooltipHandler));
            ColorCountLabel.parent.AddManipulator(new StudioTooltipManipulator(tooltipHandler));
            
            // A click on a link whose target is the placeholder raises ViewInGalleryButtonPressed;
            // the null-conditional call does nothing when no one is subscribed.
            var galleryLinkHandler = new PlaceholderLinkHandler(
                new ()
                {
                    {PlaceholderLinkGalleryModel, () => ViewInGalleryButtonPressed?.Invoke()},
                });

            GalleryExternalLink.AddManipulator(new StudioCursorManipulator(cursorHandler, CursorState.Link));
            GalleryExternalLink.AddManipulator(new LinkClickManipulator(galleryLinkHandler));
            // Hidden until the first UpdateView, which shows it and writes its link text.
            GalleryExternalLink.style.display = DisplayStyle.None;
        }

        private void HandleClickLikeButton()
        {
            LikeButtonPressed?.Invoke();
        }

        private void HandleClickImportButton()
        {
            ImportButtonPressed?.Invoke();
        }
        
        private void UpdateView()
        {
            ModelNameLabel.text               = _data.ModelName;
            CreatorAvatarImage.style            .backgroundImage = new StyleBackground(_data.Creator.Avatar);
            CreatorNameLabel.text             = _data.Creator.Username;
            // The like count is written twice with the same template, here on the like button and
            // again on LikeCountLabel in the stats below.
            LikeButtonLabel.text              = string.Format(TextTemplateLikeCount, _data.LikeCount);

            // Adds or removes the liked style class to match IsLikedByMe on every redraw.
            LikeButton.SetContainsClass("like-button--liked", _data.IsLikedByMe);
            
            LotCountLabel.text                = string.Format(TextTemplateLotCount, _data.LotCount);
            PartCountLabel.text               = string.Format(TextTemplatePartCount, _data.PartCount);
            ColorCountLabel.text              = string.Format(TextTemplateColorCount, _data.ColorCount);
            CustomPartMessage.style.display   = _data.ContainsCustomParts ? DisplayStyle.Flex : DisplayStyle.None;
            ViewCountLabel.text               = string.Format(TextTemplateViewCount, _data.ViewCount);
            // A non-downloadable model shows the fixed text instead of a count, even when it is
            // the user's own creation and the import button stays enabled.
            DownloadCountLabel.text           = _data.IsDownloadable ? string.Format(TextTemplateDownloadCount, _data.DownloadCount) : TextNotDownloadable;
            LikeCountLabel.text               = string.Format(TextTemplateLikeCount, _data.LikeCount);

            // The same PublishDate feeds both wordings, and only IsPublished picks the template:
            // an unpublished model reads "Uploaded " followed by the time-since text.
            var timeSinceString = FormattingUtility.FormatDateAsTimeSince(_data.PublishDate);
            PublishDateLabel.text = _data.IsPublished
                ? string.Format(TextTemplatePublishedDatePublished, timeSinceString)
                : string.Format(TextTemplatePublishedDateNotPublished, timeSinceString);
            
            // Re-evaluated here because the new data may change IsDownloadable.
            UpdateDownloadButtonEnabled();
            
            GalleryExternalLink.style.display = DisplayStyle.Flex;
            
            // The closing tags are written literally, so they have to stay in step with whatever
            // FormatLabelLinkOpeningTag opens.
            var galleryLinkText = $"{VisualElementUtility.FormatLabelLinkOpeningTag(PlaceholderLinkGalleryModel)}{GalleryExternalLinkText}</u></color></link>";
            GalleryExternalLink.text = galleryLinkText;
        }

        private void UpdateDownloadButtonEnabled()
        {
            // Either flag is enough. A non-downloadable model the user created still gets an
            // enabled button and the downloadable tooltip. Only a non-downloadable model from
            // someone else is disabled and shows the view-only tooltip.
            var downloadButtonEnabled = _data.IsDownloadable || _isMyCreation;

            ImportButton.SetEnabled(downloadButtonEnabled);
            _importButtonTooltip.TooltipText = downloadButtonEnabled ? ImportTooltipTextDownloadable : ImportTooltipTextViewOnly;
        }

        /// <summary>
        /// Zenject factory that takes the root element, while the container supplies the
        /// constructor's other parameters.
        /// </summary>
        public class Factory : PlaceholderFactory<VisualElement, HomeScreenModelDetailsTabViewComponent> { }
    }
}
