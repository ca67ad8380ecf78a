/*
 * Binds a UI Toolkit subtree for a gallery tab and keeps it in sync with observable filter, sort
 * and search state. The constructor looks up controls by name, fills the attribute-marked
 * properties, creates the observables and wires both directions. User input writes the observables
 * (search field to SearchText, radio clicks and activity menu items to
 * SelectedCategoryNameFilter), and the observables' change handlers push text back into the
 * controls, so callers can also set filters in code. TotalModelCount and IsLoadingModels drive the
 * result texts and the load-more/spinner area. Assigning MainCategories rebuilds the radio buttons
 * and then re-places the activity dropdown.
 */
using System.Collections.Generic;
using Studio.Common.Observables;
using Studio.UI.Controls;
using Studio.UI.Dropdown;
using Studio.UI.Components;
using Studio.UI.Utility;
using Studio.View.Dialogs;
using Studio.View.SubComponents.HomeScreen.Items;
using Cysharp.Threading.Tasks;
using Studio.UI;
using Studio.View.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Studio.View.SubComponents.HomeScreen.Tabs
{
    public class HomeScreenGalleryTabViewComponent : IHomeScreenGalleryTabViewComponent
    {
        /// <summary>
        /// USS class toggled on the activity dropdown while the selected category is not one of the
        /// radio buttons.
        /// </summary>
        public const string ClassNameCategoryDropdownButtonActive = "gallery-category-button--active";
        public const string CategoryFilterActivitiesDisplayName = "Activities";
        public const string VisibilityFilterHeader = "SHOW";
        public const string SortTypeHeader = "SORT BY";
        public const string SortOrderHeader = "ORDER";
        public const string PublishedFilterHeader = "TIMEFRAME";
        /// <summary>
        /// N0 adds group separators and no decimals, e.g. a count of 1234 renders as "1,234
        /// creations" under an English culture.
        /// </summary>
        public const string TextTemplateResultCountHasResults = "<b>{0:N0} creations</b>";
        public const string TextTemplateResultCountNoResultsNoSearch = "0 results";
        public const string TextTemplateResultCountNoResultsWithSearch = "0 search results for \"<b>{0}</b>\"";
        public const string TextTemplateResultCountInProgress = "Fetching creations...";
        public const string TextResultDescriptionNoResultsSuffix = "Try adjusting your search or filters to find what you're looking for.";
        public const string TextTemplateResultDescriptionNoResultsNoSearch = "No results for given filters. " + TextResultDescriptionNoResultsSuffix;
        public const string TextTemplateResultDescriptionNoResultsWithSearch = "No results for \"<b>{0}</b>\". " + TextResultDescriptionNoResultsSuffix;
        /// <summary>
        /// Passed to the virtual list as its last constructor argument.
        /// </summary>
        public const int  GalleryListTrailingSize = 80;
        private const string k_ClassNameCategoryRadioButton = "gallery-category-button";
        private const string k_VisibilityFilterDropdownName = "VisibilityDropdown";
        private const string k_PublishedFilterDropdownName = "DateDropdown";
        private const string k_GalleryScrollViewName = "GalleryScrollView";
        private const string k_ModelCountLabelName = "ModelCountLabel";
        private const string k_ResultDescriptionLabelName = "ResultDescriptionLabel";
        private const string k_ClearSearchButtonName = "ClearSearchButton";
        private const string k_ResetFiltersButtonName = "ResetFiltersButton";
        private const string k_SearchFieldName = "SearchField";
        private const string k_NoResultsDisplayName = "NoResultsDisplay";

        /// <summary>
        /// Keyed by category display name; rebuilt whenever MainCategories is assigned.
        /// </summary>
        private readonly Dictionary<string, RadioButton> _categoryRadioButtons =
            new Dictionary<string, RadioButton>();

        private GalleryItemViewComponent.Factory _galleryItemFactory;
        
        /// <summary>
        /// Null means the count is not known yet, which UpdateResultText shows as the in-progress
        /// text.
        /// </summary>
        private int? _totalModelCount;
        private bool _isLoadingModels;
        private bool _showVisibilityFilter;
        private string[] _galleryActivities;
        private string[] _mainGalleryCategoryFilters;
        /// <summary>
        /// Captured from the activity button before any handler overwrites its text, and restored
        /// whenever a radio category is selected.
        /// </summary>
        public readonly string DropdownButtonInitialText;

        public VisualElement RootElement { get; }
        [VisualElementReference]
        public GroupBox CategoryGroupBox { get; private set; }
        [VisualElementReference]
        public DropdownMenuButton ActivityDropdownButton { get; private set; }
        public DropdownMenuButton VisibilityFilterDropdown { get; }
        [VisualElementReference]
        public DropdownMenuButton SortDropdown { get; private set; }
        public DropdownMenuButton PublishedFilterDropdown { get; }
        public Label ModelCountLabel { get; }
        public Label ResultDescriptionLabel { get; }
        public Button ClearSearchButton { get; }
        public Button ResetFiltersButton { get; }
        public VisualElement NoResultsDisplay { get; }
        public TextField SearchField { get; }

        [VisualElementReference]
        public VisualElement LoadMoreResultsElement { get; private set; }
        [VisualElementReference]
        public Button LoadMoreResultsButton { get; private set; }
        [VisualElementReference]
        public LoadingSpinner ResultsLoadingSpinner { get; private set; }
        
        public IReadOnlyDictionary<string, RadioButton> CategoryRadioButtons => _categoryRadioButtons;
        public IObservableValue<string> SelectedCategoryNameFilter { get; }
        public IObservableEnumSelection SelectedVisibilityFilter { get; }
        public IObservableEnumSelection SelectedSortType { get; }
        public IObservableEnumSelection SelectedSortOrder { get; }
        public IObservableEnumSelection SelectedPublishedFilter { get; }
        public IObservableValue<string> SearchText { get; }
        public event System.Action ResetFiltersRequested;
        public event System.Action LoadMoreModelsRequested;
        public WrappingVirtualListViewComponent<IGalleryItemViewComponent, GalleryItemViewComponent> GalleryItems { get; }
        IVirtualListViewComponent<IGalleryItemViewComponent> IHomeScreenGalleryTabViewComponent.GalleryItems
            => GalleryItems;
        /// <summary>
        /// Setting the same value, including null again, returns early so the texts are not
        /// rebuilt.
        /// </summary>
        public int? TotalModelCount
        {
            get => _totalModelCount;
            set
            {
                if (_totalModelCount == value)
                {
                    return;
                }

                _totalModelCount = value;
                UpdateResultText();
                UpdateLoadingState();
            }
        }

        /// <summary>
        /// Unlike TotalModelCount, this has no equality check, so every assignment refreshes the
        /// load-more area.
        /// </summary>
        public bool IsLoadingModels
        {
            get => _isLoadingModels;
            set
            {
                _isLoadingModels = value;
                UpdateLoadingState();
            }
        }
        
        public bool ShowVisibilityFilter
        {
            get => _showVisibilityFilter;
            set
            {
                _showVisibilityFilter = value;
                VisibilityFilterDropdown.style.display = value ? DisplayStyle.Flex : DisplayStyle.None;
            }
        }

        /// <summary>
        /// The array is kept by reference; changing its elements later does not refresh the
        /// dropdown until the property is assigned again.
        /// </summary>
        public string[] GalleryActivities
        {
            get => _galleryActivities;
            set
            {
                _galleryActivities = value;
                UpdateActivityDropdown();
            }
        }

        /// <summary>
        /// Must not be null: RebuildMainCategories iterates it directly.
        /// </summary>
        public string[] MainCategories
        {
            get => _mainGalleryCategoryFilters;
            set
            {
                _mainGalleryCategoryFilters = value;
                RebuildMainCategories();
            }
        }

        public HomeScreenGalleryTabViewComponent(
            VisualElement rootElement,
            GalleryItemViewComponent.Factory galleryItemFactory,
            IScrollSettings scrollSettings)
        {
            RootElement = rootElement;
            VisibilityFilterDropdown = rootElement.Q<DropdownMenuButton>(k_VisibilityFilterDropdownName);
            PublishedFilterDropdown = rootElement.Q<DropdownMenuButton>(k_PublishedFilterDropdownName);
            ModelCountLabel = rootElement.Q<Label>(k_ModelCountLabelName);
            ResultDescriptionLabel = rootElement.Q<Label>(k_ResultDescriptionLabelName);
            ClearSearchButton = rootElement.Q<Button>(k_ClearSearchButtonName);
            ResetFiltersButton = rootElement.Q<Button>(k_ResetFiltersButtonName);
            NoResultsDisplay = rootElement.Q<VisualElement>(k_NoResultsDisplayName);
            SearchField = rootElement.Q<TextField>(k_SearchFieldName);

            ScrollView galleryScrollView = rootElement.Q<ScrollView>(k_GalleryScrollViewName);
            
            // Must run before the next lines, because SortDropdown, ActivityDropdownButton,
            // LoadMoreResultsButton, LoadMoreResultsElement, ResultsLoadingSpinner and
            // CategoryGroupBox are only set through this call.
            VisualElementUtility.GetVisualElementReferences(this, rootElement);
            
            SelectedCategoryNameFilter = new ObservableValue<string>(string.Empty);
            SelectedVisibilityFilter = new ObservableEnumSelection();
            SelectedSortType = new ObservableEnumSelection();
            SelectedSortOrder = new ObservableEnumSelection();
            SelectedPublishedFilter = new ObservableEnumSelection();
            SearchText = new ObservableValue<string>(string.Empty);
            // Dropdown captions stay blank until the matching observable reports a value through
            // its StringValueChanged handler.
            VisibilityFilterDropdown.Text = string.Empty;
            SortDropdown.Text = string.Empty;
            PublishedFilterDropdown.Text = string.Empty;
            DropdownButtonInitialText = ActivityDropdownButton.Text;
            
            ActivityDropdownButton.CreateMenuCallback = CreateActivityDropdownMenu;
            VisibilityFilterDropdown.CreateMenuCallback = CreateVisibilityFilterMenuCallback;
            SortDropdown.CreateMenuCallback = CreateSortMenuCallback;
            PublishedFilterDropdown.CreateMenuCallback = CreatePublishedFilterMenuCallback;

            // With isDelayed set, UI Toolkit sends the ChangeEvent only on Enter or focus loss, so
            // SearchText changes once per committed query rather than per keystroke.
            SearchField.isDelayed = true;
            SearchField.RegisterCallback<ChangeEvent<string>>(HandleSearchFieldValueChanged);
            ClearSearchButton.clicked += HandleClickClearSearchButton;
            ResetFiltersButton.clicked += HandleClickResetFiltersButton;
            LoadMoreResultsButton.clicked += HandleClickLoadMoreResultsButton;

            SelectedCategoryNameFilter.ValueChanged += HandleSelectedCategoryFilterValueChanged;
            SelectedVisibilityFilter.StringValueChanged += HandleSelectedVisibilityFilterValueChanged;
            SelectedSortType.StringValueChanged += HandleSelectedSortTypeValueChanged;
            SelectedPublishedFilter.StringValueChanged += HandleSelectedPublishedFilterValueChanged;
            SearchText.ValueChanged += HandleSearchTextValueChanged;

            _galleryItemFactory = galleryItemFactory;
            
            // Items are created lazily through CreateListViewItem, sized and spaced by
            // HomeScreenView's shared settings.
            GalleryItems = new WrappingVirtualListViewComponent<IGalleryItemViewComponent, GalleryItemViewComponent>(
                galleryScrollView,
                galleryScrollView.contentContainer,
                HomeScreenView.GalleryItemSizing,
                HomeScreenView.GalleryItemSpacingVector,
                CreateListViewItem,
                GalleryListTrailingSize
            );
            GalleryItems.ScrollView.MouseWheelScrollSize = scrollSettings.ScrollSpeed;
            
            // Removes whatever the group box held; radio buttons and the activity dropdown are
            // added back only when MainCategories and GalleryActivities are assigned.
            CategoryGroupBox.Clear();
            
            // One-shot hook: the handler unregisters itself, so the width fix runs only at the
            // first layout.
            rootElement.RegisterCallback<GeometryChangedEvent>(HandleRootElementGeometryChanged);
            // With TotalModelCount still null, this shows the in-progress text and the load-more
            // area with its button.
            UpdateResultText();
            UpdateLoadingState();
        }

        private void HandleClickLoadMoreResultsButton()
        {
            LoadMoreModelsRequested?.Invoke();
        }
        
        /// <summary>
        /// Unregistering first keeps later resizes from re-running the width fix.
        /// </summary>
        private void HandleRootElementGeometryChanged(GeometryChangedEvent _)
        {
            RootElement.UnregisterCallback<GeometryChangedEvent>(HandleRootElementGeometryChanged);
            FixRadioButtonSize().Forget();
        }

        /// <summary>
        /// Renders each label bold, waits one frame so layout measures the bold width, pins that
        /// width and then resets the weight, so the label keeps its bold width afterwards. Only the
        /// radio buttons present at that moment are handled.
        /// </summary>
        private async UniTask FixRadioButtonSize()
        {
            foreach (KeyValuePair<string,RadioButton> pair in _categoryRadioButtons)
            {
                pair.Value.Q<Label>().style.unityFontStyleAndWeight = FontStyle.Bold;
            }
            await UniTask.Yield();
            foreach (KeyValuePair<string,RadioButton> pair in _categoryRadioButtons)
            {
                Label label = pair.Value.Q<Label>();
                label.style.width = label.layout.width;
                label.style.unityFontStyleAndWeight = StyleKeyword.Null;
            }
        }
        
        /// <summary>
        /// Example: null gives "Fetching creations..." with the grid visible; 0 with SearchText
        /// "cat" shows the no-results panel, hides the grid and shows the clear button.
        /// ResultDescriptionLabel and ClearSearchButton are only updated in the zero case, and the
        /// search text is read when the count is set, not when the search changes.
        /// </summary>
        private void UpdateResultText()
        {
            // A null count compares unequal to 0, so the grid stays visible while loading.
            NoResultsDisplay.style.display = TotalModelCount == 0 ? DisplayStyle.Flex : DisplayStyle.None;
            GalleryItems.ScrollView.VisualElement.style.display = TotalModelCount == 0 ? DisplayStyle.None : DisplayStyle.Flex;
            if (!_totalModelCount.HasValue)
            {
                ModelCountLabel.text = TextTemplateResultCountInProgress;
                return;
            }
            if (_totalModelCount > 0)
            {
                ModelCountLabel.text = string.Format(TextTemplateResultCountHasResults, _totalModelCount.Value);
                return;
            }
            if (!string.IsNullOrEmpty(SearchText.Value))
            {
                ModelCountLabel.text = string.Format(TextTemplateResultCountNoResultsWithSearch, SearchText.Value);
                ResultDescriptionLabel.text = string.Format(TextTemplateResultDescriptionNoResultsWithSearch, SearchText.Value);
                ClearSearchButton.style.display = DisplayStyle.Flex;
            }
            else
            {
                ModelCountLabel.text = TextTemplateResultCountNoResultsNoSearch;
                ResultDescriptionLabel.text = TextTemplateResultDescriptionNoResultsNoSearch;
                ClearSearchButton.style.display = DisplayStyle.None;
            }
        }
        
        private void UpdateLoadingState()
        {
            // Example: 40 items of 100 while idle shows the element with its button; 100 of 100
            // hides it. The HasValue check keeps it visible while the total is unknown.
            bool showLoadMoreElement = _isLoadingModels || !_totalModelCount.HasValue || GalleryItems.ItemCount < _totalModelCount;
            LoadMoreResultsElement.style.display = showLoadMoreElement ? DisplayStyle.Flex : DisplayStyle.None;
            // Button and spinner are exclusive: loading shows the spinner, idle shows the button.
            LoadMoreResultsButton.style.display = _isLoadingModels ? DisplayStyle.None : DisplayStyle.Flex;
            ResultsLoadingSpinner.style.display = _isLoadingModels ? DisplayStyle.Flex : DisplayStyle.None;
        }

        private GalleryItemViewComponent CreateListViewItem()
        {
            // Passes the default value of the factory's parameter type.
            return _galleryItemFactory.Create(default);
        }

        /// <summary>
        /// Keeps radio buttons consistent when the filter is set in code. A value that matches no
        /// radio button, e.g. an activity name, clears every radio, puts that name on the activity
        /// dropdown and marks it active.
        /// </summary>
        private void HandleSelectedCategoryFilterValueChanged(string _, string newValue)
        {
            // Unselect radio buttons in case programmatically changed
            bool isFilterFoundInRadioButtons = false;
            foreach (KeyValuePair<string,RadioButton> radioButton in _categoryRadioButtons)
            {
                bool isTabSelected = radioButton.Key == newValue;
                radioButton.Value.value = isTabSelected;
                if (isTabSelected)
                {
                    isFilterFoundInRadioButtons = true;
                }
            }
            
            ActivityDropdownButton.Text = isFilterFoundInRadioButtons ? DropdownButtonInitialText : newValue;
            ActivityDropdownButton.SetContainsClass(ClassNameCategoryDropdownButtonActive, !isFilterFoundInRadioButtons);
        }

        private void HandleSelectedVisibilityFilterValueChanged(string _, string newValue)
        {
            VisibilityFilterDropdown.Text = newValue;
        }

        private void HandleSelectedSortTypeValueChanged(string _, string newValue)
        {
            SortDropdown.Text = newValue;
        }
        
        private void HandleSelectedPublishedFilterValueChanged(string _, string newValue)
        {
            PublishedFilterDropdown.Text = newValue;
        }

        private void HandleSearchTextValueChanged(string _, string newValue)
        {
            // Null is mapped to empty for the text field; a field set to its current value sends
            // no ChangeEvent, so this does not echo back into SearchText.
            SearchField.value = newValue ?? string.Empty;
        }

        private void HandleSearchFieldValueChanged(ChangeEvent<string> evt)
        {
            // Only committed values arrive here because the field is delayed.
            SearchText.Value = evt.newValue;
        }

        private void HandleClickClearSearchButton()
        {
            // Goes through SearchText so the field is cleared by HandleSearchTextValueChanged.
            SearchText.Value = string.Empty;
        }

        private void HandleClickResetFiltersButton()
        {
            ResetFiltersRequested?.Invoke();
        }

        /// <summary>
        /// Each category gets a radio button preselected when it equals the current filter, plus a
        /// modifier class, e.g. "Game Jams" becomes "gallery-category-button--game-jams". A
        /// duplicate name adds a second button but the dictionary keeps only the last.
        /// </summary>
        private void RebuildMainCategories()
        {
            CategoryGroupBox.Clear();
            _categoryRadioButtons.Clear();
            foreach (string filter in MainCategories)
            {
                RadioButton radioButton = new RadioButton();
                radioButton.value = SelectedCategoryNameFilter.Value == filter;
                radioButton.text = filter;
                radioButton.AddToClassList(k_ClassNameCategoryRadioButton);
                radioButton.AddToClassList(k_ClassNameCategoryRadioButton + "--" + filter.ToLower().Replace(' ', '-'));
                // Clicks write the shared observable; the per-iteration foreach variable gives
                // each lambda its own category name.
                radioButton.RegisterCallback<ClickEvent>(_ => SelectedCategoryNameFilter.Value = filter);
                CategoryGroupBox.Add(radioButton);
                _categoryRadioButtons[filter] = radioButton;
            }
            
            // Clearing the group box above also detached the activity dropdown, so it is re-added
            // here and its text recomputed for the new radio set.
            UpdateActivityDropdown();
        }

        private void UpdateActivityDropdown()
        {
            // Null activities count as none, since a null Length compared with 0 is false.
            bool isDropdownVisible = GalleryActivities?.Length > 0;
            if (isDropdownVisible && ActivityDropdownButton.parent != CategoryGroupBox)
            {
                // Appended last, so the dropdown sits after the radio buttons.
                CategoryGroupBox.Add(ActivityDropdownButton);
            }
            else if (!isDropdownVisible && ActivityDropdownButton.parent != null)
            {
                // Removed from whichever parent holds it.
                ActivityDropdownButton.parent.Remove(ActivityDropdownButton);
            }
            
            // An empty filter, like the initial value, is not a radio key, so the dropdown then
            // shows an empty caption and the active class.
            bool isFilterFoundInRadioButtons = _categoryRadioButtons.ContainsKey(SelectedCategoryNameFilter.Value);
            ActivityDropdownButton.Text = isFilterFoundInRadioButtons
                ? DropdownButtonInitialText
                : SelectedCategoryNameFilter.Value;
            ActivityDropdownButton.SetContainsClass(ClassNameCategoryDropdownButtonActive, !isFilterFoundInRadioButtons);
        }
        
        /// <summary>
        /// Built fresh on each open, so the check mark follows the current filter; picking an item
        /// writes SelectedCategoryNameFilter, which updates radios and the caption.
        /// </summary>
        private IDropdown CreateActivityDropdownMenu()
        {
            GenericDropdownMenuWrapper dropdownMenu = new GenericDropdownMenuWrapper(ActivityDropdownButton);
            if (GalleryActivities != null)
            {
                foreach (string activity in GalleryActivities)
                {
                    dropdownMenu.AddItem(activity, SelectedCategoryNameFilter.Value == activity,
                        () => SelectedCategoryNameFilter.Value = activity);
                }
            }

            return dropdownMenu;
        }

        /// <summary>
        /// The header is added as a disabled item so it shows as a non-selectable title above the
        /// options.
        /// </summary>
        private IDropdown CreateVisibilityFilterMenuCallback()
        {
            GenericDropdownMenuWrapper dropdownMenu = new GenericDropdownMenuWrapper(VisibilityFilterDropdown);
            dropdownMenu.AddDisabledItem(VisibilityFilterHeader);
            dropdownMenu.AddMenuItems(SelectedVisibilityFilter);
            return dropdownMenu;
        }
        
        /// <summary>
        /// Two sections in one menu, sort type and sort order, each under its own disabled header
        /// and split by a separator.
        /// </summary>
        private IDropdown CreateSortMenuCallback()
        {
            GenericDropdownMenuWrapper dropdownMenu = new GenericDropdownMenuWrapper(SortDropdown);
            dropdownMenu.AddDisabledItem(SortTypeHeader);
            dropdownMenu.AddMenuItems(SelectedSortType);
            dropdownMenu.AddSeparator();
            dropdownMenu.AddDisabledItem(SortOrderHeader);
            dropdownMenu.AddMenuItems(SelectedSortOrder);
            return dropdownMenu;
        }
        
        private IDropdown CreatePublishedFilterMenuCallback()
        {
            GenericDropdownMenuWrapper dropdownMenu = new GenericDropdownMenuWrapper(PublishedFilterDropdown);
            dropdownMenu.AddDisabledItem(PublishedFilterHeader);
            dropdownMenu.AddMenuItems(SelectedPublishedFilter);
            return dropdownMenu;
        }

        /// <summary>
        /// Zenject factory: callers supply the root element, and the container supplies the item
        /// factory and scroll settings.
        /// </summary>
        public class Factory : PlaceholderFactory<VisualElement, HomeScreenGalleryTabViewComponent>
        {
        }
    }
}
