/*
 * Sets up a mass-spring simulation for a 4mm hose whose two end parts are found by name among the
 * flexible part's children. ConfigureManipulatorAsync reads both end transforms, so
 * FindAndSetHeadAndTailPart must run first. The configuration fixes one mass at each end and puts
 * a free mass on each stored control point. It then joins neighbours with springs and neighbouring
 * triples with torque springs, and pins the two end masses to the end parts. When no control
 * points are stored yet, GenerateInnerStructure lays them on a straight line between the ends and
 * adds a generated-mesh submodel; otherwise the existing sub part receives the meshes, which
 * Hose4mmMesher later fills.
 */
using System.Collections.Generic;
using Studio.Connectivity;
using UnityEngine;
using Cysharp.Threading.Tasks;

namespace Script.FlexiblePartManipulator
{
    public class Hose4mmManipulator : FlexiblePartManipulatorBase
    {
        /// <summary>
        /// Offset from each tip part's local origin to its end mass; ConfigureManipulatorAsync
        /// turns it by the tip's local rotation.
        /// </summary>
        private readonly Vector3 k_TipPositionOffset = new Vector3(0f, 5f, 0f);
        private const string k_TipPartName = "71533k02.dat";
        private const float k_LinkLength = 5f;
        private const float k_Radius = 5f;
        private const float k_MaxTimeStep = 0.02f;
        private const float k_MinTimeStep = 0.01f;

        /// <summary>
        /// Radius of the bore: Hose4mmMesher builds the inner wall from it, while Radius gives the
        /// outer wall.
        /// </summary>
        public float InnerRadius { get; protected set; } = 3f;
        public Mesh Mesh { get; private set; }
        public Mesh MeshForCollider { get; private set; }


        /// <summary>
        /// Inspector values copied into the base stiffness fields on every configuration, so edits
        /// apply the next time ConfigureManipulatorAsync runs.
        /// </summary>
        [SerializeField] private float springKOverride = 20f, torqueSpringKOverride = 80f,
            torqueSpringKForEndMassOverride = 250f;

