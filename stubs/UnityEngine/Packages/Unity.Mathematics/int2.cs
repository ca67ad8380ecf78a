// Stand-in for the engine's Unity.Mathematics package (int2), written from the program's calls.
using System;

namespace Unity.Mathematics
{
    /// <summary>A vector of two ints; division truncates toward zero like int division.</summary>
    [Serializable]
    public partial struct int2 : IEquatable<int2>, IFormattable
    {
        public int x;
        public int y;

        public static readonly int2 zero;

        public int2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public int2(int v)
        {
            this.x = v;
            this.y = v;
        }

        public static implicit operator int2(int v) => new int2(v);

        public static int2 operator +(int2 a, int2 b) => new int2(a.x + b.x, a.y + b.y);

        public static int2 operator +(int2 a, int b) => new int2(a.x + b, a.y + b);

        public static int2 operator +(int a, int2 b) => new int2(a + b.x, a + b.y);

        public static int2 operator -(int2 a, int2 b) => new int2(a.x - b.x, a.y - b.y);

        public static int2 operator -(int2 a, int b) => new int2(a.x - b, a.y - b);

        public static int2 operator -(int a, int2 b) => new int2(a - b.x, a - b.y);

        public static int2 operator *(int2 a, int2 b) => new int2(a.x * b.x, a.y * b.y);

        public static int2 operator *(int2 a, int b) => new int2(a.x * b, a.y * b);

        public static int2 operator *(int a, int2 b) => new int2(a * b.x, a * b.y);

        public static int2 operator /(int2 a, int2 b) => new int2(a.x / b.x, a.y / b.y);

        public static int2 operator /(int2 a, int b) => new int2(a.x / b, a.y / b);

        public static int2 operator /(int a, int2 b) => new int2(a / b.x, a / b.y);

        public static int2 operator -(int2 v) => new int2(-v.x, -v.y);

        /// <summary>Truncates each component toward zero.</summary>
        public static explicit operator int2(float2 v) => new int2((int)v.x, (int)v.y);

        public bool Equals(int2 other) => x == other.x && y == other.y;

        public override bool Equals(object obj) => obj is int2 other && Equals(other);

        /// <summary>
        /// System.HashCode.Combine is seeded at random for each process, so this hash differs
        /// between runs, unlike the package's GetHashCode, which is a fixed math.hash of the
        /// components.
        /// </summary>
        public override int GetHashCode() => System.HashCode.Combine(x, y);

        public override string ToString() => $"int2({x}, {y})";

        public string ToString(string format, IFormatProvider formatProvider) => $"int2({x.ToString(format, formatProvider)}, {y.ToString(format, formatProvider)})";
    }
}
