/*
 * Client for an account web service. It logs in with credentials or a bearer access token and
 * stores the returned session in the shared session settings. That session id is then placed in
 * the query string of file uploads and wanted-list XML uploads, and it is also used when looking
 * up item ids by number. Most calls go through one helper that builds a form-url-encoded POST with
 * fixed headers and a seven-second timeout, then reads the JSON reply. The wanted-list call
 * returns null until login has set both the user and the session id.
 */
using IO = System.IO;
using System.Text;
using UnityEngine;
using System.Net.Http;
using Cysharp.Threading.Tasks;

using Studio.NorveVik.API;
using Studio.NorveVik.Models.Account;
using Studio.NorveVik.Models.Wanted;
using Studio.NorveVik.Settings;
using Studio.NorveVik.Json;
using WebRequest = Studio.DRAVILIX.Request.WebRequest;

namespace Studio.NorveVik
{
    public class AccountAPI : IPartKeyRetriever, IAccountAPI
    {
        // MARK: Types
        
        private const int k_AccountTimeoutInSeconds = 7;  // 7 Seconds

        // MARK: Properties

        private readonly IAccountAPISettings _apiSettings;
        private readonly ISessionSettings _sessionSettings;
        
        // MARK: Life-Cycle

        public AccountAPI(IAccountAPISettings apiSettings, ISessionSettings sessionSettings)
        {
            _apiSettings = apiSettings;
            _sessionSettings = sessionSettings;
            
            // Applies the shared request defaults each time an instance is built; the affiliate
            // and analytics clients call it too.
            PriviNexRequestDefaults.SetupDefaults();
        }
        
        // MARK: IPartKeyRetriever
        
        public async UniTask<string> GetKeyForId(string partId)
        {
            // Resolves a part id through the item-number lookup, giving null when the service
            // reports no item.
            return await GetItemIdAsync(partId);
        }
        
        // MARK: Interface

        public async UniTask<UploadFileResponse> UploadFileAsync(IO.Stream stream, string filename, string type = null)
        {
            // The session id goes into the query unescaped, while the filename is escaped, so "a
            // b.io" becomes "a%20b.io".
            string url = $"{_apiSettings.BaseUrl}{_apiSettings.FileOperationPath}?_blsession=off&action=upload&sessionid={_sessionSettings.SessionId}&filename={System.Uri.EscapeDataString(filename)}";

            // The type parameter is appended only when non-empty, so null and "" both leave it
            // out.
            if (!string.IsNullOrEmpty(type))
            {
                url = url + "&type=" + System.Uri.EscapeDataString(type);
            }
            
            // Unlike the form-encoded helper, this request sets no TimeoutInSeconds and sends
            // multipart form data.
            using (var webRequest = WebRequest.PostRequest(url))
            {
                webRequest.Headers.Add("Origin", "http://alpha.partshub.example");
                webRequest.Headers.Add("Referer", "https:/studio.partshub.example/studio.app");
                webRequest.Headers.Add("Accept-Encoding", "gzip, deflate");
                webRequest.Headers.Add("Accept-Language", "en-US,en;q=0.8,ko;q=0.6");
                webRequest.KeepAlive = true;
                
                var formContent = new MultipartFormDataContent();

                webRequest.Content = formContent;

                var streamContent = new StreamContent(stream);
                // The file travels in a single part named "0" with the given filename.
                // StreamContent reads the stream while the request is sent, so the caller's stream
                // must stay open until the await completes.
                formContent.Add(streamContent, "0", filename);
                streamContent.Headers.Add("Content-Type", "application/octet-stream");

                // Send Request
                var response = await webRequest.SendRequestForJsonAsync<UploadFileResponse>();
                return response.Data;
            }
        }
        
        public async UniTask<AddToWantedListResponse> AddItemsToWantedListAsync(string modelName, WantedXMLResult wantedXML)
        {
            // There are two gates: this one requires a logged-in user and the private overload
            // requires a session id. If either is missing, the result is null.
            if (_sessionSettings.LoggedInUser == null)
            {
                return null;
            }

            var response = await AddItemsToWantedListAsync(wantedXML);

            // A reply without a token can't form the completion URL, so it is treated as a
            // failure.
            if (response == null || string.IsNullOrEmpty(response.Token))
            {
                return null;
            }
            
            // Builds the follow-up URL from the session id, the escaped model name and the escaped
            // token; for example, model "My Car" gives modelname=My%20Car.
            response.CompleteUploadUrl = $"{_apiSettings.BaseUrl}{_apiSettings.WantedUploadPath}?" +
                $"sessionid={_sessionSettings.SessionId}" +
                $"&modelname={System.Uri.EscapeDataString(modelName)}" +
                $"&token={System.Uri.EscapeDataString(response.Token)}";
            
            return response;
        }

