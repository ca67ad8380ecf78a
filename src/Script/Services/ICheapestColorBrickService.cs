/*
 * Computes a color per part as a part-to-color dictionary, and applies colors from either a part
 * list or such a dictionary.
 */
using System.Collections.Generic;

namespace Script.Services
{
    public interface ICheapestColorBrickService
    {
        void ChangeBricksToCheapestColor(List<LDrawPart> parts);

        void ChangeBricksToCheapestColor(Dictionary<LDrawPart, int> partToColorDic);

        Dictionary<LDrawPart, int> GetCheapestColorForBricks(List<LDrawPart> parts);
    }
}
