using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Studio.Common
{
    public static class Math
    {
        /// <summary>
        /// Tolerance for single-precision comparisons and the default rounding step for floats and
        /// vectors.
        /// </summary>
        public const float k_FloatEpsilon = 0.00001f;
        /// <summary>
        /// Close to the square of k_FloatEpsilon, so callers can compare a squared distance against
        /// it without taking a square root.
        /// </summary>
        public const double k_SquaredFloatEpsilon = 9.999999439624929E-11;
        public const double k_DoubleEpsilon = 1.000000013351432E-10;
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Max(double v1, double v2)
        {
            return v1 < v2 ? v2 : v1;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Max(double v1, double v2, double v3)
        {
            return v1 < v2 ? (v2 < v3 ? v3 : v2) : (v1 < v3 ? v3 : v1);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Min(double v1, double v2)
        {
            return v1 > v2 ? v2 : v1;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Min(double v1, double v2, double v3)
        {
            return v1 > v2 ? (v2 > v3 ? v3 : v2) : (v1 > v3 ? v3 : v1);
        }
        
        /// <summary>
        /// True only when the gap is strictly below k_DoubleEpsilon; a gap exactly equal to it
        /// counts as different.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsApproximate(double lhs, double rhs)
        {
            return System.Math.Abs(lhs - rhs) < k_DoubleEpsilon;
        }
        
        /// <summary>
        /// Snaps to the nearest multiple of precision, for example 1.23456 with precision 0.01
        /// gives 1.23. A precision of zero divides by zero, so the result is not finite.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double RoundDouble(double value, double precision = k_DoubleEpsilon)
        {
            return System.Math.Round(value / precision) * precision;
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float Max(float v1, float v2)
        {
            return v1 < v2 ? v2 : v1;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float Max(float v1, float v2, float v3)
        {
            return v1 < v2 ? (v2 < v3 ? v3 : v2) : (v1 < v3 ? v3 : v1);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float Min(float v1, float v2)
        {
            return v1 > v2 ? v2 : v1;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float Min(float v1, float v2, float v3)
        {
            return v1 > v2 ? (v2 > v3 ? v3 : v2) : (v1 > v3 ? v3 : v1);
        }
        
        /// <summary>
        /// Squares the gap in double so a large float difference cannot overflow. The test is
        /// strict, so gaps below about 1e-5 count as equal.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsApproximate(float lhs, float rhs)
        {
            var difference = lhs - rhs;
            return (double)difference * difference < k_SquaredFloatEpsilon;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsApproximate(float lhs, float rhs, float precision)
        {
            var difference = lhs - rhs;
            return (double)difference * difference < (double)precision * precision;
        }

        /// <summary>
        /// Tries float first, then double; when the value fits double but not float, the cast gives
        /// infinity. Text that neither accepts returns 0, which looks the same as a real "0".
        /// Parsing uses the invariant culture, as the physics files are written.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float ParseFloat(string str, float precision = k_FloatEpsilon)
        {
            if (float.TryParse(str, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var value))
            {
                return RoundFloat(value, precision);
            }

            return double.TryParse(str, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var d) ? RoundFloat((float)d, precision) : 0;
        }

        /// <summary>
        /// Rounding happens in float, so the result is near a multiple of precision but not always
        /// exact. Mathf.Round sends halves to the even neighbour.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float RoundFloat(this float value, float precision = k_FloatEpsilon)
        {
            return Mathf.Round(value / precision) * precision;
        }

        /// <summary>
        /// Winding order sets the sign: counter-clockwise p0, p1, p2 and clockwise give opposite
        /// normals. For collinear or repeated points the cross product is zero, and normalizing
        /// gives the zero vector.
        /// </summary>
        public static Vector3 GetNormal(Vector3 p0, Vector3 p1, Vector3 p2)
        {
            return Vector3.Cross(p1 - p0, p2 - p0).normalized;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector4 Vector4Min(Vector4 lhs, Vector4 rhs)
        {
            return new Vector4()
            {
                x = lhs.x < rhs.x ? lhs.x : rhs.x,
                y = lhs.y < rhs.y ? lhs.y : rhs.y,
                z = lhs.z < rhs.z ? lhs.z : rhs.z,
                w = lhs.w < rhs.w ? lhs.w : rhs.w,
            };
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector4 Vector4Max(Vector4 lhs, Vector4 rhs)
        {
            return new Vector4()
            {
                x = lhs.x > rhs.x ? lhs.x : rhs.x,
                y = lhs.y > rhs.y ? lhs.y : rhs.y,
                z = lhs.z > rhs.z ? lhs.z : rhs.z,
                w = lhs.w > rhs.w ? lhs.w : rhs.w,
            };
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 Vector3Min(Vector3 lhs, Vector3 rhs)
        {
            return new Vector3()
            {
                x = lhs.x < rhs.x ? lhs.x : rhs.x,
                y = lhs.y < rhs.y ? lhs.y : rhs.y,
                z = lhs.z < rhs.z ? lhs.z : rhs.z,
            };
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 Vector3Max(Vector3 lhs, Vector3 rhs)
        {
            return new Vector3()
            {
                x = lhs.x > rhs.x ? lhs.x : rhs.x,
                y = lhs.y > rhs.y ? lhs.y : rhs.y,
                z = lhs.z > rhs.z ? lhs.z : rhs.z,
            };
        }
        
        /// <summary>
        /// Measures the Euclidean distance over all components, not each component on its own. Two
        /// vectors can be within precision on every axis and still fail, for example when all four
        /// axes differ by 0.8 * precision.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Vector4IsApproximate(Vector4 lhs, Vector4 rhs, float precision = k_FloatEpsilon)
        {
            var dx = lhs.x - rhs.x;
            var dy = lhs.y - rhs.y;
            var dz = lhs.z - rhs.z;
            var dw = lhs.w - rhs.w;
            return ((double)dx * dx + (double)dy * dy + (double)dz * dz + (double)dw * dw) < (double)precision * precision;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Vector3IsApproximate(Vector3 lhs, Vector3 rhs, float precision = k_FloatEpsilon)
        {
            var dx = lhs.x - rhs.x;
            var dy = lhs.y - rhs.y;
            var dz = lhs.z - rhs.z;
            return ((double)dx * dx + (double)dy * dy + (double)dz * dz) < (double)precision * precision;
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Vector2IsApproximate(Vector2 lhs, Vector2 rhs, float precision = k_FloatEpsilon)
        {
            var dx = lhs.x - rhs.x;
            var dy = lhs.y - rhs.y;
            return ((double)dx * dx + (double)dy * dy) < (double)precision * precision;
        }

        /// <summary>
        /// Compare between two Vector4.
        /// * If lhs is greater than rhs, 1 is returned
        /// * If lhs is less than rhs, -1 is returned
        /// * 0 is returned otherwise
        /// </summary>
        /// <param name="lhs">Vector4 on the LHS</param>
        /// <param name="rhs">Vector4 on the RHS</param>
        /// <param name="precision">The error allowance received</param>
        /// <returns>The comparison result</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int CompareVector4(Vector4 lhs, Vector4 rhs, float precision = k_FloatEpsilon)
        {
            var result = CompareFloat(lhs.x, rhs.x, precision);
            if (result != 0)
            {
                return result;
            }

            result = CompareFloat(lhs.y, rhs.y, precision);
            if (result != 0)
            {
                return result;
            }

            result = CompareFloat(lhs.z, rhs.z, precision);
            if (result != 0)
            {
                return result;
            }

            return CompareFloat(lhs.w, rhs.w, precision);
        }
        
        /// <summary>
        /// Compare between two Vector3.
        /// * If lhs is greater than rhs, 1 is returned
        /// * If lhs is less than rhs, -1 is returned
        /// * 0 is returned otherwise
        /// </summary>
        /// <param name="lhs">Vector3 on the LHS</param>
        /// <param name="rhs">Vector3 on the RHS</param>
        /// <param name="precision">The error allowance received</param>
        /// <returns>The comparison result</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int CompareVector3(Vector3 lhs, Vector3 rhs, float precision = k_FloatEpsilon)
        {
            var result = CompareFloat(lhs.x, rhs.x, precision);
            if (result != 0)
            {
                return result;
            }

            result = CompareFloat(lhs.y, rhs.y, precision);
            if (result != 0)
            {
                return result;
            }

            return CompareFloat(lhs.z, rhs.z, precision);
        }

        /// <summary>
        /// Compare between two Vector2.
        /// * If lhs is greater than rhs, 1 is returned
        /// * If lhs is less than rhs, -1 is returned
        /// * 0 is returned otherwise
        /// </summary>
        /// <param name="lhs">Vector2 on the LHS</param>
        /// <param name="rhs">Vector2 on the RHS</param>
        /// <param name="precision">The error allowance received</param>
        /// <returns>The comparison result</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int CompareVector2(Vector2 lhs, Vector2 rhs, float precision = k_FloatEpsilon)
        {
            var result = CompareFloat(lhs.x, rhs.x, precision);

            return result != 0 ? result : CompareFloat(lhs.y, rhs.y, precision);
        }

        /// <summary>
        /// Compare between two Float.
        /// * If lhs is greater than rhs, 1 is returned
        /// * If lhs is less than rhs, -1 is returned
        /// * 0 is returned otherwise
        /// </summary>
        /// <param name="lhs">Float on the LHS</param>
        /// <param name="rhs">Float on the RHS</param>
        /// <param name="precision">The error allowance received</param>
        /// <returns>The comparison result</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int CompareFloat(float lhs, float rhs, float precision = k_FloatEpsilon)
        {
            var diff = lhs - rhs;
            return (diff < 0 ? diff * -1 : diff) <= precision ? 0 : diff < 0 ? -1 : 1;
        }
    }
}
