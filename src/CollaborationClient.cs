/*
 * Connects this side of a collaboration session to a host, either directly over TCP or through an
 * HTTP relay service. Both paths store a handler in _clientHandler and wire its callbacks the same
 * way: received messages are re-raised as OnReceiveMsg, and a disconnect or a send failure raises
 * OnDisconnected with the handler. OnConnected fires once the handler exists. Until then,
 * SendToServer, SendToServerImmediate and Terminate do nothing, because they go through a
 * null-conditional on _clientHandler.
 */
using System;
using System.Net.Http;
using System.Net.Sockets;
using Script.Collaboration.RelayServiceResponse;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Triggers;
using Newtonsoft.Json;
using Script.Collaboration;
using UnityEngine;
using Task = System.Threading.Tasks.Task;

public class CollaborationClient
{
    public event Action<Collaboration_MessageW> OnReceiveMsg;
    public event Action OnConnected;
    public event Action<CollaborationClientHandler> OnDisconnected;
    CollaborationClientHandler _clientHandler;
    private TcpClient _socket;
    private string _relayServiceUri;
    /// <summary>
    /// The host name is inserted as given, while the password is URL-escaped by the caller of this
    /// format.
    /// </summary>
    private const string k_SessionInfoRequestUriFormat = "{0}/GetSessionInfo?hostName={1}&pwd={2}";
    private const string k_ListHostActionsUriFormat = "{0}/ListHostActions?hostId={1}";
    private const string k_PutActionUriFormat = "{0}/PutClientAction?hostId={1}";

    public void ConnectTo(string ipAddr, int port)
    {
        _socket = new TcpClient();
        // Starts the connect without blocking, so the wait below can put a time limit on it.
        IAsyncResult result = _socket.BeginConnect(ipAddr, port, null, null);

        try
        {
            // Waits at most five seconds; on timeout the socket is closed and a TimeoutException
            // reaches the caller.
            var success = result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(5), false);

            if(!success)
            {
                _socket.Close();
                throw new TimeoutException();
            }

            _clientHandler = new CollaborationClientHandler(_socket);
            _clientHandler.OnReceiveMsg = HandleReceivedMsg;
            _clientHandler.OnDisconnected = (userId) =>
            {
                OnDisconnected?.Invoke(_clientHandler);
            };
            // A send failure terminates the handler before listeners are told, so its loops stop
            // before OnDisconnected runs.
            _clientHandler.OnFailToSendMsg = (userId) =>
            {
                _clientHandler.Terminate();
                OnDisconnected?.Invoke(_clientHandler);
            };
            OnConnected?.Invoke();
        }
        finally
        {
            // Runs on success, on timeout and on any exception, releasing the wait handle each
            // time.
            result.AsyncWaitHandle.Close();
        }
    }

    public void ConnectToWithRelayService(string relayServiceUri, string hostname, string pwd)
    {
        _relayServiceUri = relayServiceUri;
        // The session lookup runs asynchronously, so this method returns before any handler
        // exists; callers should wait for OnConnected.
        GetSessionToRelayServiceAsync(hostname, pwd, (hostId, serverDateTime) =>
        {
            var listHostActionsUri = string.Format(k_ListHostActionsUriFormat, relayServiceUri, hostId);
            var putActionUri = string.Format(k_PutActionUriFormat, relayServiceUri, hostId);
            
            // The put and list URIs both carry the session id returned by the relay, and the
            // relay's server time is handed to the handler.
            _clientHandler = new CollaborationWebClientHandler(putActionUri, listHostActionsUri, serverDateTime);
            _clientHandler.OnReceiveMsg = HandleReceivedMsg;
            _clientHandler.OnDisconnected = (userId) =>
            {
                OnDisconnected?.Invoke(_clientHandler);
            };
            _clientHandler.OnFailToSendMsg = (userId) =>
            {
                _clientHandler.Terminate();
                OnDisconnected?.Invoke(_clientHandler);
            };
            OnConnected?.Invoke();
        }).Forget();
    }

    async private UniTask<bool> GetSessionToRelayServiceAsync(string hostName, string pwd, Action<string, DateTime> callBack)
    {
        // A null password becomes an empty string before escaping.
        var uri = string.Format(k_SessionInfoRequestUriFormat, _relayServiceUri, hostName, Uri.EscapeDataString(pwd ?? string.Empty));
        var webRequest = await Studio.Application.Services.DataManagement.NetworkFileService.Instance.GetStringFromURLAsync(uri, System.Threading.CancellationToken.None, 5);
        var sessionInfo = JsonConvert.DeserializeObject<SessionInfoResponse>(webRequest);

        // The session Id becomes the hostId used in the relay action URIs.
        callBack.Invoke(sessionInfo.Id, sessionInfo.ServerDateTime);
        return true;
    }
    public void SendToServer(Collaboration_MessageA msg)
    {
        _clientHandler?.Send(msg);
    }
    /// <summary>
    /// Wraps the message in a one-item batch; the returned task is not awaited, so this returns
    /// without knowing whether the write succeeded.
    /// </summary>
    public void SendToServerImmediate(Collaboration_MessageA msg)
    {
        var msgList = new System.Collections.Generic.List<Collaboration_MessageA>();
        msgList.Add(msg);
        try
        {
            _clientHandler?.SendImmediate(msgList);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }
    void HandleReceivedMsg(Collaboration_MessageW msg)
    {
        OnReceiveMsg?.Invoke(msg);
    }
    
    public void Terminate()
    {
        _clientHandler?.Terminate();
    }
}
