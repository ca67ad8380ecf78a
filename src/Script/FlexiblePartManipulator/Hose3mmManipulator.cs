/*
 * Sets up a pendulum-rope hose between two tip parts. It first finds the tips among the part's
 * children and sets the spring, torque and collision constants. Stored control points then become
 * a chain of masses joined by springs and torque springs, with the end masses pinned to the tips
 * by point constraints. For a new hose, GenerateInnerStructure spaces control points along the
 * straight line between the tips and creates a sub-model to carry the generated mesh; for a loaded
 * one, the existing sub-part is found and given fresh meshes. UpdateMassesPosition mirrors the
 * masses into an array padded at both ends, and GenerateConnectivity attaches one axle per control
 * point.
 */
using Cysharp.Threading.Tasks;
using Studio.Connectivity;
using Studio.PreferencesFramework;
using UnityEngine;
using Zenject;

namespace Script.FlexiblePartManipulator
{
    /// <summary>
    /// pendulum rope simulation
    /// rope that simulated as below figure.
    /// [point setting value] → [gen Mass point] → [gen segments(class spring)] → [gen constraint(keep spring length)]
    /// →[calc points position (in class Mass)] → [generate mesh by point (in mesher)]
    /// </summary>
    public class Hose3mmManipulator : FlexiblePartManipulatorBase
    {
        /// <summary>
        /// Offset from each tip's origin to its end mass, turned by the tip's local rotation before
        /// use.
        /// </summary>
        private readonly Vector3 k_TipPositionOffset = new Vector3(0, 5, 0);
        
        /// <summary>
        /// Children whose names start with this text are treated as tip parts.
        /// </summary>
        private const string k_TipPartName = "u9053.dat";
        /// <summary>
        /// Spacing between control points and rest length of every spring.
        /// </summary>
        private const float k_LinkLength = 5f;
        private const float k_Radius = 4f; // OD 4mm beam actually

        /// <summary>
        /// Serialized values that replace the defaults; ConfigureManipulatorAsync copies them into
        /// the base fields.
        /// </summary>
        [SerializeField] private float springConstantOverride = 20f;
        [SerializeField] private float torqueSpringKOverride = 150.0f;
        [SerializeField] private float torqueSpringKForEndMassOverride = 500.0f;

        /// <summary>
        /// Bounds for _timeStep; see the clamp in ConfigureManipulatorAsync.
        /// </summary>
        private const float k_MaxTimeStep = 0.02f;
        private const float k_MinTimeStep = 0.01f;

        /// <summary>
        /// Render mesh rewritten by the mesher; it is created in ConfigureManipulatorAsync, so it
        /// is null before that runs.
        /// </summary>
        public Mesh Mesh
        {
            get; private set;
        }
        public Mesh MeshForCollider
        {
            get; private set;
        }
        /// <summary>
        /// Bore radius used by the mesher for the inner wall.
        /// </summary>
        public float InnerRadius { get; protected set; } = 2f;

