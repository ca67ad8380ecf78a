/*
 * Extension methods that wrap a value on a target in a ValueTween and return it as a TweenBuilder.
 * AnimateValue is the single path: it requires at least one endpoint and passes on the getter,
 * setter, interpolator, endpoints, duration and curve. The typed overloads only supply Unity's
 * unclamped lerp for float, Vector2, Vector3 and Color. Two overloads instead drive the setter
 * directly from an AnimationCurve or a Gradient over normalized time.
 */
namespace Studio.UI.Animation
{
    using UnityEngine;

    public static class TweenUtility
    {
        /// <summary>
        /// A null from or to is read through the getter when ValueTween.Init runs, for example from
        /// TweenRunner.Play, not at this point. The getter can therefore be null only when both
        /// endpoints are given. The duration must be above zero, because ValueTween.Create throws
        /// otherwise.
        /// </summary>
        public static TweenBuilder AnimateValue<TTarget, TValue>(this TTarget target, System.Func<TTarget, TValue> getter, System.Action<TTarget, TValue> setter, System.Func<TValue, TValue, float, TValue> lerper, TValue? from, TValue? to, float duration = 1, AnimationCurve curve = null)
            where TValue : struct
            where TTarget : class
        {
            // Check that at least one of from or to is provided.
            if(from == null && to == null)
            {
                throw new System.ArgumentException("At least one of 'from' or 'to' must be provided.");
            }

            return new TweenBuilder(ValueTween<TTarget, TValue>.Create(target, getter, setter, lerper, from, to, duration, curve));
        }

        /// <summary>
        /// With an unclamped lerp, curve values outside 0 to 1 carry the value past its endpoints.
        /// For example, from 0 to 10 with a curve value of 1.2 sets 12.
        /// </summary>
        public static TweenBuilder AnimateFloat<TTarget>(this TTarget target, System.Func<TTarget, float> getter, System.Action<TTarget, float> setter, float? from = null, float? to = null, float duration = 1, AnimationCurve curve = null)
            where TTarget : class
            => AnimateValue(target, getter, setter, Mathf.LerpUnclamped, from, to, duration, curve);

        /// <summary>
        /// Both endpoints, 0 and 1, are non-null, so the null getter is never called. The lerper
        /// ignores them and returns curve.Evaluate(t), where t is elapsed time divided by duration,
        /// because the ValueTween itself gets no curve. For example, duration 2 at time 0.5 sets
        /// curve.Evaluate(0.25).
        /// </summary>
        public static TweenBuilder AnimateFloat<TTarget>(this TTarget target, System.Action<TTarget, float> setter, AnimationCurve curve, float duration = 1)
            where TTarget : class
            => AnimateValue(target, null, setter, (min, max, t) => curve.Evaluate(t), 0f, 1f, duration, null);

        public static TweenBuilder AnimateVector2<TTarget>(this TTarget target, System.Func<TTarget, Vector2> getter, System.Action<TTarget, Vector2> setter, Vector2? from = null, Vector2? to = null, float duration = 1, AnimationCurve curve = null)
            where TTarget : class
            => AnimateValue(target, getter, setter, Vector2.LerpUnclamped, from, to, duration, curve);

        public static TweenBuilder AnimateVector3<TTarget>(this TTarget target, System.Func<TTarget, Vector3> getter, System.Action<TTarget, Vector3> setter, Vector3? from = null, Vector3? to = null, float duration = 1, AnimationCurve curve = null)
            where TTarget : class
            => AnimateValue(target, getter, setter, Vector3.LerpUnclamped, from, to, duration, curve);

        public static TweenBuilder AnimateColor<TTarget>(this TTarget target, System.Func<TTarget, Color> getter, System.Action<TTarget, Color> setter, Color? from = null, Color? to = null, float duration = 1, AnimationCurve curve = null)
            where TTarget : class
            => AnimateValue(target, getter, setter, Color.LerpUnclamped, from, to, duration, curve);

        /// <summary>
        /// This works like the curve overload. The default colors only pass the endpoint check and
        /// are never used, and the setter receives gradient.Evaluate at normalized time.
        /// </summary>
        public static TweenBuilder AnimateColor<TTarget>(this TTarget target, System.Action<TTarget, Color> setter, Gradient gradient, float duration = 1)
            where TTarget : class
            => AnimateValue(target, null, setter, (min, max, t) => gradient.Evaluate(t), default(Color), default(Color), duration, null);
    }
}
