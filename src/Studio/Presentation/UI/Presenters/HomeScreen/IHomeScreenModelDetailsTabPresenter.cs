/*
 * Model details tab listener exposing its gallery model and an async load that takes a model and a
 * registerView flag. The factory takes the home screen presenter, the tab view and a Texture2D web
 * cache.
 */
using Cysharp.Threading.Tasks;
using Studio.Application.Services.Backend;
using Studio.DataModel.BackendData;
using Studio.UI.Components;
using Studio.View.SubComponents.HomeScreen.Tabs;
using UnityEngine;
using Zenject;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{
	public interface IHomeScreenModelDetailsTabPresenter : ITabListener
	{
		GalleryModel ModelInfo { get; }
		UniTask LoadModelDetailsAsync(GalleryModel model, bool registerView);

		public class Factory : PlaceholderFactory<IHomeScreenPresenter, IHomeScreenModelDetailsTabViewComponent, IWebCache<Texture2D>, IHomeScreenModelDetailsTabPresenter> { }
	}
}
