/*
 * Burst job that reverses every triangle's winding in place by swapping the first and third index
 * of each triple: (4,5,6) becomes (6,5,4). The length must be a multiple of three.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;

namespace Studio.Application.Jobs.MeshProcessing
{
    [BurstCompile]
    public struct InvertTriangleDirectionsJob : IJob
    {
        public NativeArray<int> Indices;

        public void Execute()
        {
            for (var i = 0; i < Indices.Length; i += 3)
            {
                var temp = Indices[i];
                Indices[i] = Indices[i + 2];
                Indices[i + 2] = temp;
            }
        }
    }
}
