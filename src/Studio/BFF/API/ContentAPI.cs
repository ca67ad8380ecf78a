/*
 * Fetches four kinds of content from the backend with GET requests: critical notifications,
 * external links, featured items and feedback notifications. Each method first rejects null string
 * arguments with an APIException carrying 400, then builds a fresh RequestOptions with Accept and
 * optional Content-Type headers. It then awaits the configuration's authorization step, adds its
 * arguments as query parameters and attaches a bearer token if one is available. Finally it sends
 * through the shared API client to a URL read from the configuration. The configuration object is
 * passed to parameter formatting and to the client as well, so it drives URLs, token and request
 * settings together.
 */
using Studio.Common.Client;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Studio.BFF.Model;

namespace Studio.BFF.API
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public class ContentAPI : IContentAPI
    {
        /// <summary>
        /// Shared transport for every call in this class; each method hands it the URL, verb,
        /// options and configuration and returns its APIResponse unchanged.
        /// </summary>
        private readonly IAPIClient _apiClient;
        /// <summary>
        /// Supplies per-endpoint URLs, the access token read after PrepareAuthorizationAsync, and
        /// settings passed into ClientUtils and the API client, so one instance shapes every
        /// request this class makes.
        /// </summary>
        private readonly IStudioBFFAPIConfiguration _configuration;

        /// <summary>
        /// Initializes a new instance of the <see cref="ContentAPI"/> class
        /// using Configuration object
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public ContentAPI(IAPIClient apiClient, IStudioBFFAPIConfiguration configuration)
        {
            // Null is rejected here so the methods can dereference both fields without checks;
            // construction fails with ArgumentNullException naming the missing argument.
            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
            // Same null rule as the client, with the configuration's own parameter name in the
            // exception.
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        /// <summary>
        /// Retrieves critical notifications.
        /// </summary>
        /// <exception cref="Studio.Common.Client.APIException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task&lt;NotificationsResponseDTO&gt;</returns>
        public async Cysharp.Threading.Tasks.UniTask<APIResponse<NotificationsResponseDTO>> GetCriticalNotificationsAsync(AppTypeDTO appType, string appVersion, OSTypeDTO osType, string osVersion, string locale, CancellationToken cancellationToken = default)
        {
            // verify the required parameter 'appVersion' is set
            if (appVersion == null)
                throw new APIException(400, "Missing required parameter 'appVersion' when calling ContentAPI->GetCriticalNotifications");

            // verify the required parameter 'osVersion' is set
            if (osVersion == null)
                throw new APIException(400, "Missing required parameter 'osVersion' when calling ContentAPI->GetCriticalNotifications");

            // verify the required parameter 'locale' is set
            if (locale == null)
                throw new APIException(400, "Missing required parameter 'locale' when calling ContentAPI->GetCriticalNotifications");

            // Options are created only after the null checks, so a missing argument throws before
            // any authorization work or network call; a new instance per call keeps headers and
            // query values from leaking between requests.
            RequestOptions localVarRequestOptions = new RequestOptions();

            // Empty because these GET requests carry no body; whether a Content-Type header is
            // sent then depends entirely on what the selector returns for an empty list.
            string[] _contentTypes = new string[] {
            };

            // to determine the Content-Type header
            string localVarHttpContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            // The header is added only for a non-null selection, so a null result simply leaves
            // Content-Type off rather than adding a null value.
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // JSON is the only accepted response type, matching the DTO the client deserializes
            // into.
            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Accept header
            string localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(_accepts);
            // Same guard as for Content-Type: a null selection sends no Accept header.
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // Awaited before the token is read below, so whatever this step does to the
            // configuration is in place by the time AccessToken is checked.
            await _configuration.PrepareAuthorizationAsync();
            // Query parameters are added in a fixed order: appType, appVersion, osType, osVersion,
            // locale. appType and osType are not null-checked like the three strings, and the
            // empty collection format string is passed for every parameter.
            localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "appType", appType, _configuration));
            localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "appVersion", appVersion, _configuration));
            localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "osType", osType, _configuration));
            localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "osVersion", osVersion, _configuration));
            localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "locale", locale, _configuration));
            // The bearer header is added only when the token is non-empty and no Authorization
            // header is present yet, so an existing header is kept; with token "abc" the header
            // becomes "Bearer abc", and with a null or empty token the request goes out without
            // one.
            if (!String.IsNullOrEmpty(this._configuration.AccessToken) && localVarRequestOptions.HeaderParameters.ContainsKey("Authorization") == false)
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this._configuration.AccessToken);

            // make the HTTP request
            var localVarUri = _configuration.GetCriticalNotificationsUrl;
            // All four endpoints in this class use GET.
            var localVarRequestMethod = HttpMethod.Get;

            // The request task is started here and awaited on return, so any exception from the
            // client surfaces at that await.
            var localVarResponse = _apiClient.RequestAsync<NotificationsResponseDTO>(localVarUri, localVarRequestMethod, localVarRequestOptions, _configuration, cancellationToken);

            // The client's APIResponse is returned as is; status and error handling are left to
            // the caller and the client.
            return await localVarResponse;

        }

        /// <summary>
        /// Retrieves external links that can be used in various UI elements.
        /// </summary>
        /// <exception cref="Studio.Common.Client.APIException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task&lt;ExternalLinksResponseDTO&gt;</returns>
        public async Cysharp.Threading.Tasks.UniTask<APIResponse<ExternalLinksResponseDTO>> GetExternalLinksAsync(string locale, CancellationToken cancellationToken = default)
        {
            // verify the required parameter 'locale' is set
            if (locale == null)
                throw new APIException(400, "Missing required parameter 'locale' when calling ContentAPI->GetExternalLinks");

            // Only locale is validated and sent for this endpoint, so no app or OS details
            // accompany the request.
            RequestOptions localVarRequestOptions = new RequestOptions();

            string[] _contentTypes = new string[] {
            };

            // to determine the Content-Type header
            string localVarHttpContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Accept header
            string localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // Authorization is prepared before the token check below, in the same order as the
            // other methods.
            await _configuration.PrepareAuthorizationAsync();
            // Locale is the single query parameter, formatted through the configuration like the
            // others.
            localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "locale", locale, _configuration));
            // Same token rule: non-empty token and no existing Authorization header, otherwise no
            // bearer header.
            if (!String.IsNullOrEmpty(this._configuration.AccessToken) && localVarRequestOptions.HeaderParameters.ContainsKey("Authorization") == false)
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this._configuration.AccessToken);

            // make the HTTP request
            var localVarUri = _configuration.GetExternalLinksUrl;
            var localVarRequestMethod = HttpMethod.Get;

            // Started and then awaited, so failures from the client appear at the return.
            var localVarResponse = _apiClient.RequestAsync<ExternalLinksResponseDTO>(localVarUri, localVarRequestMethod, localVarRequestOptions, _configuration, cancellationToken);

            return await localVarResponse;

        }

        /// <summary>
        /// Retrieves featured items.
        /// </summary>
        /// <exception cref="Studio.Common.Client.APIException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task&lt;FeaturedItemsResponseDTO&gt;</returns>
        public async Cysharp.Threading.Tasks.UniTask<APIResponse<FeaturedItemsResponseDTO>> GetFeaturedItemsAsync(AppTypeDTO appType, string appVersion, OSTypeDTO osType, string osVersion, string locale, CancellationToken cancellationToken = default)
        {
            // verify the required parameter 'appVersion' is set
            if (appVersion == null)
                throw new APIException(400, "Missing required parameter 'appVersion' when calling ContentAPI->GetFeaturedItems");

            // verify the required parameter 'osVersion' is set
            if (osVersion == null)
                throw new APIException(400, "Missing required parameter 'osVersion' when calling ContentAPI->GetFeaturedItems");

            // verify the required parameter 'locale' is set
            if (locale == null)
                throw new APIException(400, "Missing required parameter 'locale' when calling ContentAPI->GetFeaturedItems");

            // Built only after appVersion, osVersion and locale pass their null checks.
            RequestOptions localVarRequestOptions = new RequestOptions();

            string[] _contentTypes = new string[] {
            };

            // to determine the Content-Type header
            string localVarHttpContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Accept header
            string localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // Must stay before the AccessToken read so that the token checked below is current.
            await _configuration.PrepareAuthorizationAsync();
            // Same five parameters in the same order as the critical notifications request,
            // differing only in the target URL and response type.
            localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "appType", appType, _configuration));
            localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "appVersion", appVersion, _configuration));
            localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "osType", osType, _configuration));
            localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "osVersion", osVersion, _configuration));
            localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "locale", locale, _configuration));
            // A missing or empty token sends the request unauthenticated rather than failing here.
            if (!String.IsNullOrEmpty(this._configuration.AccessToken) && localVarRequestOptions.HeaderParameters.ContainsKey("Authorization") == false)
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this._configuration.AccessToken);

            // make the HTTP request
            var localVarUri = _configuration.GetFeaturedItemsUrl;
            var localVarRequestMethod = HttpMethod.Get;

            // Deserialized as FeaturedItemsResponseDTO by the client.
            var localVarResponse = _apiClient.RequestAsync<FeaturedItemsResponseDTO>(localVarUri, localVarRequestMethod, localVarRequestOptions, _configuration, cancellationToken);

            return await localVarResponse;

        }

        /// <summary>
        /// Retrieves feedback notifications.
        /// </summary>
        /// <exception cref="Studio.Common.Client.APIException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task&lt;FeedbackNotificationsResponseDTO&gt;</returns>
        public async Cysharp.Threading.Tasks.UniTask<APIResponse<FeedbackNotificationsResponseDTO>> GetFeedbackNotificationsAsync(AppTypeDTO appType, string appVersion, OSTypeDTO osType, string osVersion, string locale, CancellationToken cancellationToken = default)
        {
            // verify the required parameter 'appVersion' is set
            if (appVersion == null)
                throw new APIException(400, "Missing required parameter 'appVersion' when calling ContentAPI->GetFeedbackNotifications");

            // verify the required parameter 'osVersion' is set
            if (osVersion == null)
                throw new APIException(400, "Missing required parameter 'osVersion' when calling ContentAPI->GetFeedbackNotifications");

            // verify the required parameter 'locale' is set
            if (locale == null)
                throw new APIException(400, "Missing required parameter 'locale' when calling ContentAPI->GetFeedbackNotifications");

            // Created after the three required strings are checked, so null input never reaches
            // the client.
            RequestOptions localVarRequestOptions = new RequestOptions();

            string[] _contentTypes = new string[] {
            };

            // to determine the Content-Type header
            string localVarHttpContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Accept header
            string localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // Same ordering requirement: prepare authorization, then read the token.
            await _configuration.PrepareAuthorizationAsync();
            // Identical parameter set and order to the featured items and critical notifications
            // calls.
            localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "appType", appType, _configuration));
            localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "appVersion", appVersion, _configuration));
            localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "osType", osType, _configuration));
            localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "osVersion", osVersion, _configuration));
            localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "locale", locale, _configuration));
            // An Authorization header already present in the options wins over the configured
            // token.
            if (!String.IsNullOrEmpty(this._configuration.AccessToken) && localVarRequestOptions.HeaderParameters.ContainsKey("Authorization") == false)
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this._configuration.AccessToken);

            // make the HTTP request
            var localVarUri = _configuration.GetFeedbackNotificationsUrl;
            var localVarRequestMethod = HttpMethod.Get;

            // Result type FeedbackNotificationsResponseDTO; the URL comes from
            // GetFeedbackNotificationsUrl.
            var localVarResponse = _apiClient.RequestAsync<FeedbackNotificationsResponseDTO>(localVarUri, localVarRequestMethod, localVarRequestOptions, _configuration, cancellationToken);

            // Awaiting here rethrows any client exception to the caller of this method.
            return await localVarResponse;

        }

    }
}
