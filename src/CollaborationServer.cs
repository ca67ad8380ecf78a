/*
 * Hosts a collaboration session on two paths. A listener thread accepts direct TCP clients and
 * keeps each CollaborationClientHandler in a shared set. A session registered with a relay service
 * yields a web handler that puts host actions to the service and lists client actions from it.
 * Broadcasts go to every direct client and, once enabled, to the relay handler, and messages from
 * both paths are forwarded to onReceiveMsg. setUpServer must run before sending or terminate, and
 * terminate stops listening, closes every handler and ends the relay session.
 */
using RelayServiceResponse = Script.Collaboration.RelayServiceResponse;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;
using Script;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Script.Collaboration;
using Studio.Application.Services.Backend;
using Studio.Application.Services.DataManagement;
using UnityEngine;

/// <summary>
/// Parses a comma-separated name,password,ip,port string. Fewer than four fields throw
/// IndexOutOfRangeException, and a non-numeric port throws FormatException from int.Parse.
/// </summary>
public class HostInfo
{
    public HostInfo(string rawStr)
    {
        var strArray = rawStr.Split(',');
        HostName = strArray[0];
        Password = strArray[1];
        IPAddress = strArray[2];
        Port = int.Parse(strArray[3]);
    }
    public string HostName { get; set; }
    public int Port { get; set; }
    public string Password { get; set; }
    public string IPAddress { get; set; }

    /// <summary>
    /// Encrypts the candidate using it as both arguments to CollaborationManager.Encrypt and
    /// compares the result with the stored Password string.
    /// </summary>
    public bool Verify(string pwd)
    {
        return CollaborationManager.Encrypt(pwd, pwd).Equals(Password);
    }
}

public class CollaborationServer
{
    public delegate void ClientHandlerDelegate(CollaborationClientHandler handler);

    public delegate void CollaborationMessageDelegate(Collaboration_MessageW msg);

    private readonly Studio.Application.Services.DataManagement.INetworkFileService _networkFileService;
    private readonly IBffAccessTokenService _bffAccessTokenService;

    public CollaborationMessageDelegate onReceiveMsg;
    public ClientHandlerDelegate onConnected;
    public ClientHandlerDelegate onDisconnected;

    private TcpListener serverSocket;
    private Thread acceptThread;
    private Thread pingThread;

    private CollaborationClientHandler handlerForGameServer;
    /// <summary>
    /// Shared between the accept thread and callers on other threads; every access takes a lock on
    /// the set itself.
    /// </summary>
    private readonly HashSet<CollaborationClientHandler> clientHandlerSet = new HashSet<CollaborationClientHandler>();
    /// <summary>
    /// Stays false until the relay session callback runs or a message first arrives from the relay,
    /// so broadcasts reach only direct clients until then.
    /// </summary>
    private bool isNeedToSendtoGameServer = false;
    private bool isTerminated = false;
    private int mPort;

    private string _relayServiceURI;

    /// <summary>
    /// Placeholders are relay base URI, host name, password, IP address and port; the password is
    /// escaped with Uri.EscapeDataString by the caller and the other values are inserted as they
    /// are.
    /// </summary>
    private const string k_CreateSessionUriFormat = "{0}/CreateSession?hostName={1}&pwd={2}&ipAddress={3}&portNo={4}";
    private const string k_ListClientActionsUriFormat = "{0}/ListClientActions?hostId={1}";
    private const string k_PutActionUriFormat = "{0}/PutHostAction?hostId={1}";
    private const string k_TerminateSessionUriFormat = "{0}/TerminateSession?hostName={1}";
    public CollaborationServer(Studio.Application.Services.DataManagement.INetworkFileService networkFileService, IBffAccessTokenService bffAccessTokenService)
    {
        _networkFileService = networkFileService;
        _bffAccessTokenService = bffAccessTokenService;
    }

    private async UniTaskVoid TerminateSessionToRelayServiceAsync(string hostName)
    {
        var api = string.Format(k_TerminateSessionUriFormat, _relayServiceURI, hostName);
        await _networkFileService.GetStringFromURLAsync(api, CancellationToken.None, 3);
    }

