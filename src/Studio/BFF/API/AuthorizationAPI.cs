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
    public class AuthorizationAPI : IAuthorizationAPI
    {
        /// <summary>
        /// Every request is sent through this client, and it is given the same configuration object
        /// that supplies the endpoint URLs.
        /// </summary>
        private readonly IAPIClient _apiClient;
        private readonly IStudioBFFAPIConfiguration _configuration;

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthorizationAPI"/> class
        /// using Configuration object
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public AuthorizationAPI(IAPIClient apiClient, IStudioBFFAPIConfiguration configuration)
        {
            // A null client or configuration is rejected here, so later calls can use both fields
            // without checking them again.
            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        /// <summary>
        /// Retrieves the IDP authorization Uri.
        /// </summary>
        /// <exception cref="Studio.Common.Client.APIException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task&lt;AuthorizationUriResponseDTO&gt;</returns>
        public async Cysharp.Threading.Tasks.UniTask<APIResponse<AuthorizationUriResponseDTO>> GetAuthorizationUriAsync(string redirectUri, CancellationToken cancellationToken = default)
        {
            // verify the required parameter 'redirectUri' is set
            if (redirectUri == null)
                throw new APIException(400, "Missing required parameter 'redirectUri' when calling AuthorizationAPI->GetAuthorizationUri");

            // Each call builds its own options object, so headers and query values never leak from
            // one request into another.
            RequestOptions localVarRequestOptions = new RequestOptions();

            // A GET with no body declares no content types, so the Content-Type header is normally
            // left off.
            string[] _contentTypes = new string[] {
            };

            // to determine the Content-Type header
            string localVarHttpContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            // The header is added only when a content type was selected; an empty list must not
            // produce an empty header.
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // Only JSON is accepted, because the response is read as a typed DTO.
            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Accept header
            string localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);



            // The redirect address goes in the query string, not the body, so the server gets the
            // literal value the caller passed. An empty string passes the null check above and is
            // still sent.
            localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "redirectUri", redirectUri, _configuration));

            // make the HTTP request
            var localVarUri = _configuration.GetAuthorizationUriUrl;
            // This request carries no Authorization header, so it can be made before any token
            // exists, as the sign-in flow needs.
            var localVarRequestMethod = HttpMethod.Get;

            // The response is awaited here; a failed call surfaces as the exception listed in the
            // summary, not as a null result.
            var localVarResponse = await _apiClient.RequestAsync<AuthorizationUriResponseDTO>(localVarUri, localVarRequestMethod, localVarRequestOptions, _configuration, cancellationToken);
            return localVarResponse;
        }

        /// <summary>
        /// Retrieves the IDP login configuration.
        /// </summary>
        /// <exception cref="Studio.Common.Client.APIException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task&lt;LoginConfigurationResponseDTO&gt;</returns>
        public async Cysharp.Threading.Tasks.UniTask<APIResponse<LoginConfigurationResponseDTO>> GetLoginConfigurationAsync(CancellationToken cancellationToken = default)
        {
            // No parameters and no bearer token are added, so this call works before the client
            // has any token.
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


            // make the HTTP request
            var localVarUri = _configuration.GetLoginConfigurationUrl;
            // This is a plain GET with only an Accept header.
            var localVarRequestMethod = HttpMethod.Get;

            var localVarResponse = await _apiClient.RequestAsync<LoginConfigurationResponseDTO>(localVarUri, localVarRequestMethod, localVarRequestOptions, _configuration, cancellationToken);
            return localVarResponse;
        }

        /// <summary>
        /// Creates an anonymous token for the client.
        /// </summary>
        /// <exception cref="Studio.Common.Client.APIException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task&lt;AuthTokenResponseDTO&gt;</returns>
        public async Cysharp.Threading.Tasks.UniTask<APIResponse<AuthTokenResponseDTO>> PostCreateAnonymousTokenAsync(CancellationToken cancellationToken = default)
        {
            // The anonymous token request has no body and no Authorization header, because it is
            // how a client first gets a token.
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


            // make the HTTP request
            var localVarUri = _configuration.PostCreateAnonymousTokenUrl;
            // POST is used even though there is no body, so Data stays unset.
            var localVarRequestMethod = HttpMethod.Post;

            var localVarResponse = await _apiClient.RequestAsync<AuthTokenResponseDTO>(localVarUri, localVarRequestMethod, localVarRequestOptions, _configuration, cancellationToken);
            return localVarResponse;
        }

        /// <summary>
        /// Creates a logged-in token for the client.
        /// </summary>
        /// <exception cref="Studio.Common.Client.APIException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task&lt;AuthTokenResponseDTO&gt;</returns>
        public async Cysharp.Threading.Tasks.UniTask<APIResponse<AuthTokenResponseDTO>> PostCreateLoggedInTokenAsync(AuthorizationRequestDTO authorizationRequestDTO, CancellationToken cancellationToken = default)
        {
            // verify the required parameter 'authorizationRequestDTO' is set
            if (authorizationRequestDTO == null)
                throw new APIException(400, "Missing required parameter 'authorizationRequestDTO' when calling AuthorizationAPI->PostCreateLoggedInToken");

            // A null request object is rejected before anything is sent; the server still
            // validates its fields.
            RequestOptions localVarRequestOptions = new RequestOptions();

            // The listed JSON types decide the Content-Type of the body set below.
            string[] _contentTypes = new string[] {
                "application/json",
                "text/json",
                "application/*+json"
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

            // The DTO is set as the request data for the client to serialize, so Content-Type must
            // agree with the list above.
            localVarRequestOptions.Data = authorizationRequestDTO;

            // make the HTTP request
            var localVarUri = _configuration.PostCreateLoggedInTokenUrl;
            // No bearer token is attached, because this call is what produces a signed-in token.
            var localVarRequestMethod = HttpMethod.Post;

            var localVarResponse = await _apiClient.RequestAsync<AuthTokenResponseDTO>(localVarUri, localVarRequestMethod, localVarRequestOptions, _configuration, cancellationToken);
            return localVarResponse;
        }

        /// <summary>
        /// Refresh the current token using the provided refresh token for the client.
        /// </summary>
        /// <exception cref="Studio.Common.Client.APIException">Thrown when fails to make API call</exception>
        /// <param name="refreshTokenRequestDTO"> (optional)</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Task&lt;AuthTokenResponseDTO&gt;</returns>
        public async Cysharp.Threading.Tasks.UniTask<APIResponse<AuthTokenResponseDTO>> PostRefreshTokenAsync(RefreshTokenRequestDTO refreshTokenRequestDTO = default, CancellationToken cancellationToken = default)
        {
            // The refresh request is optional. A null value is sent as the request data with no
            // check, and the server decides how to answer it.
            RequestOptions localVarRequestOptions = new RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json",
                "text/json",
                "application/*+json"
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

            // The refresh token travels in the body, not in an Authorization header, so an expired
            // access token does not block the refresh.
            localVarRequestOptions.Data = refreshTokenRequestDTO;

            // make the HTTP request
            var localVarUri = _configuration.PostRefreshTokenUrl;
            // No bearer header is added here either; the refresh token in the body is the only
            // credential.
            var localVarRequestMethod = HttpMethod.Post;

            var localVarResponse = await _apiClient.RequestAsync<AuthTokenResponseDTO>(localVarUri, localVarRequestMethod, localVarRequestOptions, _configuration, cancellationToken);
            return localVarResponse;
        }

    }
}
