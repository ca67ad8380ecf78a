/*
 * Runs the home screen panel that switches between My Studio and My Likes. It binds the panel's
 * elements, builds one list component per tab over a single shared scroll view, and shows or hides
 * dropdowns, status displays and the load-more button. Those choices follow three values (loading,
 * logged in, total count) plus the current tab. Setting any of the three re-runs
 * UpdateResultDisplay, and a tab change re-runs UpdateTabDependentElements. Dropdown labels follow
 * the selection objects through StringValueChanged, menus are built from the same selections, and
 * button clicks leave as plain events for the subscriber to act on.
 */
using System;
using Cysharp.Threading.Tasks;
using Studio.UI;
using Studio.UI.Components;
using Studio.UI.Controls;
using Studio.UI.Dropdown;
using Studio.UI.Utility;
using Studio.View.Data;
using Studio.View.Dialogs;
using Studio.View.SubComponents.HomeScreen.Items;
using Studio.View.SubComponents.HomeScreen.Tabs;
using Studio.View.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;
using StyleKeyword = UnityEngine.UIElements.StyleKeyword;

namespace Studio.View.SubComponents.HomeScreen.Tabs
{
	public class HomeScreenMyStudioAndMyLikesTabViewComponent : IHomeScreenMyStudioAndMyLikesTabViewComponent
	{
		public const string PublishStatusHeader = "PUBLISH STATUS";
		public const string MyModelsSortTypeHeader = "SORT BY";
		public const string NoResultsTextMyStudio = "You currently do not have any creations.";
		public const string NoResultsTextMyLikes = "You currently do not have any liked creations.";
		public const string SignInTextMyStudio = "To view your creations, sign in using your LEGO® account.";
		public const string SignInTextMyLikes = "To view your liked creations, sign in using your LEGO® account.";
		public const string NoResultsActionTextMyStudio = "Start building";
		public const string NoResultsActionTextMyLikes = "Browse Studio Gallery";
		public const string ActiveTabButtonClass = "gallery-category-button--active";

		private bool _isLoadingModels;
		private bool _isLoggedIn;
		/// <summary>
		/// Null means the total is not known yet; UpdateResultDisplay treats that as loading and
		/// shows "Fetching creations...".
		/// </summary>
		private int? _totalModelCount;

		public VisualElement RootElement { get; }

		[VisualElementReference] public DropdownMenuButton PublishStatusDropdown { get; private set; }
		
		[VisualElementReference] public DropdownMenuButton VisibilityDropdown { get; private set; }
		
		[VisualElementReference] public DropdownMenuButton SortDropdown { get; private set; }
		
		[VisualElementReference] public DropdownMenuButton PublishDateDropdown { get; private set; }
		
		[VisualElementReference] public Label ModelCountLabel { get; private set; }
		
		[VisualElementReference] public Button MyStudioSignInButton { get; private set; }
		
		[VisualElementReference] public VisualElement NoResultsDisplay { get; private set; }

		[VisualElementReference] public Label NoResultsLabel { get; private set; }
		
		[VisualElementReference] public Button NoResultsActionButton { get; private set; }

		[VisualElementReference] public Button ResetFiltersButton { get; private set; }

		[VisualElementReference] public VisualElement NotLoggedInDisplay { get; private set; }
		
		[VisualElementReference] public Label NotLoggedInLabel { get; private set; }
		
		[VisualElementReference] public VisualElement LoadingDisplay { get; private set; }
		
		[VisualElementReference] public ScrollView MyStudioModelScrollView { get; private set; }
		
		[VisualElementReference] public Button MyStudioModelsTabButton { get; private set; }
		
		[VisualElementReference] public Button MyLikedModelsTabButton { get; private set; }
		
		[VisualElementReference] public VisualElement MyStudioModelsTabRoot { get; private set; }
		
		[VisualElementReference] public VisualElement MyLikedModelsTabRoot { get; private set; }

		[VisualElementReference] public Button LoadMoreModelsButton { get; private set; }

		public IObservableEnumSelection SelectedPublishStatus { get; }

		public IObservableEnumSelection SelectedVisibilityFilter { get; }

