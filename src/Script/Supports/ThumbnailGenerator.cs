/*
 * Renders part thumbnails as Texture2D and caches them in memory and as PNG files on disk. The
 * cache key combines model name, colour code, size, camera settings and the part file's last write
 * time. The constructor loads every file in the cache directory into memory.
 * GetOrGenerateThumbnail, under a lock on this instance, returns a cached texture or the in-flight
 * task for the same key when useCache is set, otherwise starts GenerateThumbnail. That waits for
 * the model to be flattened, renders it and, when caching, stores the texture, drops the in-flight
 * entry and writes the PNG in the background.
 */
using Cysharp.Threading.Tasks;

using Script.Services;

using Services.LDraw;

using Studio.Application.Configuration.Path;
using Studio.DataModel.Camera;
using Studio.Presentation.Utility;

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using UnityEngine;


namespace Script.Supports
{
  public class ThumbnailGenerator : IThumbnailGenerator
  {
    readonly LDrawPathLibrary _lDrawPathLibrary;
    readonly string _thumbnailCachePath;

    readonly Dictionary<string, Texture2D> _thumbnailCache = new();
    /// <summary>
    /// Lets concurrent requests for the same key share one render instead of starting several.
    /// </summary>
    readonly Dictionary<string, Task<Texture2D>> _thumbnailsOnRendering = new();
    readonly IAsyncLDrawModelFlatteningService _flatteningService;

    public ThumbnailGenerator(StudioPath.ThumbnailCacheDirectory thumbnailCacheDirectory,
      IAsyncLDrawModelFlatteningService flatteningService,
      LDrawPathLibrary ldrawPathLibrary)
    {
      _thumbnailCachePath = thumbnailCacheDirectory.Path;
      _flatteningService = flatteningService;
      _lDrawPathLibrary = ldrawPathLibrary;
      LoadCachedThumbnail();
    }

    void LoadCachedThumbnail()
    {
      if (Directory.Exists(_thumbnailCachePath))
      {
        var files = Directory.GetFiles(_thumbnailCachePath);
        foreach (var file in files)
        {
          // The file name without extension is the key, matching the key + ".png" names written by
          // WriteCachedThumbnail.
          var key = Path.GetFileNameWithoutExtension(file);
          // The 2x2 size is only initial; LoadImage resizes the texture to the decoded image.
          var texture = new Texture2D(2, 2);
          var bytes = File.ReadAllBytes(file);
          texture.LoadImage(bytes);
          _thumbnailCache[key] = texture;
        }
      }
    }

    async UniTaskVoid WriteCachedThumbnail(string key, Texture texture)
    {
      var bytes = ((Texture2D)texture).EncodeToPNG();
      Directory.CreateDirectory(_thumbnailCachePath);
      await File.WriteAllBytesAsync(Path.Combine(_thumbnailCachePath, key + ".png"), bytes);
    }

    public UniTask<Texture2D> GetOrGenerateThumbnail(string ldrawModelname,
      int ldrawColorCode,
      CancellationToken cancellationToken,
      int width = 96,
      int height = 96,
      bool useCache = false,
      CameraControlInfo cameraControlInfo = null)
    {
      var key = GetThumbnailCacheKey(ldrawModelname, ldrawColorCode, width, height, cameraControlInfo);

      lock (this)
      {
        if (useCache)
        {
          if (_thumbnailCache.TryGetValue(key, out var texture))
          {
            return UniTask.FromResult(texture);
          }

          // A faulted or cancelled task is not reused; a new render starts and overwrites its
          // entry.
          if (_thumbnailsOnRendering.TryGetValue(key, out var task) && !task.IsFaulted && !task.IsCanceled)
          {
            return task.AsUniTask();
          }
        }

        // Without useCache every call renders anew and nothing is stored.
        var thumbnailTask = GenerateThumbnail(key, ldrawModelname, ldrawColorCode,
          cancellationToken, width, height, useCache, cameraControlInfo);

        if (useCache)
        {
          _thumbnailsOnRendering[key] = thumbnailTask;
        }

        return thumbnailTask.AsUniTask();
      }
    }

    async Task<Texture2D> GenerateThumbnail(string key,
      string ldrawModelname,
      int ldrawColorCode,
      CancellationToken cancellationToken,
      int width = 96,
      int height = 96,
      bool useCache = false,
      CameraControlInfo cameraControlInfo = null)
    {
      // Yields first so control returns to GetOrGenerateThumbnail inside its lock, letting the
      // task be registered before any rendering work runs.
      await UniTask.Yield();

      // Polls once per frame until the flattening service reports the model ready; the token is
      // only checked inside this loop, so a model ready at once ignores cancellation.
      while (_flatteningService.RequestAndCheckModelFlattening(ldrawModelname) == false)
      {
        await UniTask.Yield();
        cancellationToken.ThrowIfCancellationRequested();
      }

      var renderTexture = RenderTextureGenerator.makeTexture(
       new LDrawPart(ldrawModelname) { ColorCode = ldrawColorCode },
       width,
       height,
       false,
       false,
       2,
       cameraControlInfo,
       false);

      var texture = (Texture2D)renderTexture;

      if (useCache)
      {
        // Same lock as GetOrGenerateThumbnail, so the two dictionaries are updated together.
        lock (this)
        {
          _thumbnailCache[key] = texture;
          _ = _thumbnailsOnRendering.Remove(key);
        }

        // Not awaited, so the texture is returned before the PNG is written.
        WriteCachedThumbnail(key, texture).Forget();
      }

      return texture;
    }

    string GetThumbnailCacheKey(string ldrawModelFileName,
      int ldrawColorCode,
      int width,
      int height,
      CameraControlInfo cameraControlInfo)
    {
      // Stays empty when no part path is found, so the key then ends with an underscore.
      var datetime = "";
      var partFilePath = _lDrawPathLibrary.GetPartPath(ldrawModelFileName);
      if (partFilePath != null)
      {
        // Local last write time, e.g. "brick.dat", colour 4, 96x96, no camera gives
        // "brick.dat_4_96_96__" plus a 14-digit stamp; editing the part file changes the key and
        // bypasses older entries.
        datetime = File.GetLastWriteTime(partFilePath).ToString("yyyyMMddHHmmss");
      }

      return string.Format("{0}_{1}_{2}_{3}_{4}_{5}", ldrawModelFileName, ldrawColorCode, width, height,
        cameraControlInfo == null ? "" : cameraControlInfo.WriteToString(), datetime);
    }
  }
}
