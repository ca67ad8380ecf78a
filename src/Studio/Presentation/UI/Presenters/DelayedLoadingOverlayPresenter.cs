/*
 * Shows a loading overlay only when an operation outlasts a delay, so brief operations show
 * nothing. Each ShowAfterDelay call returns its own PendingLoadingOverlay handle, which starts a
 * real-time timer and asks the factory for an overlay once the timer ends. Disposing the handle
 * cancels the timer and closes the overlay if one was created. Callers dispose the handle when
 * their work ends, for example with a using block.
 */
using Cysharp.Threading.Tasks;
using Studio.View.Overlay;
using System;
using System.Threading;

namespace Studio.Presentation.UI.Presenters
{
    public class DelayedLoadingOverlayPresenter : IDelayedLoadingOverlayPresenter
    {
        private class PendingLoadingOverlay : IDisposable
        {
            private ILoadingOverlayView _loadingOverlayView;
            private bool _isDisposed;
            private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

            public PendingLoadingOverlay(
                ILoadingOverlayView.Factory loadingOverlayFactory,
                string labelText,
                TimeSpan delay
            )
            {
                ShowAfterDelayAsync(loadingOverlayFactory, labelText, delay).Forget();
            }

            public void Dispose()
            {
                if (_isDisposed)
                {
                    return;
                }

                // The flag is set before cancelling, so a second Dispose returns early and the
                // pending delay also sees the handle as disposed.
                _isDisposed = true;
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource.Dispose();

                // Still null if Dispose came before the delay ended, in which case nothing was
                // ever shown.
                _loadingOverlayView?.Close();
                _loadingOverlayView = null;
            }

            private async UniTaskVoid ShowAfterDelayAsync(
                ILoadingOverlayView.Factory loadingOverlayFactory,
                string labelText,
                TimeSpan delay
            )
            {
                // A realtime delay ignores Time.timeScale. SuppressCancellationThrow turns the
                // cancellation from Dispose into a true result instead of an exception.
                var isCanceled = await UniTask.Delay(delay, DelayType.Realtime, PlayerLoopTiming.Update, _cancellationTokenSource.Token)
                    .SuppressCancellationThrow();

                // Either signal means the handle was disposed during the wait, so no overlay is
                // created.
                if (isCanceled || _isDisposed)
                {
                    return;
                }

                _loadingOverlayView = loadingOverlayFactory.Create(labelText);
            }
        }

        /// <summary>
        /// With 300 ms, an operation that finishes in 200 ms never shows an overlay.
        /// </summary>
        public static readonly TimeSpan DefaultShowDelay = TimeSpan.FromMilliseconds(300);

        private readonly ILoadingOverlayView.Factory _loadingOverlayFactory;

        public DelayedLoadingOverlayPresenter(ILoadingOverlayView.Factory loadingOverlayFactory)
        {
            _loadingOverlayFactory = loadingOverlayFactory;
        }

        public IDisposable ShowAfterDelay(string labelText)
        {
            return ShowAfterDelay(labelText, DefaultShowDelay);
        }

        public IDisposable ShowAfterDelay(string labelText, TimeSpan delay)
        {
            return new PendingLoadingOverlay(_loadingOverlayFactory, labelText, delay);
        }
    }
}
