/*
 * Set item presenter combining a swappable view with the thumbnail-and-details role. It exposes
 * its set and an async, cancellable info refresh, and the factory takes the set and a Texture2D
 * web cache.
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
	public interface ILEGOSetItemPresenter : IPresenterWithSwappableView<ILEGOSetItemViewComponent>, IPresenterWithThumbnailAndDetails, IDisposable
	{
		LEGOSetInfo SetInfo { get; }
		UniTask UpdateInfo(CancellationToken cancellationToken);

		public class Factory : PlaceholderFactory<LEGOSetInfo, IWebCache<Texture2D>, ILEGOSetItemPresenter> { }
	}
}