        /// <summary>
        /// Scans children in order. The first child whose name starts with the tip name becomes the
        /// head while no head is set, and each later match overwrites the tail, so with three
        /// matches the third is the tail. With one match the tail is left unassigned.
        /// </summary>
        protected override void FindAndSetHeadAndTailPart()
        {
            for (int i = 0; i < FlexiblePartTransform.childCount; ++i)
            {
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

        protected override UniTask ConfigureManipulatorAsync()
        {
            // Both ends use the same offset, so each end mass sits 5 units along its tip's local
            // Y.
            _headPositionOffset.Set(k_TipPositionOffset.x, k_TipPositionOffset.y, k_TipPositionOffset.z);
            _tailPositionOffset.Set(k_TipPositionOffset.x, k_TipPositionOffset.y, k_TipPositionOffset.z);                
            Radius = k_Radius;
            _springK = springKOverride;
            _torqueSpringK = torqueSpringKOverride;
            _torqueSpringKForEndMass = torqueSpringKForEndMassOverride;
            DoCollide = true;
            SelfCollide = true;
            LinkLength = k_LinkLength;
                       
            // End mass positions are in the parent's local space: the tip position plus the offset
            // turned by the tip's rotation.
            Vector3 headMassPosition = _headPartTransform.localPosition + (_headPartTransform.localRotation * _headPositionOffset);
            Vector3 tailMassPosition = _tailPartTransform.localPosition + (_tailPartTransform.localRotation * _tailPositionOffset);

            // New render and collider meshes are made on every configuration; the render mesh is
            // marked dynamic because the mesher rewrites its vertices again and again.
            Mesh = new Mesh();
            Mesh.MarkDynamic();
            MeshForCollider = new Mesh();

            // No stored control points means the hose gets a straight generated layout. Otherwise
            // the drawable child that is neither tip becomes the mesh sub part and is given the
            // new meshes.
            if (FlexiblePart.Model.ControlPointPositionForFlexiblePart == null)
            {
                GenerateInnerStructure(headMassPosition, tailMassPosition);
            }
            else
            {
                // If several non-tip drawable children exist, the last one visited wins.
                for (int i = 0; i < this.gameObject.transform.childCount; i++)
                {
                    GameObject child = this.gameObject.transform.GetChild(i).gameObject;

                    if (child.GetComponent<DrawableElement>() != null)
                    {
                        if (child.transform != HeadTransform && child.transform != TailTransform)
                        {
                            FlexiblePart.Model.SubPartForFlexibleMesh = child.GetComponent<DrawableElement>().LDrawPart;
                        }
                    }
                }

                FlexiblePart.Model.SubPartForFlexibleMesh.Model.SetCustomMeshes(Mesh, null, MeshForCollider);
            }

            // n control points give n + 2 masses joined by n + 1 springs of rest length
            // LinkLength, so 4 control points give 5 * 5 = 25.
            TotalLength = (FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count + 1) * LinkLength;

            var headMass = new Mass(_mass, headMassPosition, true);
            var tailMass = new Mass(_mass, tailMassPosition, true);
        
            // Index 0 is the head, the last index is the tail, and the indices between follow the
            // control point list; the springs, torque springs and constraints below address masses
            // by these indices.
            _masses.Clear();
            _masses.Add(headMass);
            for (int i = 0; i < FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count; i++)
            {
                var m = new Mass(_mass, FlexiblePart.Model.ControlPointPositionForFlexiblePart[i], false);
                _masses.Add(m);
            }
            _masses.Add(tailMass);

            //Springs and Joints
            Springs.Clear();
            for (int i = 0; i < _masses.Count - 1; i++)
            {
                var s = new Spring(i, i + 1, _springK, LinkLength);
                Springs.Add(s);
            }
            TorqueSpringsForEndMasses.Clear();
            // One end torque spring for the head (true) and one for the tail (false), both about
            // local Y.
            TorqueSpringsForEndMasses.Add(new TorqueSpringForEndMass(true, _torqueSpringKForEndMass, new Vector3(0, 1, 0)));
            TorqueSpringsForEndMasses.Add(new TorqueSpringForEndMass(false, _torqueSpringKForEndMass, new Vector3(0, 1, 0)));

            TorqueSprings.Clear();
            // One torque spring per consecutive triple, so masses count minus 2; with only head
            // and tail none is created.
            for (int i = 0; i < _masses.Count - 2; i++)
            {
                TorqueSpring TorqueSpring = new TorqueSpring(i, i + 1, i + 2, _torqueSpringK);
                TorqueSprings.Add(TorqueSpring);
            }

            Constraints.Clear();
            // Pins mass 0 to the head part and the last mass to the tail part, at the same offsets
            // used for their start positions.
            PointConstraint constraint = new PointConstraint(0, 0, _headPartTransform, _headPositionOffset);
            Constraints.Add(constraint);
            constraint = new PointConstraint(_masses.Count - 1, _masses.Count - 1, _tailPartTransform, _tailPositionOffset);
            Constraints.Add(constraint);

            // Two extra slots at each end hold the head and tail positions, so 6 masses need 10
            // entries; see UpdateMassesPosition.
            _massesPos = new Vector3[_masses.Count + 4];
            UpdateMassesPosition();

            _flexiblePartManipulatorMesher = new Hose4mmMesher(this);
            // The step grows with length: TotalLength 150 gives 0.01 * 150 / 100 = 0.015. Anything
            // up to 100 gives 0.01, and anything from 200 up gives 0.02.
            _timeStep = Mathf.Clamp(k_MinTimeStep * TotalLength/ 100f, k_MinTimeStep, k_MaxTimeStep);
            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Must run before TotalLength is computed, because that reads the list created here.
        /// </summary>
        private void GenerateInnerStructure(Vector3 headMassPosition, Vector3 tailMassPosition)
        {
            FlexiblePart.Model.ControlPointPositionForFlexiblePart = new List<Vector3>();

            Vector3 delta = tailMassPosition - headMassPosition;
            float length = delta.magnitude;
            delta.Normalize();
            // Points are placed every LinkLength from the head, stopping before the tail: a gap of
            // 23 gives points at 5, 10, 15 and 20, and a gap of 5 or less gives none.
            for (float t = (1 * LinkLength); t < length; t += LinkLength)
            {
                FlexiblePart.Model.ControlPointPositionForFlexiblePart.Add(headMassPosition + delta * t);
            }

            // Removes each other drawable child from its step before the generated submodel is
            // attached.
            for (int i = 0; i < this.gameObject.transform.childCount; i++)
            {
                GameObject child = this.gameObject.transform.GetChild(i).gameObject;

                if (child != HeadTransform.gameObject && child != TailTransform.gameObject)
                {
                    if (child.GetComponent<DrawableElement>() != null)
                    {
                        child.GetComponent<DrawableElement>().LDrawPart.ParentStep.removeSubPrimitive(child.GetComponent<DrawableElement>().LDrawPart, true);
                    }
                }
            }

            // The new submodel has one empty step and carries the custom meshes. Its name comes
            // from the loaded file and is lower-cased, and it is flagged as generated, parsed and
            // flattened.
            var meshPart = new LDrawPart();
            var meshModel = new LDrawModel();
            meshModel.FileName = _loadedFileService.LoadedFile.NewSubModelName("__flexiblesubmodel_rope")
                .ToLower();
            meshModel.ModelName = meshModel.FileName;
            meshModel.IsSubModel = true;

            meshModel.SetCustomMeshes(Mesh, null, MeshForCollider);

            meshModel.addStep(new LDrawStep());
            meshModel.IsModelForGeneratedMesh = true;
            meshModel.IsParsed = true;
            meshModel.IsFlattened = true;

            _loadedFileService.LoadedFile.AddSubModel(meshModel);

            meshPart.Model = meshModel;
            meshPart.PartName = meshModel.FileName;
            meshPart.ColorCode = 16;
            // Records the spacing used above next to the control points.
            FlexiblePart.Model.ControlPointUnitLength = LinkLength;
            FlexiblePart.Model.SubPartForFlexibleMesh = meshPart;
            FlexiblePart.Model.Steps[0].addSubPrimitive(meshPart, true);

            FlexiblePart.Model.notifyModified();
        }
    
        /// <summary>
        /// Fills the padded array: the head position twice, then each mass from index 2, then the
        /// tail position twice. With 3 masses the layout is H, H, m0, m1, m2, T, T.
        /// </summary>
        protected override void UpdateMassesPosition()
        {
            for (int i = 0; i < _masses.Count; ++i)
            {
                _massesPos[i + 2] = _masses[i].Pos;
            }
            _massesPos[0] = HeadPosition;
            _massesPos[1] = HeadPosition;

            _massesPos[_massesPos.Length - 1] = TailPosition;
            _massesPos[_massesPos.Length - 2] = TailPosition;

        }

        /// <summary>
        /// This hose reports no connectivity for any mass.
        /// </summary>
        public override bool TryGetConnectivity(Mass mass, out IConnectivity conn)
        {
            conn = null;
            return false;
        }

    }
}
