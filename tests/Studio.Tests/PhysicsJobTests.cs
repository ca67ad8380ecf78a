/*
 * Runs two physics jobs the way their callers do, scheduling each one and completing it at once,
 * and checks what lands in the output containers. Every native container is allocated with
 * Allocator.TempJob and disposed by the test after its asserts.
 */
using Studio.Application.Jobs.Physics;
using Studio.DataModel.Physics;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using Xunit;

namespace Studio.Tests
{
    // The physics jobs of 010_StudioApplication, scheduled and completed as their callers do.
    public class PhysicsJobTests
    {
        [Fact]
        public void SelfCollisionPushesMassesApartFromTheInputPositionsAndKeepsTheEnds()
        {
            // Masses 1 and 3 lie 0.5 apart, inside the radius of 1, while the masses at 10 and 20
            // lie far from all others.
            var xs = new[] { 0f, 1f, 10f, 1.5f, 20f };
            var input = new NativeArray<NativeFlexibleMass>(xs.Length, Allocator.TempJob);
            for (var i = 0; i < xs.Length; i++)
            {
                input[i] = new NativeFlexibleMass { Pos = new float3(xs[i], 0, 0) };
            }
            // The struct is copied out, changed and written back, since a NativeArray element
            // can't be changed in place.
            var moving = input[1];
            moving.Vel = new float3(1, 0, 0);
            input[1] = moving;
            var output = new NativeArray<NativeFlexibleMass>(xs.Length, Allocator.TempJob);

            // Scheduled over all five masses with a batch size of 8, so one batch covers them;
            // Complete blocks until the job has run.
            new HandleFlexiblePartSelfCollisionJob
            {
                InputMasses = input,
                OutputMasses = output,
                SelfCollisionRadius = 1
            }.Schedule(xs.Length, 8, new JobHandle()).Complete();

            // Mass 1 and mass 3 share the push; mass 3 also takes the whole push from end mass 0,
            // measured from mass 1's input position, not its moved one.
            Assert.Equal(new[] { 0f, 0.25f, 10f, 2.5f, 20f }, new[] { output[0].Pos.x, output[1].Pos.x, output[2].Pos.x, output[3].Pos.x, output[4].Pos.x });
            // The mass that was given a velocity also leaves with zero velocity.
            Assert.Equal(float3.zero, output[1].Vel);
            input.Dispose();
            output.Dispose();
        }

        [Fact]
        public void CopyTestCasesFlattensStreamRangesInOrder()
        {
            var stream = new NativeStream(3, Allocator.TempJob);
            var writer = stream.AsWriter();
            // The middle range is empty, so the copy must skip it and still keep the order of the
            // ranges around it.
            var distances = new[] { new[] { 1f, 2f }, new float[0], new[] { 3f } };
            for (var range = 0; range < distances.Length; range++)
            {
                writer.BeginForEachIndex(range);
                foreach (var distance in distances[range])
                {
                    writer.Write(new NativeConnectivityTestCase { ScreenDistance = distance });
                }
                writer.EndForEachIndex();
            }
            var list = new NativeList<NativeConnectivityTestCase>(Allocator.TempJob);

            new CopyConnectivityTestCasesToListJob
            {
                TestCaseReader = stream.AsReader(),
                TestCaseList = list
            }.Schedule().Complete();

            Assert.Equal(3, list.Length);
            Assert.Equal(new[] { 1f, 2f, 3f }, new[] { list[0].ScreenDistance, list[1].ScreenDistance, list[2].ScreenDistance });
            stream.Dispose();
            list.Dispose();
        }
    }
}
