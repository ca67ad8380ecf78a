using System;
using System.Collections.Generic;
using System.Linq;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using ItemType = Script.DataModels.ItemType;

namespace Studio.Application.Services.LEGOSetImport
{
    public struct LEGOSetEnumerationResult
    {
        /// <summary>
        /// TotalQuantity already includes all parent multipliers and any extra parts.
        /// </summary>
        public readonly InventoryEntryVariant Item;
        public readonly int TotalQuantity;
        public readonly int FinalColorId;
        public readonly bool IsSticker;

        public LEGOSetEnumerationResult(InventoryEntryVariant item, int totalQuantity, int finalColorId, bool isSticker)
        {
            Item = item;
            TotalQuantity = totalQuantity;
            FinalColorId = finalColorId;
            IsSticker = isSticker;
        }
    }

    /// <summary>
    /// Utilities related to LEGO sets.
    /// </summary>
    public static class LEGOSetUtility
    {
        /// <summary>
        /// Splits a set number to the number and the sequence number.
        /// </summary>
        public static bool SplitSetNumber(string setNumber, out string setNumberWithoutSequence, out string sequence)
        {
            sequence = null;
            setNumberWithoutSequence = null;
            if (string.IsNullOrEmpty(setNumber))
                return false;
            
            int dashIndex = setNumber.IndexOf('-');
            // A number without a dash still succeeds, with sequence null; "10497-1" gives "10497"
            // and "1".
            if (dashIndex == -1)
            {
                // No sequence number found, return the set number, and a null sequence number
                setNumberWithoutSequence = setNumber;
                return true;
            }

            setNumberWithoutSequence = setNumber.Substring(0, dashIndex);
            sequence = setNumber[(dashIndex + 1)..];
            return true;
        }
            
        public static IEnumerable<LEGOSetEnumerationResult> EnumerateInventory(this InventoryItem inventory, LEGOSetPartOutOptions options, IPartInfoService mapper)
        {
            if (inventory.SubItems == null)
                return Enumerable.Empty<LEGOSetEnumerationResult>();
            
            // Top-level entries start with quantity 1 and color 0, meaning no inherited color.
            return inventory.SubItems.SelectMany(entry => EnumerateInventoryEntry(entry, 1, 0, options, mapper));
        }

        public static IEnumerable<LEGOSetEnumerationResult> EnumerateInventoryEntry(InventoryEntry entry, int parentQuantity, int parentColor, LEGOSetPartOutOptions options, IPartInfoService mapper)
        {
            if(entry.Item == null)
                yield break;
            
            // Does this part have stickers to include?
            if (options.IncludeStickerVariants && entry.StickerVariants != null)
            {
                foreach (var stickerVariant in entry.StickerVariants)
                {
                    foreach (var result in EnumerateInventoryEntryVariant(stickerVariant, parentQuantity, parentColor, options, mapper))
                    {
                        yield return result;
                    }
                }
            }

            var mainVariant = entry.Item;
            foreach (var result in EnumerateInventoryEntryVariant(mainVariant, parentQuantity, parentColor, options, mapper))
            {
                yield return result;
            }
        }
        
        private static IEnumerable<LEGOSetEnumerationResult> EnumerateInventoryEntryVariant(InventoryEntryVariant item, int parentQuantity, int parentColor, LEGOSetPartOutOptions options, IPartInfoService mapper)
        {
            // Determine how to handle this part
            var handling = GetHandlingForPart(item, options, mapper);
            if(handling == LEGOSetPartOutHandling.Exclude)
                return Enumerable.Empty<LEGOSetEnumerationResult>();

            // Calculate quantity
            int quantity = item.Quantity * parentQuantity;
            if (options.IncludeExtraParts)
                quantity += item.ExtraQuantity;
            
            // Override color
            var finalColorId = item.ColorId == 0 ? parentColor : item.ColorId;

            if (handling == LEGOSetPartOutHandling.Decompose)
            {
                // Minifigs and LEGO sets might have sub-items
                if (item.Item.SubItems is { Count: > 0 })
                    return item.Item.SubItems.SelectMany(p =>
                        EnumerateInventoryEntry(p, quantity, finalColorId, options, mapper));
            }

            // Get whether item is a sticker
            var itemIsSticker = IsSticker(item);
            
            return new[] { new LEGOSetEnumerationResult(item, quantity, finalColorId, itemIsSticker) };
        }
        
