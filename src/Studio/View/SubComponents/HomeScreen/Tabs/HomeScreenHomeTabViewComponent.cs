/*
 * Builds the home tab of the home screen on top of a UI Toolkit element tree handed in through a
 * Zenject factory. The constructor finds each named section under the root and wraps each
 * section's content list in a list component that creates items from an injected factory. It also
 * gives each of the five sections its own left and right scroll buttons and connects three "more"
 * buttons to public events. The Show* properties show or hide whole sections through their display
 * style, and IsLoggedIn and ShowLEGOSetItems both refresh the LEGO set header tooltip. The
 * constructor needs every named element to exist, because the results of most queries are used
 * right away.
 */
using System;
using Studio.UI;
using Studio.UI.Components;
using Studio.UI.Handler;
using Studio.UI.Utility;
using Studio.View.Data;
using Studio.View.Manipulators;
using Studio.View.SubComponents.HomeScreen.Items;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Studio.View.SubComponents.HomeScreen.Tabs
{
    public class HomeScreenHomeTabViewComponent : IHomeScreenHomeTabViewComponent
    {
        /// <summary>
        /// Zenject passes the VisualElement given to Create as the root, and the container supplies
        /// the other constructor parameters.
        /// </summary>
        public class Factory : PlaceholderFactory<VisualElement, HomeScreenHomeTabViewComponent>
        {
        }
        
        /// <summary>
        /// Section root names are found with Q anywhere below the tab root, and the first element
        /// with a matching name is used.
        /// </summary>
        private const string k_TutorialBannerRootName = "HomeScreen_TutorialSection";
        private const string k_RecentFileRootName = "HomeScreen_RecentSection";
        private const string k_LikeRootName = "HomeScreen_LikesSection";
        private const string k_StaffPickRootName = "HomeScreen_StaffPicksSection";
        private const string k_FeaturedRootName = "HomeScreen_FeaturedSection";
        private const string k_LEGOSetRootName = "HomeScreen_LEGOSetSection";
        /// <summary>
        /// This name is searched only inside the LEGO set section, so a "Header" element in any
        /// other section is never picked up.
        /// </summary>
        private const string k_LEGOSet_HeaderRootName = "Header";
        
        private const string k_HomeTabScrollViewName = "HomeTabScrollView";
        /// <summary>
        /// Each section's ContentList is looked up twice, once for its list component and once for
        /// its scroll buttons, so both work on the same element.
        /// </summary>
        private const string k_ContentListName = "ContentList";

        /// <summary>
        /// Button and hide-element names repeat in every section, and queries scoped to each
        /// section root keep the pairs apart.
        /// </summary>
        private const string k_ScrollRightButtonName = "ScrollRightButton";
        private const string k_ScrollRightHideElementName = "ScrollRight";
        private const string k_ScrollLeftButtonName = "ScrollLeftButton";
        private const string k_ScrollLeftHideElementName = "ScrollLeft";

        /// <summary>
        /// The inner horizontal ScrollView of each section, separate from the outer
        /// HomeTabScrollView that scrolls the whole tab.
        /// </summary>
        private const string k_InnerScrollViewName = "ScrollView";
        private const string k_MoreButtonName = "MoreButton";

        /// <summary>
        /// The string holds rich-text size and superscript tags around the registered mark.
        /// UpdateBuildLEGOSetHeaderTooltip picks this one when the user is logged out.
        /// </summary>
        public const string k_BuildLEGOSetHeaderTooltip = "Displayed LEGO<size=150%><sup>®</sup></size> sets are based on popular sets.";

        public const string k_BuildLEGOSetHeaderTooltip_LoggedIn =
            "Displayed LEGO<size=150%><sup>®</sup></size> sets are based on popular sets, My Collection, and My Wanted List.";

        // Backing fields:
        private bool _showLikedItems;
        private bool _showStaffPicks;
        private bool _showFeaturedItems;
        private bool _showLEGOSetItems;
        private bool _isLoggedIn;

        public VisualElement RootElement { get; }

        public Button MoreStaffPicksButton { get; }

        public Button MoreLikedItemsButton { get; }

        public Button MoreLEGOSetsButton { get; }

        public ScrollView HomeTabScrollView { get; }

        public VisualElement LikedItemsRootElement { get; }

        public VisualElement StaffPicksRootElement { get; }

        public VisualElement FeaturedItemsRootElement { get; }

        public VisualElement LEGOSetItemsRootElement { get; }
        
        public VisualElement LEGOSetHeaderRootElement { get; }
        
        public ITutorialBannerViewComponent TutorialBannerViewComponent { get; }

        /// <summary>
        /// Explicit interface members return the concrete list components typed as
        /// IListViewComponent, so callers that use the interface can't reach the concrete item
        /// type.
        /// </summary>
        IListViewComponent<IGalleryItemViewComponent.InitializationData, IGalleryItemViewComponent>
            IHomeScreenHomeTabViewComponent.StaffPickItems => StaffPickItems;

        IListViewComponent<IRecentFileItemViewComponent.InitializationData, IRecentFileItemViewComponent>
            IHomeScreenHomeTabViewComponent.RecentFileItems => RecentFileItems;

        IListViewComponent<IGalleryItemViewComponent.InitializationData, IGalleryItemViewComponent>
            IHomeScreenHomeTabViewComponent.LikedItems => LikedItems;

        IListViewComponent<IFeaturedItemViewComponent.InitializationData, IFeaturedItemViewComponent>
            IHomeScreenHomeTabViewComponent.FeaturedItems => FeaturedItems;
        
        IListViewComponent<ILEGOSetItemViewComponent.InitializationData, ILEGOSetItemViewComponent> IHomeScreenHomeTabViewComponent.LEGOSetItems => LEGOSetItems;

        /// <summary>
        /// Reads and writes only the vertical offset of the outer scroll view. Setting 250 gives an
        /// offset of (0, 250), which also puts any horizontal offset back to 0.
        /// </summary>
        public float ScrollPosition
        {
            get => HomeTabScrollView.scrollOffset.y;
            set => HomeTabScrollView.scrollOffset = new Vector2(0, value);
        }

        /// <summary>
        /// The field is stored first and then display is set. Flex shows the section and None takes
        /// it out of layout entirely.
        /// </summary>
        public bool ShowLikedItems
        {
            get => _showLikedItems;
            set
            {
                _showLikedItems = value;
                LikedItemsRootElement.style.display = _showLikedItems ? DisplayStyle.Flex : DisplayStyle.None;
            }
        }

        public bool ShowStaffPicks
        {
            get => _showStaffPicks;
            set
            {
                _showStaffPicks = value;
                StaffPicksRootElement.style.display = _showStaffPicks ? DisplayStyle.Flex : DisplayStyle.None;
            }
        }

        public bool ShowFeaturedItems
        {
            get => _showFeaturedItems;
            set
            {
                _showFeaturedItems = value;
                FeaturedItemsRootElement.style.display = _showFeaturedItems ? DisplayStyle.Flex : DisplayStyle.None;
            }
        }

        /// <summary>
        /// The tooltip is refreshed here too, but its text depends only on _isLoggedIn, so toggling
        /// visibility alone never changes which string is shown.
        /// </summary>
        public bool ShowLEGOSetItems
        {
            get => _showLEGOSetItems;
            set
            {
                _showLEGOSetItems = value;

                UpdateBuildLEGOSetHeaderTooltip();
                
                LEGOSetItemsRootElement.style.display = _showLEGOSetItems ? DisplayStyle.Flex : DisplayStyle.None;
            }
        }

        /// <summary>
        /// Changes only the LEGO set header tooltip and no section's visibility. Setting true
        /// selects the string that mentions My Collection and My Wanted List.
        /// </summary>
        public bool IsLoggedIn
        {
            get => _isLoggedIn;
            set
            {
                _isLoggedIn = value;

                UpdateBuildLEGOSetHeaderTooltip();
            }
        }

        /// <summary>
        /// The handlers raise these with a null check, so a click with no subscriber does nothing.
        /// </summary>
        public event Action ViewMoreStaffPicksButtonPressed;

        public event Action ViewMoreLikedItemsButtonPressed;
  
        public event Action ViewMoreLEGOSetsButtonPressed;

        /// <summary>
        /// Staff picks and likes are both built from the same gallery item factory and the same
        /// item types.
        /// </summary>
        public ListViewComponent<IGalleryItemViewComponent.InitializationData, IGalleryItemViewComponent, GalleryItemViewComponent> StaffPickItems { get; }

        public ListViewComponent<IRecentFileItemViewComponent.InitializationData, IRecentFileItemViewComponent, RecentFileItemViewComponent> RecentFileItems { get; }

        public ListViewComponent<IGalleryItemViewComponent.InitializationData, IGalleryItemViewComponent, GalleryItemViewComponent> LikedItems { get; }

        public ListViewComponent<IFeaturedItemViewComponent.InitializationData, IFeaturedItemViewComponent, FeaturedItemViewComponent> FeaturedItems { get; }

        public ListViewComponent<ILEGOSetItemViewComponent.InitializationData, ILEGOSetItemViewComponent, LEGOSetItemViewComponent> LEGOSetItems { get; }

        public ScrollButtonsViewComponent RecentFilesScrollButtons { get; }

        public ScrollButtonsViewComponent LikesScrollButtons { get; }

        public ScrollButtonsViewComponent FeaturedScrollButtons { get; }

        public ScrollButtonsViewComponent LEGOSetScrollButtons { get; }

        public ScrollButtonsViewComponent StaffPicksScrollButtons { get; }

        /// <summary>
        /// Sections are located first because the headers, lists, scroll buttons and More buttons
        /// are all queried inside them. A missing section root fails as soon as it is used.
        /// </summary>
        public HomeScreenHomeTabViewComponent(VisualElement rootElement,
            GalleryItemViewComponent.Factory galleryItemFactory,
            RecentFileItemViewComponent.Factory recentItemFactory,
            FeaturedItemViewComponent.Factory featuredItemFactory,
            LEGOSetItemViewComponent.Factory legoSetItemFactory,
            IScrollSettings scrollSettings,
            ITooltipHandler<TooltipViewData> tooltipHandler,
            ICursorHandler<CursorState> cursorHandler
        )
        {
            RootElement = rootElement;

            StaffPicksRootElement = rootElement.Q<VisualElement>(k_StaffPickRootName);
            LikedItemsRootElement = rootElement.Q<VisualElement>(k_LikeRootName);
            // Recent files has no public root property, visibility toggle or More button, so its
            // root stays local to the constructor.
            var recentFilesRootElement = rootElement.Q<VisualElement>(k_RecentFileRootName);
            FeaturedItemsRootElement = rootElement.Q<VisualElement>(k_FeaturedRootName);
            LEGOSetItemsRootElement = rootElement.Q<VisualElement>(k_LEGOSetRootName);
            
            LEGOSetHeaderRootElement = LEGOSetItemsRootElement.Q<VisualElement>(k_LEGOSet_HeaderRootName);
            // The manipulator gets no text and TooltipKey.None. The constructor never calls
            // UpdateBuildLEGOSetHeaderTooltip, so the element's tooltip stays unset until
            // IsLoggedIn or ShowLEGOSetItems is first assigned.
            LEGOSetHeaderRootElement.AddManipulator(new StudioTooltipManipulator(tooltipHandler, null, TooltipKey.None, 0.5f, false));

            // Each list component fills the ContentList of its own section, and recent files uses
            // the recent-item factory while staff picks and likes share the gallery factory.
            StaffPickItems =
                CreateListViewComponent<IGalleryItemViewComponent.InitializationData,
                    IGalleryItemViewComponent, GalleryItemViewComponent>(
                    StaffPicksRootElement,
                    galleryItemFactory
                );

            RecentFileItems =
                CreateListViewComponent<IRecentFileItemViewComponent.InitializationData,
                    IRecentFileItemViewComponent, RecentFileItemViewComponent>(
                    recentFilesRootElement,
                    recentItemFactory
                );

            LikedItems =
                CreateListViewComponent<IGalleryItemViewComponent.InitializationData,
                    IGalleryItemViewComponent, GalleryItemViewComponent>(
                    LikedItemsRootElement,
                    galleryItemFactory
                );

            FeaturedItems =
                CreateListViewComponent<IFeaturedItemViewComponent.InitializationData,
                    IFeaturedItemViewComponent, FeaturedItemViewComponent>(
                    FeaturedItemsRootElement,
                    featuredItemFactory
                );

            LEGOSetItems =
                CreateListViewComponent<ILEGOSetItemViewComponent.InitializationData,
                    ILEGOSetItemViewComponent, LEGOSetItemViewComponent>(
                    LEGOSetItemsRootElement,
                    legoSetItemFactory
                );

            // One scroll-button component per section, built with the same fixed step and scroll
            // type for all five.
            RecentFilesScrollButtons = CreateScrollButtonsViewComponent(recentFilesRootElement);
            LikesScrollButtons = CreateScrollButtonsViewComponent(LikedItemsRootElement);
            FeaturedScrollButtons = CreateScrollButtonsViewComponent(FeaturedItemsRootElement);
            LEGOSetScrollButtons = CreateScrollButtonsViewComponent(LEGOSetItemsRootElement);
            StaffPicksScrollButtons = CreateScrollButtonsViewComponent(StaffPicksRootElement);


            VisualElement tutorialBannerRootElement = rootElement.Q<VisualElement>(k_TutorialBannerRootName);
            // The global-qualified name picks this concrete banner type from outside the Studio
            // namespaces, and it is exposed only through its interface.
            TutorialBannerViewComponent = new global::Script.UI_Script.Toolkit.Views.HomeScreen.TutorialBannerViewComponent(tutorialBannerRootElement);

            HomeTabScrollView = rootElement.Q<ScrollView>(k_HomeTabScrollViewName);
            VisualElementUtility.DisallowChildScrolling(HomeTabScrollView);
            // The wheel step of the outer scroll view comes from the injected scroll settings.
            HomeTabScrollView.mouseWheelScrollSize = scrollSettings.ScrollSpeed;
            
            // Each section has its own MoreButton. The handler forwards the click to the matching
            // event, and the cursor manipulator switches the pointer to the Link state.
            MoreStaffPicksButton = StaffPicksRootElement.Q<Button>(k_MoreButtonName);
            MoreStaffPicksButton.clicked += HandleMoreStaffPicksButtonClicked;
            MoreStaffPicksButton.AddManipulator(new StudioCursorManipulator(cursorHandler, CursorState.Link, false));

            MoreLikedItemsButton = LikedItemsRootElement.Q<Button>(k_MoreButtonName);
            MoreLikedItemsButton.clicked += HandleMoreLikedItemsButtonClicked;
            MoreLikedItemsButton.AddManipulator(new StudioCursorManipulator(cursorHandler, CursorState.Link, false));

            MoreLEGOSetsButton = LEGOSetItemsRootElement.Q<Button>(k_MoreButtonName);
            MoreLEGOSetsButton.clicked += HandleMoreLEGOSetsButtonClicked;
            MoreLEGOSetsButton.AddManipulator(new StudioCursorManipulator(cursorHandler, CursorState.Link, false));
        }

        /// <summary>
        /// Finds the section's ContentList and wraps it in a list component with the given factory.
        /// The constraints require equatable item data and a concrete item class that implements
        /// the abstract interface, the toolkit view and the data view for that data.
        /// </summary>
        private static ListViewComponent<TItemData, TItemAbstract, TItemConcrete> CreateListViewComponent<TItemData, TItemAbstract, TItemConcrete>(
            VisualElement rootElement,
            IFactory<TItemData, TItemConcrete> itemFactory)
            where TItemData : IEquatable<TItemData>
            where TItemConcrete : class, TItemAbstract, IToolkitViewComponent, IDataViewComponent<TItemData>

        {
            // A section without a ContentList passes null here, and this method adds no check of
            // its own.
            var contentListRootElement = rootElement.Q<VisualElement>(k_ContentListName);
        
            var listViewComponent =
                new ListViewComponent<TItemData, TItemAbstract, TItemConcrete>(
                    contentListRootElement,
                    itemFactory
                );

            return listViewComponent;
        }

        /// <summary>
        /// Gathers the inner ScrollView, both buttons, both hide elements and the ContentList of
        /// one section, then passes them on with a step of 0.1 and Proportional scrolling.
        /// </summary>
        private static ScrollButtonsViewComponent CreateScrollButtonsViewComponent(VisualElement rootElement)
        {
            var innerScrollView = rootElement.Q<ScrollView>(k_InnerScrollViewName);

            // Scroll left:
            var scrollLeftButton = rootElement.Q<Button>(k_ScrollLeftButtonName);
            var scrollLeftHideElement = rootElement.Q<VisualElement>(k_ScrollLeftHideElementName);

            // Scroll right:
            var scrollRightButton = rootElement.Q<Button>(k_ScrollRightButtonName);
            var scrollRightHideElement = rootElement.Q<VisualElement>(k_ScrollRightHideElementName);

            // This is the same ContentList the section's list component fills, so the scroll
            // buttons see the items that list adds.
            var contentListRootElement = rootElement.Q<VisualElement>(k_ContentListName);

            var scrollButtonsViewComponent = new ScrollButtonsViewComponent(
                innerScrollView,
                contentListRootElement,
                scrollLeftButton,
                scrollRightButton,
                scrollLeftHideElement,
                scrollRightHideElement,
                0.1f,
                ScrollButtonsViewComponent.ScrollType.Proportional
            );

            return scrollButtonsViewComponent;
        }
        
        /// <summary>
        /// The three click handlers only forward to their events, so a subscriber that joins after
        /// construction still receives clicks.
        /// </summary>
        private void HandleMoreStaffPicksButtonClicked()
        {
            ViewMoreStaffPicksButtonPressed?.Invoke();
        }

        private void HandleMoreLikedItemsButtonClicked()
        {
            ViewMoreLikedItemsButtonPressed?.Invoke();
        }

        private void HandleMoreLEGOSetsButtonClicked()
        {
            ViewMoreLEGOSetsButtonPressed?.Invoke();
        }

        /// <summary>
        /// Chooses the string only from _isLoggedIn and writes it to the header element's tooltip
        /// property, replacing any earlier value.
        /// </summary>
        private void UpdateBuildLEGOSetHeaderTooltip()
        {
            LEGOSetHeaderRootElement.tooltip = _isLoggedIn ? k_BuildLEGOSetHeaderTooltip_LoggedIn : k_BuildLEGOSetHeaderTooltip;
        }
    }
}
