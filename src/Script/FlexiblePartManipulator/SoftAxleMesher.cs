/*
 * Rebuilds a soft axle's render mesh and edge mesh from the manipulator's current curve. BuildMesh
 * samples the curve at evenly spaced parameters and places a ring of the 16-point profile at each
 * sample, using a frame that CalcFrame carries from ring to ring. It rewrites vertices and UVs on
 * every build, but rebuilds triangle and line indices only when the vertex count changes.
 * Afterwards it writes simulated positions back into the model's control points, reattaches the
 * meshes to the sub part's model and moves the head and tail parts.
 */
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class SoftAxleMesher : FlexiblePartManipulatorMesherBase
    {
        private SoftAxleManipulator _manipulator;

        private const int k_Sides = 16; // Number of sides in the tub
        private const float k_SegsPerUnit = 0.5f; // Number of segments per world unit downtube length

        private Vector3[] _verts;
        private Vector2[] _uvs;
        private int[] _tris;
        public int[] _edgeIndices;

        // This is for the ColliderMesh for the Dynamic collider
        private Vector3[] _vertsForCollider;
        private int[] _trisForCollider;

        private Matrix4x4 _tm;
        private Matrix4x4 _wtm;

        private Vector3[] _unitShapeVertices;

        public SoftAxleMesher(SoftAxleManipulator manipulator)
        {
            _manipulator = manipulator;
        }

        public override void BuildMesh()
        {
            // Build the verts, uvs and tris, then push them into the mesh

            var downtubeLength = _manipulator.TotalLength;
            // At 0.5 segments per unit, a TotalLength of 50 gives 25 segments. With no control
            // points the length is zero; one segment and one link keep x from dividing by zero.
            var downtubeSegs = Mathf.Max(1, (int)(_manipulator.TotalLength * k_SegsPerUnit));
            var linkCount = Mathf.Max(1, _manipulator.LinkCount);

            BuildUnitShapeVertices();

            // Each ring has k_Sides + 1 vertices, the last repeating the first at u = 1, and each
            // segment has two triangles per side. Example: 25 segments give 26 × 17 = 442 vertices
            // and 800 triangles, so 2400 triangle indices and room for 1600 line indices.
            var n = (downtubeSegs + 1) * (k_Sides + 1);
            var t = 2 * k_Sides * downtubeSegs;

            if (_verts == null || _verts.Length != n)
            {
                _verts = new Vector3[n];
            }

            bool needNewIndices = false;
            // The ring size is fixed, so an equal vertex count means an equal segment count, and
            // the index arrays from the previous build still match.
            if (_uvs == null || _uvs.Length != n)
            {
                _uvs = new Vector2[n];
                _tris = new int[t * 3];
                _edgeIndices = new int[t * 2];
                needNewIndices = true;
            }

            _tm = Matrix4x4.identity;
            // Prerotates the shape 90 deg to align properly in extrude.
            MatrixUtility.RotateX(ref _tm, -Mathf.PI * 0.5f);

            int vi = 0;
            int ti = 0;
            int tei = 0;

            Vector2 uv = Vector2.zero;
            Vector3 velocity = Vector3.zero;
            Vector3 direction = Vector3.zero;
            Vector3 normal = Vector3.zero;

            var verbldex = vi;

            for (int i = 0; i <= downtubeSegs; ++i)
            {
                // x runs from 0.5 / linkCount to 1 - 0.5 / linkCount. Example: with linkCount 4
                // and 25 segments, i = 0 gives 0.125 and i = 25 gives 0.875.
                var x = (float)i / downtubeSegs * ((linkCount - 1) / (float)linkCount) +
                        (0.5f / linkCount);

                // Only the first ring seeds direction and normal from GetDeformMat. Later rings
                // start from the values CalcFrame left in its ref parameters.
                if (i == 0)
                {
                    _wtm = _manipulator.GetDeformMat(x);
                    
                    velocity = _wtm.MultiplyPoint3x4(_manipulator.Velocity(0).normalized);
                    
                    direction = (_wtm.MultiplyPoint3x4(_tm.MultiplyPoint3x4(Vector3.zero)) - _wtm.MultiplyPoint3x4(_manipulator.Interp(0))).normalized;
                    normal = Vector3.Cross(velocity, direction);
                }

                Vector3 position = _manipulator.Interp(x);
                velocity = _manipulator.Velocity(x).normalized;
                // The frame from CalcFrame gets the sampled curve point as its translation, so the
                // profile is placed around that point.
                _wtm = _manipulator.CalcFrame(velocity, ref direction, ref normal);
                MatrixUtility.SetTrans(ref _wtm, position);

                // u runs up to Length inclusive and wraps through the modulo, which produces the
                // duplicate seam vertex.
                for (int u = 0; u <= _unitShapeVertices.Length; ++u)
                {
                    Vector3 v = _tm.MultiplyPoint3x4(_unitShapeVertices[u % _unitShapeVertices.Length]);
                    _verts[vi] = _wtm.MultiplyPoint3x4(v);

                    // V grows along the curve as x times TotalLength, while U goes from 0 to 1
                    // around the ring.
                    uv.y = x * downtubeLength;
                    uv.x = (float)u / _unitShapeVertices.Length;
                    _uvs[vi++] = uv;
                }
            }

            if (needNewIndices)
            {
                // Each quad between rings is split into two triangles sharing the diagonal from
                // (segment, side) to (segment + 1, side + 1). side + 1 is at most 16, the seam
                // vertex, so the modulo never wraps within a ring.
                int stride = k_Sides + 1;
                for (int segment = 0; segment < downtubeSegs; ++segment)
                {
                    for (int side = 0; side < _unitShapeVertices.Length; ++side)
                    {
                        _tris[ti++] = (segment * stride) + side + verbldex;
                        _tris[ti++] = ((segment + 1) * stride) + side + verbldex;
                        _tris[ti++] = ((segment + 1) * stride) + ((side + 1) % stride) + verbldex;
                        _tris[ti++] = (segment * stride) + side + verbldex;
                        _tris[ti++] = ((segment + 1) * stride) + ((side + 1) % stride) + verbldex;
                        _tris[ti++] = (segment * stride) + ((side + 1) % stride) + verbldex;

                        // Skip edges for vertices lying directly on an axis
                        if (_unitShapeVertices[side].x != 0 && _unitShapeVertices[side].z != 0)
                        {
                            // Profile points 1, 5, 9 and 13 each have a zero coordinate, so 12 of
                            // the 16 sides get a lengthwise line per segment.
                            _edgeIndices[tei++] = (segment * stride) + side + verbldex;
                            _edgeIndices[tei++] = ((segment + 1) * stride) + side + verbldex;
                        }
                    }
                }
            }

            // Build the mesh from the calculated verts, uvs and tris
            if (needNewIndices)
            {
                // Clearing first drops old indices that could point past a smaller new vertex
                // array.
                _manipulator.Mesh.Clear();
                _manipulator.Mesh.vertices = _verts;
                _manipulator.Mesh.uv = _uvs;
                _manipulator.Mesh.triangles = _tris;

                _manipulator.MeshForEdge.Clear();
                _manipulator.MeshForEdge.vertices = _verts;
                _manipulator.MeshForEdge.SetIndices(_edgeIndices, MeshTopology.Lines, 0);
            }
            else
            {
                // At an unchanged size only positions and UVs change, and the earlier triangles
                // and lines stay valid.
                _manipulator.Mesh.vertices = _verts;
                _manipulator.MeshForEdge.vertices = _verts;
                _manipulator.Mesh.uv = _uvs;
            }

            _manipulator.Mesh.RecalculateBounds();
            // Normals are recalculated from the current triangles on every build; the edge mesh
            // needs only bounds.
            _manipulator.Mesh.RecalculateNormals();
            _manipulator.MeshForEdge.RecalculateBounds();

            BuildObjectLinksForStudio();
        }
        
        private void BuildObjectLinksForStudio()
        {
            // pos refers to the model's list, so the writes below update the stored control
            // points.
            var pos = _manipulator.FlexiblePart.Model.ControlPointPositionForFlexiblePart;
            
            // Get pos from non-dynamic one
            for (var i = 0; i < pos.Count; i++)
            {
                // The offset 3 follows SoftAxleManipulator.UpdateMassesPosition: two padding slots
                // and the head come before control point i, which is mass i + 1.
                pos[i] = _manipulator.MassesPos[i + 3];
            }

            _manipulator.FlexiblePart.Model.SubPartForFlexibleMesh.Model.SetCustomMeshes(_manipulator.Mesh, _manipulator.MeshForEdge, null);

            // localRotation/localPosition are readonly
            _manipulator.HeadPart.Position = _manipulator.HeadPosition;
            _manipulator.TailPart.Position = _manipulator.TailPosition;
        }

        /// <summary>
        /// Fills exactly k_Sides entries, so changing k_Sides needs a matching table. The points,
        /// listed in order around the outline, trace a plus-shaped profile in the XZ plane with
        /// arms 4 wide reaching 6 from the centre.
        /// </summary>
        private void BuildUnitShapeVertices()
        {
            if (_unitShapeVertices == null || _unitShapeVertices.Length != k_Sides)
            {
                _unitShapeVertices = new Vector3[k_Sides];
            }
            
            //assuming soft axle
            _unitShapeVertices[0] = new Vector3(2.0f, 0.0f, -5.602f);
            _unitShapeVertices[1] = new Vector3(0.0f, 0.0f, -6.0f);
            _unitShapeVertices[2] = new Vector3(-2.0f, 0.0f, -5.602f);
            _unitShapeVertices[3] = new Vector3(-2.0f, 0.0f, -2.0f);
            _unitShapeVertices[4] = new Vector3(-5.602f, 0.0f, -2.0f);
            _unitShapeVertices[5] = new Vector3(-6.0f, 0.0f, 0.0f);
            _unitShapeVertices[6] = new Vector3(-5.602f, 0.0f, 2.0f);
            _unitShapeVertices[7] = new Vector3(-2.0f, 0.0f, 2.0f);
            _unitShapeVertices[8] = new Vector3(-2.0f, 0.0f, 5.602f);
            _unitShapeVertices[9] = new Vector3(0.0f, 0.0f, 6.0f);
            _unitShapeVertices[10] = new Vector3(2.0f, 0.0f, 5.602f);
            _unitShapeVertices[11] = new Vector3(2.0f, 0.0f, 2.0f);
            _unitShapeVertices[12] = new Vector3(5.602f, 0.0f, 2.0f);
            _unitShapeVertices[13] = new Vector3(6.0f, 0.0f, 0.0f);
            _unitShapeVertices[14] = new Vector3(5.602f, 0.0f, -2.0f);
            _unitShapeVertices[15] = new Vector3(2.0f, 0.0f, -2.0f);
        }
    }
}
