/*
 * Likes tab listener. Its factory takes both the view shared by My Studio and My Likes and the
 * likes-specific view, plus the home screen presenter and a Texture2D web cache.
 */
using Studio.Application.Services.Backend;
using Studio.UI.Components;
using Studio.View.SubComponents.HomeScreen.Tabs;
using UnityEngine;
using Zenject;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{
	public interface IHomeScreenMyLikesTabPresenter : ITabListener
	{
		public class Factory : PlaceholderFactory<IHomeScreenPresenter, IHomeScreenMyStudioAndMyLikesTabViewComponent, IHomeScreenMyLikesTabViewComponent, IWebCache<Texture2D>, IHomeScreenMyLikesTabPresenter> { }
	}
}
