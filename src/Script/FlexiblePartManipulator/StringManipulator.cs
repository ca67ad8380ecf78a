/*
 * Builds the mass-spring model for a string between two tip parts, matched by either of two name
 * prefixes. ConfigureManipulatorAsync places the end masses at offset points on the tips. It then
 * either generates straight-line control points with a new generated-mesh submodel, or reuses
 * stored points and resamples them when no usable unit length was stored. Masses, neighbour
 * springs, end torque springs and two end point constraints are then rebuilt; no bending springs
 * over triples are made, and self-collision is on. UpdateMassesPosition pads the position array
 * with one duplicate of each end mass.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    /// <summary>
    /// Simulate a string.
    /// Head and tail are the string tip parts found among the children of the flexible part.
    /// </summary>
    public class StringManipulator : FlexiblePartManipulatorBase
    {
        /// <summary>
        /// The head and tail offsets mirror each other along X, so each end mass sits 7 units along
        /// its tip's local ±X and 2 along local Y.
        /// </summary>
        private readonly Vector3 k_HeadTipPositionOffset = new Vector3(7.0f, 2.0f, 0.0f);
        private readonly Vector3 k_TailTipPositionOffset = new Vector3(-7.0f, 2.0f, 0.0f);

        public Mesh Mesh { get; private set; }
        public Mesh MeshForCollider { get; private set; }


        private const string k_TipPartName = "572a.dat";
        private const string k_AlternativeTipPartName = "71149k01.dat";
        private const float k_Radius = 1.5f;//Around  the stud circle radius

        [SerializeField] private float linkLengthOverride = 10.0f;
        [SerializeField] private float springKOverride = 100.0f;
        [SerializeField] private float torqueSpringKForEndMassOverride = 5.0f;

        protected override void FindAndSetHeadAndTailPart()
        {
            for (var i = 0; i < FlexiblePartTransform.childCount; i++)
            {
                var child = FlexiblePartTransform.GetChild(i);

                // The first match becomes the head and each later match overwrites the tail.
                // ConfigureManipulatorAsync reads both transforms, so two matches are needed.
                if (child.gameObject.name.StartsWith(k_TipPartName) ||
                    child.gameObject.name.StartsWith(k_AlternativeTipPartName))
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
            _headPositionOffset.Set(k_HeadTipPositionOffset.x, k_HeadTipPositionOffset.y, k_HeadTipPositionOffset.z);
            _tailPositionOffset.Set(k_TailTipPositionOffset.x, k_TailTipPositionOffset.y, k_TailTipPositionOffset.z);

            Radius = k_Radius;
            _springK = springKOverride;
            _torqueSpringKForEndMass = torqueSpringKForEndMassOverride;
            DoCollide = true;
            SelfCollide = true;
            // LinkLength may be replaced below, either by GenerateInnerStructure, by the
            // resampling or by the stored unit length.
            LinkLength = linkLengthOverride;

            Vector3 massHeadPosition = _headPartTransform.localPosition + _headPartTransform.localRotation * _headPositionOffset;
            Vector3 massTailPosition = _tailPartTransform.localPosition + _tailPartTransform.localRotation * _tailPositionOffset;

            Mesh = new Mesh();
            Mesh.MarkDynamic();

            // Passed as the third SetCustomMeshes argument in both branches, while the edge mesh
            // slot stays null.
            MeshForCollider = new Mesh();

            if (FlexiblePart.Model.ControlPointPositionForFlexiblePart == null) //generate while playing
            {
                GenerateInnerStructure(massHeadPosition, massTailPosition);
            }
            else //already have flexibility data, but must reset mesh
            {
                // The last drawable child that is neither tip becomes SubPartForFlexibleMesh.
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

                FlexiblePart.Model.SubPartForFlexibleMesh.Model.SetCustomMeshes(Mesh, null, MeshForCollider);
            }

            // A stored unit length below 1 counts as absent: the stored points are resampled at
            // the override length, and the resulting length is stored. Otherwise the stored length
            // is reused, so the springs match the saved spacing. Right after
            // GenerateInnerStructure, the stored length is the value it just computed.
            if (FlexiblePart.Model.ControlPointUnitLength < 1.0f)
            {
                AdjustControlPointPositionsApproximately(massHeadPosition, massTailPosition);
                FlexiblePart.Model.ControlPointUnitLength = LinkLength;
            }
            else
            {
                LinkLength = FlexiblePart.Model.ControlPointUnitLength;
            }

            // Example: 3 control points at length 8.75 give TotalLength 26.25, which leaves out
            // one of the four links.
            TotalLength = FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count * LinkLength;

            var head = new Mass(_mass, massHeadPosition, isEndNode: true);
            var tail = new Mass(_mass, massTailPosition, isEndNode: true);

            // The order head, control points, tail fixes the indices used by the springs, the
            // constraints and UpdateMassesPosition.
            _masses.Clear();
            _masses.Add(head);

            for (var i = 0; i < FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count; i++)
            {
                var newMass = new Mass(_mass, FlexiblePart.Model.ControlPointPositionForFlexiblePart[i], false);
                _masses.Add(newMass);
            }

            _masses.Add(tail);

            Springs.Clear();

            // There are masses - 1 springs, each resting at the final LinkLength.
            for (var i = 0; i < _masses.Count - 1; i++)
            {
                var spring = new Spring(i, i + 1, _springK, LinkLength);
                Springs.Add(spring);
            }

            TorqueSpringsForEndMasses.Clear();
            // The head and tail end torque springs get opposite X axes.
            TorqueSpringsForEndMasses.Add(new TorqueSpringForEndMass(true, _torqueSpringKForEndMass, new Vector3(1.0f, 0.0f, 0.0f)));
            TorqueSpringsForEndMasses.Add(new TorqueSpringForEndMass(false, _torqueSpringKForEndMass, new Vector3(-1.0f, 0.0f, 0.0f)));
            
            Constraints.Clear();

            // Each constraint's anchor is its own mass, so it stops pinning while that mass has an
            // active target position.
            var pointConstraint = new PointConstraint(0, 0, _headPartTransform, _headPositionOffset);
            Constraints.Add(pointConstraint);

            pointConstraint = new PointConstraint(_masses.Count - 1, _masses.Count - 1, _tailPartTransform, _tailPositionOffset);
            Constraints.Add(pointConstraint);

            // Two extra slots: one before the head and one after the tail.
            _massesPos = new Vector3[_masses.Count + 2];

            UpdateMassesPosition();

            _flexiblePartManipulatorMesher = new StringMesher(this);

            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Resamples the polyline head, control points, tail into evenly spaced points. Example:
        /// segments summing to 35 with LinkLength 10 give CeilToInt(3.5) - 1 = 3 points, sampled by
        /// Interp at 1/3, 2/3 and 1, and LinkLength becomes 35 / 4 = 8.75. A total above 0 and at
        /// most LinkLength yields no points and a single link of that length.
        /// </summary>
        private void AdjustControlPointPositionsApproximately(Vector3 headMassPosition, Vector3 tailMassPosition)
        {
            // Slot 0 holds the head and the last slot the tail, with the control points between
            // them.
            Vector3[] headTailAndControlPointPositions = new Vector3[FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count + 2];
            headTailAndControlPointPositions[0] = headMassPosition;
            headTailAndControlPointPositions[headTailAndControlPointPositions.Length - 1] = tailMassPosition;

            for (var i = 0; i < FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count; i++)
            {
                headTailAndControlPointPositions[i + 1] = FlexiblePart.Model.ControlPointPositionForFlexiblePart[i];
            }

            float totalLength = 0.0f;
            for (var i = 0; i < headTailAndControlPointPositions.Length - 1; i++)
            {
                totalLength += (headTailAndControlPointPositions[i + 1] - headTailAndControlPointPositions[i]).magnitude;
            }

            List<Vector3> controlPoints = new List<Vector3>();
            int controlPointCount = Mathf.CeilToInt(totalLength / LinkLength) - 1;
            for (var i = 0; i < controlPointCount; i++)
            {
                controlPoints.Add(Interp(headTailAndControlPointPositions, (i + 1.0f) / controlPointCount));
            }

            LinkLength = totalLength / (controlPointCount + 1);
            FlexiblePart.Model.ControlPointPositionForFlexiblePart = controlPoints;
        }

        /// <summary>
        /// Uses the same straight-line placement as the soft axle, then shrinks LinkLength so the
        /// links split the distance evenly. Example: distance 35 and LinkLength 10 give points at
        /// 10, 20 and 30, and LinkLength becomes 35 / 4 = 8.75, while the points keep their 10-unit
        /// spacing.
        /// </summary>
        private void GenerateInnerStructure(Vector3 headMassPosition, Vector3 tailMassPosition)
        {
            FlexiblePart.Model.ControlPointPositionForFlexiblePart = new List<Vector3>();

            Vector3 massDistance = tailMassPosition - headMassPosition;
            float distance = massDistance.magnitude;
            massDistance.Normalize();
            
            for (float pos = 1 * LinkLength; pos < distance; pos += LinkLength)
            {
                FlexiblePart.Model.ControlPointPositionForFlexiblePart.Add(headMassPosition + massDistance * pos);
            }
            
            LinkLength = distance / (FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count + 1);

            //Remove previous sub parts
            for (var i = 0; i < gameObject.transform.childCount; i++)
            {
                // Any drawable child other than the tips is removed from its parent step before
                // the new mesh sub part is added.
                var child = gameObject.transform.GetChild(i).gameObject;
                var drawableElement = child.GetComponent<DrawableElement>();
                if (child.transform != HeadTransform
                    && child.transform != TailTransform
                    && drawableElement != null)
                {
                    drawableElement.LDrawPart.ParentStep
                        .removeSubPrimitive(drawableElement.LDrawPart, true);
                }
            }
            
            // The new submodel takes a fresh lower-cased name from the loaded file, holds one
            // empty step and is flagged as generated, parsed and flattened. Its part is added to
            // the flexible part's first step.
            var newPart = new LDrawPart();
            var newModel = new LDrawModel();
            newModel.FileName = _loadedFileService.LoadedFile.NewSubModelName("__flexiblesubmodel_rope").ToLower();
            newModel.ModelName = newModel.FileName;
            newModel.IsSubModel = true;
            newModel.SetCustomMeshes(Mesh, null, MeshForCollider);
            newModel.addStep(new LDrawStep());
            newModel.IsModelForGeneratedMesh = true;
            newModel.IsParsed = true;
            newModel.IsFlattened = true;

            _loadedFileService.LoadedFile.AddSubModel(newModel);
            newPart.Model = newModel;
            newPart.PartName = newModel.FileName;
            newPart.ColorCode = 16;
            
            FlexiblePart.Model.SubPartForFlexibleMesh = newPart;
            // Storing the length here makes ConfigureManipulatorAsync reuse it whenever it is at
            // least 1.
            FlexiblePart.Model.ControlPointUnitLength = LinkLength;
            
            FlexiblePart.Model.Steps[0].addSubPrimitive(newPart, true);
            FlexiblePart.Model.notifyModified();
        }

        /// <summary>
        /// Example with 5 masses: 7 slots, with the masses at 1..5, slot 0 repeating the head and
        /// slot 6 repeating the tail.
        /// </summary>
        protected override void UpdateMassesPosition()
        {
            for (int i = 0; i < _masses.Count; i++)
            {
                _massesPos[i + 1] = _masses[i].Pos;
            }

            _massesPos[0] = _massesPos[1];
            _massesPos[_massesPos.Length - 1] = _massesPos[_massesPos.Length - 2];
        }
    }
}
