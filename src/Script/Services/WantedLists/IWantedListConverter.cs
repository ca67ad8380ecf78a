/*
 * Turns a part-to-quantity dictionary into a named WantedList.
 */
using System.Collections.Generic;
using Studio.DataModel.BackendData;

namespace Script.Services.WantedLists
{
    public interface IWantedListConverter
    {
        WantedList ConvertToWantedList(Dictionary<LDrawPart, int> partQuantities, string name);
    }
}
