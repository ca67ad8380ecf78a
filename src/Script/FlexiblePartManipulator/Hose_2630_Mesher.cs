/*
 * Builds the tube mesh of hose 2630 from its manipulator's simulated curve and writes the
 * simulated control points back into the LDraw model. BuildMesh samples the curve at two segments
 * per unit of TotalLength and places a 17-vertex ring at each sample. Each ring uses either a
 * small or a large cross-section, and one extra ring is added wherever the section changes.
 * Triangles are built only when the arrays are reallocated; later calls refresh just the vertices
 * and UVs of the render and collider meshes. BuildMesh finishes with BuildObjectLinksForStudio,
 * which updates the model's control point list, sub model meshes and end parts.
 */
using Studio.Connectivity;
using System.Collections.Generic;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    /// <summary>
    /// Hose(2630) のメッシュ生成クラスです。
    /// Unity の Mesh や LDraw モデルの更新を行います。
    /// </summary>
    public class Hose_2630_Mesher : FlexiblePartManipulatorMesherBase
    {
        private Hose_2630_Manipulator _manipulator;

        public Hose_2630_Mesher(Hose_2630_Manipulator manipulator) { _manipulator = manipulator; }

        // 伸長などによる変形を行っていない時の管を構成する点の数
        private const int k_Sides = 16;

        // 1 LDU 辺りのセグメント数
        private const float k_SegsPerUnit = 2f;

        // 管を構成する各パートの半径
        public const float k_SmallStrandRadius = 2.5f;
        /// <summary>
        /// The small section has radius 2.5 and the large one radius 4, both drawn with 16 sides.
        /// </summary>
        public const float k_LargeStrandRadius = 4f;

        // 管をパス形状に沿って生成するのに使う
        private Vector3[] _verts; // 頂点座標配列
        private Vector2[] _uvs; // UV 座標配列
        private int[] _tris; // 三角形配列
        private int[] _trisForCollider; // コリジョン用の三角形配列
        private Matrix4x4 _tm; // 「この軸とこの位置に向いている状態」を作り出す
        private Matrix4x4 _wtm; // _tm + 物理シミュの変形状態を加味した変換行列
        private Vector3[] _unitSmallTubeVertices; // あらかじめ計算した「チューブ断面の1リング分」の2D配列 (小円)
        private Vector3[] _unitLargeTubeVertices; // あらかじめ計算した「チューブ断面の1リング分」の2D配列 (大円)

        /// <summary>
        /// 物理シミュレーション結果をもとに Mesh の更新を行います。
        /// </summary>
        public override void BuildMesh()
        {
            // 全長からセグメント数を求める
            var totalLength = _manipulator.TotalLength;
            // Example: a TotalLength of 100 gives 200 segments and 201 regular rings; the cast
            // drops any fractional segment.
            var seg = (int)(_manipulator.TotalLength * k_SegsPerUnit);

            // Called on every rebuild. The unit rings depend only on constants, so their arrays
            // are reused once allocated.
            BuildUnitMeshVertices();

            // 継ぎ目部分で断面が切り替わる際に追加されるリングの数
            var jointRings = Mathf.FloorToInt(_manipulator.LinkCount / 3f) * 2;
            // Each ring has k_Sides + 1 vertices, with the last repeating the first angle so that
            // UV x can run from 0 to 1. Extra rings number floor(LinkCount / 3) * 2, which is 18
            // for 28 links, so 200 segments give (200 + 18 + 1) * 17 vertices.
            var numVerts = (seg + jointRings + 1) * (k_Sides + 1); // チューブを構成する点の数
            // Two triangles per side between each pair of adjacent rings.
            var numTris = (2 * k_Sides) * (seg + jointRings); // チューブを構成する三角形の数

            if (_verts == null || _verts.Length != numVerts)
            {// 頂点配列
                _verts = new Vector3[numVerts];
            }

            var isNew = false;
            // A reallocated UV array means the ring count changed, so the triangles must be
            // rebuilt. isNew carries this to the topology and mesh-assignment steps below.
            if (_uvs == null || _uvs.Length != numVerts)
            {//UV、三角形配列
                _uvs = new Vector2[numVerts];
                _tris = new int[numTris * 3];
                _trisForCollider = new int[numTris * 3];
                isNew = true;
            }

            // まず「この軸とこの位置に向いている状態」を作り出す
            // 単位行列を作って
            _tm = Matrix4x4.identity;
            // x回転で90度回して、管が z+ 方向を向いている状態にする
            MatrixUtility.RotateX(ref _tm, 0.5f * -Mathf.PI);

            //チューブを構成する各点の座標を計算
            var vertCount = 0;
            // 三角形配列に頂点座標配列における「頂点のプロット順」を格納
            var tcount = 0;
            var tcountForCollider = 0;

            var uv = Vector2.zero;

            Vector3 position, dir = Vector3.zero, dx = Vector3.zero, dy = Vector3.zero;

            // 伸長による変形を行っていない状態の管の断面形状を定義する配列
            var unitTubeVertices = _unitSmallTubeVertices;

            for (int i = 0; i <= seg; i++)
            {
                var amt = (float)i / seg;
                // The first sample seeds the frame: X comes from the transformed start velocity, Y
                // from the first profile vertex relative to the curve start, and Z is their cross
                // product.
                if (i == 0)
                {// 初期処理
                    _wtm = _manipulator.GetDeformMat(amt);
                    dx = _wtm.MultiplyPoint3x4(_manipulator.Velocity(0f).normalized); // 速度を取得して X 軸にする
                    dy = (_wtm.MultiplyPoint3x4(_tm.MultiplyPoint3x4(unitTubeVertices[0])) -
                        _wtm.MultiplyPoint3x4(_manipulator.Interp(0f))).normalized; // 通常軸 Y 軸ベクトル
                    dir = Vector3.Cross(dx, dy); // 上記解釈に基づく Z 軸ベクトル (外積で求める)
                }
                // 断面形状を定義する配列を取得して接続部の幅を調整
                position = _manipulator.Interp(amt); // この位置にパートを置く
                // CalcFrame updates dy and dir in place, so each ring's frame carries on from the
                // previous sample.
                dx = _manipulator.Velocity(amt).normalized; // 速度を取得して X 軸にする
                _wtm = _manipulator.CalcFrame(dx, ref dy, ref dir);
                MatrixUtility.SetTrans(ref _wtm, position);
                // Samples whose GetCurrentPoint index is a multiple of 3 use the small section;
                // all others use the large one.
                var currentVertices = (_manipulator.GetCurrentPoint(amt) % 3 == 0) ?
                    _unitSmallTubeVertices : _unitLargeTubeVertices; // 指定ポイントの座標と配列を参照する

                // 小可用管と大可用管の判定
                if (unitTubeVertices != currentVertices)
                {// diff 点の場合、暫定的に自分が先頭の点になり、新しい管断面の形状に座標を更新する
                    // On a section change, one ring with the old profile is written at this same
                    // frame before the switch, so the tube steps from one radius to the other at a
                    // single position.
                    for (int j = 0; j <= unitTubeVertices.Length; j++)
                    {
                        var p = _tm.MultiplyPoint3x4(unitTubeVertices[j % unitTubeVertices.Length]);
                        _verts[vertCount] = _wtm.MultiplyPoint3x4(p);
                        // UV y is the distance along the tube in units, and UV x runs from 0 to 1
                        // around the ring.
                        uv.y = amt * totalLength;
                        uv.x = (float)j / unitTubeVertices.Length;
                        _uvs[vertCount++] = uv;
                    }
                    unitTubeVertices = currentVertices;
                }

                for (int j = 0; j <= unitTubeVertices.Length; j++)
                {
                    var vertex = _tm.MultiplyPoint3x4(unitTubeVertices[j % unitTubeVertices.Length]);
                    _verts[vertCount] = _wtm.MultiplyPoint3x4(vertex);
                    uv.y = amt * totalLength;
                    uv.x = (float)j / unitTubeVertices.Length;
                    _uvs[vertCount++] = uv;
                }
            }

            if (isNew)
            {// 1リング下の頂点群 - 1リング上の頂点群で紐付ける 
                // The ring stride is 17. Each pass connects one ring to the next and stops before
                // the last ring, so i + s1 + j stays within the vertex array.
                var s1 = unitTubeVertices.Length + 1;
                for (int i = 0, n = _verts.Length - s1; i < n; i += s1)
                {
                    for (int j = 0; j < k_Sides; j++)
                    {
                        _tris[tcount++] = i + j;
                        _tris[tcount++] = i + s1 + (j + 1) % s1;
                        _tris[tcount++] = i + s1 + j;

                        _tris[tcount++] = i + j;
                        _tris[tcount++] = i + (j + 1) % s1;
                        _tris[tcount++] = i + s1 + (j + 1) % s1;

                        // The collider triangles repeat the render triangles exactly.
                        _trisForCollider[tcountForCollider++] = i + j;
                        _trisForCollider[tcountForCollider++] = i + s1 + (j + 1) % s1;
                        _trisForCollider[tcountForCollider++] = i + s1 + j;

                        _trisForCollider[tcountForCollider++] = i + j;
                        _trisForCollider[tcountForCollider++] = i + (j + 1) % s1;
                        _trisForCollider[tcountForCollider++] = i + s1 + (j + 1) % s1;
                    }
                }
            }

            if (isNew)
            {// メッシュに作成したデータを代入
                // The topology is new, so each mesh is cleared before vertex and index arrays of
                // the new size are assigned.
                _manipulator.Mesh.Clear();
                _manipulator.Mesh.vertices = _verts;
                _manipulator.Mesh.uv = _uvs;
                _manipulator.Mesh.triangles = _tris;

                _manipulator.MeshForCollider.Clear();
                _manipulator.MeshForCollider.vertices = _verts;
                _manipulator.MeshForCollider.triangles = _trisForCollider;
            }
            else
            {// Unity 側のメッシュを更新
                // The topology is unchanged, so only positions and UVs are replaced and the
                // triangle arrays already on the meshes stay valid.
                _manipulator.Mesh.vertices = _verts;
                _manipulator.Mesh.uv = _uvs;
                _manipulator.MeshForCollider.vertices = _verts;
            }

            _manipulator.Mesh.RecalculateBounds();
            // Normals are recalculated only for the render mesh; the collider mesh gets new bounds
            // only.
            _manipulator.Mesh.RecalculateNormals();
            _manipulator.MeshForCollider.RecalculateBounds();

            // CADデータ(LDrawModel)の制御点情報を更新
            BuildObjectLinksForStudio();
        }

        private void BuildObjectLinksForStudio()
        {
            // マニピュレータで物理計算した制御点の位置でモデルを更新
            List<Vector3> posArray = _manipulator.FlexiblePart.Model.ControlPointPositionForFlexiblePart;
            // Writes simulated positions into the model's list in place. Index i + 2 skips the
            // outer head slot and the head mass in the layout that UpdateMassesPosition fills.
            for (int i = 0; i < posArray.Count; i++)
            {
                posArray[i] = _manipulator.MassesPos[i + 2];
            }

            // Rebinds the meshes to the sub model so the model refers to the updated geometry.
            _manipulator.FlexiblePart.Model.SubPartForFlexibleMesh.Model.SetCustomMeshes(
                _manipulator.Mesh, null, _manipulator.MeshForCollider);

            //チューブの先端と終端はパート
            _manipulator.HeadPart.Position = _manipulator.HeadPosition;
            _manipulator.TailPart.Position = _manipulator.TailPosition;
        }

        /// <summary>
        /// 変形を行っていない状態のチューブ形状の頂点をあらかじめ計算して格納する
        /// </summary>
        private void BuildUnitMeshVertices()
        {
            if (_unitSmallTubeVertices == null || _unitSmallTubeVertices.Length != k_Sides)
            {
                _unitSmallTubeVertices = new Vector3[k_Sides];
            }
            if (_unitLargeTubeVertices == null || _unitLargeTubeVertices.Length != k_Sides)
            {
                _unitLargeTubeVertices = new Vector3[k_Sides];
            }

            // Places sixteen points on a circle in the local XZ plane, 22.5 degrees apart and
            // starting on +Z; _tm later turns this plane to face along the tube.
            for (int i = 0; i < k_Sides; ++i)
            {
                float angle = (float)i / k_Sides * Mathf.PI * 2.0f;
                _unitSmallTubeVertices[i] = new Vector3(Mathf.Sin(angle) * k_SmallStrandRadius, 0, Mathf.Cos(angle) * k_SmallStrandRadius);
                _unitLargeTubeVertices[i] = new Vector3(Mathf.Sin(angle) * k_LargeStrandRadius, 0, Mathf.Cos(angle) * k_LargeStrandRadius);
            }
        }
    }
}
