using UnityEngine;

/// <summary>
/// Gives the pixel size of a part's image at a part scale, for laying out parts lists.
/// </summary>
public interface ITextureSizeCalculator
{
    Vector2 GetSize(LDrawPart part, float partScale);
}