        public async UniTask<LoginResponse> LoginAsync(string username, string password, string machineId = null)
        {
            if (string.IsNullOrEmpty(machineId))
            {
                // Falls back to this device's identifier when no machine id is supplied.
                machineId = SystemInfo.deviceUniqueIdentifier;
            }
            
            string url = _apiSettings.BaseUrl + _apiSettings.LoginPath;
            // Form body with each value escaped; for_bellemex is always sent as true.
            string contents =   $"userid={System.Uri.EscapeDataString(username)}" +
                                $"&password={System.Uri.EscapeDataString(password)}" +
                                $"&for_bellemex=true" +
                                $"&mid={System.Uri.EscapeDataString(machineId)}";

            var response = await PostRequestToPriviNexAsync<LoginResponse>(url, contents);
            // Only a reply carrying a non-empty session id updates the settings. A null reply, an
            // empty id or missing settings return the reply unchanged.
            if (_sessionSettings == null || response?.SessionId is not { Length: > 0 })
            {
                return response;
            }
            
            _sessionSettings.LoggedInUser = response?.User;
            _sessionSettings.SessionId = response?.SessionId;
            
            return response;
        }
        
        public async UniTask<LoginResponse> LoginWithLEGOAccessTokenAsync(string accessToken)
        {
            // The path is used as the whole URL, without the base URL, and a null path becomes an
            // empty string.
            string url = _apiSettings.LoginWithLEGOAccessTokenPath ?? "";
            
            // Sends a JSON body with bearer-token and API-key headers instead of going through the
            // form-encoded helper.
            var response = await SetupLoginWithAccessTokenPostRequestToPriviNex(url, accessToken).SendRequestForJsonAsync<LoginResponse>();
            
            var responseData = response.Data;
            if (_sessionSettings == null)
            {
                return responseData;
            }

            // Only the session id is stored here, and it is overwritten even when the reply lacks
            // one; LoggedInUser keeps its previous value.
            _sessionSettings.SessionId = responseData?.SessionId;

            return responseData;
        }
        
        public async UniTask<string> GetItemIdAsync(string itemNumber)
        {
            string url = _apiSettings.BaseUrl + _apiSettings.GetItemPath;
            // Looks up a part (itemType=P) by its item number.
            string contents = "itemType=P&itemNo=" + System.Uri.EscapeDataString(itemNumber);
            
            var response = await PostRequestToPriviNexAsync<ItemResponse>(url, contents);
            // A negative ReturnCode and an empty ItemId both mean "not found" and give null.
            if (response == null || response.ReturnCode < 0 || string.IsNullOrEmpty(response.ItemId))
            {
                return null;
            }
            
            return response.ItemId;
        }

        // MARK: Private Methods

        private async UniTask<AddToWantedListResponse> AddItemsToWantedListAsync(WantedXMLResult wantedXML)
        {
            if (string.IsNullOrEmpty(_sessionSettings.SessionId))
            {
                return null;
            }

            string url = $"{_apiSettings.BaseUrl}{_apiSettings.FileOperationPath}?_blsession=off&action=uploadxml&sessionid={_sessionSettings.SessionId}";
            // WebUtility.UrlEncode turns spaces into '+', the form convention, unlike the
            // EscapeDataString calls elsewhere, which give "%20".
            string contents = "xml=" + System.Net.WebUtility.UrlEncode(wantedXML.XML);
            
            var response = await PostRequestToPriviNexAsync<AddToWantedListResponse>(url, contents);
            if (response == null)
            {
                return null;
            }

            // Copies onto the reply the count of parts the XML could not identify, so callers can
            // report it.
            response.NumberOfUnknownItems = wantedXML.NumberOfUnknownParts;
            
            return response;
        }

        /// <summary>
        /// Disposes the request once the JSON reply is read and returns only its Data, which may be
        /// null.
        /// </summary>
        private async UniTask<T> PostRequestToPriviNexAsync<T>(string url, string contents) where T : class
        {
            using (var webRequest = SetupPostRequestToPriviNex(url, contents))
            {
                var response = await webRequest.SendRequestForJsonAsync<T>();
                return response.Data;
            }
        }
        
        private async UniTask<string> PostRequestToPriviNexAsync(string url, string contents)
        {
            using (var webRequest = SetupPostRequestToPriviNex(url, contents))
            {
                // Send Request
                var response = await webRequest.SendRequestForStringAsync();
                return response.Data;
            }
        }

        private WebRequest SetupPostRequestToPriviNex(string url, string contents)
        {
            var webRequest = WebRequest.PostRequest(url);
            // Every form-encoded account call shares this seven-second limit.
            webRequest.TimeoutInSeconds = k_AccountTimeoutInSeconds;
            webRequest.SetContentFormUrlEncodedFromString(contents);
            
            // Headers
            webRequest.Headers.Add("Origin", "http://alpha.partshub.example");
            webRequest.Headers.Add("Referer", "https:/studio.partshub.example/studio.app");
            webRequest.Headers.Add("Accept-Encoding", "gzip, deflate");
            webRequest.Headers.Add("Accept-Language", "en-US,en;q=0.8,ko;q=0.6");

            return webRequest;
        }
        
        private WebRequest SetupLoginWithAccessTokenPostRequestToPriviNex(string url, string accessToken)
        {
            var webRequest = WebRequest.PostRequest(url);
            webRequest.TimeoutInSeconds = k_AccountTimeoutInSeconds;
            
            // Headers
            webRequest.Headers.Add("Accept", "application/json");
            webRequest.Headers.Add("Authorization", $"Bearer {accessToken}");
            webRequest.Headers.Add("x-privinex-api-key", _apiSettings.NorveVikKey);
            // Fixed JSON body; its Content-Type is then replaced with application/json.
            webRequest.Content = new StringContent("{ \"machineId\": \"studio\" }");
            webRequest.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            return webRequest;
        }
    }
}
