/*
 * Gallery item presenter combining three roles: like status, swappable view, and thumbnail with
 * details. The factory takes the model, a like-status updater and a Texture2D web cache.
 */
using System;
using Studio.Application.Services.Backend;
using Studio.DataModel.BackendData;
using Studio.View.SubComponents.HomeScreen.Items;
using Studio.View.SubComponents.HomeScreen.Tabs;
using UnityEngine;
using Zenject;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{
	public interface IGalleryItemPresenter : IPresenterWithLikeStatus, IPresenterWithSwappableView<IGalleryItemViewComponent>, IPresenterWithThumbnailAndDetails, IDisposable
	{
		public class Factory : PlaceholderFactory<GalleryModel, IGalleryModelLikeStatusUpdater, IWebCache<Texture2D>, IGalleryItemPresenter> { }
	}
}
