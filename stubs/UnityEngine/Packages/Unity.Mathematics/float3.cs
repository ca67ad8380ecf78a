// Stand-in for the engine's Unity.Mathematics package (float3), written from the program's calls.
using System;

namespace Unity.Mathematics
{
    /// <summary>A vector of three floats with component-wise arithmetic.</summary>
    [Serializable]
    public partial struct float3 : IEquatable<float3>, IFormattable
    {
        public float x;
        public float y;
        public float z;

        public static readonly float3 zero;

        public float3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float3(float v)
        {
            this.x = v;
            this.y = v;
            this.z = v;
        }

        public float3(float2 xy, float z)
        {
            x = xy.x;
            y = xy.y;
            this.z = z;
        }

        public static implicit operator float3(float v) => new float3(v);

        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static float3 operator +(float3 a, float b) => new float3(a.x + b, a.y + b, a.z + b);

        public static float3 operator +(float a, float3 b) => new float3(a + b.x, a + b.y, a + b.z);

        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static float3 operator -(float3 a, float b) => new float3(a.x - b, a.y - b, a.z - b);

        public static float3 operator -(float a, float3 b) => new float3(a - b.x, a - b.y, a - b.z);

        public static float3 operator *(float3 a, float3 b) => new float3(a.x * b.x, a.y * b.y, a.z * b.z);

        public static float3 operator *(float3 a, float b) => new float3(a.x * b, a.y * b, a.z * b);

        public static float3 operator *(float a, float3 b) => new float3(a * b.x, a * b.y, a * b.z);

        public static float3 operator /(float3 a, float3 b) => new float3(a.x / b.x, a.y / b.y, a.z / b.z);

        public static float3 operator /(float3 a, float b) => new float3(a.x / b, a.y / b, a.z / b);

        public static float3 operator /(float a, float3 b) => new float3(a / b.x, a / b.y, a / b.z);

        public static float3 operator -(float3 v) => new float3(-v.x, -v.y, -v.z);

        public static implicit operator float3(int3 v) => new float3(v.x, v.y, v.z);

        public float2 xy => new float2(x, y);

        /// <summary>The vector itself, as the package's swizzle.</summary>
        public float3 xyz
        {
            get => this;
            set => this = value;
        }

        public bool Equals(float3 other) => x == other.x && y == other.y && z == other.z;

        public override bool Equals(object obj) => obj is float3 other && Equals(other);

        /// <summary>
        /// System.HashCode.Combine is seeded at random for each process, so this hash differs
        /// between runs, unlike the package's GetHashCode, which is a fixed math.hash of the
        /// components.
        /// </summary>
        public override int GetHashCode() => System.HashCode.Combine(x, y, z);

        public override string ToString() => $"float3({x}f, {y}f, {z}f)";

        public string ToString(string format, IFormatProvider formatProvider) => $"float3({x.ToString(format, formatProvider)}f, {y.ToString(format, formatProvider)}f, {z.ToString(format, formatProvider)}f)";
    }
}
