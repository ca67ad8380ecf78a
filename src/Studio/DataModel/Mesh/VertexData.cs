using System.Runtime.InteropServices;
using Unity.Mathematics;
using UnityEngine;

namespace Studio.DataModel.Mesh
{
    /// <summary>
    /// One interleaved mesh vertex. The Offset constants give each field's byte offset, for
    /// copying one field out of a vertex buffer with a stride.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VertexData
    {
        public const int OffsetOfPosition = 0;
        public const int OffsetOfNormal = 16;
        public const int OffsetOfUV = 32;
        public const int OffsetOfColorCode = 40;

        /// <summary>
        /// Position with w = 1.
        /// </summary>
        public float4 Position;

        /// <summary>
        /// Normal with w = 0.
        /// </summary>
        public float4 Normal;

        /// <summary>
        /// Texture coordinate; (-1, -1) when the part does not take a material override.
        /// </summary>
        public Vector2 UV;

        public int ColorCode;

        public VertexData(float4 position, int colorCode, Vector2 uv)
        {
            Position = position;
            Normal = float4.zero;
            UV = uv;
            ColorCode = colorCode;
        }

        /// <summary>
        /// Sets the normal of the triangle a, b, c (counter-clockwise front) on all three vertices.
        /// </summary>
        public static void CalculateNormal(ref VertexData a, ref VertexData b, ref VertexData c)
        {
            var normal = math.normalizesafe(math.cross(b.Position.xyz - a.Position.xyz, c.Position.xyz - a.Position.xyz));
            var normal4 = new float4(normal, 0);
            a.Normal = normal4;
            b.Normal = normal4;
            c.Normal = normal4;
        }
    }
}
