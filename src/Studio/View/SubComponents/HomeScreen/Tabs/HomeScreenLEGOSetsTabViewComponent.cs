/*
 * Drives a tab that shows LEGO sets in a wrapping virtual grid, with category radio buttons, an
 * overflow dropdown for extra categories, a sort menu, a complete-sets toggle and a search field.
 * Filter state lives in observable values: control callbacks write into them, and their change
 * handlers write back into the controls, so the owner can drive either side. The owner pushes in
 * the result count, the loading flag and the login flag through properties, and their setters
 * recompute the result text, the no-results panel and the load-more area. The buttons only raise
 * events, which the owner handles.
 */
using Cysharp.Threading.Tasks;
using Studio.Common.Observables;
using Studio.UI.Components;
using Studio.UI.Controls;
using Studio.UI.Dropdown;
using Studio.UI.Handler;
using Studio.UI.Utility;
using Studio.View.Data;
using Studio.View.Dialogs;
using Studio.View.Manipulators;
using Studio.View.SubComponents.HomeScreen.Items;
using Studio.View.Utility;
using System;
using System.Collections.Generic;
using Studio.UI;
using UnityEngine.UIElements;
using Zenject;

namespace Studio.View.SubComponents.HomeScreen.Tabs
{
   /// <summary>
   /// Built through the nested Zenject factory, which passes in the root element and injects the
   /// remaining constructor dependencies.
   /// </summary>
   public class HomeScreenLEGOSetsTabViewComponent : IHomeScreenLEGOSetsTabViewComponent
   {
      // Constants.
      public const string ClassNameCategoryRadioButton = "gallery-category-button";
      public const string ClassNameCategoryDropdownButtonActive = "gallery-category-button--active";
      /// <summary>
      /// N0 adds group separators and no decimals, so a count of 1234 reads "1,234 results" under a
      /// culture that groups with commas.
      /// </summary>
      public const string TextTemplateResultCountHasResults = "<b>{0:N0} results</b>";
      public const string TextTemplateResultCountNoResultsNoSearch = "0 results";
      public const string TextTemplateResultCountNoResultsWithSearch = "0 search results for \"<b>{0}</b>\"";
      public const string TextTemplateResultCountInProgress = "Fetching results...";
      public const string TextResultDescriptionNoResultsSuffix = "Try adjusting your search or filters to find what you're looking for.";
      public const string TextTemplateResultDescriptionNoResultsNoSearch = "No results for given filters. " + TextResultDescriptionNoResultsSuffix;
      public const string TextTemplateResultDescriptionNoResultsWithSearch = "No results for \"<b>{0}</b>\". " + TextResultDescriptionNoResultsSuffix;
      public const string TextTemplateResultDescriptionNotLoggedIn = "Please sign into your LEGO® account to view this category.";

      // Fields.
      private readonly LEGOSetItemViewComponent.Factory _setItemFactory;
      private readonly ISearchableDropdownMenu.Factory _dropdownFactory;
      private string[] _mainCategories;
      private string[] _extraCategories;
      private readonly Dictionary<string, RadioButton> _categoryRadioButtons = new Dictionary<string, RadioButton>();
      public readonly string DropdownButtonInitialText;
      /// <summary>
      /// Null means the count is not known yet; UpdateResultText then shows the in-progress text,
      /// and UpdateLoadingState keeps the load-more area visible.
      /// </summary>
      private int? _totalResultCount;
      private bool _isLoadingResults;
      private bool _isMissingLogin;
      private bool _showRefreshButton;

      // Properties.
      public VisualElement RootElement { get; }
      [VisualElementReference]
      public ScrollView LEGOSetsScrollView { get; private set; }
      [VisualElementReference]
      public GroupBox CategoryGroupBox { get; private set; }
      [VisualElementReference]
      public DropdownMenuButton CategoryDropdownButton { get; private set; }
      [VisualElementReference]
      public DropdownMenuButton SortDropdown { get; private set; }
      [VisualElementReference]
      public Toggle CompleteSetsToggle { get; private set; }
      [VisualElementReference]
      public VisualElement MissingPartTooltipElement { get; private set; }
      [VisualElementReference]
      public TextField SearchField { get; private set; }
      [VisualElementReference]
      public Label ModelCountLabel { get; private set; }
      [VisualElementReference]
      public Label ResultDescriptionLabel { get; private set; }
      [VisualElementReference]
      public Button ClearSearchButton { get; private set; }
      [VisualElementReference]
      public Button ResetFiltersButton { get; set; }
      [VisualElementReference]
      public Button LEGOSetsTabSignInButton { get; set; }
      [VisualElementReference]
      public Button RefreshButton { get; set; }
      [VisualElementReference]
      public VisualElement LoadMoreResultsElement { get; private set; }
      [VisualElementReference]
      public Button LoadMoreResultsButton { get; private set; }
      [VisualElementReference]
      public VisualElement ResultsLoadingSpinner { get; private set; }
      [VisualElementReference]
      public VisualElement NoResultsDisplay { get; private set; }
      
