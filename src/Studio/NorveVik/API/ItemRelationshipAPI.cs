/*
 * Fetches relationship lists for a batch of catalog items. The items and the requested
 * relationship types go into one request body, which is sent to the configured relationships URL
 * with the shared app token, and the data array from the parsed response is returned.
 */
using Cysharp.Threading.Tasks;
using Studio.NorveVik.Models;
using Studio.NorveVik.Models.Catalog;
using Studio.NorveVik.Request;
using Studio.NorveVik.Enums.Catalog;
using Studio.NorveVik.Settings.Interfaces;

namespace Studio.NorveVik.API
{
    public class ItemRelationshipAPI : IItemRelationshipAPI
    {
        private readonly INorveVikSharedSettings _norveVikSharedSettings;
        private readonly IItemRelationshipAPISettings _itemRelationshipAPISettings;
        
        public ItemRelationshipAPI(INorveVikSharedSettings norveVikSharedSettings,
            IItemRelationshipAPISettings itemRelationshipAPISettings)
        {
            _norveVikSharedSettings = norveVikSharedSettings;
            _itemRelationshipAPISettings = itemRelationshipAPISettings;
        }
        
        public async UniTask<ItemRelationshipList[]> GetItemRelationshipsAsync(ItemRequest[] items,
            ItemRelationshipType[] relationshipTypes)
        {
            var url = _itemRelationshipAPISettings.ItemRelationshipsURL;
            var data = new ItemRelationshipsRequest()
            {
                ItemRequests = items,
                RelationshipTypes = relationshipTypes,
            };
            var response = await PriviNexRequestUtility.SendRESTAPIRequestAsync<ItemRelationshipsResponse>(url, data, _norveVikSharedSettings.AppToken);
            // Returns the payload inside the parsed response as it stands, with no filtering or
            // reshaping.
            return response.Result.Data;
        }
    }
}
