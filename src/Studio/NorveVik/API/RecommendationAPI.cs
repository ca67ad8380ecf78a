/*
 * Fetches recommended sets for the session's user. The constructor stores three settings objects,
 * and each call to GetMostWantedSetsAsync reads the URL, the session id and the logged-in user
 * from them afresh, so a login or logout between calls changes the next request. The request body
 * is posted together with the shared app token, and the parsed list is returned.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Studio.NorveVik.Models.Catalog;
using Studio.NorveVik.Models.Recommendation;
using Studio.NorveVik.Request;
using Studio.NorveVik.Settings;
using Studio.NorveVik.Settings.Interfaces;

namespace Studio.NorveVik.API
{
    /// <summary>
    /// Suggests sets for the current user, or anonymously when nobody is logged in.
    /// </summary>
    public class RecommendationAPI : IRecommendationAPI
    {
        private readonly INorveVikSharedSettings _sharedSettings;
        private readonly ISessionSettings _sessionSettings;
        private readonly IRecommendationAPISettings _recommendationAPISettings;
        
        public RecommendationAPI(
            INorveVikSharedSettings sharedSettings,
            ISessionSettings sessionSettings,
            IRecommendationAPISettings recommendationAPISettings)
        {
            _sharedSettings = sharedSettings;
            _sessionSettings = sessionSettings;
            _recommendationAPISettings = recommendationAPISettings;
        }

        /// <summary>
        /// count is copied into the request body unchanged, with no range check here.
        /// </summary>
        public async UniTask<IReadOnlyList<CatalogItemWithColor>> GetMostWantedSetsAsync(int count)
        {
            // The session id travels in the query string while the rest goes in the body.
            var url = $"{_recommendationAPISettings.RecommendedItemsURL}?__studio_session_={_sessionSettings.SessionId}";
            // With nobody logged in, UserId falls back to 0.
            var data = new RecommendedItemRequest()
            {
                Count = count,
                UserId = _sessionSettings.LoggedInUser?.UserNumber ?? 0
            };
            var response = await PriviNexRequestUtility.SendRESTAPIRequestAsync<List<CatalogItemWithColor>>(url, data, _sharedSettings.AppToken);
            // Only the Result part of the response reaches the caller.
            return response.Result;
        }
    }
}
