/*
 * Uploads a wanted list by POSTing the request DTO as the JSON body and returns the typed
 * response. The method sets the Content-Type and Accept headers and waits for the configuration to
 * settle its access token. It attaches the body, adds a bearer Authorization header when a token
 * exists, and sends everything to the path from PostWantedListUploadUrl through IAPIClient.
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
    public class WantedListAPI : IWantedListAPI
    {
        private readonly IAPIClient _apiClient;
        private readonly IStudioBFFAPIConfiguration _configuration;

        public WantedListAPI(IAPIClient apiClient, IStudioBFFAPIConfiguration configuration)
        {
            // Both dependencies are required; a null argument throws ArgumentNullException at
            // construction.
            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        /// <summary>
        /// Endpoint to upload a Wanted List
        /// </summary>
        /// <exception cref="Studio.Common.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="uploadWantedListRequestDTO"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of APIResponse (<see cref="UploadWantedListResponseDTO"/>)</returns>
        public async UniTask<APIResponse<UploadWantedListResponseDTO>> PostWantedListUploadAsync(UploadWantedListRequestDTO? uploadWantedListRequestDTO = null, CancellationToken cancellationToken = default)
        {
            RequestOptions localVarRequestOptions = new RequestOptions();

            // SelectHeaderContentType chooses one of these three JSON media types for the body
            // header.
            string[] _contentTypes = new string[] {
                "application/json",
                "text/json",
                "application/*+json"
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

            // Waits for a pending token source; a configuration with neither a token nor a source
            // throws InvalidOperationException here, before any request is built or sent.
            await _configuration.PrepareAuthorizationAsync();
            // The DTO is optional, so a null body is passed on to the client as it is.
            localVarRequestOptions.Data = uploadWantedListRequestDTO;
            // A null or empty token leaves the request without Authorization, and an existing
            // Authorization header is kept.
            if (!String.IsNullOrEmpty(_configuration.AccessToken) && !localVarRequestOptions.HeaderParameters.ContainsKey("Authorization"))
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);
            var localVarPath = _configuration.PostWantedListUploadUrl;

            // Only this call observes cancellationToken; the authorization wait does not.
            var localVarResponse = await _apiClient.RequestAsync<UploadWantedListResponseDTO>(localVarPath, System.Net.Http.HttpMethod.Post, localVarRequestOptions, _configuration, cancellationToken);

            return localVarResponse;
        }

    }
}
