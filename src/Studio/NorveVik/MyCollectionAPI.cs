/*
 * Both methods return null at once, without building or sending any request, whatever arguments
 * they get.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Studio.NorveVik.Enums;
using Studio.NorveVik.Enums.MyCollection;
using Studio.NorveVik.Models;
using Studio.NorveVik.Enums.Gallery;
using Studio.NorveVik.Models.MyCollection;

namespace Studio.NorveVik
{
    public class MyCollectionAPI : IMyCollectionAPI
    {
        public async UniTask<List<MyCollectionItem>> GetMyPartsAsync()
        {
            return null;
        }

        public async UniTask<List<MyCollectionItem>> GetMyCollectionItemsAsync(BLItemType itemType, int page,
            int pageSize, MyCollectionSortType sortType, SortOrder sortOrder)
        {
            return null;
        }
    }
}
