/*
 * Runs the startup-error flow from the constructor without awaiting it, so callers learn the
 * outcome only through AwaitCompletion. A "Quit" answer completes the flow at once. "Troubleshoot"
 * opens a second view whose "more info" button opens an external link. A positive answer in that
 * view moves the cached app data into a backup before completing. Failures in the troubleshooting
 * step are passed to the completion task, and cancellation is both recorded there and rethrown.
 */
using Zenject;
using Cysharp.Threading.Tasks;
using System;
using Studio.View.Dialogs;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Studio.Application.Services.Backend;
using Studio.UI.Handler;

namespace Studio.Presentation.UI.Presenters
{
    /// <summary>
    /// Startup-error flow: a yes/no prompt, then a troubleshooting view that may move cached app
    /// data into a timestamped backup.
    /// </summary>
    public class ErrorTroubleshootingPresenter : IErrorTroubleshootingPresenter
    {
        /// <summary>
        /// The Content text is a format string with one {0} slot, which ShowDialogAsync fills with
        /// the error message.
        /// </summary>
        private static readonly IYesNoDialog.InitializationData s_CriticalErrorData = new IYesNoDialog.InitializationData()
        {
            Title = "Critical Startup Error",
            Content = "A critical error occurred and Studio was not able to start: {0}\n" +
                "Please restart Studio, or click below to try to find a solution. If the problem persists, contact support.",
            NoButtonText = "Quit",
            YesButtonText = "Troubleshoot"
        };

        /// <summary>
        /// Shared by ShowDialogAsync, which settles it, and AwaitCompletion, which hands it out.
        /// The Try methods let only the first outcome take effect.
        /// </summary>
        private readonly UniTaskCompletionSource _completionSource = new UniTaskCompletionSource();
        private readonly IYesNoDialog.Factory _yesNoDialogFactory;
        private readonly IErrorTroubleshootingView.Factory _viewFactory;
        private readonly IExternalLinksService _externalLinksService;
        private readonly ILinkHandler _linkHandler;
        private readonly IFileSystemService _fileSystemService;
        private readonly StudioPathInfoManager _studioPathInfoManager;
        private readonly StudioPath.CachedApplicationDataDirectory _cachedApplicationDataDirectory;
        private readonly IErrorTroubleshootingPresenter.InitializationData _data;

        public ErrorTroubleshootingPresenter(
            IErrorTroubleshootingPresenter.InitializationData data,
            IYesNoDialog.Factory yesNoDialogFactory,
            IErrorTroubleshootingView.Factory viewFactory,
            IExternalLinksService externalLinksService,
            ILinkHandler linkhandler,
            IFileSystemService fileSystemService,
            StudioPathInfoManager studioPathInfoManager,
            StudioPath.CachedApplicationDataDirectory cachedApplicationDataDirectory
        )
        {
            _data = data;
            _yesNoDialogFactory = yesNoDialogFactory;
            _viewFactory = viewFactory;
            _externalLinksService = externalLinksService;
            _linkHandler = linkhandler;
            _fileSystemService = fileSystemService;
            _studioPathInfoManager = studioPathInfoManager;
            _cachedApplicationDataDirectory = cachedApplicationDataDirectory;

            // Forget is used because a constructor cannot await, so the outcome can only be
            // observed through _completionSource.
            ShowDialogAsync().Forget();
        }

        /// <summary>
        /// Returns the same task on every call, whether the flow has already finished or is still
        /// running.
        /// </summary>
        public UniTask AwaitCompletion()
        {
            return _completionSource.Task;
        }

        private async UniTask ShowDialogAsync()
        {
            // Gets a copy of the shared template, so formatting the message does not change the
            // static content.
            var data = s_CriticalErrorData;
            // The exception message fills {0}; a null exception shows "Unknown Error".
            data.Content = string.Format(data.Content, _data.Exception?.Message ?? "Unknown Error");

            var result = await _yesNoDialogFactory.Create(data).AwaitResultAsync();
            // "Quit" finishes the flow with no troubleshooting.
            if (!result)
            {
                _completionSource.TrySetResult();
                return;
            }

            var view = _viewFactory.Create();
            view.MoreInfoPressed += HandleMoreInfo;

            try
            {
                // A false result skips the backup but still completes the flow normally.
                result = await view.AwaitResultAsync();
                if (result)
                {
                    BackupAndCleanAppCachedDirectory();
                }

                _completionSource.TrySetResult();
            }
            catch (OperationCanceledException)
            {
                // Awaiters of AwaitCompletion see a cancellation, and the rethrow lets the
                // exception also leave this method.
                _completionSource.TrySetCanceled();
                throw;
            }
            catch (Exception e)
            {
                // Any other failure, including one from the backup, is stored in the completion
                // task and not rethrown.
                _completionSource.TrySetException(e);
            }
        }

        private void HandleMoreInfo()
        {
            // When no link is configured for this key, the click does nothing.
            if (_externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.CriticalErrorTroubleshooting, out var link))
            {
                _linkHandler.OpenLink(link);
            }
        }

        /// <summary>
        /// Moves each subdirectory of the cache into a new folder named by date and time, e.g.
        /// prefix2024_3_5_14_7_9. Parts are not zero-padded, and files directly in the cache root
        /// are not moved.
        /// </summary>
        private void BackupAndCleanAppCachedDirectory()
        {
            // The prefix and the timestamp are joined with no separator. The date comes from
            // DateTime.Today and the time from separate DateTime.Now reads.
            var backupDirectory = string.Format("{0}{1}_{2}_{3}_{4}_{5}_{6}",
                _studioPathInfoManager.CachedAppDataBackupDirectory,
                DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day,
                DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);

            // Created before the loop, so every combined target path below lies inside it.
            _fileSystemService.CreateDirectory(backupDirectory);

            foreach (var directory in _fileSystemService.EnumerateDirectories(_cachedApplicationDataDirectory.Path))
            {
                // Extract the directory name from the full path
                var directoryName = System.IO.Path.GetFileName(directory);
                // Each moved subdirectory keeps its own name inside the backup folder, for example
                // cache/x becomes backup/x.
                var backupPath = System.IO.Path.Combine(backupDirectory, directoryName);

                _fileSystemService.MoveDirectory(directory, backupPath);
            }
        }
    }
}
