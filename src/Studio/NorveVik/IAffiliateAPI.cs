/*
 * Declares batch lookups for colored items and item requests. These cover price guides for a VAT
 * type, subset contents with options for which sub-items to break down, physical data and known
 * colors.
 */
using Cysharp.Threading.Tasks;
using Studio.NorveVik.Enums;

using Studio.NorveVik.Models.Affiliate;

namespace Studio.NorveVik
{
    public interface IAffiliateAPI
    {
        UniTask<PriceGuide[]> GetPriceGuidesAsync(ColoredItem[] coloredItems, BLVATType vatType = BLVATType.Default);

        UniTask<SubsetInfo[]> GetSubsetInfoAsync(Models.ItemRequest[] items, bool breakMinifigs = true,
            bool breakParts = true, bool breakSubsets = false, bool includeCounterparts = false);

        UniTask<ItemPhysicalInfo[]> GetItemsPhysicalDataAsync(Models.ItemRequest[] items);

        UniTask<ItemKnownColors[]> GetKnownColorsAsync(Models.ItemRequest[] items);
    }
}
