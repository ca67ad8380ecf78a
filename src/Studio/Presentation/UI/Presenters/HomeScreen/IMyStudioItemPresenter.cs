/*
 * My Studio item presenter with a swappable view and the thumbnail-and-details role but no like
 * status. The factory takes a gallery model and a Texture2D web cache.
 */
using System;
using Studio.Application.Services.Backend;
using Studio.DataModel.BackendData;
using Studio.View.SubComponents.HomeScreen.Items;
using UnityEngine;
using Zenject;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{
	public interface IMyStudioItemPresenter : IPresenterWithSwappableView<Studio.View.SubComponents.HomeScreen.Items.IMyStudioItemViewComponent>, IPresenterWithThumbnailAndDetails, IDisposable
	{
		public class Factory : PlaceholderFactory<GalleryModel, IWebCache<Texture2D>, IMyStudioItemPresenter> { }
	}
}
