/*
 * Builds the mass-spring model for a soft axle between two tip parts. ConfigureManipulatorAsync
 * reads the tip transforms set by FindAndSetHeadAndTailPart, so that search must run first. It
 * then either generates straight-line control points with a new generated-mesh submodel, or reuses
 * the stored points and sub part. From the points it builds a chain of masses, neighbour springs,
 * bending springs over each triple, end torque springs and two point constraints holding the end
 * masses to the tips. UpdateMassesPosition copies mass positions into a padded array and extends
 * each end by two links.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    /// <summary>
    /// Simulate soft axle.
    /// Head and tail are the soft axle end tip parts found among the children of the flexible part.
    /// </summary>
    public class SoftAxleManipulator : FlexiblePartManipulatorBase
    {
        /// <summary>
        /// Counts control points only; the head and tail masses are not included.
        /// </summary>
        public int LinkCount => FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count;

        public Mesh Mesh { get; private set; }
        public Mesh MeshForEdge { get; private set; }

        /// <summary>
        /// Children are matched by name prefix, so any child whose name starts with this string
        /// counts as a tip.
        /// </summary>
        private const string k_TipPartName = "softaxleendtip.dat";
        private const float k_Radius = 4.0f;

        private readonly Vector3 k_TipPositionOffset = new Vector3(0.0f, 0.0f, 0.0f);
        
        [SerializeField] private float linkLengthOverride = 10.0f;
        [SerializeField] private float springKOverride = 20.0f;
        [SerializeField] private float torqueSpringKOverride = 15.0f;
        [SerializeField] private float torqueSpringKForEndMassOverride = 45.0f;
        
        private const float k_MaxTimeStep = 0.02f;
        private const float k_MinTimeStep = 0.01f;

        protected override void FindAndSetHeadAndTailPart()
        {
            for (var i = 0; i < FlexiblePartTransform.childCount; i++)
            {
                var child = FlexiblePartTransform.GetChild(i);

                // The first matching child becomes the head, and every later match overwrites the
                // tail, so with three tips the last one is the tail. ConfigureManipulatorAsync
                // reads both transforms, so two matches are needed.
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

        protected override UniTask ConfigureManipulatorAsync()
        {
            // Both ends use the same zero offset, so each end mass sits exactly at its tip's local
            // position.
            _headPositionOffset.Set(k_TipPositionOffset.x, k_TipPositionOffset.y, k_TipPositionOffset.z);
            _tailPositionOffset.Set(k_TipPositionOffset.x, k_TipPositionOffset.y, k_TipPositionOffset.z);

            Radius = k_Radius;
            _springK = springKOverride;
            _torqueSpringK = torqueSpringKOverride;
            _torqueSpringKForEndMass = torqueSpringKForEndMassOverride;
            DoCollide = true;
            SelfCollide = false;
            LinkLength = linkLengthOverride;

            // End masses are placed in the flexible part's local space: tip local position plus
            // the offset turned by the tip's local rotation, the same formula PointConstraint
            // applies on each Apply.
            Vector3 massHeadPosition = _headPartTransform.localPosition + _headPartTransform.localRotation * _headPositionOffset;
            Vector3 massTailPosition = _tailPartTransform.localPosition + _tailPartTransform.localRotation * _tailPositionOffset;

            // The meshes are created before the branch below because both paths hand them to the
            // sub part's model through SetCustomMeshes.
            Mesh = new Mesh();
            Mesh.MarkDynamic();
            MeshForEdge = new Mesh();
            MeshForEdge.MarkDynamic();

            if (FlexiblePart.Model.ControlPointPositionForFlexiblePart == null) //generate while playing
            {
                GenerateInnerStructure(massHeadPosition, massTailPosition);
            }
            else //already have flexibility data, but must reset mesh
            {
                // Every drawable child other than the two tips overwrites SubPartForFlexibleMesh,
                // so the last such child is the one used.
                for (var i = 0; i < gameObject.transform.childCount; i++)
                {
                    var child = gameObject.transform.GetChild(i).gameObject;
                    if (child.GetComponent<DrawableElement>() != null
                        && child.transform != HeadTransform
                        && child.transform != TailTransform)
                    {
                        FlexiblePart.Model.SubPartForFlexibleMesh = child.GetComponent<DrawableElement>().LDrawPart;
                    }
                }

                FlexiblePart.Model.SubPartForFlexibleMesh.Model.SetCustomMeshes(Mesh, MeshForEdge, null);
            }

            // Example: 3 control points with LinkLength 10 give TotalLength 30, although the chain
            // holds 5 masses and 4 springs.
            TotalLength = FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count * LinkLength;

            var head = new Mass(_mass, massHeadPosition, isEndNode: true);
            var tail = new Mass(_mass, massTailPosition, isEndNode: true);

            // Mass order is head, control points in list order, then tail; the spring, constraint
            // and padding indices all depend on it.
            _masses.Clear();
            _masses.Add(head);

            for (var i = 0; i < FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count; i++)
            {
                var newMass = new Mass(_mass, FlexiblePart.Model.ControlPointPositionForFlexiblePart[i], false);
                _masses.Add(newMass);
            }

            _masses.Add(tail);

            Springs.Clear();

            // Count - 1 springs join neighbours i and i + 1, each resting at LinkLength.
            for (var i = 0; i < _masses.Count - 1; i++)
            {
                var spring = new Spring(i, i + 1, _springK, LinkLength);
                Springs.Add(spring);
            }

            TorqueSpringsForEndMasses.Clear();
            // Both end torque springs use the same +X axis here, while StringManipulator gives its
            // tail the opposite axis.
            TorqueSpringsForEndMasses.Add(new TorqueSpringForEndMass(true, _torqueSpringKForEndMass, new Vector3(1.0f, 0.0f, 0.0f)));
            TorqueSpringsForEndMasses.Add(new TorqueSpringForEndMass(false, _torqueSpringKForEndMass, new Vector3(1.0f, 0.0f, 0.0f)));

            TorqueSprings.Clear();

            // One bending spring per consecutive triple: 5 masses give (0,1,2), (1,2,3) and
            // (2,3,4).
            for (var i = 0; i < _masses.Count - 2; i++)
            {
                var torqueSpring = new TorqueSpring(i, i + 1, i + 2, _torqueSpringK);
                TorqueSprings.Add(torqueSpring);
            }

            Constraints.Clear();

            // Anchor and point index are the same, so each end constraint is skipped whenever its
            // own mass has an active target position.
            var pointConstraint = new PointConstraint(0, 0, _headPartTransform, _headPositionOffset);
            Constraints.Add(pointConstraint);

            pointConstraint = new PointConstraint(_masses.Count - 1, _masses.Count - 1, _tailPartTransform, _tailPositionOffset);
            Constraints.Add(pointConstraint);

            // Four extra slots: two before the head and two after the tail, filled by
            // UpdateMassesPosition.
            _massesPos = new Vector3[_masses.Count + 4];

            UpdateMassesPosition();

            // For the time step below, k_MinTimeStep * TotalLength / 100 is clamped to 0.01..0.02.
            // For example, TotalLength 150 gives 0.015, 100 or less gives 0.01, and 200 or more
            // gives 0.02.
            _flexiblePartManipulatorMesher = new SoftAxleMesher(this);
            //needed for timestep calculation which must be recalculated each time TotalLength is changed
            _timeStep = Mathf.Clamp(k_MinTimeStep * TotalLength / 100, k_MinTimeStep, k_MaxTimeStep);

            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Places control points every LinkLength along the straight head-to-tail line, strictly
        /// short of the tail, without changing LinkLength. Example: distance 35 and LinkLength 10
        /// give points at 10, 20 and 30, leaving a final gap of 5. A distance of LinkLength or less
        /// gives an empty list.
        /// </summary>
        private void GenerateInnerStructure(Vector3 headMassPosition, Vector3 tailMassPosition)
        {
            FlexiblePart.Model.ControlPointPositionForFlexiblePart = new List<Vector3>();

            var massDistance = tailMassPosition - headMassPosition;
            var distance = massDistance.magnitude;
            massDistance.Normalize();

            for (float pos = 1 * LinkLength; pos < distance; pos += LinkLength)
            {
                FlexiblePart.Model.ControlPointPositionForFlexiblePart.Add(headMassPosition + massDistance * pos);
            }

            //Remove previous sub parts
            for (var i = 0; i < gameObject.transform.childCount; i++)
            {
                // Drawable children other than the tips are removed from their parent step before
                // the new mesh sub part is added.
                var child = gameObject.transform.GetChild(i).gameObject;
                if (child != HeadTransform.gameObject
                    && child != TailTransform.gameObject
                    && child.GetComponent<DrawableElement>() != null)
                {
                    child.GetComponent<DrawableElement>().LDrawPart.ParentStep.removeSubPrimitive(
                        child.GetComponent<DrawableElement>().LDrawPart, true);
                }
            }
            
            // The new submodel takes a fresh lower-cased name from the loaded file and holds one
            // empty step. It is flagged as generated, parsed and flattened, and its part goes into
            // the flexible part's first step as SubPartForFlexibleMesh.
            var newPart = new LDrawPart();
            var newModel = new LDrawModel();
            newModel.FileName = _loadedFileService.LoadedFile.NewSubModelName("__flexiblesubmodel_rope").ToLower();
            newModel.ModelName = newModel.FileName;
            newModel.IsSubModel = true;
            newModel.SetCustomMeshes(Mesh, MeshForEdge, null);
            newModel.addStep(new LDrawStep());
            newModel.IsModelForGeneratedMesh = true;
            newModel.IsParsed = true;
            newModel.IsFlattened = true;

            _loadedFileService.LoadedFile.AddSubModel(newModel);
            newPart.Model = newModel;
            newPart.PartName = newModel.FileName;
            newPart.ColorCode = 16;
            FlexiblePart.Model.SubPartForFlexibleMesh = newPart;
            
            FlexiblePart.Model.Steps[0].addSubPrimitive(newPart, true);
            FlexiblePart.Model.notifyModified();
        }

        /// <summary>
        /// Layout for 5 masses: 9 slots, with the masses at 2..6. Slots 1 and 0 step one and two
        /// LinkLengths from the head along the head's rotated -X axis. Slots 7 and 8 step the same
        /// way from the tail along the tail's rotated -X axis.
        /// </summary>
        protected override void UpdateMassesPosition()
        {
            for (int i = 0; i < _masses.Count; i++)
            {
                _massesPos[i + 2] = _masses[i].Pos;
            }
            
            _massesPos[1] = _massesPos[2] + HeadTransform.localRotation * new Vector3(-LinkLength, 0, 0);
            _massesPos[0] = _massesPos[1] + HeadTransform.localRotation * new Vector3(-LinkLength, 0, 0);
            _massesPos[_massesPos.Length - 2] = _massesPos[_massesPos.Length - 3] + TailTransform.localRotation * new Vector3(-LinkLength, 0, 0);
            _massesPos[_massesPos.Length - 1] = _massesPos[_massesPos.Length - 2] + TailTransform.localRotation * new Vector3(-LinkLength, 0, 0);
        }
    }
}
