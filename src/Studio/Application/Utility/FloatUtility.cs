/*
 * Treats two floats as equal when they differ by strictly less than epsilon, 0.0001 by default.
 */
using UnityEngine;

namespace Studio.Application.Utility
{
    public static class FloatUtility
    {
        public static bool IsFloatEqual(float a, float b, float epsilon = 0.0001f)
        {
            return Mathf.Abs(a - b) < epsilon;
        }
    }
}
