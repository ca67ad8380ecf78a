/*
 * Manages the reference images attached to the loaded file: loading one from disk, adding and
 * removing images, and changing their overlay and opacity. Each change can optionally be recorded
 * as an undo action. Adding or removing an image updates the file's list, marks the file modified
 * and raises the matching event, and additions recorded for undo also report analytics and fire a
 * feature tag signal. Initialize publishes the static Instance and starts a loop that reports
 * usage on each interval while any image is visible. Dispose clears Instance and cancels that
 * loop.
 */
using StudioFeatureTag = Script.Supports.StudioFeatureTag;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using Script.PriviNex.Analytics;
using Script.UndoRedo.Selectables;
using Studio.Application.Actions;
using Studio.Application.Services;
using Studio.Application.Signals;
using Studio.DataModel.BackendData;
using Studio.DataModel.Model;
using UnityEngine;
using Zenject;

namespace Script.Services
{
    public class ReferenceImageService : IReferenceImageService, IInitializable, System.IDisposable
    {
        /// <summary>
        /// Used by the injected constructor; 300 seconds puts five minutes between usage reports.
        /// </summary>
        public const int DefaultLoggingIntervalSeconds = 300;

        /// <summary>
        /// Set in Initialize and cleared in Dispose, so it is null both before and after that span.
        /// </summary>
        public static ReferenceImageService Instance { get; private set; }

        public event System.Action<ReferenceImage> ReferenceImageAdded;
        public event System.Action<ReferenceImage> ReferenceImageRemoved;

        private readonly int _loggingIntervalSeconds;

        private readonly ILoadedFileService _loadedFileService;
        private readonly IStudioAnalyticsService _studioAnalyticsService;
        private readonly SignalBus _signalBus;
        /// <summary>
        /// Created in the constructor, then cancelled, disposed and set to null in Dispose.
        /// </summary>
        private System.Threading.CancellationTokenSource _loggingCancellationTokenSource;
        private readonly global::UndoRedo.IActionTrackingService _actionTrackingService;

        /// <summary>
        /// This is the constructor Zenject uses; it forwards to the other one with the default
        /// interval.
        /// </summary>
        [Inject]
        public ReferenceImageService(ILoadedFileService loadedFileService, IStudioAnalyticsService studioAnalyticsService,
            global::UndoRedo.IActionTrackingService actionTrackingService, SignalBus signalBus) : this(loadedFileService, studioAnalyticsService,
            actionTrackingService, signalBus, DefaultLoggingIntervalSeconds)
        {
        }

        /// <summary>
        /// Lets the caller choose the interval in seconds, which the usage loop multiplies by 1000
        /// to get its delay in milliseconds.
        /// </summary>
        public ReferenceImageService(ILoadedFileService loadedFileService, IStudioAnalyticsService studioAnalyticsService,
            global::UndoRedo.IActionTrackingService actionTrackingService, SignalBus signalBus, int loggingIntervalSeconds)
        {
            _loadedFileService = loadedFileService;
            _studioAnalyticsService = studioAnalyticsService;
            _actionTrackingService = actionTrackingService;
            _signalBus = signalBus;
            _loggingIntervalSeconds = loggingIntervalSeconds;

            _loggingCancellationTokenSource = new System.Threading.CancellationTokenSource();
        }

        /// <summary>
        /// Reads the whole file into memory, so a missing or unreadable path throws here. The
        /// returned image is not yet added to the file.
        /// </summary>
        public ReferenceImage LoadReferenceImage(string imagePath)
        {
            // Read the texture in as bytes
            var textureData = File.ReadAllBytes(imagePath);

            // Create the Reference Data
            var referenceImage = new ReferenceImage()
            {
                ImageName = Path.GetFileName(imagePath),
                TextureData = textureData
            };

            // Load the texture and fill out metadata
            referenceImage.LoadTexture();

            // Set the initial position (put it slightly below the ground since textures don't double sided)
            var position = new Vector3(0, referenceImage.LocalSize.y * referenceImage.Scale.y * -0.5f, 0);
            // LoadTexture must run first because it fills LocalSize. For example, a LocalSize.y of
            // 2 with Scale.y 1 places the image at y = -1.
            referenceImage.Position = position;

            return referenceImage;
        }

        /// <summary>
        /// Requires a loaded file. The event fires before IsModified is set and before any undo
        /// action is recorded.
        /// </summary>
        public void AddReferenceImage(ReferenceImage referenceImage, UndoType undoType)
        {
            // Add the new Reference image to the file
            _loadedFileService.LoadedFile.ReferenceImages.Add(referenceImage);
            ReferenceImageAdded?.Invoke(referenceImage);
            _loadedFileService.LoadedFile.IsModified = true;

            // UndoType.None skips the undo entry, the analytics report and the feature signal
            // together; SubAction marks the entry as part of a larger action.
            if (undoType != UndoType.None)
            {
                var undoAction = new AddReferenceImageAction(referenceImage, this);
                undoAction.IsSubAction = undoType == UndoType.SubAction;
                _actionTrackingService.AddAction(undoAction);

                _studioAnalyticsService?.ReportAnalyticsEvent(new AddReferenceImageAnalyticsEvent());

                _signalBus.Fire(new FeatureTagActivatedSignal(StudioFeatureTag.ReferenceImages));
            }
        }

