/*
 * VisualElement extensions that animate scale, opacity and translation through the generic float
 * and Vector2 tweens. Each getter reads the computed resolvedStyle, which is where a missing from
 * or to comes from. Each setter writes the inline style, which takes precedence over stylesheet
 * values. The time argument is the tween's duration.
 */
namespace Studio.UI.Animation
{
    using UnityEngine;
    using UnityEngine.UIElements;

    public static class UIToolkitTweens
    {
        public static TweenBuilder AnimateScale(this VisualElement element, float? from = null, float? to = null, float time = 1, AnimationCurve curve = null)
        {
            return element.AnimateFloat(Util.GetScaleUniform, Util.SetScaleUniform, from, to, time, curve);
        }

        public static TweenBuilder AnimateScale(this VisualElement element, Vector2? from = null, Vector2? to = null, float time = 1, AnimationCurve curve = null)
        {
            return element.AnimateVector2(Util.GetScale, Util.SetScale, from, to, time, curve);
        }

        public static TweenBuilder AnimateOpacity(this VisualElement element, float? from = null, float? to = null, float time = 1, AnimationCurve curve = null)
        {
            return element.AnimateFloat(Util.GetOpacity, Util.SetOpacity, from, to, time, curve);
        }

        public static TweenBuilder AnimateTranslation(this VisualElement element, Vector2? from = null, Vector2? to = null, float time = 1, AnimationCurve curve = null)
        {
            return element.AnimateVector2(Util.GetTranslation, Util.SetTranslation, from, to, time, curve);
        }

        private static class Util
        {
            /// <summary>
            /// Uniform scale reads only the x component and writes that one value to both x and y.
            /// </summary>
            public static float GetScaleUniform(VisualElement element) => element.resolvedStyle.scale.value.x;
            public static void SetScaleUniform(VisualElement element, float value) => element.style.scale = new Vector2(value, value);

            /// <summary>
            /// The Vector3 scale and translate values are narrowed to Vector2, which drops z.
            /// </summary>
            public static Vector2 GetScale(VisualElement element) => element.resolvedStyle.scale.value;
            public static void SetScale(VisualElement element, Vector2 value) => element.style.scale = value;

            public static float GetOpacity(VisualElement element) => element.resolvedStyle.opacity;
            public static void SetOpacity(VisualElement element, float value) => element.style.opacity = value;

            public static Vector2 GetTranslation(VisualElement element) => element.resolvedStyle.translate;
            /// <summary>
            /// Translation is written back as two pixel Length values.
            /// </summary>
            public static void SetTranslation(VisualElement element, Vector2 value) => element.style.translate = new Translate(new Length(value.x), new Length(value.y));
        }
    }
}
