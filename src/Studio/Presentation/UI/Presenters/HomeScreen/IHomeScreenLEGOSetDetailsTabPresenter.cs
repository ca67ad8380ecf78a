/*
 * Set details tab listener exposing its set info and an async load that takes a set. The factory
 * takes the home screen presenter, the tab view and a Texture2D web cache.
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
	public interface IHomeScreenLEGOSetDetailsTabPresenter : ITabListener
	{
		LEGOSetInfo SetInfo { get; }
		UniTask LoadLEGOSetDetailsAsync(LEGOSetInfo setInfo);

		public class Factory : PlaceholderFactory<IHomeScreenPresenter, IHomeScreenLEGOSetDetailsTabViewComponent, IWebCache<Texture2D>, IHomeScreenLEGOSetDetailsTabPresenter> { }
	}
}
