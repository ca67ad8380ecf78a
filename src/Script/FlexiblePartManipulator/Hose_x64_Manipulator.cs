/*
 * Drives a flexible hose as a chain of point masses joined by springs, pinned at both ends to two
 * tip parts. FindAndSetHeadAndTailPart picks the head and tail tips from the part's children.
 * ConfigureManipulatorAsync then places the end masses from those tips and either lays out a new
 * straight run of control points with a generated submodel or reuses and resamples the stored
 * ones. It wires springs, torque springs and end constraints, then hands the result to
 * Hose_x64_Mesher. The control point list on FlexiblePart.Model is shared state: the mesher writes
 * simulated positions back into it, and GenerateConnectivity reads it to place axle and fixed
 * connection points.
 */
using Cysharp.Threading.Tasks;
using Studio.Common;
using Studio.Connectivity;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class Hose_x64_Manipulator : FlexiblePartManipulatorBase
    {
        #region Constants

        /// <summary>
        /// Children whose GameObject name starts with this string are taken as the two hose tips.
        /// </summary>
        private const string k_TipPartName = "572a.dat";
        // tip 몸체와 링크 사이의 z축 위치 차이(한쪽 면만 계산)만큼 길어야 타이트하게 연결됩니다!
        private readonly Vector3 k_HeadTipPositionOffset = new Vector3(7f, 2, 0);
        /// <summary>
        /// Mirror of the head offset in x; both are in the tip's local frame and are rotated by the
        /// tip's local rotation when the end masses are placed.
        /// </summary>
        private readonly Vector3 k_TailTipPositionOffset = new Vector3(-7f, 2, 0);
        /// <summary>
        /// One rest length per spring, head to tail: a 2 at each end and the six-entry pattern 9.5,
        /// 9.5, 1.5, 9, 9, 1.5 in between. That gives 58 links, 57 inner control points and 59
        /// masses with both ends, for a total length of 373; every i % 6 rule below is tied to this
        /// layout.
        /// </summary>
        private readonly float[] k_LinkLengthArray = new[]
        {
            2f,
            9.5f, 9.5f, 1.5f, 9f, 9f, 1.5f, 9.5f, 9.5f, 1.5f, 9f, 9f, 1.5f, 9.5f, 9.5f, 1.5f, 9f, 9f, 1.5f, 9.5f, 9.5f, 1.5f, 9f, 9f, 1.5f,
            9.5f, 9.5f, 1.5f, 9f, 9f, 1.5f, 9.5f, 9.5f, 1.5f, 9f, 9f, 1.5f, 9.5f, 9.5f, 1.5f, 9f, 9f, 1.5f, 9.5f, 9.5f, 1.5f, 9f, 9f, 1.5f,
            9.5f, 9.5f, 1.5f, 9f, 9f, 1.5f, 9.5f, 9.5f,
            2f,
        };
        /// <summary>
        /// Stored as ControlPointUnitLength and used as the axle length in GenerateConnectivity; 18
        /// equals the 9 + 9 pair in each six-link group.
        /// </summary>
        private const float k_LinkLength = 18f;
        private const float k_Radius = 1.5f;
        /// <summary>
        /// Stiffness for the torque springs added once per six-link group.
        /// </summary>
        private const float k_TorqueSpringK = 30;

        public int LinkCount => k_LinkLengthArray.Length;

        #endregion

        /// <summary>
        /// Stiffness given to every stretch spring; it also overwrites _springK during
        /// configuration.
        /// </summary>
        [SerializeField] private float springKOverride = 20f;

        public Mesh Mesh { get; private set; }
        public Mesh MeshForCollider { get; private set; }

        /// <summary>
        /// Scans the direct children of FlexiblePartTransform in order: the first tip-named child
        /// becomes the head and every later one overwrites the tail, so with more than two tips the
        /// last one wins and with only one the tail stays unset.
        /// </summary>
        protected override void FindAndSetHeadAndTailPart()
        {
            for (int i = 0; i < FlexiblePartTransform.childCount; ++i)
            {
                var partTransform = FlexiblePartTransform.GetChild(i);
                if (partTransform.gameObject.name.StartsWith(k_TipPartName))
                {
                    if (_headPartTransform == null)
                    {
                        _headPartTransform = partTransform;
                        HeadPart = partTransform.GetComponent<DrawableElement>().LDrawPart;
                    }
                    else
                    {
                        _tailPartTransform = partTransform;
                        TailPart = partTransform.GetComponent<DrawableElement>().LDrawPart;
                    }
                }
            }
        }

        /// <summary>
        /// Must run after FindAndSetHeadAndTailPart because it reads both tip transforms; all work
        /// is synchronous and an already completed task is returned.
        /// </summary>
        protected override UniTask ConfigureManipulatorAsync()
        {
            _headPositionOffset.Set(k_HeadTipPositionOffset.x, k_HeadTipPositionOffset.y, k_HeadTipPositionOffset.z);
            _tailPositionOffset.Set(k_TailTipPositionOffset.x, k_TailTipPositionOffset.y, k_TailTipPositionOffset.z);

            Radius = k_Radius;
            _springK = springKOverride;
            _torqueSpringK = k_TorqueSpringK;
            DoCollide = true;
            SelfCollide = false;
            LinkLength = k_LinkLength; 
            
            // An end mass sits at its tip's local position plus the offset rotated into the tip's
            // frame, e.g. a head at (0,0,0) with no rotation gives (7,2,0).
            var headMassPosition = _headPartTransform.localPosition + _headPartTransform.localRotation * _headPositionOffset;
            var tailMassPosition = _tailPartTransform.localPosition + _tailPartTransform.localRotation * _tailPositionOffset;

            // Marked dynamic because the mesher rewrites its vertices on every rebuild; both
            // meshes must exist before either branch below attaches them to a submodel.
            Mesh = new Mesh();
            Mesh.MarkDynamic();
            MeshForCollider = new Mesh();
            
            // No stored control points means a new hose: lay out a straight one and create its
            // submodel.
            if (FlexiblePart.Model.ControlPointPositionForFlexiblePart == null)
            {
                GenerateInnerStructure(headMassPosition, tailMassPosition);
            }
            else
            {
                // Part를 배치하는 과정이나 컨트롤 포인트가 있는 flexible part를 새로 로드했을 때는 이곳을 탑니다.
                // ControlPointPositionForFlexiblePart 에는 head, tail part를 포함하지 않은 중간 부분이 저장되어 있음에 유의. 이를 감안하여, 길이가 맞지 않으면 조정해 줘야 함
                for (int i = 0; i < gameObject.transform.childCount; ++i)
                {
                    var subObject = gameObject.transform.GetChild(i).gameObject;
                    if (subObject.GetComponent<DrawableElement>() != null && subObject.transform != HeadTransform &&
                        subObject.transform != TailTransform)
                    {
                        // Any drawable child that is not a tip is taken as the mesh-carrying
                        // subpart; if several match, the last one wins.
                        FlexiblePart.Model.SubPartForFlexibleMesh = subObject.GetComponent<DrawableElement>().LDrawPart;
                    }
                }

                // A stored list with any count other than 57 is resampled so that the springs
                // below, which index k_LinkLengthArray by mass, line up.
                if (k_LinkLengthArray.Length - 1 != FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count)
                    AdjustControlPointPositionsApproximately(headMassPosition, tailMassPosition);

                var model = FlexiblePart.Model.SubPartForFlexibleMesh.Model;
                model.SetCustomMeshes(Mesh, null, MeshForCollider);
            }

            // Sums to 373 for this array; the mesher derives its ring count from it.
            TotalLength = 0;
            foreach (var length in k_LinkLengthArray)
                TotalLength += length;

            var headMass = new Mass(_mass, headMassPosition, true);
            var tailMass = new Mass(_mass, tailMassPosition, true);

            _masses.Clear();
            _masses.Add(headMass);
            // Inner masses take the stored control points in order, so mass i + 1 is control point
            // i.
            for (var i = 0; i < FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count; ++i)
            {
                var mass = new Mass(_mass, FlexiblePart.Model.ControlPointPositionForFlexiblePart[i]);
                _masses.Add(mass);
            }
            _masses.Add(tailMass);

            Springs.Clear();
            for (int i = 0; i < _masses.Count - 1; ++i)
            {
                // Spring i joins masses i and i + 1 with rest length k_LinkLengthArray[i], which
                // needs exactly LinkCount + 1 masses; both branches above guarantee that.
                Spring spring = new Spring(i, i + 1, springKOverride, k_LinkLengthArray[i]);
                Springs.Add(spring);
            }

            TorqueSprings.Clear();
            for (int i = 0; i < _masses.Count - 2; ++i)
            {
                // Only masses 4, 10, ..., 52 start a torque spring, 9 in all; each spans masses i,
                // i + 1, i + 2, which are joined by the two 9-unit links of one group.
                if (i % 6 == 4)
                {
                    TorqueSpring ts = new TorqueSpring(i, i + 1, i + 2, _torqueSpringK);
                    TorqueSprings.Add(ts);
                }
            }

            Constraints.Clear();

            // Pins mass 0 to the head tip and the last mass to the tail tip, each through its tip
            // offset.
            PointConstraint constraint = new PointConstraint(0, 0, _headPartTransform, _headPositionOffset);
            Constraints.Add(constraint);
            constraint = new PointConstraint(_masses.Count - 1, _masses.Count - 1, _tailPartTransform, _tailPositionOffset);
            Constraints.Add(constraint);
            
            // Two slots more than the mass count, for the auxiliary points UpdateMassesPosition
            // places before the head mass and after the tail mass; it must be allocated before
            // that call.
            _massesPos = new Vector3[_masses.Count + 2];
            UpdateMassesPosition();

            // Created last because the mesher reads TotalLength, LinkCount and the meshes set up
            // above.
            _flexiblePartManipulatorMesher = new Hose_x64_Mesher(this);

            return UniTask.CompletedTask;
        }

        /// <summary>
        /// 인터넷 상에서는 4개 피스를 9개 피스로 나누는 방식으로 만들어서 길이를 대략 맞추게 되어있기 때문에,
        /// 대략적으로 보간을 해야함.
        /// </summary>
        private void AdjustControlPointPositionsApproximately(Vector3 headMassPosition, Vector3 tailMassPosition)
        {
            // Pads the stored points with the head mass position at the front and the tail mass
            // position at the end, so the resampled curve runs from tip to tip.
            var positions = new Vector3[FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count + 1 + 2];
            positions[0] = positions[1] = headMassPosition;
            positions[positions.Length - 2] = positions[positions.Length - 1] = tailMassPosition;
            
            for (var i = 0; i < FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count; ++i)
            {
                positions[i + 2] = FlexiblePart.Model.ControlPointPositionForFlexiblePart[i];
            }

            // n is 57; samples are taken with the base class's Interp at t = 1/57, 2/57, ..., 1,
            // so t = 0 is never sampled.
            var n = k_LinkLengthArray.Length - 1;
            var newPositions = new System.Collections.Generic.List<Vector3>();
            for (int i = 0; i < n; ++i)
            {
                newPositions.Add(Interp(positions, (i + 1) / ((float)n)));
            }

            // Replaces the list outright, so every later reader sees the new count.
            FlexiblePart.Model.ControlPointPositionForFlexiblePart = newPositions;
        }

        /// <summary>
        /// Marks masses i + 1 and i + 3 of each group of six as not controllable; with 59 masses
        /// the loop ends at i = 54, covering masses 1, 3, 7, 9, ..., 55, 57.
        /// </summary>
        protected override void ConfigureControlPointsVisibility()
        {
            for (int i = 0; i + 3 < _masses.Count; i += 6)
            {
                _masses[i + 1].IsControllable = false;
                _masses[i + 3].IsControllable = false;
            }
        }

        /// <summary>
        /// Builds a new hose: detaches drawable children other than the tips from their steps, lays
        /// 57 control points in a line from head toward tail, and adds a generated submodel to
        /// carry the mesh.
        /// </summary>
        private void GenerateInnerStructure(Vector3 headMassPosition, Vector3 tailMassPosition)
        {
            for (var i = 0; i < gameObject.transform.childCount; ++i)
            {
                var subObject = gameObject.transform.GetChild(i).gameObject;
                if (subObject != HeadTransform.gameObject && subObject != TailTransform.gameObject && subObject.GetComponent<DrawableElement>() != null)
                {
                    subObject.GetComponent<DrawableElement>().LDrawPart.ParentStep.removeSubPrimitive(subObject.GetComponent<DrawableElement>().LDrawPart, true);
                }
            }
            
            // 시작 모양은 head -> tail 방향으로 직선임을 가정
            FlexiblePart.Model.ControlPointPositionForFlexiblePart = new System.Collections.Generic.List<Vector3>();
            // If head and tail mass coincide, Unity's Normalize leaves a zero vector and every
            // point lands on the head.
            var dir = tailMassPosition - headMassPosition;
            dir.Normalize();
            var p = headMassPosition;
            // Steps through links 0 to 56 only, so the last point sits 371 units from the head
            // whatever the tail's position.
            for (var i = 0; i < k_LinkLengthArray.Length - 1; ++i)
            {
                var q = p + dir * k_LinkLengthArray[i];
                FlexiblePart.Model.ControlPointPositionForFlexiblePart.Add(q);
                p = q;
            }

            var ldPart = new LDrawPart();
            var ldModel = new LDrawModel();
            // The name comes from the loaded file's submodel naming and is lowercased; the same
            // string serves as model name and part name.
            ldModel.FileName = _loadedFileService.LoadedFile.NewSubModelName("__flexiblesubmodel_rope").ToLower();
            ldModel.ModelName = ldModel.FileName;
            ldModel.IsSubModel = true;
            // Attaches the meshes created in ConfigureManipulatorAsync, which must already exist
            // at this point.
            ldModel.SetCustomMeshes(Mesh, null, MeshForCollider);
            ldModel.addStep(new LDrawStep());    // add default step
            ldModel.IsModelForGeneratedMesh = true; // switch to the model for the mesh generation mode
            ldModel.IsParsed = true;
            ldModel.IsFlattened = true;
            _loadedFileService.LoadedFile.AddSubModel(ldModel);
            ldPart.Model = ldModel;
            ldPart.PartName = ldModel.FileName;
            ldPart.ColorCode = 16;

            FlexiblePart.Model.ControlPointUnitLength = LinkLength;
            FlexiblePart.Model.SubPartForFlexibleMesh = ldPart;

            FlexiblePart.Model.Steps[0].addSubPrimitive(ldPart, true);

            FlexiblePart.Model.notifyModified();
        }

        /// <summary>
        /// Fills _massesPos as aux, every mass in order, aux, so it sits one slot ahead of _masses.
        /// Each aux point steps back from its end mass by that end's offset rotated by the tip's
        /// local rotation: head offset (7,2,0), no rotation and head mass at (10,0,0) give
        /// (3,-2,0).
        /// </summary>
        protected override void UpdateMassesPosition()
        {
            // HeadMass와 TailMass도 똑같이 masses에 저장됨에 유의
            for (var i = 0; i < _masses.Count; ++i)
                _massesPos[i + 1] = _masses[i].Pos;

            // head / tail part의 끝 부분 근처에 body가 모여있는 형태를 원천 차단하기 위해 만들어진 가상의 점(Auxiliary Point)
            _massesPos[0] = _massesPos[1] + HeadTransform.localRotation * (-_headPositionOffset);
            _massesPos[_massesPos.Length - 1] = _massesPos[_massesPos.Length - 2] + TailTransform.localRotation * (-_tailPositionOffset);
        }

        /// <summary>
        /// Reports no connectivity for any mass: conn is null and the result is false.
        /// </summary>
        public override bool TryGetConnectivity(Mass mass, out Studio.Connectivity.IConnectivity conn)
        {
            conn = null;
            return false;
        }
        
        /// <summary>
        /// Rebuilds connection points from a model's stored control points, owned by the third
        /// subprimitive of its first step; if that entry is not an LDrawPart nothing changes.
        /// Control point i (mass i + 1) gets an M-type axle of length 18 when i % 6 == 3 and it is
        /// not the last point, otherwise a fixed connection with identity rotation. With 57 points
        /// that is 9 axles (i = 3, 9, ..., 51) and 48 fixed ones; each axle starts at the mass
        /// where a torque spring begins.
        /// </summary>
        public static void GenerateConnectivity(LDrawModel model)
        {
            // Build connectivity list
            var subPart = model.Steps[0].SubPrimitives[2] as LDrawPart;

            if (subPart == null)
                return;
            
            // Replaced rather than appended to, so repeated calls do not pile up entries.
            subPart.CachedConnectivityList = new System.Collections.Generic.List<Studio.Connectivity.IConnectivity>();

            var innerMassCount = model.ControlPointPositionForFlexiblePart.Count;
            for (int i = 0; i < innerMassCount; ++i)
            {
                // The last-index check keeps the i + 1 read below in range.
                if (i % 6 == 3 && i != innerMassCount - 1)
                {
                    var axle = Zenject.ProjectContext.Instance.Container.Instantiate<Studio.Connectivity.Axle>();
                    axle.AxleType = AxleType.M;
                    axle.Length = k_LinkLength;
                    axle.ParentTransformable = subPart;
                    axle.OriginalParentTransformable = subPart;
                    // FromToRotation turns local down onto the direction to the next point, so the
                    // axle follows the hose there.
                    axle.TransformMatrix = Matrix4x4.TRS(
                            model.ControlPointPositionForFlexiblePart[i],
                            Quaternion.FromToRotation(Vector3.down, model.ControlPointPositionForFlexiblePart[i + 1] - model.ControlPointPositionForFlexiblePart[i]),
                            Vector3.one
                    );
                    subPart.CachedConnectivityList.Add(axle);
                }
                else
                {
                    var fixedconn = Zenject.ProjectContext.Instance.Container.Instantiate<Studio.Connectivity.Fixed>();
                    fixedconn.SubType = int.MinValue;
                    fixedconn.ParentTransformable = subPart;
                    fixedconn.OriginalParentTransformable = subPart;
                    fixedconn.TransformMatrix = Matrix4x4.TRS(
                            model.ControlPointPositionForFlexiblePart[i],
                            Quaternion.identity,
                            Vector3.one
                    );

                    subPart.CachedConnectivityList.Add(fixedconn);
                }
            }
        }
    }
}
