/*
 * Featured item presenter with a settable view, a Dismissed event and an async, cancellable
 * image-or-video refresh. The factory takes the item and a Texture2D web cache.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Application.Services.Backend;
using Studio.DataModel.BackendData;
using Studio.View.SubComponents.HomeScreen.Items;
using UnityEngine;
using Zenject;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{
	public interface IFeaturedItemPresenter : IDisposable
	{
		IFeaturedItemViewComponent ViewComponent { get; set; }
		event Action Dismissed;

		UniTask UpdateImageOrVideo(CancellationToken cancellationToken);

		public class Factory : PlaceholderFactory<FeaturedItem, IWebCache<Texture2D>, IFeaturedItemPresenter> { }
	}
}
