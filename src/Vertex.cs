/*
 * Static helpers that compare floats and vectors within a tolerance.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Studio.BFF;
using Object = UnityEngine.Object;
using Zenject;
using Entry = System.Collections.Generic.KeyValuePair<System.String, System.Collections.Generic.List<System.ValueTuple<System.String/* blitemno */, System.Int32/* part color */>>>;
using PartGroup = System.Collections.Generic.List<System.ValueTuple<string/* blItemNo */, int/* partColor */>>;

public static class Vertex
{
    /// <summary>
    /// Checks equality of two vectors with higher precision and faster method.
    /// </summary>
    public static bool isEqual(Vector3  a, Vector3 b, float precision = 0.001f)
    {
        // Each axis is checked on its own, and the first axis outside the tolerance returns false,
        // so the test is a per-axis box rather than a distance: (0,0,0) and (0.001,0.001,0.001)
        // count as equal.
        if (!FastApproximately(a.x, b.x, precision))
            return false;

        if (!FastApproximately(a.y, b.y, precision))
            return false;

        if (!FastApproximately(a.z, b.z, precision))
            return false;

        return true;
    }

    public static bool FastApproximately(float a, float b, float threshold = 0.001f)
    {
        // The branch takes the absolute difference. The bound is inclusive, so 1.0 and 1.0005
        // match at 0.001, and a NaN on either side never matches.
        return ((a < b) ? (a - b) * -1 : (a - b)) <= threshold;
    }

    public static int FastCompare(float a, float b, float threshold)
    {
        // Values within the threshold compare as 0 and others by sign, so 1.0 against 1.5 at 0.001
        // gives -1.
        if (FastApproximately(a, b, threshold)) return 0;

        return (a < b) ? -1 : 1;
    }
}
