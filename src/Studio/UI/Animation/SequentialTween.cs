/*
 * Plays child tweens one after another on a shared clock. CalculateActiveTween turns the sequence
 * time into the index of the child that owns it and a time local to that child. The sequence
 * duration is the sum of the children's durations. SetTime walks from the previously active child
 * to the new one and finishes each child it passes in the direction of travel, so no child is
 * skipped over. A parallel list of flags records which children have been initialised since the
 * last Init.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Studio.UI.Animation
{
    /// <summary>
    /// Runs tweens one after the other.
    /// </summary>
    public class SequentialTween : PooledTween<SequentialTween>
    {
        private readonly List<Tween> _tweens = new List<Tween>();
        
        /// <summary>
        /// A list of the tweens that have been added to the sequence.
        /// </summary>
        public IReadOnlyList<Tween> Tweens => _tweens;

        /// <summary>
        /// Kept index-aligned with _tweens by Add and ClearState.
        /// </summary>
        private readonly List<bool> _hasInitialized = new List<bool>();
        /// <summary>
        /// SetTime indexes the children starting from this value, so Init has to run first to set
        /// it to a real index.
        /// </summary>
        private int _activeTween = -1;

        /// <summary>
        /// Creates a new sequential tween.
        /// </summary>
        public new static SequentialTween Create()
        {
            return PooledTween<SequentialTween>.Create();
        }

        /// <summary>
        /// Appends a tween to the end of the sequence.
        /// </summary>
        public void Add(Tween tween)
        {
            _tweens.Add(tween);
            _hasInitialized.Add(false);
            InvalidateDuration();
        }

        protected override void ClearState()
        {
            base.ClearState();
            _tweens.Clear();
            _hasInitialized.Clear();
        }

        public override void Init(float time, bool isAtEnd)
        {
            Time = isAtEnd ? Duration : time;
            var tweenIndex = CalculateActiveTween(out var timeForActiveTween, out isAtEnd);
            _activeTween = tweenIndex;
            _tweens[tweenIndex].Init(timeForActiveTween, isAtEnd);
            
            // only the active tween counts as initialized
            for (var i = 0; i < _tweens.Count; i++)
            {
                _hasInitialized[i] = i == tweenIndex;
            }
        }

        public override void SetTime(float time, bool isAtEnd)
        {
            Time = isAtEnd ? Duration : time;
            var newActiveTween = CalculateActiveTween(out var timeForActiveTween, out isAtEnd);

            if (newActiveTween == _activeTween)
            {
                _tweens[_activeTween].SetTime(timeForActiveTween, isAtEnd);
            }
            else if (newActiveTween > _activeTween)
            {
                // Moving forward, each child between the old and the new active index is
                // initialised at its start if it has not been yet, then driven to its end.
                for (var i = _activeTween; i < newActiveTween; i++)
                {
                    if (!_hasInitialized[i])
                    {
                        _tweens[i].Init(0,false);
                        _hasInitialized[i] = true;
                    }
                    
                    _tweens[i].SetTime(_tweens[i].Duration, true);
                }
                
                _activeTween = newActiveTween;
                if (!_hasInitialized[_activeTween])
                {
                    _tweens[_activeTween].Init(0, false);
                    _hasInitialized[_activeTween] = true;
                }
                _tweens[_activeTween].SetTime(timeForActiveTween, isAtEnd);
            }
            else
            {
                // Moving backward, each passed child is initialised at its end if needed, then run
                // back to time 0, which leaves it in its starting state.
                for (var i = _activeTween; i > newActiveTween; i--)
                {
                    if (!_hasInitialized[i])
                    {
                        _tweens[i].Init(_tweens[i].Duration, true);
                        _hasInitialized[i] = true;
                    }
                    _tweens[i].SetTime(0, false);
                }

                _activeTween = newActiveTween;
                if (!_hasInitialized[_activeTween])
                {
                    _tweens[_activeTween].Init(_tweens[_activeTween].Duration, true);
                    _hasInitialized[_activeTween] = true;
                }
                // isAtEnd can only be true for the last child, and a backward move never lands
                // there, so false is passed.
                _tweens[_activeTween].SetTime(timeForActiveTween, false);
            }
        }

        private int CalculateActiveTween(out float timeForActiveTween, out bool isAtEnd)
        {
            // A negative time is pinned to the first child at its start.
            if (Time < 0)
            {
                timeForActiveTween = 0;
                isAtEnd = false;
                return 0;
            }

            if (Time < Duration)
            {
                var remainingTime = Time;
                for (var i = 0; i < _tweens.Count; i++)
                {
                    var tweenDuration = _tweens[i].Duration;
                    // For example, with children of 1, 2 and 3 seconds at time 2.5, the first is
                    // skipped (leaving 1.5) and the second becomes active with local time 1.5.
                    if (remainingTime < tweenDuration)
                    {
                        timeForActiveTween = remainingTime;
                        isAtEnd = false;
                        return i;
                    }
                    else
                    {
                        remainingTime -= tweenDuration;
                    }
                }
            }

            // A time at or beyond the total lands on the last child at its full duration, flagged
            // as at its end.
            timeForActiveTween = _tweens[^1].Duration;
            isAtEnd = true;
            return _tweens.Count - 1;
        }

        public override float CalculateDuration()
        {
            // aggregate duration of all nested tweens
            float totalDuration = 0f;
            foreach (var tween in _tweens)
            {
                totalDuration += tween.Duration;
            }

            // This sum is what the active-child search above walks through, child by child.
            return totalDuration;
        }

        public override void Dispose()
        {
            base.Dispose();
            foreach (var tween in _tweens)
            {
                tween.Dispose();
            }
        }
    }
}
