using System.Collections.Generic;
using UnityEngine;

namespace Services.LDraw
{
    /// <summary>
    /// Gathers the geometry of a model and of every part inside it (but for the parts of a model
    /// rendered as a sub-model, which are drawn on their own), transformed into the model's
    /// space, into the model's vertex and index arrays: faces in the main colour (code 16, drawn
    /// in the colour of the part that uses the model) go to the Face arrays, faces with their own
    /// colour to the ColoredFace arrays with that colour per vertex, and lines to the Edge arrays.
    /// Conditional lines are left out. A part placed mirrored keeps its faces' winding by reversing
    /// the triangle order.
    /// </summary>
    public class LDrawModelFlattener : ILDrawModelFlattener
    {
        private const int k_MainColorCode = 16;
        private const int k_EdgeColorCode = 24;

        /// <summary>
        /// Models nested deeper than this are skipped, so a model that contains itself ends.
        /// </summary>
        private const int k_MaxDepth = 64;

        private class Buffers
        {
            public readonly List<Vector3> FaceVertices = new();
            public readonly List<Vector3> FaceNormals = new();
            public readonly List<Vector2> FaceUVs = new();
            public readonly List<int> FaceIndices = new();
            public bool HasFaceUVs;

            public readonly List<Vector3> ColoredFaceVertices = new();
            public readonly List<Vector3> ColoredFaceNormals = new();
            public readonly List<int> ColoredFaceColorIds = new();
            public readonly List<int> ColoredFaceIndices = new();

            public readonly List<Vector3> EdgeVertices = new();
            public readonly List<int> EdgeIndices = new();
        }

        public void FlattenModel(LDrawModel model)
        {
            if (model == null)
            {
                return;
            }

            var buffers = new Buffers();
            AddModel(buffers, model, Matrix4x4.identity, k_MainColorCode, 0);

            model.FaceVertices = buffers.FaceVertices.ToArray();
            model.FaceNormals = buffers.FaceNormals.ToArray();
            model.FaceUVs = buffers.HasFaceUVs ? buffers.FaceUVs.ToArray() : null;
            model.FaceIndices = buffers.FaceIndices.ToArray();

            model.ColoredFaceVertices = buffers.ColoredFaceVertices.ToArray();
            model.ColoredFaceNormals = buffers.ColoredFaceNormals.ToArray();
            model.ColoredFaceColorIds = buffers.ColoredFaceColorIds.ToArray();
            model.ColoredFaceIndices = buffers.ColoredFaceIndices.ToArray();

            model.EdgeVertices = buffers.EdgeVertices.ToArray();
            model.EdgeIndices = buffers.EdgeIndices.ToArray();

            // A flattened model keeps the bounds given here (updateBounds reads no geometry for it).
            var all = new List<Vector3>(buffers.FaceVertices);
            all.AddRange(buffers.ColoredFaceVertices);
            all.AddRange(buffers.EdgeVertices);
            if (all.Count > 0)
            {
                var bounds = new Bounds(all[0], Vector3.zero);
                foreach (var v in all)
                {
                    bounds.Encapsulate(v);
                }
                var corners = new Vector3[8];
                for (int i = 0; i < 8; i++)
                {
                    // The corners in updateBounds' order: bottom (0 to 3) then top (4 to 7).
                    var x = i % 4 == 2 || i % 4 == 3 ? bounds.max.x : bounds.min.x;
                    corners[i] = new Vector3(x, i < 4 ? bounds.min.y : bounds.max.y, i % 4 == 1 || i % 4 == 2 ? bounds.max.z : bounds.min.z);
                }
                model.SetBounds(bounds, corners);
            }

            model.IsFlattened = true;
        }

