// Stand-in for the engine's Unity.Mathematics package (float2), written from the program's calls.
using System;

namespace Unity.Mathematics
{
    /// <summary>A vector of two floats with component-wise arithmetic.</summary>
    [Serializable]
    public partial struct float2 : IEquatable<float2>, IFormattable
    {
        public float x;
        public float y;

        public static readonly float2 zero;

        public float2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float2(float v)
        {
            this.x = v;
            this.y = v;
        }

        public static implicit operator float2(float v) => new float2(v);

        public static float2 operator +(float2 a, float2 b) => new float2(a.x + b.x, a.y + b.y);

        public static float2 operator +(float2 a, float b) => new float2(a.x + b, a.y + b);

        public static float2 operator +(float a, float2 b) => new float2(a + b.x, a + b.y);

        public static float2 operator -(float2 a, float2 b) => new float2(a.x - b.x, a.y - b.y);

        public static float2 operator -(float2 a, float b) => new float2(a.x - b, a.y - b);

        public static float2 operator -(float a, float2 b) => new float2(a - b.x, a - b.y);

        public static float2 operator *(float2 a, float2 b) => new float2(a.x * b.x, a.y * b.y);

        public static float2 operator *(float2 a, float b) => new float2(a.x * b, a.y * b);

        public static float2 operator *(float a, float2 b) => new float2(a * b.x, a * b.y);

        public static float2 operator /(float2 a, float2 b) => new float2(a.x / b.x, a.y / b.y);

        public static float2 operator /(float2 a, float b) => new float2(a.x / b, a.y / b);

        public static float2 operator /(float a, float2 b) => new float2(a / b.x, a / b.y);

        public static float2 operator -(float2 v) => new float2(-v.x, -v.y);

        public static implicit operator float2(int2 v) => new float2(v.x, v.y);

        public bool Equals(float2 other) => x == other.x && y == other.y;

        public override bool Equals(object obj) => obj is float2 other && Equals(other);

        /// <summary>
        /// System.HashCode.Combine is seeded at random for each process, so this hash differs
        /// between runs, unlike the package's GetHashCode, which is a fixed math.hash of the
        /// components.
        /// </summary>
        public override int GetHashCode() => System.HashCode.Combine(x, y);

        public override string ToString() => $"float2({x}f, {y}f)";

        public string ToString(string format, IFormatProvider formatProvider) => $"float2({x.ToString(format, formatProvider)}f, {y.ToString(format, formatProvider)}f)";
    }
}
