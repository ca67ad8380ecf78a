/*
 * Triangle primitive that can carry texture coordinates alongside its three vertices.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

[assembly: InternalsVisibleTo("LDrawTextureMeshTest")]
public class LDrawTriangle : LDrawPrimitive
{
    // Higher precision.
    public const float VerticesPrecision = 1e-5f;
    public const float UVsPrecision = 1e-7f;

    public Vector2[] UVs { get; set; }

    public bool HasUV { get; set; }

    public LDrawTriangle()
    {
        this.vertices = new Vector3[3];
    }

    /// <summary>
    /// UVs are copied into a new array, so the copy and the original do not share them; when the
    /// original has none, UVs stays null.
    /// </summary>
    public LDrawTriangle(LDrawTriangle original) : base(original)
    {
        this.HasUV = original.HasUV;

        if (original.UVs != null)
        {
            this.UVs = new Vector2[original.UVs.Length];

            for (int i = 0; i < this.UVs.Length; ++i)
            {
                this.UVs[i] = original.UVs[i];
            }
        }
    }

    /// <summary>
    /// Swapping corners 0 and 2 reverses the triangle's winding while corner 1 stays put, and the
    /// UVs get the same swap so each stays with its vertex.
    /// </summary>
    public override void invert()
    {
        // added this to support inverted
        (vertices[0], vertices[2]) = (vertices[2], vertices[0]);
        // added this to support uv-mapped textures
        if (UVs != null)
		{
            (UVs[0], UVs[2]) = (UVs[2], UVs[0]);
		}
    }
}
