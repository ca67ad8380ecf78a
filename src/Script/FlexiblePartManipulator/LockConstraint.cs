/*
 * Constraint that, while Active, zeroes the velocity and force of one mass in the native
 * simulation buffer and leaves its position as it is.
 */
using Studio.DataModel.Physics;
using Unity.Collections;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    /// <summary>
    /// This constraint doesn't require any transform. Just saying you can't move
    /// </summary>
    public class LockConstraint: IConstraint
    {
        private readonly int _targetMassIndex;
        public bool Active { get; set; }

        public LockConstraint(int targetMassIndex)
        {
            _targetMassIndex = targetMassIndex;
            Active = true;
        }

        public void Apply(IFlexiblePartManipulator manipulator, NativeArray<NativeFlexibleMass> buffer)
        {
            if(!Active) return;
            // NativeArray returns a struct copy, so the changes only take effect once written back
            // below.
            var mass = buffer[_targetMassIndex];
            mass.Vel = Vector3.zero;
            mass.Force = Vector3.zero;
            buffer[_targetMassIndex] = mass;
        }
    }
}
