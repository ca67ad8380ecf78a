/*
 * Gallery tab listener built from the home screen presenter, its tab view and a Texture2D web
 * cache. It also exposes a call that presets its filters to staff picks.
 */
using Studio.Application.Services.Backend;
using Studio.UI.Components;
using Studio.View.SubComponents.HomeScreen.Tabs;
using UnityEngine;
using Zenject;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{
	public interface IHomeScreenGalleryTabPresenter : ITabListener
	{
		void SetFiltersForStaffPicks();

		public class Factory : PlaceholderFactory<IHomeScreenPresenter, IHomeScreenGalleryTabViewComponent, IWebCache<Texture2D>, IHomeScreenGalleryTabPresenter> { }
	}
}
