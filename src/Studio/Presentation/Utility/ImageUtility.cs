/*
 * Extension that fetches a gallery model's preview texture through a web cache, preferring the
 * main thumbnail over the main image; it returns null when neither has a URL.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Studio.Application.Services.Backend;
using Studio.DataModel.BackendData;
using UnityEngine;

namespace Studio.Presentation.Utility
{
    public static class ImageUtility
    {
        public static async UniTask<Texture2D> FetchTextureForModel(this IWebCache<Texture2D> cache, GalleryModel model,
            CancellationToken token)
        {
            var thumbnailFile = model.MainThumbnail ?? model.MainImage;

            if (string.IsNullOrEmpty(thumbnailFile?.Url))
            {
                return null;
            }

            var thumbnailUrl = thumbnailFile.Url;
            // Protocol-relative URLs such as //host/path get an https scheme before the lookup.
            if (thumbnailUrl.StartsWith("//"))
            {
                thumbnailUrl = "https:" + thumbnailUrl;
            }

            var texture = await cache.GetOrDownload(thumbnailUrl);

            // The token is not passed to the cache and is checked only after the download
            // completes.
            if (token.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            return texture;
        }
    }
}
