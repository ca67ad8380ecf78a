/*
 * Burst job that appends one child's vertices to shared target lists. Each position is transformed
 * by a matrix and tagged with a single color code. The child's indices are then appended, offset
 * by the target's earlier length so they point at the new vertices. Input is read from raw
 * pointers, so the caller must keep that memory valid, and sized for VertexCount and IndexCount,
 * until the job completes.
 */
using Studio.DataModel.Mesh;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

namespace Studio.Application.Jobs.MeshProcessing
{
    [BurstCompile]
    public struct CopyEdgeVerticesToListJob : IJob
    {
        public NativeList<VertexData> TargetVertexList;
        public NativeList<int> TargetIndexList;

        [NativeDisableUnsafePtrRestriction]
        public unsafe Vector3* ChildVertexList;

        [NativeDisableUnsafePtrRestriction]
        public unsafe int* ChildEdgeIndexList;

        public int VertexCount;
        public int IndexCount;
        public int ColorCode;
        public float4x4 TransformMatrix;

        public unsafe void Execute()
        {
            // Taken before anything is added, so child index 0 maps to the first appended vertex;
            // with 100 existing vertices, child index 3 becomes 103.
            var vertexListStartIndex = TargetVertexList.Length;

            for (var i = 0; i < VertexCount; i++)
            {
                var v = ChildVertexList[i];
                // w = 1 so the matrix's translation applies to the point.
                var transformedVertex = math.mul(TransformMatrix, new float4(v, 1));
                // The third argument is passed as default and no normal is set, unlike the
                // triangle job.
                TargetVertexList.Add(
                    new VertexData(
                        transformedVertex,
                        ColorCode,
                        default
                    )
                );
            }

            // Indices are copied as a flat run, with no triangle grouping and no winding swap.
            for (var i = 0; i < IndexCount; i++)
            {
                var triangleIndex = ChildEdgeIndexList[i];
                TargetIndexList.Add(vertexListStartIndex + triangleIndex);
            }
        }
    }
}
