using UnityEngine;

/// <summary>
/// Quadrilateral with optional per-corner UVs for decals.
/// </summary>
public class LDrawQuad : LDrawPrimitive {
    public Vector2[] UVs { get; set; }
    public bool HasUV { get; set; }
    /// <summary>
    /// Cross product of the edges from corner 0, set by the reader when it checks the corner order.
    /// </summary>
    public Vector3 LongEdgeDif { get; set; }

    public LDrawQuad() {
        vertices = new Vector3[4];
    }

    public LDrawQuad(LDrawQuad original) : base(original) {
		this.HasUV = original.HasUV;

        if(original.UVs != null) {
            this.UVs = new Vector2[original.UVs.Length];
            for (int i = 0; i < UVs.Length; i++) {
                this.UVs[i] = original.UVs[i];
            }
        }
    }

    /// <summary>
    /// Reverses the winding by swapping 0↔3 and 1↔2; UVs are swapped the same way so the texture
    /// stays on its corners.
    /// </summary>
    public override void invert() {
		(vertices[0], vertices[3]) = (vertices[3], vertices[0]);

		(vertices[1], vertices[2]) = (vertices[2], vertices[1]);
        if (UVs != null) {
			(UVs[3], UVs[0]) = (UVs[0], UVs[3]);

			(UVs[2], UVs[1]) = (UVs[1], UVs[2]);
        }
    }

}