      /// <summary>
      /// Assigning this rebuilds every radio button from scratch and then repositions the overflow
      /// dropdown.
      /// </summary>
      public string[] MainCategories
      {
         get => _mainCategories;
         set
         {
            _mainCategories = value;
            RebuildMainCategories();
         }
      }
      /// <summary>
      /// The setter only toggles the dropdown button's presence; the menu entries are read again
      /// each time the menu opens.
      /// </summary>
      public string[] ExtraCategories
      {
         get => _extraCategories;
         set
         {
            _extraCategories = value;
            UpdateCategoryDropdown();
         }
      }
      /// <summary>
      /// Writing this from outside is enough to move the radio selection and the dropdown label,
      /// because the constructor subscribes HandleSelectedCategoryFilterValueChanged to it.
      /// </summary>
      public IObservableValue<string> SelectedCategoryFilter { get; }
      public IObservableEnumSelection SelectedSortType { get; }
      public IObservableEnumSelection SelectedSortOrder { get; }
      public IObservableValue<bool> SelectedCompleteFilter { get; }
      public IObservableValue<string> SearchText { get; }
      IVirtualListViewComponent<ILEGOSetItemViewComponent> IHomeScreenLEGOSetsTabViewComponent.LEGOSetItems => LEGOSetItems;
      public WrappingVirtualListViewComponent<ILEGOSetItemViewComponent, LEGOSetItemViewComponent> LEGOSetItems { get; }
      public int? TotalResultCount
      {
         get => _totalResultCount;
         set
         {
            // Assigning the same value, including null again, skips both refreshes.
            if (_totalResultCount == value)
            {
               return;
            }
            _totalResultCount = value;
            UpdateResultText();
            UpdateLoadingState();
         }
      }
      /// <summary>
      /// Has no equality guard, so every assignment recomputes the load-more, button and spinner
      /// visibility.
      /// </summary>
      public bool IsLoadingResults
      {
         get => _isLoadingResults;
         set
         {
            _isLoadingResults = value;
            UpdateLoadingState();
         }
      }
      /// <summary>
      /// Affects the text only when the count is 0, because the login branch in UpdateResultText
      /// sits after the positive-count branch.
      /// </summary>
      public bool IsMissingLogin
      {
         get => _isMissingLogin;
         set
         {
            _isMissingLogin = value;
            UpdateResultText();
         }
      }
      public bool ShowRefreshButton
      {
         get => _showRefreshButton;
         set
         {
            _showRefreshButton = value;
            RefreshButton.style.display = value ? DisplayStyle.Flex : DisplayStyle.None;
         }
      }

      // Events.
      public event Action ResetFiltersRequested;
      public event Action LoadMoreResultsRequested;
      public event Action SignInRequested;
      public event Action RefreshRequested;

