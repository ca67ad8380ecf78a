/*
 * Burst job that appends one child mesh's triangles to shared target vertex and index lists. Each
 * vertex is transformed into target space, and its normal goes through a separate matrix before
 * being renormalized and optionally flipped. A vertex takes the per-vertex color or the job's
 * fallback color, plus its UV or the (-1,-1) marker. Indices are then rebased by the target's
 * earlier vertex count, with optional winding reversal per triangle. Source data comes through raw
 * pointers that the caller must keep valid while the job runs.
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
    public struct CopyTriangleVerticesToListJob : IJob
    {
        public NativeList<VertexData> TargetVertexList;
        public NativeList<int> TargetIndexList;

        [NativeDisableUnsafePtrRestriction]
        public unsafe Vector3* ChildVertexList;

        [NativeDisableUnsafePtrRestriction]
        public unsafe Vector3* ChildNormalList;

        [NativeDisableUnsafePtrRestriction]
        public unsafe Vector2* ChildUVList;

        [NativeDisableUnsafePtrRestriction]
        public unsafe int* ChildColorCodes;

        [NativeDisableUnsafePtrRestriction]
        public unsafe int* ChildTriangleIndexList;

        public int VertexCount;
        public int IndexCount;
        public int ColorCode;
        public float4x4 TransformMatrix;
        public float4x4 NormalTransformMatrix;
        public bool InvertWinding;
        public bool InvertNormals;

        public unsafe void Execute()
        {
            // Taken before adding, so child index 0 maps to the first vertex appended here; with
            // 40 existing vertices, child index 5 becomes 45.
            var vertexListStartIndex = TargetVertexList.Length;

            for (var i = 0; i < VertexCount; i++)
            {
                var v = ChildVertexList[i];
                var n = ChildNormalList[i];

                var transformedVertex = math.mul(TransformMatrix, new float4(v, 1));
                // w = 0 so translation is ignored for a direction.
                var transformedNormal = math.mul(NormalTransformMatrix, new float4(n, 0));

                // Renormalized because scaling in the matrix changes the length; normalizesafe
                // gives zero rather than NaN for a zero-length result.
                transformedNormal = new float4(math.normalizesafe(transformedNormal.xyz), 0);

                if (InvertNormals)
                {
                    transformedNormal.xyz = -transformedNormal.xyz;
                }

                // A null pointer selects the fallback for that field, so the color and UV lists
                // are optional while the vertex and normal lists are not.
                var color = ChildColorCodes != null ? ChildColorCodes[i] : ColorCode;
                var uv = ChildUVList != null ? ChildUVList[i] : new Vector2(-1, -1); // -1 means that this asset doesn't support material override.

                TargetVertexList.Add(
                    new VertexData(
                        transformedVertex,
                        color,
                        uv
                    )
                    {
                        Normal = transformedNormal
                    }
                );
            }

            // IndexCount must be a multiple of three, since each pass reads i, i+1 and i+2.
            for (var i = 0; i < IndexCount; i += 3)
            {
                var index0 = vertexListStartIndex + ChildTriangleIndexList[i + 0];
                var index1 = vertexListStartIndex + ChildTriangleIndexList[i + 1];
                var index2 = vertexListStartIndex + ChildTriangleIndexList[i + 2];

                // Swapping the first and last index reverses the triangle's order, so (0,1,2)
                // becomes (2,1,0) and the triangle faces the other way.
                if (InvertWinding)
                {
                    var temp = index0;
                    index0 = index2;
                    index2 = temp;
                }

                TargetIndexList.Add(index0);
                TargetIndexList.Add(index1);
                TargetIndexList.Add(index2);
            }
        }
    }
}
