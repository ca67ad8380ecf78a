/*
 * Parses a quad line: the color, then four 3D points with z negated, then four UV pairs if text
 * remains. Points and UVs are stored in reverse file order. Cross products at three corners detect
 * a crossed point order, which a swap then corrects, and the quad is inverted when the caller
 * asks.
 */
namespace Services.LDraw.Reader
{
    using System;
    using Script.LDrawFiles;
    using Script.Supports;
    using UnityEngine;

    public class LDrawQuadReader : ILDrawQuadReader
    {
        public const float UVsPrecision = 0.0000001f;

        public LDrawQuad Read(string line, bool invert)
        {
            if (string.IsNullOrEmpty(line)) return null;

            var lineSpan = line.AsSpan().Trim();
            var lDrawQuad = new LDrawQuad();

            var colorCodeSpan = LDrawLineParsingTool.ParseLDrawColor(lineSpan, out var lineSpanIndex).ToString();
            lDrawQuad.ColorCode = ColorUtils.ParseColorCodeFromString(colorCodeSpan);

            LDrawLineParsingTool.ParseVector3(lineSpan, lineSpanIndex, out lineSpanIndex, out var xyz1);
            LDrawLineParsingTool.ParseVector3(lineSpan, lineSpanIndex, out lineSpanIndex, out var xyz2);
            LDrawLineParsingTool.ParseVector3(lineSpan, lineSpanIndex, out lineSpanIndex, out var xyz3);
            LDrawLineParsingTool.ParseVector3(lineSpan, lineSpanIndex, out lineSpanIndex, out var xyz4);
            // The order is reversed, so the file's fourth point becomes Vertices[0].
            lDrawQuad.Vertices[0] = new(xyz4.x, xyz4.y, -xyz4.z);
            lDrawQuad.Vertices[1] = new(xyz3.x, xyz3.y, -xyz3.z);
            lDrawQuad.Vertices[2] = new(xyz2.x, xyz2.y, -xyz2.z);
            lDrawQuad.Vertices[3] = new(xyz1.x, xyz1.y, -xyz1.z);

            // Any text after the four points is read as four UV pairs, and HasUV marks that they
            // exist.
            if (lineSpanIndex < lineSpan.Length)
            {
                LDrawLineParsingTool.ParseVector2(lineSpan, lineSpanIndex, out lineSpanIndex, out var uv1, ' ', UVsPrecision);
                LDrawLineParsingTool.ParseVector2(lineSpan, lineSpanIndex, out lineSpanIndex, out var uv2, ' ', UVsPrecision);
                LDrawLineParsingTool.ParseVector2(lineSpan, lineSpanIndex, out lineSpanIndex, out var uv3, ' ', UVsPrecision);
                LDrawLineParsingTool.ParseVector2(lineSpan, lineSpanIndex, out lineSpanIndex, out var uv4, ' ', UVsPrecision);

                // The UVs use the same reversed order, so UVs[i] belongs to Vertices[i] as read.
                lDrawQuad.UVs = new Vector2[4];
                lDrawQuad.UVs[0] = new(uv4.x, uv4.y);
                lDrawQuad.UVs[1] = new(uv3.x, uv3.y);
                lDrawQuad.UVs[2] = new(uv2.x, uv2.y);
                lDrawQuad.UVs[3] = new(uv1.x, uv1.y);

                lDrawQuad.HasUV = true;
            }

            // These are the normals at corners 0, 2 and 3, and a negative dot product means two of
            // them point opposite ways. For example, with V0=(0,0,0), V1=(1,0,0), V2=(0,1,0) and
            // V3=(1,1,0), LongEdgeDif is (0,0,1) and shortEdgeDifB is (0,0,-1). Their dot product
            // is -1, so V2 and V3 are swapped, which gives a square.
            lDrawQuad.LongEdgeDif = Vector3.Cross(lDrawQuad.Vertices[1] - lDrawQuad.Vertices[0], lDrawQuad.Vertices[3] - lDrawQuad.Vertices[0]);
            var shortEdgeDifA = Vector3.Cross(lDrawQuad.Vertices[3] - lDrawQuad.Vertices[2], lDrawQuad.Vertices[1] - lDrawQuad.Vertices[2]);
            var shortEdgeDifB = Vector3.Cross(lDrawQuad.Vertices[0] - lDrawQuad.Vertices[3], lDrawQuad.Vertices[2] - lDrawQuad.Vertices[3]);
            if (Vector3.Dot(lDrawQuad.LongEdgeDif, shortEdgeDifB) < 0)
            {
                (lDrawQuad.Vertices[2], lDrawQuad.Vertices[3]) = (lDrawQuad.Vertices[3], lDrawQuad.Vertices[2]);
            }
            else if (Vector3.Dot(shortEdgeDifA, shortEdgeDifB) < 0)
            {
                (lDrawQuad.Vertices[1], lDrawQuad.Vertices[2]) = (lDrawQuad.Vertices[2], lDrawQuad.Vertices[1]);
            }

            // Inversion is applied after the reordering.
            if (invert)
            {
                lDrawQuad.invert();
            }

            return lDrawQuad;
        }
    }
}
