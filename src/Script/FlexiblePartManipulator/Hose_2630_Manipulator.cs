/*
 * Drives the simulated shape of hose part 2630 as a chain of masses joined by springs, between two
 * end parts whose names start with the tip part name. FindAndSetHeadAndTailPart must run first,
 * because ConfigureManipulatorAsync reads the head and tail transforms to place the two pinned end
 * masses. For a newly added part, configuration lays 27 control points on a straight line.
 * Otherwise it reuses the control points stored in the model, resampling them when their count is
 * wrong. It then builds springs, torque springs and end constraints over these points and hands
 * the shared Mesh and MeshForCollider to Hose_2630_Mesher. The model's control point list is
 * shared state: the mesher writes simulated positions back into it, and GenerateConnectivity turns
 * it into axle and fixed connection points.
 */
using Cysharp.Threading.Tasks;
using Studio.Connectivity;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace Script.FlexiblePartManipulator
{
    /// <summary>
    /// Hose (2630) の柔軟パーツマニピュレータです。
    /// 大小異なるチューブと、チュービングの交差部分のチューブで構成されています。
    /// Studio 用で使われています。
    /// </summary>
    public class Hose_2630_Manipulator : FlexiblePartManipulatorBase
    {
        // チューブ先端のパーツの名前
        private const string k_TipPartName = "2630k01.dat";

        // リンク間の長さ
        private const float k_LinkLength = 20f;

        // チューブの半径
        private const float k_Radius = 4f;

        // チュービングのリンク数
        public int LinkCount
        {
            // Equals the number of entries in the link length array, 28, which is one per spring
            // between consecutive masses. The control point count is one less, 27.
            get { return k_LinkLengthArray.Length; }
        }

        // メッシュ
        public Mesh Mesh { get; private set; }
        /// <summary>
        /// Holds the same vertex array as Mesh but has its own triangle array, and the mesher
        /// recalculates only its bounds, not its normals.
        /// </summary>
        public Mesh MeshForCollider { get; private set; }

        // 先端のパーツのオフセット
        private readonly Vector3 k_TipPositionOffset = new Vector3(0, 19, 0);

        // チュービングの各リンクの長さ
        private readonly float[] k_LinkLengthArray = new[] // 全長 = 372LDU
        {
            11f,
            10f, 10f, 20f, 10f, 10f, 20f, 10f, 10f, 20f, 10f, 10f, 20f,
            10f, 10f, 20f, 10f, 10f, 20f, 10f, 10f, 20f, 10f, 10f, 20f,
            10f, 10f, 11f,
        };

        /// <summary>
        /// These serialized stiffness values are copied into the base spring constants each time
        /// ConfigureManipulatorAsync runs, so an edit takes effect only at the next configuration.
        /// </summary>
        [SerializeField] private float springKOverride = 20f;
        [SerializeField] private float torqueSpringKOverride = 30f;
        [SerializeField] private float torqueSpringKForEndMassOverride = 30f;

        /// <summary>
        /// LDraw の部品から先端と終端を見つけて _headTransform および _tailTransform にセットします。
        /// </summary>
        protected override void FindAndSetHeadAndTailPart()
        {
            // Scans children in order. The first child whose name starts with the tip part name
            // becomes the head, and every later match overwrites the tail, so with more than two
            // matches the last one wins. A head that is already set is kept on a second call.
            for (int i = 0; i < FlexiblePartTransform.childCount; i++)
            {//チューブは必ずパート名 "2630k01.dat" で始まる
                var child = FlexiblePartTransform.GetChild(i);
                if (child.gameObject.name.StartsWith(k_TipPartName))
                {
                    if (_headPartTransform == null)
                    {
                        _headPartTransform = child;
                        HeadPart = child.GetComponent<DrawableElement>().LDrawPart;
                    }
                    else
                    {
                        _tailPartTransform = child;
                        TailPart = child.GetComponent<DrawableElement>().LDrawPart;
                    }
                }
            }
        }

        /// <summary>
        /// チュービングマニピュレータを設定します。
        /// </summary>
        protected override UniTask ConfigureManipulatorAsync()
        {
            // "2630k01.dat" と "2630k01.dat" の位置関係を定める
            _headPositionOffset.Set(k_TipPositionOffset.x, k_TipPositionOffset.y, k_TipPositionOffset.z);
            // Both ends use the same offset, so each end mass sits 19 units along its tip part's
            // local Y.
            _tailPositionOffset.Set(k_TipPositionOffset.x, k_TipPositionOffset.y, k_TipPositionOffset.z);

            // その他の各種パラメータを設定
            Radius = k_Radius;
            _springK = springKOverride;
            _torqueSpringK = torqueSpringKOverride;
            _torqueSpringKForEndMass = torqueSpringKForEndMassOverride;
            DoCollide = true;
            SelfCollide = false;
            LinkLength = k_LinkLength;

            // 先端の位置、終端の位置
            var headMassPosition = _headPartTransform.localPosition
                + _headPartTransform.localRotation * _headPositionOffset;
            // Example: a tail part at local position (0, 0, 100) with identity rotation gives a
            // tail mass at (0, 19, 100).
            var tailMassPosition = _tailPartTransform.localPosition
                + _tailPartTransform.localRotation * _tailPositionOffset;

            // 新しいメッシュを作る
            Mesh = new Mesh();
            // Marked dynamic because the mesher rewrites its vertices on every BuildMesh call.
            Mesh.MarkDynamic();
            MeshForCollider = new Mesh();

            // A null list means the part has just been added. Any non-null list takes the restore
            // path, even an empty one, which is then resampled to 27 points from the head and tail
            // alone.
            if (FlexiblePart.Model.ControlPointPositionForFlexiblePart == null)
            {// パート追加直後のため、LDraw モデル内にインナーストラクチャが存在しない状態
                GenerateInnerStructure(
                    headMassPosition,
                    tailMassPosition);
            }
            else
            {// ロードしたファイル、もしくはマニピュレータに関する情報をコントロールポイントの削減をする前の章から取得して、再開した場合
             // メッシュ情報の復帰
                for (int i = 0; i < gameObject.transform.childCount; i++)
                {
                    GameObject childObject = gameObject.transform.GetChild(i).gameObject;
                    if (childObject.GetComponent<DrawableElement>() != null && childObject.transform != HeadTransform && childObject.transform != TailTransform)
                    {
                        // If several child parts qualify, the last one scanned becomes the sub
                        // part that carries the generated mesh.
                        FlexiblePart.Model.SubPartForFlexibleMesh = childObject.GetComponent<DrawableElement>().LDrawPart;
                    }
                }

                // The stored list must hold exactly 27 points, one per inner joint. Any other
                // count is resampled to 27 so that the springs built below line up with the link
                // length array.
                if (k_LinkLengthArray.Length - 1 != FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count)
                {//過去にファイルに出力した際に、遠距離の場合の頂点削減をしている可能性
                    AdjustControlPointPositionsApproximately(headMassPosition, tailMassPosition);
                }

                // Binds the newly created meshes to the restored sub model; the new-part path
                // binds them inside GenerateInnerStructure instead.
                FlexiblePart.Model.SubPartForFlexibleMesh.Model.SetCustomMeshes(Mesh, null, MeshForCollider);
            }

            // チュービングの全長
            TotalLength = 0;
            // TotalLength is the sum of the fixed link lengths, not the distance between the ends,
            // so stretching the hose does not change it.
            foreach (var length in k_LinkLengthArray) { TotalLength += length; }

            // 質点を作る
            // まず、末端の質点
            var headMass = new Mass(_mass, headMassPosition, true);
            var tailMass = new Mass(_mass, tailMassPosition, true);
            // 次に可動の質点
            _masses.Clear();
            _masses.Add(headMass);
            // Masses go in this order: head, then the control points in list order, then tail.
            // With 27 control points this gives 29 masses, and every index used by springs,
            // constraints and _massesPos follows this order.
            for (int i = 0, n = FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count; i < n; i++)
            {
                Mass mass = new Mass(_mass, FlexiblePart.Model.ControlPointPositionForFlexiblePart[i], false);
                _masses.Add(mass);
            }
            _masses.Add(tailMass);

            // バネを作る
            Springs.Clear();
            for (int i = 0; i < _masses.Count - 1; i++)
            {
                // Spring i joins masses i and i + 1 with rest length k_LinkLengthArray[i]. The
                // index stays in range because the mass count is the array length plus one, which
                // both configuration paths ensure.
                var s = new Spring(
                    i, i + 1, _springK, k_LinkLengthArray[i]);
                Springs.Add(s);
            }

            // 捩じりバネを作る
            TorqueSpringsForEndMasses.Clear();
            // Adds one end-mass torque spring for each flag value, both around the local up axis
            // and using _torqueSpringKForEndMass.
            TorqueSpringsForEndMasses.Add(new TorqueSpringForEndMass(true, _torqueSpringKForEndMass, new Vector3(0, 1, 0)));
            TorqueSpringsForEndMasses.Add(new TorqueSpringForEndMass(false, _torqueSpringKForEndMass, new Vector3(0, 1, 0)));

            TorqueSprings.Clear();
            // Each torque spring spans three consecutive masses, so 29 masses give 27 torque
            // springs.
            for (int i = 0; i < _masses.Count - 2; i++)
            {
                var ts = new TorqueSpring(
                    i, i + 1, i + 2, _torqueSpringK);
                TorqueSprings.Add(ts);
            }

            // 位置拘束を作る: 配列 _constraints に格納
            Constraints.Clear();
            // Pins mass 0 to the head part through the head offset, and the last mass to the tail
            // part in the same way, so the ends follow the tip parts.
            var c = new PointConstraint(0, 0,
                _headPartTransform, _headPositionOffset);
            Constraints.Add(c);
            c = new PointConstraint(_masses.Count - 1, _masses.Count - 1,
                _tailPartTransform, _tailPositionOffset);
            Constraints.Add(c);

            // 配列 _massesPos を更新
            _massesPos = new Vector3[_masses.Count + 2];
            UpdateMassesPosition();

            // Created last because the mesher reads TotalLength, LinkCount, Mesh and
            // MeshForCollider, all of which are set above.
            _flexiblePartManipulatorMesher = new Hose_2630_Mesher(this);

            // All work is synchronous, so an already completed task is returned.
            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Hose_2630 の場合、初期化時と LDrawModel 出力時に紐付けを再実行できるように、制御点の位置の調整処理が可能
        /// 1バネリンクの長さが固定の2630ホースに限り利用： TotalLength / linkCount から再度制御点位置を決定
        /// </summary>
        /// <param name="headMassPosition"></param>
        /// <param name="tailMassPosition"></param>
        private void AdjustControlPointPositionsApproximately(Vector3 headMassPosition, Vector3 tailMassPosition)
        {
            // The head and tail are each written twice, before and after the stored points, so the
            // sequence passed to Interp has padded ends. Its length is the stored count plus 4;
            // for example, 10 stored points give 14 entries, sampled at 1/28 up to 27/28.
            var totalPositionList = new Vector3[FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count + 4];
            totalPositionList[0] = totalPositionList[1] = headMassPosition;
            totalPositionList[totalPositionList.Length - 2] = totalPositionList[totalPositionList.Length - 1] = tailMassPosition;
            for (int i = 0; i < FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count; i++)
            {
                totalPositionList[i + 2] = FlexiblePart.Model.ControlPointPositionForFlexiblePart[i];
            }

            List<Vector3> adjustPositionList = new List<Vector3>();
            // Samples at (i + 1) / (n + 1) for i below n, so with n = 27 the samples stay strictly
            // between the head and the tail positions.
            int n = k_LinkLengthArray.Length - 1;
            for (int i = 0; i < n; i++)
            {
                adjustPositionList.Add(Interp(totalPositionList, (i + 1f) / (n + 1)));
            }

            FlexiblePart.Model.ControlPointPositionForFlexiblePart = adjustPositionList;
        }

        /// <summary>
        /// パート追加直後など、LDraw モデル内にインナーストラクチャが存在しない状態の場合、
        /// LDraw モデルにインナーストラクチャを追加してメッシュ情報を出力するように修正
        /// </summary>
        /// <param name="headMassPosition"></param>
        /// <param name="tailMassPosition"></param>
        private void GenerateInnerStructure(Vector3 headMassPosition, Vector3 tailMassPosition)
        {
            // Removes every drawable child except the head and tail from its parent step, clearing
            // old meshes before the new sub model is added.
            for (int i = 0; i < gameObject.transform.childCount; i++) // 古いLDrawメッシュを削除
            {
                GameObject childObject = gameObject.transform.GetChild(i).gameObject;
                if (childObject != HeadTransform.gameObject
                    && childObject != TailTransform.gameObject
                    && childObject.GetComponent<DrawableElement>() != null)
                {
                    childObject.GetComponent<DrawableElement>().LDrawPart.ParentStep.removeSubPrimitive(childObject.GetComponent<DrawableElement>().LDrawPart, true);
                }
            }

            // Places the control points on the straight head-to-tail line, spaced by the link
            // lengths: the first lands 11 units from the head and the second 21 units. Positions
            // follow the fixed lengths, not the actual head-tail distance. If head and tail
            // coincide, Normalize yields a zero vector and every point lands on the head.
            FlexiblePart.Model.ControlPointPositionForFlexiblePart = new List<Vector3>();
            var dir = tailMassPosition - headMassPosition;
            dir.Normalize();
            var pos = headMassPosition;
            for (int i = 0; i < k_LinkLengthArray.Length - 1; i++)
            {
                var newPos = pos + dir * k_LinkLengthArray[i];
                FlexiblePart.Model.ControlPointPositionForFlexiblePart.Add(newPos);
                pos = newPos;
            }

            // 管の中にあるパーツ群はサブモデルを参照させ、そこにサブメッシュ情報を残す
            var subPart = new LDrawPart();
            var subModel = new LDrawModel();
            // The sub model takes a fresh name from the loaded file, lower-cased, and uses it as
            // both file name and model name. It carries the shared meshes and one empty step, and
            // is flagged as already parsed and flattened.
            subModel.FileName = _loadedFileService.LoadedFile.NewSubModelName("__flexiblesubmodel_rope").ToLower();
            subModel.ModelName = subModel.FileName;
            subModel.IsSubModel = true;
            subModel.SetCustomMeshes(Mesh, null, MeshForCollider);
            subModel.addStep(new LDrawStep());
            subModel.IsModelForGeneratedMesh = true;
            subModel.IsParsed = true;
            subModel.IsFlattened = true;
            _loadedFileService.LoadedFile.AddSubModel(subModel);

            subPart.Model = subModel;
            subPart.PartName = subModel.FileName;
            subPart.ColorCode = 16;
            FlexiblePart.Model.ControlPointUnitLength = LinkLength;
            FlexiblePart.Model.SubPartForFlexibleMesh = subPart;
            // Adds the sub part to the first step of the hose model, then notifies the model that
            // it changed.
            FlexiblePart.Model.Steps[0].addSubPrimitive(subPart, true);
            FlexiblePart.Model.notifyModified();
        }

        /// <summary>
        /// Hose_2630 の場合、最適化された_massesPosを _massesPosに代入。
        /// </summary>
        protected override void UpdateMassesPosition()
        {
            // Copies each mass into slot i + 1, then derives the two outer slots by stepping back
            // from the end masses along the rotated tip offsets. With identity rotation, the head
            // slot is the head mass minus (0, 19, 0).
            for (int i = 0; i < _masses.Count; i++) _massesPos[i + 1] = _masses[i].Pos;
            _massesPos[0] = _massesPos[1] + HeadTransform.localRotation * -_headPositionOffset;
            _massesPos[_massesPos.Length - 1] = _massesPos[_massesPos.Length - 2] + TailTransform.localRotation * -_tailPositionOffset;
        }

        /// <summary>
        /// Hose_2630 の場合、Copy/Cutを行う際にコネクティビティの情報が無いため、再紐付けが必須となる。
        /// Copy/Cut時に接続されているブロック群の紐付け用に、GenerateConnectivityで制御点それぞれにコネクティビティを設定する。
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        public override bool TryGetConnectivity(Mass mass, out IConnectivity conn)
        {
            // 処理無し
            conn = null;
            // Always reports no connectivity for a mass; connection points for this hose are built
            // by GenerateConnectivity instead.
            return false;
        }

        /// <summary>
        /// Hose_2630 の場合、Copy/Cut操作や、初回にパートが置かれた時などに、Studio側の要求でコネクティビティのキャッシュ情報化が行われる。
        /// Studio.Connectivity内のコネクティビティマネージャー(IConnectivityManager)が、ロード時に呼び出してくれる。
        /// </summary>
        /// <param name="model"></param>
        public static void GenerateConnectivity(LDrawModel model)
        {
            // Takes the third sub primitive of the first step as the hose body part; if that entry
            // is not an LDrawPart, nothing is generated.
            LDrawPart mainPart = model.Steps[0].SubPrimitives[2] as LDrawPart;

            if (mainPart != null)
            {
                // Replaces any earlier cached list, so each call rebuilds the connectivity from
                // the current control points.
                mainPart.CachedConnectivityList = new List<IConnectivity>();

                for (int i = 0; i < model.ControlPointPositionForFlexiblePart.Count; i++)
                {
                    // Every third point (0, 3, 6, and so on) becomes an axle, and the others
                    // become fixed points. The last point is excluded from the axle case so that i
                    // + 1 stays in range. With 27 points this gives 9 axles and 18 fixed points.
                    if (i % 3 == 0 && i != model.ControlPointPositionForFlexiblePart.Count - 1)
                    {//axle
                        var axle = ProjectContext.Instance.Container.Instantiate<Axle>();
                        axle.AxleType = AxleType.AXLE_WITHOUT_STOP;
                        axle.Length = k_LinkLength;
                        axle.ParentTransformable = mainPart;
                        axle.OriginalParentTransformable = mainPart;
                        // Places the axle at the current point and rotates local down onto the
                        // direction toward the next control point.
                        axle.TransformMatrix =
                            Matrix4x4.TRS(model.ControlPointPositionForFlexiblePart[i],
                            Quaternion.FromToRotation(Vector3.down, model.ControlPointPositionForFlexiblePart[i + 1] - model.ControlPointPositionForFlexiblePart[i]),
                            Vector3.one);
                        mainPart.CachedConnectivityList.Add(axle);
                    }
                    else
                    {//fixed 
                        var fixd = ProjectContext.Instance.Container.Instantiate<Fixed>();
                        fixd.SubType = int.MinValue;
                        fixd.ParentTransformable = mainPart;
                        fixd.OriginalParentTransformable = mainPart;
                        fixd.TransformMatrix = Matrix4x4.TRS(model.ControlPointPositionForFlexiblePart[i], Quaternion.identity, Vector3.one);
                        mainPart.CachedConnectivityList.Add(fixd);
                    }
                }
            }
        }
    }
}
