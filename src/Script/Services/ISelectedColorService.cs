/*
 * Holds the selected LDraw color code, read through the property and set through SelectColor.
 */
namespace Script.Services
{
    public interface ISelectedColorService
    {
        int SelectedLDrawColor { get; }
        void SelectColor(int colorCode);
    }
}
