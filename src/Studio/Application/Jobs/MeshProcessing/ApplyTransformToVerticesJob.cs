using Studio.DataModel.Mesh;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace Studio.Application.Jobs.MeshProcessing
{
    /// <summary>
    /// Transforms every vertex in place; normals use a separate matrix because non-uniform scale
    /// would skew them under the position matrix.
    /// </summary>
    [BurstCompile]
    public struct ApplyTransformToVerticesJob : IJobParallelFor
    {
        public NativeArray<VertexData> Vertices;
        public float4x4 Transform;
        public float4x4 NormalTransform;
        public bool InvertNormals;

        public void Execute(int index)
        {
            var vertex = Vertices[index];
            vertex.Position = math.mul(Transform, vertex.Position);
            // normalizesafe returns zero instead of NaN for degenerate normals. Only xyz is
            // normalized: a translated matrix's inverse transpose gives the normal a non-zero w.
            vertex.Normal = new float4(math.normalizesafe(math.mul(NormalTransform, vertex.Normal).xyz), 0);
            if (InvertNormals)
            {
                vertex.Normal = -vertex.Normal;
            }
            Vertices[index] = vertex;
        }
    }
}
