/*
 * Calls the third-party services status endpoint with a GET request and returns the typed response
 * from IAPIClient. The method builds the Accept header and waits for the configuration to settle
 * its access token. It adds a bearer Authorization header when a token exists, then sends the path
 * from GetServicesStatusUrl.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Threading;
using Studio.Common.Client;
using Studio.BFF.Model;
using Studio.BFF.API.Extension;

#nullable enable

namespace Studio.BFF.API
{
    public class ThirdPartyServicesStatusAPI : IThirdPartyServicesStatusAPI
    {
        private readonly IAPIClient _apiClient;
        private readonly IStudioBFFAPIConfiguration _configuration;

        /// <summary>
        /// Both dependencies are required; a null argument throws ArgumentNullException at
        /// construction.
        /// </summary>
        public ThirdPartyServicesStatusAPI(IAPIClient apiClient, IStudioBFFAPIConfiguration configuration)
        {
            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        /// <summary>
        /// Gets the status of the third party services
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="ThirdPartyServicesStatusResponseDTO"/>)</returns>
        public async UniTask<APIResponse<ThirdPartyServicesStatusResponseDTO>> GetServicesStatusAsync(CancellationToken cancellationToken = default)
        {
            RequestOptions localVarRequestOptions = new RequestOptions();

            // No body is sent, so no content type is offered. Whether a Content-Type header is
            // added depends on what SelectHeaderContentType returns for an empty list.
            string[] _contentTypes = new string[] {
            };
            string[] _accepts = new string[] {
                "application/json"
            };

            var localVarContentType = ClientUtils.SelectHeaderContentType(_contentTypes);

            if (localVarContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarContentType);

            var localVarAccept = ClientUtils.SelectHeaderAccept(_accepts);

            if (localVarAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarAccept);

            // Must run before AccessToken is read. With StudioBFFAPIConfigurationWithToken this
            // waits for a pending token source, and it throws InvalidOperationException when
            // neither a token nor a source is set.
            await _configuration.PrepareAuthorizationAsync();
            // A null or empty token sends the request without Authorization. The ContainsKey check
            // keeps an Authorization header that is already in the options.
            if (!String.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            var localVarPath = _configuration.GetServicesStatusUrl;

            // Only this call observes cancellationToken; the authorization wait above does not.
            var localVarResponse = await _apiClient.RequestAsync<ThirdPartyServicesStatusResponseDTO>(localVarPath, System.Net.Http.HttpMethod.Get, localVarRequestOptions, _configuration, cancellationToken);

            return localVarResponse;
        }

    }
}
