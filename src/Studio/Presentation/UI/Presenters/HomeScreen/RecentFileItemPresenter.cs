/*
 * Presents one recent-file entry: pressing its image opens the file, and UpdateFileInfoAsync loads
 * the file's stored info to show its thumbnail and part count. The presenter owns the thumbnail
 * texture it creates, destroying the old one before each reload and on Dispose.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Application.Services;
using Studio.UI.Components;
using Studio.View.SubComponents.HomeScreen.Items;
using UnityEngine;

namespace Studio.Presentation.UI.Presenters.HomeScreen
{
    /// <summary>
    /// Handles logic for an item in RecentFileComponent
    /// </summary>
    public class RecentFileItemPresenter : IRecentFileItemPresenter, IDisposable
    {
        public IRecentFileItemViewComponent ViewComponent { get; }
        public string FilePath { get; }
        private readonly IStudioFileInfoService _studioFileInfoService;
        private readonly IHomeScreenFileOpener _fileOpener;
        private Texture2D _texture;

        public RecentFileItemPresenter
        (
            IStudioFileInfoService studioFileInfoService,
            IRecentFileItemViewComponent viewComponent,
            IHomeScreenFileOpener fileOpener,
            IRecentFileItemPresenter.InitializationData data
        )
        {
            _studioFileInfoService = studioFileInfoService;
            ViewComponent = viewComponent;
            _fileOpener = fileOpener;
            FilePath = data.FilePath;
            viewComponent.ImageButtonPressed += ViewComponent_ImageButtonPressed;
        }

        private void ViewComponent_ImageButtonPressed()
        {
            _fileOpener.OpenFile(FilePath, false, null, true);
        }
        
        public async UniTask UpdateFileInfoAsync(CancellationToken cancellationToken)
        {
            var info = default(Studio.DataModel.Info.StudioFileInfo);
            try
            {
                // Only paths ending in .io, in any letter case, are read; other files keep the
                // default info, so no thumbnail is set and the part count stays at its default.
                if (FilePath.EndsWith(".io", StringComparison.OrdinalIgnoreCase))
                {
                    info = await _studioFileInfoService.LoadFileInfo(FilePath);
                }
            }
            catch (Exception e)
            {
                // A failed read is logged, and the view is left unchanged.
                Debug.LogException(e);
                return;
            }

            // A cancelled update returns before it touches the texture or the view.
            if (cancellationToken.IsCancellationRequested)
                return;

            DeleteTexture();
            
            if (info.ThumbnailBytes != null)
            {
                try
                {
                    // The 1x1 size is a placeholder, because LoadImage resizes the texture to the
                    // decoded image.
                    _texture = new Texture2D(
                        width: 1, height: 1);
                    _texture.LoadImage(info.ThumbnailBytes);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    DeleteTexture();
                    return;
                }
            }

            // The data is read, changed and written back, so the view receives the update through
            // its setter.
            var data = ViewComponent.Data;
            data.Thumbnail = _texture;
            data.PartCount = info.PartCount;
            ViewComponent.Data = data;
        }

        private void DeleteTexture()
        {
            // Unity's object truth test is false both for null and for an already destroyed
            // texture.
            if (_texture)
            {
                UnityEngine.Object.DestroyImmediate(_texture);
                _texture = null;
            }
        }
        
        public void Dispose()
        {
            DeleteTexture();
        }
    }
}
