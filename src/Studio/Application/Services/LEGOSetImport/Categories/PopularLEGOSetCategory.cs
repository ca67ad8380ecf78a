/*
 * Fetches one page of a category's sets from the popular-sets call of the sets API. Converting the
 * response into LEGOSetList is left to the base category's GetSetsAsync. The nested factory lets
 * Zenject create instances from InitializationData.
 */
using Cysharp.Threading.Tasks;
using Studio.Application.Exceptions;
using Studio.Application.Mapping;
using Studio.BFF.API;
using Studio.BFF.Model;


namespace Studio.Application.Services.LEGOSetImport.Categories
{
    /// <summary>
    /// Category that queries info from the `sets/popular' endpoint
    /// </summary>
    public class PopularLEGOSetCategory : DefaultLEGOSetCategory
    {
        public class Factory : Zenject.PlaceholderFactory<InitializationData, PopularLEGOSetCategory>
        {
        }

        /// <param name="data"></param>
        /// <param name="setsAPI">The API that we can use to query set information.</param>
        /// <param name="suggestionServiceSettings">The settings for the service.</param>
        public PopularLEGOSetCategory(InitializationData data, ILEGOSetsAPI setsAPI, ILEGOSetSuggestionServiceSettings suggestionServiceSettings) : base(data, setsAPI, suggestionServiceSettings)
        {
        }
        
        protected override async UniTask<LEGOSetListResponseDTO> GetSetsInternalAsync(int page, int pageSize, LEGOSetQueryParameters param)
        {
            // With CompleteFilter set, the configured minimum ratio of non-missing parts is sent
            // as a filter; otherwise 0 is passed.
            var partPresenceRatio = param.CompleteFilter ? Settings.MinPartNotMissingRatio : 0;

            var request = await SetsAPI.GetPopularLEGOSetsAsync(page, pageSize, CategoryName,
                param.SortType.ToBFFLEGOSetSortType(), param.SortOrder.ToBFFSortOrder(), partPresenceRatio, param.TextFilter);

            // Any status other than 200 OK, even another 2xx code, raises a
            // StudioWebServiceException with the status and error text instead of returning data.
            if (request.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new StudioWebServiceException("Failed to get sets.", request.StatusCode, request.ErrorText);
            }
            return request.Data;
        }
    }
}
