using UnityEngine;

namespace Ins_StyleHelper
{
    public class SubmodelPreview
    {
        public const float ITEM_SCALE_BASE = 2f;
        /// <summary>
        /// These read the exponent consts declared below; that is fine because consts are resolved
        /// at compile time. Range 0.125 to 8.
        /// </summary>
        public static readonly float ITEM_SCALE_MIN = Mathf.Pow(ITEM_SCALE_BASE, ITEM_SCALE_EXPONENT_MIN);
        public static readonly float ITEM_SCALE_MAX = Mathf.Pow(ITEM_SCALE_BASE, ITEM_SCALE_EXPONENT_MAX);
        public const float ITEM_SCALE_EXPONENT_MIN = -3f;
        public const float ITEM_SCALE_EXPONENT_MAX = 3f;

        // Sub Model Preview Slider 값 <-> 축소 및 확대 배율 계산
        public static float CalculateSliderValueFromScale(float scale)
        {
            // Clamps to 0.125..8 before taking the log, so the slider stays in 0..1. For example,
            // scale 2 gives 1/6 + 0.5 = 0.667 (rounded).
            scale = Mathf.Max(ITEM_SCALE_MIN, Mathf.Min(scale, ITEM_SCALE_MAX));
            // Sub Model Preview Slider 값(0~1f)의 0.5 를 배율 1 로 변환 하기 위함 (log2(1) = 0)
            // Sub Model Preview Slider 값(0~1f) (log2(min)/6 + 0.5 -> log2(max)/6 + 0.5)
            return Mathf.Log(scale, ITEM_SCALE_BASE) / (ITEM_SCALE_EXPONENT_MAX - ITEM_SCALE_EXPONENT_MIN) + 0.5f;
        }

        /// <summary>
        /// Inverse of the above. For example, slider 0.25 gives 2^-1.5 = 0.35 (rounded). The result is rounded
        /// to two decimals, so it does not exactly round-trip, and input is not clamped.
        /// </summary>
        public static float CalculateScaleFromSliderValue(float sliderValue)
        {
            var valueStep = (sliderValue - 0.5f) * (ITEM_SCALE_EXPONENT_MAX - ITEM_SCALE_EXPONENT_MIN);

            return (float) System.Math.Round(Mathf.Pow(ITEM_SCALE_BASE, valueStep), 2);
        }
    }
}
