/*
 * Opens model files one at a time, in the order they were enqueued. Enqueue records an Item in the
 * queue and its completion source in _pending. StartProcessingQueue launches a loop that dequeues
 * each item, asks the file-loading service to open it, and waits until a FileFullyLoadedSignal
 * completes that item. WaitForAllCurrentFilesToBeOpenedAsync awaits whichever sources are pending
 * at the moment it is called, and Dispose cancels the loop. Each collection is guarded by its own
 * lock.
 */
using Cysharp.Threading.Tasks;
using Script.Services;
using Studio.Application.Services;
using Studio.Application.Signals.FileState;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using Zenject;

namespace Services
{
    public class QueuedFileOpenService : IQueuedFileOpenService
    {
        private readonly IFileLoadingService _fileLoadingService;
        private readonly SignalBus _signalBus;
        private readonly Queue<Item> _filePaths = new();
        /// <summary>
        /// Holds completion sources for items that are queued or being opened; each is removed once
        /// its item finishes, fails or is cancelled.
        /// </summary>
        private readonly List<UniTaskCompletionSource> _pending = new();

        private CancellationTokenSource _cancellationTokenSource;
        private bool _isProcessingQueue;


        public QueuedFileOpenService(IFileLoadingService fileLoadingService, SignalBus signalBus)
        {
            _fileLoadingService = fileLoadingService;
            _signalBus = signalBus;
        }

        /// <summary>
        /// Both locks are taken, always in the order queue then pending, so an item is never
        /// visible in the queue before its source is in _pending.
        /// </summary>
        public void Enqueue(string filePath, bool setModified)
        {
            // Could also be done as an atomic operation but tbh this shouldn't be called often and it won't matter much if it's slow.
            lock (_filePaths)
            lock (_pending)
            {
                var item = new Item(filePath, setModified);
                _filePaths.Enqueue(item);
                _pending.Add(item.CompletionSource);
            }
        }

        public void StartProcessingQueue()
        {
            // The flag is never cleared, so a second call throws even after Dispose.
            if (_isProcessingQueue)
            {
                throw new System.InvalidOperationException("Queue processing has already been started.");
            }

            _isProcessingQueue = true;
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();
            ProcessQueueAsync(_cancellationTokenSource.Token).Forget();
        }

        public UniTask WaitForAllCurrentFilesToBeOpenedAsync()
        {
            lock (_pending)
            {
                // The array is a snapshot, so later Enqueue or Remove calls do not change the
                // awaited set. With nothing pending, WhenAll over an empty set completes at once.
                return UniTask.WhenAll(_pending.ToArray().Select(f => f.Task));
            }
        }

        private async UniTask ProcessQueueAsync(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                Item? item = null;

                // Could also be done as an atomic operation but tbh this shouldn't be called often and it won't matter much if it's slow.
                lock (_filePaths) // Remember to lock in Enqueue too!
                {
                    if (_filePaths.TryDequeue(out Item dequeuedItem))
                    {
                        item = dequeuedItem;
                    }
                }

                if (!item.HasValue)
                {
                    // An empty queue is polled every 100 ms, and cancellation during this wait
                    // throws out of the loop.
                    await UniTask.Delay(100, cancellationToken: cancellationToken);
                    continue;
                }

                try
                {
                    await ProcessItemAsync(item.Value, cancellationToken);
                }
                catch (System.OperationCanceledException)
                {
                    // Cancellation is rethrown to end the loop, while any other failure is only
                    // logged and the loop moves on to the next item.
                    throw;
                }
                catch (System.Exception e)
                {
                    Debug.LogException(new System.Exception("Exception occurred while opening file", e));
                }

                // Waits one frame between files.
                await UniTask.Yield(cancellationToken);
            }
        }

        private async UniTask ProcessItemAsync(Item item, CancellationToken cancellationToken)
        {
            // Any FileFullyLoadedSignal completes the current item, because the signal's contents
            // are not checked.
            void HandleFileFullyLoaded() => item.CompletionSource.TrySetResult();

            try
            {
                // The subscription is made before the open call, so a signal fired synchronously
                // during OpenModelByPath is not missed.
                _signalBus.Subscribe<FileFullyLoadedSignal>(HandleFileFullyLoaded);
                _fileLoadingService.OpenModelByPath(item.FilePath, item.SetModified);
                // Attaching the token lets Dispose end this wait even if the signal never arrives.
                await item.CompletionSource.Task.AttachExternalCancellation(cancellationToken);
            }
            catch (System.OperationCanceledException)
            {
                // The source is marked cancelled or faulted before rethrowing, so callers awaiting
                // it are released instead of waiting forever.
                item.CompletionSource.TrySetCanceled();
                throw;
            }
            catch (System.Exception e)
            {
                item.CompletionSource.TrySetException(e);
                throw;
            }
            finally
            {
                // Runs on every outcome, dropping the handler so it cannot complete a later item,
                // and removing the source from _pending.
                _signalBus.TryUnsubscribe<FileFullyLoadedSignal>(HandleFileFullyLoaded);
                // Could also be done as an atomic operation but tbh this shouldn't be called often and it won't matter much if it's slow.
                lock (_pending) // Remember to lock in Enqueue too!
                {
                    _pending.Remove(item.CompletionSource);
                }
            }
        }

        public void Dispose()
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
        }
        
        /// <summary>
        /// Copies of this struct share one completion source, so the copy kept in the queue and the
        /// one in _pending complete together.
        /// </summary>
        private struct Item
        {
            public string FilePath { get; }
            public bool SetModified { get; }
            public UniTaskCompletionSource CompletionSource { get; }

            public Item(string filePath, bool setModified)
            {
                FilePath = filePath;
                SetModified = setModified;
                CompletionSource = new();
            }
        }
    }
}
