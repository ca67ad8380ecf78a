/*
 * Listener for the tab view shared by My Studio and My Likes, built from the home screen
 * presenter, that shared view and a Texture2D web cache.
 */
using Studio.Application.Services.Backend;
using Studio.UI.Components;
using Studio.View.SubComponents.HomeScreen.Tabs;
using UnityEngine;
using Zenject;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{
	public interface IHomeScreenMyStudioAndMyLikesTabPresenter : ITabListener
	{
		public class Factory : PlaceholderFactory<IHomeScreenPresenter, IHomeScreenMyStudioAndMyLikesTabViewComponent, IWebCache<Texture2D>, IHomeScreenMyStudioAndMyLikesTabPresenter> { }
	}
}
