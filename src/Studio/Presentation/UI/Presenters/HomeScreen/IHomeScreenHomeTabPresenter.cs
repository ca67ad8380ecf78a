/*
 * Home tab listener with no members of its own, created by the factory from the home screen
 * presenter, its tab view and a Texture2D web cache.
 */
using Studio.Application.Services.Backend;
using Studio.UI.Components;
using Studio.View.SubComponents.HomeScreen.Tabs;
using UnityEngine;
using Zenject;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{
	public interface IHomeScreenHomeTabPresenter : ITabListener
	{
		public class Factory : PlaceholderFactory<IHomeScreenPresenter, IHomeScreenHomeTabViewComponent, IWebCache<Texture2D>, IHomeScreenHomeTabPresenter> { }
	}
}
