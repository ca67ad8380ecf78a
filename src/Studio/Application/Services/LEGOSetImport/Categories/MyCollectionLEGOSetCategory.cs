using Cysharp.Threading.Tasks;
using Studio.Application.Mapping;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.Application.Services.LEGOSetImport.Categories
{
    /// <summary>
    /// Category that queries info from the `sets/collections/{name}' endpoint
    /// </summary>
    public class MyCollectionLEGOSetCategory : DefaultLEGOSetCategory
    {
        public class Factory : Zenject.PlaceholderFactory<InitializationData, MyCollectionLEGOSetCategory>
        {
        }

        /// <param name="data"></param>
        /// <param name="setsAPI">The API that we can use to query set information.</param>
        /// <param name="suggestionServiceSettings">The settings for the service.</param>
        public MyCollectionLEGOSetCategory(InitializationData data, ILEGOSetsAPI setsAPI, ILEGOSetSuggestionServiceSettings suggestionServiceSettings) : base(data, setsAPI, suggestionServiceSettings)
        {
        }
        
        protected override async UniTask<LEGOSetListResponseDTO> GetSetsInternalAsync(int page, int pageSize, LEGOSetQueryParameters param)
        {
            var partPresenceRatio = param.CompleteFilter ? Settings.MinPartNotMissingRatio : 0;

            try
            {
                // Status codes are not checked here. Errors are expected to come back as an
                // APIException.
                var request = await SetsAPI.GetCollectionLEGOSetsAsync(page, pageSize, CategoryName,
                    param.SortType.ToBFFLEGOSetSortType(), param.SortOrder.ToBFFSortOrder(), partPresenceRatio, param.TextFilter);
                return request.Data;
            }
            catch (APIException ex)
            {
                // Return empty if the user isn't authenticated. This would enable to use current category systems while in unauthenticated state.
                if (ex.ErrorCode != 401)
                {
                    throw;
                }
                
                // A zero total and an empty list tell the pager there are no more pages.
                return new LEGOSetListResponseDTO(0, 0, new System.Collections.Generic.List<LEGOSetInfoDTO>());
            }
        }
    }
}
