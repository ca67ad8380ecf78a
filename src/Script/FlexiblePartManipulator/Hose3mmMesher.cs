/*
 * Turns the 3mm hose's simulated curve into a hollow tube. Outer and inner walls are 16-sided
 * rings swept along Interp and Velocity and placed in one render mesh, while a collider mesh
 * receives only the outer wall. Cached arrays are kept while the vertex count is unchanged, and
 * triangle indices are written only after those arrays are reallocated. Each build finishes by
 * writing mass positions back to the part's control points, attaching the meshes to the sub-part
 * model and moving the tip parts.
 */
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class Hose3mmMesher : FlexiblePartManipulatorMesherBase
    {
        private Hose3mmManipulator _manipulator;

        /// <summary>
        /// Ring resolution; with the seam duplicate, each ring stores 17 vertices.
        /// </summary>
        private const int k_Sides = 16;
        /// <summary>
        /// Half a ring per unit of length: a 40-long hose gets 20 segments.
        /// </summary>
        private const float k_SegsPerUnit = 0.5f;

        // cache
        private Vector3[] _verts;
        /// <summary>
        /// A change in this array's length is what triggers reallocating and refilling the triangle
        /// arrays.
        /// </summary>
        private Vector2[] _uvs;
        private int[] _tris;
        /// <summary>
        /// Copy of the outer-wall vertices only, half the size of _verts.
        /// </summary>
        private Vector3[] _vertsForCollider;
        private int[] _trisForCollider;

        // cache
        private Matrix4x4 _tm;
        private Matrix4x4 _wtm;
        /// <summary>
        /// Unit rings in the XZ plane, refreshed from the current radii each build.
        /// </summary>
        private Vector3[] _unitShapeVertices;
        private Vector3[] _innerUnitShapeVertices;

        public Hose3mmMesher(Hose3mmManipulator manipulator)
        {
            _manipulator = manipulator;
        }

        /// <summary>
        /// Vertices are stored ring by ring, outer wall first and inner wall after it, 17 per ring.
        /// For a 40-long hose the outer wall fills indices 0 to 356 and the inner wall fills 357 to
        /// 713.
        /// </summary>
        public override void BuildMesh()
        {
            float length = _manipulator.TotalLength;
            int segNum = (int)(_manipulator.TotalLength * k_SegsPerUnit);
            float rad = 0;
            rad = _manipulator.Radius;
            // After ConfigureManipulatorAsync, Radius is 4 and InnerRadius starts at 2.
            BuildUnitShapeVertices(rad,_manipulator.InnerRadius);

            // (segNum + 1) rings × 17 vertices × 2 walls; 714 when segNum is 20.
            int numVertices = (segNum + 1) * (k_Sides + 1) * 2;
            // Triangles, not indices: 16 × segNum quads, two triangles each, two walls; the arrays
            // below multiply by 3 for indices.
            int numIndices = (k_Sides * segNum) * 2 * 2;

            // alloc
            if (_verts == null || (_verts.Length != numVertices))
            {
                _verts = new Vector3[numVertices];
                _vertsForCollider = new Vector3[numVertices/2];
            }
            bool assignBoth = false;
            if (_uvs == null || (_uvs.Length != numVertices))
            {
                _uvs = new Vector2[numVertices];
                _tris = new int[numIndices * 3];
                // Only the outer wall's triangles, which are exactly half of the render triangles.
                _trisForCollider = new int[numIndices * 3/2];
                assignBoth = true;
            }
            _tm = Matrix4x4.identity;

            // Tilts every ring point by a quarter turn about X before the ring frame is applied.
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
                // Runs from 0 at the head end to 1 at the tail end.
                float v = (float)j / segNum;
                // very first point
                if ( j == 0)
                {
                    // Seeds binorm and cameraPos once from the deformed start; CalcFrame updates
                    // both through ref on each later ring.
                    _wtm = _manipulator.GetDeformMat(v);
                    tan = _wtm.MultiplyPoint3x4(_manipulator.Velocity(0).normalized);
                    binorm = (_wtm.MultiplyPoint3x4(_tm.MultiplyPoint3x4(_unitShapeVertices[0])) -
                              _wtm.MultiplyPoint3x4(_manipulator.Interp(0.0f))).normalized;
                    cameraPos = Vector3.Cross(tan, binorm);
                }
                var p = _manipulator.Interp(v);
                tan = _manipulator.Velocity(v).normalized;
                // The frame supplies the rotation, and SetTrans then moves it to the curve point
                // p.
                _wtm = _manipulator.CalcFrame(tan, ref binorm, ref cameraPos);
                MatrixUtility.SetTrans(ref _wtm, p);

                // One extra pass repeats shape vertex 0 at the seam with uv.x = 1.
                for (int i = 0; i <= _unitShapeVertices.Length; i++)
                {
                    var apos = _tm.MultiplyPoint3x4(_unitShapeVertices[i % _unitShapeVertices.Length]);
                    _verts[vertexIndex] = _wtm.MultiplyPoint3x4(apos);
                    // For a 40-long hose, ring v = 0.25 gets uv.y = 10.
                    uv.y = v*length;
                    uv.x = (float)i / _unitShapeVertices.Length;
                    _vertsForCollider[vertcountForCollider++] = _verts[vertexIndex];
                    _uvs[vertexIndex++] = uv;
                }
            }
            // tri
            if (assignBoth)
            {
                // The ring stride; the quads never need wraparound because the seam vertex closes
                // the ring.
                int ntris = k_Sides + 1;
                // bend mesh
                for (int j = 0; j < segNum; j++)
                {
                    for (int i = 0; i < _unitShapeVertices.Length; i++)
                    {
                        // Quad (j, i) becomes two triangles over vertices j·17+i, j·17+i+1,
                        // (j+1)·17+i and (j+1)·17+i+1.
                        _tris[indexOffset++] = j * ntris + i + m_vertexoffset_single;
                        _tris[indexOffset++] = (j + 1) * ntris + (i + 1) % ntris + m_vertexoffset_single;
                        _tris[indexOffset++] = (j + 1) * ntris + i + m_vertexoffset_single;

                        _tris[indexOffset++] = j * ntris + i + m_vertexoffset_single;
                        _tris[indexOffset++] = j * ntris + (i + 1) % ntris + m_vertexoffset_single;
                        _tris[indexOffset++] = (j + 1) * ntris + (i + 1) % ntris + m_vertexoffset_single;
                            
                        // The collider indices match the outer render indices because both walls
                        // share offset 0 here.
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
                float v = (float)j / segNum;

                // very first point (without rotation of parent matrix)
                if ( j == 0 )
                {
                    // Seeded from the outer ring's first vertex, so both passes start from the
                    // same binorm and cameraPos values.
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

                // Inner rings are not copied into _vertsForCollider.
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
                        // Opposite winding to the outer wall, so the bore's faces turn the other
                        // way once normals are recalculated.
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
                // Clear comes first so triangles sized for the old vertex count are dropped before
                // the new arrays arrive.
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
                // Same sizes as before, so the stored triangles still match and are left
                // untouched.
                _manipulator.Mesh.vertices = _verts;
                _manipulator.Mesh.uv = _uvs;
                
                _manipulator.MeshForCollider.vertices = _vertsForCollider;
            }
            _manipulator.Mesh.RecalculateBounds();
            // Only the render mesh gets normals; the collider mesh gets bounds alone.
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
            // Hose3mmManipulator.UpdateMassesPosition puts the head mass at slot 2, so slot i + 3
            // holds the mass built from control point i, as long as MassesPos returns that array.
            for (int i = 0; i < controlPoints.Count; i++)
            {
                controlPoints[i] = _manipulator.MassesPos[i + 3];
            }
            // The same Mesh instances are attached again on every build.
            _manipulator.FlexiblePart.Model.SubPartForFlexibleMesh.Model.SetCustomMeshes(_manipulator.Mesh,null,_manipulator.MeshForCollider);

            _manipulator.HeadPart.Position = _manipulator.HeadPosition;
            // The tail part is moved to the tail mass target, just as the head part is.
            _manipulator.TailPart.Position = _manipulator.TailPosition;
        }

        /// <summary>
        /// Both rings use the same angles, so outer and inner vertex i differ only in radius.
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
                // i / 16 of a full turn; i = 8 gives π, the point (0, 0, -rad).
                float a = (float)i / 16 * Mathf.PI * 2;
                _unitShapeVertices[i] = new Vector3(Mathf.Sin(a) * rad, 0, Mathf.Cos(a) * rad);
                _innerUnitShapeVertices[i] = new Vector3(Mathf.Sin(a) * innerRad, 0, Mathf.Cos(a) * innerRad);
            }
        }
    }
}
