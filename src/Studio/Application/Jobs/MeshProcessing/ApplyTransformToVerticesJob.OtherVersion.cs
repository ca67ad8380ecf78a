/*
 * Burst-compiled parallel job that transforms every vertex in place, applying Transform to
 * positions and the separate NormalTransform to normals. Each index reads and writes only its own
 * element.
 */
using Script.LDrawFiles;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace Studio.Application.Jobs.MeshProcessing
{
    [BurstCompile]
    public struct ApplyTransformToVerticesJob : IJobParallelFor
    {
        public NativeArray<VertexData> Vertices;
        public float4x4 Transform;
        public float4x4 NormalTransform;
        
        public void Execute(int index)
        {
            var vertexData = Vertices[index];
            vertexData.Position = math.mul(Transform, vertexData.Position);
            vertexData.Normal = math.mul(NormalTransform, vertexData.Normal);
            Vertices[index] = vertexData;
        }
    }
}
