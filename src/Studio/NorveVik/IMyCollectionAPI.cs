/*
 * Declares two reads of the user's collection: all of their parts at once, and one page of items
 * of a single item type with a chosen sort field and order.
 */
using Cysharp.Threading.Tasks;
using Studio.NorveVik.Enums;
using Studio.NorveVik.Enums.Gallery;
using Studio.NorveVik.Enums.MyCollection;
using Studio.NorveVik.Models.MyCollection;
using System.Collections.Generic;

namespace Studio.NorveVik
{
    public interface IMyCollectionAPI
    {
        UniTask<List<MyCollectionItem>> GetMyPartsAsync();
        UniTask<List<MyCollectionItem>> GetMyCollectionItemsAsync(BLItemType itemType,
            int page,
            int pageSize,
            MyCollectionSortType sortType,
            SortOrder sortOrder);
    }
}
