/*
 * Wraps a tween in a small value type so it can be composed with fluent calls, such as looping,
 * reversing, concurrent and sequential grouping, callbacks and delays, and then played on a runner
 * or disposed. Each builder keeps the tween's version from when it was created. Play and each
 * composing call check that stored version against the tween and then increment the tween's
 * version, so a used builder copy no longer matches and only the builder it returned is current. A
 * null tween is the empty builder: Loop and Reverse style calls return empty, the Add calls start
 * from the other side or from a new tween, and only Play rejects it.
 */
namespace Studio.UI.Animation
{
    using System;

    public struct TweenBuilder : IDisposable
    {
        /// <summary>
        /// The tween's version read at construction, or 0 for an empty builder.
        /// </summary>
        private readonly int _version;
        private readonly Tween _tween;

        /// <summary>
        /// Equivalent to default: there is no tween and the version is 0, so Play throws and
        /// Dispose does nothing.
        /// </summary>
        public static readonly TweenBuilder Empty = new(null);

        public TweenBuilder(Tween tween)
        {
            _tween = tween;
            _version = tween?.Version ?? 0;
        }

        public RunningTween Play(ITweenRunner runner)
        {
            if(_tween == null)
            {
                throw new InvalidOperationException("Cannot play an empty tween.");
            }

            // The increment happens before the runner receives the tween, so calling Play again on
            // this same copy meets a version that no longer matches.
            _tween.CheckVersion(_version);
            _tween.IncrementVersion();
            return runner.Play(_tween);
        }

        public void Dispose()
        {
            if(_tween == null)
            {
                return;
            }

            // Dispose checks the version but does not increment it, so only a current builder can
            // dispose the tween.
            _tween.CheckVersion(_version);
            _tween.Dispose();
        }

        public TweenBuilder Loop(int loops)
        {
            _tween?.CheckVersion(_version);
            _tween?.IncrementVersion();
            // The result is a new LoopTween around the tween. LoopForever and PingPongForever pass
            // -1 as the count, and the PingPong variants pass true for the final flag.
            return _tween != null ? new TweenBuilder(LoopTween.Create(_tween, loops, false)) : default;
        }

        public TweenBuilder LoopForever()
        {
            _tween?.CheckVersion(_version);
            _tween?.IncrementVersion();
            return _tween != null ? new TweenBuilder(LoopTween.Create(_tween, -1, false)) : default(TweenBuilder);
        }

        public TweenBuilder PingPong(int pingPongCount = 2)
        {
            _tween?.CheckVersion(_version);
            _tween?.IncrementVersion();
            return _tween != null ? new TweenBuilder(LoopTween.Create(_tween, pingPongCount, true)) : default(TweenBuilder);
        }

        public TweenBuilder PingPongForever()
        {
            _tween?.CheckVersion(_version);
            _tween?.IncrementVersion();
            return _tween != null ? new TweenBuilder(LoopTween.Create(_tween, -1, true)) : default(TweenBuilder);
        }

        public TweenBuilder Reverse()
        {
            _tween?.CheckVersion(_version);
            _tween?.IncrementVersion();
            return _tween != null ? new TweenBuilder(ReverseTween.Create(_tween)) : default(TweenBuilder);
        }

        public TweenBuilder AddConcurrent(in TweenBuilder other)
        {
            // If the other tween is empty, then we don't need to do anything.
            _tween?.CheckVersion(_version);
            // Both sides are checked and incremented before any null test, so both builders are
            // used up even when one of them is empty. When both are empty, the result is an empty
            // builder.
            other._tween?.CheckVersion(other._version);
            _tween?.IncrementVersion();
            other._tween?.IncrementVersion();

            if(_tween == null)
            {
                return new TweenBuilder(other._tween);
            }

            if(other._tween == null)
            {
                return new TweenBuilder(_tween);
            }

            // Chains are flattened here: a.AddConcurrent(b).AddConcurrent(c) appends c to the
            // ConcurrentTween built for a and b instead of nesting a new one. If other is itself
            // concurrent, it joins as a single child.
            if(_tween is ConcurrentTween ct)
            {
                // If the current tween is a concurrent tween, then we can just add the other tween to it.
                ct.Add(other._tween);
                return new TweenBuilder(ct);
            }

            // Otherwise, we need to create a new concurrent tween and add both tweens to it.
            ct = ConcurrentTween.Create();
            ct.Add(_tween);
            ct.Add(other._tween);
            return new TweenBuilder(ct);
        }

