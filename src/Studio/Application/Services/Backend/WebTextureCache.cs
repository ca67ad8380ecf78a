using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Application.Configuration.Path;
using Studio.Common.Client;
using UnityEngine;

namespace Studio.Application.Services.Backend
{
    /// <summary>
    /// Caches decoded preview textures by URL and shares one download per URL between concurrent
    /// callers. The cache owns every texture it stores and destroys it on removal, clearing or
    /// disposal.
    /// </summary>
    public class WebTextureCache : IWebCache<Texture2D>, IDisposable
    {
        private readonly StudioPath.TemporaryCacheDirectory _temporaryCacheDirectory;
        private readonly IRequestClient _requestClient;
        private readonly IFileSystemService _fileSystemService;

        private bool _isDisposed;

        private readonly object _sync = new object();
        private readonly Dictionary<string, Texture2D> _textures = new Dictionary<string, Texture2D>();
        /// <summary>
        /// A URL is present here only while its download is in flight. Removing the key marks the
        /// download as stale, so its result is thrown away instead of being cached.
        /// </summary>
        private readonly Dictionary<string, UniTaskCompletionSource<Texture2D>> _downloadingTextures = new Dictionary<string, UniTaskCompletionSource<Texture2D>>();
        private readonly CancellationTokenSource _disposalCancellationTokenSource = new CancellationTokenSource();

        public WebTextureCache(
            StudioPath.TemporaryCacheDirectory temporaryCacheDirectory,
            IRequestClient requestClient,
            IFileSystemService fileSystemService)
        {
            _temporaryCacheDirectory = temporaryCacheDirectory;
            _requestClient = requestClient;
            _fileSystemService = fileSystemService;
        }

        public UniTask<Texture2D> GetOrDownload(string url)
        {
            CheckDisposed();
            lock (_sync)
            {
                // The image is already cached or is being downloaded. We can
                // return immediately.
                if (_textures.TryGetValue(url, out Texture2D texture))
                {
                    return UniTask.FromResult(texture);
                }
                if (_downloadingTextures.TryGetValue(url, out UniTaskCompletionSource<Texture2D> tcs))
                {
                    return tcs.Task;
                }

                // We need to start a new download. Start the dedicated async
                // function to do that. Then we store the completion source that
                // the async function will fill in.
                tcs = new UniTaskCompletionSource<Texture2D>();
                // The entry is added right after the download is started, still under the lock.
                // The download cannot reach its own lock-protected result handling before that,
                // because it first switches to the thread pool.
                DownloadAsync(url, tcs, _disposalCancellationTokenSource.Token).Forget();
                _downloadingTextures.Add(url, tcs);

                // done
                return tcs.Task;
            }
        }

        public bool TryGetFromCache(string url, out Texture2D item)
        {
            CheckDisposed();
            lock (_sync)
            {
                return _textures.TryGetValue(url, out item);
            }
        }

        private async UniTask DownloadAsync(string url, UniTaskCompletionSource<Texture2D> tcs, CancellationToken cancellationToken)
        {
            try
            {
                // Start downloading
                await UniTask.SwitchToThreadPool();
                // The file name comes from the URL's hash code, so two URLs with equal hashes
                // share a file name. Mathf.Abs keeps the name free of a minus sign, for example
                // -123 becomes "123".
                string filePath = Path.Combine(_temporaryCacheDirectory.Path, Mathf.Abs(url.GetHashCode()).ToString());
                bool success = await DownloadTextureToLocalFile(url, filePath, cancellationToken);
                // Texture2D creation and LoadImage have to run on the Unity main thread, so
                // decoding waits until after this switch.
                await UniTask.SwitchToMainThread();
                Texture2D texture = await ProcessDownloadResult(url, success, filePath, cancellationToken);
                // Any result, null included, completes the shared source, so every caller waiting
                // on this URL receives the same texture.
                tcs.TrySetResult(texture);
            }
            catch (OperationCanceledException)
            {
                tcs.TrySetCanceled();
            }
            catch (Exception ex)
            {
                tcs.TrySetException(ex);
            }
        }

