/*
 * Locks one mass of a flexible part to a line. While active, Apply keeps only the parts of the
 * mass's velocity and force that lie along the direction vector, and moves its position onto the
 * line through the initial position.
 */
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class AxisConstraint : IConstraint
    {
        public bool Active { get; set; }

        public int TargetMassIndex { get; private set; }

        Vector3 _directionVector;
        Vector3 _initialPosition;

        public AxisConstraint(int targetMassIndexIndex, Vector3 initialPosition, Vector3 directionVector)
        {
            Active = true;
            TargetMassIndex = targetMassIndexIndex;
            _directionVector = directionVector;
            _initialPosition = initialPosition;
        }

        public void Apply(IFlexiblePartManipulator manipulator, Unity.Collections.NativeArray<Studio.DataModel.Physics.NativeFlexibleMass> buffer)
        {
            if (!Active)
            {
                return;
            }
            Studio.DataModel.Physics.NativeFlexibleMass mass = buffer[TargetMassIndex];
            mass.Vel = Vector3.Project(mass.Vel, _directionVector);
            mass.Force = Vector3.Project(mass.Force, _directionVector);
            // Example: with initial position (0,5,0), direction (1,0,0) and position (3,7,2), the
            // result is (3,5,0).
            mass.Pos = _initialPosition + Vector3.Project((Vector3)mass.Pos - _initialPosition, _directionVector);
            // The element read from the NativeArray is a copy, so the change takes effect only
            // once it is written back.
            buffer[TargetMassIndex] = mass;
        }
    }
}
