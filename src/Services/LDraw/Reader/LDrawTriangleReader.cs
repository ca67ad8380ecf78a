/*
 * Parses one LDraw triangle line into an LDrawTriangle: a color code, three vertices, and
 * optionally three texture coordinates. Each vertex has its z negated and the order of the
 * vertices is reversed. Negating z mirrors the triangle and reversing the order flips the winding
 * back. Coordinates are parsed with fixed precision constants for vertices and UVs, and the invert
 * flag is applied last.
 */
using System;
using JetBrains.Annotations;
using Script.LDrawFiles;
using Script.Supports;
using UnityEngine;

namespace Services.LDraw.Reader
{
    [UsedImplicitly]
    public class LDrawTriangleReader : ILDrawTriangleReader
    {
        private const float k_VerticesPrecision = 0.00001f;
        private const float k_UVsPrecision = 0.0000001f;

        public LDrawTriangle Read(string line, bool invert)
        {
            // Null or empty input gives null instead of a triangle.
            if (string.IsNullOrEmpty(line))
                return null;
            
            ReadOnlySpan<char> lineSpan = line.AsSpan().Trim();
            LDrawTriangle result = new LDrawTriangle();

            
            ReadOnlySpan<char> firstPart =
                lineSpan.ParseLDrawColor(out int separatorIndex, ' ');
            result.ColorCode = ColorUtils.ParseColorCodeFromString(firstPart.ToString());
            

            lineSpan.ParseVector3(separatorIndex, out separatorIndex, out Vector3 p1,' ', k_VerticesPrecision);
            lineSpan.ParseVector3(separatorIndex, out separatorIndex, out Vector3 p2, ' ', k_VerticesPrecision);
            lineSpan.ParseVector3(separatorIndex, out separatorIndex, out Vector3 p3, ' ', k_VerticesPrecision);

            // Mirrors z and reverses the order: p1 = (1, 2, 3) ends up as Vertices[2] = (1, 2,
            // -3).
            result.Vertices[0] = new Vector3(p3.x, p3.y, -p3.z);
            result.Vertices[1] = new Vector3(p2.x, p2.y, -p2.z);
            result.Vertices[2] = new Vector3(p1.x, p1.y, -p1.z);

            // UVs are read only if characters remain after the third vertex. Otherwise HasUV stays
            // unset.
            if (separatorIndex < lineSpan.Length)
            {
                lineSpan.ParseVector2(separatorIndex, out separatorIndex, out Vector2 t1,' ', k_UVsPrecision);
                lineSpan.ParseVector2(separatorIndex, out separatorIndex, out Vector2 t2, ' ', k_UVsPrecision);
                lineSpan.ParseVector2(separatorIndex, out separatorIndex, out Vector2 t3, ' ', k_UVsPrecision);

                result.UVs = new Vector2[3];
                // UVs are reversed in the same way as the vertices, so each UV stays paired with
                // its vertex.
                result.UVs[0] = new Vector2(t3.x, t3.y);
                result.UVs[1] = new Vector2(t2.x, t2.y);
                result.UVs[2] = new Vector2(t1.x, t1.y);
                result.HasUV = true;
            }

            // The inversion runs after the reordering, so it acts on the final vertex order.
            if (invert)
                result.invert();
            return result;

        }
    }
}
