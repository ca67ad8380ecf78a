/// <summary>
/// A UI part that shows one brick palette (bucket library); pop-ups find it among their parents.
/// </summary>
public interface IBucketLibraryInstance
{
    BrickPalette BrickPaletteInstance { get; }
}
