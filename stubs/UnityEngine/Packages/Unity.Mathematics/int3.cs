// Stand-in for the engine's Unity.Mathematics package (int3), written from the program's calls.
using System;

namespace Unity.Mathematics
{
    /// <summary>A vector of three ints; division truncates toward zero like int division.</summary>
    [Serializable]
    public partial struct int3 : IEquatable<int3>, IFormattable
    {
        public int x;
        public int y;
        public int z;

        public static readonly int3 zero;

        public int3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public int3(int v)
        {
            this.x = v;
            this.y = v;
            this.z = v;
        }

        public static implicit operator int3(int v) => new int3(v);

        public static int3 operator +(int3 a, int3 b) => new int3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static int3 operator +(int3 a, int b) => new int3(a.x + b, a.y + b, a.z + b);

        public static int3 operator +(int a, int3 b) => new int3(a + b.x, a + b.y, a + b.z);

        public static int3 operator -(int3 a, int3 b) => new int3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static int3 operator -(int3 a, int b) => new int3(a.x - b, a.y - b, a.z - b);

        public static int3 operator -(int a, int3 b) => new int3(a - b.x, a - b.y, a - b.z);

        public static int3 operator *(int3 a, int3 b) => new int3(a.x * b.x, a.y * b.y, a.z * b.z);

        public static int3 operator *(int3 a, int b) => new int3(a.x * b, a.y * b, a.z * b);

        public static int3 operator *(int a, int3 b) => new int3(a * b.x, a * b.y, a * b.z);

        public static int3 operator /(int3 a, int3 b) => new int3(a.x / b.x, a.y / b.y, a.z / b.z);

        public static int3 operator /(int3 a, int b) => new int3(a.x / b, a.y / b, a.z / b);

        public static int3 operator /(int a, int3 b) => new int3(a / b.x, a / b.y, a / b.z);

        public static int3 operator -(int3 v) => new int3(-v.x, -v.y, -v.z);

        /// <summary>Truncates each component toward zero.</summary>
        public static explicit operator int3(float3 v) => new int3((int)v.x, (int)v.y, (int)v.z);

        public bool Equals(int3 other) => x == other.x && y == other.y && z == other.z;

        public override bool Equals(object obj) => obj is int3 other && Equals(other);

        /// <summary>
        /// System.HashCode.Combine is seeded at random for each process, so this hash differs
        /// between runs, unlike the package's GetHashCode, which is a fixed math.hash of the
        /// components.
        /// </summary>
        public override int GetHashCode() => System.HashCode.Combine(x, y, z);

        public override string ToString() => $"int3({x}, {y}, {z})";

        public string ToString(string format, IFormatProvider formatProvider) => $"int3({x.ToString(format, formatProvider)}, {y.ToString(format, formatProvider)}, {z.ToString(format, formatProvider)})";
    }
}