        #region SpawningParts
        /// <summary>
        /// The first matching child becomes the head, and each later match overwrites the tail, so
        /// with three tips the last one is the tail. It relies on _headPartTransform being null on
        /// entry.
        /// </summary>
        protected override void FindAndSetHeadAndTailPart()
        {
            for ( int i=0;i< FlexiblePartTransform.childCount;i++)
            {
                Transform child = FlexiblePartTransform.GetChild(i);
                if ( child.gameObject.name.StartsWith(k_TipPartName))
                {
                    // check if _head part
                    if ( _headPartTransform == null )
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

        #endregion

        /// <summary>
        /// Runs synchronously. The order of steps matters: tip transforms give the initial end
        /// positions, meshes must exist before they are attached to a sub-model, and _massesPos
        /// must be allocated before UpdateMassesPosition.
        /// </summary>
        protected override UniTask ConfigureManipulatorAsync()
        {
            _headPositionOffset.Set(k_TipPositionOffset.x, k_TipPositionOffset.y, k_TipPositionOffset.z);
            _tailPositionOffset.Set(k_TipPositionOffset.x, k_TipPositionOffset.y, k_TipPositionOffset.z);
            Radius = k_Radius;
            _springK = springConstantOverride;
            _torqueSpringK = torqueSpringKOverride;
            _torqueSpringKForEndMass = torqueSpringKForEndMassOverride;
            DoCollide = true;
            SelfCollide = true;

            LinkLength = k_LinkLength;

            // Head/Tail are specified as transforms, but we need initial head/tail pos
            Vector3 headMassPosition = _headPartTransform.localPosition + _headPartTransform.localRotation * _headPositionOffset;
            Vector3 tailMassPosition = _tailPartTransform.localPosition + _tailPartTransform.localRotation * _tailPositionOffset;

            // mesh settings
            Mesh = new Mesh();
            // Marked dynamic because its vertices are rewritten on every rebuild.
            Mesh.MarkDynamic();
            MeshForCollider = new Mesh();

            Mass headMass;
            Mass tailMass;

            // A null list marks a newly created hose; an empty list is a loaded hose with no
            // interior points.
            if ( FlexiblePart.Model.ControlPointPositionForFlexiblePart == null )
            {
                // if ControlPointPositionForFlexiblePart == null, the rope is newly created.
                GenerateInnerStructure(headMassPosition,tailMassPosition);
            }
            else
            {
                // find submodel for flexible part (should be called after creating  control points)
                for (int i=0;i<this.gameObject.transform.childCount;i++)
                {
                    GameObject child = this.gameObject.transform.GetChild(i).gameObject;
                    if ( child.GetComponent<DrawableElement>() != null )
                    {
                        if ( child.transform != HeadTransform && child.transform != TailTransform )
                        {
                            // Every drawable child other than the head and tail overwrites this,
                            // so the last such child becomes the sub-part.
                            FlexiblePart.Model.SubPartForFlexibleMesh = child.GetComponent<DrawableElement>().LDrawPart;
                        }
                    }
                }
                // Points the found sub-model at the Mesh objects created above.
                FlexiblePart.Model.SubPartForFlexibleMesh.Model.SetCustomMeshes(Mesh,null,MeshForCollider);}

            // n control points plus the two ends make n + 1 links: 7 points give 8 × 5 = 40.
            TotalLength = (FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count+1) * LinkLength;
            
            headMass = new Mass(_mass, headMassPosition, true);
            tailMass = new Mass(_mass, tailMassPosition, true);
            // Mass order is head, control points in stored order, then tail; springs, torque
            // springs and constraints all index into this list.
            _masses.Clear();
            _masses.Add(headMass);
            for (int i = 0; i < FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count; i++)
            {
                var mass = new Mass(_mass,  FlexiblePart.Model.ControlPointPositionForFlexiblePart[i], false);
                _masses.Add(mass);
            }
            _masses.Add(tailMass);

            Springs.Clear();
            for (int i = 0; i < _masses.Count - 1; i++)
            {
                // One spring per neighbouring pair: 6 masses give 5 springs.
                Spring s = new Spring(i, i + 1, _springK, LinkLength);
                Springs.Add(s);
            }

            TorqueSpringsForEndMasses.Clear();
            // One end spring for each end, head (true) first and then tail (false), both with an
            // up axis.
            TorqueSpringsForEndMasses.Add(new TorqueSpringForEndMass(true, _torqueSpringKForEndMass, new Vector3(0, 1, 0)));
            TorqueSpringsForEndMasses.Add(new TorqueSpringForEndMass(false, _torqueSpringKForEndMass, new Vector3(0, 1, 0)));


            TorqueSprings.Clear();
            // One torque spring per consecutive triple: 6 masses give 4.
            for (int i = 0; i < _masses.Count - 2; i++)
            {
                TorqueSpring ts = new TorqueSpring(i, i + 1, i + 2, _torqueSpringK);
                TorqueSprings.Add(ts);
            }

            Constraints.Clear();
            // Pins mass 0 to the head tip and the last mass to the tail tip, each through its
            // position offset.
            PointConstraint pc = new PointConstraint(0, 0, _headPartTransform, _headPositionOffset);
            Constraints.Add(pc);
            pc = new PointConstraint(_masses.Count - 1, _masses.Count - 1, _tailPartTransform, _tailPositionOffset);
            Constraints.Add(pc);

            // Two extra slots at each end: 6 masses give 10 entries, with the masses at indices 2
            // to 7.
            _massesPos = new Vector3[_masses.Count + 4];

            UpdateMassesPosition();
            
            _flexiblePartManipulatorMesher = new Hose3mmMesher(this);
            // 0.01 × TotalLength / 100, clamped to [0.01, 0.02]: any length up to 100 gives 0.01,
            // 150 gives 0.015, and 200 or more gives 0.02.
            _timeStep = Mathf.Clamp(k_MinTimeStep * TotalLength / 100.0f, k_MinTimeStep, k_MaxTimeStep);

            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Points go every LinkLength from the head while they stay strictly short of the gap. A
        /// gap of 23 gives points at 5, 10, 15 and 20, so the TotalLength counted from links is 25.
        /// A gap of 20 gives 5, 10 and 15, and a gap of 5 or less gives none.
        /// </summary>
        private void GenerateInnerStructure(Vector3 headMassPosition, Vector3 tailMassPosition)
        {
            FlexiblePart.Model.ControlPointPositionForFlexiblePart = new System.Collections.Generic.List<Vector3>();

            var headToTailVector = tailMassPosition - headMassPosition;
            float totalLength = headToTailVector.magnitude;
            headToTailVector.Normalize();

            for (float l = 1.0f * LinkLength; l < totalLength; l += LinkLength)
            {
                FlexiblePart.Model.ControlPointPositionForFlexiblePart.Add(headMassPosition + headToTailVector * l);
            }

            // generate submodel to store mesh
            for (int i=0;i<this.gameObject.transform.childCount;i++)
            {
                // Removes every other drawable child from its parent step before a new mesh
                // sub-part is made.
                GameObject child = this.gameObject.transform.GetChild(i).gameObject;
                if ( child != HeadTransform.gameObject && child != TailTransform.gameObject
                                                       && child.GetComponent<DrawableElement>() != null)
                {
                    child.GetComponent<DrawableElement>().LDrawPart.ParentStep.removeSubPrimitive(child.GetComponent<DrawableElement>().LDrawPart,true);
                }
            }
            // The new sub-model is registered with the loaded file and carries the mesh objects,
            // and the part referring to it is added to the first step.
            var ldrpart = new LDrawPart();
            var ldrmodel = new LDrawModel();
            // The name comes from the loaded file's generator and is lowercased; it is reused as
            // the model name and the part name.
            ldrmodel.FileName = _loadedFileService.LoadedFile.NewSubModelName("__flexiblesubmodel_rope").ToLower();
            ldrmodel.ModelName = ldrmodel.FileName;
            ldrmodel.IsSubModel = true;
            ldrmodel.SetCustomMeshes(Mesh,null,MeshForCollider);
            ldrmodel.addStep(new LDrawStep());
            ldrmodel.IsModelForGeneratedMesh = true;
            ldrmodel.IsParsed = true;
            ldrmodel.IsFlattened = true;
            _loadedFileService.LoadedFile.AddSubModel(ldrmodel);
            ldrpart.Model = ldrmodel;
            ldrpart.PartName = ldrmodel.FileName;
            ldrpart.ColorCode = 16;

            // The spacing is stored with the model alongside the points.
            FlexiblePart.Model.ControlPointUnitLength = LinkLength;
            FlexiblePart.Model.SubPartForFlexibleMesh = ldrpart;
            FlexiblePart.Model.Steps[0].addSubPrimitive(ldrpart,true);

            // flag to track the modification of the model. Must call when editing its attribute
            FlexiblePart.Model.notifyModified();
        }

        /// <summary>
        /// For n masses the layout is [0] HeadPosition, [1] a point 1/LinkLength (0.2) of the way
        /// from HeadPosition toward the head mass, [2 .. n+1] the masses, then the same pair
        /// mirrored at the tail with TailPosition last.
        /// </summary>
        protected override void UpdateMassesPosition()
        {
            for (int i = 0; i < _masses.Count; i++)
            {
                _massesPos[i + 2] = _masses[i].Pos;
            }
            _massesPos[0] = HeadPosition;
            _massesPos[1] = Vector3.Lerp(HeadPosition, _massesPos[2], 1 / LinkLength);
            _massesPos[_massesPos.Length - 1] = TailPosition;
            _massesPos[_massesPos.Length-2] = Vector3.Lerp(TailPosition, _massesPos[_massesPos.Length - 3], 1 / LinkLength);
        }

        // do not need to implement connectivity for flexible part
        public override bool TryGetConnectivity(Mass mass, out IConnectivity conn)
        {
            // Always reports no connectivity for any mass of the hose.
            conn = null;
            return false;
        }

        public static void GenerateConnectivity(LDrawModel model)
        {
            // Expects the part at the third sub-primitive of the first step; if that entry is not
            // an LDrawPart, nothing is built. An empty control point list leaves an empty
            // connectivity list.
            LDrawPart part = model.Steps[0].SubPrimitives[2] as LDrawPart;
            if ( part != null )
            {
                part.CachedConnectivityList = new System.Collections.Generic.List<IConnectivity>();
                Axle axle;
                for (int i = 0; i < model.ControlPointPositionForFlexiblePart.Count; i++)
                {
                    // Each axle is created through the project-wide Zenject container.
                    axle = ProjectContext.Instance.Container.Instantiate<Axle>();
                    axle.AxleType = AxleType.Length4Axle;
                    // Each control point gets one axle. The last point reuses the previous
                    // segment's direction because there is no following point. A lone point keeps
                    // the default orientation.
                    axle.Length = 5f;
                    // Both the current and the original parent are set to the same part.
                    axle.ParentTransformable = part;
                    axle.OriginalParentTransformable = part;

                    if ( model.ControlPointPositionForFlexiblePart.Count == 1 )
                    {
                        axle.TransformMatrix =
                            Matrix4x4.TRS(model.ControlPointPositionForFlexiblePart[i], Quaternion.identity, Vector3.one);
                    }
                    else if ( i == model.ControlPointPositionForFlexiblePart.Count - 1 )
                    {
                        // FromToRotation turns Vector3.down onto the segment direction, so the
                        // axle's down axis runs along the hose; the last point uses its incoming
                        // segment.
                        axle.TransformMatrix =
                            Matrix4x4.TRS(model.ControlPointPositionForFlexiblePart[i],
                                Quaternion.FromToRotation(Vector3.down, model.ControlPointPositionForFlexiblePart[i]-model.ControlPointPositionForFlexiblePart[i-1]),
                                Vector3.one);
                    }
                    else
                    {
                        axle.TransformMatrix =
                            Matrix4x4.TRS(model.ControlPointPositionForFlexiblePart[i],
                                Quaternion.FromToRotation(Vector3.down, model.ControlPointPositionForFlexiblePart[i+1]-model.ControlPointPositionForFlexiblePart[i]),
                                Vector3.one);
                    }

                    part.CachedConnectivityList.Add(axle);
                }
            }
        }
    }
}
