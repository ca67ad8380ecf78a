/*
 * Burst job that applies bending springs at the head or tail of a flexible chain. Each spring's
 * direction is rotated by the head or tail manipulator rotation and compared with the segment from
 * the end mass to its neighbour. The neighbour gets a force perpendicular to that segment, turning
 * it toward the direction, scaled by the angle over 180 and by the spring's K. The end mass itself
 * is never changed here, and the chain needs at least two masses.
 */
using System;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using Studio.DataModel.Physics;

namespace Studio.Application.Jobs.Physics
{
    [BurstCompile]
    public struct HandleFlexiblePartTorqueSpringsForEndMassJob : IJob
    {
        public NativeArray<NativeFlexibleMass> Masses;
        public NativeArray<NativeTorqueSpringForEndMass> Springs;
        public quaternion ManipulatorHeadRotation;
        public quaternion ManipulatorTailRotation;

        public void Execute()
        {
            for (var i = 0; i < Springs.Length; ++i)
            {
                var spring = Springs[i];
                CalculateTorqueSpringForce(spring);
            }
        }

        private void CalculateTorqueSpringForce(in NativeTorqueSpringForEndMass spring)
        {
            var endMass = spring.IsHead ? Masses[0] : Masses[Masses.Length - 1];
            var innerMass = spring.IsHead ? Masses[1] : Masses[Masses.Length - 2];
            
            var manipulatorRotation = spring.IsHead ? ManipulatorHeadRotation : ManipulatorTailRotation;

            var p1 = endMass.Pos.xyz;
            var p2 = innerMass.Pos.xyz;

            // Coincident masses give no segment direction, so the spring is skipped.
            if (p1.Equals(p2))
                return;

            var armVector = p2 - p1;
            var directionVectorOfSpring = math.mul(manipulatorRotation, spring.DirectionVector);

            var torqueDirectionVector = GetTorqueDirectionVector(armVector, directionVectorOfSpring, out var angleDiff);

            // The angle is in degrees within 0 to 180, so 90 degrees with K 4 gives a force of
            // magnitude 2.
            var angleRatio = angleDiff / 180;
            angleRatio = GetMagnitude(angleRatio, spring);

            innerMass.Force += torqueDirectionVector * angleRatio;

            if (spring.IsHead)
                Masses[1] = innerMass;
            else
                Masses[Masses.Length - 2] = innerMass;
        }
        
        private float GetMagnitude(float originalMagnitude, in NativeTorqueSpringForEndMass spring)
        {
            return originalMagnitude * spring.K;
        }

        private float3 GetTorqueDirectionVector(float3 fromVector, float3 toVector, out float angleOutput)
        {
            var fromVectorNormalized = Vector3.Normalize(fromVector); 
            var toVectorNormalized = Vector3.Normalize(toVector);
            var quaternion = Quaternion.FromToRotation(fromVectorNormalized, toVectorNormalized);

            quaternion.ToAngleAxis(out var angle, out var axis);
            // Folds an angle over 180 into the equal smaller rotation about the reversed axis: 270
            // degrees about +Y becomes 90 about -Y.
            if (angle > 180)
            {
                angle = 360 - angle;
                axis *= -1;
            }

            angleOutput = angle;
            // The rotation axis crossed with the start direction gives the direction the start
            // vector moves as it rotates toward the target, so the force pushes the neighbour
            // toward alignment.
            return Vector3.Normalize(math.cross(axis, fromVectorNormalized));
        }
    }
}
