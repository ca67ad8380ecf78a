/*
 * Sets tab listener with no members of its own, created by the factory from the home screen
 * presenter, its tab view and a Texture2D web cache.
 */
using Studio.Application.Services.Backend;
using Studio.UI.Components;
using Studio.View.SubComponents.HomeScreen.Tabs;
using UnityEngine;
using Zenject;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{
	public interface IHomeScreenLEGOSetsTabPresenter : ITabListener
	{
		public class Factory : PlaceholderFactory<IHomeScreenPresenter, IHomeScreenLEGOSetsTabViewComponent, IWebCache<Texture2D>, IHomeScreenLEGOSetsTabPresenter> { }
	}
}
