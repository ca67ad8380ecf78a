/*
 * Runs a set of child tweens side by side under one clock. Init and SetTime pass the same time to
 * every child. The combined duration is that of the longest child. Add appends a child and drops
 * the cached duration so it is recomputed on the next read. Disposing the container also disposes
 * each child.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Studio.UI.Animation
{
    /// <summary>
    /// Runs multiple tweens simultaneously.
    /// </summary>
    public class ConcurrentTween : PooledTween<ConcurrentTween>
    {
        private readonly List<Tween> _tweens = new List<Tween>();
        
        /// <summary>
        /// A list of the tweens that have been added.
        /// </summary>
        public IReadOnlyList<Tween> Tweens => _tweens;

        /// <summary>
        /// Creates a new concurrent tween.
        /// </summary>
        public new static ConcurrentTween Create()
        {
            return PooledTween<ConcurrentTween>.Create();
        }

        /// <summary>
        /// Adds a tween to the concurrent list.
        /// </summary>
        public void Add(Tween tween)
        {
            _tweens.Add(tween);
            InvalidateDuration();
        }

        protected override void ClearState()
        {
            base.ClearState();
            _tweens.Clear();
        }

        public override void Init(float time, bool isAtEnd)
        {
            Time = isAtEnd ? Duration : time;
            
            foreach (var tween in _tweens)
            {
                // A child shorter than the current time is told it has reached its end. For
                // example, at time 2 a child lasting 1.5 gets isAtEnd true, while a child lasting
                // 3 gets false.
                tween.Init(time, isAtEnd || Time >= tween.Duration);
            }
        }

        public override void SetTime(float time, bool isAtEnd)
        {
            Time = isAtEnd ? Duration : time;

            foreach (var tween in _tweens)
            {
                // The same rule holds when moving, so a child that has already finished is kept
                // pinned at its end.
                tween.SetTime(time, isAtEnd || Time >= tween.Duration);
            }
        }

        public override float CalculateDuration()
        {
            float maxDuration = 0;
            foreach (var tween in _tweens)
            {
                maxDuration = Mathf.Max(maxDuration, tween.Duration);
            }

            return maxDuration;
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