    /// <summary>
    /// Looks up the external IP, requests a session, and parses the JSON reply into an id and
    /// server time for the callback. A parse failure, or an exception thrown by the callback, is
    /// logged and not rethrown.
    /// </summary>
    private async UniTaskVoid CreateSessionToRelayServiceAsync(string hostName, string pwd, int port,
        Action<string, DateTime> callBack)
    {
        var ipAddress = await CollaborationManager.current.GetExternalIPAddressAsync();

        var api = string.Format(k_CreateSessionUriFormat, _relayServiceURI, hostName, Uri.EscapeDataString(pwd ?? string.Empty), ipAddress, port);
        var response = await _networkFileService.GetStringFromURLAsync(api, CancellationToken.None, 3);

        try
        {
            var sessionJson = JsonConvert.DeserializeObject<RelayServiceResponse.SessionInfoResponse>(response);
            callBack(sessionJson.Id, sessionJson.ServerDateTime);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Starts the listener on its own thread, then registers with the relay fire-and-forget, so it
    /// returns before the relay handler exists. The host name is the logged-in user's name and is
    /// null when nobody is logged in.
    /// </summary>
    public void setUpServer(string relayServiceURI, int port, string pwd = "")
    {
        _relayServiceURI = relayServiceURI;
        serverSocket = new TcpListener(IPAddress.Any, port);
        acceptThread = new Thread(workForListen);
        acceptThread.Start();

        CreateSessionToRelayServiceAsync(_bffAccessTokenService.LoggedInUser?.Username, pwd, port,
            (hostId, serverDateTime) =>
            {
                var listClientActionsUri = string.Format(k_ListClientActionsUriFormat, _relayServiceURI, hostId);
                var putActionUri = string.Format(k_PutActionUriFormat, _relayServiceURI, hostId);

                handlerForGameServer =
                    new CollaborationWebClientHandler(putActionUri, listClientActionsUri, serverDateTime);
                handlerForGameServer.OnReceiveMsg = OnReceivedMsgFromGameServer;
                handlerForGameServer.OnDisconnected = OnDisconnected;
                isNeedToSendtoGameServer = true;
            }).Forget();
    }

    /// <summary>
    /// Sends to each direct client while holding the set's lock, so the accept thread cannot add a
    /// client mid-broadcast.
    /// </summary>
    public void sendToAll(Collaboration_MessageA msg)
    {
        lock (clientHandlerSet)
            foreach (var client in clientHandlerSet)
                client.Send(msg);
        if (handlerForGameServer != null && isNeedToSendtoGameServer)
            handlerForGameServer.Send(msg);
    }

    /// <summary>
    /// Wraps the message in a one-item list for SendImmediate. Exceptions are swallowed per client,
    /// so a failing handler does not stop delivery to the rest or to the relay.
    /// </summary>
    public void sendToAllImmediate(Collaboration_MessageA msg)
    {
        var msgList = new List<Collaboration_MessageA>();
        msgList.Add(msg);
        lock (clientHandlerSet)
            foreach (var client in clientHandlerSet)
                try
                {
                    client.SendImmediate(msgList);
                }
                catch
                {
                }

        try
        {
            if (handlerForGameServer != null && isNeedToSendtoGameServer)
                handlerForGameServer.SendImmediate(msgList);
        }
        catch
        {
        }
    }

    public void sendToClient(CollaborationClientHandler handler, Collaboration_MessageA msg)
    {
        handler.Send(msg);
    }

    /// <summary>
    /// A message arriving from the relay also switches on sending to it.
    /// </summary>
    private void OnReceivedMsgFromGameServer(Collaboration_MessageW msg)
    {
        if (!isNeedToSendtoGameServer)
            isNeedToSendtoGameServer = true;
        if (onReceiveMsg != null)
            onReceiveMsg(msg);
    }

    private void OnReceivedMsg(Collaboration_MessageW msg)
    {
        if (onReceiveMsg != null)
            onReceiveMsg(msg);
    }

    /// <summary>
    /// Loops until terminate sets isTerminated. When no connection is pending it sleeps 100 ms, and
    /// every accepted client gets the shared callbacks before onConnected is raised.
    /// </summary>
    private void workForListen()
    {
        serverSocket.Start();
        while (!isTerminated)
        {
            if (!serverSocket.Pending())
                Thread.Sleep(100);

            var clientHandler = new CollaborationClientHandler(serverSocket.AcceptTcpClient());
            clientHandler.OnReceiveMsg = OnReceivedMsg;
            clientHandler.OnDisconnected = OnDisconnected;
            lock (clientHandlerSet)
                clientHandlerSet.Add(clientHandler);
            if (onConnected != null)
                onConnected(clientHandler);
        }
    }

    /// <summary>
    /// Direct client handlers are terminated here, while the relay handler is left to terminate;
    /// onDisconnected is raised either way.
    /// </summary>
    private void OnDisconnected(CollaborationClientHandler handler)
    {
        if (handler != handlerForGameServer)
            handler.Terminate();
        if (onDisconnected != null)
            onDisconnected(handler);
    }

    /// <summary>
    /// The flag is set first so the accept loop stops. Then every handler is closed, the listener
    /// is stopped, the accept thread is aborted, the relay session is ended fire-and-forget, and
    /// the set is emptied.
    /// </summary>
    public void terminate()
    {
        isTerminated = true;
        lock (clientHandlerSet)
            foreach (var handler in clientHandlerSet)
                handler.Terminate();
        serverSocket.Stop();
        acceptThread.Abort();
        TerminateSessionToRelayServiceAsync(_bffAccessTokenService.LoggedInUser?.Username).Forget();

        if (handlerForGameServer != null)
            handlerForGameServer.Terminate();


        lock (clientHandlerSet)
            clientHandlerSet.Clear();
    }
}
