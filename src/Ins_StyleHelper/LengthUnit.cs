/*
 * Converts lengths between millimeters, inches and pixels, and maps each unit to its short label
 * and back. Every unit has a factor relative to millimeters, and a conversion divides by the
 * source factor and multiplies by the target factor; pixels are derived from inches at
 * PaperSize_PPI. The float, Vector2 and Vector4 overloads share one rounding rule. Results in
 * pixels are always rounded to whole numbers, while other targets are rounded only when a
 * non-negative digit count is given.
 */
using System;
using UnityEngine;

namespace Ins_StyleHelper
{
    public class LengthUnit
    {
        /// <summary>
        /// The pixel factor reads this static value at each conversion, so changing it changes
        /// every later millimeter-to-pixel or inch-to-pixel result.
        /// </summary>
        public static float PaperSize_PPI = 72f; // PPI: Points Per Inch
        public static float PointsPerInch = 72f;
        public const int DisplayFractionalDigits = 3;
        public const float PaperSize_MmToInches = 0.03937008f; // 1 / 25.4f

        public static string GetUnitString(LengthUnitT type)
        {
            switch (type)
            {
                case LengthUnitT.Inches: return "in";
                case LengthUnitT.Millimeters: return "mm";
                case LengthUnitT.Pixels: return "px";
                // Any value other than the three units throws, unlike GetLengthType, which never
                // throws for an unknown label.
                default: throw new ArgumentOutOfRangeException();
            }
        }
        
        /// <summary>
        /// Matches exactly and case-sensitively against the labels from GetUnitString. Any other
        /// string, including "IN" or an empty string, maps to Pixels, and a null string throws a
        /// NullReferenceException.
        /// </summary>
        public static LengthUnitT GetLengthType(string unitString)
        {
            if (unitString.Equals("in"))
                return LengthUnitT.Inches;
            if (unitString.Equals("mm"))
                return LengthUnitT.Millimeters;
            if (unitString.Equals("px"))
                return LengthUnitT.Pixels;
            return LengthUnitT.Pixels;
        }
        
        /// <summary>
        /// Returns how many of the unit fit in one millimeter: 1 for millimeters, 1/25.4 for
        /// inches, and 72/25.4 (about 2.835) for pixels at the default PaperSize_PPI. An unlisted
        /// unit keeps 1.
        /// </summary>
        private static float GetMultiplier(LengthUnitT type)
        {
            var result = 1f;
            switch (type)
            {
                case LengthUnitT.Inches: result = PaperSize_MmToInches; break;
                case LengthUnitT.Millimeters: break;
                case LengthUnitT.Pixels: result = PaperSize_MmToInches * PaperSize_PPI; break;
            }

            return result;
        }

        /// <summary>
        /// Returns the ratio of the target factor to the source factor. For example, inches to
        /// pixels is 2.835 / 0.03937, which is 72, and pixels to millimeters is about 0.3528.
        /// </summary>
        public static float GetMultiplier(LengthUnitT fromType, LengthUnitT toType)
        {
            if (fromType == toType)
                return 1;
            var fromMultiplier = GetMultiplier(fromType);
            var toMultiplier = GetMultiplier(toType);
            return (1 / fromMultiplier) * toMultiplier;
        }
        
        public static float ConvertUnits(float value, LengthUnitT fromType, LengthUnitT toType, int fractionalDigits = -1)
        {
            var multiplier = GetMultiplier(fromType, toType);
            var result = value * multiplier;
            // Pixel output ignores the requested digits and is rounded to an integer; for example,
            // 10 mm gives 28.35, which becomes 28.
            if (toType == LengthUnitT.Pixels)
                fractionalDigits = 0;
            // Math.Round here rounds half to even, so 2.5 becomes 2 and 3.5 becomes 4. The default
            // of -1 skips rounding altogether.
            if (fractionalDigits >= 0)
                result = (float) Math.Round(result, fractionalDigits);
            return result;
        }

        /// <summary>
        /// The target is always pixels, so the result is a whole number whatever fractionalDigits
        /// says. The reverse helper below keeps fractions unless digits are given.
        /// </summary>
        public static float ConvertUnitsFromMiliToPixel(float value, int fractionalDigits = -1)
        {
            return ConvertUnits(value, LengthUnitT.Millimeters, LengthUnitT.Pixels, fractionalDigits);
        }

        public static float ConvertUnitsFromPixelToMili(float value, int fractionalDigits = -1)
        {
            return ConvertUnits(value, LengthUnitT.Pixels, LengthUnitT.Millimeters, fractionalDigits);
        }
        
        /// <summary>
        /// Works like the float overload, with one multiplier and one rounding rule applied to both
        /// components.
        /// </summary>
        public static Vector2 ConvertUnits(Vector2 value, LengthUnitT fromType, LengthUnitT toType, int fractionalDigits = -1)
        {
            var multiplier = GetMultiplier(fromType, toType);
            var resultX = value.x * multiplier;
            var resultY = value.y * multiplier;
            if (toType == LengthUnitT.Pixels)
                fractionalDigits = 0;
            if (fractionalDigits >= 0)
            {
                resultX = (float) Math.Round(resultX, fractionalDigits);
                resultY = (float) Math.Round(resultY, fractionalDigits);
            }
            return new Vector2(resultX, resultY);
        }

        /// <summary>
        /// Works like the float overload, with one multiplier and one rounding rule applied alike
        /// to all four components.
        /// </summary>
        public static Vector4 ConvertUnits(Vector4 value, LengthUnitT fromType, LengthUnitT toType, int fractionalDigits = -1)
        {
            var multiplier = GetMultiplier(fromType, toType);
            var resultX = value.x * multiplier;
            var resultY = value.y * multiplier;
            var resultZ = value.z * multiplier;
            var resultW = value.w * multiplier;
            if (toType == LengthUnitT.Pixels)
                fractionalDigits = 0;
            if (fractionalDigits >= 0)
            {
                resultX = (float) Math.Round(resultX, fractionalDigits);
                resultY = (float) Math.Round(resultY, fractionalDigits);
                resultZ = (float) Math.Round(resultZ, fractionalDigits);
                resultW = (float) Math.Round(resultW, fractionalDigits);
            }
            return new Vector4(resultX, resultY, resultZ, resultW);
        }
    }
}
