/*
 * Repeats one inner tween a fixed number of times or without end, and can alternate forward and
 * backward passes. The loop keeps its own time and maps it through CalculateTimeInLoop to an
 * iteration index and a time inside the inner tween. SetTime then drives the inner tween across
 * every iteration boundary it passes, so the inner tween sees each pass finish. The duration is
 * the inner duration times the count. An infinite loop has infinite duration and cannot be sent to
 * its end.
 */
using System;
using UnityEngine;

namespace Studio.UI.Animation
{
    /// <summary>
    /// Loops a tween some number of times or indefinitely, playing the tween in reverse as well.
    /// </summary>
    public class LoopTween : PooledTween<LoopTween>
    {
        public bool PingPong { get; private set; }

        public int LoopCount { get; private set; }

        public Tween Tween { get; private set; }

        /// <summary>
        /// Index of the iteration the inner tween is positioned in. It is -1 until Init sets it,
        /// and ClearState resets it to -1 when the instance is reused.
        /// </summary>
        private int _activeIteration = -1;

        public override bool IsDone => LoopCount >= 0 && Time >= Duration;

        /// <summary>
        /// Creates a new looping tween with a given tween, loop count, and the ability to play in reverse.
        /// Set the loop count to -1 to loop forever.
        /// </summary>
        public static LoopTween Create(Tween tween, int loopCount, bool pingPong)
        {
            // A zero-length inner tween is accepted only with a finite count. In that case every
            // positive time takes the end branch of CalculateTimeInLoop, so the division by the
            // inner duration is never reached.
            if (tween.Duration <= 0 && loopCount < 0)
            {
                throw new ArgumentException("Cannot loop a tween with a duration of 0 or less infinitely");
            }
            if (!float.IsFinite(tween.Duration))
            {
                throw new ArgumentException("Cannot loop a tween with infinite duration");
            }
            if (loopCount == 0)
            {
                throw new ArgumentException("Cannot loop a tween 0 times");
            }
            
            var loopTween = Create();
            loopTween.Tween = tween;
            loopTween.LoopCount = loopCount;
            loopTween.PingPong = pingPong;
            return loopTween;
        }

        protected override void ClearState()
        {
            base.ClearState();
            _activeIteration = -1;
        }

        public override void Init(float time, bool isAtEnd)
        {
            if (LoopCount < 0 && isAtEnd)
            {
                throw new InvalidOperationException("Cannot set time to end for infinite loop");
            }

            Time = isAtEnd ? Duration : time;
            // The out parameter replaces isAtEnd with the value meant for the inner tween. It is
            // passed on only for a forward pass, because a pong pass ends at the inner tween's
            // start.
            var timeForTween = CalculateTimeInLoop(out _activeIteration, out var isPong, out isAtEnd);
            Tween.Init(timeForTween, isAtEnd && !isPong);
        }

        public override void SetTime(float time, bool isAtEnd)
        {
            if (LoopCount < 0 && isAtEnd)
            {
                throw new InvalidOperationException("Cannot set time to end for infinite loop");
            }

            Time = isAtEnd ? Duration : time;
            var timeForTween = CalculateTimeInLoop(out var nextIteration, out var isPong, out isAtEnd);

            if (_activeIteration == nextIteration)
            {
                Tween.SetTime(timeForTween, isAtEnd && !isPong);
            }
            else if (nextIteration > _activeIteration)
            {
                // Each crossed boundary is finished before moving on. Without ping-pong the inner
                // tween is driven to its end and then re-initialised at 0. With ping-pong, even
                // iterations end at the inner end and odd ones at its start. For example, going
                // from iteration 0 to 2 calls SetTime(Duration, true) and then SetTime(0, false).
                for (var i = _activeIteration; i < nextIteration; i++)
                {
                    if (!PingPong)
                    {
                        // always play forward
                        Tween.SetTime(Tween.Duration, true);
                        Tween.Init(0, false);
                    }
                    else if (i % 2 == 0)
                    {
                        // join forwards
                        Tween.SetTime(Tween.Duration, true);
                    }
                    else
                    {
                        // join backwards
                        Tween.SetTime(0, false);
                    }
                }

                _activeIteration = nextIteration;
                Tween.SetTime(timeForTween, isAtEnd && !isPong);
            }
            else
            {
                // This mirrors the forward loop while walking down from the active iteration. With
                // ping-pong, an even iteration is run back to 0 and an odd one forward to the
                // inner end.
                for (var i = _activeIteration; i > nextIteration; i--)
                {
                    if (!PingPong)
                    {
                        // always play backwards
                        Tween.SetTime(0, false);
                        Tween.Init(Tween.Duration, true);
                    }
                    else if (i % 2 == 0)
                    {
                        // join backwards
                        Tween.SetTime(0, false);
                    }
                    else
                    {
                        // join forwards
                        Tween.SetTime(Tween.Duration, true);
                    }
                }

                _activeIteration = nextIteration;
                Tween.SetTime(timeForTween, isAtEnd && !isPong);
            }
        }

        private float CalculateTimeInLoop(out int loopIteration, out bool isPong, out bool isAtEnd)
        {
            // end infinite loop or finite loop
            if (LoopCount >= 0 && Time >= Duration)
            {
                // At or past the end, the last iteration is reported. With ping-pong and a count
                // of 3 that is iteration 2, a forward pass, so the inner time is its full
                // duration. A count of 2 ends on a pong pass at inner time 0.
                loopIteration = LoopCount - 1;
                isPong = PingPong && loopIteration % 2 == 1;
                isAtEnd = true;
                return isPong ? 0 : Tween.Duration;
            }

            // start
            if (Time <= 0)
            {
                loopIteration = 0;
                isPong = false;
                isAtEnd = false;
                return 0;
            }

            // some iteration
            loopIteration = Mathf.FloorToInt(Time / Tween.Duration);
            isPong = PingPong && loopIteration % 2 == 1;
            isAtEnd = false;
            if (PingPong)
            {
                // Mathf.PingPong folds the loop time back and forth over the inner duration. For
                // example, inner duration 2 and loop time 3 fall in iteration 1, a pong pass, at
                // inner time 1.
                return Mathf.PingPong(Time, Tween.Duration);
            }

            return Time % Tween.Duration;
        }

        public override float CalculateDuration()
        {
            if (LoopCount < 0) return float.PositiveInfinity;
            return Tween.Duration * LoopCount;
        }

        public override void Dispose()
        {
            base.Dispose();
            Tween.Dispose();
        }
    }
}