		public IObservableEnumSelection SelectedMyModelsSortType { get; }

		public IObservableEnumSelection SelectedSortType { get; }

		public IObservableEnumSelection SelectedSortOrder { get; }
		
		public IObservableEnumSelection SelectedPublishedFilter { get; }

		public HomeScreenMyStudioTabViewComponent MyStudioTab { get; }

		public HomeScreenMyLikesTabViewComponent MyLikesTab { get; }

		public TabViewComponent<HomeScreenMyStudioAndMyLikesTab> TabView { get; }

		/// <summary>
		/// Explicit interface members hand out the concrete components under their interface types.
		/// </summary>
		IHomeScreenMyStudioTabViewComponent IHomeScreenMyStudioAndMyLikesTabViewComponent.MyStudioTab => MyStudioTab;
		IHomeScreenMyLikesTabViewComponent IHomeScreenMyStudioAndMyLikesTabViewComponent.MyLikesTab => MyLikesTab;
		ITabViewComponent<HomeScreenMyStudioAndMyLikesTab> IHomeScreenMyStudioAndMyLikesTabViewComponent.TabView => TabView;
		
		public bool IsLoadingModels
		{
			get => _isLoadingModels;
			set
			{
				// An unchanged value returns early so the displays are not rebuilt needlessly; any
				// real change triggers a full UpdateResultDisplay.
				if (_isLoadingModels == value)
				{
					return;
				}

				_isLoadingModels = value;
				UpdateResultDisplay();
			}
		}

		public bool IsLoggedIn
		{
			get => _isLoggedIn;
			set
			{
				if (_isLoggedIn == value)
				{
					return;
				}

				_isLoggedIn = value;
				UpdateResultDisplay();
			}
		}

		public int? TotalModelCount
		{
			get => _totalModelCount;
			set
			{
				// Nullable equality: null == null counts as unchanged, while null versus 0 is a
				// change and does refresh.
				if (_totalModelCount == value)
				{
					return;
				}

				_totalModelCount = value;
				UpdateResultDisplay();
			}
		}

		public event Action LoginButtonPressed;
		public event Action NoResultsActionRequested;
		public event Action ResetFiltersRequested;
		public event Action LoadMoreModelsRequested;