      // Constructor.
      public HomeScreenLEGOSetsTabViewComponent(VisualElement rootElement, LEGOSetItemViewComponent.Factory setItemFactory,
         ISearchableDropdownMenu.Factory dropdownFactory, ITooltipHandler<TooltipViewData> tooltipHandler,
         ICursorHandler<CursorState> cursorHandler, IScrollSettings scrollSettings)
      {
         RootElement = rootElement;
         // Must run before any referenced element is touched, since the properties marked
         // VisualElementReference are used from the next lines onward.
         this.GetVisualElementReferences(rootElement);
         _setItemFactory = setItemFactory;
         _dropdownFactory = dropdownFactory;
         // Captured before any category selection can overwrite the button text, so it can later
         // be restored when a main category is chosen.
         DropdownButtonInitialText = CategoryDropdownButton.Text;
         LEGOSetItems = new WrappingVirtualListViewComponent<ILEGOSetItemViewComponent, LEGOSetItemViewComponent>(LEGOSetsScrollView,
            LEGOSetsScrollView.contentContainer, HomeScreenView.GalleryItemSizing, HomeScreenView.GalleryItemSpacingVector, CreateListViewItem, 80f);
         LEGOSetItems.ScrollView.MouseWheelScrollSize = scrollSettings.ScrollSpeed;

         // Starts as an empty string rather than null, because UpdateCategoryDropdown looks it up
         // with Dictionary.ContainsKey, which throws on a null key.
         SelectedCategoryFilter = new ObservableValue<string>(string.Empty);
         SelectedSortType = new ObservableEnumSelection();
         SelectedSortOrder = new ObservableEnumSelection();
         SelectedCompleteFilter = new ObservableValue<bool>();
         SearchText = new ObservableValue<string>(string.Empty);

         SortDropdown.Text = string.Empty;
         // Aligns the toggle with the observable's initial value before the two are linked.
         CompleteSetsToggle.value = SelectedCompleteFilter.Value;

         // Config tooltip.
         MissingPartTooltipElement.AddManipulator(new StudioTooltipManipulator(tooltipHandler, null, TooltipKey.None, 0.5f, false));

         // Register observable events.
         SelectedCategoryFilter.ValueChanged += HandleSelectedCategoryFilterValueChanged;
         SelectedSortType.StringValueChanged += HandleSelectedSortTypeValueChanged;
         SelectedCompleteFilter.ValueChanged += HandleSelectedCompleteFilterValueChanged;
         SearchText.ValueChanged += HandleSearchTextChanged;

         // Config present-action functions.
         CategoryDropdownButton.CreateMenuCallback = CreateCategoryDropdownMenu;
         SortDropdown.CreateMenuCallback = CreateSortDropdownMenu;

         // Register UI events.
         SearchField.RegisterCallback<ChangeEvent<string>>(HandleSearchFieldChange);
         CompleteSetsToggle.RegisterCallback<ChangeEvent<bool>>(HandleCompleteSetsToggleChange);
         ClearSearchButton.clicked += HandleClickClearSearchButton;
         ResetFiltersButton.clicked += HandleClickResetFiltersButton;
         LoadMoreResultsButton.clicked += HandleClickLoadMoreResultsButton;
         LEGOSetsTabSignInButton.clicked += HandleSignInButtonClicked;
         RefreshButton.clicked += HandleClickRefreshButton;
         RefreshButton.AddManipulator(new StudioCursorManipulator(cursorHandler, CursorState.Link, false));

         // Clear design placeholders.
         CategoryGroupBox.Clear();

         // Apply radio button style workaround.
         rootElement.RegisterCallback<GeometryChangedEvent>(HandleRootElementGeometryChanged);

         // With no count set yet, this shows "Fetching results..." and the load-more area.
         UpdateResultText();
         UpdateLoadingState();
      }

      private void HandleRootElementGeometryChanged(GeometryChangedEvent evt)
      {
         // Unregisters first so the fix runs once, on the first layout pass only.
         RootElement.UnregisterCallback<GeometryChangedEvent>(HandleRootElementGeometryChanged);
         FixRadioButtonSize().Forget();
      }

      /// <summary>
      /// Measures each category label while it is bold, pins that width, and then hands the font
      /// weight back to the stylesheet, so the label keeps the same width whether or not its style
      /// makes it bold.
      /// </summary>
      private async UniTask FixRadioButtonSize()
      {
         foreach (KeyValuePair<string, RadioButton> pair in _categoryRadioButtons)
         {
            pair.Value.Q<Label>().style.unityFontStyleAndWeight = UnityEngine.FontStyle.Bold;
         }

         // Yields to the next player-loop step so layout is recomputed with the bold font before
         // layout.width is read.
         await UniTask.Yield();

         foreach (KeyValuePair<string, RadioButton> pair in _categoryRadioButtons)
         {
            Label label = pair.Value.Q<Label>();
            // Reads the measured bold width and fixes it as an inline style.
            label.style.width = label.layout.width;
            label.style.unityFontStyleAndWeight = StyleKeyword.Null;
         }
      }

      // Methods.
      private LEGOSetItemViewComponent CreateListViewItem()
      {
         // Called by the virtual list whenever it needs another item element; each item starts
         // from default initialization data.
         return _setItemFactory.Create(new ILEGOSetItemViewComponent.InitializationData());
      }

