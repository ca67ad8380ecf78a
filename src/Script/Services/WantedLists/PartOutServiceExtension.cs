/*
 * Runs FlattenModel and then ConvertToPartQtyDictionary in one call, returning a new parts list
 * and a new quantity map; the map is built from the flattened list, so the order is fixed.
 */
using System.Collections.Generic;

namespace Script.Services.WantedLists
{
    public static class PartOutServiceExtension
    {
        public static void FlattenToListAndDictionary(this IPartOutService partOutService, LDrawModel model,
            out List<LDrawPart> parts, out Dictionary<LDrawPart, int> qtyDict)
        {
            parts = new List<LDrawPart>();
            qtyDict = new Dictionary<LDrawPart, int>();

            partOutService.FlattenModel(model, parts);
            partOutService.ConvertToPartQtyDictionary(parts, qtyDict);
        }
    }
}