        public TweenBuilder AddSequential(in TweenBuilder other)
        {
            // If the other tween is empty, then we don't need to do anything.
            _tween?.CheckVersion(_version);
            other._tween?.CheckVersion(other._version);
            _tween?.IncrementVersion();
            other._tween?.IncrementVersion();

            if(_tween == null)
            {
                return new TweenBuilder(other._tween);
            }

            if(other._tween == null)
            {
                return new TweenBuilder(_tween);
            }

            // This flattens chains the same way, so a.AddSequential(b).AddSequential(c) gives one
            // sequence whose three steps run in that order.
            if(_tween is SequentialTween st)
            {
                // If the current tween is a sequential tween, then we can just add the other tween to it.
                st.Add(other._tween);
                return new TweenBuilder(st);
            }

            st = SequentialTween.Create();
            st.Add(_tween);
            st.Add(other._tween);
            return new TweenBuilder(st);
        }

        public TweenBuilder AddCallback(Action callback)
        {
            _tween?.CheckVersion(_version);
            _tween?.IncrementVersion();

            if(_tween == null)
            {
                return new TweenBuilder(CallbackTween.Create(callback));
            }

            // Consecutive callbacks collapse into one CallbackTween. For example, calling
            // AddCallback twice on a plain tween gives a sequence of that tween followed by a
            // single CallbackTween that holds both actions.
            if(_tween is CallbackTween ct)
            {
                ct.Add(callback);
                return new TweenBuilder(ct);
            }

            if(_tween is SequentialTween st)
            {
                // Only the final step can absorb the callback, which keeps trailing callbacks
                // together in one step.
                if(st.Tweens.Count > 0 && st.Tweens[^1] is CallbackTween ct2)
                {
                    ct2.Add(callback);
                    ct2.IncrementVersion(); // Increments the version of the last tween in the sequence.
                }
                else
                {
                    st.Add(CallbackTween.Create(callback));
                }

                return new TweenBuilder(st);
            }

            st = SequentialTween.Create();
            st.Add(_tween);
            st.Add(CallbackTween.Create(callback));
            return new TweenBuilder(st);
        }

        public TweenBuilder AddDelay(float duration)
        {
            _tween?.CheckVersion(_version);
            _tween?.IncrementVersion();

            if(_tween == null)
            {
                return new TweenBuilder(DelayTween.Create(duration));
            }

            if(_tween is DelayTween dt)
            {
                // Example: a builder over a 1-second DelayTween given AddDelay(0.5) returns that
                // same DelayTween, now lasting 1.5 seconds.
                dt.Duration += duration;
                return new TweenBuilder(dt);
            }

            if(_tween is SequentialTween st)
            {
                // Example: a sequence that ends in a 0.5-second delay, given AddDelay(0.25),
                // extends that delay to 0.75 instead of appending a step. InvalidateDuration
                // follows because the sequence's length changed without going through Add.
                if(st.Tweens.Count > 0 && st.Tweens[^1] is DelayTween dt2)
                {
                    dt2.Duration += duration;
                    dt2.IncrementVersion(); // Increments the version of the last tween in the sequence.
                    st.InvalidateDuration();
                }
                else
                {
                    st.Add(DelayTween.Create(duration));
                }

                return new TweenBuilder(st);
            }

            st = SequentialTween.Create();
            st.Add(_tween);
            st.Add(DelayTween.Create(duration));
            return new TweenBuilder(st);
        }

        /// <summary>
        /// Exposes the wrapped tween without checking or changing its version.
        /// </summary>
        public static class TestUtility
        {
            public static Tween GetTween(TweenBuilder tweenBuilder) => tweenBuilder._tween;
        }
    }
}
