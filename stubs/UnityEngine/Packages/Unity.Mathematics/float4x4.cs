// Stand-in for the engine's Unity.Mathematics package (float4x4), written from the program's calls.
using System;

namespace Unity.Mathematics
{
    /// <summary>A 4x4 float matrix stored as four columns c0..c3 (column vectors, as math.mul expects).</summary>
    [Serializable]
    public partial struct float4x4 : IEquatable<float4x4>
    {
        public float4 c0;
        public float4 c1;
        public float4 c2;
        public float4 c3;

        public static readonly float4x4 identity = new float4x4(
            new float4(1, 0, 0, 0),
            new float4(0, 1, 0, 0),
            new float4(0, 0, 1, 0),
            new float4(0, 0, 0, 1));

        public static readonly float4x4 zero;

        public float4x4(float4 c0, float4 c1, float4 c2, float4 c3)
        {
            this.c0 = c0;
            this.c1 = c1;
            this.c2 = c2;
            this.c3 = c3;
        }

        /// <summary>Arguments in row-major order: m{row}{column}.</summary>
        public float4x4(float m00, float m01, float m02, float m03,
                        float m10, float m11, float m12, float m13,
                        float m20, float m21, float m22, float m23,
                        float m30, float m31, float m32, float m33)
        {
            c0 = new float4(m00, m10, m20, m30);
            c1 = new float4(m01, m11, m21, m31);
            c2 = new float4(m02, m12, m22, m32);
            c3 = new float4(m03, m13, m23, m33);
        }

        /// <summary>Column by index.</summary>
        public float4 this[int index]
        {
            // This getter returns a copy, so a column can't be assigned through the index; the
            // package's indexer returns the column by reference, so m[1] = v works there.
            get
            {
                switch (index)
                {
                    case 0: return c0;
                    case 1: return c1;
                    case 2: return c2;
                    case 3: return c3;
                    default: throw new ArgumentOutOfRangeException(nameof(index));
                }
            }
        }

        public bool Equals(float4x4 other) => c0.Equals(other.c0) && c1.Equals(other.c1) && c2.Equals(other.c2) && c3.Equals(other.c3);

        public override bool Equals(object obj) => obj is float4x4 other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(c0, c1, c2, c3);

        public override string ToString() =>
            $"float4x4({c0.x}f, {c1.x}f, {c2.x}f, {c3.x}f,  {c0.y}f, {c1.y}f, {c2.y}f, {c3.y}f,  {c0.z}f, {c1.z}f, {c2.z}f, {c3.z}f,  {c0.w}f, {c1.w}f, {c2.w}f, {c3.w}f)";
    }
}