		public HomeScreenMyStudioAndMyLikesTabViewComponent(VisualElement rootElement,
			MyStudioItemViewComponent.Factory myStudioItemFactory, GalleryItemViewComponent.Factory galleryItemFactory, IScrollSettings scrollSettings)
		{
			RootElement = rootElement;
			
			// Must run before anything below, since every [VisualElementReference] property used
			// later is null until bound here.
			this.GetVisualElementReferences(rootElement);
			
			SelectedPublishStatus = new ObservableEnumSelection();
			SelectedVisibilityFilter = new ObservableEnumSelection();
			SelectedMyModelsSortType = new ObservableEnumSelection();
			SelectedSortType = new ObservableEnumSelection();
			SelectedSortOrder = new ObservableEnumSelection();
			SelectedPublishedFilter = new ObservableEnumSelection();
			// Both tabs get the same MyStudioModelScrollView, so only one list is meant to be
			// visible inside it at a time; these must exist before UpdateResultDisplay, which
			// reads their item counts.
			MyStudioTab = new HomeScreenMyStudioTabViewComponent(MyStudioModelsTabRoot, MyStudioModelScrollView, myStudioItemFactory);
			MyLikesTab = new HomeScreenMyLikesTabViewComponent(MyLikedModelsTabRoot, MyStudioModelScrollView, galleryItemFactory);
			
			TabView = new TabViewComponent<HomeScreenMyStudioAndMyLikesTab>(null, "tab--inactive", ActiveTabButtonClass);
			TabView.AddTab(HomeScreenMyStudioAndMyLikesTab.MyStudio, MyStudioModelsTabButton, MyStudioModelsTabRoot, true);
			TabView.AddTab(HomeScreenMyStudioAndMyLikesTab.MyLikes, MyLikedModelsTabButton, MyLikedModelsTabRoot, false);
			// Switching tabs changes which dropdowns, texts and sort label apply, so they are all
			// recomputed here.
			TabView.CurrentTabChanged += _ =>
			{
				UpdateTabDependentElements();
			};
			
			// Labels start empty and are filled by the StringValueChanged handlers once a
			// selection reports a value.
			PublishStatusDropdown.Text = string.Empty;
			VisibilityDropdown.Text = string.Empty;
			SortDropdown.Text = string.Empty;
			PublishDateDropdown.Text = string.Empty;
			
			// Each dropdown calls back into this class to get its menu, so the menu always
			// reflects the current selections and tab.
			PublishStatusDropdown.CreateMenuCallback = CreatePublishStatusMenuCallback;
			VisibilityDropdown.CreateMenuCallback = CreateVisibilityMenuCallback;
			SortDropdown.CreateMenuCallback = CreateSortMenuCallback;
			PublishDateDropdown.CreateMenuCallback = CreatePublishedMenuCallback;

			MyStudioSignInButton.clicked += HandleClickSignInButton;

			SelectedPublishStatus.StringValueChanged += HandleSelectedPublishStatusValueChanged;
			SelectedVisibilityFilter.StringValueChanged += HandleSelectedVisibilityFilterValueChanged;
			SelectedMyModelsSortType.StringValueChanged += HandleSelectedMyModelsSortTypeValueChanged;
			SelectedSortType.StringValueChanged += HandleSelectedSortTypeValueChanged;
			SelectedPublishedFilter.StringValueChanged += HandleSelectedPublishedFilterValueChanged;

			NoResultsActionButton.clicked += HandleClickNoResultsActionButton;
			ResetFiltersButton.clicked += HandleClickResetFiltersButton;
			LoadMoreModelsButton.clicked += HandleClickLoadMoreModelsButton;

			MyStudioModelScrollView.mouseWheelScrollSize = scrollSettings.ScrollSpeed;

			// Tab label widths can only be measured after the first layout pass, so the fix waits
			// for the first geometry change.
			rootElement.RegisterCallback<GeometryChangedEvent>(OnRootElementGeometryChanged);

			// Brings every display into line with the starting state, because the property setters
			// only refresh on later changes.
			UpdateResultDisplay();
			UpdateTabDependentElements();
		}

		private void OnRootElementGeometryChanged(GeometryChangedEvent x)
		{
			// Unregistered first so the width fix runs only once, on the first layout.
			RootElement.UnregisterCallback<GeometryChangedEvent>(OnRootElementGeometryChanged);
			FixTabButtonSize().Forget();
		}

		/// <summary>
		/// Makes both tab labels bold, waits one frame so layout measures the bold text, then pins
		/// each label's width to that measured width and clears the inline bold. A label therefore
		/// keeps its widest width when its font weight changes later.
		/// </summary>
		private async UniTask FixTabButtonSize()
		{
			var myStudioModelsLabel = MyStudioModelsTabButton.Q<Label>();
			var myLikedModelsLabel = MyLikedModelsTabButton.Q<Label>();
			
			myStudioModelsLabel.style.unityFontStyleAndWeight = new StyleEnum<FontStyle>(FontStyle.Bold);
			myLikedModelsLabel.style.unityFontStyleAndWeight = new StyleEnum<FontStyle>(FontStyle.Bold);
			// Without this yield, layout.width would still hold the width measured before the bold
			// style took effect.
			await UniTask.Yield();
			
			myStudioModelsLabel.style.width = myStudioModelsLabel.layout.width;
			myStudioModelsLabel.style.unityFontStyleAndWeight = new StyleEnum<FontStyle>(StyleKeyword.Null);
			myLikedModelsLabel.style.width = myLikedModelsLabel.layout.width;
			myLikedModelsLabel.style.unityFontStyleAndWeight = new StyleEnum<FontStyle>(StyleKeyword.Null);
		}