        private static void AddModel(Buffers buffers, LDrawModel model, Matrix4x4 transform, int colorCode, int depth)
        {
            if (depth > k_MaxDepth)
            {
                return;
            }

            var mirrored = transform.determinant < 0;
            foreach (var step in model.Steps)
            {
                foreach (var primitive in step.SubPrimitives)
                {
                    switch (primitive)
                    {
                        case LDrawPart part:
                            var partModel = part.Model;
                            // A model rendered as a sub-model draws each of its parts as an element of its own.
                            if (partModel != null && !(depth == 0 && model.IsRenderedAsSubModel))
                            {
                                AddModel(buffers, partModel, transform * part.TransformMatrix, ResolveColor(part.ColorCode, colorCode), depth + 1);
                            }
                            break;
                        case LDrawTriangle triangle:
                            AddTriangle(buffers, transform, mirrored, ResolveColor(triangle.ColorCode, colorCode),
                                triangle.Vertices[0], triangle.Vertices[1], triangle.Vertices[2],
                                triangle.HasUV ? triangle.UVs : null, 0, 1, 2);
                            break;
                        case LDrawQuad quad:
                            var quadColor = ResolveColor(quad.ColorCode, colorCode);
                            var uvs = quad.HasUV ? quad.UVs : null;
                            AddTriangle(buffers, transform, mirrored, quadColor,
                                quad.Vertices[0], quad.Vertices[1], quad.Vertices[2], uvs, 0, 1, 2);
                            AddTriangle(buffers, transform, mirrored, quadColor,
                                quad.Vertices[0], quad.Vertices[2], quad.Vertices[3], uvs, 0, 2, 3);
                            break;
                        case LDrawConditionalLine _:
                            break;
                        case LDrawLine line:
                            buffers.EdgeIndices.Add(buffers.EdgeVertices.Count);
                            buffers.EdgeVertices.Add(transform.MultiplyPoint3x4(line.Vertices[0]));
                            buffers.EdgeIndices.Add(buffers.EdgeVertices.Count);
                            buffers.EdgeVertices.Add(transform.MultiplyPoint3x4(line.Vertices[1]));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// 16 (main colour) and 24 (edge colour) take the colour of the part that uses the model.
        /// </summary>
        private static int ResolveColor(int colorCode, int inheritedColorCode)
        {
            return colorCode == k_MainColorCode || colorCode == k_EdgeColorCode ? inheritedColorCode : colorCode;
        }

        private static void AddTriangle(Buffers buffers, Matrix4x4 transform, bool mirrored, int colorCode,
            Vector3 a, Vector3 b, Vector3 c, Vector2[] uvs, int ia, int ib, int ic)
        {
            var p0 = transform.MultiplyPoint3x4(a);
            var p1 = transform.MultiplyPoint3x4(mirrored ? c : b);
            var p2 = transform.MultiplyPoint3x4(mirrored ? b : c);
            if (mirrored)
            {
                (ib, ic) = (ic, ib);
            }
            var normal = Vector3.Cross(p1 - p0, p2 - p0).normalized;

            if (colorCode == k_MainColorCode)
            {
                var start = buffers.FaceVertices.Count;
                buffers.FaceVertices.Add(p0);
                buffers.FaceVertices.Add(p1);
                buffers.FaceVertices.Add(p2);
                for (int i = 0; i < 3; i++)
                {
                    buffers.FaceNormals.Add(normal);
                    buffers.FaceIndices.Add(start + i);
                }

                if (uvs != null)
                {
                    // Faces read before the first textured one get zero UVs.
                    while (buffers.FaceUVs.Count < start)
                    {
                        buffers.FaceUVs.Add(Vector2.zero);
                    }
                    buffers.FaceUVs.Add(uvs[ia]);
                    buffers.FaceUVs.Add(uvs[ib]);
                    buffers.FaceUVs.Add(uvs[ic]);
                    buffers.HasFaceUVs = true;
                }
                else if (buffers.HasFaceUVs)
                {
                    buffers.FaceUVs.Add(Vector2.zero);
                    buffers.FaceUVs.Add(Vector2.zero);
                    buffers.FaceUVs.Add(Vector2.zero);
                }
                return;
            }

            var coloredStart = buffers.ColoredFaceVertices.Count;
            buffers.ColoredFaceVertices.Add(p0);
            buffers.ColoredFaceVertices.Add(p1);
            buffers.ColoredFaceVertices.Add(p2);
            for (int i = 0; i < 3; i++)
            {
                buffers.ColoredFaceNormals.Add(normal);
                buffers.ColoredFaceColorIds.Add(colorCode);
                buffers.ColoredFaceIndices.Add(coloredStart + i);
            }
        }
    }
}
