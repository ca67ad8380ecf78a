/*
 * Interpolates one value on a target object over a fixed duration. Create validates the duration
 * and fills a pooled instance. Init sets the clock and reads any missing endpoint from the target,
 * while SetTime only moves the clock. Both then pass the interpolated value to the setter. Time is
 * kept between 0 and the duration, and the tween counts as done once Time reaches the duration.
 */
namespace Studio.UI.Animation
{
    using System;
    using UnityEngine;

    // Tweens a single value.
    public class ValueTween<TTarget, TValue> : PooledTween<ValueTween<TTarget, TValue>> where TValue : struct where TTarget : class
    {
        private Func<TTarget, TValue> _getter;
        private Action<TTarget, TValue> _setter;
        private Func<TValue, TValue, float, TValue> _lerper;
        /// <summary>
        /// A null endpoint is read from the target during Init, and once read it stays set.
        /// </summary>
        private TValue? _fromValue;
        private TValue? _toValue;
        private TTarget _target;
        private float _duration;
        private AnimationCurve _curve;

        public override bool IsDone => Time >= _duration;

        public static ValueTween<TTarget, TValue> Create(TTarget target, Func<TTarget, TValue> getter, Action<TTarget, TValue> setter, Func<TValue, TValue, float, TValue> lerper, TValue? from, TValue? to, float duration, AnimationCurve curve)
        {
            // Rejecting zero and negative durations keeps the Time / _duration division in
            // EstablishValue defined.
            if(duration <= 0)
            {
                throw new ArgumentException("Cannot create a ValueTween with a duration of 0 or less");
            }

            var tween = PooledTween<ValueTween<TTarget, TValue>>.Create();
            tween._target = target;
            tween._getter = getter;
            tween._setter = setter;
            tween._lerper = lerper;
            tween._fromValue = from;
            tween._toValue = to;
            tween._duration = duration;
            tween._curve = curve;
            return tween;
        }

        public override void Init(float time, bool isAtEnd)
        {
            // isAtEnd forces the exact duration; otherwise the time is clamped. For example,
            // duration 2 with time 3 gives 2.
            Time = isAtEnd ? _duration : Mathf.Clamp(time, 0, _duration);

            if(_fromValue == null)
            {
                _fromValue = _getter(_target);
            }

            if(_toValue == null)
            {
                _toValue = _getter(_target);
            }

            EstablishValue();
        }

        public override void SetTime(float time, bool isAtEnd)
        {
            Time = isAtEnd ? _duration : Mathf.Clamp(time, 0, _duration);

            EstablishValue();
        }

        private void EstablishValue()
        {
            // Example: duration 2 at time 0.5 gives t = 0.25, and a curve, if set, remaps t before
            // the lerper runs.
            var t = Time / _duration;
            var tValue = _curve?.Evaluate(t) ?? t;
            var value = _lerper(_fromValue.Value, _toValue.Value, tValue);
            _setter(_target, value);
        }

        public override float CalculateDuration() => _duration;
    }
}
