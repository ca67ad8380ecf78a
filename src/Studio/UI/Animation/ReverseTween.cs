using UnityEngine;

namespace Studio.UI.Animation
{
    /// <summary>
    /// Plays a tween in reverse.
    /// </summary>
    public class ReverseTween : PooledTween<ReverseTween>
    {
        /// <summary>
        /// The tween to play in reverse.
        /// </summary>
        public Tween Tween { get; private set; }

        /// <summary>
        /// Returns a tween that plays the given tween backwards.
        /// </summary>
        public static ReverseTween Create(Tween tween)
        {
            var reverseTween = Create();
            reverseTween.Tween = tween;
            return reverseTween;
        }
        
        public override void Init(float time, bool isAtEnd)
        {
            Time = isAtEnd ? Duration : time;
            // The inner tween counts as at its end when this one is at its start, because time
            // runs backwards.
            Tween.Init(CalculateReverseTime(), time <= 0 && !isAtEnd);
        }

        public override void SetTime(float time, bool isAtEnd)
        {
            Time = isAtEnd ? Duration : time;
            Tween.SetTime(CalculateReverseTime(), time <= 0 && !isAtEnd);
        }

        private float CalculateReverseTime()
        {
            // For example with a 2-second tween, a reverse time of 0.5 puts the inner tween at
            // 1.5.
            return Duration - Time;
        }

        public override float CalculateDuration()
        {
            return Tween.Duration;
        }

        public override void Dispose()
        {
            base.Dispose();
            Tween.Dispose();
        }
    }
}
