/*
 * Expands a model into its parts, counts them in groups, and subtracts a palette's inventory from
 * those counts. FlattenModel walks each step's primitives and recurses into user-level submodels,
 * so only leaf parts are collected. ConvertToPartQtyDictionary groups those parts by an item key
 * and PriviNex color. SubtractPartsInPalette takes such a grouped map and returns the quantities
 * still needed after the palette's stock is used.
 */
using System.Collections.Generic;
using Studio.Application.Services;
using Studio.DataModel.Info;

namespace Script.Services.WantedLists
{
    public class PartOutService : IPartOutService
    {
        /// <summary>
        /// Marks a palette entry whose count is not tracked; such an entry covers any quantity.
        /// </summary>
        private const int UnknownPartQuantity = -1;

        private readonly IColorLibrary _colorLibrary;

        public PartOutService(IColorLibrary colorLibrary)
        {
            _colorLibrary = colorLibrary;
        }

        /// <summary>
        /// Appends to resultParts without clearing it. Parts that have no model are kept as they
        /// are.
        /// </summary>
        public void FlattenModel(LDrawModel model, List<LDrawPart> resultParts)
        {
            foreach (var step in model.Steps)
            {
                foreach (var primitive in step.SubPrimitives)
                {
                    if (primitive is LDrawPart part)
                    {
                        if ((part.Model == null) || (part.Model.IsUserLevelSubModel == false))
                        {
                            resultParts.Add(part);
                        }
                        else
                        {
                            FlattenModel(part.Model, resultParts);
                        }
                    }
                }
            }
        }

        public void ConvertToPartQtyDictionary(List<LDrawPart> parts, Dictionary<LDrawPart, int> resultDict)
        {
            // Any part that is itself a user-level submodel is expanded again, so the input list
            // does not have to come from FlattenModel.
            var finalPartsList = new List<LDrawPart>();
            foreach (var part in parts)
            {
                if ((part.Model == null) || (part.Model.IsUserLevelSubModel == false))
                {
                    finalPartsList.Add(part);
                }
                else
                {
                    FlattenModel(part.Model, finalPartsList);
                }
            }

            // Parts are grouped by name and PriviNex color; the first part seen stands for the
            // group and holds the count.
            var partQtyDict = new Dictionary<(string, int), LDrawPart>();
            foreach (var part in finalPartsList)
            {
                var blColorId = _colorLibrary.GetBLColorIdFromLDrawId(part.ColorCode);
                var key = part.PartName;
                if (part.Model != null)
                {
                    // A model without an original file name is keyed by its model name; otherwise
                    // the PriviNex item number is used when present, and the part name when not.
                    if (string.IsNullOrEmpty(part.Model.OriginalFilename))
                    {
                        key = part.Model.ModelName;
                    }
                    else if (!string.IsNullOrEmpty(part.Model.PartInfo.BLItemNo))
                    {
                        key = part.Model.PartInfo.BLItemNo;
                    }
                }

                var keyTuple = (key, blColorId);
                // The first part for a key becomes the entry with count 1, and each later part
                // adds 1 to that part's count. For example, three parts of the same item in the
                // same color give one entry with a count of 3.
                if (partQtyDict.TryAdd(keyTuple, part))
                {
                    resultDict.Add(part, 1);
                }
                else
                {
                    var qty = resultDict[partQtyDict[keyTuple]];
                    resultDict[partQtyDict[keyTuple]] = qty + 1;
                }
            }
        }

        /// <summary>
        /// Returns a new map and leaves the input unchanged.
        /// </summary>
        public Dictionary<LDrawPart, int> SubtractPartsInPalette(Dictionary<LDrawPart, int> itemToQtyDic,
            BrickPalette palette)
        {
            // calculate inventory
            var partToQuantityFromInventory = new Dictionary<(string, int), int>();
            foreach (var bucketItem in palette.AllBucketItemList)
            {
                // When the palette has no colored bricks, every color maps to 0, so items sharing
                // a file name are pooled across all colors.
                var key = (bucketItem.ModelFileName, (palette.IsHavingColoredBricks) ? bucketItem.ColorCode : 0);
                var qty = (palette.IsUsingBrickCounting) ? bucketItem.qty : UnknownPartQuantity;
                // Later bucket items with the same key add to earlier ones; an untracked count
                // keeps the entry untracked.
                partToQuantityFromInventory[key] = (partToQuantityFromInventory.TryGetValue(key, out var existingQty))
                    ? ((existingQty == UnknownPartQuantity || qty == UnknownPartQuantity) ? UnknownPartQuantity : existingQty + qty)
                    : qty;
            }

            var additionalNeededParts = new Dictionary<LDrawPart, int>();
            foreach (var (part, quantity) in itemToQtyDic)
            {
                var key = (part.PartName, (palette.IsHavingColoredBricks) ? part.ColorCode : 0);
                // the part is not in the inventory then include the part
                if (!partToQuantityFromInventory.TryGetValue(key, out var qty))
                {
                    additionalNeededParts.Add(part, quantity);
                }
                else
                {
                    // An untracked count covers any quantity, so such parts are never added to the
                    // result.
                    if (qty != UnknownPartQuantity)
                    {
                        // Only the quantity beyond the counted inventory is needed
                        var quantityLeft = quantity - qty;
                        // The leftover stock stays on the key for later parts with the same key.
                        // For example, needing 5 with stock 3 gives 2 needed and leaves stock 0,
                        // while needing 2 with stock 3 gives none needed and leaves stock 1.
                        partToQuantityFromInventory[key] = (quantityLeft > 0) ? 0 : -quantityLeft;
                        if (quantityLeft > 0)
                        {
                            additionalNeededParts.Add(part, quantityLeft);
                        }
                    }
                }
            }

            return additionalNeededParts;
        }
    }
}
