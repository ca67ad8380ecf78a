using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using Studio.DataModel.Physics;

namespace Studio.Application.Jobs.Physics
{
    /// <summary>
    /// Resists bending at the middle mass of each triple, in sequence because triples share masses.
    /// </summary>
    [BurstCompile]
    public struct HandleFlexiblePartTorqueSpringsJob : IJob
    {
        public NativeArray<NativeFlexibleMass> Masses;
        public NativeArray<NativeTorqueSpring> Springs;

        public void Execute()
        {
            for (var i = 0; i < Springs.Length; ++i)
            {
                var spring = Springs[i];
                CalculateTorqueSpringForce(spring);
            }
        }

        private void CalculateTorqueSpringForce(in NativeTorqueSpring spring)
        {
            var mass1 = Masses[spring.P1Index];
            var mass2 = Masses[spring.P2Index]; // middle
            var mass3 = Masses[spring.P3Index];

            var p1 = mass1.Pos.xyz;
            var p2 = mass2.Pos.xyz;
            var p3 = mass3.Pos.xyz;

            // Any coincident pair would make a normalized direction undefined.
            if (p1.Equals(p2) || p2.Equals(p3) || p1.Equals(p3))
                return;

            var fromVector = p3 - p2;
            var toVector = p3 - p1;

            // When R12 == R23, R12 * sin(((PI - t13) / 2) ) == R23 * sin(((PI - t13) / 2) ) 
            // So, we can handle this rotation without consideration about left rotation or right rotation.
            // Using cross should yield the correct rotational torque directions for both sides. 

            var torqueDirectionVectorCenterRotation = GetTorqueDirectionVector(fromVector, toVector, out var angleDiff1);

            // The angle is scaled to 0 to 1 over 180 degrees, then multiplied by K.
            var angleRatio1 = angleDiff1 / 180;
            angleRatio1 = GetMagnitude(angleRatio1, spring);

            fromVector = p1 - p2;
            toVector = p1 - p3;

            // When R12 == R23, R12 * sin(((PI - t13) / 2) ) == R23 * sin(((PI - t13) / 2) ) 
            // So, we can handle this rotation without consideration about left rotation or right rotation.
            // Using cross should yield the correct rotational torque directions for both sides.
            var torqueDirectionVectorLeftRotation = GetTorqueDirectionVector(fromVector, toVector, out var angleDiff2);
            var angleRatio2 = angleDiff2 / 180;
            angleRatio2 = GetMagnitude(angleRatio2, spring);

            // End masses receive no bending force, keeping them where they are held.
            if (spring.P3Index != Masses.Length - 1)
            {
                mass3.Force += torqueDirectionVectorCenterRotation * angleRatio1;
            }

            if (spring.P1Index != 0)
            {
                mass1.Force += torqueDirectionVectorLeftRotation * angleRatio2;
            }

            // The middle mass takes the opposite of both forces, so the triple's net force is zero
            // when no end is skipped.
            mass2.Force -= (torqueDirectionVectorLeftRotation * angleRatio2) + (torqueDirectionVectorCenterRotation * angleRatio1);

            // All three masses are written back, including any that were left unchanged.
            Masses[spring.P1Index] = mass1;
            Masses[spring.P2Index] = mass2;
            Masses[spring.P3Index] = mass3;
        }

        private float GetMagnitude(float originalMagnitude, in NativeTorqueSpring spring)
        {
            return originalMagnitude * spring.K;
        }

        private float3 GetTorqueDirectionVector(float3 fromVector, float3 toVector, out float angleOutput)
        {
            var fromVectorNormalized = Vector3.Normalize(fromVector); 
            var toVectorNormalized = Vector3.Normalize(toVector);
            var quaternion = Quaternion.FromToRotation(fromVectorNormalized, toVectorNormalized);

            quaternion.ToAngleAxis(out var angle, out var axis);
            if (angle > 180)
            {
                angle = 360 - angle;
                axis *= -1;
            }

            angleOutput = angle;
            return Vector3.Normalize(math.cross(axis, fromVectorNormalized));
        }
    }
}
