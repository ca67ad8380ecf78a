using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Common.Client;
using Studio.Relay.Model;

namespace Studio.Relay.API
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public class RelayServiceAPI : IRelayServiceAPI
    {
        /// <summary>
        /// Both dependencies are set once in the constructor and are never null afterwards, so no
        /// method re-checks them.
        /// </summary>
        private readonly IAPIClient _apiClient;
        private readonly IStudioRelayAPIConfiguration _configuration;

        /// <summary>
        /// Initializes a new instance of the <see cref="RelayServiceAPI"/> class.
        /// </summary>
        /// <param name="apiClient"> an instance of API client </param>
        /// <param name="configuration"> an instance of configuration </param>
        /// <exception cref="ArgumentNullException"></exception>
        public RelayServiceAPI(IAPIClient apiClient, IStudioRelayAPIConfiguration configuration)
        {
            // A missing client or configuration fails here at construction rather than later on
            // the first request.
            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        /// <summary>
        /// Allows the web client to create a relay session
        /// </summary>
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="hostName">hostname of the Proxy Host (optional)</param>
        /// <param name="ipAddress"> (optional)</param>
        /// <param name="portNo"> (optional)</param>
        /// <param name="pwd"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (SessionInfoResponseDTO)</returns>
        public async UniTask<APIResponse<SessionInfoResponseDTO>> CreateSessionAsync(string hostName = default, string ipAddress = default, int? portNo = default, string pwd = default, CancellationToken cancellationToken = default)
        {
            RequestOptions localVarRequestOptions = new RequestOptions();

            // No request content types are declared, so a Content-Type header is added only if
            // SelectHeaderContentType still picks one from the empty list.
            string[] _contentTypes = new string[] { };
            var localVarContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarContentType);

            // The response is always parsed as JSON, so Accept asks for JSON only.
            var localVarAccepts = new String[] { "application/json" };
            var localVarAccept = ClientUtils.SelectHeaderAccept(localVarAccepts);
            if (localVarAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarAccept);

            // This must be awaited before AccessToken is read below, so the bearer header gets the
            // token it prepares.
            await _configuration.PrepareAuthorizationAsync();

            if (hostName != null)
                localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "hostName", hostName, _configuration));
            if (ipAddress != null)
                localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "ipAddress", ipAddress, _configuration));
            // portNo is nullable so that "not given" is left out, while 0 is still sent as a
            // value.
            if (portNo != null)
                localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "portNo", portNo, _configuration));
            if (pwd != null)
                localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "pwd", pwd, _configuration));
            // authentication (JWTBearer) required
            if (!String.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                // The header is added only when a token exists and no Authorization header is
                // already set. With an empty token the request is sent without credentials.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            // make the HTTP request

            var localVarResponse = await _apiClient.RequestAsync<SessionInfoResponseDTO>(_configuration.CreateSessionUrl, HttpMethod.Get, localVarRequestOptions, _configuration, cancellationToken);



            // The APIResponse is returned as it came from the client. HTTP status and error
            // handling belong to IAPIClient.
            return localVarResponse;
        }

        /// <summary>
        /// Allows the web client to get the session info of the given hostName
        /// </summary>
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="hostName">hostname (optional)</param>
        /// <param name="pwd"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (SessionInfoResponseDTO)</returns>
        public async UniTask<APIResponse<SessionInfoResponseDTO>> GetSessionInfoAsync(string hostName = default, string pwd = default, CancellationToken cancellationToken = default)
        {
            RequestOptions localVarRequestOptions = new RequestOptions();

            string[] _contentTypes = new string[] { };
            var localVarContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarContentType);

            var localVarAccepts = new String[] { "application/json" };
            var localVarAccept = ClientUtils.SelectHeaderAccept(localVarAccepts);
            if (localVarAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarAccept);

            // Awaited before AccessToken is read, for the same ordering reason as in
            // CreateSessionAsync.
            await _configuration.PrepareAuthorizationAsync();

            if (hostName != null)
                localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "hostName", hostName, _configuration));
            if (pwd != null)
                localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "pwd", pwd, _configuration));
            // authentication (JWTBearer) required
            if (!String.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                // A bearer token is attached only when it is non-empty and no Authorization header
                // was set earlier.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            // make the HTTP request

            var localVarResponse = await _apiClient.RequestAsync<SessionInfoResponseDTO>(_configuration.GetSessionInfoUrl, HttpMethod.Get, localVarRequestOptions, _configuration, cancellationToken);



            return localVarResponse;
        }

        /// <summary>
        /// Allows the Web client to get the ordered list of payloads sent from the proxy client. Web client is allowed to specify where to start from.
        /// </summary>
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="hostId">Proxy host id (optional)</param>
        /// <param name="from"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (List&lt;ActionResponseDTO&gt;)</returns>
        public async UniTask<APIResponse<List<ActionResponseDTO>>> ListClientActionsAsync(string hostId = default, DateTime? from = default, CancellationToken cancellationToken = default)
        {
            RequestOptions localVarRequestOptions = new RequestOptions();

            string[] _contentTypes = new string[] { };
            var localVarContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarContentType);

            var localVarAccepts = new String[] { "application/json" };
            var localVarAccept = ClientUtils.SelectHeaderAccept(localVarAccepts);
            if (localVarAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarAccept);

            await _configuration.PrepareAuthorizationAsync();

            if (hostId != null)
                localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "hostId", hostId, _configuration));
            // How the DateTime is formatted in the query comes from ParameterToMultiMap with this
            // configuration, not from this method.
            if (from != null)
                localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "from", from, _configuration));
            // authentication (JWTBearer) required
            if (!String.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            // make the HTTP request

            var localVarResponse = await _apiClient.RequestAsync<List<ActionResponseDTO>>(_configuration.ListClientActionsUrl, HttpMethod.Get, localVarRequestOptions, _configuration, cancellationToken);



            return localVarResponse;
        }

        /// <summary>
        /// Allows the Web Client to get the ordered list of payloads sent from the one or multiple proxy hosts. Web Client is allowed to specify the starting point using &#x60;from&#x60; parameter
        /// </summary>
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="hostId">Proxy host id (optional)</param>
        /// <param name="from">Starting point for fetching the new payloads. (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (List&lt;ActionResponseDTO&gt;)</returns>
        public async UniTask<APIResponse<List<ActionResponseDTO>>> ListHostActionsAsync(string hostId = default, DateTime? from = default, CancellationToken cancellationToken = default)
        {
            RequestOptions localVarRequestOptions = new RequestOptions();

            string[] _contentTypes = new string[] { };
            var localVarContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarContentType);

            var localVarAccepts = new String[] { "application/json" };
            var localVarAccept = ClientUtils.SelectHeaderAccept(localVarAccepts);
            if (localVarAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarAccept);

            // The token has to be prepared before the Authorization check below reads it.
            await _configuration.PrepareAuthorizationAsync();

            if (hostId != null)
                localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "hostId", hostId, _configuration));
            if (from != null)
                localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "from", from, _configuration));
            // authentication (JWTBearer) required
            if (!String.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            // make the HTTP request

            var localVarResponse = await _apiClient.RequestAsync<List<ActionResponseDTO>>(_configuration.ListHostActionsUrl, HttpMethod.Get, localVarRequestOptions, _configuration, cancellationToken);



            return localVarResponse;
        }

        /// <summary>
        /// Proxy host sends payloads to the web client via this method
        /// </summary>
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="hostId">hostname of the client to be send to (optional)</param>
        /// <param name="payload"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (SimpleActionResponseDTO)</returns>
        public async UniTask<APIResponse<SimpleActionResponseDTO>> PutClientActionAsync(string hostId = default, System.IO.Stream payload = default, CancellationToken cancellationToken = default)
        {
            RequestOptions localVarRequestOptions = new RequestOptions();

            // multipart/form-data is the only declared type, so it is the one
            // SelectHeaderContentType can choose.
            string[] _contentTypes = new string[] {
                "multipart/form-data"
            };
            var localVarContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarContentType);

            var localVarAccepts = new String[] { "application/json" };
            var localVarAccept = ClientUtils.SelectHeaderAccept(localVarAccepts);
            if (localVarAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarAccept);

            // Awaited before AccessToken is read, so the header check below sees the prepared
            // token.
            await _configuration.PrepareAuthorizationAsync();

            if (hostId != null)
                localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "hostId", hostId, _configuration));
            // authentication (JWTBearer) required
            if (!String.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }
            if (payload != null)
                localVarRequestOptions.FileParameters.Add("payload", payload);

            // make the HTTP request

            var localVarResponse = await _apiClient.RequestAsync<SimpleActionResponseDTO>(_configuration.PutClientActionUrl, HttpMethod.Post, localVarRequestOptions, _configuration, cancellationToken);



            return localVarResponse;
        }

        /// <summary>
        /// Proxy host sends payloads to the web client via this method
        /// </summary>
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="hostId">hostname to be send to (optional)</param>
        /// <param name="payload"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (SimpleActionResponseDTO)</returns>
        public async UniTask<APIResponse<SimpleActionResponseDTO>> PutHostActionAsync(string hostId = default, System.IO.Stream payload = default, CancellationToken cancellationToken = default)
        {
            RequestOptions localVarRequestOptions = new RequestOptions();

            string[] _contentTypes = new string[] {
                "multipart/form-data"
            };
            var localVarContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarContentType);

            var localVarAccepts = new String[] { "application/json" };
            var localVarAccept = ClientUtils.SelectHeaderAccept(localVarAccepts);
            if (localVarAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarAccept);

            await _configuration.PrepareAuthorizationAsync();

            if (hostId != null)
                localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "hostId", hostId, _configuration));
            // authentication (JWTBearer) required
            if (!String.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }
            if (payload != null)
                localVarRequestOptions.FileParameters.Add("payload", payload);

            // make the HTTP request

            var localVarResponse = await _apiClient.RequestAsync<SimpleActionResponseDTO>(_configuration.PutHostActionUrl, HttpMethod.Post, localVarRequestOptions, _configuration, cancellationToken);



            return localVarResponse;
        }

        /// <summary>
        /// Terminates the session and returns the last session info
        /// </summary>
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="hostName"> (optional)</param>
        /// <param name="pwd"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (SessionInfoResponseDTO)</returns>
        public async UniTask<APIResponse<SessionInfoResponseDTO>> TerminateSessionAsync(string hostName = default, string pwd = default, CancellationToken cancellationToken = default)
        {
            RequestOptions localVarRequestOptions = new RequestOptions();

            string[] _contentTypes = new string[] { };
            var localVarContentType = ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarContentType);

            var localVarAccepts = new String[] { "application/json" };
            var localVarAccept = ClientUtils.SelectHeaderAccept(localVarAccepts);
            if (localVarAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarAccept);

            // Must run before the token is read, as in the other calls.
            await _configuration.PrepareAuthorizationAsync();

            if (hostName != null)
                localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "hostName", hostName, _configuration));
            if (pwd != null)
                localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "pwd", pwd, _configuration));
            // authentication (JWTBearer) required
            if (!String.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            }

            // make the HTTP request

            var localVarResponse = await _apiClient.RequestAsync<SessionInfoResponseDTO>(_configuration.TerminateSessionUrl, HttpMethod.Get, localVarRequestOptions, _configuration, cancellationToken);



            return localVarResponse;
        }
    }
}
