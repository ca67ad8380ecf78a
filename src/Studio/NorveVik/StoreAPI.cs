/*
 * Client for item endpoints. Public methods build a relative path from the item type name and item
 * number. RequestGetAsync adds the base URL and query parameters, creates an OAuth authorization
 * header for the final URL from the settings' consumer and token credentials, and sends a GET
 * through WebRequest. It then unwraps the JSON envelope. Any exception, or a meta code other than
 * OK, yields default instead of throwing.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Studio.NorveVik.Enums;
using Studio.NorveVik.Json;
using Studio.NorveVik.Models;
using Studio.NorveVik.Models.Affiliate;
using Studio.NorveVik.OAuth;
using UnityEngine;
using WebRequest = Studio.DRAVILIX.Request.WebRequest;

namespace Studio.NorveVik
{
    using Manager = OAuth.Manager;

    public class StoreAPI
    {
        private readonly IStoreAPISettings _apiSettings;

        public StoreAPI(IStoreAPISettings apiSettings)
        {
            _apiSettings = apiSettings;
            // Makes sure the shared clients have their headers and timeouts. Repeated construction
            // is harmless because SetupDefaults runs once.
            PriviNexRequestDefaults.SetupDefaults();
        }

        public async UniTask<ItemDetail> GetPriviNexItemAsync(BLItemType itemType, string itemNumber)
        {
            var url = $"/items/{itemType.Name()}/{itemNumber}";

            return await RequestGetAsync<ItemDetail>(url);
        }

        public async UniTask<SubsetList[]> GetSubsetAsync(BLItemType itemType, string itemNumber)
        {
            var type = itemType.Name();
            var url = $"/items/{type}/{itemNumber}/subsets";

            // Type and number are sent again as query parameters besides the path, giving BaseUrl
            // plus
            // "/items/{type}/{no}/subsets?type={type}&no={no}&box=false&instruction=false&break_minifigs=true&break_subsets=true".
            var requestParams = new Dictionary<string, string>
            {
                { "type", type },
                { "no", itemNumber },
                { "box", "false" },
                { "instruction", "false" },
                { "break_minifigs", "true" },
                { "break_subsets", "true" }
            };

            return await RequestGetAsync<SubsetList[]>(url, requestParams);
        }

        private async UniTask<T> RequestGetAsync<T>(string url, Dictionary<string, string> parameters = null)
        {
            url = _apiSettings.BaseUrl + url;
            try
            {
                if (parameters != null)
                {
                    // Parameters are appended here, before the authorization header is generated,
                    // so the header is computed from the complete URL.
                    url = UrlHelper.AddQueryParamsToURL(url, parameters);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                return default;
            }

            // A new Manager is made for every request, from the settings' four credential values.
            var oauth = new Manager(_apiSettings.ConsumerKey, _apiSettings.ConsumerSecret, _apiSettings.Token, _apiSettings.TokenSecret);
            var headerValue = oauth.GenerateAuthorizationHeader(url, "GET");

            using var webRequest = WebRequest.GetRequest(url);
            try
            {
                webRequest.Headers.Add("Authorization", headerValue);
                var responseData = await webRequest.SendRequestForJsonAsync<GenericJsonResponse<T>>();
                // Success is judged by the code in the response body's Meta, not by the transport
                // status. A non-OK code returns default without logging.
                if (responseData.Data.Meta.Code != System.Net.HttpStatusCode.OK)
                {
                    return default;
                }

                // The outer Data is the deserialized envelope, and its Data is the payload of type
                // T.
                return responseData.Data.Data;
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                return default;
            }
        }
    }
}
