/*
 * Fetches the analytics configuration for one app type, app version, OS type and OS version from
 * the back end. The single method checks the two required strings, then builds request options: an
 * Accept header, the four query parameters and, when a token exists, a bearer Authorization
 * header. It sends the request to the configuration's analytics URL through the API client.
 * Authorization preparation is awaited before the access token is read.
 */
using System;
using System.Net.Http;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// Analytics configuration endpoint: which events to send and where, for this app, version
    /// and OS.
    /// </summary>
    public class AnalyticsAPI : IAnalyticsAPI
    {
        private readonly IAPIClient _apiClient;
        private readonly IStudioBFFAPIConfiguration _configuration;

        public AnalyticsAPI(IAPIClient apiClient, IStudioBFFAPIConfiguration configuration)
        {
            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        /// <summary>
        /// Only appVersion and osVersion are checked for null. A missing one throws an APIException
        /// with status 400, and no request is made.
        /// </summary>
        public async UniTask<APIResponse<AnalyticsConfigurationResponseDTO>> GetAnalyticsConfigurationAsync(AppTypeDTO appType, string appVersion, OSTypeDTO osType, string osVersion, CancellationToken cancellationToken = default)
        {
            if (appVersion == null)
                throw new APIException(400, "Missing required parameter 'appVersion' when calling AnalyticsAPI->GetAnalyticsConfiguration");
            if (osVersion == null)
                throw new APIException(400, "Missing required parameter 'osVersion' when calling AnalyticsAPI->GetAnalyticsConfiguration");

            var options = new RequestOptions();
            var accept = ClientUtils.SelectHeaderAccept(new[] { "application/json" });
            if (accept != null)
                options.HeaderParameters.Add("Accept", accept);

            // This is awaited before AccessToken is read below, so the header uses the token as it
            // stands after preparation.
            await _configuration.PrepareAuthorizationAsync();

            options.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "appType", appType, _configuration));
            options.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "appVersion", appVersion, _configuration));
            options.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "osType", osType, _configuration));
            options.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "osVersion", osVersion, _configuration));

            // With a null or empty token, the request is sent with no Authorization header.
            if (!string.IsNullOrEmpty(_configuration.AccessToken))
                options.HeaderParameters.Add("Authorization", "Bearer " + _configuration.AccessToken);

            return await _apiClient.RequestAsync<AnalyticsConfigurationResponseDTO>(_configuration.GetAnalyticsConfigurationUrl, HttpMethod.Get, options, _configuration, cancellationToken);
        }
    }
}
