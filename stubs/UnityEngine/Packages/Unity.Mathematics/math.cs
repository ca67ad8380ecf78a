// Stand-in for the engine's Unity.Mathematics package (math), written from the program's calls.
#pragma warning disable CS8981 // the package's own lower-case type names
using System;

namespace Unity.Mathematics
{
    /// <summary>The math functions the program calls, computed in single precision.</summary>
    public static class math
    {
        /// <summary>Smallest positive normal float; normalizesafe treats shorter vectors as zero.</summary>
        public const float FLT_MIN_NORMAL = 1.175494351e-38F;

        public static float sqrt(float x) => MathF.Sqrt(x);

        public static float rsqrt(float x) => 1.0f / MathF.Sqrt(x);

        public static float abs(float x) => MathF.Abs(x);

        public static float max(float x, float y) => x > y ? x : y;

        public static int max(int x, int y) => x > y ? x : y;

        public static float min(float x, float y) => x < y ? x : y;

        public static int min(int x, int y) => x < y ? x : y;

        public static float floor(float x) => MathF.Floor(x);

        /// <summary>Rounds to the nearest integer, halves to even.</summary>
        public static float round(float x) => MathF.Round(x);

        public static float2 round(float2 x) => new float2(round(x.x), round(x.y));

        public static float3 round(float3 x) => new float3(round(x.x), round(x.y), round(x.z));

        public static float4 round(float4 x) => new float4(round(x.x), round(x.y), round(x.z), round(x.w));

        public static float dot(float2 x, float2 y) => x.x * y.x + x.y * y.y;

        public static float dot(float3 x, float3 y) => x.x * y.x + x.y * y.y + x.z * y.z;

        public static float dot(float4 x, float4 y) => x.x * y.x + x.y * y.y + x.z * y.z + x.w * y.w;

        public static float3 cross(float3 x, float3 y) =>
            new float3(x.y * y.z - x.z * y.y, x.z * y.x - x.x * y.z, x.x * y.y - x.y * y.x);

        public static float lengthsq(float2 x) => dot(x, x);

        public static float lengthsq(float3 x) => dot(x, x);

        public static float lengthsq(float4 x) => dot(x, x);

        public static float length(float2 x) => MathF.Sqrt(dot(x, x));

        public static float length(float3 x) => MathF.Sqrt(dot(x, x));

        public static float length(float4 x) => MathF.Sqrt(dot(x, x));

        public static float distance(float2 x, float2 y) => length(y - x);

        public static float distance(float3 x, float3 y) => length(y - x);

        public static float3 normalize(float3 x) => rsqrt(dot(x, x)) * x;

        /// <summary>Unit vector, or defaultvalue when x is too short to normalize.</summary>
        public static float2 normalizesafe(float2 x, float2 defaultvalue = default)
        {
            var len = dot(x, x);
            return len > FLT_MIN_NORMAL ? x * rsqrt(len) : defaultvalue;
        }

        public static float3 normalizesafe(float3 x, float3 defaultvalue = default)
        {
            var len = dot(x, x);
            return len > FLT_MIN_NORMAL ? x * rsqrt(len) : defaultvalue;
        }

        public static float4 normalizesafe(float4 x, float4 defaultvalue = default)
        {
            var len = dot(x, x);
            return len > FLT_MIN_NORMAL ? x * rsqrt(len) : defaultvalue;
        }

        /// <summary>Component of a along ontoB.</summary>
        public static float3 project(float3 a, float3 ontoB) => dot(a, ontoB) / dot(ontoB, ontoB) * ontoB;

        /// <summary>Matrix times column vector.</summary>
        public static float4 mul(float4x4 a, float4 b) => a.c0 * b.x + a.c1 * b.y + a.c2 * b.z + a.c3 * b.w;

        public static float4x4 mul(float4x4 a, float4x4 b) =>
            new float4x4(mul(a, b.c0), mul(a, b.c1), mul(a, b.c2), mul(a, b.c3));

        /// <summary>Rotates v by q.</summary>
        public static float3 mul(quaternion q, float3 v)
        {
            var t = 2 * cross(q.value.xyz, v);
            return v + q.value.w * t + cross(q.value.xyz, t);
        }

        public static quaternion mul(quaternion a, quaternion b)
        {
            var x = a.value;
            var y = b.value;
            return new quaternion(
                x.w * y.x + x.x * y.w + x.y * y.z - x.z * y.y,
                x.w * y.y + x.y * y.w + x.z * y.x - x.x * y.z,
                x.w * y.z + x.z * y.w + x.x * y.y - x.y * y.x,
                x.w * y.w - x.x * y.x - x.y * y.y - x.z * y.z);
        }

        public static float4x4 transpose(float4x4 v) =>
            new float4x4(
                new float4(v.c0.x, v.c1.x, v.c2.x, v.c3.x),
                new float4(v.c0.y, v.c1.y, v.c2.y, v.c3.y),
                new float4(v.c0.z, v.c1.z, v.c2.z, v.c3.z),
                new float4(v.c0.w, v.c1.w, v.c2.w, v.c3.w));

        /// <summary>General 4x4 inverse; a singular matrix gives non-finite values.</summary>
        public static float4x4 inverse(float4x4 m)
        {
            // System.Numerics stores m{row}{column}; mapping element to element keeps the inverse exact
            // whatever the vector convention, because inverse(transpose(m)) == transpose(inverse(m)).
            var n = new System.Numerics.Matrix4x4(
                m.c0.x, m.c1.x, m.c2.x, m.c3.x,
                m.c0.y, m.c1.y, m.c2.y, m.c3.y,
                m.c0.z, m.c1.z, m.c2.z, m.c3.z,
                m.c0.w, m.c1.w, m.c2.w, m.c3.w);
            if (!System.Numerics.Matrix4x4.Invert(n, out var r))
            {
                // When System.Numerics cannot invert the matrix, this stub sets every element to
                // positive infinity. Unity.Mathematics instead multiplies the cofactors by the
                // reciprocal of a zero determinant, so a singular matrix there gives a mix of
                // infinities and NaN.
                r = new System.Numerics.Matrix4x4(
                    float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity,
                    float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity,
                    float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity,
                    float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            }
            return new float4x4(
                r.M11, r.M12, r.M13, r.M14,
                r.M21, r.M22, r.M23, r.M24,
                r.M31, r.M32, r.M33, r.M34,
                r.M41, r.M42, r.M43, r.M44);
        }
    }
}