        /// <summary>
        /// Returns false and does nothing for an empty sequence. Otherwise the undo action is
        /// recorded before any texture is unloaded or any image is removed.
        /// </summary>
        public bool RemoveReferenceImages(IEnumerable<ReferenceImage> referenceImages, UndoType undoType)
        {
            if (!referenceImages.Any())
            {
                return false;
            }

            if (undoType != UndoType.None)
            {
                var undoAction = new RemoveReferenceImageAction(referenceImages, this);
                undoAction.IsSubAction = undoType == UndoType.SubAction;
                _actionTrackingService.AddAction(undoAction);
            }

            // ToList copies the sequence first, so a caller can pass the file's own list while
            // this loop removes items from it.
            foreach (var referenceImage in referenceImages.ToList())
            {
                referenceImage.UnloadTexture();
                _loadedFileService.LoadedFile.ReferenceImages.Remove(referenceImage);
                ReferenceImageRemoved?.Invoke(referenceImage);
                _loadedFileService.LoadedFile.IsModified = true;
                // Removed images are also dropped from the selection, which requires
                // SelectionManager.Instance to exist.
                SelectionManager.Instance.RemoveFromSelection(referenceImage);
            }

            return true;
        }

        /// <summary>
        /// Returns false without recording undo when every image already has the value, which is
        /// also the result for an empty sequence.
        /// </summary>
        public bool SetReferenceImageOverlay(IEnumerable<ReferenceImage> referenceImages, bool value,
            UndoType undoType)
        {
            if (referenceImages.All(r => r.IsOverlay == value))
            {
                return false;
            }

            if (undoType != UndoType.None)
            {
                var undoAction = new ChangeReferenceImageOverlayAction(referenceImages, value);
                undoAction.IsSubAction = undoType == UndoType.SubAction;
                _actionTrackingService.AddAction(undoAction);
            }

            foreach (var reference in referenceImages)
            {
                reference.IsOverlay = value;
            }

            return true;
        }

        /// <summary>
        /// Uses exact float equality, so 0.5 against 0.5000001 counts as a change.
        /// </summary>
        public bool SetReferenceImageOpacity(IEnumerable<ReferenceImage> referenceImages, float value,
            UndoType undoType)
        {
            if (referenceImages.All(r => r.Opacity == value))
            {
                return false;
            }

            if (undoType != UndoType.None)
            {
                var undoAction = new ChangeReferenceImageOpacityAction(referenceImages, value);
                undoAction.IsSubAction = undoType == UndoType.SubAction;
                _actionTrackingService.AddAction(undoAction);
            }

            foreach (var reference in referenceImages)
            {
                reference.Opacity = value;
            }

            return true;
        }

        /// <summary>
        /// Returns the file's live list rather than a copy, and requires a loaded file.
        /// </summary>
        public IReadOnlyList<ReferenceImage> GetLoadedFileReferenceImages()
        {
            return _loadedFileService.LoadedFile.ReferenceImages;
        }

        /// <summary>
        /// Reports once at the start if any visible image exists, then again after each interval,
        /// passing the interval length with the event. Cancelling the token ends the loop.
        /// </summary>
        private async UniTask LogUsageIntermittently(System.Threading.CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                // Checks both the loaded file and its list for null, because the loop keeps
                // running when no file is open.
                if (_loadedFileService.LoadedFile?.ReferenceImages?.Any(r => !r.IsHidden) == true)
                {
                    _studioAnalyticsService?.ReportAnalyticsEvent(new WorkWithReferenceImageAnalyticsEvent(_loggingIntervalSeconds));
                }

                try
                {
                    await UniTask.Delay(_loggingIntervalSeconds * 1000, false, PlayerLoopTiming.Update, cancellationToken);
                }
                catch (System.Threading.Tasks.TaskCanceledException) { }
            }
        }

        public void Initialize()
        {
            Instance = this;

            // Forget starts the loop without awaiting it.
            LogUsageIntermittently(_loggingCancellationTokenSource.Token).Forget();
        }

        public void Dispose()
        {
            Instance = null;

            // Cancel is called before Dispose so the pending delay sees the cancellation.
            _loggingCancellationTokenSource.Cancel();
            _loggingCancellationTokenSource.Dispose();
            _loggingCancellationTokenSource = null;
        }
    }
}
