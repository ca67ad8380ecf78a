using System;

namespace Studio.UI.Animation
{
    /// <summary>
    /// A tween that simply calls a callback when executed. Supports time = 0.
    /// </summary>
    public class CallbackTween : PooledTween<CallbackTween>
    {
        private bool _isPast;

        /// <summary>
        /// The callback to invoke when executed.
        /// </summary>
        public Action Callback { get; set; }

        public override bool IsDone => _isPast;

        /// <summary>
        /// Creates a new callback tween with a given callback.
        /// </summary>
        public static CallbackTween Create(Action callback)
        {
            var tween = Create();
            tween.Callback = callback;
            return tween;
        }

        protected override void ClearState()
        {
            base.ClearState();
            Callback = null;
            _isPast = false;
        }

        /// <summary>
        /// Combines a new callback with the current ones.
        /// </summary>
        public void Add(Action callback)
        {
            Callback += callback;
        }
        
        public override void Init(float time, bool isAtEnd)
        {
            Time = 0;
            // Any time past 0, or the end flag, counts as having passed the callback.
            _isPast = isAtEnd || time > 0;
        }

        public override void SetTime(float time, bool isAtEnd)
        {
            Time = 0;
            var wasPast = _isPast;
            _isPast = isAtEnd || time > 0;

            // Fires on crossing in either direction, so scrubbing back past 0 also invokes the
            // callback.
            if (_isPast != wasPast)
            {
                Callback?.Invoke();
            }
        }

        public override float CalculateDuration()
        {
            return 0;
        }
    }
}
