/*
 * Builds the tube mesh for a string-like flexible part: an 8-sided ring swept along the
 * manipulator's curve, with flat end caps when k_cap is set. BuildMesh sizes the vertex, UV and
 * triangle arrays from the length, then fills each ring using the manipulator's deform matrices
 * and a moving frame. Triangles are rewritten and reassigned only when the array sizes change;
 * otherwise only the vertices and UVs on the shared Mesh are updated. It then copies mass
 * positions into the part's control points and pushes the mesh and the head and tail positions to
 * the studio model.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class StringMesher : FlexiblePartManipulatorMesherBase
    {
        private StringManipulator _manipulator;
        private const int k_Sides = 8;
        private const float k_SegsPerUnit = 1.0f;
        /// <summary>
        /// Caps add two extra rings and their fan triangles, and the vertex and triangle counts
        /// below depend on this flag.
        /// </summary>
        private bool k_cap = true;
        private Vector3[] _verts;
        private Vector2[] _uvs;
        private int[] _tris;
        private Vector3[] _vertsForCollider;
        private int[] _trisForCollider;
        private Matrix4x4 _tm;
        private Matrix4x4 _wtm;
        private Vector3[] _unitShapeVertices;

        public StringMesher(StringManipulator manipulator)
        {
            _manipulator = manipulator;
        }

        public override void BuildMesh()
        {
            float length = _manipulator.TotalLength;
            // Truncates, so a length of 3.7 gives 3 segments; a length under 1 still gets 1 segment
            // so the ring loop never divides by zero.
            int segments = Mathf.Max(1, (int)(_manipulator.TotalLength * k_SegsPerUnit));
            BuildUnitShapeVertices(_manipulator.Radius);

            // Each of the segments + 1 rings has k_Sides + 1 vertices, the last repeating the
            // first. For example, 3 segments give 36 ring vertices and room for 48 triangles, and
            // caps add 18 vertices and 16 triangle slots.
            int nVerts = (segments + 1) * (k_Sides + 1);
            int nTris = 2 * 8 * segments;
            if (k_cap)
            {
                nVerts += 2 * (k_Sides + 1);
                nTris += 2 * 8;
            }

            if (_verts == null || _verts.Length != nVerts)
            {
                _verts = new Vector3[nVerts];
            }

            // UV and triangle arrays are reallocated together, and only then is the triangle index
            // list rewritten.
            bool recreateUVsAndTriangles = false;
            if (_uvs == null || _uvs.Length != nVerts)
            {
                _uvs = new Vector2[nVerts];
                _tris = new int[nTris * 3];
                recreateUVsAndTriangles = true;
            }

            _tm = Matrix4x4.identity; 
            // Turns the unit ring, built in the XZ plane, a quarter turn about X before each frame
            // matrix places it.
            MatrixUtility.RotateX(ref _tm, -Mathf.PI / 2.0f);
            int vb = 0, it = 0;

            Vector2 uv = Vector2.zero;
            Vector3 dirZ = Vector3.zero;
            Vector3 forward = Vector3.zero, binormal = Vector3.zero, normal = Vector3.zero;
            // a stays 0, so dirZ is always (0, 0, 1), and every ring is offset one unit along z
            // before the quarter turn.
            float a = 0;
            dirZ.x = Mathf.Sin(a);
            dirZ.z = Mathf.Cos(a);
            
            int s, i, c = vb;

            if (k_cap)
            {
                // The two caps are placed by GetDeformMat at t = 0 and t = 1, and their UVs are
                // all zero.
                float t = 0;
                _wtm = _manipulator.GetDeformMat(t);
                dirZ.x = Mathf.Sin(a);
                dirZ.z = Mathf.Cos(a);
                // The loop runs up to the ring length inclusive and wraps with %, so the ninth
                // vertex repeats the first.
                for (i = 0; i <= _unitShapeVertices.Length; i++)
                {
                    var p = _tm.MultiplyPoint3x4(_unitShapeVertices[i % _unitShapeVertices.Length] + dirZ);
                    _verts[vb] = _wtm.MultiplyPoint3x4(p);
                    if (recreateUVsAndTriangles)
                    {
                        uv.y = 0;
                        uv.x = 0;
                        _uvs[vb++] = uv;
                    }
                    else
                    {
                        vb++;
                    }
                }
                if (recreateUVsAndTriangles)
                {
                    // Fan triangles around the ring's first vertex c; the second cap uses the
                    // opposite winding, so the two caps face opposite ways.
                    for (s = 1; s < k_Sides; s++)
                    {
                        _tris[it++] = c;
                        _tris[it++] = c + s + 1;
                        _tris[it++] = c + s;
                    }
                }

                // c marks where the current ring starts in _verts; the triangle indices are
                // offsets from it.
                c = vb;
                t = 1;
                _wtm = _manipulator.GetDeformMat(t);
                dirZ.x = Mathf.Sin(a);
                dirZ.z = Mathf.Cos(a);
                for (i = 0; i <= _unitShapeVertices.Length; i++)
                {
                    var p = _tm.MultiplyPoint3x4(_unitShapeVertices[i % _unitShapeVertices.Length] + dirZ);
                    _verts[vb] = _wtm.MultiplyPoint3x4(p);
                    if (recreateUVsAndTriangles)
                    {
                        uv.y = 0;
                        uv.x = 0;
                        _uvs[vb++] = uv;
                    }
                    else
                    {
                        vb++;
                    }
                }
                if (recreateUVsAndTriangles)
                {
                    for (s = 1; s < k_Sides; s++)
                    {
                        _tris[it++] = c;
                        _tris[it++] = c + s;
                        _tris[it++] = c + s + 1;
                    }
                }
            }

            c = vb;
            for (i = 0; i <= segments; i++)
            {
                float t = i / (float)segments;
                float ot = t;
                dirZ.x = Mathf.Sin(a);
                dirZ.z = Mathf.Cos(a);
                // The first ring seeds the moving frame: forward comes from the start velocity,
                // and the binormal from the first ring vertex relative to the curve start, both
                // taken through the deform matrix.
                if (i == 0)
                {
                    _wtm = _manipulator.GetDeformMat(t);
                    forward = _wtm.MultiplyPoint3x4(_manipulator.Velocity(0).normalized);
                    binormal = (_wtm.MultiplyPoint3x4(_tm.MultiplyPoint3x4(_unitShapeVertices[0])) -
                                _wtm.MultiplyPoint3x4(_manipulator.Interp(0))).normalized;
                    normal = Vector3.Cross(forward, binormal);
                }
                else
                {
                    Vector3 P = _manipulator.Interp(t);
                    forward = _manipulator.Velocity(t).normalized;
                    // Later rings build their frame from the new tangent plus the previous
                    // binormal and normal, passed by ref so CalcFrame carries them to the next
                    // ring; the frame is then moved to the curve point P.
                    _wtm = _manipulator.CalcFrame(forward, ref binormal, ref normal);
                    MatrixUtility.SetTrans(ref _wtm, P);
                }
                for (s = 0; s <= _unitShapeVertices.Length; s++)
                {
                    var p = _tm.MultiplyPoint3x4(_unitShapeVertices[s % _unitShapeVertices.Length] + dirZ);
                    _verts[vb] = _wtm.MultiplyPoint3x4(p);
                    // v grows with distance along the string (t times the total length); u runs
                    // from 0 to 1 around the ring, plus t.
                    uv.y = t * length;
                    uv.x = s / (float)_unitShapeVertices.Length + ot;
                    _uvs[vb++] = uv;
                }
            }

            if (recreateUVsAndTriangles)
            {
                // len is the ring stride. Each quad joins vertex s of rings i and i + 1 with
                // vertex s + 1, wrapping with % len. For example, i = 0, s = 7, c = 18 gives the
                // triangles 25, 35, 34 and 25, 26, 35.
                int len = k_Sides + 1;
                for (i = 0; i < segments; i++)
                    for (s = 0; s < _unitShapeVertices.Length; s++)
                    {
                        _tris[it++] = (i * len) + s + c;
                        _tris[it++] = ((i + 1) * len) + ((s + 1) % len) + c;
                        _tris[it++] = ((i + 1) * len) + s + c;
                        _tris[it++] = (i * len) + s + c;
                        _tris[it++] = (i * len) + ((s + 1) % len) + c;
                        _tris[it++] = ((i + 1) * len) + ((s + 1) % len) + c;
                    }
            }

            if (recreateUVsAndTriangles)
            {
                // Clearing before the new arrays are assigned keeps the old triangles from
                // indexing past a vertex array of a different size; when the sizes match, only
                // positions and UVs change.
                _manipulator.Mesh.Clear();
                _manipulator.Mesh.vertices = _verts;
                _manipulator.Mesh.uv = _uvs;
                _manipulator.Mesh.triangles = _tris;
            }
            else
            {
                _manipulator.Mesh.vertices = _verts;
                _manipulator.Mesh.uv = _uvs;
            }

            // Bounds and normals depend on the new positions, so both are recomputed on every
            // build.
            _manipulator.Mesh.RecalculateBounds();
            _manipulator.Mesh.RecalculateNormals();

            BuildObjectLinksForStudio();
        }

        /// <summary>
        /// Copies mass positions from index 2 onward into the model's control points, so MassesPos
        /// needs at least two more entries than that list; for example, 3 control points read
        /// MassesPos[2] to MassesPos[4]. It then sets the sub-part's mesh and collider mesh and
        /// moves the head and tail parts.
        /// </summary>
        private void BuildObjectLinksForStudio()
        {
            List<Vector3> controllablePoints = _manipulator.FlexiblePart.Model.ControlPointPositionForFlexiblePart;
            for (int i = 0; i < controllablePoints.Count; i++)
            {
                controllablePoints[i] = _manipulator.MassesPos[i + 2];
            }
           
            _manipulator.FlexiblePart.Model.SubPartForFlexibleMesh.Model.SetCustomMeshes(_manipulator.Mesh, null, _manipulator.MeshForCollider);

            _manipulator.HeadPart.Position = _manipulator.HeadPosition;
            _manipulator.TailPart.Position = _manipulator.TailPosition;
        }

        private void BuildUnitShapeVertices(float rad)
        {
            // Reuses the array when it already has k_Sides entries; the values are refilled on
            // every call because the radius is passed in each time.
            if (_unitShapeVertices == null || _unitShapeVertices.Length != k_Sides)
            {
                _unitShapeVertices = new Vector3[k_Sides];
            }

            for (int i = 0; i < k_Sides; i++)
            {
                // Angles step by 2π/8; for example, i = 2 gives π/2 and the point (rad, 0, 0).
                float a = (i / (float)k_Sides) * Mathf.PI * 2.0f;

                _unitShapeVertices[i] = new Vector3(Mathf.Sin(a) * rad, 0f, Mathf.Cos(a) * rad);
            }
        }
    }
}
