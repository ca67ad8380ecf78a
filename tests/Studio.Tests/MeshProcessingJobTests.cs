/*
 * Runs each mesh job directly on native containers and checks what it writes back. Most jobs are
 * scheduled and then completed at once, and the merge job uses Run(). Every container is
 * Persistent-allocated, which native memory needs, so each one is disposed at the end of its test.
 * The Vertex helper gives positions w = 1, normals w = 0 and a UV of (-1, -1), and the copy test
 * expects its new vertices to carry that UV too.
 */
using Studio.Application.Jobs.MeshProcessing;
using Studio.DataModel.Mesh;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

namespace Studio.Tests
{
    // The mesh jobs of 010_StudioApplication, run as LDrawTextureMeshInfo runs them (Schedule/Complete or Run).
    public class MeshProcessingJobTests
    {
        /// <summary>
        /// Position w = 1 lets a 4x4 transform's translation move the point, while normal w = 0
        /// keeps translation out of the normal.
        /// </summary>
        private static VertexData Vertex(float x, float y, float z, int colorCode, float3 normal)
        {
            return new VertexData(new float4(x, y, z, 1), colorCode, new Vector2(-1, -1)) { Normal = new float4(normal, 0) };
        }

        [Fact]
        public void InvertTriangleDirectionsSwapsFirstAndLastIndexOfEachTriangle()
        {
            var indices = new NativeList<int>(6, Allocator.Persistent);
            for (var i = 0; i < 6; i++)
            {
                indices.Add(i);
            }

            // Six indices are two triangles, (0,1,2) and (3,4,5). Each triangle keeps its middle
            // index and swaps the outer two, which flips the winding without moving any vertex.
            new InvertTriangleDirectionsJob { Indices = indices.AsArray() }.Schedule().Complete();

            Assert.Equal(new[] { 2, 1, 0, 5, 4, 3 }, indices.ToArray());
            indices.Dispose();
        }

        [Fact]
        public void ApplyTransformMovesPositionsAndNormalizesTransformedNormals()
        {
            var vertices = new NativeArray<VertexData>(2, Allocator.Persistent);
            vertices[0] = Vertex(1, 1, 1, 16, new float3(1, 1, 0));
            vertices[1] = Vertex(0, 0, 0, 16, float3.zero);
            // Scale x by 2, then move by (1, 2, 3); normals take the inverse transpose.
            var transform = new float4x4(2, 0, 0, 1, 0, 1, 0, 2, 0, 0, 1, 3, 0, 0, 0, 1);

            // Worked example: the float4x4 constructor reads its 16 values row by row, so vertex 0
            // at (1,1,1) goes to (2·1+1, 1+2, 1+3) = (3,3,4). Its normal (1,1,0) becomes (0.5,1,0)
            // through the inverse transpose, is normalized, and is then negated because
            // InvertNormals is set.
            new ApplyTransformToVerticesJob
            {
                Vertices = vertices,
                Transform = transform,
                NormalTransform = math.transpose(math.inverse(transform)),
                InvertNormals = true
            }.Schedule(vertices.Length, 64).Complete();

            Assert.Equal(new float4(3, 3, 4, 1), vertices[0].Position);
            var expected = -math.normalize(new float3(0.5f, 1, 0));
            Assert.True(math.distance(expected, vertices[0].Normal.xyz) < 1e-6f);
            // Through the full 4x4 product, (1,1,0,0) would get w = -0.5 - 2 = -2.5 from this
            // normal matrix, so this expects the job to leave the normal's w at 0.
            Assert.Equal(0, vertices[0].Normal.w);
            // A zero normal must stay zero, not turn into NaN from normalizing a zero-length
            // vector.
            Assert.Equal(float4.zero, vertices[1].Normal);
            vertices.Dispose();
        }

        [Fact]
        public void RecalculateTriangleNormalsGivesTheCounterClockwiseFaceNormal()
        {
            var vertices = new NativeArray<VertexData>(3, Allocator.Persistent);
            vertices[0] = Vertex(0, 0, 0, 16, float3.zero);
            vertices[1] = Vertex(1, 0, 0, 16, float3.zero);
            vertices[2] = Vertex(0, 1, 0, 16, float3.zero);
            var indices = new NativeArray<int>(new[] { 0, 1, 2 }, Allocator.Persistent);

            // The edges (1,0,0) and (0,1,0) from vertex 0 have the cross product (0,0,1). That is
            // the normal seen from +z, where 0→1→2 runs counter-clockwise, and each of the three
            // vertices receives it.
            new RecalculateTriangleNormalsJob { Vertices = vertices, Indices = indices }.Schedule().Complete();

            for (var i = 0; i < 3; i++)
            {
                Assert.Equal(new float4(0, 0, 1, 0), vertices[i].Normal);
            }
            vertices.Dispose();
            indices.Dispose();
        }

