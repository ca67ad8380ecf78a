/*
 * Finds auto-saved model files in the auto-save directory and, once the user confirms in a dialog,
 * queues them to be opened with true as the queue flag. Nothing happens when auto-recovery is
 * disabled, when the directory is missing or when it holds no .ldr files. The step only adds files
 * to the queue; processing the queue is left to OpenFilesFromQueueStep. It is critical and runs on
 * initial startup.
 */
using System;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Application.Configuration.Path;
using Studio.Application.Services;
using Studio.DataModel.Info;
using Studio.Startup.Initialization;
using Studio.View.Dialogs;
using Zenject;

namespace Studio.Startup.Initialization.Steps
{
    public class QueueRecoveredFilesStep : IInitializationStep
    {
        private readonly IFileSystemService _fileSystemService;
        private readonly StudioPathInfoManager _studioPathInfoManager;
        private readonly BelleMexConfig _belleMexConfig;
        private readonly IOkayDialog.Factory _okayDialogFactory;
        private readonly IQueuedFileOpenService _queuedFileOpenService;
        
        public bool IsCritical => true;
        public bool RequiresInternetConnection => false;
        public Application.Configuration.OptionalFeature? RequiredFeature => default;
        public InitializationType InitializationType => InitializationType.Initial;

        /// <summary>
        /// This constructor takes the config directly; the [Inject] constructor below reads it from
        /// Preferences, and both set the same fields.
        /// </summary>
        public QueueRecoveredFilesStep(IFileSystemService fileSystemService,
                                       StudioPathInfoManager studioPathInfoManager,
                                       BelleMexConfig belleMexConfig,
                                       IOkayDialog.Factory okayDialogFactory,
                                       IQueuedFileOpenService queuedFileOpenService)
        {
            _fileSystemService = fileSystemService;
            _studioPathInfoManager = studioPathInfoManager;
            _belleMexConfig = belleMexConfig;
            _okayDialogFactory = okayDialogFactory;
            _queuedFileOpenService = queuedFileOpenService;
        }
        
        [Inject]
        public QueueRecoveredFilesStep(IFileSystemService fileSystemService,
                                       StudioPathInfoManager studioPathInfoManager,
                                       Preferences preferences,
                                       IOkayDialog.Factory okayDialogFactory,
                                       IQueuedFileOpenService queuedFileOpenService)
        {
            _fileSystemService = fileSystemService;
            _studioPathInfoManager = studioPathInfoManager;
            _belleMexConfig = preferences.BelleMexConfig;
            _okayDialogFactory = okayDialogFactory;
            _queuedFileOpenService = queuedFileOpenService;
        }

        public async UniTask ExecuteAsync(CancellationToken cancellationToken, System.IProgress<BasicProgressData> progress = null)
        {
            // If either the directory check or the auto-recovery flag is false, the step ends
            // before the directory is enumerated.
            var hasAutoSaveFiles = _fileSystemService.DirectoryExists(_studioPathInfoManager.AutoSaveModelDirectory) &&
                                   _belleMexConfig.IsEnableAutoRecovery;
            if (!hasAutoSaveFiles)
                return;
            
            // Only files matching *.ldr are collected, and ToArray takes one snapshot so that the
            // count check and the loop below see the same files.
            var autoSaveFilePaths = _fileSystemService
                .EnumerateFiles(_studioPathInfoManager.AutoSaveModelDirectory, "*.ldr")
                .ToArray();
            
            if (autoSaveFilePaths.Length == 0)
                return;

            // One dialog covers all recovered files; if the user declines, none of them are
            // queued.
            var shouldLoad = await _okayDialogFactory.Create(s_OkayDialogData).AwaitResultAsync();
            if (!shouldLoad)
                return;

            foreach (var autoSaveFilePath in autoSaveFilePaths)
                _queuedFileOpenService.Enqueue(autoSaveFilePath, true);
        }

        /// <summary>
        /// A single static dialog definition is reused by every run of this step.
        /// </summary>
        private static readonly IOkayDialog.InitializationData s_OkayDialogData = new IOkayDialog.InitializationData
        {
            Title = "Auto Recovering",
            Content = "Studio has recovered model file(s).\nClick \"Okay\" to load them."
        };
    }
}