        /// <summary>
        /// Downloads a <see cref="Texture2D"/> from the provided URL and saves it to a temporary file.
        /// </summary>
        /// <param name="url">The URL of the image to download.</param>
        /// <param name="filePath">The local file path where the downloaded image should be saved.</param>
        /// <param name="cancellationToken">Allows canceling the download operation externally.</param>
        /// <returns>A UniTask containing true if the image was saved to the file, or false if the download failed.</returns>
        private async UniTask<bool> DownloadTextureToLocalFile(string url, string filePath, CancellationToken cancellationToken)
        {
            IRequest request = _requestClient.CreateRequest(System.Net.Http.HttpMethod.Get, url);
            // The timeout is given in seconds.
            request.Timeout = 30; // 30 seconds
            bool success;
            try
            {
                // Send the request
                IRequestResult result = await request.SendAsync(cancellationToken);
                // Only a 200 response counts as success. Other 2xx codes are treated as failures.
                success = result.StatusCode == System.Net.HttpStatusCode.OK;
                if (!success)
                {
                    Debug.LogError("Failed image download: " + request.Url + "\nServer Response:" + result.ReasonPhrase);
                    return false;
                }
                await using (Stream fileStream = _fileSystemService.CreateFile(filePath))
                await using (Stream responseStream = await result.ReadContentAsStreamAsync(cancellationToken))
                {
                    // Copy the response data stream into the target file.
                    await responseStream.CopyToAsync(fileStream, cancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
                // Propagate cancellation
                throw;
            }
            // Catch IO exceptions that might have happened during cancellation of the future
            catch (IOException e) when (e.Message.Contains("Operation aborted"))
            {
                throw new OperationCanceledException("Download was canceled during data transfer", e);
            }
            catch (Exception e)
            {
                // Other failures are logged and reported as false, which leads to cleanup and a
                // null texture rather than an exception.
                Debug.LogException(e);
                success = false;
            }

            return success;
        }

        private async UniTask<Texture2D> ProcessDownloadResult(string url, bool success, string filePath, CancellationToken cancellationToken)
        {
            lock (_sync)
            {
                // We either have failed to download, or the image has been marked as stale while downloading. Clean
                // up and stop.
                if (!success || !_downloadingTextures.ContainsKey(url))
                {
                    _downloadingTextures.Remove(url);
                    _fileSystemService.DeleteFile(filePath);
                    return null;
                }
            }
            
            // The type is chosen from the URL path's extension, not from the response content.
            // Query strings do not affect it, because only LocalPath is read.
            string extension = Path.GetExtension(new Uri(url).LocalPath).ToLower();

            // Read the downloaded and delete the local version.
            byte[] fileBytes = _fileSystemService.ReadAllBytes(filePath);
            _fileSystemService.DeleteFile(filePath);

            Texture2D texture = null;
            // Load from the buffer, depending on the media type.
            if (extension == ".gif")
            {
                Texture2D firstFrame = null;
                await UniGif.GetTextureListCoroutine(
                fileBytes,
                (frames, loopCount, width, height) =>
                {
                    // Only the first frame is kept. Any other decoded frames are not stored by the
                    // cache.
                    firstFrame = frames[0].m_texture2d;
                    for (int i = 1; i < frames.Count; i++)
                    {
                        Texture2D.DestroyImmediate(frames[i].m_texture2d);
                    }
                }
                );

                if (!firstFrame)
                {
                    Debug.LogError("Error loading gif file " + url + ".");
                    return null;
                }

                texture = firstFrame;
            }
            else if (extension == ".png" 
                  || extension == ".jpg" 
                  || extension == ".jpeg" 
                  || extension == "") // Some urls don't have any extensions
            {
                // The 1x1 size is a placeholder. LoadImage resizes the texture to the image's
                // dimensions.
                texture = new Texture2D(1, 1, TextureFormat.RGBA32, false, true);

                if (!texture.LoadImage(fileBytes))
                {
                    Texture2D.DestroyImmediate(texture); // No more references to this so we need to destroy it
                    Debug.LogError("Error loading image " + url + ".");
                    return null;
                }
            }
            else
            {
                Debug.LogError("Unsupported file extension " + extension + ".");
                return null;
            }

            // Move the new item into the cache.
            lock (_sync)
            {
                // The image has been marked as stale while loading. Clean up and stop.
                if (!_downloadingTextures.ContainsKey(url))
                {
                    _downloadingTextures.Remove(url);
                    return null;
                }
                
                // The key cannot already be in _textures, since GetOrDownload never starts a
                // download for a URL that is cached.
                _textures.Add(url, texture);
                _downloadingTextures.Remove(url);
            }
            
            return texture;
        }

        /// <summary>
        /// This is a linear search over the cache. Only the first entry whose value matches the
        /// texture is removed and destroyed.
        /// </summary>
        public bool RemoveFromCache(Texture2D item)
        {
            CheckDisposed();
            lock (_sync)
            {
                string url = null;
                foreach (KeyValuePair<string, Texture2D> pair in _textures)
                {
                    if (pair.Value == item)
                    {
                        url = pair.Key;
                        break;
                    }
                }

                if (url == null)
                {
                    return false;
                }
                _textures.Remove(url);
                Texture2D.DestroyImmediate(item);
                return true;
            }
        }

        public bool RemoveFromCache(string url)
        {
            CheckDisposed();
            lock (_sync)
            {
                if (_textures.Remove(url, out Texture2D texture))
                {
                    Texture2D.DestroyImmediate(texture);
                    return true;
                }
                // For a URL that is still downloading, this marks the download as stale without
                // cancelling it. The downloaded file is then deleted and the callers receive null.
                return _downloadingTextures.Remove(url);
            }
        }

        /// <summary>
        /// Only finished textures are cleared. Downloads already in flight still add their results
        /// to the cache afterwards.
        /// </summary>
        public void ClearCache()
        {
            CheckDisposed();
            lock (_sync)
            {
                foreach (KeyValuePair<string, Texture2D> pair in _textures)
                {
                    Texture2D.DestroyImmediate(pair.Value);
                }
                _textures.Clear();
            }
        }

        public void Dispose()
        {
            CheckDisposed();
            _disposalCancellationTokenSource.Cancel();
            _disposalCancellationTokenSource.Dispose();
            // ClearCache runs after the token source is disposed and before _isDisposed would be
            // checked. Pending downloads see the cancellation and complete as canceled.
            ClearCache();
        }

        private void CheckDisposed()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException("The WebTextureCache has already been disposed.");
            }
        }
    }
}
