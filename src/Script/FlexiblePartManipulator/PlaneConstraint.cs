/*
 * Constraint that, while Active, keeps one mass on the plane through its initial position whose
 * normal is _upVector.
 */
using Studio.DataModel.Physics;
using Unity.Collections;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class PlaneConstraint: IConstraint
    {
        public bool Active { get; set; }
        public int TargetMassIndex { get; private set; }
        private Vector3 _upVector;
        private Vector3 _initialPosition;

        public PlaneConstraint(int targetMassIndex, Vector3 initialPosition, Vector3 upVector)
        {
            Active = true;
            TargetMassIndex = targetMassIndex;
            _upVector = upVector;
            _initialPosition = initialPosition;
        }

        public void Apply(IFlexiblePartManipulator manipulator, NativeArray<NativeFlexibleMass> buffer)
        {
            if(!Active) return;
            var mass = buffer[TargetMassIndex];
            // project onto a plane with other center position
            mass.Vel = Vector3.ProjectOnPlane(mass.Vel, _upVector);
            mass.Force = Vector3.ProjectOnPlane(mass.Force, _upVector);
            // keep the mass point on the plane
            mass.Pos = _initialPosition + Vector3.ProjectOnPlane((Vector3)mass.Pos - _initialPosition, _upVector);
            buffer[TargetMassIndex] = mass;
        }
    }
}
