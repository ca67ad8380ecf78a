/*
 * Keeps a shared LDraw model in step between one host and several clients during a collaborative
 * building session. Network callbacks put received messages on a queue under a lock.
 * HandleMessage_CO drains that queue on the Unity main thread and runs one On* handler per message
 * type, finishing each coroutine handler before the next message starts. Local edits leave through
 * the public lower-case methods, which describe parts, steps and models by uid. The host gives
 * client-made negative uids positive host uids, applies the change and rebroadcasts it, while
 * clients map host uids back to their own keys through ApplyUid, SetUID and GetUID. LAN discovery
 * runs over UDP on background threads.
 */
using System;
using System.IO;
using System.Net;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Zenject;
using Script.PriviNex.Analytics;
using Script.Services;
using Studio.Application.Services.Backend;
using Studio.Application.Services.DataManagement;
using Studio.Application.Services.Physics;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Connectivity;
using Studio.DataModel.BackendData;
using Studio.DataModel.Info;
using Studio.DataModel.LDraw;
using UndoRedo;
using Services.LDraw;
using Services.LDraw.Reader;
using Services.LDraw.Writer;
using Script.Collaboration.RelayServiceResponse;
using Script.Supports;
using Studio.Common.Client;

/// <summary>
/// Start publishes this instance through current and reads the relay link, so Init must have
/// injected the services by then. Close returns all session state to its defaults, so a new session
/// can be set up afterwards.
/// </summary>
public class CollaborationManager : MonoBehaviour
{
    /// <summary>
    /// Query that GetSessionInfo sends to the relay service. The relay URI, host name and password
    /// are filled in that order, and the caller URI-escapes the last two.
    /// </summary>
    const string k_GetSessionInfoUriFormat = "{0}/GetSessionInfo?hostname={1}&pwd={2}";

    // for builder's name(key) to id(value)
    Dictionary<string, string> _builderNameToIdDic = new Dictionary<string, string>();

    // for Client Id generator
    int _clientIdGenerator = 1;

    /// <summary>
    /// Cache from colour index (0 to 3) to the highlight colour that getColorForClientByID built
    /// for it, filled the first time each index is used.
    /// </summary>
    Dictionary<int, Color> _colorForClient = new Dictionary<int, Color>();

    /// <summary>
    /// Set to the running instance in Start, so it stays null until the component has started.
    /// </summary>
    public static CollaborationManager current;

    /// <summary>
    /// Given the received file's custom collider table in LoadModel_ClientCO, so colliders parsed
    /// from the host's message are found through this service.
    /// </summary>
    Studio.Application.Services.Physics.IColliderDatabaseService _colliderDatabaseService;
    /// <summary>
    /// Reads the collider sections that ParseCustomModelInfo cuts out of a received custom-model
    /// text.
    /// </summary>
    ColliderFileReader _colliderFileReader;

    // Client
    CollaborationClient _client;

    /// <summary>
    /// Given the received file's custom connectivity table in LoadModel_ClientCO, for the same
    /// reason as the collider service.
    /// </summary>
    Studio.Application.Services.Physics.IConnectivityDatabaseService _connectivityDatabaseService;
    /// <summary>
    /// Reads the connectivity sections that ParseCustomModelInfo cuts out of a received
    /// custom-model text.
    /// </summary>
    ConnectivityFileReader _connectivityFileReader;
    /// <summary>
    /// GenerateCustomModelInfo uses this writer for both the connectivity text and the collider
    /// text.
    /// </summary>
    ConnectivityFileWriter _connectivityFileWriter;

    // models
    Script.Services.ILoadedFileService _loadedFileService;

    /// <summary>
    /// Source of the relay service link that GetRelayServiceUri reads.
    /// </summary>
    Studio.Application.Services.Backend.IExternalLinksService _externalLinksService;
    /// <summary>
    /// Handed to the server, and used by GetSessionInfo to fetch the relay's session JSON.
    /// </summary>
    INetworkFileService _networkFileService;

    /// <summary>
    /// LoadModel_ClientCO points its custom name table at the received file's table.
    /// </summary>
    LDrawPathLibrary _ldrawPathLibrary;
    /// <summary>
    /// GetExternalIPAddressAsync asks it for this machine's public address.
    /// </summary>
    IClientInfoAPI _clientInfoAPI;
    /// <summary>
    /// UndoAction removes from it each undo action whose message the host rejected.
    /// </summary>
    IActionTrackingService _actionTrackingService;

    /// <summary>
    /// The reader, the MPD reader and writer, the library, the flattener and the flattening service
    /// turn models into text for the wire and back, and resolve part names to loaded models.
    /// Several handlers poll the flattening service every frame until a model is ready.
    /// </summary>
    ILDrawModelReader _modelReader;
    ILDrawMpdFileReader _mpdFileReader;
    ILDrawMpdFileWriter _mpdFileWriter;
    IModelLibrary _modelLibrary;
    ILDrawModelFlattener _modelFlattener;
    IAsyncLDrawModelFlatteningService _flatteningService;

    /// <summary>
    /// Next positive uid the host hands out. Models, steps and parts all draw from this one
    /// counter, so a uid alone does not tell what kind of object it names. TargetFile resets it to
    /// 1 whenever the file changes.
    /// </summary>
    int _guidGenerator = 1;

    /// <summary>
    /// On a client, maps a host uid to the key this client uses in its own uid maps: its own
    /// negative luid for objects it created, otherwise the host uid itself. On the host, every uid
    /// it generates maps to itself.
    /// </summary>
    Dictionary<int, int> _guidToluidMap = new Dictionary<int, int>();

    /// <summary>
    /// Host only: Time.time of the last SelectingBricks message from each builder.
    /// coRoutineCheckLeaveBuilder drops any builder silent for more than 60 seconds.
    /// </summary>
    Dictionary<string, float> _idToLastPingTime = new Dictionary<string, float>();

    /// <summary>
    /// Relay base URI, written by GetRelayServiceUri through its out parameter. It stays null while
    /// no link is available.
    /// </summary>
    string _relayServiceUri;

    /// <summary>
    /// Set only while hosting. Its callbacks feed the shared message queue.
    /// </summary>
    CollaborationServer _server = null;

    /// <summary>
    /// The client's disconnect callback sets this flag, and that callback may run off the main
    /// thread. Update reads and clears it on the main thread.
    /// </summary>
    public bool changeToDisconnected = false;

    // Flag for telling this client is connected to the host or not.
    public bool isConnected = false;

    // for Chats
    public List<Collaboration_Chat> chatMsgList = new List<Collaboration_Chat>();

    // for builder's id(key) to builder's name(value)
    public Dictionary<string, string> idToBuilderNameDic = new Dictionary<string, string>();

    // Dictionary client id to selecting part guids
    public Dictionary<string, int[]> idToEditSubModelPartGUIDs = new Dictionary<string, int[]>();

    // Flag telling whether the session is closed.
    public bool isClosed = true;

    // for merging updating transforms
    bool isNeedToUpdateBricksTransform = false;
    /// <summary>
    /// True while a client builds the host's model. HandleMessage_CO stops draining the queue
    /// meanwhile, so no edit is applied to a half-built file.
    /// </summary>
    bool isOnLoadingModel = false;

    /// <summary>
    /// Set when UPnP discovery succeeded, so that Close removes the port forwarding rule.
    /// </summary>
    bool isUnderUPnP = false;

    /// <summary>
    /// Host password encrypted with itself as the key (see Encrypt). UdpListener puts it in its
    /// discovery replies.
    /// </summary>
    string lastlyUsedEncryptedPwd = "";

    // last sent time of update bricks transform msg
    float lastSendBricksTransformTime = 0;

    /// <summary>
    /// These three maps, together with the three uid-to-object maps below, form forward and reverse
    /// indexes between LDraw objects and uids. The generate*Uid and ApplyUid methods always write
    /// both directions together.
    /// </summary>
    Dictionary<LDrawModel, int> ldrawModelToUIDMap = new Dictionary<LDrawModel, int>();
    Dictionary<LDrawPart, int> ldrawPartToUIDMap = new Dictionary<LDrawPart, int>();
    Dictionary<LDrawStep, int> ldrawStepToUIDMap = new Dictionary<LDrawStep, int>();

    // LocalHostNameToInfoDic
    public Dictionary<string, HostInfo> LocalHostNameToInfoDic = new Dictionary<string, HostInfo>();

    // for local uid generator
    // Local/Client side: generate negative number
    // Host/Server side: generate positive number
    int luidGenerator = -1;

    /// <summary>
    /// Defaults to host, and SetupClient sets it false. It decides which rules GetUID, SetUID and
    /// ApplyUid follow and whether handlers rebroadcast.
    /// </summary>
    public bool mIsServer = true;

    // for message uid generator
    int msgUIDGenerator = 1;
    /// <summary>
    /// The message loop coroutine, started again by SetupServer and by OnConnectedToHost.
    /// </summary>
    IEnumerator MessageHanlder;

    // for UDP Connecting
    public string mServerIPAddr = null;

    /// <summary>
    /// Session identity of this builder, taken from the logged-in user name. Handlers compare it
    /// with initiatorId to tell echoes of their own messages from messages by others.
    /// </summary>
    public string myId = null;

    /// <summary>
    /// Port for discovery broadcasts and for the listener; setUpUDPListener can change it.
    /// </summary>
    int portNumberReceiveUDP = 6189;
    /// <summary>
    /// First IPv4 address of a wireless or Ethernet interface, set in GetExternalIPAddressAsync and
    /// included in discovery replies.
    /// </summary>
    IPAddress privateIPAddress = null;
    /// <summary>
    /// Starts equal to privateIPAddress and is replaced by the address the backend reports when
    /// UPnP is available. CachedHostAddress is built from it.
    /// </summary>
    IPAddress publicIPAddress = null;

    /// <summary>
    /// Written by network callbacks under lock(this) and drained on the main thread by
    /// HandleMessage_CO.
    /// </summary>
    Queue<Collaboration_MessageW> receivingMsgQueue = new Queue<Collaboration_MessageW>();

    /// <summary>
    /// UdpListener binds it to the discovery port on its background thread.
    /// </summary>
    UdpClient receivingUdpClient = null;

    /// <summary>
    /// Parts each builder currently has selected, keyed by builder id. Every known builder gets an
    /// entry when it joins.
    /// </summary>
    public Dictionary<string, List<LDrawPart>> selectingBricksByBuilders = new Dictionary<string, List<LDrawPart>>();
    /// <summary>
    /// Created by UdpSender for the broadcast and the replies to it.
    /// </summary>
    UdpClient sendingUdpClient = null;

    /// <summary>
    /// The shared file. The TargetFile setter regenerates uids for it, while LoadModel_ClientCO
    /// writes this field directly to keep the uids that came from the host.
    /// </summary>
    LDrawFile targetFile = null;

    Dictionary<int, LDrawModel> uidToLDrawModelMap = new Dictionary<int, LDrawModel>();
    Dictionary<int, LDrawPart> uidToLDrawPartMap = new Dictionary<int, LDrawPart>();
    Dictionary<int, LDrawStep> uidToLDrawStepMap = new Dictionary<int, LDrawStep>();
    /// <summary>
    /// Undo actions per outgoing message uid. They are kept so that a rejection from the host
    /// (state -1) can be rolled back by UndoAction.
    /// </summary>
    public Dictionary<int, List<IUndoAction>> undoActionDic = new Dictionary<int, List<IUndoAction>>();

    /// <summary>
    /// Colour index per user, handed out in the order users are first asked about.
    /// </summary>
    Dictionary<string, int> userIdToColorIndexDic = new Dictionary<string, int>();
    /// <summary>
    /// Host only: for each builder, maps that builder's negative luids to host uids. A builder's
    /// map is created when it requests the model.
    /// </summary>
    Dictionary<string, Dictionary<int, int>> userIdToluidToguidMap = new Dictionary<string, Dictionary<int, int>>();
    /// <summary>
    /// Background thread running UdpListener. DiscoverHost and Close abort it.
    /// </summary>
    Thread udpListeningThread = null;
    /// <summary>
    /// Background thread running UdpSender.
    /// </summary>
    Thread udpSendingThread = null;

    /// <summary>
    /// Parts whose transform changed since the last send. Because this is a set, a part moved many
    /// times within one interval is sent once.
    /// </summary>
    HashSet<LDrawPart> waitingPartSetToUpdateTransform = new HashSet<LDrawPart>();

    /// <summary>
    /// Reads the link again on every access and is true when the link exists.
    /// </summary>
    public bool IsRelayServiceOnline
    {
        get { return GetRelayServiceUri(); }
    }

    /// <summary>
    /// Assigning a different file discards every uid mapping and resets all three counters, then
    /// registers uids for the new file's models, steps and parts. Assigning the same file does
    /// nothing.
    /// </summary>
    public LDrawFile TargetFile
    {
        get {
            return targetFile;
        }
        set {
            if (targetFile != value)
            {
                uidToLDrawModelMap.Clear();
                ldrawModelToUIDMap.Clear();
                uidToLDrawStepMap.Clear();
                ldrawStepToUIDMap.Clear();
                uidToLDrawPartMap.Clear();
                ldrawPartToUIDMap.Clear();

                _guidToluidMap.Clear();

                // Counters restart at their first values: -1 for local uids, 1 for host uids and 1
                // for message uids.
                luidGenerator = -1;
                _guidGenerator = 1;
                msgUIDGenerator = 1;

                targetFile = value;
                // Uses mIsServer as it is at this moment, so the role must be set before the file
                // is assigned.
                generateGUIDDictionay();
            }
        }
    }

    /// <summary>
    /// Host's public address plus port. It is set only if a public address is known when the server
    /// starts.
    /// </summary>
    public string CachedHostAddress { get; private set; } = null;

    // event for found new host
    public static event Action OnFoundHost;

    // event when host or client is closed
    public event Action onClosed;

    // event when connect/disconnect to host changed. called in the Unity Main Thread
    public event Action onConnectionStateChanged;
    public event Action onJoinOrLeaveBuilder;
    public event Action<Collaboration_Chat> OnReceiveChatMsg;

    /// <summary>
    /// Returns false when no relay link exists; the out parameter writes the field either way.
    /// </summary>
    bool GetRelayServiceUri()
    {
        return _externalLinksService.TryGetExternalLink(Studio.Application.Services.Backend.ExternalLinkKeyEnum.RELAY_SERVICE_PORT,
                                                        out _relayServiceUri);
    }

    /// <summary>
    /// Host uids count up from 1 and client uids count down from -1, so the sign alone tells
    /// whether the host made a uid. For example, a host hands out 1, 2, 3 while a client hands out
    /// -1, -2, -3.
    /// </summary>
    int generateGUID(bool isHost)
    {
        if (isHost)
        {
            return _guidGenerator++;
        }
        return luidGenerator--;
    }

    /// <summary>
    /// Counter for message uids, used as the key of undoActionDic so that an echoed rejection finds
    /// the undo actions of its own message.
    /// </summary>
    int GenerateMSGUID()
    {
        return msgUIDGenerator++;
    }

    /// <summary>
    /// A user's colour index is the number of users seen before it, modulo 4, so users get 0, 1, 2,
    /// 3 and then 0 again. Index 0 gives translucent white, 1 dark red, 2 magenta and 3 grey, all
    /// with alpha 0.3. Example: the fifth new user finds Count at 4, so 4 % 4 = 0 and it shares
    /// white with the first user.
    /// </summary>
    public Color getColorForClientByID(string userId)
    {
        int colorIndex = 0;
        if (!userIdToColorIndexDic.TryGetValue(userId, out colorIndex))
        {
            colorIndex = userIdToColorIndexDic.Count % 4;
            userIdToColorIndexDic.Add(userId, colorIndex);
        }
        if (_colorForClient.TryGetValue(colorIndex, out var v))
        {
            return v;
        }

        if (colorIndex == 0)
        {
            _colorForClient.Add(colorIndex, new Color(1, 1, 1, 0.3f));
        }
        else if ((colorIndex % 4) + 1 == 1)
        {
            _colorForClient.Add(colorIndex, new Color(1.0f, 1.0f, 0.0f, 0.3f));
        }
        else if ((colorIndex % 4) + 1 == 2)
        {
            _colorForClient.Add(colorIndex, new Color(0.5f, 0.0f, 0.0f, 0.3f));
        }
        else if ((colorIndex % 4) + 1 == 3)
        {
            _colorForClient.Add(colorIndex, new Color(1.0f, 0.0f, 1.0f, 0.3f));
        }
        else if ((colorIndex % 4) + 1 == 4)
        {
            _colorForClient.Add(colorIndex, new Color(0.5f, 0.5f, 0.5f, 0.3f));
        }
        return _colorForClient[colorIndex];
    }

