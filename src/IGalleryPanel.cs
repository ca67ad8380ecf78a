/// <summary>
/// The part gallery of the building palette, which the category list scrolls.
/// </summary>
public interface IGalleryPanel
{
    void ScrollToCategory(Bucket bucket);
}