        private static LEGOSetPartOutHandling GetHandlingForPart(InventoryEntryVariant item, LEGOSetPartOutOptions options, IPartInfoService mapper)
        {
            // Handle minifigs and sets separately
            if (item.Item.ItemType == ItemType.Minifig)
                return options.MinifigHandling;
            if (item.Item.ItemType == ItemType.Set)
                return options.SetHandling;

            // Special handling for sprue parts
            if (IsSpruePart(item))
                return options.SpruePartHandling;
            
            // Special handling for stickers
            var isSticker = IsSticker(item);
            
            // For stickers, the way the final item is processed is decided by the IncludeStickers parameter
            if (isSticker)
                return options.IncludeStickers ? LEGOSetPartOutHandling.Include : LEGOSetPartOutHandling.Exclude;
            
            // Find the part with the LDraw name. If no match is found or the part is a custom part, treat it as a missing part.
            var partInfo = mapper.GetFirstMappingInfoFromBLItemNo(item.Item.ItemNumber);
            // Null mapping and unofficial parts both go to missing-part handling.
            if (partInfo is not { IsOfficialPart: true })
                return options.MissingPartsHandling;
            
            // Normal parts are simply included
            return LEGOSetPartOutHandling.Include;
        }
        
        private static bool IsSpruePart(InventoryEntryVariant item)
        {
            // Check whether the item number or name contains "sprue"
            return (item.Item.ItemNumber?.Contains("sprue", StringComparison.OrdinalIgnoreCase) ?? false)
                   || (item.Item.ItemName?.Contains("sprue", StringComparison.OrdinalIgnoreCase) ?? false);
        }
        
        private static bool IsSticker(InventoryEntryVariant item)
        {
            // Throws when ItemNumber is null, unlike IsSpruePart, which tolerates nulls.
            return item.Item.ItemNumber.Contains("stk", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets a Privinex item no without the pattern part. If the Privinex item no doesn't have the pattern part,
        /// false is returned.
        /// </summary>
        /// <param name="blItemNo">The Privinex item no to process.</param>
        /// <param name="itemNumberWithoutPattern">The item number without the pattern part.</param>
        public static bool TryGetNonPatternBLItemNo(string blItemNo, out string itemNumberWithoutPattern)
        {
            // Find the pattern part in the item number
            var patternIndex = blItemNo.IndexOf("p", StringComparison.OrdinalIgnoreCase);
            if (patternIndex == -1)
            {
                itemNumberWithoutPattern = null;
                return false;
            }

            var partNumber = blItemNo.Substring(0, patternIndex);

            // Find the BLColor id
            var colorIndex = blItemNo.IndexOf("c", patternIndex, StringComparison.OrdinalIgnoreCase);
            if (colorIndex == -1)
            {
                // No BLColor included
                itemNumberWithoutPattern = partNumber;
                return true;
            }

            var colorPart = blItemNo[colorIndex..];
            
            itemNumberWithoutPattern = partNumber + colorPart;
            return true;
        }

        public static string ToMainCategory(string fullCategory)
        {
            int slash = fullCategory.IndexOf('/');
            if (slash < 0)
                return fullCategory; // No '/' found, return the whole string.

            // Only text before the first slash is kept, trimmed; a name without a slash is
            // returned untrimmed.
            return fullCategory.AsSpan(0, slash).Trim().ToString();
        }
    }
}