    /// <summary>
    /// Returns the first IPv4 unicast address of the first wireless or Ethernet interface, in
    /// enumeration order, and skips every other interface type. Returns null when none of these
    /// interfaces has an IPv4 address.
    /// </summary>
    IPAddress getIP()
    {
        foreach (var ni in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
        {
            if (ni.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211 ||
                ni.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet)
            {
                foreach (var i in ni.GetIPProperties().UnicastAddresses)
                {
                    if (i.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        return i.Address;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Uses the local address as the result and tries UPnP only when that address is in a private
    /// range. When UPnP works, it asks the backend for the public address. Every failure is logged
    /// and leaves the local address in place. Returns null when no interface address exists.
    /// </summary>
    public async UniTask<string> GetExternalIPAddressAsync()
    {
        privateIPAddress = publicIPAddress = getIP();
        if (privateIPAddress != null && isPrivateAddress(privateIPAddress.ToString()))
        {
            Debug.Log("isPrivate IP Address: " + privateIPAddress?.ToString());
            try
            {
                // Discovery throws when there is no network; the outer catch keeps that inside
                // this method.
                if (UPnP.NAT.Discover())
                {
                    isUnderUPnP = true;
                    Debug.Log("NAT supports UPnP");
                    try
                    {
                        APIResponse<ClientPublicIPAddressResponseDTO> response = await _clientInfoAPI.GetClientIPAddressAsync();
                        // Throws on a failed response. The inner catch logs it, and isUnderUPnP
                        // stays set.
                        response.EnsureSuccessStatusCode();
                        ClientPublicIPAddressResponseDTO clientPublicIP = response.Data;
                        publicIPAddress = System.Net.IPAddress.Parse(clientPublicIP.ClientIpAddress);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            catch (Exception e)
            {
                // came here with no network
                Debug.LogException(e);
            }
        }
        return publicIPAddress?.ToString();
    }

    bool isPrivateAddress(string ipAddress)
    {
        if (ipAddress.StartsWith("192.168."))
        {
            return true;
        }
        else if (ipAddress.StartsWith("10."))
        {
            return true;
        }

        for (int i = 0; i < 16; i++)
        {
            if (ipAddress.StartsWith("172." + (16 + i) + "."))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Resets the builder tables to this host alone and adopts the loaded file, which assigns host
    /// uids to all of it. Then it creates the server with its callbacks and starts the leave check,
    /// the UDP listener and the message loop. It always returns true; nothing thrown by setUpServer
    /// is caught here.
    /// </summary>
    public bool SetupServer(int port, string pwd)
    {
        // Stored for discovery replies; the password is encrypted with itself as the key.
        lastlyUsedEncryptedPwd = CollaborationManager.Encrypt(pwd, pwd);
        mIsServer = true;

        myId = BffAccessTokenService.Instance.LoggedInUser?.Username;

        _builderNameToIdDic.Clear();
        _builderNameToIdDic.Add(BffAccessTokenService.Instance.LoggedInUser?.Username + "(Host)", myId);

        idToBuilderNameDic.Clear();
        idToBuilderNameDic.Add(myId, BffAccessTokenService.Instance.LoggedInUser?.UserId + "(Host)");

        selectingBricksByBuilders.Clear();
        selectingBricksByBuilders.Add(myId, new List<LDrawPart>());

        // Must come after mIsServer is set to true, so that generateGUIDDictionay hands out
        // positive uids.
        TargetFile = _loadedFileService.LoadedFile;
        Tabbar.Current.UpdateTabbarItemForCollaboration(this.targetFile, true);

        receivingMsgQueue.Clear();

        _server = new CollaborationServer(_networkFileService, BffAccessTokenService.Instance);
        // May run off the main thread, hence the lock around the shared queue.
        _server.onReceiveMsg = (Collaboration_MessageW msg) =>
        {
            lock (this)
            {
                receivingMsgQueue.Enqueue(msg);
            }
        };
        _server.onConnected = OnClientConnected;
        _server.onDisconnected = OnClientDisconnected;
        _server.setUpServer(_relayServiceUri, port, pwd);

        isConnected = true;
        isClosed = false;

        // publicIPAddress is set only once GetExternalIPAddressAsync has run.
        if (publicIPAddress != null)
        {
            CachedHostAddress = publicIPAddress?.ToString() + ":" + port.ToString();
        }

        if (onConnectionStateChanged != null)
        {
            onConnectionStateChanged();
        }

        if (ChatPopUpIcon.current == null)
        {
            ChatPopUpIcon.Instantiate();
        }

        StartCoroutine(coRoutineCheckLeaveBuilder());
        setUpUDPListener();

        MessageHanlder = HandleMessage_CO();
        StartCoroutine(MessageHanlder);
        return true;
    }

    /// <summary>
    /// Every 10 seconds, removes each builder whose last ping (see OnSelectingBricks) is more than
    /// 60 seconds old. It announces the removal through leaveFromHost, clears the builder from the
    /// name, id and selection tables, and raises onJoinOrLeaveBuilder. Removal waits until the scan
    /// ends, because the dictionary cannot change while its keys are enumerated. The loop ends when
    /// isConnected goes false.
    /// </summary>
    IEnumerator coRoutineCheckLeaveBuilder()
    {
        List<string> victimIdList = new List<string>();
        while (true)
        {
            if (!isConnected)
            {
                break;
            }
            foreach (var builderId in _idToLastPingTime.Keys)
            {
                if (Time.time - _idToLastPingTime[builderId] > 60f)
                {
                    leaveFromHost(builderId);
                    victimIdList.Add(builderId);
                }
            }
            if (victimIdList.Count > 0)
            {
                foreach (var victimId in victimIdList)
                {
                    _idToLastPingTime.Remove(victimId);
                    if (idToBuilderNameDic.ContainsKey(victimId))
                    {
                        _builderNameToIdDic.Remove(idToBuilderNameDic[victimId]);
                    }
                    idToBuilderNameDic.Remove(victimId);
                    selectingBricksByBuilders.Remove(victimId);
                }
                victimIdList.Clear();
                if (onJoinOrLeaveBuilder != null)
                {
                    onJoinOrLeaveBuilder();
                }
            }
            yield return new WaitForSeconds(10f);
        }
    }

    /// <summary>
    /// Returns 1 when the password is accepted. Returns -2 when a LAN host was found but
    /// HostInfo.Verify rejected the password. Returns -1 when the host is not on the LAN and the
    /// relay returns no session for that name and password.
    /// </summary>
    public int VerifyHost(string hostName, string pwd)
    {
        if (LocalHostNameToInfoDic.TryGetValue(hostName, out var v))
        {
            if (!v.Verify(pwd))
            {
                return -2;
            }

            return 1;
        }
        if (GetSessionInfo(hostName, pwd) == null)
        {
            return -1;
        }
        return 1;
    }

    /// <summary>
    /// Builds the relay query from the escaped host name and password, with null becoming empty,
    /// then fetches the JSON and deserialises it. Any failure, whether network or parsing, yields
    /// null, which callers treat as "no session".
    /// </summary>
    private SessionInfoResponse GetSessionInfo(string hostName, string pwd)
    {
        string url = string.Format(k_GetSessionInfoUriFormat, _relayServiceUri, Uri.EscapeDataString(hostName ?? ""), Uri.EscapeDataString(pwd ?? ""));
        try
        {
            string json = _networkFileService.GetStringFromURL(url, 5);

            return Newtonsoft.Json.JsonConvert.DeserializeObject<SessionInfoResponse>(json);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Tries three routes in order and stops at the first that leaves isClosed false: a host found
    /// by LAN discovery, the address the relay reports for the session, and finally a tunnel
    /// through the relay. CreateClient marks the session open before each attempt, and a connect
    /// that throws marks it closed again, which lets the next route run. Returns false for a null
    /// host name or when every route threw.
    /// </summary>
    public bool SetupClient(string hostName, string pwd)
    {
        if (hostName == null)
        {
            return false;
        }

        myId = BffAccessTokenService.Instance.LoggedInUser?.Username;
        mIsServer = false;
        // Starts closed, so the later routes run when the host was not found on the LAN.
        isClosed = true;
        receivingMsgQueue.Clear();

        if (LocalHostNameToInfoDic.TryGetValue(hostName, out var v))
        {
            try
            {
                _client = CreateClient();
                _client.ConnectTo(v.IPAddress, v.Port);
            }
            catch (Exception e)
            {
                isConnected = false;
                isClosed = true;
                Debug.LogException(e);
            }
        }

        // if not found in the local network, try through public network
        // using a server
        if (isClosed)
        {
            // If session info cannot be gotten, just continue to the next else-if block that uses the relay service.
            try
            {
                var sessionInfo = GetSessionInfo(hostName, pwd);
                // A null session leaves isClosed true, so control falls through to the relay
                // route.
                if (sessionInfo != null)
                {
                    _client = CreateClient();
                    _client.ConnectTo(sessionInfo.IpAddress, sessionInfo.PortNo);
                }
            }
            catch (Exception e)
            {
                isConnected = false;
                isClosed = true;
                Debug.LogException(e);
            }

            if (isClosed)
            {
                try
                {
                    _client = CreateClient();
                    _client.ConnectToWithRelayService(_relayServiceUri, hostName, pwd);
                }
                catch (Exception e)
                {
                    isConnected = false;
                    isClosed = true;
                    Debug.LogException(e);
                }
            }
        }

        if (!isClosed && ChatPopUpIcon.current == null)
        {
            ChatPopUpIcon.Instantiate();
        }

        return !isClosed;
    }

    /// <summary>
    /// Wires up the message, connect and disconnect callbacks and marks the session open. Callers
    /// reset the flags if the connect call throws.
    /// </summary>
    CollaborationClient CreateClient()
    {
        CollaborationClient result = new CollaborationClient();
        result.OnReceiveMsg += msg => { lock (this) { receivingMsgQueue.Enqueue(msg); } };
        result.OnDisconnected += OnDisconnected_Client;
        result.OnConnected += OnConnectedToHost;

        isConnected = true;
        isClosed = false;

        return result;
    }

    /// <summary>
    /// Tears the session down in an order that matters. The leave message goes out while the
    /// connection is still up, then the server or client is terminated and any UPnP forwarding rule
    /// is removed, then the UDP threads and sockets are stopped. Setting TargetFile to null clears
    /// every uid map before onClosed runs.
    /// </summary>
    public void Close()
    {
        chatMsgList.Clear();

        _builderNameToIdDic.Clear();
        _clientIdGenerator = 1;

        selectingBricksByBuilders.Clear();
        idToBuilderNameDic.Clear();
        _builderNameToIdDic.Clear();

        if (mIsServer)
        {
            if (_server != null)
            {
                // leaveFromHost sends immediately, so the message goes out before terminate closes
                // the connections.
                leaveFromHost(myId);
                _server.terminate();
                try
                {
                    if (isUnderUPnP)
                    {
                        // The rule is removed by the port stored in preferences, not by a port
                        // kept in this class.
                        UPnP.NAT.DeleteForwardingRule(Preferences.Instance.PriviNexConfig.LastlyUsedPortNumberForBuildTogether,
                                                      ProtocolType.Tcp);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
        else if (_client != null)
        {
            leaveFromHost(myId);
            try
            {
                _client.Terminate();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        isConnected = false;
        isClosed = true;
        if (udpListeningThread != null && udpListeningThread.IsAlive)
        {
            udpListeningThread.Abort();
            udpListeningThread = null;
        }
        if (receivingUdpClient != null)
        {
            receivingUdpClient.Close();
        }
        if (udpSendingThread != null && udpSendingThread.IsAlive)
        {
            udpSendingThread.Abort();
            udpSendingThread = null;
        }
        if (sendingUdpClient != null)
        {
            sendingUdpClient.Close();
        }

        // Runs through the setter, which empties all uid maps and resets the counters.
        TargetFile = null;

        if (onClosed != null)
        {
            onClosed();
        }

        if (ProgressBox.current != null)
        {
            ProgressBox.current.Complete();
        }
    }

    // coroutine for sending selecting bricks
    System.Collections.IEnumerator coRoutineForPeriodicSendingSelectingBricks()
    {
        // Once a second, sends this builder's current selection as part uids. On the host these
        // messages also serve as the pings that coRoutineCheckLeaveBuilder checks. While
        // disconnected it waits 3 seconds between checks, and it ends once the session is closed.
        while (true)
        {
            if (isClosed)
            {
                break;
            }

            if (!isConnected)
            {
                yield return new WaitForSeconds(3f);
                continue;
            }

            Collaboration_SelectingBricks msg = new Collaboration_SelectingBricks();
            msg.initiatorId = myId;

            // fill msg here
            List<LDrawPart> selectingList = new List<LDrawPart>(SelectionManager.Instance.SelectingList);
            msg.guid = new int[selectingList.Count];
            for (int i = 0; i < selectingList.Count; i++)
            {
                LDrawPart ldrawPart = selectingList[i];
                // A part with no uid leaves 0 in its slot.
                ldrawPartToUIDMap.TryGetValue(ldrawPart, out msg.guid[i]);
            }

            if (mIsServer)
            {
                _server.sendToAll(msg);
            }
            else
            {
                _client.SendToServer(msg);
            }

            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Sends a Connect message only to the connection that just opened.
    /// </summary>
    public void OnClientConnected(CollaborationClientHandler handler)
    {
        Collaboration_Connect msg = new Collaboration_Connect();

        _server.sendToClient(handler, msg);
    }

    /// <summary>
    /// Does nothing. Builder tables change only through leave messages and the ping timeout in
    /// coRoutineCheckLeaveBuilder.
    /// </summary>
    public void OnClientDisconnected(CollaborationClientHandler handler)
    {
    }

    // replying message for loadmodel msg
    HashSet<LDrawModel> ExtractCustomModels(LDrawModel model)
    {
        // Walks breadth-first from model through its parts and collects model plus every custom
        // model reachable below it. Custom models that already have a uid are neither collected
        // nor walked into, but the root is always included. Example: a custom model A that holds a
        // custom B and a standard part yields {A, B}.
        HashSet<LDrawModel> result = new HashSet<LDrawModel>();
        Queue<LDrawModel> q = new Queue<global::LDrawModel>();
        q.Enqueue(model);
        while (q.Count != 0)
        {
            LDrawModel currentModel = q.Dequeue();
            result.Add(currentModel);
            foreach (LDrawStep step in currentModel.Steps)
            {
                foreach (LDrawPrimitive prim in step.SubPrimitives)
                {
                    if (prim is LDrawPart)
                    {
                        LDrawPart part = prim as LDrawPart;
                        if (part.Model.IsCustomModel && !q.Contains(part.Model) && !ldrawModelToUIDMap.ContainsKey(part.Model))
                        {
                            q.Enqueue(part.Model);
                        }
                    }
                }
            }
        }
        return result;
    }

    // replying message for loadmodel msg
    void GenerateCustomModelInfo(ICollection<LDrawModel> collection, out string modelContents, out string connContents, out string collContents)
    {
        // Builds three texts. Each model becomes a header line "0 BUILD_TOGETHER_CUSTOM_MODEL name
        // type" followed by its MPD text. Connectivity and collider lists are added only when they
        // are non-empty, each after a header that carries only the name. ParseCustomModelInfo
        // splits on these headers, so both sides must keep the same layout.
        using (var sw = new StringWriter())
        {
            StringBuilder sbConn = new StringBuilder();
            StringBuilder sbColl = new StringBuilder();
            foreach (LDrawModel customModel in collection)
            {
                sw.Write("0 BUILD_TOGETHER_CUSTOM_MODEL {0} {1}\r\n", customModel.FileName, customModel.ModelType);
                LDrawFile tmpLDrawFile = new LDrawFile();
                tmpLDrawFile.SubModels.Add(customModel);
                _mpdFileWriter.Write(tmpLDrawFile, sw);

                if (customModel.ConnectivityList != null && customModel.ConnectivityList.Count > 0)
                {
                    sbConn.Append("0 BUILD_TOGETHER_CUSTOM_MODEL " + customModel.FileName + "\r\n");
                    _connectivityFileWriter.WriteToString(new ConnectivityFile
                                                          {
                                                              ConnectivityList = customModel.ConnectivityList
                                                          }, sbConn);
                }

                if (customModel.ColliderList != null && customModel.ColliderList.Count > 0)
                {
                    sbColl.Append("0 BUILD_TOGETHER_CUSTOM_MODEL " + customModel.FileName + "\r\n");
                    // The connectivity writer serialises the collider file too.
                    _connectivityFileWriter.WriteToString(new ColliderFile
                                                          {
                                                              ColliderList = customModel.ColliderList
                                                          }, sbColl);
                }
            }
            modelContents = sw.ToString();
            connContents = sbConn.ToString();
            collContents = sbColl.ToString();
        }
    }

    /// <summary>
    /// Writes a flexible element as its main model followed by the generated mesh or string models
    /// its parts use, each after a BUILD_TOGETHER_FLEXIBLE_MODEL header. ParseFlexibleModelInfo
    /// takes the first model it reads as the main one, so the main model must stay first.
    /// </summary>
    void GenerateFlexibleModelInfo(LDrawModel flexibleModel, out string modelContents)
    {
        using (var sw = new StringWriter())
        {
            List<LDrawModel> modelList = new List<LDrawModel>();
            modelList.Add(flexibleModel);

            foreach (var step in flexibleModel.Steps)
            {
                foreach (var part in step.SubParts)
                {
                    if (part.Model.IsModelForGeneratedMesh || part.Model.IsModelForGeneratedString)
                    {
                        modelList.Add(part.Model);
                    }
                }
            }

            foreach (var model in modelList)
            {
                sw.Write("0 BUILD_TOGETHER_FLEXIBLE_MODEL {0} {1}\r\n", model.FileName, model.ModelType);
                LDrawFile tmpLDrawFile = new LDrawFile();
                tmpLDrawFile.SubModels.Add(model);
                _mpdFileWriter.Write(tmpLDrawFile, sw);
            }


            modelContents = sw.ToString();
        }
    }

    /// <summary>
    /// Answers a client's model request, replying only to the asking connection. The reply holds
    /// the whole file as MPD text, the custom models used anywhere in the active model along with
    /// their physics sections, and uid trees for every submodel in file order. A fresh luid map is
    /// created for the requester here, and SetUID needs that map before it can record the client's
    /// later edits.
    /// </summary>
    void OnLoadModel_Host(Collaboration_MessageW msg)
    {
        if (TargetFile == null)
        {
            return;
        }

        // build response msg here
        Collaboration_LoadModel loadModelMsg = new Collaboration_LoadModel();
        loadModelMsg.initiatorId = msg.messageA.initiatorId;

        using (var sw = new StringWriter())
        {
            _mpdFileWriter.Write(TargetFile, sw, new LDrawFileWriteOptions
                                                 {
                                                     IncludeStudioPartData = true,
                                                     WriteWithPriviNexIds = false,
                                                 });
            loadModelMsg.contents = sw.ToString();
        }

        HashSet<LDrawModel> customModelSet = new HashSet<LDrawModel>();
        // Collects custom models from every part at any depth of the active model; the set removes
        // duplicates across parts.
        foreach (var part in TargetFile.ActiveModel.RecursiveSubLDrawPartsSet)
        {
            if (part.Model.IsCustomModel)
            {
                foreach (var customModel in ExtractCustomModels(part.Model))
                {
                    customModelSet.Add(customModel);
                }
            }
        }
        if (customModelSet.Count > 0)
        {
            GenerateCustomModelInfo(customModelSet,
                                    out loadModelMsg.customPartsModelContents,
                                    out loadModelMsg.customPartsConnContents,
                                    out loadModelMsg.customPartsCollContents);
        }

        // Set UIDs
        userIdToluidToguidMap[msg.messageA.initiatorId] = new Dictionary<int, int>();
        // The modelDatas array follows targetFile.SubModels order, and the client pairs entries
        // with its own submodels by that index.
        loadModelMsg.modelDatas = new Collaboration_ModelData[targetFile.SubModels.Count];
        for (int i = 0; i < targetFile.SubModels.Count; i++)
        {
            // isForLoadModel leaves out per-part custom text and nested model data; the MPD text
            // and the custom sections above carry the models.
            loadModelMsg.modelDatas[i] = generateModelData(targetFile.SubModels[i], true, true);
        }

        msg.handler.Send(loadModelMsg);
    }

    /// <summary>
    /// Rebuilds custom models and their physics from the three texts that GenerateCustomModelInfo
    /// writes. Each text is split into lines and trimmed, which also drops carriage returns, then
    /// cut at every header. The lines gathered since the previous header are parsed under that
    /// header's name, and names are lowercased. A model already in CustomModelDic, or physics
    /// already stored under the same name, is kept and the new copy is ignored.
    /// </summary>
    void ParseCustomModelInfo(LDrawFile file, string modelContents, string connContents, string collContents)
    {
        // Parses one block of lines. An empty block, as found at the first header, is skipped. The
        // buffer is cleared in every case but the empty one, ready for the next block.
        void ParseModel(List<string> linesListForAModel, string fileName, LDrawPathType pathType)
        {
            if (linesListForAModel.Count == 0)
            {
                return;
            }

            var state = new BufferedReadingState(linesListForAModel);
            LDrawModel model = _modelReader.Read(ref state, fileName);
            if (model != null)
            {
                model.IsCustomModelInIO = true;
                model.FileName = fileName;
                model.ModelType = pathType;
                model.isNullModel = false;
                model.IsParsed = true;
                // TryAdd keeps the first model of a name, and only a model that was added sets the
                // path type.
                if (file.CustomModelDic.TryAdd(fileName, model))
                {
                    file.CustomNameToPathTypeMap[fileName] = pathType;
                }
            }
            else
            {
                string debugTest = "";
                foreach (var line in linesListForAModel)
                {
                    debugTest = debugTest + line + "\r\n";
                }
                Debug.Log("Error!!!!\r\n" + debugTest);
            }
            linesListForAModel.Clear();
        }
        
        if (!string.IsNullOrEmpty(modelContents))
        {
            string[] lines = modelContents.Split('\n');
            List<string> linesListForAModel = new List<string>();

            string lastFileName = null;
            LDrawPathType lastPathType = LDrawPathType.ModelDat;
            
            foreach (var l in lines)
            {
                var line = l.Trim();
                if (line.StartsWith("0 " + "BUILD_TOGETHER_CUSTOM_MODEL "))
                {
                    ParseModel(linesListForAModel, lastFileName, lastPathType);

                    var splittedWords = line.Substring(("0 " + "BUILD_TOGETHER_CUSTOM_MODEL ").Length).Split(' ');

                    lastFileName = splittedWords[0].Trim().ToLower();
                    // Enum.Parse throws for a type name the enum does not define.
                    lastPathType = (LDrawPathType)Enum.Parse(typeof(LDrawPathType), splittedWords[1].Trim());
                }
                else
                {
                    linesListForAModel.Add(line);
                }
            }
                                        
            // Flushes the block after the last header.
            ParseModel(linesListForAModel, lastFileName, lastPathType);
        }

        if (!string.IsNullOrEmpty(connContents))
        {
            string[] lines = connContents.Split('\n');
            List<string> linesListForAModel = new List<string>();
            string fileName = null;

            void ParseConnectivityFile(List<string> linesListForAModel)
            {
                ConnectivityFile tmpConnFile = null;
                var subLines = linesListForAModel.ToArray();
                var tmpData = new StringReaderData(1, subLines);
                if (_connectivityFileReader.TryReadFile(tmpData, out var tmpPhysicsFile))
                {
                    tmpConnFile = tmpPhysicsFile as ConnectivityFile;
                }
                // A failed read still stores null under the name, and that null then blocks later
                // copies of the same name.
                if (!file.CustomConnectivityDic.ContainsKey(fileName))
                {
                    file.CustomConnectivityDic[fileName] = tmpConnFile;
                }
                linesListForAModel.Clear();
            }

            foreach (var l in lines)
            {
                var line = l.Trim();
                if (line.StartsWith("0 " + "BUILD_TOGETHER_CUSTOM_MODEL "))
                {
                    if (linesListForAModel.Count != 0)
                    {
                        ParseConnectivityFile(linesListForAModel);
                    }
                    fileName = line.Substring(("0 " + "BUILD_TOGETHER_CUSTOM_MODEL ").Length).ToLower();
                    // Replaces the last four characters with the connectivity extension. Example:
                    // "brick.dat" becomes "brick.conn".
                    fileName = fileName.Substring(0, fileName.Length - 4) + ".conn";

                }
                else
                {
                    linesListForAModel.Add(line);
                }
            }

            if (linesListForAModel.Count != 0)
            {
                ParseConnectivityFile(linesListForAModel);
            }
        }
        
        if (!string.IsNullOrEmpty(collContents))
        {
            string[] lines = collContents.Split('\n');
            List<string> linesListForAModel = new List<string>();
            string fileName = null;

            void ParseColliderFile(List<string> linesListForAModel)
            {
                ColliderFile tmpCollFile = null;
                var subLines = linesListForAModel.ToArray();
                var tmpData = new StringReaderData(1, subLines);
                if (_colliderFileReader.TryReadFile(tmpData, out var tmpPhysicsFile))
                {
                    tmpCollFile = tmpPhysicsFile as ColliderFile;
                }
                if (!file.CustomColliderDic.ContainsKey(fileName))
                {
                    file.CustomColliderDic[fileName] = tmpCollFile;
                }
                linesListForAModel.Clear();
            }

            foreach (var l in lines)
            {
                var line = l.Trim();
                if (line.StartsWith("0 " + "BUILD_TOGETHER_CUSTOM_MODEL "))
                {
                    if (linesListForAModel.Count != 0)
                    {
                        ParseColliderFile(linesListForAModel);
                    }
                    fileName = line.Substring(("0 " + "BUILD_TOGETHER_CUSTOM_MODEL ").Length).ToLower();
                    // Example: "brick.dat" becomes "brick.col".
                    fileName = fileName.Substring(0, fileName.Length - 4) + ".col";

                }
                else
                {
                    linesListForAModel.Add(line);
                }
            }

            if (linesListForAModel.Count != 0)
            {
                ParseColliderFile(linesListForAModel);
            }
        }
    }

    /// <summary>
    /// Reads models written by GenerateFlexibleModelInfo into file, replacing submodels of the same
    /// name. The first model read becomes the main model, and the others are generated helpers.
    /// Afterwards the main model is flagged as a submodel, and every model in the file that is not
    /// a submodel is flattened, which includes the helpers just read. Returns the main model.
    /// </summary>
    LDrawModel ParseFlexibleModelInfo(LDrawFile file, string modelContents)
    {
        LDrawModel mainModel = null;
        if (!string.IsNullOrEmpty(modelContents))
        {
            string[] lines = modelContents.Split('\n');
            List<string> linesListForAModel = new List<string>();

            void ParseFlexibleModel(List<string> linesListForAModel)
            {
                if (linesListForAModel.Count == 0)
                {
                    return;
                }

                var state = new BufferedReadingState(linesListForAModel);
                LDrawModel model = _modelReader.Read(ref state);
                if (model != null)
                {
                    if (mainModel == null)
                    {
                        mainModel = model;
                    }
                    model.ModelType = LDrawPathType.ModelDat; // Flexible model must be LDrawPathType.ModelDat.

                    if (model != mainModel)
                    {
                        // A helper is marked as a generated string only when the main model's part
                        // info names a Hose; otherwise the flag is set false.
                        var firstPartInfo = PartInfoService.Instance.GetFirstMappingInfoFromLDraw(mainModel.OriginalFilename);
                        model.IsModelForGeneratedString = firstPartInfo.FlexiblePartType == FlexiblePartType.Hose;
                    }

                    model.isNullModel = false;
                    file.ReplaceSubModel(model);

                    model.IsParsed = true;
                    model.isSubModel = false;
                }
                else
                {
                    string debugTest = "";
                    foreach (var line in linesListForAModel)
                    {
                        debugTest = debugTest + line + "\r\n";
                    }
                    Debug.Log("Error!!!!\r\n" + debugTest);
                }
                linesListForAModel.Clear();
            }

            foreach (var l in lines)
            {
                var line = l.Trim();
                if (line.StartsWith("0 " + "BUILD_TOGETHER_FLEXIBLE_MODEL "))
                {
                    ParseFlexibleModel(linesListForAModel);
                }
                else
                {
                    linesListForAModel.Add(line);
                }
            }

            ParseFlexibleModel(linesListForAModel);
        }
        
        mainModel.isSubModel = true;
        foreach (LDrawModel model in file.SubModels)
        {
            if (!model.isSubModel)
            {
                _modelFlattener.FlattenModel(model);
            }
        }

        return mainModel;
    }

    /// <summary>
    /// Only the client that asked handles the reply; for others it returns null, and
    /// HandleMessage_CO runs nothing. Setting isOnLoadingModel first stops the queue from draining
    /// until LoadModel_ClientCO clears it.
    /// </summary>
    IEnumerator OnLoadModel_Client(Collaboration_MessageW msgA)
    {
        if (msgA.messageA.initiatorId != myId)
        {
            return null;
        }

        isOnLoadingModel = true;

        return LoadModel_ClientCO(msgA.messageA as Collaboration_LoadModel);
    }

    // added for loading custom/flexible models
    IEnumerator LoadModel_ClientCO(Collaboration_LoadModel msg)
    {
        // Builds a new file from the host's reply: custom models first, then the MPD text, waiting
        // frame by frame for each to finish loading. Then it sets the field targetFile directly
        // instead of going through TargetFile, so no local uids are generated. The host's uid
        // trees are applied to each submodel by index. Every wait ends early if the connection
        // drops.
        _guidToluidMap.Clear();

        LDrawFile file = new LDrawFile();

        // The services get the new file's dictionaries before parsing fills them, so custom
        // physics parsed below can be found through the services.
        _connectivityDatabaseService.UpdateLoadedFileCustomPhysics(file.CustomConnectivityDic);
        _colliderDatabaseService.UpdateLoadedFileCustomPhysics(file.CustomColliderDic);

        // Lets the path library resolve the custom names that parsing is about to register.
        _ldrawPathLibrary.customNameToPathTypeMap = file.CustomNameToPathTypeMap;

        ParseCustomModelInfo(file, msg.customPartsModelContents, msg.customPartsConnContents, msg.customPartsCollContents);

        // waiting until loading all custom models
        // (because they can not be found in the local folder)

        bool isCustomModelLoadingDone = true;

        // Polls every frame until all custom models report fully loaded. Custom models must be
        // ready before the MPD text that refers to them is read.
        do
        {
            isCustomModelLoadingDone = true;
            foreach (var cm in file.CustomModelDic.Values)
            {
                if (!cm.IsFullyLoaded)
                {
                    isCustomModelLoadingDone = false;
                }
            }

            if (isCustomModelLoadingDone)
            {
                break;
            }
            else
            {
                yield return null;
            }
        } while (isConnected);
        
        using (var sr = new StringReader(msg.contents))
        {
            _mpdFileReader.ReadInto(file, sr);
            _modelLibrary.AssignPartModelReferencesFromLibrary(file);
        }

        // Waits for the active model, and through it the parts it uses, to finish loading before
        // the file is opened.
        do
        {
            if (file.ActiveModel.IsFullyLoaded)
            {
                break;
            }
            else
            {
                yield return null;
            }
        } while (isConnected);

        targetFile = file;
        file.FilePath = file.ActiveModel.FileName;

        BelleMex.Instance.OpenModelByLDrawFile(this.targetFile);

        // gerating UIDs
        for (int i = 0; i < file.SubModels.Count; i++)
        {
            // Index i pairs this client's submodel with the host's modelDatas[i], which assumes
            // both files list submodels in the same order.
            ApplyUid(msg.initiatorId, file.SubModels[i], msg.modelDatas[i]);
        }

        isOnLoadingModel = false;
    }

    /// <summary>
    /// Lists the uids of all models, steps and parts in breadth-first order, starting from the
    /// file's submodels, with -1 for any object that has no uid yet. A model drawn as a submodel is
    /// queued again each time a part uses it, so a shared model appears once per use.
    /// </summary>
    void extractGUIDForTargetFile(List<int> modelGUIDList, List<int> stepGUIDList, List<int> partGUIDList)
    {
        if (TargetFile == null)
        {
            return;
        }

        Queue<LDrawModel> q = new Queue<global::LDrawModel>();
        foreach (var m in TargetFile.SubModels)
        {
            q.Enqueue(m);
        }

        while (q.Count != 0)
        {
            var model = q.Dequeue();

            int buffer = 0;
            if (!ldrawModelToUIDMap.TryGetValue(model, out buffer))
            {
                buffer = -1;
            }
            modelGUIDList.Add(buffer);
            foreach (var step in model.Steps)
            {
                if (!ldrawStepToUIDMap.TryGetValue(step, out buffer))
                {
                    buffer = -1;
                }
                stepGUIDList.Add(buffer);
                foreach (var prim in step.SubPrimitives)
                {
                    if (prim is LDrawPart)
                    {
                        if (!ldrawPartToUIDMap.TryGetValue(prim as LDrawPart, out buffer))
                        {
                            buffer = -1;
                        }
                        partGUIDList.Add(buffer);
                        if ((prim as LDrawPart).Model.IsRenderedAsSubModel)
                        {
                            q.Enqueue((prim as LDrawPart).Model);
                        }
                    }
                }
            }
        }
    }

    // added for updateing msg from client to host
    bool GetUID(string fromUserId, int uid, out int luid)
    {
        // Translates a uid received from fromUserId into the key used in this instance's maps, and
        // returns false with luid 0 when the uid is unknown. On the host, positive uids are
        // already host uids and negative ones are looked up in the sender's luid map. On a client,
        // host uids go through _guidToluidMap. Example: client A's -5 was bound to 42. The host
        // maps (A, -5) to 42, client A maps 42 back to -5, and other clients map 42 to 42.
        luid = 0;

        if (mIsServer)
        {
            if (uid > 0)
            {
                luid = uid;
                return true;
            }
            if (userIdToluidToguidMap.TryGetValue(fromUserId, out Dictionary<int, int> luidTOguidMap) && luidTOguidMap.TryGetValue(uid, out luid))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            if (!_guidToluidMap.TryGetValue(uid, out luid))
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Records a uid pairing after the host has assigned a uid. The host keeps the sender's
    /// negative luid mapped to the new host uid, and ignores positive luids and senders that have
    /// no map. A client maps the host uid to its own luid for objects it created (luid not 0), so
    /// its maps stay keyed by the original negative uid. For objects made by others it maps the
    /// host uid to itself.
    /// </summary>
    void SetUID(string initiatorId, int luid, int uid)
    {
        if (mIsServer)
        {
            if (luid > 0)
            {
                return;
            }
            if (userIdToluidToguidMap.TryGetValue(initiatorId, out Dictionary<int, int> luidTOguidMap))
            {
                luidTOguidMap[luid] = uid;
            }
        }
        else
        {
            if (initiatorId == myId && luid != 0)
            {
                _guidToluidMap[uid] = luid;
            }
            else
            {
                _guidToluidMap[uid] = uid;
            }
        }
    }

    /// <summary>
    /// Unwraps the message and returns the handler coroutine, which HandleMessage_CO then steps
    /// through. The other On* wrappers below follow the same pattern.
    /// </summary>
    IEnumerator OnAddBricks(Collaboration_MessageW msga)
    {
        Collaboration_AddBricks msgAddBricks = msga.messageA as Collaboration_AddBricks;
        return OnAddBricks_CO(msgAddBricks);
    }

    /// <summary>
    /// The host rejects the whole batch when any parent step is unknown or detached, echoing it
    /// with state -1 so the initiator undoes. The initiator binds host uids onto its parts, or
    /// undoes on rejection. Everyone else builds each part in turn: resolve the step, reuse or
    /// create the part, find its model, wait until that model is ready, insert the part and bind
    /// its uids. The host then rebroadcasts the batch carrying host uids.
    /// </summary>
    IEnumerator OnAddBricks_CO(Collaboration_AddBricks msg)
    {
        if (mIsServer && !canInsertBricks(msg.initiatorId, msg.parts))
        {
            msg.state = -1;
            _server.sendToAll(msg);
            yield break;
        }

        if (msg.initiatorId == myId)
        {
            if (msg.state == -1)
            {
                // fail
                OkayWindow.Instantiate("Fail to add bricks (Someone have removed the step)", "Fail to Add Bricks");

                UndoAction(msg);
            }
            else
            {
                for (int i = 0; i < msg.parts.Length; i++)
                {
                    // luid holds the initiator's original negative uid, which is the key its local
                    // map uses for the part.
                    LDrawPart part = uidToLDrawPartMap[msg.parts[i].luid];
                    ApplyUid(msg.initiatorId, part, msg.parts[i]);
                }
            }
            yield break;
        }

        for (int partCount = 0; partCount < msg.parts.Length; ++partCount)
        {
            Collaboration_PartData partData = msg.parts[partCount];
            var parentStepUID = 0;
            if (!GetUID(msg.initiatorId, partData.parentStepUid, out parentStepUID))
            {
                Debug.Log(string.Format("Error: {0} is not existing.", partData.parentStepUid));
                // A part whose step cannot be resolved is skipped, and the rest of the batch goes
                // on.
                continue;
            }

            LDrawPart part;
            int puid = 0;
            if (GetUID(msg.initiatorId, partData.uid, out puid))
            {
                part = uidToLDrawPartMap[puid];
            }
            else
            {
                part = new LDrawPart();
                part.PartName = partData.partName;
            }

            part.ParentStep = uidToLDrawStepMap[parentStepUID];
            part.ColorCode = partData.colorCode;
            part.TransformMatrix = partData.transformMatrix.getMatrix4x4();
            // Cleared so that exactly one of the branches below sets the model.
            part.Model = null;

            int modelUID = 0;
            // A custom part that carries its model text: parse it into the file, wait for it to
            // load, then look it up by name.
            if (partData.IsCustomPart && !string.IsNullOrEmpty(partData.customModelContents))
            {
                yield return AddCustomModel_CO(partData);

                part.Model = _modelLibrary.GetModelForFileName(part.PartName);
                Debug.Log(part.PartName + ", IsParsed: " + part.Model.IsParsed);
            }
            else if (partData.isSubModel && partData.modelDataInBytes != null)
            {
                Collaboration_ModelData modelData = partData.getModelData();
                if (GetUID(msg.initiatorId, modelData.uid, out modelUID) && uidToLDrawModelMap.TryGetValue(modelUID, out var tmpModel))
                {
                    part.Model = tmpModel;
                    targetFile.AddSubModel(tmpModel);
                }
                else
                {
                    yield return AddNewModel_CO(part, partData);
                }
            }
            else
            {
                // A standard part: wait until the flattening service has it ready before taking it
                // from the library.
                do
                {
                    if (_flatteningService.RequestAndCheckModelFlattening(part.PartName))
                    {
                        break;
                    }
                    yield return null;
                } while (isConnected);
                part.Model = _modelLibrary.GetModelForFileName(part.PartName);
            }

            // Also waits for physical info, and for the source model of a modified flexible or
            // assembly brick. The wait ends early if the connection drops.
            while (!_flatteningService.RequestAndCheckModelFlattening(part.PartName)
                   || !part.Model.IsFullyLoadedWithPhysicalInfo
                   || (part.Model.IsModifiedFlexibleOrAssemblyBrick && !_flatteningService.RequestAndCheckModelFlattening(part.Model.OriginalFilename)))
            {
                if (!isConnected)
                {
                    break;
                }
                yield return null;
            }

            // A reused part may already sit in its step, and then it is not inserted again.
            if (!part.ParentStep.SubPrimitives.Contains(part))
            {
                BelleMex.Instance.addBrick(targetFile, part.ParentStep, part);
            }

            // Writes the updated part data back, so the host's rebroadcast carries host uids.
            msg.parts[partCount] = ApplyUid(msg.initiatorId, part, partData);
        }

        if (mIsServer)
        {
            _server.sendToAll(msg);
        }
    }

    /// <summary>
    /// Parses a custom model sent inside a part message and waits until every custom model in the
    /// file is fully loaded, or until the connection drops. If the name is already in
    /// CustomModelDic, it returns at once.
    /// </summary>
    IEnumerator AddCustomModel_CO(Collaboration_PartData partData)
    {
        if (targetFile.CustomModelDic.ContainsKey(partData.partName))
        {
            yield break;
        }

        ParseCustomModelInfo(targetFile, partData.customModelContents, partData.customConnectivityContents, partData.customColliderContents);

        // waiting until loading all custom models
        bool isCustomModelLoadingDone = true;
        do
        {
            isCustomModelLoadingDone = true;
            foreach (var cm in targetFile.CustomModelDic.Values)
            {
                if (!cm.IsFullyLoaded)
                {
                    isCustomModelLoadingDone = false;
                }
            }

            if (isCustomModelLoadingDone)
            {
                break;
            }
            else
            {
                yield return null;
            }
        } while (isConnected);
    }

    /// <summary>
    /// Rebuilds, breadth-first, a submodel tree sent inside a part message. It creates one
    /// LDrawModel per model data, with steps and parts in the received order. Nested submodel parts
    /// are queued, and their models are attached by name after the loop. When a name clashes with
    /// an existing submodel, the host takes a fresh name and writes it into the data it will
    /// rebroadcast. A client instead renames its own existing model to the fresh name, so the
    /// received model keeps the host's name.
    /// </summary>
    IEnumerator AddNewModel_CO(LDrawPart part, Collaboration_PartData partData)
    {
        Collaboration_ModelData modelData = partData.getModelData();

        Dictionary<string, string> newPartNameDic = new Dictionary<string, string>();

        List<LDrawModel> newModelList = new List<LDrawModel>();

        HashSet<LDrawPart> subModelPartSet = new HashSet<LDrawPart>();
        List<Collaboration_PartData> subModelPartDataList = new List<Collaboration_PartData>();

        Queue<Collaboration_ModelData> waitingQueue = new Queue<Collaboration_ModelData>();
        waitingQueue.Enqueue(modelData);
        while (waitingQueue.Count != 0)
        {
            modelData = waitingQueue.Dequeue();

            LDrawModel model = new LDrawModel();

            // Renaming
            if (targetFile.GetSubModelForModelFileName(modelData.modelFileName) != null)
            {
                // Example: an incoming "sub.ldr" that clashes with a local one is recorded as
                // "sub.ldr" mapped to the name NewSubModelName returns.
                string newModelName = targetFile.NewSubModelName(modelData.modelFileName);
                newPartNameDic.Add(modelData.modelFileName, newModelName);
                if (mIsServer)
                {
                    modelData.modelFileName = newModelName;
                }
            }

            model.FileName = modelData.modelFileName;
            model.OriginalFilename = modelData.originalFileName;
            model.ModelName = modelData.modelFileName;
            model.Description = modelData.modelFileName;
            model.IsSubModel = true;
            model.IsParsed = true;

            newModelList.Add(model);

            for (int modelDataCnt = 0; modelDataCnt < modelData.steps.Length; ++modelDataCnt)
            {
                Collaboration_StepData stepData = modelData.steps[modelDataCnt];
                LDrawStep step = new LDrawStep();
                model.addStep(step);
                for (int stepDataCnt = 0; stepDataCnt < stepData.subParts.Length; ++stepDataCnt)
                {
                    Collaboration_PartData subPartData = stepData.subParts[stepDataCnt];
                    LDrawPart subPart = new LDrawPart();
                    step.addSubPrimitive(subPart);

                    subPart.PartName = subPartData.partName;
                    subPart.ColorCode = subPartData.colorCode;
                    subPart.TransformMatrix = subPartData.transformMatrix.getMatrix4x4();

                    if (subPartData.isSubModel)
                    {
                        subModelPartSet.Add(subPart);
                        subModelPartDataList.Add(subPartData);
                        waitingQueue.Enqueue(subPartData.getModelData());
                    }
                    else if (subPartData.IsCustomPart && subPartData.customModelContents != null)
                    {
                        // A custom sub-part is parsed and loaded before its model is looked up by
                        // name.
                        yield return AddCustomModel_CO(subPartData);
                        subPart.Model = _modelLibrary.GetModelForFileName(subPart.PartName);
                    }
                    else
                    {
                        // A standard sub-part waits for the flattening service, as the outer
                        // handlers do.
                        do
                        {
                            if (_flatteningService.RequestAndCheckModelFlattening(subPartData.partName))
                            {
                                break;
                            }
                            yield return null;
                        } while (isConnected);
                        
                        subPart.Model = _modelLibrary.GetModelForFileName(subPart.PartName);
                    }


                }
            }
        }

        // Adding model to Loaded File must be first before assigning Custom models.
        for (int i = 0; i < newModelList.Count; i++)
        {
            if (!mIsServer)
            {
                LDrawModel existingModel = targetFile.GetSubModelForModelFileName(newModelList[i].FileName);
                if (existingModel != null)
                {
                    BelleMexWrapper.Instance.renameModel(existingModel, newPartNameDic[existingModel.FileName], false, false);
                }
            }
            targetFile.AddSubModel(newModelList[i]);
        }

        // Submodel parts are linked by name only now, once every new model is in the file. On the
        // host, the name is first switched to its renamed form.
        foreach (var smp in subModelPartSet)
        {
            if (mIsServer && newPartNameDic.ContainsKey(smp.PartName))
            {
                smp.PartName = newPartNameDic[smp.PartName];
            }

            smp.Model = targetFile.GetSubModelForModelFileName(smp.PartName);
        }

        for (int i = 0; i < subModelPartDataList.Count; ++i)
        {
            Collaboration_PartData subModelPartData = subModelPartDataList[i];
            if (mIsServer && newPartNameDic.ContainsKey(subModelPartData.partName))
            {
                subModelPartData.partName = newPartNameDic[subModelPartData.partName];
            }
        }

        // The outer part and its data also take the new name, so peers receive the renamed model.
        if (mIsServer && newPartNameDic.ContainsKey(part.PartName))
        {
            partData.partName = part.PartName = newPartNameDic[part.PartName];
        }

        part.Model = newModelList[0];
        partData.setModelData(modelData);
    }

    IEnumerator OnDeleteBricks(Collaboration_MessageW msgA)
    {
        Collaboration_DeleteBricks msg = msgA.messageA as Collaboration_DeleteBricks;
        return OnDeleteBricks_CO(msg);
    }
    
    /// <summary>
    /// An echo of this builder's own rejected delete undoes it. Otherwise the uids are translated
    /// in place, and the host refuses the delete, echoing state -1, if any part is in someone's
    /// edit lock list. Only parts still inside their step are removed, and the initiator's own echo
    /// does not remove them. The host then rebroadcasts the translated message.
    /// </summary>
    IEnumerator OnDeleteBricks_CO(Collaboration_DeleteBricks msg)
    {
        if (msg.initiatorId == myId && msg.state == -1)
        {
            UndoAction(msg);

            OkayWindow.Instantiate("Fail to delete the bricks (Someone is editing them)", "Fail to Delete the Bricks");
            yield break;
        }

        int luid = 0;
        for (int i = 0; i < msg.uid.Length; i++)
        {
            // The first pass only logs unknown uids; the second pass writes 0 for them.
            if (!GetUID(msg.initiatorId, msg.uid[i], out luid))
            {
                Debug.Log(string.Format("Error: {0} is not existing.", msg.uid[i]));
            }
        }

        for (int i = 0; i < msg.uid.Length; i++)
        {
            GetUID(msg.initiatorId, msg.uid[i], out luid);
            msg.uid[i] = luid;
        }

        if (mIsServer)
        {
            if (!canRemovePartGUIDs(msg.uid))
            {
                // this bricks are in the partGUIDarry of others
                msg.state = -1;
                _server.sendToAll(msg);
                yield break;
            }
        }

        List<LDrawPart> partList = new List<LDrawPart>();
        for (int i = 0; i < msg.uid.Length; i++)
        {
            if (uidToLDrawPartMap.ContainsKey(msg.uid[i]))
            {
                LDrawPart toBeDeletedPart = uidToLDrawPartMap[msg.uid[i]];
                if (toBeDeletedPart.ParentStep != null && toBeDeletedPart.ParentStep.SubPrimitives.Contains(toBeDeletedPart))
                {
                    partList.Add(toBeDeletedPart);
                }
            }
        }

        if (msg.initiatorId != myId)
        {
            BelleMex.Instance.removeBricks(TargetFile, partList, true);
        }

        if (mIsServer)
        {
            _server.sendToAll(msg);
        }

        yield break;
    }

    IEnumerator OnInsertBrick(Collaboration_MessageW msgW)
    {
        Collaboration_InsertBrick msg = msgW.messageA as Collaboration_InsertBrick;
        return OnInsertBrick_CO(msg);
    }
    
    /// <summary>
    /// Same flow as OnAddBricks_CO, but for one part inserted at msg.index in its step. A missing
    /// parent step ends the handler. The host's canInsertBrick check looks only at whether the step
    /// still has a parent model.
    /// </summary>
    IEnumerator OnInsertBrick_CO(Collaboration_InsertBrick msg)
    {
        Collaboration_PartData partData = msg.part;
        if (msg.initiatorId == myId)
        {
            if (msg.state == -1)
            {
                // fail
                OkayWindow.Instantiate("Fail to add bricks (Someone have removed the step)", "Fail to Add Bricks");

                UndoAction(msg);
            }
            else
            {
                LDrawPart insertedPart = uidToLDrawPartMap[partData.luid];
                ApplyUid(msg.initiatorId, insertedPart, partData);
            }
            yield break;
        }

        int parentStepUID = 0;
        // When disconnected, the lookup is skipped and the check that follows ends the handler.
        if (isConnected && !GetUID(msg.initiatorId, msg.part.parentStepUid, out parentStepUID))
        {
            Debug.Log(string.Format("Error: {0} is not existing.", msg.part.parentStepUid));
            yield break;
        }

        if (mIsServer)
        {
            if (!canInsertBrick(msg.initiatorId, msg.part))
            {
                msg.state = -1;
                _server.sendToAll(msg);
                yield break;
            }
        }

        if (!isConnected)
        {
            yield break;
        }

        LDrawPart part;
        int puid = 0;
        if (GetUID(msg.initiatorId, partData.uid, out puid))
        {
            part = uidToLDrawPartMap[puid];
        }
        else
        {
            part = new LDrawPart();
            part.PartName = partData.partName;
        }

        part.ColorCode = partData.colorCode;
        part.TransformMatrix = partData.transformMatrix.getMatrix4x4();
        part.Model = null;
        int modelUID = 0;
        if (partData.IsCustomPart && !string.IsNullOrEmpty(partData.customModelContents))
        {
            yield return AddCustomModel_CO(partData);
            part.Model = _modelLibrary.GetModelForFileName(part.PartName);
            Debug.Log(part.PartName + ", IsParsed: " + part.Model.IsParsed);
        }
        else if (partData.isSubModel && partData.modelDataInBytes != null)
        {
            Collaboration_ModelData modelData = partData.getModelData();
            
            if (GetUID(msg.initiatorId, modelData.uid, out modelUID) && uidToLDrawModelMap.TryGetValue(modelUID, out var tmpModel))
            {
                part.Model = tmpModel;
                targetFile.AddSubModel(tmpModel);
            }
            else
            {
                yield return AddNewModel_CO(part, partData);
            }
        }
        else
        {
            do
            {
                if (_flatteningService.RequestAndCheckModelFlattening(part.PartName))
                {
                    break;
                }
                yield return null;
            } while (isConnected);
            part.Model = _modelLibrary.GetModelForFileName(part.PartName);

            while (!_flatteningService.RequestAndCheckModelFlattening(part.PartName)
                   || !part.Model.IsFullyLoadedWithPhysicalInfo
                   || (part.Model.IsModifiedFlexibleOrAssemblyBrick && !_flatteningService.RequestAndCheckModelFlattening(part.Model.OriginalFilename)))
            {
                if (!isConnected)
                {
                    break;
                }
                yield return null;
            }
        }

        LDrawStep parentStep = uidToLDrawStepMap[parentStepUID];
        if (!parentStep.SubPrimitives.Contains(part))
        {
            // msg.index places the part at the position it had on the initiator's side.
            BelleMex.Instance.insertBrick(targetFile, parentStep, part, msg.index);
        }

        msg.part = ApplyUid(msg.initiatorId, part, partData);

        if (mIsServer)
        {
            _server.sendToAll(msg);
        }

    }

    IEnumerator OnInsertStep(Collaboration_MessageW msgW)
    {
        Collaboration_InsertStep msg = msgW.messageA as Collaboration_InsertStep;
        return OnInsertStep_CO(msg);
    }

    /// <summary>
    /// The initiator's echo only records the host uid against its own luid. Others create or reuse
    /// the step and insert it at msg.index in its parent model. The host then gives the step a host
    /// uid, records the sender's luid for it, swaps luid and uid in the message, translates the
    /// parent model uid and rebroadcasts. A client registers the step under the host uid.
    /// </summary>
    IEnumerator OnInsertStep_CO(Collaboration_InsertStep msg)
    {
        if (msg.initiatorId == myId)
        {
            _guidToluidMap[msg.uid] = msg.luid;
        }
        else
        {
            int parentModelUID = 0;
            if (isConnected && !GetUID(msg.initiatorId, msg.parentModelUid, out parentModelUID))
            {
                Debug.Log(string.Format("Error: {0} is not existing.", msg.parentModelUid));
                yield break;
            }

            if (!isConnected)
            {
                yield break;
            }

            LDrawStep step = null;
            int stepUID = 0;
            if (GetUID(msg.initiatorId, msg.uid, out stepUID))
            {
                step = uidToLDrawStepMap[stepUID];
            }
            else
            {
                step = new LDrawStep();
            }

            step.ParentModel = uidToLDrawModelMap[parentModelUID];
            BelleMex.Instance.insertStep(targetFile, step.ParentModel, msg.index, step);

            if (mIsServer)
            {
                int newUID = this.generateStepUid(step, mIsServer);
                SetUID(msg.initiatorId, msg.uid, newUID);
                msg.luid = msg.uid;
                msg.uid = newUID;
                // The parent model uid in the message is replaced by its host uid before the
                // rebroadcast.
                GetUID(msg.initiatorId, msg.parentModelUid, out msg.parentModelUid);

                _server.sendToAll(msg);
            }
            else
            {
                // No mapping exists yet for a step made by someone else, so the raw host uid
                // becomes its key.
                if (!GetUID(msg.initiatorId, msg.uid, out stepUID))
                {
                    stepUID = msg.uid;
                }
                ldrawStepToUIDMap[step] = stepUID;
                uidToLDrawStepMap[stepUID] = step;
                SetUID(msg.initiatorId, msg.luid, msg.uid);
            }
        }
    }

    IEnumerator OnDeleteSteps(Collaboration_MessageW msgW)
    {
        Collaboration_DeleteSteps msg = msgW.messageA as Collaboration_DeleteSteps;
        return OnDeleteSteps_CO(msg);
    }

    /// <summary>
    /// Skips echoes of this builder's own deletes. Otherwise it translates each uid in place,
    /// collects the steps, removes them all in one call, and the host rebroadcasts. Unknown uids
    /// are logged and skipped.
    /// </summary>
    IEnumerator OnDeleteSteps_CO(Collaboration_DeleteSteps msg)
    {
        if (msg.initiatorId != myId)
        {
            HashSet<LDrawStep> deletedSteps = new HashSet<LDrawStep>();

            for (int i = 0; i < msg.uids.Length; i++)
            {
                int uid = 0;
                if (isConnected && !GetUID(msg.initiatorId, msg.uids[i], out uid))
                {
                    Debug.Log(string.Format("Error: {0} is not existing.", msg.uids[i]));
                    continue;
                }
                if (!isConnected)
                {
                    yield break;
                }
                msg.uids[i] = uid;
                LDrawStep step = uidToLDrawStepMap[uid];
                deletedSteps.Add(step);
            }

            BelleMex.Instance.removeSteps(TargetFile, deletedSteps);
            if (mIsServer)
            {
                _server.sendToAll(msg);
            }
        }

        yield break;
    }

    /// <summary>
    /// Runs on the transport's side and only sets a flag, which Update handles on the main thread.
    /// </summary>
    public void OnDisconnected_Client(CollaborationClientHandler handler)
    {
        Debug.Log("Disconnected from server");
        changeToDisconnected = true;
    }

    /// <summary>
    /// Resets the builder tables to this client alone, asks to join and to receive the model, then
    /// starts the message loop. The host's reply to the join fills in the other builders.
    /// </summary>
    public void OnConnectedToHost()
    {
        _builderNameToIdDic.Clear();
        _builderNameToIdDic.Add(BffAccessTokenService.Instance.LoggedInUser?.Username, myId);

        idToBuilderNameDic.Clear();
        idToBuilderNameDic.Add(myId, BffAccessTokenService.Instance.LoggedInUser?.Username);

        selectingBricksByBuilders.Clear();
        selectingBricksByBuilders.Add(myId, new List<LDrawPart>());

        this.joinToHost();
        this.loadModelFromHost();

        MessageHanlder = HandleMessage_CO();
        StartCoroutine(MessageHanlder);

        if (onConnectionStateChanged != null)
        {
            onConnectionStateChanged();
        }
    }

    /// <summary>
    /// On the host, a builder name that rejoins under a new id replaces its old id and gets its
    /// selection list reset; then the full id and name lists are written into the message and
    /// broadcast. A client merges those lists into its tables, also dropping any old id held by the
    /// same name. Both sides raise onJoinOrLeaveBuilder.
    /// </summary>
    void OnJoinABuilder(Collaboration_MessageW msgA)
    {
        Collaboration_JoinABuilder msg = msgA.messageA as Collaboration_JoinABuilder;
        if (mIsServer)
        {
            EventTrackingHelper.Instance.ReportBuildTogetherHost(string.Format("Joined a Builder: {0}", msg.builderName));
            
            if (_builderNameToIdDic.ContainsKey(msg.builderName))
            {
                idToBuilderNameDic.Remove(_builderNameToIdDic[msg.builderName]);
                _builderNameToIdDic[msg.builderName] = msg.initiatorId;
            }
            else
            {
                _builderNameToIdDic.Add(msg.builderName, msg.initiatorId);
            }

            if (!idToBuilderNameDic.ContainsKey(msg.initiatorId))
            {
                idToBuilderNameDic.Add(msg.initiatorId, msg.builderName);
                selectingBricksByBuilders[msg.initiatorId] = new List<LDrawPart>();
            }
            else
            {
                idToBuilderNameDic[msg.initiatorId] = msg.builderName;
                selectingBricksByBuilders[msg.initiatorId].Clear();
            }

            // build response message here
            msg.clientId = new string[idToBuilderNameDic.Count];
            msg.builderNameArray = new string[idToBuilderNameDic.Count];

            // Both arrays are filled in one pass over the keys, so index i pairs each id with its
            // name.
            int cnt = 0;
            foreach (string id in idToBuilderNameDic.Keys)
            {
                msg.clientId[cnt] = id;
                msg.builderNameArray[cnt] = idToBuilderNameDic[id];
                ++cnt;
            }
            _server.sendToAll(msg);
        }
        else
        {
            for (int i = 0; i < msg.clientId.Length; i++)
            {
                if (_builderNameToIdDic.ContainsKey(msg.builderNameArray[i]))
                {
                    idToBuilderNameDic.Remove(_builderNameToIdDic[msg.builderNameArray[i]]);
                }

                if (!idToBuilderNameDic.ContainsKey(msg.clientId[i]))
                {
                    idToBuilderNameDic.Add(msg.clientId[i], msg.builderNameArray[i]);
                }
                else
                {
                    idToBuilderNameDic[msg.clientId[i]] = msg.builderNameArray[i];
                }

                if (!selectingBricksByBuilders.ContainsKey(msg.clientId[i]))
                {
                    selectingBricksByBuilders.Add(msg.clientId[i], new List<LDrawPart>());
                }
                else
                {
                    selectingBricksByBuilders[msg.clientId[i]].Clear();
                }
            }
        }

        if (onJoinOrLeaveBuilder != null)
        {
            onJoinOrLeaveBuilder();
        }
    }

    /// <summary>
    /// The host removes the sender, named by initiatorId. Clients remove msg.builderId, which lets
    /// the host's timeout name a builder other than itself. Messages this builder started are
    /// ignored.
    /// </summary>
    void OnLeaveABuilder(Collaboration_MessageW msgW)
    {
        Collaboration_MessageA msgA = msgW.messageA;

        if (msgA.initiatorId == myId)
        {
            return;
        }

        if (mIsServer)
        {
            _idToLastPingTime.Remove(msgA.initiatorId);
            // Throws KeyNotFoundException if the sender is not in idToBuilderNameDic.
            _builderNameToIdDic.Remove(idToBuilderNameDic[msgA.initiatorId]);
            idToBuilderNameDic.Remove(msgA.initiatorId);
            selectingBricksByBuilders.Remove(msgA.initiatorId);
        }
        else
        {
            Collaboration_LeaveABuilder msg = msgA as Collaboration_LeaveABuilder;
            if (idToBuilderNameDic.ContainsKey(msg.builderId))
            {
                _builderNameToIdDic.Remove(idToBuilderNameDic[msg.builderId]);
                idToBuilderNameDic.Remove(msg.builderId);
                selectingBricksByBuilders.Remove(msg.builderId);
            }
        }

        if (onJoinOrLeaveBuilder != null)
        {
            onJoinOrLeaveBuilder();
        }
    }

    /// <summary>
    /// This builder's own chats were stored when sent, so their echoes are skipped. Both sides
    /// store chats from others, and the host also relays them; listeners are notified either way.
    /// </summary>
    void OnChat(Collaboration_MessageW msgW)
    {
        if (msgW.messageA.initiatorId == myId)
        {
            return;
        }

        Collaboration_Chat msg = msgW.messageA as Collaboration_Chat;
        chatMsgList.Add(msg);

        if (mIsServer)
        {
            _server.sendToAll(msg);
        }

        if (OnReceiveChatMsg != null)
        {
            OnReceiveChatMsg(msg);
        }
    }

    /// <summary>
    /// Replaces the sender's selection with the parts its uids resolve to, dropping any that do not
    /// resolve. Senders with no table entry are ignored. On the host, the message also refreshes
    /// the sender's ping time for coRoutineCheckLeaveBuilder before it is relayed.
    /// </summary>
    void OnSelectingBricks(Collaboration_MessageW msgW)
    {
        if (msgW.messageA.initiatorId == myId)
        {
            return;
        }

        Collaboration_SelectingBricks msg = msgW.messageA as Collaboration_SelectingBricks;

        List<LDrawPart> selectingList;
        if (!selectingBricksByBuilders.TryGetValue(msg.initiatorId, out selectingList))
        {
            return;
        }

        selectingList.Clear();
        for (int i = 0; i < msg.guid.Length; ++i)
        {
            int uid = 0;
            LDrawPart tmpPart;
            if (GetUID(msg.initiatorId, msg.guid[i], out uid) && uidToLDrawPartMap.TryGetValue(uid, out tmpPart))
            {
                selectingList.Add(tmpPart);
            }
        }

        if (mIsServer)
        {
            if (!_idToLastPingTime.ContainsKey(msgW.messageA.initiatorId))
            {
                _idToLastPingTime.Add(msg.initiatorId, Time.time);
            }
            else
            {
                _idToLastPingTime[msg.initiatorId] = Time.time;
            }


            _server.sendToAll(msg);
        }
    }

    IEnumerator OnUpdateBricksTransform(Collaboration_MessageW msgW)
    {
        Collaboration_TransformUpdatedBricks msg = msgW.messageA as Collaboration_TransformUpdatedBricks;
        return OnUpdateBricksTransform_CO(msg);
    }

    /// <summary>
    /// Applies new transforms from other builders, translating each uid in place. The host relays
    /// the message afterwards.
    /// </summary>
    IEnumerator OnUpdateBricksTransform_CO(Collaboration_TransformUpdatedBricks msg)
    {
        if (msg.initiatorId != myId)
        {
            for (int i = 0; i < msg.uids.Length; i++)
            {
                int uid = 0;
                if (isConnected && !GetUID(msg.initiatorId, msg.uids[i], out uid))
                {
                    Debug.Log(string.Format("Error: {0} is not existing.", msg.uids[i]));
                    continue;
                }
                msg.uids[i] = uid;
                LDrawPart part = uidToLDrawPartMap[uid];
                BelleMex.Instance.translateABrick(part, msg.newTransforms[i].getMatrix4x4());
            }
        }

        if (mIsServer)
        {
            _server.sendToAll(msg);
        }

        yield break;
    }

    IEnumerator OnChangeBricksColor(Collaboration_MessageW msgW)
    {
        Collaboration_ChangeBricksColor msg = msgW.messageA as Collaboration_ChangeBricksColor;
        return OnChangeBricksColor_CO(msg);
    }
    
    /// <summary>
    /// Skips its own echo, since the change is already applied locally. Otherwise it translates
    /// uids in place, recolours each part, and the host relays the message.
    /// </summary>
    IEnumerator OnChangeBricksColor_CO(Collaboration_ChangeBricksColor msg)
    {
        if (msg.initiatorId == myId)
        {
            yield break;
        }

        for (int i = 0; i < msg.uids.Length; i++)
        {
            int uid = 0;
            if (isConnected && !GetUID(msg.initiatorId, msg.uids[i], out uid))
            {
                Debug.Log(string.Format("Error: {0} is not existing.", msg.uids[i]));
                continue;
            }
            if (!isConnected)
            {
                yield break;
            }
            msg.uids[i] = uid;
            LDrawPart part = uidToLDrawPartMap[uid];
            BelleMex.Instance.changeBrickColor(part, msg.colorCode);
        }

        if (mIsServer)
        {
            _server.sendToAll(msg);
        }

        yield break;
    }

    IEnumerator OnLinkSubModel(Collaboration_MessageW msgW)
    {
        Collaboration_LinkSubModel msg = msgW.messageA as Collaboration_LinkSubModel;
        return OnLinkSubModel_CO(msg);
    }

    /// <summary>
    /// A newModelUid of 0 means the target is a library model named by newModelFileName; otherwise
    /// the uid names a submodel. Only other builders apply the link, and the host relays it with
    /// translated uids.
    /// </summary>
    IEnumerator OnLinkSubModel_CO(Collaboration_LinkSubModel msg)
    {
        int partUid = 0;
        int newModelUid = 0;
        if (isConnected && !GetUID(msg.initiatorId, msg.partUid, out partUid))
        {
            Debug.Log(string.Format("Error: {0} is not existing.", msg.partUid));
            yield break;
        }
        if (msg.newModelUid != 0 && isConnected && !GetUID(msg.initiatorId, msg.newModelUid, out newModelUid))
        {
            Debug.Log(string.Format("Error: {0} is not existing.", msg.newModelUid));
            yield break;
        }
        if (!isConnected)
        {
            yield break;
        }

        LDrawPart part = null;
        uidToLDrawPartMap.TryGetValue(partUid, out part);
        LDrawModel newModel = null;
        if (msg.newModelUid != 0)
        {
            uidToLDrawModelMap.TryGetValue(newModelUid, out newModel);
        }
        else
        {
            newModel = _modelLibrary.GetModelForFileName(msg.newModelFileName);
        }
        if (msg.initiatorId != myId)
        {
            BelleMex.Instance.linkAPartToSubModel(part, newModel);

            msg.partUid = partUid;
            msg.newModelUid = newModelUid;

            if (mIsServer)
            {
                _server.sendToAll(msg);
            }
        }

        yield break;
    }

    IEnumerator OnUnlinkSubModel(Collaboration_MessageW msgW)
    {
        Collaboration_UnLinkSubModel msg = msgW.messageA as Collaboration_UnLinkSubModel;
        return OnUnlinkSubModel_CO(msg);
    }

    /// <summary>
    /// Others unlink the part, which returns a model, and bind the host's uids onto that model; the
    /// host relays with translated uids. The initiator's echo binds those uids onto its own new
    /// model, found by its luid.
    /// </summary>
    IEnumerator OnUnlinkSubModel_CO(Collaboration_UnLinkSubModel msg)
    {
        int partUid = msg.partGuid;
        if (isConnected && !GetUID(msg.initiatorId, msg.partGuid, out partUid))
        {
            Debug.Log(string.Format("Error: {0} is not existing.", msg.partGuid));
            yield break;
        }
        if (!isConnected)
        {
            yield break;
        }

        var newModelData = msg.newModelData;
        LDrawPart part = null;
        uidToLDrawPartMap.TryGetValue(partUid, out part);
        if (msg.initiatorId == myId)
        {
            ApplyUid(msg.initiatorId, uidToLDrawModelMap[newModelData.luid], newModelData);
        }
        else
        {
            GetUID(msg.initiatorId, msg.partGuid, out msg.partGuid);
            LDrawModel oldModel = BelleMex.Instance.unlinkFromSubModel(TargetFile, part);

            msg.newModelData = ApplyUid(msg.initiatorId, oldModel, newModelData);

            if (mIsServer)
            {
                _server.sendToAll(msg);
            }
        }

        yield break;
    }

    IEnumerator OnCreateSubModel(Collaboration_MessageW msgW)
    {
        Collaboration_CreateSubModel msg = msgW.messageA as Collaboration_CreateSubModel;
        return OnCreateSubModel_CO(msg);
    }

    /// <summary>
    /// First checks that every part to be moved resolves, only logging misses. The initiator binds
    /// host uids onto its new part. Others gather the parts by uid and build the submodel in the
    /// parent step. The host picks a fresh submodel name, while clients use the name in the
    /// message, which after the host's relay is the host's choice.
    /// </summary>
    IEnumerator OnCreateSubModel_CO(Collaboration_CreateSubModel msg)
    {
        Collaboration_PartData newPart = msg.newPart;
        Collaboration_ModelData newModel = newPart.getModelData();

        int dummy = 0;

        foreach (var step in newModel.steps)
        {
            foreach (var p in step.subParts)
            {
                if (isConnected && !GetUID(msg.initiatorId, p.uid, out dummy))
                {
                    Debug.Log(string.Format("Error: {0} is not existing.", p.uid));
                }
                else if (!isConnected)
                {
                    yield break;
                }
            }
        }
        
        if (msg.initiatorId == myId)
        {
            ApplyUid(msg.initiatorId, uidToLDrawPartMap[newPart.luid], newPart);
        }
        else
        {
            List<LDrawPart> subPartList = new List<LDrawPart>();
            foreach (var step in newModel.steps)
            {
                foreach (var p in step.subParts)
                {
                    GetUID(msg.initiatorId, p.uid, out dummy);
                    subPartList.Add(uidToLDrawPartMap[dummy]);
                }
            }

            int parentStepUid = 0;
            GetUID(msg.initiatorId, newPart.parentStepUid, out parentStepUid);
            LDrawStep parentStep = uidToLDrawStepMap[parentStepUid];

            string newModelFileName = newPart.partName;

            if (mIsServer)
            {
                // The host's name wins, and the rebroadcast part data carries it to every client.
                newModelFileName = targetFile.NewSubModelName();
            }

            ICollection<LDrawStep> emptySteps;
            LDrawPart newCreatingPart = BelleMex.Instance.CreateSubmodel(targetFile, parentStep, newModelFileName, subPartList, out emptySteps);
            msg.newPart = ApplyUid(msg.initiatorId, newCreatingPart, newPart);

            if (mIsServer)
            {
                _server.sendToAll(msg);
            }
        }

        yield break;
    }

    IEnumerator OnPartsOutSubModel(Collaboration_MessageW msgW)
    {
        Collaboration_PartsOutSubModel msg = msgW.messageA as Collaboration_PartsOutSubModel;
        return OnPartsOutSubModel_CO(msg);
    }

    /// <summary>
    /// Releases a submodel part's contents into its step. The host refuses when the part is in
    /// someone's edit lock list and echoes state -1 with uid and luid set. The initiator's normal
    /// echo binds host uids onto its released steps by luid. Others perform the release, bind uids
    /// onto the returned steps in order, and the host relays.
    /// </summary>
    IEnumerator OnPartsOutSubModel_CO(Collaboration_PartsOutSubModel msg)
    {
        Collaboration_PartData targetPart = msg.targetPart;

        Collaboration_StepData[] stepDataArray = msg.steps;

        int puid = 0;
        if (isConnected && !GetUID(msg.initiatorId, targetPart.uid, out puid))
        {
            Debug.Log(string.Format("Error: {0} is not existing.", targetPart.uid));
            yield break;
        }
        if (!isConnected)
        {
            yield break;
        }

        if (msg.state == -1)
        {
            // fail
            if (msg.initiatorId == myId)
            {
                UndoAction(msg);
                OkayWindow.Instantiate("Fail to release the submodel (Someone is editing them)", "Fail to Release the Submodel");
            }
            yield break;
        }

        if (mIsServer)
        {
            if (!canRemovePartGUIDs(new[] { puid }))
            {
                msg.state = -1;
                targetPart.luid = targetPart.uid;
                targetPart.uid = puid;
                msg.targetPart = targetPart;
                _server.sendToAll(msg);
                yield break;
            }
        }

        LDrawPart part = uidToLDrawPartMap[puid];
        if (msg.initiatorId == myId)
        {
            for (int i = 0; i < stepDataArray.Length; ++i)
            {
                ApplyUid(msg.initiatorId, uidToLDrawStepMap[stepDataArray[i].luid], stepDataArray[i]);
            }
        }
        else
        {
            msg.targetPart = ApplyUid(msg.initiatorId, part, msg.targetPart);

            // unlinkSubmodel.
            List<LDrawStep> plainSteps = BelleMex.Instance.partsOutSubmodel(TargetFile, part, msg.preserveSteps, msg.isReleaseRecursively);

            if (msg.isReleaseRecursively)
            {
                // Sorted ascending by Index (x.Index - y.Index), because the steps are then paired
                // with stepDataArray by position.
                plainSteps.Sort(
                    delegate (LDrawStep x, LDrawStep y)
                    {
                        return x.Index - y.Index;
                    }
                    );
            }

            for (int i = 0; i < plainSteps.Count; ++i)
            {
                stepDataArray[i] = ApplyUid(msg.initiatorId, plainSteps[i], stepDataArray[i]);
            }

            if (mIsServer)
            {
                _server.sendToAll(msg);
            }
        }
    }

    IEnumerator OnEditSubModel(Collaboration_MessageW msgW)
    {
        Collaboration_EditSubModel msg = msgW.messageA as Collaboration_EditSubModel;
        return OnEditSubModel_CO(msg);
    }

    /// <summary>
    /// Host only: translates the part path and stores it as the sender's single edit lock entry,
    /// replacing any earlier one. canRemovePartGUIDs consults these locks.
    /// </summary>
    IEnumerator OnEditSubModel_CO(Collaboration_EditSubModel msg)
    {
        if (mIsServer)
        {
            for (int i = 0; i < msg.guids.Length; ++i)
            {
                int luid = 0;
                if (!GetUID(msg.initiatorId, msg.guids[i], out luid))
                {
                    Debug.Log(string.Format("Error: {0} is not existing.", msg.guids[i]));
                    continue;
                }
                msg.guids[i] = luid;
            }

            // update the information
            if (idToEditSubModelPartGUIDs.ContainsKey(msg.initiatorId))
            {
                idToEditSubModelPartGUIDs.Remove(msg.initiatorId);
            }

            idToEditSubModelPartGUIDs.Add(msg.initiatorId, msg.guids);
        }
        yield break;
    }

    /// <summary>
    /// Host only: releases the sender's edit lock; clients ignore this message.
    /// </summary>
    void OnEditSubModelEnd(Collaboration_MessageW msgW)
    {
        Collaboration_EditSubModelEnd msg = msgW.messageA as Collaboration_EditSubModelEnd;

        if (mIsServer)
        {
            if (idToEditSubModelPartGUIDs.ContainsKey(msg.initiatorId))
            {
                idToEditSubModelPartGUIDs.Remove(msg.initiatorId);
            }
        }
    }

    IEnumerator OnEditAssembly(Collaboration_MessageW msgW) {
        Collaboration_EditAssembly msg = msgW.messageA as Collaboration_EditAssembly;
        return OnEditAssembly_CO(msg);
    }

    /// <summary>
    /// Resolves the assembly part. When model data came with the initiator's echo, the initiator
    /// binds host uids onto its part's model. Others give the part its own modified assembly model
    /// unless the part already has one used by it alone, and bind uids onto that model. The host
    /// then swaps uid and luid, locks the part for the sender and relays.
    /// </summary>
    IEnumerator OnEditAssembly_CO(Collaboration_EditAssembly msg)
    {

        // HACK: This is only for handling this uid in CollaborationManager.SetUID.
        int luid = 0;
        GetUID(msg.initiatorId, msg.uid, out luid);
        LDrawPart part = uidToLDrawPartMap[luid];

        if (msg.initiatorId == myId)
        {
            if (msg.modelDataInBytes != null) {
                Collaboration_ModelData modelData = msg.getModelData();
                ApplyUid(msg.initiatorId, part.Model, modelData);
            }
        }
        else
        {
            if (!part.Model.IsModifiedAssemblyBrick || part.Model.IsHaveMoreThanOneAssignedPartInWorld)
            {
                AssemblyManager.Instance.generateNewAssemblyLDrawPart(part);
                Collaboration_ModelData modelData = msg.getModelData();
                modelData = ApplyUid(msg.initiatorId, part.Model, modelData);
                if (mIsServer)
                {
                    msg.setModelData(modelData);
                }
            }

            if (mIsServer)
                {
                msg.luid = msg.uid;
                msg.uid = luid;

                // update the information
                if (idToEditSubModelPartGUIDs.ContainsKey(msg.initiatorId))
                {
                    idToEditSubModelPartGUIDs.Remove(msg.initiatorId);
                }

                idToEditSubModelPartGUIDs.Add(msg.initiatorId, new[] {luid});
                _server.sendToAll(msg);
                }
            }

        yield break;
    }

    void OnEndEditAssembly(Collaboration_MessageW msgW) {
        Collaboration_EndEditAssembly msg = msgW.messageA as Collaboration_EndEditAssembly;

        if (mIsServer)
            {
            if (idToEditSubModelPartGUIDs.ContainsKey(msg.initiatorId))
            {
                idToEditSubModelPartGUIDs.Remove(msg.initiatorId);
            }
        }
    }

    IEnumerator OnEditFlexibleElement(Collaboration_MessageW msgW) {
        Collaboration_EditFlexibleElement msg = msgW.messageA as Collaboration_EditFlexibleElement;
        return OnEditFlexibleElement_CO(msg);
    }

    /// <summary>
    /// Host only: locks the resolved part for the sender; clients do nothing.
    /// </summary>
    IEnumerator OnEditFlexibleElement_CO(Collaboration_EditFlexibleElement msg)
    {
        int luid = 0;
        GetUID(msg.initiatorId, msg.uid, out luid);

        if (mIsServer)
        {
            // update the information
            if (idToEditSubModelPartGUIDs.ContainsKey(msg.initiatorId))
            {
                idToEditSubModelPartGUIDs.Remove(msg.initiatorId);
            }

            idToEditSubModelPartGUIDs.Add(msg.initiatorId, new[] { luid });
        }
        yield break;
    }

    IEnumerator OnEndEditFlexibleElement(Collaboration_MessageW msgW) {
        Collaboration_EndEditFlexibleElement msg = msgW.messageA as Collaboration_EndEditFlexibleElement;
        return OnEndEditFlexibleElement_CO(msg);
    }

    /// <summary>
    /// Others replace the part's model with the flexible model parsed from the message and rename
    /// the part to match. The host then releases the sender's lock and relays with host uids.
    /// </summary>
    IEnumerator OnEndEditFlexibleElement_CO(Collaboration_EndEditFlexibleElement msg)
    {
        // HACK: This is only for handling this uid in CollaborationManager.SetUID.
        int luid = 0;
        GetUID(msg.initiatorId, msg.uid, out luid);
        LDrawPart part = uidToLDrawPartMap[luid];

        if (msg.initiatorId != myId)
        {
            var model = ParseFlexibleModelInfo(this.targetFile, msg.modelData);
            part.PartName = model.FileName;
            part.Model = model;

            if (mIsServer)
            {
                msg.luid = msg.uid;
                msg.uid = luid;

                if (idToEditSubModelPartGUIDs.ContainsKey(msg.initiatorId))
                {
                    idToEditSubModelPartGUIDs.Remove(msg.initiatorId);
                }

                _server.sendToAll(msg);
            }
        }

        yield break;
    }

    IEnumerator OnMergeSteps(Collaboration_MessageW msgW)
    {
        Collaboration_MergeSteps msg = msgW.messageA as Collaboration_MergeSteps;
        return OnMergeSteps_CO(msg);
    }

    /// <summary>
    /// Skips its own echo. Others translate each step uid in place, merge the steps in one call,
    /// and the host relays. Unknown uids are logged and skipped.
    /// </summary>
    IEnumerator OnMergeSteps_CO(Collaboration_MergeSteps msg)
    {
        if (msg.initiatorId != myId)
        {
            List<LDrawStep> mergingSteps = new List<LDrawStep>();
            int stepUID = 0;
            for (int i = 0; i < msg.guid.Length; i++)
            {
                if (isConnected && !GetUID(msg.initiatorId, msg.guid[i], out stepUID))
                {
                    Debug.Log(string.Format("Error: {0} is not existing.", msg.guid[i]));
                    continue;
                }
                if (!isConnected)
                {
                    yield break;
                }
                msg.guid[i] = stepUID;
                mergingSteps.Add(uidToLDrawStepMap[msg.guid[i]]);
            }

            BelleMex.Instance.mergeSteps(TargetFile, mergingSteps);
            if (mIsServer)
            {
                _server.sendToAll(msg);
            }
        }

        yield break;
    }

    IEnumerator OnUpdateStepInfo(Collaboration_MessageW msgW)
    {
        Collaboration_UpdateStepInfo msg = msgW.messageA as Collaboration_UpdateStepInfo;
        return OnUpdateStepInfo_CO(msg);
    }

    /// <summary>
    /// Skips its own echo. Others translate the part uids and the step uid in place, then apply the
    /// step info to those parts; the host relays. An unknown step ends the handler.
    /// </summary>
    IEnumerator OnUpdateStepInfo_CO(Collaboration_UpdateStepInfo msg)
    {
        if (msg.initiatorId != myId)
        {
            List<LDrawPart> stepInfoGainingPartList = new List<LDrawPart>();
            int luid = 0;
            for (int i = 0; i < msg.partGuids.Length; i++)
            {
                if (isConnected && !GetUID(msg.initiatorId, msg.partGuids[i], out luid))
                {
                    Debug.Log(string.Format("Error: {0} is not existing.", msg.partGuids[i]));
                    continue;
                }
                if (!isConnected)
                {
                    yield break;
                }
                msg.partGuids[i] = luid;
                stepInfoGainingPartList.Add(uidToLDrawPartMap[msg.partGuids[i]]);    
            }
            
            if (isConnected && !GetUID(msg.initiatorId, msg.stepGuid, out luid))
            {
                Debug.Log(string.Format("Error: {0} is not existing.", msg.stepGuid));
                yield break;
            }
            if (!isConnected)
            {
                yield break;
            }
            msg.stepGuid = luid;
            LDrawStep newLDrawStep = uidToLDrawStepMap[msg.stepGuid];
            BelleMex.Instance.updateStepInfo(TargetFile, newLDrawStep, stepInfoGainingPartList);

            if (mIsServer)
            {
                _server.sendToAll(msg);
            }
        }

        yield break;
    }

    IEnumerator OnRenameSubModel(Collaboration_MessageW msgW)
    {
        Collaboration_RenameSubModel msg = msgW.messageA as Collaboration_RenameSubModel;
        return OnRenameSubModel_CO(msg);
    }

    /// <summary>
    /// Skips its own echo. Others translate the model uid and rename the model if it resolves; the
    /// host relays either way.
    /// </summary>
    IEnumerator OnRenameSubModel_CO(Collaboration_RenameSubModel msg)
    {
        if (msg.initiatorId != myId)
        {
            LDrawModel model;
            int modelUID = 0;
            if (isConnected && !GetUID(msg.initiatorId, msg.modelGuid, out modelUID))
            {
                Debug.Log(string.Format("Error: {0} is not existing.", msg.modelGuid));
                yield break;
            }
            if (!isConnected)
            {
                yield break;
            }

            msg.modelGuid = modelUID;
            if (uidToLDrawModelMap.TryGetValue(msg.modelGuid, out model))
            {
                BelleMex.Instance.renameModel(TargetFile, model, msg.newModelName);
            }

            if (mIsServer)
            {
                _server.sendToAll(msg);
            }
        }

        yield break;
    }

    /// <summary>
    /// Stores and shows the chat locally before sending it, which is why OnChat ignores its own
    /// echo.
    /// </summary>
    public void sendChatMessage(string msgString)
    {
        Collaboration_Chat msg = new Collaboration_Chat();
        msg.initiatorId = myId;

        msg.builderName = BffAccessTokenService.Instance.LoggedInUser?.Username;
        msg.chatString = msgString;

        chatMsgList.Add(msg);
        if (OnReceiveChatMsg != null)
        {
            OnReceiveChatMsg(msg);
        }

        if (mIsServer)
        {
            _server.sendToAll(msg);
        }
        else
        {
            _client.SendToServer(msg);
        }
    }

    /// <summary>
    /// Uses _client, so only a client calls it, from OnConnectedToHost.
    /// </summary>
    public void joinToHost()
    {
        Collaboration_JoinABuilder msg = new Collaboration_JoinABuilder();
        msg.initiatorId = myId;
        msg.builderName = BffAccessTokenService.Instance.LoggedInUser?.Username;
        _client.SendToServer(msg);
    }

    /// <summary>
    /// Sends immediately instead of queueing, so it can go out during Close. builderId names who
    /// leaves; the host's timeout passes other builders' ids here.
    /// </summary>
    public void leaveFromHost(string clientID)
    {
        Collaboration_LeaveABuilder msg = new Collaboration_LeaveABuilder();
        msg.initiatorId = myId;
        msg.builderId = clientID;

        if (mIsServer)
        {
            _server.sendToAllImmediate(msg);
        }
        else
        {
            _client.SendToServerImmediate(msg);
        }
    }

    /// <summary>
    /// An empty request: only initiatorId matters, because OnLoadModel_Host replies with the whole
    /// file.
    /// </summary>
    public void loadModelFromHost()
    {
        Collaboration_LoadModel msg = new Collaboration_LoadModel();
        msg.initiatorId = myId;
        msg.modelDatas = null;
        msg.contents = "";

        _client.SendToServer(msg);
    }

    public void addBrick(LDrawPart part)
    {
        List<LDrawPart> partList = new List<LDrawPart>();
        partList.Add(part);
        addBricks(partList);
    }

    /// <summary>
    /// Describes each part with its uid; new uids are positive on the host and negative on a
    /// client. The host broadcasts the message as it is. A client also registers an AddBricksAction
    /// under the message uid, so a rejection from the host can undo the local add.
    /// </summary>
    public void addBricks(List<LDrawPart> partList)
    {
        if (TargetFile == null)
        {
            return;
        }

        Collaboration_AddBricks msg = new Collaboration_AddBricks();
        msg.initiatorId = myId;
        msg.msgUID = GenerateMSGUID();

        msg.parts = new Collaboration_PartData[partList.Count];

        for (int i = 0; i < partList.Count; ++i)
        {
            Collaboration_PartData partData = generatePartData(partList[i], mIsServer);
            msg.parts[i] = partData;
        }

        if (mIsServer)
        {
            _server.sendToAll(msg);
        }
        else
        {
            AddBricksAction action = new AddBricksAction(partList);
            InitUndoAction(msg, action);
            _client.SendToServer(msg);
        }
    }

    public Collaboration_MessageA deleteBrick(LDrawPart part, IUndoAction action)
    {
        List<LDrawPart> partList = new List<LDrawPart>();
        partList.Add(part);
        return deleteBricks(partList, action);
    }

    /// <summary>
    /// Returns null when there is no file or no part. On the host it also returns null when a part
    /// is edit-locked, after undoing through action. Every part must already have a uid, or the
    /// lookup throws.
    /// </summary>
    public Collaboration_MessageA deleteBricks(List<LDrawPart> partList, IUndoAction action)
    {
        if (TargetFile == null || partList.Count == 0)
        {
            return null;
        }
        Collaboration_DeleteBricks msg = new Collaboration_DeleteBricks();
        msg.initiatorId = myId;
        msg.msgUID = GenerateMSGUID();

        msg.uid = new int[partList.Count];
        for (int i = 0; i < partList.Count; i++)
        {
            msg.uid[i] = ldrawPartToUIDMap[partList[i]];
        }

        InitUndoAction(msg, action);

        if (mIsServer)
        {
            if (canRemovePartGUIDs(msg.uid))
            {
                _server.sendToAll(msg);
            }
            else
            {
                this.UndoAction(msg);

                OkayWindow.Instantiate("Fail to delete the bricks (Someone is editing them)", "Fail to Delete the Bricks");
                return null;
            }
        }
        else
        {
            _client.SendToServer(msg);
        }

        return msg;
    }

    /// <summary>
    /// msg.index is the part's position among its step's primitives; receivers insert the part at
    /// that position.
    /// </summary>
    public void insertBrick(LDrawPart part)
    {
        if (TargetFile == null)
        {
            return;
        }

        Collaboration_InsertBrick msg = new Collaboration_InsertBrick();
        msg.initiatorId = myId;
        msg.msgUID = GenerateMSGUID();

        msg.part = generatePartData(part, mIsServer);
        msg.index = part.ParentStep.SubPrimitives.IndexOf(part);

        if (mIsServer)
        {
            _server.sendToAll(msg);
        }
        else
        {
            InsertBricksAction action = new InsertBricksAction(part);
            InitUndoAction(msg, action);
            _client.SendToServer(msg);
        }
    }

    /// <summary>
    /// Sends one message with the uid and matrix of every queued part, then clears the queue. A
    /// part with no uid leaves 0 and a null matrix in its slot.
    /// </summary>
    void sendUpdateBricksTransform()
    {
        Collaboration_TransformUpdatedBricks msg = new Collaboration_TransformUpdatedBricks();
        msg.initiatorId = myId;
        List<LDrawPart> partList = waitingPartSetToUpdateTransform.ToList();
        int[] uids = new int[partList.Count];
        Collaboration_Matrix4x4[] cM4x4s = new Collaboration_Matrix4x4[partList.Count];
        for (int i = 0; i < partList.Count; i++)
        {
            LDrawPart part = partList[i];
            int uid = 0;
            if (ldrawPartToUIDMap.TryGetValue(part, out uid))
            {
                uids[i] = uid;
                cM4x4s[i] = new Collaboration_Matrix4x4(part.TransformMatrix);
            }
        }
        msg.uids = uids;
        msg.newTransforms = cM4x4s;
        msg.msgUID = GenerateMSGUID();
        if (mIsServer)
        {
            _server.sendToAll(msg);
        }
        else
        {
            _client.SendToServer(msg);
        }
        waitingPartSetToUpdateTransform.Clear();
    }

    /// <summary>
    /// Only queues the parts, and Update sends at most once per 0.05 seconds. Example: dragging a
    /// part every frame at 60 fps sends on every fourth frame, about 15 messages a second, each
    /// with the latest matrix.
    /// </summary>
    public void updateBricksTransform(List<LDrawPart> partList)
    {
        isNeedToUpdateBricksTransform = true;
        foreach (var part in partList)
        {
            waitingPartSetToUpdateTransform.Add(part);    
        }
    }

    /// <summary>
    /// Every part must already have a uid, or the lookup throws. The colour is applied locally by
    /// the caller's path, and others apply it in OnChangeBricksColor_CO.
    /// </summary>
    public void changeBricksColor(List<LDrawPart> partList, int colorCode)
    {
        if (TargetFile == null)
        {
            return;
        }

        Collaboration_ChangeBricksColor msg = new Collaboration_ChangeBricksColor();
        msg.initiatorId = myId;
        msg.msgUID = GenerateMSGUID();
        int[] uids = new int[partList.Count];

        for (int i = 0; i < partList.Count; i++)
        {
            uids[i] = ldrawPartToUIDMap[partList[i]];
        }

        msg.uids = uids;
        msg.colorCode = colorCode;

        if (mIsServer)
        {
            _server.sendToAll(msg);
        }
        else
        {
            _client.SendToServer(msg);
        }
    }

    /// <summary>
    /// The step gets its uid now, negative on a client; OnInsertStep_CO later pairs it with the
    /// host's uid. A parent model with no uid sends 0.
    /// </summary>
    public void insertStep(LDrawStep step)
    {
        if (TargetFile == null)
        {
            return;
        }

        Collaboration_InsertStep msg = new Collaboration_InsertStep();
        msg.initiatorId = myId;
        int parentModelUid = 0;
        ldrawModelToUIDMap.TryGetValue(step.ParentModel, out parentModelUid);
        msg.parentModelUid = parentModelUid;
        msg.msgUID = GenerateMSGUID();

        msg.index = step.ParentModel.Steps.IndexOf(step);
        msg.uid = this.generateStepUid(step, mIsServer);

        if (mIsServer)
        {
            _server.sendToAll(msg);
        }
        else
        {
            _client.SendToServer(msg);
        }
    }

    /// <summary>
    /// Uids follow the collection's enumeration order, and every step must already have a uid.
    /// </summary>
    public void deleteSteps(ICollection<LDrawStep> steps)
    {
        if (TargetFile == null)
        {
            return;
        }

        List<LDrawStep> stepList = new List<LDrawStep>(steps);
        Collaboration_DeleteSteps msg = new Collaboration_DeleteSteps();
        msg.initiatorId = myId;
        msg.uids = new int[steps.Count];
        msg.msgUID = GenerateMSGUID();

        for (int i = 0; i < steps.Count; i++)
        {
            msg.uids[i] = ldrawStepToUIDMap[stepList[i]];
        }

        if (mIsServer)
        {
            _server.sendToAll(msg);
        }
        else
        {
            _client.SendToServer(msg);
        }
    }

    public void renameSubModel(LDrawModel model, string newName)
    {
        if (TargetFile == null)
        {
            return;
        }
        StartCoroutine(RenameSubModel_CO(model, newName));
    }

    /// <summary>
    /// Waits frame by frame until the model has a uid, and gives up if the connection drops.
    /// </summary>
    IEnumerator RenameSubModel_CO(LDrawModel model, string newName)
    {
        Collaboration_RenameSubModel msg = new Collaboration_RenameSubModel();
        msg.initiatorId = myId;
        int modelUid = -1;
        while (!ldrawModelToUIDMap.TryGetValue(model, out modelUid))
        {
            yield return null;
            if (!isConnected)
            {
                yield break;
            }
        }

        msg.modelGuid = modelUid;
        msg.newModelName = newName;
        msg.msgUID = GenerateMSGUID();

        if (mIsServer)
        {
            _server.sendToAll(msg);
        }
        else
        {
            _client.SendToServer(msg);
        }
    }

    /// <summary>
    /// The new model gets uids for its whole tree now. A part with no uid sends 0.
    /// </summary>
    public void unlinkSubModel(LDrawPart part, LDrawModel oldModel, LDrawModel newModel)
    {
        if (TargetFile == null)
        {
            return;
        }

        Collaboration_UnLinkSubModel msg = new Collaboration_UnLinkSubModel();
        msg.initiatorId = myId;
        ldrawPartToUIDMap.TryGetValue(part, out msg.partGuid);
        msg.newModelData = generateModelData(newModel, mIsServer);
        msg.msgUID = GenerateMSGUID();

        if (mIsServer)
        {
            _server.sendToAll(msg);
        }
        else
        {
            _client.SendToServer(msg);
        }
    }

    /// <summary>
    /// A model without a uid sends 0, which receivers read as a library model found by
    /// newModelFileName.
    /// </summary>
    public void linkSubModel(LDrawPart part, LDrawModel newModel)
    {
        if (TargetFile == null)
        {
            return;
        }

        Collaboration_LinkSubModel msg = new Collaboration_LinkSubModel();
        msg.initiatorId = myId;
        int partUid;
        ldrawPartToUIDMap.TryGetValue(part, out partUid);
        int newModelUid;
        ldrawModelToUIDMap.TryGetValue(newModel, out newModelUid);
        msg.partUid = partUid;
        msg.newModelUid = newModelUid;
        msg.newModelFileName = newModel.FileName;

        if (mIsServer)
        {
            _server.sendToAll(msg);
        }
        else
        {
            _client.SendToServer(msg);
        }
    }

    /// <summary>
    /// The part data carries its model's tree whenever that model is a submodel.
    /// </summary>
    public void createSubModel(LDrawPart newPart, List<LDrawPart> subPartList)
    {
        if (TargetFile == null)
        {
            return;
        }

        Collaboration_CreateSubModel msg = new Collaboration_CreateSubModel();
        msg.initiatorId = myId;
        msg.newPart = generatePartData(newPart, mIsServer);

        if (mIsServer)
        {
            _server.sendToAll(msg);
        }
        else
        {
            _client.SendToServer(msg);
        }
    }

    /// <summary>
    /// Registers the undo action before sending. The host checks edit locks locally and undoes at
    /// once on conflict.
    /// </summary>
    public void partsOutSubModel(LDrawPart part, List<LDrawStep> stepList, bool preserveSteps, bool isReleaseRecursively, IUndoAction action)
    {
        if (TargetFile == null)
        {
            return;
        }

        Collaboration_PartsOutSubModel msg = new Collaboration_PartsOutSubModel();
        msg.initiatorId = myId;
        msg.targetPart = generatePartData(part, mIsServer);
        msg.isReleaseRecursively = isReleaseRecursively;
        msg.preserveSteps = preserveSteps;
        msg.msgUID = GenerateMSGUID();

        msg.steps = new Collaboration_StepData[stepList.Count];
        for (int i = 0; i < stepList.Count; ++i)
        {
            msg.steps[i] = generateStepData(stepList[i], mIsServer);
        }

        InitUndoAction(msg, action);

        if (mIsServer)
        {
            if (canRemovePartGUIDs(new[] { msg.targetPart.uid }))
            {
                _server.sendToAll(msg);
            }
            else
            {
                this.UndoAction(msg);

                OkayWindow.Instantiate("Fail to release the submodel (Someone is editing them)", "Fail to Release the Submodel");
            }
        }
        else
        {
            _client.SendToServer(msg);
        }
    }

    /// <summary>
    /// The host records its own lock directly, while a client sends the path for the host to lock.
    /// Every part in the path must have a uid.
    /// </summary>
    public void editSubModel(List<LDrawPart> partPath)
    {
        if (TargetFile == null)
        {
            return;
        }

        Collaboration_EditSubModel msg = new Collaboration_EditSubModel();
        msg.initiatorId = myId;

        msg.msgUID = GenerateMSGUID();

        if (mIsServer)
        {
            msg.guids = new int[partPath.Count];
            for (int i = 0; i < partPath.Count; i++)
            {
                msg.guids[i] = ldrawPartToUIDMap[partPath[i]];
            }

            // update the information
            if (idToEditSubModelPartGUIDs.ContainsKey(myId))
            {
                idToEditSubModelPartGUIDs.Remove(myId);
            }

            idToEditSubModelPartGUIDs.Add(myId, msg.guids);
        }
        else
        {
            msg.guids = new int[partPath.Count];
            for (int i = 0; i < partPath.Count; i++)
            {
                msg.guids[i] = ldrawPartToUIDMap[partPath[i]];
            }
            _client.SendToServer(msg);
        }
    }

    /// <summary>
    /// The host drops its own lock, while a client asks the host to drop its lock.
    /// </summary>
    public void editSubModelEnd()
    {
        if (TargetFile == null)
        {
            return;
        }

        if (mIsServer)
        {
            if (idToEditSubModelPartGUIDs.ContainsKey(myId))
            {
                idToEditSubModelPartGUIDs.Remove(myId);
            }
        }
        else
        {
            Collaboration_EditSubModelEnd msg = new Collaboration_EditSubModelEnd();
            msg.initiatorId = myId;
            _client.SendToServer(msg);
        }
    }

    /// <summary>
    /// Model data goes out only on the first edit; receivers use it to give the part its own
    /// assembly model.
    /// </summary>
    public void editAssembly(LDrawPart part, bool isFirstEdit)
    {
        if (TargetFile == null)
        {
            return;
        }

        Collaboration_EditAssembly msg = new Collaboration_EditAssembly();
        msg.initiatorId = myId;
        msg.msgUID = GenerateMSGUID();

        msg.uid = ldrawPartToUIDMap[part];
        
        if (isFirstEdit)
        {
            msg.setModelData(generateModelData(part.Model, mIsServer));
        }

        if (mIsServer)
        {
            if (idToEditSubModelPartGUIDs.ContainsKey(myId))
            {
                idToEditSubModelPartGUIDs.Remove(myId);
            }

            idToEditSubModelPartGUIDs.Add(myId, new[] { msg.uid });

            _server.sendToAll(msg);
        }
        else
        {
            _client.SendToServer(msg);
        }
    }

    public void EndEditAssembly()
    {
        if (TargetFile == null)
        {
            return;
        }

        if (mIsServer)
        {
            if (idToEditSubModelPartGUIDs.ContainsKey(myId))
            {
                idToEditSubModelPartGUIDs.Remove(myId);
            }
        }
        else
        {
            Collaboration_EndEditAssembly msg = new Collaboration_EndEditAssembly();
            msg.initiatorId = myId;

            _client.SendToServer(msg);
        }
    }

    public void EditFlexibleElement(LDrawPart part)
    {
        if (TargetFile == null)
        {
            return;
        }

        Collaboration_EditFlexibleElement msg = new Collaboration_EditFlexibleElement();
        msg.initiatorId = myId;
        msg.msgUID = GenerateMSGUID();

        msg.uid = ldrawPartToUIDMap[part];

        if (mIsServer)
        {
            if (idToEditSubModelPartGUIDs.ContainsKey(myId))
            {
                idToEditSubModelPartGUIDs.Remove(myId);
            }

            idToEditSubModelPartGUIDs.Add(myId, new[] { msg.uid });

            _server.sendToAll(msg);
        }
        else
        {
            _client.SendToServer(msg);
        }
    }

    /// <summary>
    /// Unlike the other end messages, the host sends this one too, because it carries the edited
    /// model text that peers must apply.
    /// </summary>
    public void EndEditFlexibleElement(LDrawPart part)
    {
        if (TargetFile == null)
        {
            return;
        }

        if (mIsServer)
        {
            if (idToEditSubModelPartGUIDs.ContainsKey(myId))
            {
                idToEditSubModelPartGUIDs.Remove(myId);
            }
        }

        Collaboration_EndEditFlexibleElement msg = new Collaboration_EndEditFlexibleElement();
        msg.initiatorId = myId;
        msg.msgUID = GenerateMSGUID();

        msg.uid = ldrawPartToUIDMap[part];
        GenerateFlexibleModelInfo(part.Model, out msg.modelData);

        if (mIsServer)
        {
            _server.sendToAll(msg);
        }
        else
        {
            _client.SendToServer(msg);
        }
    }

    /// <summary>
    /// Every step must already have a uid, or the lookup throws.
    /// </summary>
    public void mergeSteps(List<LDrawStep> stepList)
    {
        Collaboration_MergeSteps msg = new Collaboration_MergeSteps();
        msg.initiatorId = myId;

        msg.guid = new int[stepList.Count];
        for (int i = 0; i < stepList.Count; i++)
        {
            msg.guid[i] = ldrawStepToUIDMap[stepList[i]];
        }

        if (mIsServer)
        {
            _server.sendToAll(msg);
        }
        else
        {
            _client.SendToServer(msg);
        }
    }

    /// <summary>
    /// Every part must have a uid. A step with no uid sends 0.
    /// </summary>
    public void updateStepInfo(LDrawStep step, List<LDrawPart> partList)
    {
        if (TargetFile == null)
        {
            return;
        }

        Collaboration_UpdateStepInfo msg = new Collaboration_UpdateStepInfo();
        msg.initiatorId = myId;

        int[] partGuids = new int[partList.Count];
        for (int i = 0; i < partList.Count; i++)
        {
            partGuids[i] = ldrawPartToUIDMap[partList[i]];
        }
        msg.partGuids = partGuids;

        int stepGuid;
        ldrawStepToUIDMap.TryGetValue(step, out stepGuid);
        msg.stepGuid = stepGuid;
        if (mIsServer)
        {
            _server.sendToAll(msg);
        }
        else
        {
            _client.SendToServer(msg);
        }
    }

    /// <summary>
    /// Returns the part's uid, creating one with generateGUID on first request and recording both
    /// directions. On the host, the new uid also maps to itself in _guidToluidMap.
    /// </summary>
    private int generatePartUid(LDrawPart part, bool isHost)
    {
        int partUID;
        if (!ldrawPartToUIDMap.TryGetValue(part, out partUID))
        {
            partUID = generateGUID(isHost);
            ldrawPartToUIDMap[part] = partUID;
            uidToLDrawPartMap[partUID] = part;

            if (isHost)
            {
                _guidToluidMap[partUID] = partUID;
            }
        }

        return partUID;
    }

    /// <summary>
    /// With generateChildUid set, it also walks the steps and their parts and creates any missing
    /// uids; existing ones are kept.
    /// </summary>
    private int generateModelUid(LDrawModel model, bool isHost, bool generateChildUid = false)
    {
        int modelUID = 0;
        if (!ldrawModelToUIDMap.TryGetValue(model, out modelUID))
        {
            modelUID = generateGUID(isHost);
            ldrawModelToUIDMap[model] = modelUID;
            uidToLDrawModelMap[modelUID] = model;

            if (isHost)
            {
                _guidToluidMap[modelUID] = modelUID;
            }
        }

        if (generateChildUid)
        {
            for (int i = 0; i < model.Steps.Count; ++i)
            {
                generateStepUid(model.Steps[i], isHost, generateChildUid);
            }
        }

        return modelUID;
    }

    /// <summary>
    /// With generateChildUid set, only LDrawPart primitives get uids; other primitives are skipped.
    /// </summary>
    private int generateStepUid(LDrawStep step, bool isHost, bool generateChildUid = false)
    {
        int stepUID = 0;
        if (!ldrawStepToUIDMap.TryGetValue(step, out stepUID))
        {
            stepUID = generateGUID(isHost);
            ldrawStepToUIDMap[step] = stepUID;
            uidToLDrawStepMap[stepUID] = step;
            if (isHost)
            {
                _guidToluidMap[stepUID] = stepUID;
            }
        }
        
        if (generateChildUid)
        {
            for (int i = 0; i < step.SubPrimitives.Count; ++i)
            {
                if (step.SubPrimitives[i] is LDrawPart)
                {
                    generatePartUid(step.SubPrimitives[i] as LDrawPart, isHost);
                }
            }
        }

        return stepUID;
    }
    
    /// <summary>
    /// Binds one part to the uid the host chose. The host makes sure the part has a host uid,
    /// records the sender's luid for it, moves the sender's value into luid, puts the host uid in
    /// uid and translates the parent step uid. A client records the pairing and indexes the part
    /// under its local key. Both sides then take the name from the data, which may be a host
    /// rename, and recurse into any embedded model data.
    /// </summary>
    private Collaboration_PartData ApplyUid(string initiatorId, LDrawPart part, Collaboration_PartData partData)
    {
        if (mIsServer)
        {
            int partUid = generatePartUid(part, mIsServer);
            SetUID(initiatorId, partData.uid, partUid);
            partData.luid = partData.uid;
            partData.uid = partUid;

            // The host uid of the parent step replaces the sender's value, or 0 if it does not
            // resolve.
            GetUID(initiatorId, partData.parentStepUid, out partData.parentStepUid);
        }
        else
        {
            SetUID(initiatorId, partData.luid, partData.uid);
            int partUID = 0;
            if (!GetUID(initiatorId, partData.uid, out partUID))
            {
                partUID = partData.uid;
            }
            ldrawPartToUIDMap[part] = partUID;
            uidToLDrawPartMap[partUID] = part;
        }

        part.PartName = partData.partName;
        if (partData.modelDataInBytes != null)
        {
            // Embedded model data is bound recursively and stored back into the part data.
            partData.setModelData(ApplyUid(initiatorId, part.Model, partData.getModelData()));
        }

        return partData;
    }

    /// <summary>
    /// Same rules as for parts. When the name in the data differs, the model takes it, announces
    /// the rename and is added to the file again. Steps pair with the data by index, so both must
    /// have the same step count.
    /// </summary>
    private Collaboration_ModelData ApplyUid(string initiatorId, LDrawModel model, Collaboration_ModelData modelData)
    {
        if (mIsServer)
        {
            int modelUid = generateModelUid(model, mIsServer);
            SetUID(initiatorId, modelData.uid, modelUid);
            modelData.luid = modelData.uid;
            modelData.uid = modelUid;
            
        }
        else
        {
            SetUID(initiatorId, modelData.luid, modelData.uid);
            int modelUID = 0;
            if (!GetUID(initiatorId, modelData.uid, out modelUID))
            {
                modelUID = modelData.uid;
            }
            ldrawModelToUIDMap[model] = modelUID;
            uidToLDrawModelMap[modelUID] = model;
            
        }

        if (model.FileName != modelData.modelFileName)
        {
            model.Description = model.ModelName = model.FileName = modelData.modelFileName;
            model.notifyRenamed();

            targetFile.AddSubModel(model);
        }

        for (int i = 0; i < model.Steps.Count; ++i)
        {
            Collaboration_StepData stepData = modelData.steps[i];
            LDrawStep step = model.Steps[i];
            modelData.steps[i] = ApplyUid(initiatorId, step, stepData);
        }

        return modelData;
    }

    /// <summary>
    /// Parts pair with subParts in order, counting only LDrawPart primitives among SubPrimitives.
    /// </summary>
    private Collaboration_StepData ApplyUid(string initiatorId, LDrawStep step, Collaboration_StepData stepData)
    {
        if (mIsServer)
        {
            int stepUid = generateStepUid(step, mIsServer);
            SetUID(initiatorId, stepData.uid, stepUid);
            stepData.luid = stepData.uid;
            stepData.uid = stepUid;

            GetUID(initiatorId, stepData.parentModelGuid, out stepData.parentModelGuid);
        }
        else
        {
            SetUID(initiatorId, stepData.luid, stepData.uid);
            int stepUID = 0;
            if (!GetUID(initiatorId, stepData.uid, out stepUID))
            {
                stepUID = stepData.uid;
            }
            ldrawStepToUIDMap[step] = stepUID;
            uidToLDrawStepMap[stepUID] = step;
        }

        int cnt = 0;
        foreach (var prim in step.SubPrimitives)
        {
            if (prim is LDrawPart)
            {
                LDrawPart part = (prim as LDrawPart);
                Collaboration_PartData partData = stepData.subParts[cnt];
                stepData.subParts[cnt++] = ApplyUid(initiatorId, part, partData);
            }
        }

        return stepData;
    }

    /// <summary>
    /// Registers uids for every model, step and part of the file; the TargetFile setter calls it.
    /// </summary>
    private void generateGUIDDictionay()
    {
        if (TargetFile == null)
        {
            return;
        }

        foreach (var model in TargetFile.SubModels)
        {
            generateModelUid(model, mIsServer, true);
        }
    }

    /// <summary>
    /// Snapshot of a model as its file names, its uid and a step tree. Uids are created as needed,
    /// so describing an object also registers it.
    /// </summary>
    private Collaboration_ModelData generateModelData(LDrawModel model, bool isHost, bool isForLoadModel = false)
    {
        Collaboration_ModelData modelData = new Collaboration_ModelData();

        modelData.modelFileName = model.FileName;
        modelData.originalFileName = model.OriginalFilename;
        modelData.uid = generateModelUid(model, isHost);

        modelData.steps = new Collaboration_StepData[model.Steps.Count];
        for (int i = 0; i < modelData.steps.Length; ++i)
        {
            modelData.steps[i] = generateStepData(model.Steps[i], isHost, isForLoadModel);
        }

        return modelData;
    }

    private Collaboration_StepData generateStepData(LDrawStep step, bool isHost, bool isForLoadModel = false)
    {
        Collaboration_StepData stepData = new Collaboration_StepData();
        stepData.parentModelGuid = generateModelUid(step.ParentModel, isHost);
        stepData.uid = generateStepUid(step, isHost);

        List<LDrawPart> subPartList = step.SubParts;
        stepData.subParts = new Collaboration_PartData[subPartList.Count];
        for (int i = 0; i < subPartList.Count; ++i)
        {
            stepData.subParts[i] = generatePartData(subPartList[i], isHost, isForLoadModel);
        }

        return stepData;
    }

    /// <summary>
    /// The parent step uid is copied only if the step is already registered. A custom model's text
    /// is embedded only while that model has no uid, and the model is then added to the file's
    /// custom models. isForLoadModel skips the custom text and the nested model data.
    /// </summary>
    private Collaboration_PartData generatePartData(LDrawPart part, bool isHost, bool isForLoadModel = false)
    {
        Collaboration_PartData partData = new Collaboration_PartData();

        if (part.ParentStep != null && !ldrawStepToUIDMap.TryGetValue(part.ParentStep, out partData.parentStepUid))
        {
            Debug.Log("UnRegistered LDrawStep!!!");
        }
        partData.colorCode = part.ColorCode;
        partData.partName = part.PartName;
        partData.transformMatrix = new Collaboration_Matrix4x4(part.TransformMatrix);

        partData.uid = generatePartUid(part, isHost);
        partData.isSubModel = part.Model.isSubModel;
        partData.IsCustomPart = part.Model.IsCustomModel || part.Model.IsCustomModelInIO;

        if (!isForLoadModel && partData.IsCustomPart)
        {
            if (!ldrawModelToUIDMap.ContainsKey(part.Model))
            {
                GenerateCustomModelInfo(ExtractCustomModels(part.Model), out partData.customModelContents, out partData.customConnectivityContents,
                                        out partData.customColliderContents);
                targetFile.AddCustomModel(part.Model);
            }
        }

        if (!isForLoadModel && partData.isSubModel)
        {
            Collaboration_ModelData modelData = generateModelData(part.Model, isHost);
            partData.setModelData(modelData);
        }
        return partData;
    }

    /// <summary>
    /// Starts a fresh list for the message uid, replacing any earlier one.
    /// </summary>
    public void InitUndoAction(Collaboration_MessageA messageA, IUndoAction action)
    {
        undoActionDic[messageA.msgUID] = new List<IUndoAction>();
        undoActionDic[messageA.msgUID].Add(action);
    }

    /// <summary>
    /// The message must have been given a list by InitUndoAction first, or the indexer throws.
    /// </summary>
    public void AddUndoAction(Collaboration_MessageA messageA, IUndoAction action)
    {
        undoActionDic[messageA.msgUID].Add(action);
    }

    /// <summary>
    /// Undoes each recorded action locally according to its concrete type, removes it from the
    /// action tracking service, then forgets the message. An unknown message uid does nothing.
    /// </summary>
    private void UndoAction(Collaboration_MessageA msg)
    {
        if (!undoActionDic.ContainsKey(msg.msgUID))
        {
            return;
        }

        foreach (IUndoAction action in undoActionDic[msg.msgUID])
        {
            if (action is RemoveBricksAction)
            {
                (action as RemoveBricksAction).undoLocally();
            }
            else if (action is RemoveStepAction)
            {
                (action as RemoveStepAction).undoLocally();
            }
            else if (action is RemoveStepsAction)
            {
                (action as RemoveStepsAction).undoLocally();
            }
            else if (action is PartsOutSubModelAction)
            {
                (action as PartsOutSubModelAction).undoLocally();
            }
            else if (action is AddBricksAction)
            {
                (action as AddBricksAction).undoLocally();
            }
            else if (action is InsertBricksAction)
            {
                (action as InsertBricksAction).undoLocally();
            }
            _actionTrackingService.RemoveUndoAction(action);
        }

        undoActionDic.Remove(msg.msgUID);
    }

    /// <summary>
    /// Returns false when any uid appears in any builder's edit lock list, this host's own
    /// included. Example: locks {A: [7, 9]} and partGUIDs [3, 9] give false.
    /// </summary>
    private bool canRemovePartGUIDs(int[] partGUIDs)
    {
        foreach (string id in idToEditSubModelPartGUIDs.Keys)
        {
            foreach (int gotG in idToEditSubModelPartGUIDs[id])
            {
                foreach (int g in partGUIDs)
                {
                    if (gotG == g)
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Returns false when the resolved parent step is no longer attached to a model.
    /// </summary>
    private bool canInsertBrick(string initiatorID, Collaboration_PartData partData)
    {
        int stepUID = 0;
        GetUID(initiatorID, partData.parentStepUid, out stepUID);

        if (uidToLDrawStepMap[stepUID].ParentModel == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns false for the whole batch as soon as one part's step is unknown or detached.
    /// </summary>
    private bool canInsertBricks(string initiatorID, Collaboration_PartData[] partDatas)
    {
        foreach (var partData in partDatas)
        {
            int stepUID = 0;
            GetUID(initiatorID, partData.parentStepUid, out stepUID);

            if (!uidToLDrawStepMap.ContainsKey(stepUID))
            {
                return false;
            }
            
            if (uidToLDrawStepMap[stepUID].ParentModel == null)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Receives the services through Zenject method injection.
    /// </summary>
    [Inject]
    public void Init(Script.Services.ILoadedFileService loadedFileService,
                     ConnectivityFileReader connectivityFileReader,
                     ColliderFileReader colliderFileReader,
                     ConnectivityFileWriter connectivityFileWriter,
                     Studio.Application.Services.Physics.IConnectivityDatabaseService connectivityDatabaseService,
                     Studio.Application.Services.Physics.IColliderDatabaseService colliderDatabaseService,
                     Studio.Application.Services.Backend.IExternalLinksService externalLinksService,
                     INetworkFileService networkFileService,
                     LDrawPathLibrary ldrawPathLibrary,
                     IClientInfoAPI clientInfoAPI,
                     IActionTrackingService actionTrackingService,
                     ILDrawModelReader modelReader,
                     ILDrawMpdFileReader mpdFileReader,
                     ILDrawMpdFileWriter mpdFileWriter,
                     IModelLibrary modelLibrary,
                     ILDrawModelFlattener modelFlattener,
                     IAsyncLDrawModelFlatteningService flatteningService)
    {
        _loadedFileService = loadedFileService;
        _connectivityFileReader = connectivityFileReader;
        _colliderFileReader = colliderFileReader;
        _connectivityFileWriter = connectivityFileWriter;
        _connectivityDatabaseService = connectivityDatabaseService;
        _colliderDatabaseService = colliderDatabaseService;
        _externalLinksService = externalLinksService;
        _networkFileService = networkFileService;
        _ldrawPathLibrary = ldrawPathLibrary;
        _clientInfoAPI = clientInfoAPI;
        _actionTrackingService = actionTrackingService;
        _modelReader = modelReader;
        _mpdFileReader = mpdFileReader;
        _mpdFileWriter = mpdFileWriter;
        _modelLibrary = modelLibrary;
        _modelFlattener = modelFlattener;
        _flatteningService = flatteningService;
    }

    /// <summary>
    /// Fills _relayServiceUri and publishes this instance.
    /// </summary>
    private void Start()
    {
        GetRelayServiceUri();
        current = this;
    }

    /// <summary>
    /// Runs on the main thread. It turns the disconnect flag into a state change and an event, and
    /// closes the session fully only when there is no file. It also sends queued transform updates
    /// at most once per 0.05 seconds.
    /// </summary>
    private void Update()
    {
        if (changeToDisconnected)
        {
            isConnected = false;
            if (onConnectionStateChanged != null)
            {
                onConnectionStateChanged();
            }
            changeToDisconnected = false;
            if (targetFile == null)
            {
                Close();
            }
        }

        if (isNeedToUpdateBricksTransform && Time.time > lastSendBricksTransformTime + 0.05f)
        {
            lastSendBricksTransformTime = Time.time;
            isNeedToUpdateBricksTransform = false;
            sendUpdateBricksTransform();
        }
    }


    /// <summary>
    /// Each frame, drains the queue unless a model load is in progress. Without a file, only join,
    /// connect, leave, chat and load-model messages are handled, and the rest are dequeued and
    /// dropped. Coroutine handlers are stepped inline and each value they yield is passed on to
    /// Unity, so a handler finishes before the next message starts and messages apply in arrival
    /// order. The loop stops when the connection drops.
    /// </summary>
    IEnumerator HandleMessage_CO()
    {
        while (true)
        {
            if (!isConnected)
            {
                break;
            }

            yield return null;

            while (receivingMsgQueue.Count != 0 && !isOnLoadingModel)
            {
                Collaboration_MessageW msg = null;
                lock (this)
                {
                    msg = receivingMsgQueue.Dequeue();
                }
                if (msg != null && msg.messageA != null)
                {
                    if (targetFile != null || msg.messageA.msgType == CollaborationMsgT.JoinABuilder || msg.messageA.msgType == CollaborationMsgT.Connect || msg.messageA.msgType == CollaborationMsgT.LeaveABuilder
                        || msg.messageA.msgType == CollaborationMsgT.Chat || msg.messageA.msgType == CollaborationMsgT.LoadModel)
                    {
                        IEnumerator routine = null;
                        switch (msg.messageA.msgType)
                        {
                            case CollaborationMsgT.JoinABuilder:
                                OnJoinABuilder(msg);
                                break;
                            case CollaborationMsgT.LeaveABuilder:
                                OnLeaveABuilder(msg);
                                break;
                            case CollaborationMsgT.Chat:
                                OnChat(msg);
                                break;
                            case CollaborationMsgT.SelectingBricks:
                                OnSelectingBricks(msg);
                                break;
                            case CollaborationMsgT.LoadModel:
                            {
                                if (mIsServer)
                                {
                                    OnLoadModel_Host(msg);
                                }
                                else
                                {
                                    routine = OnLoadModel_Client(msg);
                                }
                                break;
                            }
                            case CollaborationMsgT.AddBricks:
                                routine = OnAddBricks(msg);
                                break;
                            case CollaborationMsgT.ChangeBricksColor:
                                routine = OnChangeBricksColor(msg);
                                break;
                            case CollaborationMsgT.CreateSubModel:
                                routine = OnCreateSubModel(msg);
                                break;
                            case CollaborationMsgT.DeleteBricks:
                                routine = OnDeleteBricks(msg);
                                break;
                            case CollaborationMsgT.DeleteSteps:
                                routine = OnDeleteSteps(msg);
                                break;
                            case CollaborationMsgT.InsertBrick:
                                routine = OnInsertBrick(msg);
                                break;
                            case CollaborationMsgT.InsertStep:
                                routine = OnInsertStep(msg);
                                break;
                            case CollaborationMsgT.MergeSteps:
                                routine = OnMergeSteps(msg);
                                break;
                            case CollaborationMsgT.PartsOutSubModel:
                                routine = OnPartsOutSubModel(msg);
                                break;
                            case CollaborationMsgT.TransformUpdatedBricks:
                                routine = OnUpdateBricksTransform(msg);
                                break;
                            case CollaborationMsgT.UpdateStepInfo:
                                routine = OnUpdateStepInfo(msg);
                                break;
                            case CollaborationMsgT.RenameSubModel:
                                routine = OnRenameSubModel(msg);
                                break;
                            case CollaborationMsgT.UnlinkSubModel:
                                routine = OnUnlinkSubModel(msg);
                                break;
                            case CollaborationMsgT.LinkSubModel:
                                routine = OnLinkSubModel(msg);
                                break;
                            case CollaborationMsgT.EditSubModel:
                                routine = OnEditSubModel(msg);
                                break;
                            case CollaborationMsgT.EditSubModelEnd:
                                OnEditSubModelEnd(msg);
                                break;
                            case CollaborationMsgT.EditAssembly:
                                routine = OnEditAssembly(msg);
                                break;
                            case CollaborationMsgT.EndEditAssembly:
                                OnEndEditAssembly(msg);
                                break;
                            case CollaborationMsgT.EditFlexibleElement:
                                routine = OnEditFlexibleElement(msg);
                                break;
                            case CollaborationMsgT.EndEditFlexibleElement:
                                routine = OnEndEditFlexibleElement(msg);
                                break;
                        }

                        if (routine != null)
                        {
                            // Nested coroutines that a handler yields are handed to Unity, which
                            // runs them to completion before this loop resumes.
                            while (routine.MoveNext())
                            {
                                yield return routine.Current;
                            }
                        }
                        routine = null;
                    }
                }
            }
        }
        UnityEngine.Debug.Log("HandleMessage_CO: Terminated");
    }

    /// <summary>
    /// Starts the discovery listener once; later calls return while a thread exists.
    /// </summary>
    public void setUpUDPListener(int port = 6189)
    {
        if (udpListeningThread != null)
        {
            return;
        }

        portNumberReceiveUDP = port;
        udpListeningThread = new Thread(new ThreadStart(UdpListener));
        udpListeningThread.IsBackground = true;
        udpListeningThread.Start();
    }

    /// <summary>
    /// Background loop that answers LAN discovery broadcasts while this instance is host. The reply
    /// goes back to the sender and holds this host's user id, encrypted password, private address
    /// and port, separated by commas. Exceptions are printed and the loop carries on.
    /// </summary>
    public void UdpListener()
    {
        receivingUdpClient = new UdpClient(portNumberReceiveUDP);
        while (true)
        {
            try
            {
                IPEndPoint anyIP = new IPEndPoint(IPAddress.Any, 0);
                byte[] data = receivingUdpClient.Receive(ref anyIP);
                if (data != null)
                {
                    string receivedPacket = Encoding.ASCII.GetString(data);
                    if (mIsServer && receivedPacket == "[Discovery]StudioBuildTogether")
                    {
                        string ansString =
                            $"[Advertisement]StudioBuildTogether:{BffAccessTokenService.Instance.LoggedInUser?.UserId},{lastlyUsedEncryptedPwd},{privateIPAddress},{Preferences.Instance.PriviNexConfig.LastlyUsedPortNumberForBuildTogether}";
                        byte[] ans = Encoding.ASCII.GetBytes(ansString);
                        UdpClient tmp = new UdpClient();
                        tmp.Send(ans, ans.Length, anyIP);
                        tmp.Close();
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }
    }

    /// <summary>
    /// Broadcasts one discovery request, then reads replies up to 50 times with 100 ms pauses, and
    /// Receive blocks until a datagram arrives. Each advertisement becomes a HostInfo keyed by host
    /// name, with a repeat replacing the earlier one. OnFoundHost is raised on this background
    /// thread, and replies are ignored once connected.
    /// </summary>
    public void UdpSender()
    {
        sendingUdpClient = new UdpClient();
        sendingUdpClient.EnableBroadcast = true;
        byte[] toSend = Encoding.ASCII.GetBytes("[Discovery]StudioBuildTogether");
        sendingUdpClient.Send(toSend, toSend.Length, new IPEndPoint(IPAddress.Broadcast, portNumberReceiveUDP));
        for (int i = 0; i < 50; ++i)
        {
            try
            {
                IPEndPoint anyIP = new IPEndPoint(IPAddress.Any, 0);
                byte[] data = sendingUdpClient.Receive(ref anyIP);

                if (data != null)
                {
                    string receivedPacket = Encoding.ASCII.GetString(data);
                    if (!isConnected && receivedPacket.StartsWith("[Advertisement]StudioBuildTogether:"))
                    {
                        HostInfo info = new HostInfo(receivedPacket.Substring(("[Advertisement]StudioBuildTogether:").Length));
                        LocalHostNameToInfoDic[info.HostName] = info;

                        if (OnFoundHost != null)
                        {
                            OnFoundHost();
                        }
                    }
                }
                Thread.Sleep(100);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }
    }

    /// <summary>
    /// Clears the found hosts, stops any running listener and sender along with their sockets, and
    /// starts a fresh sender thread.
    /// </summary>
    public void DiscoverHost()
    {
        LocalHostNameToInfoDic.Clear();

        if (udpListeningThread != null && udpListeningThread.IsAlive)
        {
            udpListeningThread.Abort();
            udpListeningThread = null;
        }

        if (receivingUdpClient != null)
        {
            receivingUdpClient.Close();
        }

        if (udpSendingThread != null && udpSendingThread.IsAlive)
        {
            udpSendingThread.Abort();
            udpSendingThread = null;
        }

        if (sendingUdpClient != null)
        {
            sendingUdpClient.Close();
        }

        udpSendingThread = new Thread(new ThreadStart(UdpSender));
        udpSendingThread.IsBackground = true;
        udpSendingThread.Start();
    }

    /// <summary>
    /// Reverses Encrypt: Base64-decodes the text, then decrypts it with AES (128-bit key and block)
    /// in CBC mode with PKCS7 padding, using the same key bytes. Throws on text that is not Base64
    /// or does not decrypt with this key.
    /// </summary>
    public static string Decrypt(string textToDecrypt, string key)
    {
        RijndaelManaged rijndaelCipher = new RijndaelManaged();
        rijndaelCipher.Mode = CipherMode.CBC;
        rijndaelCipher.Padding = PaddingMode.PKCS7;
        rijndaelCipher.KeySize = 0x80;
        rijndaelCipher.BlockSize = 0x80;
        byte[] encryptedData = Convert.FromBase64String(textToDecrypt);
        byte[] pwdBytes = Encoding.UTF8.GetBytes(key);
        // The key bytes are the key's UTF-8 bytes, cut or zero-padded to 16. Example: the key
        // "abc" gives its three bytes followed by 13 zero bytes.
        byte[] keyBytes = new byte[0x10];
        int len = pwdBytes.Length;
        if (len > keyBytes.Length)
        {
            len = keyBytes.Length;
        }
        Array.Copy(pwdBytes, keyBytes, len);
        rijndaelCipher.Key = keyBytes;
        // The IV is the same 16 bytes as the key.
        rijndaelCipher.IV = keyBytes;
        byte[] plainText = rijndaelCipher.CreateDecryptor().TransformFinalBlock(encryptedData, 0, encryptedData.Length);
        return Encoding.UTF8.GetString(plainText);
    }

    /// <summary>
    /// AES with a 128-bit key and block in CBC mode with PKCS7 padding, returned as Base64. The key
    /// and IV are built as in Decrypt, so the same text and key always give the same output string.
    /// </summary>
    public static string Encrypt(string textToEncrypt, string key)
    {
        RijndaelManaged rijndaelCipher = new RijndaelManaged();
        rijndaelCipher.Mode = CipherMode.CBC;
        rijndaelCipher.Padding = PaddingMode.PKCS7;
        rijndaelCipher.KeySize = 0x80;
        rijndaelCipher.BlockSize = 0x80;
        byte[] pwdBytes = Encoding.UTF8.GetBytes(key);
        byte[] keyBytes = new byte[0x10];
        int len = pwdBytes.Length;
        if (len > keyBytes.Length)
        {
            len = keyBytes.Length;
        }
        Array.Copy(pwdBytes, keyBytes, len);
        rijndaelCipher.Key = keyBytes;
        rijndaelCipher.IV = keyBytes;
        ICryptoTransform transform = rijndaelCipher.CreateEncryptor();
        byte[] plainText = Encoding.UTF8.GetBytes(textToEncrypt);
        return Convert.ToBase64String(transform.TransformFinalBlock(plainText, 0, plainText.Length));
    }
}
