/*
 * Client for a pricing and item-catalog service that is authenticated by an API key in the query
 * string. Price guides are fetched with a POST whose JSON body is the colored item list. Subset,
 * physical and known-color data all use GET on the same items path, with the items serialized to
 * JSON inside a query parameter and an optional subresource value. Every call unwraps a reply
 * envelope and returns its payload only when the meta code is 200 OK. Exceptions are logged and
 * swallowed, so callers see null or default on any failure.
 */
using System;
using System.Net;
using UnityEngine;
using Cysharp.Threading.Tasks;
using System.Collections.Generic;

using Studio.NorveVik.API;
using Studio.NorveVik.Json;
using Studio.NorveVik.Enums;
using Studio.NorveVik.Models;
using Studio.NorveVik.Models.Affiliate;
using WebRequest = Studio.DRAVILIX.Request.WebRequest;

namespace Studio.NorveVik
{
    public class AffiliateAPI : IAffiliateAPI
    {
        private readonly IAffiliateAPISettings _apiSettings;

        public AffiliateAPI(IAffiliateAPISettings apiSettings)
        {
            _apiSettings = apiSettings;

            PriviNexRequestDefaults.SetupDefaults();
        }

        public async UniTask<PriceGuide[]> GetPriceGuidesAsync(ColoredItem[] coloredItems, BLVATType vatType = BLVATType.Default)
        {
            // The VAT type is sent as its integer enum value.
            string url = $"{_apiSettings.BaseUrl}{_apiSettings.PriceGuidePath}?api_key={_apiSettings.APIKey}&vat_type={(int)vatType}";
            using (var webRequest = WebRequest.PostRequest(url))
            {
                try
                {
                    webRequest.SetContentFromObjectAsJson(coloredItems);
                    var response = await webRequest.SendRequestForJsonAsync<GenericJsonResponse<PriceGuide[]>>();
                    // A non-OK code inside the reply envelope counts as failure even when the
                    // request itself completed.
                    if (response.Data.Meta.Code != HttpStatusCode.OK)
                    {
                        return null;
                    }

                    return response.Data.Data;
                }
                catch (Exception e)
                {
                    // Ignore any errors
                    Debug.LogError(e);
                    Debug.LogError(e.StackTrace);
                }

                // Reached only after an exception has been logged.
                return null;
            }
        }

        public async UniTask<SubsetInfo[]> GetSubsetInfoAsync(ItemRequest[] requests, bool breakMinifigs = true, bool breakParts = true, bool breakSubsets = false, bool includeCounterparts = false)
        {
            var url = _apiSettings.BaseUrl + _apiSettings.StudioItemsPath;
            // bool.ToString() yields "True" or "False", so defaults send break_minifigs=True and
            // break_subsets=False.
            var param = new Dictionary<string, string>
            {
                { "items", JsonHelper.Serialize(requests) },
                { "api_key", _apiSettings.APIKey },
                { "subresource", "subsets" },
                { "break_minifigs", breakMinifigs.ToString() },
                { "break_parts", breakParts.ToString() },
                { "break_subsets", breakSubsets.ToString() },
                { "include_counterparts", includeCounterparts.ToString() }
            };

            return await RequestGetAsync<SubsetInfo[]>(UrlHelper.AddQueryParamsToURL(url, param));
        }

        public async UniTask<ItemPhysicalInfo[]> GetItemsPhysicalDataAsync(ItemRequest[] items)
        {
            var url = _apiSettings.BaseUrl + _apiSettings.StudioItemsPath;
            var param = new Dictionary<string, string>
            {
                { "items", JsonHelper.Serialize(items) },
                { "api_key", _apiSettings.APIKey }
            };

            // Same path and items parameter as the other two lookups, but with no subresource
            // parameter.
            return await RequestGetAsync<ItemPhysicalInfo[]>(UrlHelper.AddQueryParamsToURL(url, param));
        }

        public async UniTask<ItemKnownColors[]> GetKnownColorsAsync(ItemRequest[] items)
        {
            var url = _apiSettings.BaseUrl + _apiSettings.StudioItemsPath;
            var param = new Dictionary<string, string>
            {
                { "items", JsonHelper.Serialize(items) },
                { "api_key", _apiSettings.APIKey },
                { "subresource", "colors" }
            };

            return await RequestGetAsync<ItemKnownColors[]>(UrlHelper.AddQueryParamsToURL(url, param));
        }

        /// <summary>
        /// Static because it uses no instance state; all three GET lookups share it.
        /// </summary>
        static async UniTask<T> RequestGetAsync<T>(string url)
        {
            using (var webRequest = WebRequest.GetRequest(url))
            {
                try
                {
                    var response = await webRequest.SendRequestForJsonAsync<GenericJsonResponse<T>>();

                    // For the array types used here, default is null.
                    return response.Data.Meta.Code != HttpStatusCode.OK ? default : response.Data.Data;
                }
                catch (Exception e)
                {
                    // Ignore any errors
                    Debug.LogError(e);
                }

                return default;
            }
        }
    }
}
