namespace Studio.UI.Animation
{
    using System.Collections.Generic;
    using System.Threading;
    using Cysharp.Threading.Tasks;
    using UnityEngine;
    using UnityEngine.Pool;

    // Runs and updates any number of tweens until they reach the end of their duration.
    public class TweenRunner : MonoBehaviour, ITweenRunner
    {
        /// <summary>
        /// Tweens updated every frame. Entries are removed in place during Update by compaction.
        /// </summary>
        private readonly List<RunningTweenImpl> _tweens = new();
        /// <summary>
        /// Handles are pooled, up to 10000 kept.
        /// </summary>
        private readonly ObjectPool<RunningTweenImpl> _runningTweenPool = new(() => new RunningTweenImpl(), maxSize: 10000);

        public RunningTween Play(Tween tween)
        {
            // Initialises from time 0 so that a missing from or to value is read from the target
            // at play time, not at build time.
            tween.Init(0, false);
            var runningTween = _runningTweenPool.Get();
            runningTween.Init(this, tween);
            runningTween.Play();
            return runningTween;
        }

        private void Update()
        {
            // Iterate through all running tweens and cancel them if the cancellation token is set.
            var removedCount = 0;
            // Compacts in one pass. Kept tweens shift left by the number removed so far, and the
            // tail is trimmed afterwards, avoiding O(n²) RemoveAt calls.
            for(var i = 0; i < _tweens.Count; i++)
            {
                var t = _tweens[i];
                if(t.Update())
                {
                    removedCount++;
                }
                else
                {
                    _tweens[i - removedCount] = t;
                }
            }

            if(removedCount > 0)
            {
                _tweens.RemoveRange(_tweens.Count - removedCount, removedCount);
            }
        }

        private class RunningTweenImpl : RunningTween
        {
            private Tween _tween;
            private TweenRunner _runner;
            private bool _isRunning;
            private bool _cancelled;

            public override bool IsRunning => _isRunning;
            public override bool IsDone => _tween.IsDone;
            public override bool IsCancelled => _cancelled;

            public void Init(TweenRunner runner, Tween tween)
            {
                _runner = runner;
                _tween = tween;
                _isRunning = false;
                _cancelled = false;
                // Reset to defaults because the instance may be a reused one. Cancellation falls
                // back to resetting the tween, and auto-dispose is on.
                CancellationToken = default;
                CancellationAction = TweenCancellationAction.Reset;
                AwaitCallback = null;
                AutoDispose = true;
            }

            public override void Play()
            {
                if(_isRunning)
                {
                    return;
                }

                // Play is idempotent, so the handle is never added to the update list twice.
                _runner._tweens.Add(this);
                _isRunning = true;
            }

            public override void Pause()
            {
                if(!_isRunning)
                {
                    return;
                }

                _runner._tweens.Remove(this);
                _isRunning = false;
            }

            /// <summary>
            /// Rewinds even when paused. Only a running handle leaves the update list.
            /// </summary>
            public override void Reset()
            {
                _tween.SetTime(0, false);

                if(!_isRunning)
                {
                    return;
                }

                _runner._tweens.Remove(this);
                _isRunning = false;
            }

            public override void Complete()
            {
                // Jumps to the end even when not running. The await callback and auto-dispose only
                // fire if it was running.
                _tween.SetTime(_tween.Duration, true);

                if(!_isRunning)
                {
                    return;
                }

                _runner._tweens.Remove(this);
                _isRunning = false;

                // Set the TCS as completed:
                AwaitCallback?.Invoke();

                // Dispose of the tween if automatic disposal is enabled:
                if(AutoDispose)
                {
                    _tween.Dispose();
                }
            }

            public override void Dispose()
            {
                if(_tween == null)
                {
                    return;
                }

                if(_isRunning)
                {
                    _runner._tweens.Remove(this);
                }

                // Dispose of the tween.
                _tween.Dispose();
            }

            /// <summary>
            /// Called from Update, which removes the handle through its return value. For that
            /// reason Cancel does not touch _tweens.
            /// </summary>
            private void Cancel()
            {
                _cancelled = true;

                switch(CancellationAction)
                {
                    case TweenCancellationAction.Complete:
                        _tween.SetTime(_tween.Duration, true);
                        break;
                    case TweenCancellationAction.Reset:
                        _tween.SetTime(0, false);
                        break;
                    default:
                        // Do nothing
                        break;
                }

                // Set it as paused so we don't remove it again.
                _isRunning = false;

                // Set the TCS as completed:
                AwaitCallback?.Invoke();

                if(AutoDispose)
                {
                    Dispose();
                }
            }

            // Returns true if the tween is completed or cancelled.
            public bool Update()
            {
                // Check if the tween has reached the end of its duration or has been cancelled.
                if(!_tween.IsDone)
                {
                    // Check if the cancellation token was set.
                    if(CancellationToken.IsCancellationRequested)
                    {
                        Cancel();
                        return true;
                    }
                }

                // Update the tween's time.
                var newTime = _tween.Time + Time.deltaTime;
                // The end flag is passed once the time reaches the duration, so the tween snaps
                // exactly to its final value.
                _tween.SetTime(newTime, newTime >= _tween.Duration);

                // Check if the tween is done.
                if(_tween.IsDone)
                {
                    // Tween is done set it as no longer running.
                    _isRunning = false;

                    // Set the TCS as completed:
                    AwaitCallback?.Invoke();

                    // Dispose of the tween if automatic disposal is enabled:
                    if(AutoDispose)
                    {
                        Dispose();
                    }

                    return true;
                }

                return false;
            }
        }
    }
}
