using UnityEngine;

/// <summary>
/// Makes the part images of instruction parts lists, BOMs and color guides: a part is rendered on
/// a square canvas of BaseTextureSize × partScale pixels (times the component scale), at the same
/// scale for every part, and trimmed to its non-empty area; images are cached per part and size.
/// </summary>
public class TextureSizeManager : ITextureSizeCalculator
{
    /// <summary>
    /// The canvas side, in pixels, for a part scale of 1.
    /// </summary>
    public const int BaseTextureSize = 96;

    public static TextureSizeManager Instance { get; } = new TextureSizeManager();

    /// <summary>
    /// The size of the trimmed image at component scale 1.
    /// </summary>
    public Vector2 GetSize(LDrawPart part, float partScale)
    {
        CreateTexture(part, partScale, 1, out var textureSize);
        return textureSize;
    }

    public static Texture CreateTexture(LDrawPart part, float partScale, int componentScale, out Vector2 textureSize)
    {
        var canvasSize = GetCanvasSize(partScale, componentScale);
        var texture = RenderTextureGenerator.makeTexture(part, canvasSize, canvasSize, true, true, partScale, null, true);
        textureSize = texture != null ? new Vector2(texture.width, texture.height) : Vector2.zero;
        return texture;
    }

    /// <summary>
    /// Where the top-right corner of the part's non-empty image area lies, relative to the image,
    /// for placing a marker (e.g. a material sprite) on the part.
    /// </summary>
    public static Vector3 GetNonEmptyRightTopPosition(LDrawPart part, float partScale, int componentScale)
    {
        var canvasSize = GetCanvasSize(partScale, componentScale);
        Vector2 position = RenderTextureGenerator.GetNonEmptyRightTopPosition(part, canvasSize, canvasSize, true, true, partScale, null, true);
        return new Vector3(position.x, position.y, 0f);
    }

    private static int GetCanvasSize(float partScale, int componentScale)
    {
        return Mathf.CeilToInt(BaseTextureSize * partScale) * Mathf.Max(1, componentScale);
    }
}
