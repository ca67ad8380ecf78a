/*
 * Configures a flexible hose whose ends are two tip parts found among the part's children. The
 * mass chain runs head, stored control points, tail. Springs link neighbours, torque springs span
 * each run of three masses, two end-mass torque springs act at the ends, and point constraints pin
 * the first and last mass to the tips. When the model has no control points, they are generated
 * along the straight line between the tips, together with a new generated submodel. Positions are
 * mirrored into a padded array, extended two points past each end, for the mesher.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Script.FlexiblePartManipulator;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class Hose2mmWithTabManipulator : FlexiblePartManipulatorBase
    {
        /// <summary>
        /// These are inspector values. linkLengthOverride is the spacing for generated control
        /// points and the fallback when a stored length is negative. The other three become the
        /// spring constants.
        /// </summary>
        [SerializeField] private float linkLengthOverride = 14;
        [SerializeField] private float springKOverride = 20;
        [SerializeField] private float torqueSpringKOverride = 20;
        [SerializeField] private float torqueSpringKForEndMassOverride = 20;

        private const string k_TipPartName = "27965k01.dat";
        // offset position
        private readonly Vector3 k_TipPositionOffset = new Vector3(0, 28, 0);        
        private const float k_Radius = 2.5f;

        /// <summary>
        /// Created in ConfigureManipulatorAsync and passed to the submodel through SetCustomMeshes.
        /// </summary>
        public Mesh Mesh { get; private set; }                      // 子モデルのメッシュ
        public Mesh MeshForCollider { get; private set; }           // コライダー用メッシュ
        public float InnerRadius { get; protected set; } = 2;

        /// <summary>
        /// Hose2mmWithTabのTip（両端）のパーツを探す
        /// </summary>
        protected override void FindAndSetHeadAndTailPart()
        {
            // The first child whose name starts with the tip part name becomes the head. Every
            // later match overwrites the tail, so with more than two tips the last one wins, and
            // with only one the tail stays unset. If a head was already set before this call,
            // every match goes to the tail.
            for (var i = 0; i < FlexiblePartTransform.childCount; i++)
            {
                var childTransform = FlexiblePartTransform.GetChild(i);
                if (childTransform.gameObject.name.StartsWith(k_TipPartName))
                {
                    if (_headPartTransform == null)
                    {
                        _headPartTransform = childTransform;
                        HeadPart = childTransform.GetComponent<DrawableElement>().LDrawPart;
                    }
                    else
                    {
                        _tailPartTransform = childTransform;
                        TailPart = childTransform.GetComponent<DrawableElement>().LDrawPart;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the chain synchronously and returns a completed task. The head and tail tip
        /// transforms must be found first, since both end-mass positions come from them. Example: a
        /// tip at local (10, 0, 0) with identity rotation gives an end mass at (10, 28, 0).
        /// </summary>
        protected override UniTask ConfigureManipulatorAsync()
        {
            _headPositionOffset.Set(k_TipPositionOffset.x, k_TipPositionOffset.y, k_TipPositionOffset.z);
            _tailPositionOffset.Set(k_TipPositionOffset.x, k_TipPositionOffset.y, k_TipPositionOffset.z);
            Radius  = k_Radius;
            _springK = springKOverride;
            _torqueSpringK = torqueSpringKOverride;
            _torqueSpringKForEndMass = torqueSpringKForEndMassOverride;
            DoCollide = true;
            SelfCollide = true;
            LinkLength = linkLengthOverride;

            var headMassPosition = _headPartTransform.localPosition + _headPartTransform.localRotation * _headPositionOffset;

            var tailMassPosition = _tailPartTransform.localPosition + _tailPartTransform.localRotation * _tailPositionOffset;

            // サブパーツのメッシュとコライダーメッシュを作成
            Mesh = new Mesh();
            // Flagged as dynamic, a hint to Unity that its vertex data will be updated often.
            Mesh.MarkDynamic();
            MeshForCollider = new Mesh();

            // control point が設定されていない場合はControl pointを生成
            if (FlexiblePart.Model.ControlPointPositionForFlexiblePart == null)
            {
                // Only a null list triggers generation. An empty list counts as existing and skips
                // it.
                GenerateInnerStructure(headMassPosition, tailMassPosition);
            }
            else
            {
                // 子モデルを保存
                for (var i = 0; i < gameObject.transform.childCount; i++)
                {
                    // Every DrawableElement child other than the two tips is stored as the
                    // flexible-mesh subpart. If there are several, the last one in child order is
                    // kept.
                    var child = gameObject.transform.GetChild(i).gameObject;
                    if (child.GetComponent<DrawableElement>() != null)
                    {
                        if (child.transform == HeadTransform) continue;
                        if (child.transform == TailTransform) continue;
                        FlexiblePart.Model.SubPartForFlexibleMesh = child.GetComponent<DrawableElement>().LDrawPart;
                    }
                }

                LinkLength = FlexiblePart.Model.ControlPointUnitLength;

                // A negative stored length falls back to the inspector value, while zero is kept
                // as it is.
                if (LinkLength < 0)
                {
                    LinkLength = linkLengthOverride;
                }
                
                // サブパーツのメッシュを更新
                FlexiblePart.Model.SubPartForFlexibleMesh.Model.SetCustomMeshes(Mesh, null, MeshForCollider);
            }

            // count control points plus head and tail give count + 2 masses joined by count + 1
            // links. Example: 3 points with LinkLength 14 give 5 masses and a TotalLength of 56.
            var count = FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count;
            TotalLength = (count + 1) * LinkLength;
            
            // マスを生成
            var headMass = new Mass(_mass, headMassPosition, true);
            var tailMass = new Mass(_mass, tailMassPosition, true);

            _masses.Clear();
            _masses.Add(headMass);                                  // 先頭のマス
            for (var i = 0; i < count; i++)
            {
                var mass = new Mass(_mass, FlexiblePart.Model.ControlPointPositionForFlexiblePart[i]);
                _masses.Add(mass);                                  // カスタムマス
            }

            _masses.Add(tailMass);                                  // 最後尾のマス

            // スプリングを生成
            Springs.Clear();
            // One spring per neighbouring pair, each with rest length LinkLength, so a chain of n
            // masses has n - 1 springs.
            for (var i = 0; i < _masses.Count - 1; i++)
            {
                var spring = new Spring(i,i+1,_springK,LinkLength);
                Springs.Add(spring);                             // スプリング
            }
            
            // EndMassのトルクスプリングを生成
            TorqueSpringsForEndMasses.Clear();
            // Adds two end-mass torque springs, one built with true and one with false. Both share
            // the same stiffness and the local +Y axis.
            TorqueSpringsForEndMasses.Add(new TorqueSpringForEndMass(true, _torqueSpringKForEndMass, new Vector3(0,1,0)));
            TorqueSpringsForEndMasses.Add(new TorqueSpringForEndMass(false, _torqueSpringKForEndMass, new Vector3(0,1,0)));
            
            // トルクスプリングを生成
            TorqueSprings.Clear();
            // One torque spring per consecutive triple (i, i + 1, i + 2), so n masses give n - 2
            // springs. There are none when only the two end masses exist.
            for (var i = 0; i < _masses.Count - 2; i++)
            {
                var torqueSpring = new TorqueSpring(i, i + 1, i + 2, _torqueSpringK);
                TorqueSprings.Add(torqueSpring);                             // スプリング
            }

            // 位置拘束
            Constraints.Clear();
            // Pins mass 0 to the head tip and the last mass to the tail tip, each at the same
            // offset used to place it above.
            var constraint = new PointConstraint(0, 0, _headPartTransform, _headPositionOffset);
            Constraints.Add(constraint);
            constraint = new PointConstraint(_masses.Count - 1, _masses.Count - 1, _tailPartTransform, _tailPositionOffset);
            Constraints.Add(constraint);

            // Control Pointの位置情報を記録
            _massesPos = new Vector3[_masses.Count + 4];                                // -2, -1: 先頭より補間(Imaginal Masses), 0, 1: 先頭のマス, 最後尾のマス, (その間に存在するマス数 = CustomMassesCount), Masses Count: 最後尾のマス, Masses Count + 1: 最後尾より補間(Imaginal Masses), Masses Count + 2, Masses Count + 3: 最後尾より補間(Imaginal Masses)
            // Must run after _masses is rebuilt and _massesPos is sized to Count + 4, since it
            // writes every slot.
            UpdateMassesPosition();

            // Created last, once the masses and padded positions exist.
            _flexiblePartManipulatorMesher = new Hose2mmWithTabMesher(this);

            return UniTask.CompletedTask;
        }

        /// <summary>
        /// モデルを元に内部構造（Mass, スプリング, 拘束, Control Point）を生成
        /// </summary>
        /// <param name="headMassPosition">先頭のマスの位置（元のモデル系の位置）</param>
        /// <param name="tailMassPosition">最後尾のマスの位置（元のモデル系の位置）</param>
        private void GenerateInnerStructure(Vector3 headMassPosition, Vector3 tailMassPosition)
        {
            // 全てのサブパーツを削除
            for (var i = 0; i < gameObject.transform.childCount; i++)
            {
                // Removes the part of every non-tip DrawableElement child from the step that holds
                // it.
                var child = gameObject.transform.GetChild(i).gameObject;
                if ((child != HeadTransform.gameObject) && (child != TailTransform.gameObject) &&
                    (child.GetComponent<DrawableElement>() != null))
                    child.GetComponent<DrawableElement>().LDrawPart.ParentStep.removeSubPrimitive(child.GetComponent<DrawableElement>().LDrawPart);
            }
            
            // Control Pointを作成
            FlexiblePart.Model.ControlPointPositionForFlexiblePart = new List<Vector3>();
            // Control points are placed every LinkLength along the straight head-to-tail line,
            // strictly before the tail. Example: distance 50 with LinkLength 14 gives points at
            // 14, 28 and 42, and distance 42 gives only 14 and 28. A distance up to LinkLength
            // gives none.
            var diffVector = tailMassPosition - headMassPosition;
            var distance = diffVector.magnitude;
            diffVector.Normalize();
            var position = headMassPosition;

            for (var _ = 1f * LinkLength; _ < distance; _ += LinkLength)
            {
                FlexiblePart.Model.ControlPointPositionForFlexiblePart.Add(position + diffVector * _);
            }

            // 子モデルを新設
            
            var subPart = new LDrawPart();
            // The new submodel gets a fresh lower-cased name from the loaded file, the
            // manipulator's meshes, one empty step, and flags marking it as generated, parsed and
            // flattened. It is then registered with the file and inserted as a part into the
            // flexible part's first step.
            var subModel = new LDrawModel();
            subModel.FileName     = _loadedFileService.LoadedFile.NewSubModelName("__flexiblesubmodel_rope").ToLower();
            subModel.ModelName    = subModel.FileName;
            subModel.IsSubModel   = true;
            subModel.SetCustomMeshes(Mesh, null, MeshForCollider);
            subModel.addStep(new LDrawStep());
            subModel.IsModelForGeneratedMesh = true;
            subModel.IsParsed     = true;
            subModel.IsFlattened  = true;
            _loadedFileService.LoadedFile.AddSubModel(subModel);
            subPart.Model          = subModel;
            subPart.PartName       = subModel.FileName;
            subPart.ColorCode      = 16;
            // The stored unit length is what ConfigureManipulatorAsync reads back later, when
            // control points already exist.
            FlexiblePart.Model.ControlPointUnitLength = LinkLength;
            FlexiblePart.Model.SubPartForFlexibleMesh = subPart;
            FlexiblePart.Model.Steps[0].addSubPrimitive(subPart);
            FlexiblePart.Model.notifyModified();
        }

        /// <summary>
        /// Slots 2 to Count + 1 hold the real masses, and two extra points are extrapolated beyond
        /// each end. They lie one LinkLength apart along the tip's local -Y. Example: a head mass
        /// at (0, 0, 0) with identity rotation and LinkLength 14 gives slot 1 at (0, -14, 0) and
        /// slot 0 at (0, -28, 0).
        /// </summary>
        protected override void UpdateMassesPosition()
        {
            for(var i = 0; i < _masses.Count; i++)
            {
                _massesPos[i + 2] = _masses[i].Pos;
            }

            _massesPos[1] = _massesPos[2] + HeadTransform.localRotation * new Vector3(0, -LinkLength, 0);
            _massesPos[0] = _massesPos[1] + HeadTransform.localRotation * new Vector3(0, -LinkLength, 0);
            // ^3 is the last real mass, so ^2 and ^1 continue past the tail.
            _massesPos[^2] = _massesPos[^3] + TailTransform.localRotation * new Vector3(0, -LinkLength, 0);
            _massesPos[^1] = _massesPos[^2] + TailTransform.localRotation * new Vector3(0, -LinkLength, 0);
        }
    }
}