		private void UpdateTabDependentElements()
		{
			// Both flags are false when CurrentTab is null, which hides all three per-tab
			// dropdowns below.
			var isMyStudioTabSelected = TabView.CurrentTab == HomeScreenMyStudioAndMyLikesTab.MyStudio;
			var isMyLikesTabSelected = TabView.CurrentTab == HomeScreenMyStudioAndMyLikesTab.MyLikes;
			
			PublishStatusDropdown.style.display = isMyStudioTabSelected ? DisplayStyle.Flex : DisplayStyle.None;
			VisibilityDropdown.style.display = isMyLikesTabSelected ? DisplayStyle.Flex : DisplayStyle.None;
			PublishDateDropdown.style.display = isMyLikesTabSelected ? DisplayStyle.Flex : DisplayStyle.None;
			
			// Each switch maps the two known tabs, uses an empty string when no tab is selected,
			// and throws ArgumentOutOfRangeException for any other enum value.
			NoResultsLabel.text = TabView.CurrentTab switch
			{
				HomeScreenMyStudioAndMyLikesTab.MyStudio => NoResultsTextMyStudio,
				HomeScreenMyStudioAndMyLikesTab.MyLikes => NoResultsTextMyLikes,
				null => string.Empty,
				_ => throw new ArgumentOutOfRangeException()
			};
			
			NoResultsActionButton.text = TabView.CurrentTab switch
			{
				HomeScreenMyStudioAndMyLikesTab.MyStudio => NoResultsActionTextMyStudio,
				HomeScreenMyStudioAndMyLikesTab.MyLikes => NoResultsActionTextMyLikes,
				null => string.Empty,
				_ => throw new ArgumentOutOfRangeException()
			};
			
			NotLoggedInLabel.text = TabView.CurrentTab switch
			{
				HomeScreenMyStudioAndMyLikesTab.MyStudio => SignInTextMyStudio,
				HomeScreenMyStudioAndMyLikesTab.MyLikes => SignInTextMyLikes,
				null => string.Empty,
				_ => throw new ArgumentOutOfRangeException()
			};

			// One sort dropdown serves both tabs, so its label is taken from whichever selection
			// belongs to the current tab.
			SortDropdown.Text = TabView.CurrentTab switch
			{
				HomeScreenMyStudioAndMyLikesTab.MyStudio => SelectedMyModelsSortType.StringValue,
				HomeScreenMyStudioAndMyLikesTab.MyLikes => SelectedSortType.StringValue,
				null => string.Empty,
				_ => throw new ArgumentOutOfRangeException()
			};
		}

		private void UpdateResultDisplay()
		{
			// Nothing is shown or hidden until a tab is current.
			if (TabView.CurrentTab == null)
			{
				return;
			}
			
			// An unknown total counts as loading. Example: IsLoadingModels false and
			// _totalModelCount null gives isLoading true, so the spinner shows and the no-results
			// and load-more elements stay hidden.
			var isLoading = IsLoadingModels || !_totalModelCount.HasValue;

			// N0 prints the count with group separators and no decimals in the current culture,
			// e.g. 1234 becomes "1,234 creations".
			ModelCountLabel.text = !_totalModelCount.HasValue ? "Fetching creations..." : $"<b>{_totalModelCount:N0} creations</b>";
			ModelCountLabel.style.display = _isLoggedIn ? DisplayStyle.Flex : DisplayStyle.None;
			
			LoadingDisplay.style.display = _isLoggedIn && isLoading ? DisplayStyle.Flex : DisplayStyle.None;
			// Shown only when logged in, the total is exactly 0 and nothing is loading; a null
			// total never matches 0.
			NoResultsDisplay.style.display = (_isLoggedIn && _totalModelCount == 0 && !isLoading) ? DisplayStyle.Flex : DisplayStyle.None;
			NotLoggedInDisplay.style.display = _isLoggedIn ? DisplayStyle.None : DisplayStyle.Flex;
			MyStudioModelScrollView.style.display = _isLoggedIn ? DisplayStyle.Flex : DisplayStyle.None;

			// The count of items already in the current tab's list, compared below against the
			// server total.
			var galleryItemCount = TabView.CurrentTab switch
			{
				HomeScreenMyStudioAndMyLikesTab.MyStudio => MyStudioTab.MyStudioItems.ItemCount,
				HomeScreenMyStudioAndMyLikesTab.MyLikes => MyLikesTab.GalleryItems.ItemCount,
				null => 0,
				_ => throw new ArgumentOutOfRangeException()
			};

			// Lifted comparison: with a null total the result is false. Example: 24 items, total
			// 50, not loading gives true and shows the button; 50 of 50 hides it.
			var isLoadMoreModelsAvailable = (galleryItemCount < _totalModelCount && !isLoading);
			LoadMoreModelsButton.style.display = isLoadMoreModelsAvailable ? DisplayStyle.Flex : DisplayStyle.None;
		}
		
