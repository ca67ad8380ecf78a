/*
 * My Studio tab listener. Its factory takes both the shared My Studio and My Likes view and the
 * studio-specific view, plus the home screen presenter and a Texture2D web cache.
 */
using Studio.Application.Services.Backend;
using Studio.UI.Components;
using Studio.View.SubComponents.HomeScreen.Tabs;
using UnityEngine;
using Zenject;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{
	public interface IHomeScreenMyStudioTabPresenter : ITabListener
	{
		public class Factory : PlaceholderFactory<IHomeScreenPresenter, IHomeScreenMyStudioAndMyLikesTabViewComponent, IHomeScreenMyStudioTabViewComponent, IWebCache<Texture2D>, IHomeScreenMyStudioTabPresenter> { }
	}
}
