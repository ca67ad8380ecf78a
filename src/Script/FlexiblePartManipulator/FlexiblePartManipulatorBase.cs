/*
 * Base MonoBehaviour that simulates a flexible part as masses joined by springs and constraints,
 * and draws it through a mesher that the subclass supplies. After Zenject injection creates the
 * solver, InitializeAsync calls the subclass hooks in a fixed order, restores locked control
 * points from the part's model and finally hands itself to the solver. In each LateUpdate the
 * masses are copied into a native array, the solver runs several integration steps, the results
 * are copied back, the padded MassesPos array is refreshed and the mesh is rebuilt. Interp,
 * Velocity and GetDeformMat evaluate a Catmull-Rom spline over MassesPos for meshers and gizmos,
 * and lock state is kept in sync with the model's locked index set.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Script.Services;
using Studio.Application.Services.Physics;
using Studio.Connectivity;
using Studio.DataModel.Physics;
using Studio.PreferencesFramework;
using Unity.Collections;
using UnityEngine;
using Zenject;

namespace Script.FlexiblePartManipulator
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public abstract class FlexiblePartManipulatorBase : MonoBehaviour, IFlexiblePartManipulator
    {
        /// <summary>
        /// LateUpdate skips the simulation while this is false, and
        /// LoadPhysicsForInnerStructureAsync clears it while it waits.
        /// </summary>
        protected bool IsReady { get; set; } = true;
        protected Transform        _headPartTransform;
        protected Transform        _tailPartTransform;

        // Flexible brick instance
        [SerializeField]
        public bool              DisplayDebug = true;

        [SerializeField]
        protected int _drawSteps = 20;

        // Flexible brick manipulator
        public List<Mass>  _masses = new();
        protected float    _springK = 20f;

        protected float _springMaxStretchingDistance = 1f;
        protected float _torqueSpringK = 20f;
        protected float _torqueSpringKForEndMass = 20f;
        protected float _timeStep = 0.01f;
        protected float _fudge = 2f;
        protected float _timeScale = 10f;

        protected float _mass = 0.01f;

        protected IFlexiblePartManipulatorSolver _flexiblePartManipulatorSolver;

        protected Vector3 _gravity                           = new(0f, 0f, 0f);
        protected Vector3 _headPositionOffset                = Vector3.zero;
        protected Vector3 _tailPositionOffset                = Vector3.zero;
        /// <summary>
        /// Each mass gets one lock constraint, which is reused when the mass is locked again;
        /// unlocking only deactivates it.
        /// </summary>
        protected Dictionary<Mass, IConstraint> _massToLockConstraint = new();

        // Mesher
        protected Vector3[]            _massesPos;

        protected IFlexiblePartManipulatorMesher _flexiblePartManipulatorMesher;

        public LDrawPart FlexiblePart { get; private set; }

        public Transform FlexiblePartTransform { get; private set; }

        public LDrawPart HeadPart { get; protected set; }
        public LDrawPart TailPart { get; protected set; }

        public bool Enabled
        {
            get => enabled;
            set => enabled = value;
        }

        /// <summary>
        /// With the chain's radius of 4.5 this is 2.25.
        /// </summary>
        public virtual float RadiusForSelfCollision => Radius / 2;
        public virtual float RadiusForExternalCollision => Radius;

        /// <summary>
        /// Rotating the negated offset moves from an end mass back to the tip part's origin; the
        /// chain creates its end masses at origin + rotation * offset, so HeadPosition starts out
        /// equal to the head's localPosition.
        /// </summary>
        public Vector3 HeadPositionWorldOffset => HeadTransform.localRotation * -_headPositionOffset;
        public Vector3 TailPositionWorldOffset => TailTransform.localRotation * -_tailPositionOffset;

        public Vector3 HeadPosition => HeadMass.Pos + HeadPositionWorldOffset;

        public Vector3 TailPosition => TailMass.Pos + TailPositionWorldOffset;

        public Transform HeadTransform => _headPartTransform;
        public Transform TailTransform => _tailPartTransform;

        public Mass                HeadMass => _masses[0];
        public Mass                TailMass => _masses[^1];
        public List<Mass>          Masses   => _masses;
        public Vector3[]           MassesPos => _massesPos;

        public float TotalLength { get; protected set;  } = 0f;

        public virtual float MaxVelocity   => 40f;
        /// <summary>
        /// With the defaults this is 20 * 1 = 20.
        /// </summary>
        public virtual float MaxDragForce  => _springK * _springMaxStretchingDistance;

        public LayerMask CollisionLayerMask { get; protected set; }

        protected ILoadedFileService _loadedFileService;

        [Inject]
        public void Init(ILoadedFileService loadedFileService, Preferences preferences)
        {
            _loadedFileService = loadedFileService;
            // The solver is created here, so both InitializeAsync and OnDestroy depend on
            // injection having run first.
            _flexiblePartManipulatorSolver = new FlexiblePartManipulatorSolver(gameObject, preferences.BelleMexConfig);
        }

        [ContextMenu("Reinitialize the hose's parameters")]
        public void ReInitialize()
        {
            // Rebuilds from the brick that FlexibleBrickManager currently marks active, found
            // through its DrawableElement in the current GameWorld; the returned task is not
            // awaited.
            var part = FlexibleBrickManager.Instance.ActiveFlexibleBrick;
            var partTransform = GameWorld.Current.LDrawPartToDrawableElementDic[part].transform;
            InitializeAsync(part, partTransform).Forget();
        }

        public virtual async UniTask InitializeAsync(LDrawPart part, Transform partTransform)
        {
            FlexiblePart = part;
            FlexiblePartTransform = partTransform;

            // A mask with only the bit of the layer named Default set.
            CollisionLayerMask = 1 << LayerMask.NameToLayer("Default");

            // The order matters: masses exist only after ConfigureManipulatorAsync, the lock
            // indices are then applied to those masses, and the solver is initialised last, once
            // the configuration is complete.
            FindAndSetHeadAndTailPart();

            await ConfigureManipulatorAsync();

            LoadLockConstraints();

            ConfigureControlPointsVisibility();

            _flexiblePartManipulatorSolver.Initialize(this);
        }

        private void OnDestroy()
        {
            _flexiblePartManipulatorSolver.Dispose();
        }

        private void LoadLockConstraints()
        {
            if (FlexiblePart?.Model is null)
            {
                return;
            }

            _massToLockConstraint.Clear();

            // Stored indices at or beyond the current mass count are ignored.
            foreach (var i in FlexiblePart.Model.LockedControlPointIndexSet)
            {
                if (i < Masses.Count)
                {
                    var mass = Masses[i];
                    var lockConstraint = new LockConstraint(i);
                    _massToLockConstraint.Add(mass, lockConstraint);
                    Constraints.Add(lockConstraint);

                    lockConstraint.Active = true;
                    mass.IsLocked = true;
                }
            }
        }

        protected abstract void FindAndSetHeadAndTailPart();

        protected abstract UniTask ConfigureManipulatorAsync();

        protected virtual void ConfigureControlPointsVisibility()
        {
            // Override this option if you want to set the visibility for control points
        }
        public void SetMassLocked(int massIndex, bool isLocked)
        {
            if (isLocked)
            {
                Lock(massIndex);
            }
            else
            {
                UnLock(massIndex);
            }
        }

        private void Lock(int massIndex)
        {
            var mass = Masses[massIndex];
            // Reusing the mass's existing lock constraint means that locking it again never adds a
            // second copy to Constraints.
            if (!_massToLockConstraint.TryGetValue(mass, out var lockConstraint))
            {
                lockConstraint = new LockConstraint(massIndex);
                _massToLockConstraint.Add(mass, lockConstraint);
                Constraints.Add(lockConstraint);
            }

            lockConstraint.Active = true;
            mass.IsLocked = true;

            SaveLockConstraints();
        }

        private void UnLock(int massIndex)
        {
            var mass = Masses[massIndex];
            // The constraint stays in both the dictionary and Constraints and is only made
            // inactive, so a later Lock reactivates it.
            if (_massToLockConstraint.TryGetValue(mass, out var lockConstraint))
            {
                lockConstraint.Active = false;
            }

            mass.IsLocked = false;

            SaveLockConstraints();
        }

        private void SaveLockConstraints()
        {
            if (FlexiblePart?.Model is null)
            {
                return;
            }

            // The set is rebuilt from scratch, and only masses still flagged IsLocked are written
            // back, each by its index in Masses.
            FlexiblePart.Model.LockedControlPointIndexSet.Clear();

            foreach (var mass in _massToLockConstraint.Keys)
            {
                if (mass.IsLocked)
                {
                    FlexiblePart.Model.LockedControlPointIndexSet.Add(Masses.IndexOf(mass));
                }
            }
        }

        // Physics
        protected void LateUpdate()
        {
            if (!IsReady)
                return;

            // The lower bound keeps the division in RopeUpdate finite and the number of steps
            // bounded.
            if (_timeStep < 0.001f)
                _timeStep = 0.001f;
            RopeUpdate(_timeStep);
            // The mesher reads MassesPos, so it must be refreshed after the solver runs and before
            // BuildMesh.
            UpdateMassesPosition();

            // Building mesh
            _flexiblePartManipulatorMesher.BuildMesh();
        }

        private void RopeUpdate(float timeStep)
        {
            // Simulated time per frame is deltaTime * _fudge * _timeScale, which is 20 times real
            // time with the defaults.
            var warpedTime = Time.deltaTime * _fudge;
            warpedTime *= _timeScale;

            var nativeMasses = new NativeArray<NativeFlexibleMass>(_masses.Count, Allocator.TempJob);
            for (var i = 0; i < _masses.Count; i++)
            {
                nativeMasses[i] = _masses[i].MapToNative();
            }

            try
            {
                // With the defaults at 60 fps: 0.0167 * 20 = 0.333, divided by 0.01 gives 33.3,
                // rounded up to 34 steps.
                var integrationCount = Mathf.CeilToInt(warpedTime / timeStep);
                for (var i = 0; i < integrationCount; i++)
                {
                    // Mass data is synced on every fourth step and on the last one, which with 34
                    // steps means steps 0, 4, ..., 32 and 33.
                    var isSyncMassData = (i % 4 == 0) || i == integrationCount - 1;
                    _flexiblePartManipulatorSolver.DoIntegration(this, timeStep, ref nativeMasses, isSyncMassData);
                }

                // Results are copied back only after all steps have run, and the finally block
                // releases the TempJob allocation even if the solver throws.
                for (var i = 0; i < _masses.Count; i++)
                {
                    var mass = _masses[i];
                    var nativeMass = nativeMasses[i];
                    mass.UpdateFromNative(in nativeMass);
                }
            }
            finally
            {
                nativeMasses.Dispose();
            }
        }

        public virtual bool TryGetConnectivity(Mass mass, out IConnectivity conn)
        {
            conn = null;
            return false;
        }

        protected abstract void UpdateMassesPosition();

        public void OnDrawGizmos()
        {
            Display();
        }

        protected void Display()
        {
            if (_masses == null || _masses.Count == 0 || MassesPos is null || MassesPos.Length == 0)
                return;

            if (!DisplayDebug)
                return;

            // Draw hose spline
            DrawSpline(_drawSteps, 0f);

            // Draw collision sphere
            var sphere = Color.green;
            sphere.a = 0.5f;
            Gizmos.color = sphere;
            for (var i = 0; i < _masses.Count; i++)
            {
                Gizmos.color = sphere;
                // Each local mass position is moved into world space with this object's transform
                // before its sphere is drawn.
                Gizmos.DrawSphere(transform.position + transform.rotation * _masses[i].Pos, Radius);
            }
        }

        public Vector3 Interp(float t)
        {
            return Interp(MassesPos, t);
        }

        public static Vector3 Interp(Vector3[] positions, float t)
        {
            // The positions carry one padded point at each end, so a spline over n masses has n -
            // 1 segments; clamping the segment index lets t = 1 fall on the last segment with
            // localT = 1.
            var segmentCount = positions.Length - 3;
            var segment = Mathf.Min(Mathf.FloorToInt(t * segmentCount), segmentCount - 1);
            var localT = t * segmentCount - segment;
            // With 5 positions, t = 0.75 gives segment floor(1.5) = 1 and localT 0.5, and uses
            // points 1 to 4.
            var p0 = positions[segment];
            var p1 = positions[segment + 1];
            var p2 = positions[segment + 2];
            var p3 = positions[segment + 3];
            // This is the uniform Catmull-Rom form: localT = 0 returns p1 and localT = 1 returns
            // p2, so the curve passes through every mass.
            return 0.5f * ((-p0 + 3f * p1 - 3f * p2 + p3) * (localT * localT * localT) +
                           (2.0f * p0 - 5.0f * p1 + 4f * p2 - p3) * (localT * localT) + (-p0 + p2) * localT + 2f * p1);
        }

        public int GetCurrentPoint(float t)
        {
            // Uses the same segment selection as Interp.
            var segmentCount = MassesPos.Length - 3;
            return Mathf.Min(Mathf.FloorToInt(t * segmentCount), segmentCount - 1);
        }


        public Vector3 Velocity(float t)
        {
            var segmentCount = MassesPos.Length - 3;
            var segment = Mathf.Min(Mathf.FloorToInt(t * segmentCount), segmentCount - 1);
            var localT = t * segmentCount - segment;
            var p0 = MassesPos[segment];
            var p1 = MassesPos[segment + 1];
            var p2 = MassesPos[segment + 2];
            var p3 = MassesPos[segment + 3];
            // This is the derivative of Interp's polynomial with respect to localT, not t, so it
            // is not scaled by segmentCount.
            return 1.5f * (-p0 + 3f * p1 - 3f * p2 + p3) * (localT * localT) +
                   (2f * p0 - 5f * p1 + 4f * p2 - p3) * localT + 0.5f * p2 - 0.5f * p0;
        }

        private void DrawSpline(int steps, float t)
        {
            if (_masses == null || _masses.Count == 0 || MassesPos is null || MassesPos.Length == 0)
                return;

            var current = Interp(0.0f);
            for (var i = 1; i <= steps; i++)
            {
                // The alternating colours make each step of the spline visible.
                Gizmos.color = ((i & 1) == 1) ? Color.white : Color.black;
                var stepT = i / (float)steps;
                var point = Interp(stepT);
                Gizmos.DrawLine(transform.position + transform.rotation * point,
                    transform.position + transform.rotation * current);
                current = point;
            }

            Gizmos.color = Color.blue;
            var curvePoint = Interp(t);
            Gizmos.DrawLine(curvePoint, curvePoint + Velocity(t));
        }


        public Matrix4x4 GetDeformMat(float percent)
        {
            var deforMat = Matrix4x4.identity;
            var t = percent;
            var curvePoint = Interp(t);
            // curvePoint + Velocity(t) - curvePoint reduces to the tangent, so the frame looks along
            // the curve.
            var q = Quaternion.LookRotation(curvePoint + Velocity(t) - curvePoint, RopeUp);
            deforMat.SetTRS(curvePoint, q, Vector3.one);
            return deforMat;
        }

        /// <summary>
        /// Builds an orthonormal frame around the tangent T from the previous binormal B and writes
        /// N and B back, so that repeated calls carry the frame along the curve; if T is parallel
        /// to B the cross products are zero.
        /// </summary>
        public Matrix4x4 CalcFrame(Vector3 T, ref Vector3 N, ref Vector3 B)
        {
            var newFrame = Matrix4x4.identity;
            N = Vector3.Cross(B, T).normalized;
            B = Vector3.Cross(T, N).normalized;
            // Columns 0, 1 and 2 hold N, B and T as the x, y and z axes.
            newFrame.SetColumn(2, T);
            newFrame.SetColumn(0, N);
            newFrame.SetColumn(1, B);
            return newFrame;
        }

        protected async UniTask LoadPhysicsForInnerStructureAsync()
        {
            // LateUpdate stays paused until every sub-part of the model has both its connectivity
            // and its collider physics loaded, checking once per frame; if any part never loads,
            // it stays paused.
            IsReady = false;
            var model = FlexiblePart.Model;

            foreach (var lDrawStep in model.Steps)
            {
                foreach (var drawablePrimitive in lDrawStep.SubPrimitives)
                {
                    if (drawablePrimitive is not LDrawPart ldrawPart)
                    {
                        continue;
                    }

                    while (!ConnectivityDatabaseService.Instance.IsPhysicsForModelLoaded(ldrawPart.PartName))
                    {
                        await UniTask.Yield();
                    }

                    while (!ColliderDatabaseService.Instance.IsPhysicsForModelLoaded(ldrawPart.PartName))
                    {
                        await UniTask.Yield();
                    }
                }
            }

            FlexiblePart.Model.notifyModified();

            IsReady = true;
        }

        public virtual void SetMassesTransform(Quaternion rotationForHead, Quaternion rotationForTail,
            Vector3[] massPositions)
        {
            // The input must match the mass count exactly; otherwise nothing changes.
            if (_masses is null || _masses.Count != massPositions.Length)
            {
                return;
            }

            for (var i = 0; i < massPositions.Length; i++)
            {
                _masses[i].Pos = massPositions[i];
                _masses[i].TargetPos = massPositions[i];
                // Pos and TargetPos both take the new value, and the target is switched off.
                _masses[i].IsActiveTargetPos = false;
            }

            // Each tip part's origin is its end mass minus the offset rotated by the given
            // rotation, which matches how HeadPosition and TailPosition are computed.
            HeadPart.TransformMatrix = Matrix4x4.TRS(HeadMass.Pos - rotationForHead * _headPositionOffset,
                rotationForHead, Vector3.one);
            TailPart.TransformMatrix = Matrix4x4.TRS(TailMass.Pos - rotationForTail * _tailPositionOffset,
                rotationForTail, Vector3.one);
        }

        public List<Transform> LinkTransformList { get; } = new();

        public bool DoCollide { get; protected set; } = true;
        public bool SelfCollide { get; protected set; } = true;
        public float AirDrag { get; protected set; } = 0.08f;

        public float LinkLength { get; protected set; } = 10f;

        public float Radius { get; protected set; } = 0.1f;

        public Vector3 RopeUp { get; protected set; } = Vector3.up;

        public List<Spring> Springs { get; } = new List<Spring>();
        public List<TorqueSpring> TorqueSprings { get; } = new List<TorqueSpring>();
        public List<TorqueSpringForEndMass> TorqueSpringsForEndMasses { get; } = new List<TorqueSpringForEndMass>();

        public List<IConstraint> Constraints { get; } = new List<IConstraint>();

        public int Iterations { get; protected set; } = 4;
        public float Bounce { get; set; } = 1f;

        public void AddConstraint(IConstraint constraint)
        {
            // Null and duplicate constraints are ignored, and a newly added constraint is always
            // activated.
            if (constraint is null || Constraints.Contains(constraint))
            {
                return;
            }

            Constraints.Add(constraint);
            constraint.Active = true;
        }

        public void RemoveConstraint(IConstraint constraint)
        {
            if (constraint is null || !Constraints.Contains(constraint))
            {
                return;
            }

            // Removing a constraint also clears its Active flag.
            Constraints.Remove(constraint);
            constraint.Active = false;
        }
    }
}
