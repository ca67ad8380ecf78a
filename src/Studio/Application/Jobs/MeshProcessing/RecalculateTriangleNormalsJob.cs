/*
 * Runs VertexData.CalculateNormal on each triangle of an index buffer and writes the three updated
 * vertices back into the shared vertex array.
 */
using Studio.DataModel.Mesh;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace Studio.Application.Jobs.MeshProcessing {
	[BurstCompile]
	public struct RecalculateTriangleNormalsJob : IJob {
		public NativeArray<VertexData> Vertices;
		public NativeArray<int> Indices;
		
		public void Execute() {
			// Each triangle takes three consecutive indices, so Indices.Length must be a multiple
			// of three.
			for (int i = 0; i < Indices.Length; i += 3) {
				int vertexIndex = this.Indices[i];
				int vertexIndex2 = this.Indices[i + 1];
				int vertexIndex3 = this.Indices[i + 2];
				VertexData vertexData = this.Vertices[vertexIndex];
				VertexData vertexData2 = this.Vertices[vertexIndex2];
				VertexData vertexData3 = this.Vertices[vertexIndex3];
				VertexData.CalculateNormal(ref vertexData, ref vertexData2, ref vertexData3);
				// The write-back is needed because reading a NativeArray element gives a copy. A
				// vertex shared by several triangles keeps the result from the last triangle
				// processed.
				this.Vertices[vertexIndex] = vertexData;
				this.Vertices[vertexIndex2] = vertexData2;
				this.Vertices[vertexIndex3] = vertexData3;
			}
		}
	}
}
