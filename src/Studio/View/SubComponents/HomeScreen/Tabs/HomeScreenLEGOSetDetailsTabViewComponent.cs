/*
 * A view for one set's details tab. It binds named UI elements from a root element and builds
 * child components for the image slideshow, the thumbnail strip's scroll buttons, the instruction
 * links and a virtualized part list. It then turns clicks on buttons and on inline text links into
 * plain events for a controller to handle. Assigning Data redraws the labels, the missing-parts
 * notice, the content counts and the enabled state and tooltips of both import buttons. No state
 * is shared outside the instance except through those events and the child components it exposes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Studio.UI;
using Studio.UI.Components;
using Studio.UI.Handler;
using Studio.UI.Manipulators;
using Studio.UI.Utility;
using Studio.View.Data;
using Studio.View.Manipulators;
using Studio.View.SubComponents.HomeScreen.Items;
using Studio.View.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Studio.View.SubComponents.HomeScreen.Tabs
{
    /// <summary>
    /// The concrete view fills in the members of IHomeScreenLEGOSetDetailsTabViewComponent. Several
    /// child components are exposed twice: once through a public concrete-typed property, and once
    /// through an explicit interface property that returns the same object under the interface
    /// type.
    /// </summary>
    public class HomeScreenLEGOSetDetailsTabViewComponent : IHomeScreenLEGOSetDetailsTabViewComponent
    {
        /// <summary>
        /// These placeholder strings do two jobs. They are the link ids embedded in the templates
        /// below, and they are the keys of the linkActions dictionary built in the constructor, so
        /// each one must match exactly in both places.
        /// </summary>
        public const string PlaceholderLinkViewInCatalog = "#ViewInCatalog";
        public const string PlaceholderLinkYearReleasedSearch = "#YearReleasedSearch";
        public const string PlaceholderLinkContentsSearchSets = "#ContentsSearchSets";
        public const string PlaceholderLinkContentsSearchParts = "#ContentsSearchParts";
        public const string PlaceholderLinkContentsSearchMinifigures = "#ContentsSearchMinifigures";

        /// <summary>
        /// Each link template adds a fixed closing sequence after the formatted value. That
        /// sequence has to pair with whatever tags FormatLabelLinkOpeningTag produces, or the label
        /// markup breaks.
        /// </summary>
        public static readonly string ItemNumberTemplate =
            "Item No: " + VisualElementUtility.FormatLabelLinkOpeningTag(PlaceholderLinkViewInCatalog) + "{0}</u></color></link>";

        public static readonly string YearReleasedTemplate =
            VisualElementUtility.FormatLabelLinkOpeningTag(PlaceholderLinkYearReleasedSearch) + "{0}</u></color></link>";

        public static readonly string SetCountTemplate =
            VisualElementUtility.FormatLabelLinkOpeningTag(PlaceholderLinkContentsSearchSets) + "{0}</u></color></link> Sets";

        public static readonly string PartCountTemplate =
            VisualElementUtility.FormatLabelLinkOpeningTag(PlaceholderLinkContentsSearchParts) + "{0}</u></color></link> Parts";

        public static readonly string MinifigureCountTemplate =
            VisualElementUtility.FormatLabelLinkOpeningTag(PlaceholderLinkContentsSearchMinifigures) + "{0}</u></color></link> Minifigures";

        /// <summary>
        /// With WeightInGrams 850, this produces "850g".
        /// </summary>
        public const string WeightTemplate = "{0}g";

        /// <summary>
        /// The format reads the x, y and z of DimensionsInCm in that order. For (26.2, 14.1, 6.1)
        /// the result is "26.2 x 14.1 x 6.1 cm".
        /// </summary>
        public const string ItemDimensionsTemplate = "{0} x {1} x {2} cm";

        public const string MissingPartsNoticeTemplate =
            "{0} parts are not available in Studio. You can replace them when importing this set.";

        /// <summary>
        /// This is the fixed height passed to the part list's sizing. It is used together with a
        /// column count of one.
        /// </summary>
        private const float k_PartListItemHeight = 92;

        private const string k_ImportAsPartsButtonTooltip = "Import this set as loose parts";
        private const string k_ImportAsPaletteButtonTooltip = "Import this set as a palette";
        /// <summary>
        /// This text replaces both import tooltips whenever EnableImport is false.
        /// </summary>
        private const string k_ImportDisabledTooltip = "This set cannot be imported because it contains no parts, or has not yet been inventoried.";

        /// <summary>
        /// This is the backing store for Data. It is only set through the Data setter, which also
        /// refreshes the view.
        /// </summary>
        private IHomeScreenLEGOSetDetailsTabViewComponent.InitializationData _data;

        /// <summary>
        /// The part-list item factory is kept after construction because the virtual list builds
        /// its rows lazily through CreatePartsListItem.
        /// </summary>
        private readonly LEGOSetPartListItemViewComponent.Factory _partListItemFactory;

        /// <summary>
        /// The tooltip manipulators are kept as fields so that UpdateView can swap their text when
        /// import is enabled or disabled.
        /// </summary>
        private StudioTooltipManipulator _importAsPartsButtonTooltipManipulator;
        private StudioTooltipManipulator _importAsPaletteButtonTooltipManipulator;

        /// <summary>
        /// The constructor's GetVisualElementReferences call fills the properties marked with
        /// VisualElementReference from rootElement. They are read only after that call.
        /// </summary>
        [field: VisualElementReference]
        public Label ModelNameLabel { get; private set; }

        [field: VisualElementReference]
        public Label ItemNumberLabel { get; private set; }

        [field: VisualElementReference]
        public Button ImportAsPartsButton { get; private set; }

        [field: VisualElementReference]
        public Button ImportAsPaletteButton { get; private set; }

        [field: VisualElementReference]
        public ScrollView LEGOSetDetailsTabScrollView { get; private set; }

        [field: VisualElementReference]
        public VisualElement MainModelImage { get; private set; }

        [field: VisualElementReference]
        public Button MainModelImageScrollRightButton { get; private set; }

        [field: VisualElementReference]
        public Button MainModelImageScrollLeftButton { get; private set; }

        [field: VisualElementReference]
        public ScrollView ImageScrollView { get; private set; }

        [field: VisualElementReference]
        public VisualElement ModelImageList { get; private set; }

        [field: VisualElementReference]
        public Button ModelImageListScrollRightButton { get; private set; }

        [field: VisualElementReference]
        public VisualElement ModelImageListScrollRightHideElement { get; private set; }

        [field: VisualElementReference]
        public Button ModelImageListScrollLeftButton { get; private set; }

        [field: VisualElementReference]
        public VisualElement ModelImageListScrollLeftHideElement { get; private set; }

        [field: VisualElementReference]
        public Label YearReleasedLabel { get; private set; }

        [field: VisualElementReference]
        public Label WeightLabel { get; private set; }

        [field: VisualElementReference]
        public Label ItemDimensionsLabel { get; private set; }

        [field: VisualElementReference]
        public Label PartCountLabel { get; private set; }

        /// <summary>
        /// contains ImageSlideViewComponents
        /// </summary>
        [field: VisualElementReference]
        public VisualElement InstructionList { get; private set; }

        /// <summary>
        /// contains LEGOSetPartListItems
        /// </summary>
        [field: VisualElementReference]
        public VisualElement PartsListRows { get; private set; }

        [field: VisualElementReference]
        public VisualElement MissingPartsNotice { get; private set; }

        [field: VisualElementReference]
        public Label MissingPartsNoticeLabel { get; private set; }

        /// <summary>
        /// These components are built in the constructor from the bound elements. The slideshow
        /// depends on MainModelImageView and SlideList, so those two are created first.
        /// </summary>
        public IDataViewComponent<ImageSlideData> MainModelImageView { get; }
        public ListViewComponent<ImageSlideData, ImageSlideViewComponent, ImageSlideViewComponent> SlideList { get; }
        public ScrollButtonsViewComponent ScrollButtons { get; }

        public ListViewComponent<ImageSlideData, IImageSlideViewComponent, ImageSlideViewComponent>
            InstructionLinkList { get; }

        IListViewComponent<ImageSlideData, IImageSlideViewComponent>
            IHomeScreenLEGOSetDetailsTabViewComponent.InstructionLinkList => InstructionLinkList;

        /// <summary>
        /// A virtualized list of part rows that scrolls inside the whole tab's scroll view rather
        /// than inside a scroll view of its own.
        /// </summary>
        public WrappingVirtualListViewComponent<
            ILEGOSetPartListItemViewComponent,
            LEGOSetPartListItemViewComponent>
            PartList { get; }

        IVirtualListViewComponent<ILEGOSetPartListItemViewComponent>
            IHomeScreenLEGOSetDetailsTabViewComponent.PartList => PartList;

        public SlideShowViewComponent<ImageSlideData, ImageSlideViewComponent> ModelImageSlideShow { get; }

        ISlideShowViewComponent<ImageSlideData> IHomeScreenLEGOSetDetailsTabViewComponent.ModelImageSlideShow =>
            ModelImageSlideShow;

        /// <summary>
        /// Setting Data replaces the whole state and redraws every data-driven element at once. No
        /// field-by-field update path exists.
        /// </summary>
        public IHomeScreenLEGOSetDetailsTabViewComponent.InitializationData Data
        {
            get { return _data; }
            set
            {
                _data = value;
                UpdateView();
            }
        }

        /// <summary>
        /// All seven events are raised with null-conditional invocation, so a click with no
        /// subscriber does nothing.
        /// </summary>
        public event Action ImportAsPartsButtonClicked;
        public event Action ImportAsPaletteButtonClicked;
        /// <summary>
        /// The five link events are raised only from the link lambdas in the constructor, never
        /// directly by the class.
        /// </summary>
        public event Action OpenInCatalogButtonClicked;
        public event Action ViewByYearButtonClicked;
        public event Action ViewContainedSetsButtonClicked;
        public event Action ViewContainedPartsButtonClicked;
        public event Action ViewContainedMinifiguresButtonClicked;

        public HomeScreenLEGOSetDetailsTabViewComponent(
            VisualElement rootElement,
            ImageSlideViewComponent.Factory imageSlideFactory,
            LEGOSetPartListItemViewComponent.Factory partListItemFactory,
            IScrollSettings scrollSettings,
            ITooltipHandler<TooltipViewData> tooltipHandler,
            ICursorHandler<CursorState> cursorHandler)
        {
            // This binding must run first, because every later step in the constructor reads the
            // bound element properties.
            this.GetVisualElementReferences(rootElement);

            // Instruction link slides are created by imageSlideFactory inside the InstructionList
            // container.
            InstructionLinkList = new ListViewComponent<ImageSlideData, IImageSlideViewComponent, ImageSlideViewComponent>(
                InstructionList,
                imageSlideFactory);
            
            _partListItemFactory = partListItemFactory;

            // One fixed column of rows, each k_PartListItemHeight tall, with a zero Vector2 passed
            // as the spacing argument.
            var sizing = new FixedColumnCountItemSizing(1, k_PartListItemHeight);
            PartList = new WrappingVirtualListViewComponent<ILEGOSetPartListItemViewComponent, LEGOSetPartListItemViewComponent>(
                LEGOSetDetailsTabScrollView,
                PartsListRows,
                sizing,
                Vector2.zero,
                CreatePartsListItem);
            
            MainModelImageView = new MainImageViewComponent(MainModelImage);
            SlideList =
                new ListViewComponent<ImageSlideData, ImageSlideViewComponent, ImageSlideViewComponent>(
                    ModelImageList,
                    imageSlideFactory);
            // The slideshow ties the large main image and its left and right buttons to the
            // thumbnail list in ImageScrollView. SlideList and the thumbnail strip share the same
            // ImageSlideViewComponent type.
            ModelImageSlideShow =
                new SlideShowViewComponent<ImageSlideData, ImageSlideViewComponent>(
                    MainModelImageView,
                    MainModelImage,
                    MainModelImageScrollLeftButton,
                    MainModelImageScrollRightButton,
                    ImageScrollView,
                    SlideList);
            // These buttons scroll the thumbnail strip. The hide elements are handed over together
            // with their matching left and right buttons.
            ScrollButtons = new ScrollButtonsViewComponent(
                ImageScrollView,
                ModelImageList,
                ModelImageListScrollLeftButton,
                ModelImageListScrollRightButton,
                ModelImageListScrollLeftHideElement,
                ModelImageListScrollRightHideElement);

            ImportAsPartsButton.clicked += HandleClickImportAsPartsButton;
            ImportAsPaletteButton.clicked += HandleClickImportAsPaletteButton;

            // The whole tab's wheel scroll step comes from the injected scroll settings.
            LEGOSetDetailsTabScrollView.mouseWheelScrollSize = scrollSettings.ScrollSpeed;
            VisualElementUtility.DisallowChildScrolling(LEGOSetDetailsTabScrollView);

            // Each lambda reads its event at click time rather than capturing a handler, so
            // subscriptions added after construction still take effect.
            var linkActions = new Dictionary<string, Action>()
            {
                {
                    PlaceholderLinkViewInCatalog,
                    () => OpenInCatalogButtonClicked?.Invoke()
                }, {
                    PlaceholderLinkYearReleasedSearch,
                    () => ViewByYearButtonClicked?.Invoke()
                }, {
                    PlaceholderLinkContentsSearchSets,
                    () => ViewContainedSetsButtonClicked?.Invoke()
                }, {
                    PlaceholderLinkContentsSearchParts,
                    () => ViewContainedPartsButtonClicked?.Invoke()
                }, {
                    PlaceholderLinkContentsSearchMinifigures,
                    () => ViewContainedMinifiguresButtonClicked?.Invoke()
                },
            };

            // A single handler is shared by all three linked labels. Any link id that appears in
            // their text must be a key in linkActions.
            var linkHandler = new PlaceholderLinkHandler(linkActions);

            // Each linked label gets a click manipulator to dispatch its links and a cursor
            // manipulator to show the link cursor.
            ItemNumberLabel.AddManipulator(new LinkClickManipulator(linkHandler));
            ItemNumberLabel.AddManipulator(new StudioCursorManipulator(cursorHandler, CursorState.Link));

            YearReleasedLabel.AddManipulator(new LinkClickManipulator(linkHandler));
            YearReleasedLabel.AddManipulator(new StudioCursorManipulator(cursorHandler, CursorState.Link));

            // PartCountLabel holds up to three links (sets, parts and minifigures), and all of
            // them resolve through the same handler.
            PartCountLabel.AddManipulator(new LinkClickManipulator(linkHandler));
            PartCountLabel.AddManipulator(new StudioCursorManipulator(cursorHandler, CursorState.Link));

            // These start with the enabled-state text. UpdateView overwrites it on every Data
            // assignment.
            _importAsPartsButtonTooltipManipulator = new StudioTooltipManipulator(tooltipHandler, k_ImportAsPartsButtonTooltip);
            _importAsPaletteButtonTooltipManipulator = new StudioTooltipManipulator(tooltipHandler, k_ImportAsPaletteButtonTooltip);

            ImportAsPartsButton.AddManipulator(_importAsPartsButtonTooltipManipulator);
            ImportAsPaletteButton.AddManipulator(_importAsPaletteButtonTooltipManipulator);
        }

        /// <summary>
        /// The import button handlers only forward the click to the public events.
        /// </summary>
        private void HandleClickImportAsPartsButton()
        {
            ImportAsPartsButtonClicked?.Invoke();
        }

        private void HandleClickImportAsPaletteButton()
        {
            ImportAsPaletteButtonClicked?.Invoke();
        }

        /// <summary>
        /// The virtual list calls this whenever it needs a new row component. The factory gets the
        /// default value of its parameter, and row content is not supplied here.
        /// </summary>
        private LEGOSetPartListItemViewComponent CreatePartsListItem()
        {
            return _partListItemFactory.Create(default);
        }

        /// <summary>
        /// This reads Data and _data, which hold the same object, and writes every data-driven
        /// element. It assumes the constructor has already bound all the labels and created the
        /// tooltip manipulators.
        /// </summary>
        private void UpdateView()
        {
            ModelNameLabel.text = Data.Name;
            ItemNumberLabel.text = string.Format(ItemNumberTemplate, Data.SetNumber);
            YearReleasedLabel.text = string.Format(YearReleasedTemplate, Data.YearReleased);

            // Weight and dimensions are plain text. They carry no links and have no click
            // manipulators.
            WeightLabel.text = string.Format(WeightTemplate, Data.WeightInGrams);
            ItemDimensionsLabel.text = string.Format(
                ItemDimensionsTemplate,
                Data.DimensionsInCm.x,
                Data.DimensionsInCm.y,
                Data.DimensionsInCm.z);

            // The notice is hidden with DisplayStyle.None when the count is zero or below, and its
            // label text is then left as it was. With a count of 3 it reads "3 parts are not
            // available in Studio. You can replace them when importing this set."
            var showMissingNotice = _data.LotCountNotInStudio > 0;
            MissingPartsNotice.style.display = showMissingNotice ? DisplayStyle.Flex : DisplayStyle.None;
            if (showMissingNotice)
            {
                MissingPartsNoticeLabel.text = string.Format(MissingPartsNoticeTemplate, _data.LotCountNotInStudio);
            }

            // Only nonzero counts become lines. For SetCount 0, PartCount 250 and MinifigureCount
            // 4, the result is the parts line followed by the minifigures line. When all three
            // counts are zero, the label ends up empty.
            var partCountLabelBuilder = new StringBuilder();
            if (_data.SetCount > 0)
            {
                partCountLabelBuilder.AppendLine(string.Format(SetCountTemplate, _data.SetCount));
            }
            if (_data.PartCount > 0)
            {
                partCountLabelBuilder.AppendLine(string.Format(PartCountTemplate, _data.PartCount));
            }
            if (_data.MinifigureCount > 0)
            {
                partCountLabelBuilder.AppendLine(string.Format(MinifigureCountTemplate, _data.MinifigureCount));
            }
            
            // Trim removes the newline that AppendLine leaves after the last line.
            PartCountLabel.text = partCountLabelBuilder.ToString().Trim();

            // The same flag enables or disables both import buttons together.
            ImportAsPaletteButton.SetEnabled(_data.EnableImport);
            ImportAsPartsButton.SetEnabled(_data.EnableImport);

            // When import is disabled, both buttons show the shared explanation instead of their
            // action hint.
            _importAsPartsButtonTooltipManipulator.TooltipText = _data.EnableImport
                ? k_ImportAsPartsButtonTooltip
                : k_ImportDisabledTooltip;
            _importAsPaletteButtonTooltipManipulator.TooltipText = _data.EnableImport
                ? k_ImportAsPaletteButtonTooltip
                : k_ImportDisabledTooltip;
        }

        /// <summary>
        /// A Zenject placeholder factory. Create takes the root VisualElement, and the container
        /// supplies the other constructor arguments.
        /// </summary>
        public class Factory : PlaceholderFactory<VisualElement, HomeScreenLEGOSetDetailsTabViewComponent>
        {
        }
    }
}
