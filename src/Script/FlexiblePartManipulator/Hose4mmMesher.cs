/*
 * Rebuilds the 4mm hose's tube geometry from the manipulator's current spine each time BuildMesh
 * is called. Rings of 16 sides plus a duplicated seam vertex are swept along the spine, at half a
 * segment per unit of TotalLength. The sweep runs first at the outer radius, then at the inner
 * one, and adjacent rings are joined into quads. The render mesh gets both walls and UVs, while
 * the collider mesh gets only the outer wall. Index buffers are rebuilt only when the vertex count
 * changes, and afterwards the simulated positions are written back into the model's control points
 * and end parts.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class Hose4mmMesher : FlexiblePartManipulatorMesherBase
    {
        private Hose4mmManipulator _manipulator;
        private const int k_Sides = 16;
        /// <summary>
        /// Segments per unit of TotalLength: 55 units give (int)27.5 = 27 segments.
        /// </summary>
        private const float k_SegsPerUnit = 0.5f;
        private Vector3[] _verts, _vertsForCollider;
        private Vector2[] _uvs;
        private int[] _tris, _trisForCollider;
        private Matrix4x4 _tm, _wtm;

        private Vector3[] _unitShapeVertices, _innerUnitShapeVertices;

        public Hose4mmMesher(Hose4mmManipulator manipulator)
        {
            _manipulator = manipulator;
        }

        public override void BuildMesh()
        {
            float len = _manipulator.TotalLength;

            int iSegs = (int)(_manipulator.TotalLength * k_SegsPerUnit);

            float rad = 0;
            rad = _manipulator.Radius;
            BuildUnitShapeVertices(rad, _manipulator.InnerRadius);
            // With 27 segments this is 28 rings * 17 vertices * 2 walls = 952 vertices and 27 * 16
            // * 2 * 2 * 3 = 5184 indices; the collider arrays take half of each, for the outer
            // wall only.
            int iVertsReq = (iSegs + 1) * (k_Sides + 1) * 2; // per side
            int iTrisReq = iSegs * k_Sides * 2 * 2 * 3; // per side = segs x shapeverts x 2 tris per quad x 3 verts per tri

            if (_verts == null || _verts.Length != iVertsReq)
            {
                _verts = new Vector3[iVertsReq];
                _vertsForCollider = new Vector3[iVertsReq / 2];
            }
            bool newIndexData = false;
            // Topology depends only on the segment count, so a size change here triggers the
            // triangle rebuild and the mesh reset below.
            if (_uvs == null || _uvs.Length != iVertsReq)
            {
                _uvs = new Vector2[iVertsReq];
                _tris = new int[iTrisReq];
                _trisForCollider = new int[iTrisReq / 2];
                newIndexData = true;
            }

            // Each ring vertex passes through this fixed rotation before the spine frame; it is
            // rebuilt from identity on every call.
            _tm = Matrix4x4.identity;
            MatrixUtility.RotateX(ref _tm, -90f * Mathf.Deg2Rad);
            int v = 0, t = 0;

            int voffset = 0;
            int voffsetForCollider = 0;
            int t2 = 0;
            Vector2 uv = Vector2.zero;
            Vector3 tan = Vector3.zero;
            Vector3 bin = Vector3.zero;
            Vector3 norm = Vector3.zero;
            int vstart = v;
            int triVstart = voffsetForCollider;
            for (int ss = 0; ss <= iSegs; ++ss) // main surface
            {
                float segt = ss / (float)iSegs;
                // Only the first ring seeds norm and bin. norm points from the spine start toward
                // the first ring vertex, both transformed by GetDeformMat(0), and bin is its cross
                // product with the tangent; later rings carry them on.
                if (ss == 0)
                {
                    _wtm = _manipulator.GetDeformMat(segt); // start from fixed end
                    tan = _wtm.MultiplyPoint3x4(_manipulator.Velocity(0).normalized);
                    norm = (_wtm.MultiplyPoint3x4(_tm.MultiplyPoint3x4(_unitShapeVertices[0])) -
                            _wtm.MultiplyPoint3x4(_manipulator.Interp(0)))
                        .normalized;
                    bin = Vector3.Cross(tan, norm);
                }
                Vector3 spineP = _manipulator.Interp(segt);
                tan = _manipulator.Velocity(segt).normalized;

                // norm and bin are passed by ref, so whatever CalcFrame leaves in them is what the
                // next ring starts from.
                _wtm = _manipulator.CalcFrame(tan,ref norm, ref bin);

                // The frame supplies the orientation; its translation is then set to the spine
                // point.
                MatrixUtility.SetTrans(ref _wtm, spineP);
                // Runs one past the last side: the extra vertex repeats side 0 in position but
                // gets uv.x = 1 instead of 0, so texture coordinates run from 0 to 1 around the
                // ring.
                for (int si = 0; si <= _unitShapeVertices.Length; ++si)
                {
                    int si2 = si % _unitShapeVertices.Length;
                    var roundPos = _tm.MultiplyPoint3x4(_unitShapeVertices[si2]);
                    _verts[v] = _wtm.MultiplyPoint3x4(roundPos);
                    // uv.y is the distance along the hose and uv.x the fraction of the way around
                    // the ring.
                    uv.y = segt * len;
                    uv.x = si / (float)_unitShapeVertices.Length;
                    _vertsForCollider[voffsetForCollider++] = _verts[v];
                    _uvs[v++] = uv;
                }
            }
            // now tris
            if (newIndexData)
            {
                // Rings are vertInc = 17 vertices apart. For ring 0, side 0 the outer quad gives
                // triangles (0, 18, 17) and (0, 1, 18). The si + 1 column reaches at most 16, the
                // duplicated seam vertex, so the last quad closes the ring.
                int vertInc = _unitShapeVertices.Length + 1;
                for (int ss = 0; ss < iSegs; ++ss)
                {
                    for (int si = 0; si < _unitShapeVertices.Length; ++si)
                    {
                        _tris[t++] = ss * vertInc + si + vstart;
                        _tris[t++] = (ss + 1) * vertInc + ((si + 1) % vertInc) + vstart;
                        _tris[t++] = (ss + 1) * vertInc + si + vstart;
                        _tris[t++] = ss * vertInc + si + vstart;
                        _tris[t++] = ss * vertInc + ((si + 1) % vertInc) + vstart;
                        _tris[t++] = (ss + 1) * vertInc + ((si + 1) % vertInc) + vstart;

                        // Collider indices repeat the outer ones; triVstart and vstart are both 0
                        // here, because the outer wall starts each array.
                        _trisForCollider[t2++] = ss * vertInc + si + triVstart;
                        _trisForCollider[t2++] = (ss + 1) * vertInc + ((si + 1) % vertInc) + triVstart;
                        _trisForCollider[t2++] = (ss + 1) * vertInc + si + triVstart;
                        _trisForCollider[t2++] = ss * vertInc + si + triVstart;
                        _trisForCollider[t2++] = ss * vertInc + ((si + 1) % vertInc) + triVstart;
                        _trisForCollider[t2++] = (ss + 1) * vertInc + ((si + 1) % vertInc) + triVstart;
                    }
                }
            }

            // Inner-wall vertices follow the outer ones, starting at 952 / 2 = 476 in the example
            // above.
            vstart = v;
            // Same sweep as the outer wall at the inner radius, with the frame seeded again from
            // the outer ring's first vertex; inner vertices are not copied to the collider.
            for (int ss = 0; ss <= iSegs; ++ss) // inner surface
            {
                float segt = ss / (float)iSegs;
                if (ss == 0)
                {
                    _wtm = _manipulator.GetDeformMat(segt); // start from fixed end
                    tan = _wtm.MultiplyPoint3x4(_manipulator.Velocity(0).normalized);
                    norm = (_wtm.MultiplyPoint3x4(_tm.MultiplyPoint3x4(_unitShapeVertices[0])) -
                            _wtm.MultiplyPoint3x4(_manipulator.Interp(0))).normalized;
                    bin = Vector3.Cross(tan, norm);
                }
                Vector3 spineP = _manipulator.Interp(segt);
                tan = _manipulator.Velocity(segt).normalized;

                _wtm = _manipulator.CalcFrame(tan,ref norm, ref bin);

                MatrixUtility.SetTrans(ref _wtm, spineP);
                for (int si = 0; si <= _innerUnitShapeVertices.Length; ++si)
                {
                    int si2 = si % _innerUnitShapeVertices.Length;
                    var roundPos = _tm.MultiplyPoint3x4(_innerUnitShapeVertices[si2]);
                    _verts[v] = _wtm.MultiplyPoint3x4(roundPos);
                    
                    uv.y = segt * len;
                    uv.x = si / (float)_innerUnitShapeVertices.Length;
                    _uvs[v++] = uv;
                }
            }

            if (newIndexData)
            {
                int vertInc = _innerUnitShapeVertices.Length + 1;
                for (int ss = 0; ss < iSegs; ++ss)
                {
                    for (int si = 0; si < _innerUnitShapeVertices.Length; ++si)
                    {
                        // With a = (ss, si), b = (ss, si + 1), c = (ss + 1, si) and d = (ss + 1,
                        // si + 1), the outer wall used (a, d, c) and (a, b, d); here the winding
                        // is (a, c, d) and (a, d, b), so these faces point into the bore.
                        _tris[t++] = ss * vertInc + si +  vstart;
                        _tris[t++] = (ss+1) * vertInc + si +  vstart;
                        _tris[t++] = (ss+1) * vertInc + ((si+1) % vertInc) +  vstart;
                        _tris[t++] = ss * vertInc + si +  vstart;
                        _tris[t++] = (ss+1) * vertInc + ((si+1) % vertInc) +  vstart;
                        _tris[t++] = ss * vertInc + ((si+1) % vertInc) +  vstart;
                    }
                }
            }

            if (newIndexData)
            {
                // Clear drops the old triangles first, so a vertex array of the new size can be
                // assigned before the indices that refer to it.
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
                // The vertex count is unchanged, so the existing triangles stay valid and only
                // positions and UVs are uploaded.
                _manipulator.Mesh.vertices = _verts;
                _manipulator.Mesh.uv = _uvs;
                _manipulator.MeshForCollider.vertices = _vertsForCollider;
            }

            _manipulator.Mesh.RecalculateBounds();
            // Normals are computed for the render mesh only; the collider gets bounds only.
            _manipulator.Mesh.RecalculateNormals();
            _manipulator.MeshForCollider.RecalculateBounds();
            
            BuildObjectLinksForStudio();
        }

        /// <summary>
        /// Copies simulated positions back into the model. Control point i is at padded index i +
        /// 3, past the two head slots and the head mass, so point 0 reads _masses[1]. Also
        /// refreshes the sub part's meshes and moves both end parts.
        /// </summary>
        private void BuildObjectLinksForStudio()
        {
            List<Vector3> positions = _manipulator.FlexiblePart.Model.ControlPointPositionForFlexiblePart;
            for (int i = 0; i < positions.Count; ++i)
            {
                positions[i] = _manipulator.MassesPos[i + 3];
            }

            _manipulator.FlexiblePart.Model.SubPartForFlexibleMesh.Model.SetCustomMeshes(_manipulator.Mesh, null, _manipulator.MeshForCollider);
            _manipulator.HeadPart.Position = _manipulator.HeadPosition;
            _manipulator.TailPart.Position = _manipulator.TailPosition;
        }

        /// <summary>
        /// Lays 16 points on two circles in the XZ plane, with side i at i / 16 of a turn, so side
        /// 4 lands at (rad, 0, 0). The arrays are reused across calls because the side count is
        /// fixed.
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

            for (int i = 0; i < k_Sides; ++i)
            {
                float angrad = ((i / (float)(k_Sides)) * Mathf.PI * 2f);
                _unitShapeVertices[i] = new Vector3(Mathf.Sin(angrad) * rad, 0, Mathf.Cos(angrad) * rad);
                _innerUnitShapeVertices[i] = new Vector3(Mathf.Sin(angrad) * innerRad, 0, Mathf.Cos(angrad) * innerRad);
            }
        }
    }
}
