/*
 * Declares the relay calls as UniTask methods that each return an APIResponse wrapper. Sessions
 * are created, looked up and ended by host name and password. Actions are listed for one side of a
 * host id, optionally from a given time, and one action at a time is put as a stream payload.
 * Every parameter has a default, so callers pass only what they need, and each call accepts a
 * cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Common.Client;
using Studio.Relay.Model;

namespace Studio.Relay.API
{
    /// <summary>
    /// The relay service that passes collaboration actions between a host and its web clients.
    /// </summary>
    public interface IRelayServiceAPI
    {
        UniTask<APIResponse<SessionInfoResponseDTO>> CreateSessionAsync(string hostName = default, string ipAddress = default, int? portNo = default, string pwd = default, CancellationToken cancellationToken = default);

        UniTask<APIResponse<SessionInfoResponseDTO>> GetSessionInfoAsync(string hostName = default, string pwd = default, CancellationToken cancellationToken = default);

        UniTask<APIResponse<List<ActionResponseDTO>>> ListClientActionsAsync(string hostId = default, DateTime? from = default, CancellationToken cancellationToken = default);

        UniTask<APIResponse<List<ActionResponseDTO>>> ListHostActionsAsync(string hostId = default, DateTime? from = default, CancellationToken cancellationToken = default);

        UniTask<APIResponse<SimpleActionResponseDTO>> PutClientActionAsync(string hostId = default, System.IO.Stream payload = default, CancellationToken cancellationToken = default);

        UniTask<APIResponse<SimpleActionResponseDTO>> PutHostActionAsync(string hostId = default, System.IO.Stream payload = default, CancellationToken cancellationToken = default);

        UniTask<APIResponse<SessionInfoResponseDTO>> TerminateSessionAsync(string hostName = default, string pwd = default, CancellationToken cancellationToken = default);
    }
}
