/*
 * Builds a BrickPalette from a WantedList; the default color id falls back to int.MinValue.
 */
using Studio.DataModel.BackendData;

namespace Script.Services.WantedLists
{
    public interface IWantedListPaletteCreator
    {
        BrickPalette CreatePaletteFromWantedList(WantedList wantedList, bool withQuantity, int defaultLDrawColorId = int.MinValue);
    }
}
