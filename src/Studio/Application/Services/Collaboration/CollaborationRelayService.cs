/*
 * Wraps the Relay service's collaboration calls: session create, lookup and terminate, listing
 * relayed actions, and uploading an action packet. Every method first calls PrepareConfiguration,
 * which rewrites the shared client configuration with the caller's base URI, the current access
 * token and a per-call timeout. Session and list calls then go through the generated API, check
 * the status, and map the DTOs into the plain response classes. The action upload instead builds a
 * multipart request through the request client and attaches its own bearer header.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Application.Services.Backend;
using Studio.Common.Client;
using Studio.Relay.API;
using Studio.Relay.Model;

namespace Studio.Application.Services.Collaboration
{
    /// <summary>
    /// Relay-backed implementation of <see cref="ICollaborationRelayService"/>. Talks to the Relay
    /// service through the generated <see cref="IRelayServiceAPI"/> client, using a per-request
    /// override so each call gets a short, explicit network timeout in place of the generated
    /// client's fixed one.
    /// </summary>
    public class CollaborationRelayService : ICollaborationRelayService
    {
        private const string k_PayloadFieldName = "payload";
        /// <summary>
        /// Timeouts are in seconds. PrepareConfiguration turns them into milliseconds for the
        /// shared configuration (5 becomes 5000, 10 becomes 10000), while PutActionAsync passes the
        /// seconds value straight to its request.
        /// </summary>
        private const int k_DefaultTimeoutSeconds = 5;
        private const int k_ListActionsTimeoutSeconds = 10;

        private readonly IRelayServiceAPI _relayApi;
        private readonly IStudioRelayAPIConfiguration _relayConfiguration;
        /// <summary>
        /// Holds the same object as _relayConfiguration when that object also implements the
        /// writable interface, and null otherwise. When it is null, PrepareConfiguration changes
        /// nothing and the generated client keeps whatever base path, token and timeout it already
        /// had.
        /// </summary>
        private readonly IWritableAPIClientConfiguration _writableConfiguration;
        private readonly IRequestClient _requestClient;
        private readonly IBffAccessTokenService _bffAccessTokenService;

        public CollaborationRelayService(IRelayServiceAPI relayApi, IStudioRelayAPIConfiguration relayConfiguration,
            IRequestClient requestClient, IBffAccessTokenService bffAccessTokenService)
        {
            _relayApi = relayApi;
            _relayConfiguration = relayConfiguration;
            _writableConfiguration = relayConfiguration as IWritableAPIClientConfiguration;
            _requestClient = requestClient;
            _bffAccessTokenService = bffAccessTokenService;
        }

        public async UniTask<SessionInfoResponse> CreateSessionAsync(string baseUri, string hostName, string pwd,
            string ipAddress, int port, CancellationToken cancellationToken = default)
        {
            // This must run before the API call, because the generated client reads its base path,
            // token and timeout from the shared configuration that this rewrites.
            PrepareConfiguration(baseUri, k_DefaultTimeoutSeconds);

            var response = await _relayApi.CreateSessionAsync(hostName, ipAddress, port, pwd, cancellationToken);
            // A non-success status throws here, before MapSessionInfo runs; MapSessionInfo returns
            // null if the body had no data.
            response.EnsureSuccessStatusCode();

            return MapSessionInfo(response.Data);
        }

        public async UniTask<SessionInfoResponse> GetSessionInfoAsync(string baseUri, string hostName, string pwd,
            CancellationToken cancellationToken = default)
        {
            PrepareConfiguration(baseUri, k_DefaultTimeoutSeconds);

            var response = await _relayApi.GetSessionInfoAsync(hostName, pwd, cancellationToken);
            response.EnsureSuccessStatusCode();

            return MapSessionInfo(response.Data);
        }

        public async UniTask TerminateSessionAsync(string baseUri, string hostName, string pwd,
            CancellationToken cancellationToken = default)
        {
            PrepareConfiguration(baseUri, k_DefaultTimeoutSeconds);

            var response = await _relayApi.TerminateSessionAsync(hostName, pwd, cancellationToken);
            response.EnsureSuccessStatusCode();
        }

        public async UniTask<ActionResponse[]> ListActionsAsync(string baseUri, CollaborationRole role, string hostId,
            DateTime from, CancellationToken cancellationToken = default)
        {
            PrepareConfiguration(baseUri, k_ListActionsTimeoutSeconds);

            // ToUniversalTime treats a DateTime of Unspecified kind as local time, so the caller's
            // Kind decides which instant is sent.
            var til = from.ToUniversalTime();
            // The role picks the opposite side's list: a host lists the clients' actions and a
            // client lists the host's.
            var response = role == CollaborationRole.Host
                ? await _relayApi.ListClientActionsAsync(hostId, til, cancellationToken)
                : await _relayApi.ListHostActionsAsync(hostId, til, cancellationToken);

            response.EnsureSuccessStatusCode();

            // A null list becomes an empty array, so callers can iterate the result without a null
            // check.
            return response.Data == null
                ? Array.Empty<ActionResponse>()
                : Array.ConvertAll(response.Data.ToArray(), MapAction);
        }

        public async UniTask PutActionAsync(string baseUri, CollaborationRole role, string hostId, byte[] payload,
            CancellationToken cancellationToken = default)
        {
            PrepareConfiguration(baseUri, k_DefaultTimeoutSeconds);

            var putPath = role == CollaborationRole.Host
                ? _relayConfiguration.PutHostActionUrl
                : _relayConfiguration.PutClientActionUrl;
            // The endpoint takes the hostId as a query argument, not a body field.
            var url = putPath + "?hostId=" + hostId;

            // The endpoint expects a multipart/form-data body with the action packet carried in a field
            // named "payload", not a raw octet-stream body.
            var body = new MultipartFormDataContent();
            var content = new ByteArrayContent(payload);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            // Both the form field name and the part's file name are "payload".
            body.Add(content, k_PayloadFieldName, k_PayloadFieldName);

            // The upload bypasses the generated API, so the timeout and Authorization header are
            // set on the request here. PrepareConfiguration above still updates the shared
            // configuration for the API calls.
            using var request = _requestClient.CreateRequest(HttpMethod.Post, url);
            request.Timeout = k_DefaultTimeoutSeconds;
            AddAuthHeader(request);
            request.SetBody(body);

            using var result = await request.SendAsync(cancellationToken);
            result.EnsureSuccessStatusCode();
        }

        private void PrepareConfiguration(string baseUri, int timeoutSeconds)
        {
            if (_writableConfiguration == null) return;

            // The base path is overwritten on every call, so each request goes to the URI its own
            // caller passed in.
            _writableConfiguration.SetBasePath(baseUri);
            // With no token service, a null access token is stored in the configuration.
            _writableConfiguration.SetAccessToken(_bffAccessTokenService?.AccessToken);
            _writableConfiguration.SetTimeout(timeoutSeconds * 1000);
        }

        private void AddAuthHeader(IRequest request)
        {
            var accessToken = _bffAccessTokenService?.AccessToken;
            // The Authorization header is left off when there is no token service or the token is
            // null or empty.
            if (string.IsNullOrEmpty(accessToken)) return;

            request.AddHeader("Authorization", "Bearer " + accessToken);
        }

        private static SessionInfoResponse MapSessionInfo(SessionInfoResponseDTO dto)
        {
            // A null DTO maps to null, and the numeric or Guid-like Id is turned into a string
            // with ToString.
            return dto == null
                ? null
                : new SessionInfoResponse
                {
                    Id = dto.Id.ToString(),
                    HostName = dto.HostName,
                    IpAddress = dto.IpAddress,
                    PortNo = dto.PortNo,
                    ServerDateTime = dto.ServerDateTime
                };
        }

        private static ActionResponse MapAction(ActionResponseDTO dto)
        {
            // A null payload stays null. Any other payload becomes its Base64 text, and UpdatedAt
            // is copied unchanged.
            return new ActionResponse
            {
                HostId = dto.HostId.ToString(),
                Payload = dto.Payload == null ? null : Convert.ToBase64String(dto.Payload),
                UpdatedAt = dto.UpdatedAt
            };
        }
    }
}
