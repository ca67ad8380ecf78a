/*
 * Searches the logged-in user's wanted lists on the server. Two public entry points, one without
 * and one with store results, both feed a single private method. That method turns the item
 * filters, the sort and paging settings and the optional store filters into URL query parameters,
 * appends the session id and posts the request. The JSON response is parsed into a search result.
 * Failures inside the request step are logged and give a null result, while a missing login throws
 * before any request is made.
 */
using System;
using System.Globalization;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Studio.NorveVik.Enums;
using Studio.NorveVik.Enums.Catalog;
using Studio.NorveVik.Enums.Gallery;
using Studio.NorveVik.Models.Wanted;
using Studio.NorveVik.Settings;
using Studio.NorveVik.Settings.Interfaces;
using Studio.NorveVik.API.Enums.Wanted;
using WebRequest = Studio.DRAVILIX.Request.WebRequest;

namespace Studio.NorveVik.API
{
    public class WantedListAPI : IWantedListAPI
    {
        private readonly IWantedListAPISettings _apiSettings;
        private readonly ISessionSettings _sessionSettings;

        public WantedListAPI(IWantedListAPISettings apiSettings, ISessionSettings sessionSettings)
        {
            _apiSettings = apiSettings;
            _sessionSettings = sessionSettings;
            
            // Each construction runs the request defaults setup before any search can be made.
            PriviNexRequestDefaults.SetupDefaults();
        }

        /// <summary>
        /// Runs the item search alone: the query carries showStores=0 and no store parameters. The
        /// result is null when the request step fails.
        /// </summary>
        public UniTask<WantedSearchResult> SearchWantedListsAsync(
            WantedItemFilters itemFilters,
            WantedItemSortType sortType = WantedItemSortType.ItemName,
            SortOrder sortOrder = SortOrder.Ascending,
            int page = 1,
            int pageSize = 25
        )
        {
            return SearchWantedListsInternalAsync(
                itemFilters,
                sortType,
                sortOrder,
                page,
                pageSize,
                includeStores: false,
                storeFilters: default,
                storeSortType: WantedStoreSortType.StoreName
            );
        }
        
        /// <summary>
        /// Runs the same search with showStores=1. storeSort is always sent, while the other store
        /// parameters are sent only when storeFilters is given.
        /// </summary>
        public UniTask<WantedSearchResult> SearchWantedListsWithStoresAsync(
            WantedItemFilters itemFilters,
            WantedItemSortType sortType = WantedItemSortType.ItemName,
            SortOrder sortOrder = SortOrder.Ascending,
            int page = 1,
            int pageSize = 25,
            WantedStoreFilters? storeFilters = null,
            WantedStoreSortType storeSortType = WantedStoreSortType.StoreName
        )
        {
            return SearchWantedListsInternalAsync(
                itemFilters,
                sortType,
                sortOrder,
                page,
                pageSize,
                includeStores: true,
                storeFilters,
                storeSortType
            );
        }
        
