/*
 * Names the choices of which parts go into a wanted list.
 */
namespace Studio.DataModel.BackendData
{
    public enum AddToWantedListMode
    {
        AllParts,
        SelectedParts,
        PartsNotInASelectedPalette,
    }
}