      private void RebuildMainCategories()
      {
         // Clearing the group box also detaches the dropdown button, which UpdateCategoryDropdown
         // appends again after the new radio buttons, so it always ends up last.
         CategoryGroupBox.Clear();
         _categoryRadioButtons.Clear();
         foreach (string category in MainCategories)
         {
            RadioButton button = new RadioButton();
            // The initial checked state comes from the current filter, so rebuilding keeps the
            // selection if the category still exists.
            button.value = SelectedCategoryFilter.Value == category;
            button.text = category;
            button.AddToClassList(ClassNameCategoryRadioButton);
            // Adds a per-category modifier class, e.g. "Star Wars" gives
            // "gallery-category-button--star-wars".
            button.AddToClassList($"{ClassNameCategoryRadioButton}--{category.ToLower().Replace(' ', '-')}");
            string constFilter = category;
            // A click only sets the filter; HandleSelectedCategoryFilterValueChanged then checks
            // this button and unchecks the others.
            button.RegisterCallback<ClickEvent>(_ => SelectedCategoryFilter.Value = constFilter);
            CategoryGroupBox.Add(button);
            _categoryRadioButtons[category] = button;
         }
         UpdateCategoryDropdown();
      }

      private void UpdateCategoryDropdown()
      {
         // Null and empty arrays both count as having no extra categories, because null?.Length >
         // 0 evaluates to false.
         bool hasExtraCategories = ExtraCategories?.Length > 0;
         // The parent check keeps the button from being added twice and appends it after the radio
         // buttons.
         if (hasExtraCategories && CategoryDropdownButton.parent != CategoryGroupBox)
         {
            CategoryGroupBox.Add(CategoryDropdownButton);
         }
         else if (!hasExtraCategories && CategoryDropdownButton.parent != null)
         {
            CategoryDropdownButton.parent.Remove(CategoryDropdownButton);
         }

         // When the selected category has no radio button, the dropdown shows that category as its
         // label and gets the active class. For example, picking "Castle" from the menu makes the
         // label "Castle"; picking a main category restores the initial text.
         bool hasRadioButton = _categoryRadioButtons.ContainsKey(SelectedCategoryFilter.Value);
         CategoryDropdownButton.Text = hasRadioButton ? DropdownButtonInitialText : SelectedCategoryFilter.Value;
         CategoryDropdownButton.SetContainsClass(ClassNameCategoryDropdownButtonActive, !hasRadioButton);
      }

      private IDropdown CreateCategoryDropdownMenu()
      {
         ISearchableDropdownMenu menu = _dropdownFactory.Create();
         menu.SearchTextPlaceholder = "Search themes";
         // Each item's callback sets its own category; the checked flag marks the current
         // selection, which the menu scrolls to.
         menu.ScrollToFirstCheckedItem = true;
         if (ExtraCategories != null)
         {
            foreach (string category in ExtraCategories)
            {
               menu.AddItem(category, SelectedCategoryFilter.Value == category, () => SelectedCategoryFilter.Value = category);
            }
         }
         return menu;
      }

      private IDropdown CreateSortDropdownMenu()
      {
         // Disabled items act as section headings above the sort-type entries and the sort-order
         // entries.
         GenericDropdownMenuWrapper menu = new GenericDropdownMenuWrapper(SortDropdown, false);
         menu.AddDisabledItem("SORT BY", false);
         menu.AddMenuItems(SelectedSortType);
         menu.AddSeparator(null);
         menu.AddDisabledItem("ORDER", false);
         menu.AddMenuItems(SelectedSortOrder);
         return menu;
      }

      // UI event handlers.
      private void HandleSearchFieldChange(ChangeEvent<string> evt)
      {
         SearchText.Value = evt.newValue;
      }

      private void HandleCompleteSetsToggleChange(ChangeEvent<bool> evt)
      {
         SelectedCompleteFilter.Value = evt.newValue;
      }

      private void HandleClickClearSearchButton()
      {
         // Clearing goes through the observable; HandleSearchTextChanged then empties the field
         // itself.
         SearchText.Value = string.Empty;
      }

      private void HandleClickResetFiltersButton()
      {
         // This tab changes no filter state itself; whoever subscribes to the event resets it.
         // With no subscriber, the click does nothing.
         ResetFiltersRequested?.Invoke();
      }

      private void HandleClickLoadMoreResultsButton()
      {
         LoadMoreResultsRequested?.Invoke();
      }

      private void HandleSignInButtonClicked()
      {
         SignInRequested?.Invoke();
      }

      private void HandleClickRefreshButton()
      {
         RefreshRequested?.Invoke();
      }
      
