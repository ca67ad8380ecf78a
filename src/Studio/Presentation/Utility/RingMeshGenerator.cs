/*
 * On Start, replaces the attached MeshFilter's mesh with a flat ring in the local XZ plane between
 * the inner and outer radius, then adds a MeshCollider. The ring is built from Slice points per
 * circle. Inner points take vertex indices 0 to Slice-1 and outer points take Slice to 2·Slice-1.
 */
using UnityEngine;

namespace Studio.Presentation.Utility
{
    public class RingMeshGenerator : MonoBehaviour
    {
        public float RingInnerRadius = 1;
        public float RingOutterRadius = 2;
        public int Slice = 24;

        private void Start()
        {
            var innerVertices = new Vector3[Slice];
            var outterVertices = new Vector3[Slice];

            var index = 0;
            for (var i = 0; i < Slice; i++)
            {
                // Angles step by 2π/(Slice-1), so the last point lands on the first (i = Slice-1
                // gives 2π); with the default 24 points each step is about 15.65°.
                innerVertices[i] = new Vector3(RingInnerRadius * Mathf.Cos(i * Mathf.PI * 2 / (Slice - 1)),
                    0,
                    RingInnerRadius * Mathf.Sin(i * Mathf.PI * 2 / (Slice - 1))
                );
                outterVertices[i] = new Vector3(RingOutterRadius * Mathf.Cos(i * Mathf.PI * 2 / (Slice - 1)),
                    0,
                    RingOutterRadius * Mathf.Sin(i * Mathf.PI * 2 / (Slice - 1))
                );
            }

            var mesh = gameObject.GetComponent<MeshFilter>().mesh;

            mesh.Clear();

            var vertices = new Vector3[Slice * 2];
            for (var i = 0; i < Slice; i++)
            {
                vertices[i] = innerVertices[i];
                vertices[Slice + i] = outterVertices[i];
            }

            // Each segment writes two triangles, then the same two with reversed winding, so the
            // ring renders from both sides; 24 slices give 24 × 12 = 288 indices.
            var triangles = new int[Slice * 3 * 2 * 2];
            index = 0;
            for (var i = 0; i < Slice; ++i)
            {
                triangles[index++] = i;
                triangles[index++] = (i + 1) % vertices.Length;
                triangles[index++] = (i + 1 + Slice) % vertices.Length;
                triangles[index++] = (i + 1 + Slice) % vertices.Length;
                triangles[index++] = (i + Slice) % vertices.Length;
                triangles[index++] = i;

                triangles[index++] = (i + 1 + Slice) % vertices.Length;
                triangles[index++] = (i + 1) % vertices.Length;
                triangles[index++] = i;
                triangles[index++] = i;
                triangles[index++] = (i + Slice) % vertices.Length;
                triangles[index++] = (i + 1 + Slice) % vertices.Length;
            }

            mesh.vertices = vertices;
            mesh.triangles = triangles;

            mesh.RecalculateBounds();

            // The collider is added only after the mesh is filled, so it is created with the ring
            // geometry already in place.
            gameObject.AddComponent<MeshCollider>();
        }
    }
}