        [Fact]
        public void MergeVerticesWeldsOnlyVerticesWithTheSameCellAndColour()
        {
            var up = new float3(0, 0, 1);
            var original = new NativeArray<VertexData>(4, Allocator.Persistent);
            // Vertex 1 lies 0.0001 from vertex 0, inside one 0.001 cell. Vertex 2 sits on vertex 0
            // but has colour 2, and vertex 3 is 1000 cells away. All normals point up, so every
            // dot product is 1, above MergeDotThreshold.
            original[0] = Vertex(0, 0, 0, 1, up);
            original[1] = Vertex(0.0001f, 0, 0, 1, up);
            original[2] = Vertex(0, 0, 0, 2, up);
            original[3] = Vertex(1, 0, 0, 1, up);
            var indices = new NativeArray<int>(new[] { 0, 1, 2, 1, 3, 2 }, Allocator.Persistent);
            var merged = new NativeList<VertexData>(4, Allocator.Persistent);

            // Run executes the job on the calling thread before returning. The job rewrites
            // Indices in place while it fills MergedVertices.
            new MergeVerticesJob
            {
                OriginalVertices = original,
                Indices = indices,
                MergedVertices = merged,
                CellSize = 0.001f,
                MergeDotThreshold = 0.895f,
            }.Run();

            Assert.Equal(3, merged.Length);
            // Worked example: walking 0,1,2,1,3,2, vertex 0 becomes merged 0 and vertex 1 welds
            // onto it. Vertex 2 is new as merged 1 and vertex 3 as merged 2, so the indices read
            // 0,0,1,0,2,1.
            Assert.Equal(new[] { 0, 0, 1, 0, 2, 1 }, indices.ToArray());
            Assert.Equal(2, merged[1].ColorCode);
            original.Dispose();
            indices.Dispose();
            merged.Dispose();
        }

        [Fact]
        public unsafe void CopyTriangleVerticesAppendsAfterExistingVerticesWithInvertedWinding()
        {
            var targetVertices = new NativeList<VertexData>(4, Allocator.Persistent);
            targetVertices.Add(Vertex(9, 9, 9, 4, float3.zero));
            var targetIndices = new NativeList<int>(4, Allocator.Persistent);
            var positions = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0) };
            var normals = new[] { new Vector3(0, 0, 2), new Vector3(0, 0, 2), new Vector3(0, 0, 2) };
            var triangle = new[] { 0, 1, 2 };

            // fixed pins the three managed arrays, so the raw pointers the job reads stay valid.
            // The job is completed inside the block, before the pins are released.
            fixed (Vector3* positionPtr = positions)
            fixed (Vector3* normalPtr = normals)
            fixed (int* trianglePtr = triangle)
            {
                new CopyTriangleVerticesToListJob
                {
                    TargetVertexList = targetVertices,
                    TargetIndexList = targetIndices,
                    ChildVertexList = positionPtr,
                    ChildNormalList = normalPtr,
                    ChildTriangleIndexList = trianglePtr,
                    VertexCount = 3,
                    IndexCount = 3,
                    ColorCode = 7,
                    TransformMatrix = float4x4.identity,
                    NormalTransformMatrix = float4x4.identity,
                    InvertWinding = true,
                }.Schedule().Complete();
            }

            Assert.Equal(4, targetVertices.Length);
            // The one vertex already in the list shifts the child indices 0,1,2 to 1,2,3, and
            // InvertWinding reverses them to 3,2,1.
            Assert.Equal(new[] { 3, 2, 1 }, targetIndices.ToArray());
            Assert.Equal(7, targetVertices[2].ColorCode);
            Assert.Equal(new float4(1, 0, 0, 1), targetVertices[2].Position);
            // The child normal (0,0,2) comes out at unit length, with w = 0.
            Assert.Equal(new float4(0, 0, 1, 0), targetVertices[2].Normal);
            Assert.Equal(new Vector2(-1, -1), targetVertices[2].UV);
            targetVertices.Dispose();
            targetIndices.Dispose();
        }
    }
}