		private void HandleClickNoResultsActionButton()
		{
			// Null-conditional invoke, so a click with no subscriber does nothing.
			NoResultsActionRequested?.Invoke();
		}

		private void HandleClickResetFiltersButton()
		{
			ResetFiltersRequested?.Invoke();
		}

		private void HandleClickLoadMoreModelsButton()
		{
			LoadMoreModelsRequested?.Invoke();
		}
		
		private void HandleSelectedPublishStatusValueChanged(string _, string newValue)
		{
			PublishStatusDropdown.Text = newValue;
		}

		private void HandleSelectedVisibilityFilterValueChanged(string _, string newValue)
		{
			VisibilityDropdown.Text = newValue;
		}

		private void HandleSelectedMyModelsSortTypeValueChanged(string _, string newValue)
		{
			// Both sort selections share SortDropdown, so a change only updates the label when its
			// own tab is current; the other tab's value is picked up on the next tab switch.
			if (TabView.CurrentTab == HomeScreenMyStudioAndMyLikesTab.MyStudio)
			{
				SortDropdown.Text = newValue;
			}
		}

		private void HandleSelectedSortTypeValueChanged(string _, string newValue)
		{
			if (TabView.CurrentTab == HomeScreenMyStudioAndMyLikesTab.MyLikes)
			{
				SortDropdown.Text = newValue;
			}
		}

		private void HandleSelectedPublishedFilterValueChanged(string _, string newValue)
		{
			PublishDateDropdown.Text = newValue;
		}
		
		private IDropdown CreatePublishStatusMenuCallback()
		{
			// A new menu is built on each call, starting with a disabled heading item followed by
			// the selection's options.
			var menu = new GenericDropdownMenuWrapper(PublishStatusDropdown);
			menu.AddDisabledItem(PublishStatusHeader);
			menu.AddMenuItems(SelectedPublishStatus);
			return menu;
		}
		
		private IDropdown CreateVisibilityMenuCallback()
		{
			var menu = new GenericDropdownMenuWrapper(VisibilityDropdown);
			menu.AddDisabledItem("SHOW");
			menu.AddMenuItems(SelectedVisibilityFilter);
			return menu;
		}

		private IDropdown CreateSortMenuCallback()
		{
			var menu = new GenericDropdownMenuWrapper(SortDropdown);
			// The primary sort options come from the selection that belongs to the current tab.
			if (TabView.CurrentTab == HomeScreenMyStudioAndMyLikesTab.MyStudio)
			{
				menu.AddDisabledItem(MyModelsSortTypeHeader);
				menu.AddMenuItems(SelectedMyModelsSortType);
			}
			else
			{
				menu.AddDisabledItem(MyModelsSortTypeHeader);
				menu.AddMenuItems(SelectedSortType);
			}

			// A separator and an "ORDER" heading split the sort field from the sort direction,
			// which comes from SelectedSortOrder.
			menu.AddSeparator(null);
			menu.AddDisabledItem("ORDER");
			menu.AddMenuItems(SelectedSortOrder);
			return menu;
		}
		
		private IDropdown CreatePublishedMenuCallback()
		{
			var menu = new GenericDropdownMenuWrapper(PublishDateDropdown);
			menu.AddDisabledItem("TIMEFRAME");
			menu.AddMenuItems(SelectedPublishedFilter);
			return menu;
		}

		private void HandleClickSignInButton()
		{
			LoginButtonPressed?.Invoke();
		}

		/// <summary>
		/// Zenject factory that creates the component from a root VisualElement.
		/// </summary>
		public class Factory : PlaceholderFactory<VisualElement, HomeScreenMyStudioAndMyLikesTabViewComponent> {}
	}
}