      // Observable event handlers.
      private void HandleSelectedCategoryFilterValueChanged(string oldValue, string newValue)
      {
         // Keeps the radio buttons and the dropdown label consistent for selections made from any
         // source, following the same rule as UpdateCategoryDropdown.
         bool anyRadioButtonsActive = false;
         foreach (KeyValuePair<string, RadioButton> pair in _categoryRadioButtons)
         {
            bool isActive = pair.Key == newValue;
            pair.Value.value = isActive;
            if (isActive)
            {
               anyRadioButtonsActive = true;
            }
         }
         CategoryDropdownButton.Text = anyRadioButtonsActive ? DropdownButtonInitialText : newValue;
         CategoryDropdownButton.SetContainsClass(ClassNameCategoryDropdownButtonActive, !anyRadioButtonsActive);
      }

      private void HandleSelectedSortTypeValueChanged(string oldValue, string newValue)
      {
         SortDropdown.Text = newValue;
      }

      private void HandleSelectedCompleteFilterValueChanged(bool oldValue, bool newValue)
      {
         CompleteSetsToggle.value = newValue;
      }

      private void HandleSearchTextChanged(string oldValue, string newValue)
      {
         // Maps null to an empty string before assigning it to the text field.
         SearchField.value = newValue ?? string.Empty;
      }

      /// <summary>
      /// The no-results panel and the grid swap only when the count is exactly 0. A null count
      /// leaves the grid visible and updates only the count label. A positive count leaves the
      /// description and the buttons untouched, because their panel is hidden. The search text is
      /// read only when this runs, which is when the count or the login flag changes.
      /// </summary>
      private void UpdateResultText()
      {
         NoResultsDisplay.style.display = _totalResultCount == 0 ? DisplayStyle.Flex : DisplayStyle.None;
         LEGOSetItems.ScrollView.VisualElement.style.display = _totalResultCount == 0 ? DisplayStyle.None : DisplayStyle.Flex;
         if (_totalResultCount == null)
         {
            ModelCountLabel.text = TextTemplateResultCountInProgress;
            return;
         }
         
         if (_totalResultCount > 0)
         {
            ModelCountLabel.text = string.Format(TextTemplateResultCountHasResults, _totalResultCount.Value);
         }
         else if (_isMissingLogin)
         {
            ModelCountLabel.text = TextTemplateResultCountNoResultsNoSearch;
            ResultDescriptionLabel.text = TextTemplateResultDescriptionNotLoggedIn;
            ClearSearchButton.style.display = DisplayStyle.None;
            ResetFiltersButton.style.display = DisplayStyle.None;
            LEGOSetsTabSignInButton.style.display = DisplayStyle.Flex;
         }
         else if (!string.IsNullOrEmpty(SearchText.Value))
         {
            // For example, the search "castle" with 0 results gives `0 search results for
            // "<b>castle</b>"`, and both the clear-search and reset buttons are shown.
            ModelCountLabel.text = string.Format(TextTemplateResultCountNoResultsWithSearch, SearchText.Value);
            ResultDescriptionLabel.text = string.Format(TextTemplateResultDescriptionNoResultsWithSearch, SearchText.Value);
            ClearSearchButton.style.display = DisplayStyle.Flex;
            ResetFiltersButton.style.display = DisplayStyle.Flex;
            LEGOSetsTabSignInButton.style.display = DisplayStyle.None;
         }
         else
         {
            ModelCountLabel.text = TextTemplateResultCountNoResultsNoSearch;
            ResultDescriptionLabel.text = TextTemplateResultDescriptionNoResultsNoSearch;
            ClearSearchButton.style.display = DisplayStyle.None;
            ResetFiltersButton.style.display = DisplayStyle.Flex;
            LEGOSetsTabSignInButton.style.display = DisplayStyle.None;
         }
      }

      private void UpdateLoadingState()
      {
         // The area stays visible while loading, while the count is unknown, or while fewer items
         // are loaded than the total. For example, 40 items loaded of 100 shows it, and 100 of 100
         // hides it. ItemCount is sampled only when this runs.
         bool showLoadMore = _isLoadingResults || !_totalResultCount.HasValue || LEGOSetItems.ItemCount < _totalResultCount;
         LoadMoreResultsElement.style.display = showLoadMore ? DisplayStyle.Flex : DisplayStyle.None;
         // While loading, the spinner takes the button's place within the same area.
         LoadMoreResultsButton.style.display = _isLoadingResults ? DisplayStyle.None : DisplayStyle.Flex;
         ResultsLoadingSpinner.style.display = _isLoadingResults ? DisplayStyle.Flex : DisplayStyle.None;
      }

      /// <summary>
      /// Zenject placeholder factory; Create takes the tab's root element, and the container
      /// supplies the other constructor arguments.
      /// </summary>
      public class Factory : PlaceholderFactory<VisualElement, HomeScreenLEGOSetsTabViewComponent>
      {
      }
   }
}
