using System;
using System.Threading;
using Cysharp.Threading.Tasks;

namespace Studio.Application.Services.Collaboration
{
    /// <summary>
    /// Wraps the Collaboration Relay API behind the generated non-UniTask client,
    /// applying a per-call network timeout override in place of the generated client's fixed one.
    /// </summary>
    public interface ICollaborationRelayService
    {
        /// <summary>
        /// Registers a collaboration session on the Relay service.
        /// </summary>
        /// <exception cref="API400Exception">Thrown when the hostName/pwd are malformed (HTTP 400).</exception>
        UniTask<SessionInfoResponse> CreateSessionAsync(string baseUri, string hostName, string pwd,
            string ipAddress, int port, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves a collaboration session by host name and password.
        /// </summary>
        /// <exception cref="API400Exception">Thrown when the hostName/pwd are malformed (HTTP 400).</exception>
        /// <exception cref="API404Exception">Thrown when no session matches (HTTP 404 = "not hosted").</exception>
        UniTask<SessionInfoResponse> GetSessionInfoAsync(string baseUri, string hostName, string pwd,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Terminates a collaboration session.
        /// </summary>
        /// <exception cref="API400Exception">Thrown when the hostName/pwd are malformed (HTTP 400).</exception>
        /// <exception cref="API404Exception">Thrown when no session is being hosted (HTTP 404 = "not hosted").</exception>
        UniTask TerminateSessionAsync(string baseUri, string hostName, string pwd,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Lists the actions relayed after <paramref name="from"/> for the specified host and collaboration role.
        /// </summary>
        /// <exception cref="API400Exception">Thrown when the hostId is malformed (HTTP 400).</exception>
        UniTask<ActionResponse[]> ListActionsAsync(string baseUri, CollaborationRole role, string hostId, DateTime from,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Puts a Raw-encode action packet for the specified host and collaboration role.
        /// </summary>
        /// <exception cref="API400Exception">Thrown when the hostId is malformed (HTTP 400).</exception>
        UniTask PutActionAsync(string baseUri, CollaborationRole role, string hostId, byte[] payload,
            CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Response from creating or retrieving a collaboration session info. Mirrors
    /// <see cref="Studio.Relay.Model.SessionInfoResponseDTO"/> with the identifier surfaced as a string.
    /// </summary>
    public class SessionInfoResponse
    {
        /// <summary>
        /// The DTO identifier converted with ToString.
        /// </summary>
        public string Id;
        public string HostName;
        public string IpAddress;
        public int PortNo;
        public DateTime ServerDateTime;
    }

    /// <summary>
    /// A relayed action. Mirrors <see cref="Studio.Relay.Model.ActionResponseDTO"/> with the identifiers
    /// surfaced as strings and the opaque action payload surfaced as its Base64 string (ready to decode).
    /// </summary>
    public class ActionResponse
    {
        public string HostId;
        /// <summary>
        /// Base64 text of the raw action packet, or null when the packet had none.
        /// </summary>
        public string Payload;
        public DateTime UpdatedAt;
    }
}
