/*
 * Presents one featured home-screen item. It loads the item's media and pushes the label, the
 * button text and the current thumbnail into whichever view component is attached. Images come
 * from a texture cache. Videos are downloaded to a temporary file and played into a render
 * texture. A view can be attached before or after the media loads, and both the view setter and
 * the media loaders call UpdateView, so the view ends up with the latest thumbnail in either
 * order. Pressing the view's image button opens the item's link, and NPS form items are also
 * marked dismissed. Dispose releases the video player if one was created.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Studio.Application.Configuration;
using Studio.Application.Configuration.Path;
using Studio.Application.Preferences;
using Studio.Application.Services.Backend;
using Studio.Common.Client;
using Studio.DataModel.BackendData;
using Studio.Presentation.VideoPlayback;
using Studio.UI.Handler;
using Studio.View.SubComponents.HomeScreen.Items;
using UnityEngine;
using Path = System.IO.Path;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{
	public class FeaturedItemPresenter : IFeaturedItemPresenter, IDisposable
	{
		public event Action Dismissed;
		
		public FeaturedItem ItemInfo { get; }

		/// <summary>
		/// Swapping views first detaches the old one: it is unsubscribed and its data is reset to
		/// default, so it stops forwarding presses and no longer shows this item. Assigning the
		/// same instance returns early, so it is not detached and then reattached.
		/// </summary>
		public IFeaturedItemViewComponent ViewComponent
		{
			get => _viewComponent;
			set
			{
                if (ReferenceEquals(_viewComponent, value))
                {
                    return;
                }
                
                if (!(_viewComponent is null))
				{
					_viewComponent.ImageButtonPressed -= HandleViewComponentImageButtonPressed;
				    _viewComponent.Data = default;
				}
				
			    _viewComponent = value;

			    if (!(_viewComponent is null))
			    {
				    _viewComponent.ImageButtonPressed += HandleViewComponentImageButtonPressed;
				    UpdateView();
			    }
			}
		}
		
		private IFeaturedItemViewComponent _viewComponent;
		
		private readonly IWebCache<Texture2D> _textureCache;
        private readonly IDismissedFeaturedItemPreferences _dismissedFeaturedItemPreferences;
        private readonly NPSSurveyConfig _npsSurveyConfig;
		private readonly IPlayingVideoFactory<RenderTexture> _videoToRenderTextureFactory;
		private readonly StudioPath.TemporaryCacheDirectory _temporaryCacheDirectory;
		private readonly ILinkHandler _linkHandler;
		private readonly IRequestClient _requestClient;

		private IPlayingVideo<RenderTexture> _playingVideo;
		private Texture _thumbnail;
		
		public FeaturedItemPresenter(
            FeaturedItem itemInfo,
            IWebCache<Texture2D> textureCache,
            IDismissedFeaturedItemPreferences dismissedFeaturedItemPreferences,
			IPlayingVideoFactory<RenderTexture> videoToRenderTextureFactory,
			StudioPath.TemporaryCacheDirectory temporaryCacheDirectory,
			NPSSurveyConfig npsSurveyConfig,
			ILinkHandler linkhandler,
			IRequestClient requestClient)
		{
			ItemInfo = itemInfo;
			_textureCache = textureCache;
			_dismissedFeaturedItemPreferences = dismissedFeaturedItemPreferences;
			_videoToRenderTextureFactory = videoToRenderTextureFactory;
			_temporaryCacheDirectory = temporaryCacheDirectory;
			_npsSurveyConfig = npsSurveyConfig;
            _linkHandler = linkhandler;
            _requestClient = requestClient;
        }

		/// <summary>
		/// Only IMAGE and VIDEO load anything; any other media type leaves the thumbnail unchanged.
		/// Cancellation reaches the caller as an exception from either loader.
		/// </summary>
		public async UniTask UpdateImageOrVideo(CancellationToken token)
		{
			switch (ItemInfo.MediaType)
			{
				case FeaturedItemMediaType.IMAGE:
					await UpdateImage(token);
					break;
				
				case FeaturedItemMediaType.VIDEO:
					await UpdateVideo(token);
					break;
			}
		}

		private async UniTask UpdateImage(CancellationToken token)
		{
			// The cache call takes no token, so cancellation is checked only after the texture
			// arrives; a cancelled call then throws instead of touching the view. A null or
			// destroyed texture (Unity's bool conversion is false) keeps the previous thumbnail.
			var tex = await _textureCache.GetOrDownload(ItemInfo.MediaUrl);
			if (token.IsCancellationRequested)
			{
				throw new TaskCanceledException();
			}
			
			if (!tex)
			{
				return;
			}
			
			_thumbnail = tex;
			UpdateView();
		}
		
		private async UniTask UpdateVideo(CancellationToken token)
		{
			// Width and height go into the playback settings below; without positive values
			// nothing is downloaded or played.
			if (ItemInfo.MediaWidth <= 0 || ItemInfo.MediaHeight <= 0)
			{
				Debug.LogError("Video dimensions must be known before playing the video.");
				return;
			}

			using var request = _requestClient.CreateRequest(HttpMethod.Get, ItemInfo.MediaUrl);

			// The local file is named after the last path segment of the media URL inside the
			// temporary cache directory, e.g. a URL ending in "/clips/intro.mp4" is saved as
			// "intro.mp4" there.
			var filePath = Path.Combine(_temporaryCacheDirectory.Path, Path.GetFileName(ItemInfo.MediaUrl));
			try
			{
				// The response and both streams are scoped to this try block, so the file is
				// flushed and closed before the video player opens it below.
				using var response = await request.SendAsync(token);
				response.EnsureSuccessStatusCode();

				await using var fileStream = System.IO.File.Create(filePath);
				await using var contentStream = await response.ReadContentAsStreamAsync(token);
				await contentStream.CopyToAsync(fileStream, token);
			}
			catch (OperationCanceledException)
			{
				// Cancellation propagates to the caller, while request errors and any other
				// failure are logged and end the method without creating a player.
				throw; // Cysharp's go to exception for canceling things
			}
			catch (HttpRequestException exception)
			{
				Debug.LogError($"Failed to download video {request.Url}: {exception.Message}");
				return;
			}
			catch (Exception exception)
			{
				Debug.LogException(exception);
				return;
			}

			// The video factory receives the local file as a file URI string rather than as a
			// plain path.
			var fileUrl = new Uri(filePath).AbsoluteUri;

			var videoPlaybackSettings = new VideoPlaybackSettings
			{
				IsLooping = true,
				PlayOnAwake = true,
				Width = ItemInfo.MediaWidth,
				Height = ItemInfo.MediaHeight
			};

			// The player is stored before waiting, so Dispose can release it even if the wait is
			// followed by a cancellation exception.
			_playingVideo = _videoToRenderTextureFactory.CreateFromURL(fileUrl, videoPlaybackSettings);
			
			await _playingVideo.WaitUntilReady();
			token.ThrowIfCancellationRequested();
			
			// The player's render texture becomes the thumbnail, so the view shows the looping
			// video itself.
			_thumbnail = _playingVideo.Output;
			
			UpdateView();
		}
		
		private void HandleViewComponentImageButtonPressed()
		{
			switch (ItemInfo.DisplayMode)
			{
				case FeaturedItemDisplayMode.FULL_MODAL:
				case FeaturedItemDisplayMode.DESKTOP_ONLY:
				case FeaturedItemDisplayMode.DESKTOP_AND_MOBILE:
					_linkHandler.OpenLink(ItemInfo.LinkUrl);
					return;
				
				// An NPS form saves the dismissal under the item's title before raising Dismissed,
				// so listeners already see the preference stored.
				case FeaturedItemDisplayMode.NPS_FORM:
					_linkHandler.OpenLink(ItemInfo.LinkUrl);
					_dismissedFeaturedItemPreferences.Dismiss(ItemInfo.Title);
					Dismissed?.Invoke();
					return;
					
				default:
					// Other display modes throw when the image is pressed.
					throw new ArgumentOutOfRangeException();
			}
		}
		
		/// <summary>
		/// Rebuilds the view data from the item info and the current thumbnail, which is still null
		/// until the media has loaded.
		/// </summary>
		private void UpdateView()
		{
			if (ViewComponent == null) return;

			ViewComponent.Data = new IFeaturedItemViewComponent.InitializationData
			{
				Name	   = ItemInfo.LabelText,
				Thumbnail  = _thumbnail,
				ButtonText = ItemInfo.ButtonText,
			};
		}

		/// <summary>
		/// Only the video player is released; image textures belong to the shared cache and are
		/// left alone.
		/// </summary>
		public void Dispose()
		{
			_playingVideo?.Dispose();
		}
	}
}
