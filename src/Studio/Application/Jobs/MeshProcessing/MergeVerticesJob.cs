/*
 * Burst job that welds nearby vertices. Positions are bucketed into cubic grid cells of CellSize.
 * Each vertex not yet claimed takes the unclaimed vertices in its own cell that pass the color,
 * normal and UV tests, and their normals are summed into one smoothed normal. Merged vertices are
 * appended to MergedVertices in first-seen order, and Indices is rewritten in place to point at
 * them. Only vertices in the same rounded cell are compared, so close vertices on opposite sides
 * of a cell boundary stay separate.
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
    public struct MergeVerticesJob : IJob
    {
        [ReadOnly]
        public NativeArray<VertexData> OriginalVertices;

        public NativeArray<int> Indices;
        public NativeList<VertexData> MergedVertices;

        public float CellSize;
        public float MergeDotThreshold;
        public bool SkipNormalCheck;
        public bool SkipUVCheck;

        public unsafe void Execute()
        {
            // Maps each rounded cell to the list of original vertex indices inside it.
            var vertexGrid = new UnsafeHashMap<int3, UnsafeList<int>>(OriginalVertices.Length, Allocator.Temp);

            for (var i = 0; i < OriginalVertices.Length; i++)
            {
                var originalPosition = OriginalVertices[i].Position;
                // Rounding position/CellSize picks the nearest cell: with CellSize 0.5, a
                // coordinate of 1.2 gives 2.4, which rounds to cell 2.
                var gridPosition = (int3)math.round(originalPosition.xyz / CellSize);

                if (!vertexGrid.TryGetValue(gridPosition, out var list))
                {
                    list = new UnsafeList<int>(16, Allocator.Temp);
                }

                list.Add(i);
                // UnsafeList is a struct, so the Add above changed only the local copy's length;
                // writing it back keeps the map in step.
                vertexGrid[gridPosition] = list;
            }

            var originalVertexCount = OriginalVertices.Length;
            var oldToNewIndexMap = new UnsafeList<int>(originalVertexCount, Allocator.Temp);
            oldToNewIndexMap.Length = originalVertexCount;
            // Filling every byte with 0xFF makes each int -1, which marks every vertex as not yet
            // assigned.
            UnsafeUtility.MemSet(oldToNewIndexMap.Ptr, 0xFF, oldToNewIndexMap.Length * UnsafeUtility.SizeOf<int>());

            for (var i = 0; i < OriginalVertices.Length; i++)
            {
                var originalVertex = OriginalVertices[i];

                // This vertex was already absorbed by an earlier one.
                if (oldToNewIndexMap[i] >= 0)
                {
                    continue;
                }

                var newIndex = MergedVertices.Length;

                oldToNewIndexMap[i] = newIndex;

                // Starts from the representative's own normal; each matching neighbour adds its
                // own.
                var smoothedNormal = originalVertex.Normal.xyz;
                var gridPosition = (int3)math.round(originalVertex.Position.xyz / CellSize);
                if (!vertexGrid.TryGetValue(gridPosition, out var list))
                {
                    Debug.LogError("Grid position not found in the map. This should never happen.");
                }
                else
                {
                    foreach (var index in list)
                    {
                        if (index == i)
                            continue;

                        // Vertices claimed earlier are skipped, so each vertex joins at most one
                        // merged vertex.
                        if (oldToNewIndexMap[index] >= 0)
                            continue;

                        var vertexB = OriginalVertices[index];
                        // Each candidate is compared with the representative, not with the growing
                        // group, so the merge is not transitive.
                        var mergeable = AreMergeable(originalVertex, vertexB);
                        if (mergeable)
                        {
                            smoothedNormal += OriginalVertices[index].Normal.xyz;
                            oldToNewIndexMap[index] = newIndex;
                        }
                    }
                }
                // The sum of normals is renormalized: (1,0,0)+(0,1,0) gives about (0.707,0.707,0).
                // Opposite normals, possible only with SkipNormalCheck, sum to zero and stay zero.
                smoothedNormal = math.normalizesafe(smoothedNormal);

                originalVertex.Normal = new float4(smoothedNormal, 0);
                // The representative's position, color and UV are kept; only its normal changes.
                MergedVertices.Add(originalVertex);
            }

            for (var i = 0; i < Indices.Length; i++)
            {
                var oldIndex = Indices[i];

                // Every original vertex has an entry by now, because each one either claimed
                // itself or was claimed.
                var newIndex = oldToNewIndexMap[oldIndex];
                Indices[i] = newIndex;
            }

            oldToNewIndexMap.Dispose();
            // Each per-cell list is freed before the map that holds it.
            foreach (var kvp in vertexGrid)
            {
                kvp.Value.Dispose();
            }
            vertexGrid.Dispose();
        }

        private bool AreMergeable(VertexData a, VertexData b)
        {
            if (a.ColorCode != b.ColorCode)
                return false;

            // With unit normals, a threshold of 0.9 allows about 26 degrees between them.
            if (!SkipNormalCheck && math.dot(a.Normal.xyz, b.Normal.xyz) < MergeDotThreshold)
                return false;

            if (!SkipUVCheck && !a.UV.Equals(b.UV)) // uv of -1,-1 means that this asset doesn't support material override.
                return false;

            return true;
        }
    }
}
