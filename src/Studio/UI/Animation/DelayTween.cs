namespace Studio.UI.Animation
{
    /// <summary>
    /// Waits for a given duration to complete.
    /// </summary>
    public class DelayTween : PooledTween<DelayTween>
    {
        private float _duration;
        
        /// <summary>
        /// The desired duration of the tween.
        /// </summary>
        public float Duration
        {
            get => _duration;
            set
            {
                _duration = value;
                // The cached base Duration must be recomputed after this changes.
                InvalidateDuration();
            }
        }

        /// <summary>
        /// Creates a tween that waits for a given duration. 
        /// </summary>
        public static DelayTween Create(float duration)
        {
            var tween = Create();
            tween.Duration = duration;
            return tween;
        }
        
        public override void Init(float time, bool isAtEnd)
        {
            Time = isAtEnd ? Duration : time;
        }

        public override void SetTime(float time, bool isAtEnd)
        {
            Time = isAtEnd ? Duration : time;
        }

        public override float CalculateDuration()
        {
            return _duration;
        }
    }
}
