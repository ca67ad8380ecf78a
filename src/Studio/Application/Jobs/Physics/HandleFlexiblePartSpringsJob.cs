/*
 * Burst job that adds Hooke's-law spring forces to a chain's masses. Each spring pushes or pulls
 * its two endpoint masses along the line between them, in proportion to how far its length differs
 * from its rest length. Springs run in array order, and Force is only added to, never reset here.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using Studio.DataModel.Physics;

namespace Studio.Application.Jobs.Physics
{
    [BurstCompile]
    public struct HandleFlexiblePartSpringsJob : IJob
    {
        public NativeArray<NativeFlexibleMass> Masses;
        public NativeArray<NativeSpring> Springs;

        public void Execute()
        {
            for (var i = 0; i < Springs.Length; ++i)
            {
                var spring = Springs[i];
                CalculateSpringForce(spring);
            }
        }

        private void CalculateSpringForce(in NativeSpring spring)
        {
            var mass1 = Masses[spring.P1Index];
            var mass2 = Masses[spring.P2Index];

            var p1 = mass1.Pos.xyz;
            var p2 = mass2.Pos.xyz;

            var dir = p1 - p2;
            // Coincident masses give no direction, so the spring is skipped.
            if (dir.Equals(float3.zero))
            {
                return;
            }

            var length = math.length(dir);
            dir = Vector3.Normalize(dir);

            var extension = length - spring.RestLen;

            // With K 10, rest length 1 and length 1.5, mass1 gets a force of 5 toward mass2 and
            // mass2 gets the opposite.
            var forceVal = -spring.K * extension * dir;
            mass1.Force = mass1.Force + forceVal;
            mass2.Force = mass2.Force - forceVal;

            // Written back at once, so a later spring that shares a mass reads the updated force.
            Masses[spring.P1Index] = mass1;
            Masses[spring.P2Index] = mass2;
        }
    }
}
