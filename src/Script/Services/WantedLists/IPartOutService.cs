/*
 * Part-out steps: flatten a model into the caller's list, count parts into the caller's
 * dictionary, then subtract a palette's parts, which returns the resulting dictionary.
 */
using System.Collections.Generic;

namespace Script.Services.WantedLists
{
    public interface IPartOutService
    {
        /// <summary>
        /// Recursively flatten all parts in the (sub)models.
        /// </summary>
        void FlattenModel(LDrawModel model, List<LDrawPart> resultParts);

        void ConvertToPartQtyDictionary(List<LDrawPart> parts, Dictionary<LDrawPart, int> resultDict);

        Dictionary<LDrawPart, int> SubtractPartsInPalette(Dictionary<LDrawPart, int> itemToQtyDic, BrickPalette palette);
    }
}
