/*
 * Burst-compiled job that turns a mesh inside out in place: for each triangle it reverses the
 * winding order and negates the normals of its vertices. It reads the indices in groups of three,
 * so their count must be a multiple of three and each index must fall within Vertices.
 */
using Script.LDrawFiles;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;

namespace Studio.Application.Jobs.MeshProcessing
{
    [BurstCompile]
    public struct InvertTriangleDirectionsJob : IJob
    {
        public NativeArray<VertexData> Vertices;
        public NativeArray<int> Indices;
        
        public void Execute()
        {
            // One temporary flag per vertex, freed at the end of Execute.
            var normalNegated = new NativeArray<bool>(Vertices.Length, Allocator.Temp);
            
            for (int i = 0; i < Indices.Length; i += 3)
            {
                var indexA = Indices[i];
                var indexB = Indices[i + 1];
                var indexC = Indices[i + 2];
                
                var vertexData0 = Vertices[indexA];
                var vertexData1 = Vertices[indexB];
                var vertexData2 = Vertices[indexC];

                // Swapping only the first and third index reverses the winding; for example,
                // triangle (4, 5, 6) becomes (6, 5, 4).
                Indices[i]      = indexC;
                Indices[i + 2]  = indexA;
            
                // Normals are negated once per vertex so they point the same way as the reversed faces.
                if (!normalNegated[indexA])
                {
                    vertexData0.Normal = -vertexData0.Normal;
                    normalNegated[indexA] = true;
                }
                if (!normalNegated[indexB])
                {
                    vertexData1.Normal = -vertexData1.Normal;
                    normalNegated[indexB] = true;
                }
                if (!normalNegated[indexC])
                {
                    vertexData2.Normal = -vertexData2.Normal;
                    normalNegated[indexC] = true;
                }
                
                // Vertices are written back on every iteration, so a later triangle that shares a
                // vertex reads the normal that has already been negated.
                Vertices[indexA]    = vertexData0;
                Vertices[indexB]    = vertexData1;
                Vertices[indexC]    = vertexData2;
            }
            
            normalNegated.Dispose();
        }
    }
}
