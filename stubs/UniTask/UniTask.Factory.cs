// Stand-in for UniTask (Cysharp.Threading.Tasks), written from the program's calls: the frame waits,
// delays and thread switches. Frame waits resume on the engine's player-loop thread, at the given
// timing of a later frame.
using System;
using System.Diagnostics;
using System.Threading;

namespace Cysharp.Threading.Tasks
{
    public readonly partial struct UniTask
    {
        private static UniTask FromCanceled(CancellationToken cancellationToken)
        {
            var promise = new Promise();
            promise.TrySetCanceled(cancellationToken);
            return new UniTask(promise);
        }

        /// <summary>Runs check once per frame at the timing until it completes the returned task.</summary>
        private static UniTask EveryFrame(PlayerLoopTiming timing, CancellationToken cancellationToken, Func<Promise, bool> check)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return FromCanceled(cancellationToken);
            }
            var promise = new Promise();
            UniTaskPlayerLoop.Add(timing, () =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    promise.TrySetCanceled(cancellationToken);
                    return false;
                }
                bool done;
                try
                {
                    done = check(promise);
                }
                catch (Exception e)
                {
                    promise.TrySetException(e);
                    return false;
                }
                if (done)
                {
                    promise.TrySetResult();
                }
                return !done;
            });
            return new UniTask(promise);
        }

        /// <summary>
        /// This overload and Yield(timing) return a UniTask here, whereas in UniTask they return a
        /// YieldAwaitable. The overloads that take a cancellation token return a UniTask in both.
        /// </summary>
        public static UniTask Yield()
        {
            return Yield(PlayerLoopTiming.Update, CancellationToken.None);
        }

        public static UniTask Yield(CancellationToken cancellationToken)
        {
            return Yield(PlayerLoopTiming.Update, cancellationToken);
        }

        public static UniTask Yield(PlayerLoopTiming timing, CancellationToken cancellationToken = default)
        {
            return EveryFrame(timing, cancellationToken, _ => true);
        }

        public static UniTask NextFrame()
        {
            return NextFrame(PlayerLoopTiming.Update, CancellationToken.None);
        }

        public static UniTask NextFrame(CancellationToken cancellationToken)
        {
            return NextFrame(PlayerLoopTiming.Update, cancellationToken);
        }

        public static UniTask NextFrame(PlayerLoopTiming timing, CancellationToken cancellationToken = default)
        {
            var startFrame = UniTaskPlayerLoop.FrameCount;
            return EveryFrame(timing, cancellationToken, _ => UniTaskPlayerLoop.FrameCount != startFrame);
        }

        public static UniTask WaitForEndOfFrame()
        {
            return Yield(PlayerLoopTiming.LastPostLateUpdate, CancellationToken.None);
        }

        public static UniTask DelayFrame(int delayFrameCount, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            if (delayFrameCount < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(delayFrameCount), "Delay frame count must not be negative.");
            }
            var passed = 0;
            var lastFrame = UniTaskPlayerLoop.FrameCount;
            return EveryFrame(delayTiming, cancellationToken, _ =>
            {
                var frame = UniTaskPlayerLoop.FrameCount;
                if (frame != lastFrame)
                {
                    lastFrame = frame;
                    passed++;
                }
                return passed >= delayFrameCount;
            });
        }

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            return Delay(TimeSpan.FromMilliseconds(millisecondsDelay), ignoreTimeScale, delayTiming, cancellationToken);
        }

        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            return Delay(delayTimeSpan, ignoreTimeScale ? DelayType.UnscaledDeltaTime : DelayType.DeltaTime, delayTiming, cancellationToken);
        }

        public static UniTask Delay(int millisecondsDelay, DelayType delayType, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            return Delay(TimeSpan.FromMilliseconds(millisecondsDelay), delayType, delayTiming, cancellationToken);
        }

        public static UniTask Delay(TimeSpan delayTimeSpan, DelayType delayType, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            if (delayTimeSpan < TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(delayTimeSpan), "Delay must not be negative.");
            }
            if (delayType == DelayType.Realtime)
            {
                var stopwatch = Stopwatch.StartNew();
                return EveryFrame(delayTiming, cancellationToken, _ => stopwatch.Elapsed >= delayTimeSpan);
            }
            // Game time: the frame times of the frames that pass after the call are added up.
            var seconds = delayTimeSpan.TotalSeconds;
            var elapsed = 0.0;
            var lastFrame = UniTaskPlayerLoop.FrameCount;
            var unscaled = delayType == DelayType.UnscaledDeltaTime;
            return EveryFrame(delayTiming, cancellationToken, _ =>
            {
                var frame = UniTaskPlayerLoop.FrameCount;
                if (frame != lastFrame)
                {
                    lastFrame = frame;
                    elapsed += unscaled ? UniTaskPlayerLoop.UnscaledDeltaTime : UniTaskPlayerLoop.DeltaTime;
                }
                return elapsed >= seconds;
            });
        }

        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            return EveryFrame(timing, cancellationToken, _ => predicate());
        }

        public static UniTask WaitWhile(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            return EveryFrame(timing, cancellationToken, _ => !predicate());
        }

        /// <summary>Resumes on the player-loop thread: at once when already there, else at the next Update.</summary>
        public static UniTask SwitchToMainThread(CancellationToken cancellationToken = default)
        {
            return SwitchToMainThread(PlayerLoopTiming.Update, cancellationToken);
        }

        public static UniTask SwitchToMainThread(PlayerLoopTiming timing, CancellationToken cancellationToken = default)
        {
            if (UniTaskPlayerLoop.IsMainThread)
            {
                return cancellationToken.IsCancellationRequested ? FromCanceled(cancellationToken) : CompletedTask;
            }
            return Yield(timing, cancellationToken);
        }

        /// <summary>Resumes on a thread-pool thread.</summary>
        public static UniTask SwitchToThreadPool()
        {
            var promise = new Promise();
            ThreadPool.UnsafeQueueUserWorkItem(_ => promise.TrySetResult(), null);
            return new UniTask(promise);
        }
    }
}
