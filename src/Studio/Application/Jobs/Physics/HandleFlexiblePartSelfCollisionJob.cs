/*
 * Parallel Burst job that pushes interior masses of a flexible chain apart when they come within
 * two collision radii of a mass that is not a neighbour. Positions are read from InputMasses and
 * each index writes only its own entry to OutputMasses, so every mass sees the same pre-step state
 * in any scheduling order. The end masses and locked masses are copied through unchanged.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using Studio.DataModel.Physics;

namespace Studio.Application.Jobs.Physics
{
    [BurstCompile]
    public struct HandleFlexiblePartSelfCollisionJob : IJobParallelFor
    {
        [ReadOnly]
        public NativeArray<NativeFlexibleMass> InputMasses;
        [WriteOnly]
        public NativeArray<NativeFlexibleMass> OutputMasses;
        public float SelfCollisionRadius;

        public void Execute(int index)
        {
            var mass = InputMasses[index];
            // Do nothing if this mass is locked or at endpoints.
            if (mass.IsLocked || index == 0 || index == InputMasses.Length - 1)
            {
                OutputMasses[index] = mass;
                return;
            }
                
            var pos = mass.Pos;

            // Handle self-collisions.
            var maxDist = SelfCollisionRadius * 2;
            // Each mass checks every other mass, so a step costs n squared comparisons.
            for (var i = 0; i < InputMasses.Length; ++i)
            {
                // Don't check adjacent elements.
                if (i >= index - 1 && i <= index + 1)
                    continue;

                var dir = InputMasses[i].Pos - pos;
                var distSq = math.lengthsq(dir);

                if (distSq == 0 || distSq > maxDist * maxDist)
                    continue;
                
                // A free neighbour takes half the correction, so this mass moves half; against a
                // locked or end mass, this mass takes the whole push.
                var massAInfl = InputMasses[i].IsLocked || i == 0 || i == InputMasses.Length - 1 ? 0 : 0.5f;
                var massBInfl = 1 - massAInfl;

                var dist = math.sqrt(distSq);
                var unit = -dir / dist;

                // With radius 1 (maxDist 2) and a neighbour 1.5 away, the overlap is 0.5, so this
                // mass moves 0.25 against a free mass or 0.5 against a fixed one.
                var diff = maxDist - dist;

                var dispB = unit * (diff * massBInfl);

                // pos accumulates, so later checks in this loop use the position already pushed.
                pos += dispB;

                mass.Pos = pos;

                // unit points away from the other mass, so only the velocity part heading into it
                // is removed; separating and sideways motion is kept.
                if (math.dot(mass.Vel, unit) < 0)
                    mass.Vel -= math.project(mass.Vel, unit);
            }

            OutputMasses[index] = mass;
        }
    }
}
