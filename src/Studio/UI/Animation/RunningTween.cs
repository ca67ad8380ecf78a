using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Studio.UI.Animation
{
    /// <summary>
    /// Represents a running instance of a <see cref="Tween"/> that can be paused, reset, etc.
    /// </summary>
    public abstract class RunningTween : IDisposable
    {
        protected Action AwaitCallback { get; set; }
        protected CancellationToken CancellationToken { get; set; }
        protected TweenCancellationAction CancellationAction { get; set; }
        protected bool AutoDispose { get; set; }
        
        /// <summary>
        /// Whether this tween is currently running.
        /// </summary>
        public abstract bool IsRunning { get; }
        
        /// <summary>
        /// True if this tween has finished playing.
        /// </summary>
        public abstract bool IsDone { get; }
        
        /// <summary>
        /// True if the desired cancellation action has been triggered.
        /// </summary>
        public abstract bool IsCancelled { get; }
        
        /// <summary>
        /// Play this tween.
        /// </summary>
        public abstract void Play();
        
        /// <summary>
        /// Pause this tween.
        /// </summary>
        public abstract void Pause();
        
        /// <summary>
        /// Reset this tween back to its starting position.
        /// </summary>
        public abstract void Reset();
        
        /// <summary>
        /// Complete the tween, meaning it is set to its end state.
        /// </summary>
        public abstract void Complete();
        
        /// <summary>
        /// Dispose this tween. Disposed tweens can no longer be used.
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// Causes the tween to respond to a <see cref="CancellationToken"/>. When the token is cancelled,
        /// the desired action is taken.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token to watch.</param>
        /// <param name="action">The desired action to perform when the token is cancelled. Defaults to
        /// <see cref="TweenCancellationAction.Reset"/>.</param>
        /// <returns>This, for chaining.</returns>
        public RunningTween UseCancellationToken(CancellationToken cancellationToken, TweenCancellationAction action = TweenCancellationAction.Reset)
        {
            CancellationToken = cancellationToken;
            CancellationAction = action;
            return this;
        }
        
        /// <summary>
        /// Tells the tween to dispose itself when it reaches the desired cancellation action.
        /// </summary>
        /// <param name="value">True or false.</param>
        /// <returns>This, for chaining.</returns>
        public RunningTween UseAutoDispose(bool value)
        {
            AutoDispose = value;
            return this;
        }
            
        /// <summary>
        /// Gets the awaiter for this tween.
        /// </summary>
        public Awaiter GetAwaiter()
        {
            return new Awaiter(this);
        }
        
        /// <summary>
        /// The awaiter for a running tween.
        /// </summary>
        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly RunningTween _tween;

            public bool IsCompleted => _tween.IsDone;
            
            public Awaiter(RunningTween tween)
            {
                _tween = tween;
            }

            public void OnCompleted(Action continuation)
            {
                // An already cancelled tween runs the continuation at once, and GetResult then
                // throws.
                if (_tween.IsDone || _tween.IsCancelled)
                {
                    continuation();
                }
                else
                {
                    // Continuations pile up until the subclass invokes AwaitCallback.
                    _tween.AwaitCallback += continuation;
                }
            }

            public void UnsafeOnCompleted(Action continuation)
            {
                OnCompleted(continuation);
            }

            public void GetResult()
            {
                // Cancellation surfaces to the awaiting code as OperationCanceledException.
                if (_tween.IsCancelled)
                {
                    throw new OperationCanceledException();
                }
            }
        }
    }
}
