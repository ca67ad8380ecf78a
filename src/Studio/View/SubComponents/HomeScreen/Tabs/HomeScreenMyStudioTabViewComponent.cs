/*
 * Builds the My Studio tab's item list as a wrapping virtual list. The list is laid out in
 * MyStudioModelList, scrolls inside a ScrollView passed in by the caller, and uses the home
 * screen's gallery item size and spacing. The list component asks CreateListViewItem for each new
 * item view, and every item comes from the injected factory.
 */
using Studio.UI;
using Studio.UI.Components;
using Studio.UI.Utility;
using Studio.View.Dialogs;
using Studio.View.SubComponents.HomeScreen.Items;
using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.View.SubComponents.HomeScreen.Tabs
{
	public class HomeScreenMyStudioTabViewComponent : IHomeScreenMyStudioTabViewComponent
	{
		private readonly MyStudioItemViewComponent.Factory _myStudioItemFactory;
		
		public VisualElement RootElement { get; }
		
		[VisualElementReference] public VisualElement MyStudioModelList { get; private set; }
		
		public WrappingVirtualListViewComponent<IMyStudioItemViewComponent, MyStudioItemViewComponent> MyStudioItems { get; }
		
		IVirtualListViewComponent<IMyStudioItemViewComponent> IHomeScreenMyStudioTabViewComponent.MyStudioItems => MyStudioItems;

		public HomeScreenMyStudioTabViewComponent(VisualElement rootElement, ScrollView scrollView,
			MyStudioItemViewComponent.Factory myStudioItemFactory)
		{
			RootElement = rootElement;
			_myStudioItemFactory = myStudioItemFactory;

			// Binds MyStudioModelList, which must be set before the list component below is
			// constructed with it.
			this.GetVisualElementReferences(rootElement);
			
			MyStudioItems = new WrappingVirtualListViewComponent<IMyStudioItemViewComponent, MyStudioItemViewComponent>(
				scrollView, MyStudioModelList, HomeScreenView.GalleryItemSizing, HomeScreenView.GalleryItemSpacingVector,
				CreateListViewItem);
		}
		
		/// <summary>
		/// Passes default initialization data, so every item view starts from the same empty state.
		/// </summary>
		private MyStudioItemViewComponent CreateListViewItem() => _myStudioItemFactory.Create(default);
	}
}
