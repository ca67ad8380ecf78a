/*
 * Turns the manipulator's simulated curve into one tube mesh used for both rendering and
 * collision. BuildMesh samples the curve at two rings per unit of TotalLength and orients each
 * 17-vertex ring with a frame carried over from the previous ring. Ring radius switches between
 * 1.5 and 4 by section, and each switch adds a duplicate ring that forms a step. Triangles are
 * rebuilt only when the vertex count changes. BuildObjectLinksForStudio then copies simulated
 * positions into the stored control points, reattaches the meshes and moves the head and tail
 * parts.
 */
using Studio.Common;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class Hose_x64_Mesher : FlexiblePartManipulatorMesherBase
    {
        private Hose_x64_Manipulator _manipulator;

        #region Constants

        private const int k_Sides = 16;        //tube 단면의 원주 방향 정점 갯수
        /// <summary>
        /// Rings per unit of curve length; with TotalLength 373 that is 746 spans.
        /// </summary>
        private const float k_SegsPerUnit = 2;
        public const float k_SmallStrandRadius = 1.5f;
        public const float k_LargeStrandRadius = 4;

        #endregion

        private Vector3[] _verts;
        private Vector2[] _uvs;
        private int[] _tris;
        private int[] _trisForCollider;
        private Matrix4x4 _tm;    //정점 로컬이동
        private Matrix4x4 _wtm;   //최종정점 이동
        /// <summary>
        /// Unit rings in the y = 0 plane, filled by BuildUnitMeshVertices.
        /// </summary>
        private Vector3[] _unitSmallTubeVertices;
        private Vector3[] _unitLargeTubeVertices;
        
        public Hose_x64_Mesher(Hose_x64_Manipulator manipulator)
        {
            _manipulator = manipulator;
        }

        // Build the square array along the line, and convert the vertices to model space
        public override void BuildMesh()
        {
            var length = _manipulator.TotalLength;
            // Truncated to int, so a fractional TotalLength loses its last partial span.
            var borderCount = (int)(_manipulator.TotalLength * k_SegsPerUnit);   // 몇 조각을 만들어서 휘어지게 할 것인가
            BuildUnitMeshVertices();

            // Assumes one thick section per full group of six links, each adding two extra rings
            // (on entry and exit): floor(58 / 6) * 2 = 18.
            var largePieceCount = Mathf.FloorToInt(_manipulator.LinkCount / 6f) * 2; // 굵기가 바뀌는 지점마다 추가되는 단면 수

            // Each ring holds 17 vertices (16 sides plus a repeated seam vertex): (746 + 18 + 1) *
            // 17 = 13005, which stays under the 65535 limit of Unity's default 16-bit index
            // format.
            var vertexCount = (borderCount + largePieceCount + 1) * (k_Sides + 1);
            // Two triangles per side between each pair of consecutive rings: 16 * 2 * 764 = 24448.
            var triangleCount = k_Sides * 2 * (borderCount + largePieceCount);

            // These allocations could be trimmed, but would require more effort to handle geometry
            // count differences...
            if (_verts == null || _verts.Length != vertexCount)
                _verts = new Vector3[vertexCount];

            // A reallocation of _uvs means the vertex count changed, so triangles must be rebuilt
            // and the meshes cleared; the first call always takes this path.
            var needsToBeRebuiltForCollider = false;
            if (_uvs == null || _uvs.Length != vertexCount)
            {
                _uvs = new Vector2[vertexCount];
                _tris = new int[triangleCount * 3];
                _trisForCollider = new int[triangleCount * 3];
                needsToBeRebuiltForCollider = true;
            }

            // Compute initial rotation once, and adjust by the correct amount
            _tm = Matrix4x4.identity;
            // A quarter turn about X applied to every unit ring vertex before the per-ring frame
            // _wtm.
            MatrixUtility.RotateX(ref _tm, -Mathf.PI / 2);

            // Actual iterate from 0 to length
            var triIndex = 0;
            var triIndexForCollider = 0;
            var vIndex = 0;

            // uv의 x는 원주 방향, y는 처음부터 끝까지 길이 => x는 item texture에 맞게 책정, y는 고정 비율로 증가
            var uv = Vector2.zero;
            Vector3 lastFrontDir = Vector3.zero, lastRightDir = Vector3.zero, lastUpDir = Vector3.zero;

            var unitTubeVertices = _unitSmallTubeVertices;
            for (var i = 0; i <= borderCount; ++i)
            {
                var deformRatio = (float)i / borderCount; // 시작에서 몇 % 지점으로부터 떨어져 있는가

                // First ring only: seeds the right and up directions from the first ring vertex
                // relative to the curve start, so CalcFrame has a frame to carry forward.
                if (i == 0)
                {
                    _wtm = _manipulator.GetDeformMat(deformRatio);
                    lastFrontDir = _wtm.MultiplyPoint3x4(_manipulator.Velocity(0).normalized);
                    var position = _wtm.MultiplyPoint3x4(_tm.MultiplyPoint3x4(unitTubeVertices[0]));
                    lastRightDir = (position - _wtm.MultiplyPoint3x4(_manipulator.Interp(0))).normalized;
                    lastUpDir = Vector3.Cross(lastFrontDir, lastRightDir);
                }

                var pos = _manipulator.Interp(deformRatio);

                // 1. 원주 방향으로 만드는 vertex 갯수 맞추기
                var direction = _manipulator.Velocity(deformRatio).normalized;
                // CalcFrame updates lastRightDir and lastUpDir through ref, so each ring's
                // orientation depends on the previous one and rings must be built in order from i
                // = 0.
                _wtm = _manipulator.CalcFrame(direction, ref lastRightDir, ref lastUpDir);
                MatrixUtility.SetTrans(ref _wtm, pos);

                var currentPoint = _manipulator.GetCurrentPoint(deformRatio) % 6;
                // Thick rings where GetCurrentPoint's result mod 6 is 4 or 5, thin ones elsewhere.
                var nextTubeVertices = currentPoint != 4 && currentPoint != 5 ? _unitSmallTubeVertices : _unitLargeTubeVertices;

                // 2. 굵기가 바뀌는 지점에서는 이전 굵기의 단면을 같은 위치에 한 번 더 만들어 단차를 만듦
                if (unitTubeVertices != nextTubeVertices)
                {
                    for (var j = 0; j <= unitTubeVertices.Length; ++j)  // 0 ~ 16 = 17
                    {
                        var modified = _tm.MultiplyPoint3x4(unitTubeVertices[j % unitTubeVertices.Length]);
                        _verts[vIndex] = _wtm.MultiplyPoint3x4(modified);

                        uv.y = deformRatio * length;
                        uv.x = (j / (float)unitTubeVertices.Length);
                        _uvs[vIndex++] = uv;
                    }

                    unitTubeVertices = nextTubeVertices;
                }
                
                // j % 16 reuses vertex 0 for the seam at j = 16, while uv.x reaches 1 so the
                // texture does not run backward across the seam.
                for (var j = 0; j <= unitTubeVertices.Length; ++j)  // 0 ~ 16 = 17
                {
                    var modified = _tm.MultiplyPoint3x4(unitTubeVertices[j % unitTubeVertices.Length]);
                    _verts[vIndex] = _wtm.MultiplyPoint3x4(modified);

                    uv.y = deformRatio * length;
                    uv.x = (j / (float)unitTubeVertices.Length);
                    _uvs[vIndex++] = uv;
                }
            }

            if (needsToBeRebuiltForCollider)
            {
                    // 하나의 포인트(deform ratio)에 대해 _item이 그려지고 그 사이가 trianglearray
                    // 가로는 각 구간마다, 세로는 전체 구간에 대해
                    var numItems = k_Sides + 1;     //17칸 하나당 하나의 _item 만들어짐 => deform ratio 단위로.

                    // 가로(구간별로)
                    for (var k = 0; k < _verts.Length - numItems; k += numItems)
                    {
                        // numItems is 17 and l stops at 15, so (l + 1) % numItems never wraps; the
                        // last quad closes on seam vertex 16, not vertex 0.
                        for (var l = 0; l < k_Sides; ++l)
                        {
                            _tris[triIndex++] = k + l;
                            _tris[triIndex++] = k + numItems + (l + 1) % numItems;
                            _tris[triIndex++] = k + numItems + l;
                            _tris[triIndex++] = k + l;
                            _tris[triIndex++] = k + (l + 1) % numItems;
                            _tris[triIndex++] = k + numItems + (l + 1) % numItems;
                            
                            // The collider gets the same triangles, kept in a separate array.
                            _trisForCollider[triIndexForCollider++] = k + l;
                            _trisForCollider[triIndexForCollider++] = k + numItems + (l + 1) % numItems;
                            _trisForCollider[triIndexForCollider++] = k + numItems + l;
                            _trisForCollider[triIndexForCollider++] = k + l;
                            _trisForCollider[triIndexForCollider++] = k + (l + 1) % numItems;
                            _trisForCollider[triIndexForCollider++] = k + numItems + (l + 1) % numItems;
                        }
                    }
            }

            // Clear comes first because the new vertex count may not fit the triangles already on
            // the mesh; otherwise the count is unchanged, the existing triangles still fit, and
            // only positions and uvs are replaced.
            if (needsToBeRebuiltForCollider)
            {
                _manipulator.Mesh.Clear();
                _manipulator.Mesh.vertices = _verts;
                _manipulator.Mesh.uv = _uvs;
                _manipulator.Mesh.triangles = _tris;
                
                _manipulator.MeshForCollider.Clear();
                _manipulator.MeshForCollider.vertices = _verts;
                _manipulator.MeshForCollider.triangles = _trisForCollider;
            }
            else
            {
                _manipulator.Mesh.vertices = _verts;
                _manipulator.Mesh.uv = _uvs;
                
                _manipulator.MeshForCollider.vertices = _verts;
            }

			_manipulator.Mesh.RecalculateBounds();
			// Normals are computed for the rendered mesh only; the collider mesh gets bounds only.
			_manipulator.Mesh.RecalculateNormals();
            _manipulator.MeshForCollider.RecalculateBounds();
            
            // Runs after the meshes are updated so the submodel receives them in their current
            // state.
            BuildObjectLinksForStudio();
        }

        /// <summary>
        /// MassesPos holds aux, head mass, inner masses, tail mass, aux, so control point i is
        /// MassesPos[i + 2].
        /// </summary>
        private void BuildObjectLinksForStudio()
        {
            // 1. Update control point to studio data
            var currentControlPightPositions = _manipulator.FlexiblePart.Model.ControlPointPositionForFlexiblePart;
            for (var i = 0; i < currentControlPightPositions.Count; ++i)
            {
                currentControlPightPositions[i] = _manipulator.MassesPos[i + 2];
            }
            
            // 2. Update Model: SubPartForFlexibleMesh
            _manipulator.FlexiblePart.Model.SubPartForFlexibleMesh.Model.SetCustomMeshes(_manipulator.Mesh, null,
                _manipulator.MeshForCollider);
            
            // 3. Update Head/Tail part position
            _manipulator.HeadPart.Position = _manipulator.HeadPosition;     // head position
            _manipulator.TailPart.Position = _manipulator.TailPosition;  // tail position;
        }
        
        /// <summary>
        /// Builds 16-point unit rings in the y = 0 plane at angle i / 16 * 2π, with x from sine and
        /// z from cosine: i = 0 gives (0, 0, r) and i = 4 gives (r, 0, 0). Arrays are reallocated
        /// only when missing or the wrong size.
        /// </summary>
        private void BuildUnitMeshVertices()
        {
            if (_unitSmallTubeVertices == null || _unitSmallTubeVertices.Length != k_Sides)
                _unitSmallTubeVertices = new Vector3[k_Sides];
            if (_unitLargeTubeVertices == null || _unitLargeTubeVertices.Length != k_Sides)
                _unitLargeTubeVertices = new Vector3[k_Sides];
            
            for (var i = 0; i < k_Sides; ++i)
            {
                var t = i / (float)k_Sides * Mathf.PI * 2;
                _unitSmallTubeVertices[i] = new Vector3(Mathf.Sin(t) * k_SmallStrandRadius, 0, Mathf.Cos(t) * k_SmallStrandRadius);
                _unitLargeTubeVertices[i] = new Vector3(Mathf.Sin(t) * k_LargeStrandRadius, 0, Mathf.Cos(t) * k_LargeStrandRadius);
            }
        }
    }
}