        /// <summary>
        /// Builds the query in a fixed order: sort, paging and showStores first, then each item
        /// filter that is set, then the store settings, then the session id. Every key is added at
        /// most once, so no Add call collides.
        /// </summary>
        private async UniTask<WantedSearchResult> SearchWantedListsInternalAsync(
            WantedItemFilters itemFilters,
            WantedItemSortType sortType,
            SortOrder sortOrder,
            int page,
            int pageSize,
            bool includeStores,
            WantedStoreFilters? storeFilters,
            WantedStoreSortType storeSortType
        )
        {
            // This check sits before the try block, so its exception reaches the caller instead of
            // being logged and turned into null.
            if (_sessionSettings.LoggedInUser == null)
            {
                throw new Exception("User must be logged in to search wanted list.");
            }

            var url = _apiSettings.BaseUrl + _apiSettings.SearchWantedListsPath;

            // Enum values are sent as their integer values and booleans as 1 or 0.
            var queryParams = new System.Collections.Generic.Dictionary<string, string>
            {
                { "sort", ((int) sortType).ToString() },
                { "sortDir", ((int) sortOrder).ToString() },
                { "page", page.ToString() },
                { "pageSize", pageSize.ToString() },
                { "showStores", includeStores ? "1" : "0" }
            };

            // Add the filters
            if (itemFilters.WantedListId != null)
            {
                queryParams.Add("wantedMoreID", itemFilters.WantedListId.Value.ToString());
            }

            if (itemFilters.OrderId != null)
            {
                queryParams.Add("orderID", itemFilters.OrderId.Value.ToString());
            }

            if (!string.IsNullOrEmpty(itemFilters.TextFilter))
            {
                queryParams.Add("q", itemFilters.TextFilter);
            }

            // Several types are joined with commas, so PART and SET give type=P,S. With no types,
            // the else branch sends A.
            if (itemFilters.ItemTypes is {Length: > 0})
            {
                queryParams.Add("type",
                    string.Join(",", itemFilters.ItemTypes.Select(t => t.Letter())));
            }
            else
            {
                queryParams.Add("type", "A"); //"A" for all
            }

            if (itemFilters.Categories is {Length: > 0})
            {
                queryParams.Add("cat",
                    string.Join(",", itemFilters.Categories));
            }

            if (itemFilters.YearReleased != null)
            {
                queryParams.Add("year", itemFilters.YearReleased.Value.ToString());
            }

            if (itemFilters.ColorId != null)
            {
                queryParams.Add("color", itemFilters.ColorId.Value.ToString());
            }

            // Comparing with default skips the enum's zero value, so that value never produces a
            // cond parameter.
            if (itemFilters.Condition != default)
            {
                queryParams.Add("cond", itemFilters.Condition.Letter());
            }

            if (itemFilters.MinPrice != null)
            {
                // The invariant culture keeps a dot as the decimal separator, so 12.5 is sent as
                // 12.5 even where the machine's culture uses a comma.
                queryParams.Add("minprice",
                    itemFilters.MinPrice.Value.ToString(CultureInfo.InvariantCulture));
            }

            if (itemFilters.MaxPrice != null)
            {
                queryParams.Add("maxprice",
                    itemFilters.MaxPrice.Value.ToString(CultureInfo.InvariantCulture));
            }

            if (itemFilters.MinQuantity != null)
            {
                queryParams.Add("minquant", itemFilters.MinQuantity.Value.ToString());
            }

            if (itemFilters.MaxQuantity != null)
            {
                queryParams.Add("maxquant", itemFilters.MaxQuantity.Value.ToString());
            }

            // Notify is sent as Y or N, unlike the 1/0 flags used elsewhere in this query.
            if (itemFilters.Notify != null)
            {
                queryParams.Add("notify", itemFilters.Notify.Value ? "Y" : "N");
            }
            
            if (includeStores)
            {
                queryParams.Add("storeSort", ((int)storeSortType).ToString());
                
                // When storeFilters is null, only storeSort is sent. The region goes out as its
                // integer value, and the country only when it is non-empty.
                if (storeFilters != null)
                {
                    queryParams.Add("showIncomplete", storeFilters.Value.ShowIncompleteStores ? "1" : "0");
                    queryParams.Add("showSuperlots", storeFilters.Value.ShowStoresWithSuperlots ? "1" : "0");
                    queryParams.Add("region", ((int)storeFilters.Value.StoreRegion).ToString());
                
                    if (!string.IsNullOrEmpty(storeFilters.Value.StoreCountryCode))
                    {
                        queryParams.Add("country", storeFilters.Value.StoreCountryCode);
                    }
                }
            }

            queryParams.Add("__studio_session_", _sessionSettings.SessionId);
            
            try
            {
                // Building the URL happens inside the try block, so an error here is also logged
                // and gives null.
                url = UrlHelper.AddQueryParamsToURL(url, queryParams);
                
                // The query travels in the URL of a POST request. The using block disposes the
                // request on return or on an exception.
                using (var request = WebRequest.PostRequest(url))
                {
                    var response =
                        await request.SendRequestForJsonAsync<WantedSearchResponse>();

                    // Only a failed response with status code -10 becomes an exception here. Other
                    // responses fall through to reading response.Data.Result.
                    if (!response.HadSuccessCode && response.StatusCode == -10)
                    {
                        throw new Exception(response.ResponseMessage);
                    }

                    return response.Data.Result;
                }
            }
            catch (Exception ex)
            {
                // Both the exception and its stack trace are logged, and execution falls through
                // to the null return.
                Debug.LogError(ex);
                Debug.LogError(ex.StackTrace);
            }
            
            return null;
        }
        
    }
}
