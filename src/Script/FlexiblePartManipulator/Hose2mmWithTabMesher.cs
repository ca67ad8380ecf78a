/*
 * Builds a hollow tube mesh for the flexible hose from the manipulator's curve. An outer wall of
 * 16-sided rings is swept along Interp and Velocity, then an inner wall is swept at InnerRadius,
 * and both go into one render mesh. A separate collider mesh holds only the outer wall. BuildMesh
 * reuses its cached arrays while the vertex count stays the same, and it rebuilds triangle indices
 * only when those arrays were reallocated. After writing the meshes, it copies simulated positions
 * back into the part's control points, hands the meshes to the sub-part model and moves the head
 * and tail parts.
 */
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class Hose2mmWithTabMesher : FlexiblePartManipulatorMesherBase
    {
        private readonly Hose2mmWithTabManipulator _manipulator;

        /// <summary>
        /// Distinct vertices around each ring; each ring also gets one extra seam vertex, so a ring
        /// holds k_Sides + 1 = 17 vertices.
        /// </summary>
        private const int k_Sides = 16;
        /// <summary>
        /// Rings per unit of hose length: a TotalLength of 40 gives 20 segments and 21 rings per
        /// wall.
        /// </summary>
        private const float k_SegsPerUnit = 0.5f;

        // cache
        private Vector3[] _verts;
        /// <summary>
        /// Its length doubles as the rebuild test: when it changes, the triangle arrays are
        /// reallocated and refilled and both meshes are cleared before assignment.
        /// </summary>
        private Vector2[] _uvs;
        private int[] _tris;
        /// <summary>
        /// Holds only the outer-wall vertices, copied as they are generated, so the collider has
        /// half the render vertex count.
        /// </summary>
        private Vector3[] _vertsForCollider;
        private int[] _trisForCollider;

        // cache
        private Matrix4x4 _tm;
        /// <summary>
        /// Per-ring frame from CalcFrame, with its translation set to the curve point; the same
        /// field is reused by both passes.
        /// </summary>
        private Matrix4x4 _wtm;
        /// <summary>
        /// Outer and inner rings of k_Sides points in the XZ plane, refilled on every BuildMesh
        /// call from the current radii.
        /// </summary>
        private Vector3[] _unitShapeVertices;
        private Vector3[] _innerUnitShapeVertices;

        public Hose2mmWithTabMesher(Hose2mmWithTabManipulator manipulator)
        {
            _manipulator = manipulator;
        }

        /// <summary>
        /// Vertices are laid out ring by ring: all outer rings first, then the inner rings starting
        /// at the outer vertex count. With segNum 20 that is 357 outer vertices followed by 357
        /// inner ones.
        /// </summary>
        public override void BuildMesh()
        {
            float length = _manipulator.TotalLength;
            // Truncated, so a length of 41 still gives 20 segments; the same segNum divides j to
            // get v.
            int segNum = (int)(_manipulator.TotalLength * k_SegsPerUnit);
            float rad = 0;
            rad = _manipulator.Radius;
            BuildUnitShapeVertices(rad,_manipulator.InnerRadius);

            // Two walls of (segNum + 1) rings with 17 vertices each: 21 × 17 × 2 = 714 for segNum
            // 20.
            int numVertices = (segNum + 1) * (k_Sides + 1) * 2;
            // A triangle count, not an index count: 16 quads per segment, two triangles per quad,
            // two walls. That is 1280 for segNum 20, so the index array below is 3840 long.
            int numIndices = (k_Sides * segNum) * 2 * 2;

            // alloc
            if (_verts == null || (_verts.Length != numVertices))
            {
                _verts = new Vector3[numVertices];
                // Sized with _verts because the collider takes exactly the first half of it, the
                // outer wall.
                _vertsForCollider = new Vector3[numVertices/2];
            }
            bool assignBoth = false;
            if (_uvs == null || (_uvs.Length != numVertices))
            {
                _uvs = new Vector2[numVertices];
                _tris = new int[numIndices * 3];
                // Half the render indices, since only outer-wall triangles go to the collider; the
                // outer wall starts at vertex 0, so the same index values are valid there.
                _trisForCollider = new int[numIndices * 3/2];
                assignBoth = true;
            }
            _tm = Matrix4x4.identity;

            // Quarter turn about X applied to every ring point before the per-ring frame, so the
            // flat XZ ring is tilted before the frame places it on the curve.
            MatrixUtility.RotateX(ref _tm, -Mathf.PI*0.5f);
            int vertexIndex = 0;
            int indexOffset = 0;

            int vertcountForCollider = 0;
            int indexOffsetForCollider = 0;

            Vector2 uv = Vector2.zero;
            Vector3 tan = Vector3.zero;
            Vector3 binorm = Vector3.zero;
            Vector3 cameraPos = Vector3.zero;
            
            int m_vertexoffset_single = vertexIndex;
            int m_indoffset_single = indexOffsetForCollider;

            // generate bend mesh
            for (int j = 0; j <= segNum; j++)
            {
                // Curve parameter from 0 at the head to 1 at the tail, used for Interp, Velocity
                // and the along-hose texture coordinate.
                float v = (float)j / segNum;
                // very first point
                if ( j == 0)
                {
                    // Seeds the frame state once. binorm points from the deformed start point to
                    // the deformed first ring vertex, and cameraPos is tan crossed with binorm;
                    // CalcFrame then carries both forward by reference from ring to ring.
                    _wtm = _manipulator.GetDeformMat(v);
                    tan = _wtm.MultiplyPoint3x4(_manipulator.Velocity(0).normalized);
                    binorm = (_wtm.MultiplyPoint3x4(_tm.MultiplyPoint3x4(_unitShapeVertices[0])) -
                              _wtm.MultiplyPoint3x4(_manipulator.Interp(0.0f))).normalized;
                    cameraPos = Vector3.Cross(tan, binorm);
                }
                // Every ring, including the first, takes its orientation from CalcFrame and its
                // position from Interp(v).
                var p = _manipulator.Interp(v);
                tan = _manipulator.Velocity(v).normalized;
                _wtm = _manipulator.CalcFrame(tan, ref binorm, ref cameraPos);
                MatrixUtility.SetTrans(ref _wtm, p);

                // Runs k_Sides + 1 times: at i == k_Sides the modulo returns shape vertex 0,
                // duplicating it at the seam with uv.x = 1, so the texture ends at 1 instead of
                // jumping back to 0.
                for (int i = 0; i <= _unitShapeVertices.Length; i++)
                {
                    var apos = _tm.MultiplyPoint3x4(_unitShapeVertices[i % _unitShapeVertices.Length]);
                    _verts[vertexIndex] = _wtm.MultiplyPoint3x4(apos);
                    // The V coordinate is the distance along the hose: v = 0.5 on a hose of length
                    // 40 gives 20.
                    uv.y = v*length;
                    uv.x = (float)i / _unitShapeVertices.Length;
                    _vertsForCollider[vertcountForCollider++] = _verts[vertexIndex];
                    _uvs[vertexIndex++] = uv;
                }
            }
            // tri
            if (assignBoth)
            {
                // Vertices per ring, the stride between neighbouring rings in the index math.
                int ntris = k_Sides + 1;
                // bend mesh
                for (int j = 0; j < segNum; j++)
                {
                    for (int i = 0; i < _unitShapeVertices.Length; i++)
                    {
                        // Each quad between ring j and ring j + 1 is split into two triangles.
                        // Since i stops at 15, (i + 1) % ntris never wraps, and the last quad uses
                        // seam vertex 16.
                        _tris[indexOffset++] = j * ntris + i + m_vertexoffset_single;
                        _tris[indexOffset++] = (j + 1) * ntris + (i + 1) % ntris + m_vertexoffset_single;
                        _tris[indexOffset++] = (j + 1) * ntris + i + m_vertexoffset_single;

                        _tris[indexOffset++] = j * ntris + i + m_vertexoffset_single;
                        _tris[indexOffset++] = j * ntris + (i + 1) % ntris + m_vertexoffset_single;
                        _tris[indexOffset++] = (j + 1) * ntris + (i + 1) % ntris + m_vertexoffset_single;
                            
                        // Same indices as the outer render triangles, because m_indoffset_single
                        // is 0, just like the outer vertex offset.
                        _trisForCollider[indexOffsetForCollider++] = j * ntris + i + m_indoffset_single;
                        _trisForCollider[indexOffsetForCollider++] = (j + 1) * ntris + (i + 1) % ntris + m_indoffset_single;
                        _trisForCollider[indexOffsetForCollider++] = (j + 1) * ntris + i + m_indoffset_single;

                        _trisForCollider[indexOffsetForCollider++] = j * ntris + i + m_indoffset_single;
                        _trisForCollider[indexOffsetForCollider++] = j * ntris + (i + 1) % ntris + m_indoffset_single;
                        _trisForCollider[indexOffsetForCollider++] = (j + 1) * ntris + (i + 1) % ntris + m_indoffset_single;
                    }
                }
            }
            
            // ----------------------------------------------------------------
            m_vertexoffset_single = vertexIndex;
            
            // generate inner bend mesh
            for (int j = 0; j <= segNum; j++)
            {
                // Repeats the frame seeding with the outer ring's first vertex, so the inner pass
                // starts from the same binorm and cameraPos seed values as the outer pass.
                float v = (float)j / segNum;

                // very first point (without rotation of parent matrix)
                if ( j == 0 )
                {
                    _wtm = _manipulator.GetDeformMat(v);
                    tan = _wtm.MultiplyPoint3x4(_manipulator.Velocity(0).normalized);
                    binorm = (_wtm.MultiplyPoint3x4(_tm.MultiplyPoint3x4(_unitShapeVertices[0])) -
                              _wtm.MultiplyPoint3x4(_manipulator.Interp(0.0f))).normalized;
                    cameraPos = Vector3.Cross(tan, binorm);
                }
                var p = _manipulator.Interp(v);
                tan = _manipulator.Velocity(v).normalized;
                _wtm = _manipulator.CalcFrame(tan, ref binorm, ref cameraPos);
                MatrixUtility.SetTrans(ref _wtm, p);

                // Inner vertices get UVs but are not copied into the collider arrays.
                for (int i = 0; i <= _innerUnitShapeVertices.Length; i++)
                {
                    var apos = _tm.MultiplyPoint3x4(_innerUnitShapeVertices[i % _innerUnitShapeVertices.Length]);
                    _verts[vertexIndex] = _wtm.MultiplyPoint3x4(apos);
                    uv.y = v*length;
                    uv.x = (float)i / _innerUnitShapeVertices.Length;
                    _uvs[vertexIndex++] = uv;
                }
            }
            
            // tri
            if (assignBoth)
            {
                int ntris = k_Sides + 1;
                // bend mesh
                for (int j = 0; j < segNum; j++)
                {
                    for (int i = 0; i < _innerUnitShapeVertices.Length; i++)
                    {
                        // Winding is reversed relative to the outer wall, so the bore's triangles
                        // face the opposite way, and RecalculateNormals follows that.
                        _tris[indexOffset++] = j * ntris + i + m_vertexoffset_single;
                        _tris[indexOffset++] = (j + 1) * ntris + i + m_vertexoffset_single ;
                        _tris[indexOffset++] = (j + 1) * ntris + (i + 1) % ntris + m_vertexoffset_single ;
                        
                        _tris[indexOffset++] = j * ntris + i + m_vertexoffset_single ;
                        _tris[indexOffset++] = (j + 1) * ntris + (i + 1) % ntris + m_vertexoffset_single ;
                        _tris[indexOffset++] = j * ntris + (i + 1) % ntris + m_vertexoffset_single ;
                    }
                }
            }
            
            // --------------------------------------------------------------
            // tri
            if (assignBoth)
            {
                // Clear runs before arrays of a new size are assigned, so the old triangles are
                // not checked against the new vertex count.
                _manipulator.Mesh.Clear();
                _manipulator.Mesh.vertices = _verts;
                _manipulator.Mesh.uv = _uvs;
                _manipulator.Mesh.triangles = _tris;
                
                _manipulator.MeshForCollider.Clear();
                _manipulator.MeshForCollider.vertices = _vertsForCollider;
                _manipulator.MeshForCollider.triangles = _trisForCollider;
            }
            else
            {
                // Sizes match the previous build, so the stored triangles stay valid and only
                // positions and UVs are replaced.
                _manipulator.Mesh.vertices = _verts;
                _manipulator.Mesh.uv = _uvs;
                
                _manipulator.MeshForCollider.vertices = _vertsForCollider;
            }
            // Normals are recomputed every build because the vertices moved; the collider mesh
            // only gets its bounds refreshed.
            _manipulator.Mesh.RecalculateBounds();
            _manipulator.Mesh.RecalculateNormals();
            
            _manipulator.MeshForCollider.RecalculateBounds();

            // store the created mesh in nearest ldr part
            BuildObjectLinksForStudio();
        }

        /// <summary>
        /// These 2 data should be stored in part
        /// m_Points -> ControlPoints
        /// mesh -> SubPartForFlexibleMesh.Model.CustomMesh
        /// 
        /// applying ControlPoints data will triggle regerate of mesh so ControlPoints should be the last one if you assign both of them.
        /// </summary>
        private void BuildObjectLinksForStudio()
        {
            // update control points
            var controlPoints = _manipulator.FlexiblePart.Model.ControlPointPositionForFlexiblePart;
            // Written back on every build, so the stored part follows the simulated shape;
            // MassesPos must hold at least Count + 3 entries.
            for (int i = 0; i < controlPoints.Count; i++)
            {
                controlPoints[i] = _manipulator.MassesPos[i + 3];
            }
            // The same Mesh objects are handed over each time, with null as the middle argument.
            _manipulator.FlexiblePart.Model.SubPartForFlexibleMesh.Model.SetCustomMeshes(_manipulator.Mesh,null,_manipulator.MeshForCollider);

            // The tip parts are moved to the manipulator's current head and tail positions.
            _manipulator.HeadPart.Position = _manipulator.HeadPosition;
            _manipulator.TailPart.Position = _manipulator.TailPosition;
        }

        /// <summary>
        /// Fills both rings from the same angles, so outer and inner vertex i point the same way
        /// and differ only in radius.
        /// </summary>
        private void BuildUnitShapeVertices(float rad, float innerRad)
        {
            if (_unitShapeVertices == null || _unitShapeVertices.Length != k_Sides)
            {
                _unitShapeVertices = new Vector3[k_Sides];
            }
            if (_innerUnitShapeVertices == null || _innerUnitShapeVertices.Length != k_Sides)
            {
                _innerUnitShapeVertices = new Vector3[k_Sides];
            }
            for (int i = 0; i < k_Sides; i++)
            {
                // Each step is a full turn over 16, matching k_Sides: i = 4 gives π/2, the point
                // (rad, 0, 0).
                float a = (float)i / 16 * Mathf.PI * 2;
                _unitShapeVertices[i] = new Vector3(Mathf.Sin(a) * rad, 0, Mathf.Cos(a) * rad);
                _innerUnitShapeVertices[i] = new Vector3(Mathf.Sin(a) * innerRad, 0, Mathf.Cos(a) * innerRad);
            }
        }
    }
}
