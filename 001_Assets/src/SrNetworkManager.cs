using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;
using Assets.Scripts.Multiplayer;
using Ionic.Zip;
using Steamworks;
using Assets.Standard_Assets.Scripts.Utility_Scripts;
using NATTraversal;

public partial class SrNetworkManager : NATTraversal.NetworkManager, IGameMatch, INetworkManager
{
    #region public fields
    /// <summary>
    /// Holds the player manager prefab until Initialize swaps it for an instantiated copy parented
    /// to this object; after that every call goes to the copy.
    /// </summary>
    public SrPlayerManager m_PlayerManager;
    /// <summary>
    /// Each template is registered as a client prefab in Initialize and instantiated and spawned on
    /// the server in OnHostStarted; the spawned copies are kept in the private manager fields
    /// below.
    /// </summary>
    public NetworkItemManager m_NetworkItemManagerTemplate;
    public NetworkProgressionManager m_NetworkProgressionManagerTemplate;
    public NetworkGameManager m_NetworkGameManagerTemplate;
    public NetworkDoorManager m_NetworkDoorManagerTemplate;
    public NetworkMessageManager m_NetworkMessageManagerTemplate;
    public NetworkEventPopupManager m_NetworkNetworkEventPopupManagerTemplate;
    public SkillManager m_SkillManagerTemplate;
    public CloneManager m_CloneManagerTemplate;
    public NetworkHealthManager m_NetworkHealthManagerTemplate;
    
    /// <summary>
    /// Becomes MaxConnections when EnableHost is set, and GetMaxPlayers reports this value plus
    /// one, so the default of 3 lists a four-player match.
    /// </summary>
    [Tooltip("Maximum number of external player connections to accept when playing multiplayer")]
    public uint m_MaxMultiplayerConnections = 3;

    /// <summary>
    /// Port used by ConnectToAddress when the match's server address does not give one.
    /// </summary>
    static public readonly int DefaultPort = 7777;

    /// <summary>
    /// Seconds between calls to PlayerManager.AutoKick in AutoKickRoutine.
    /// </summary>
    protected static readonly float KickRoutinePeriod = 3f;
    /// <summary>
    /// Fallbacks for the timeout properties below, each of which can be overridden by a
    /// command-line option.
    /// </summary>
    protected static readonly float DefaultConnectTimeout = 30f;
    protected static readonly float DefaultDirectConnectTimeout = 10f;
    protected static readonly float DefaultPunchThroughTimeout = 20f;
    /// <summary>
    /// Wraps the base maxConnections and logs each real change. 0 makes CanAcceptConnection reject
    /// everyone, 1 (single player host or client) keeps IsMultiplayerServer false, and larger
    /// values cap external players.
    /// </summary>
    private int MaxConnections
    {
        get { return maxConnections; }
        set
        {
            if (maxConnections != value)
            {
                Debug.LogFormat("MaxConnections {0}->{1}", maxConnections, value);
                maxConnections = value;
            }
        }
    }
    #endregion

    #region raw fields
    /// <summary>
    /// Created on the first OnStartServer and reused by later server starts; OnStopServer stops it
    /// but keeps the component.
    /// </summary>
    private CoroutineBehaviour m_AutoKickRoutine;

    [Tooltip("Which channel to send spawn object messagse on for large objects.")]
    public int m_LargeObjectSpawnChannel;

    #endregion

    #region manager fields
    /// <summary>
    /// Spawned instances of the templates. They are null while no host runs, and OnStopHost
    /// destroys them on the network and nulls them so the next host start spawns fresh ones.
    /// </summary>
    private GameObject m_NetworkProgressionManager;
    private GameObject m_NetworkItemManager;
    private GameObject m_NetworkGameManager;
    private GameObject m_NetworkDoorManager;
    private GameObject m_NetworkMessageManager;
    private GameObject m_NetworkEventPopupManager;
    private SkillManager m_SkillManager;
    private CloneManager m_CloneManager;
    private NetworkHealthManager m_NetworkHealthManager;
    #endregion

    /// <summary>
    /// Backing store for ClientRelayNode; it is set when a relay match is joined and cleared when
    /// the client leaves it.
    /// </summary>
    private ulong m_ClientRelayNode;
    /// <summary>
    /// Set by OnClientError, cleared just before each StartClientRoutine, and polled by
    /// ClientConnectRoutine to end a connection attempt early.
    /// </summary>
    private bool m_ConnectError;
    /// <summary>
    /// Null while a punch-through is pending, then true or false once OnHolePunchedClient reports
    /// the outcome.
    /// </summary>
    private bool? m_HolePunched;
    /// <summary>
    /// Only assigned when Steam initialised, so every Steam call below first tests it and does
    /// nothing without it.
    /// </summary>
    public SteamMatchMakerService SteamMatchMakerService { get; private set; }

    /// <summary>
    /// Keyed by service type. Dictionary.Add throws on a repeated key, so
    /// InitializeDiscoveryServices can only run once per manager.
    /// </summary>
    private readonly Dictionary<GameDiscoveryServiceType, IGameDiscoveryService> m_GameDiscoveryServices =
        new Dictionary<GameDiscoveryServiceType, IGameDiscoveryService>();
    /// <summary>
    /// The LAN discovery instance this manager broadcasts its own game with; PublishGameRoutine
    /// starts it and StopBroadcasting stops it.
    /// </summary>
    private SrNetworkDiscovery m_LanGameDiscovery
    {
        get; set;
    }

    private UnityMatchMakerService m_UnityMatchMakerService
    {
        get; set;
    }

    /// <summary>
    /// The route that started the current client connection. It is set by each connect routine and
    /// reset to None when the client stops or disconnects.
    /// </summary>
    private ClientConnectionType m_ClientConnectionType;

    /// <summary>
    /// Static, so once Initialize sets it the flag holds for the rest of the run and is shared by
    /// all code reading MpEnabled.
    /// </summary>
    public static bool m_MpEnabled = false;

    public static short m_ClientControllerIds = 1;

    public static bool MpEnabled
    {
        get
        {
            return m_MpEnabled;
        }
    }

    /// <summary>
    /// Hosting for outside players needs both multiplayer to be initialised and the user's host
    /// option.
    /// </summary>
    public static bool EnableHost
    {
        get
        {
            return MpEnabled &&
                   DebugOptions.GetUser().m_MPHost;
        }
    }

    // for benchmark
    public int OutgoingBps
    {
        // Sums TotalBytesOut over the server's connections of type SRNetworkConnection and divides
        // by seconds since startup, giving an average over the whole run: 600000 bytes after 300
        // seconds gives 2000. The zero test avoids dividing by zero on the first frame.
        get
        {
            var kbs = 0;
            var totalBytesOut = 0;
            foreach (var con in NetworkServer.connections)
            {
                var srCon = con as SRNetworkConnection;
                if (srCon != null)
                {
                    var stats = srCon.m_SrConnectionStats;
                    totalBytesOut += stats.TotalBytesOut;
                }
            }
            return (int)(Time.realtimeSinceStartup != 0 ? totalBytesOut / Time.realtimeSinceStartup : 0);
        }
    }

    /// <summary>
    /// Reads the base singleton's client, which DirectConnectRoutine replaces with the direct
    /// client while that route is tried.
    /// </summary>
    private static bool ClientConnected
    {
        get
        {
            return UnityEngine.Networking.NetworkManager.singleton.client != null && UnityEngine.Networking.NetworkManager.singleton.client.isConnected;
        }
    }

    public ClientConnectionType ClientConnectionType
    {
        get { return m_ClientConnectionType; }
    }

    /// <summary>
    /// Maps each connection route to a short code for status text; values outside the listed routes
    /// produce "None" before being passed to WrapBraces.
    /// </summary>
    public string GetConnectionTypeTxt(ClientConnectionType _type)
    {
        string retVal;
        switch (_type)
        {
            case ClientConnectionType.PunchThrough:
                retVal = "PT";
                break;
            case ClientConnectionType.Direct:
                retVal = "DC";
                break;
            case ClientConnectionType.Relay:
                retVal = "RL";
                break;
            case ClientConnectionType.Lan:
                retVal = "LAN";
                break;
            default:
                retVal = "None";
                break;
        }
        return retVal.WrapBraces();
    }

    private static bool PasswordProtected
    {
        get
        {
            // Any non-empty host password marks the game as needing one, which sets the
            // RequiresPassword bit in GetGameServerFlags.
            return GetHostPassword().Length > 0;
        }
    }

    public static bool RemoteClient
    {
        get
        {
            // True only for a client running without a local server, so the host's own client does
            // not count.
            return (!NetworkServer.active && NetworkClient.active);
        }
    }

    public bool ClientSceneReady
    {
        get
        {
            return ClientScene.ready;
        }
    }

    public INetworkPlayerManager PlayerManager
    {
        get { return m_PlayerManager; }
    }

    /// <summary>
    /// True if game in multiplayer mode.
    /// </summary>
    public Action<bool> MultiplayerActive { get; set; }

    /// <summary>
    /// Called when client connection is lost
    /// </summary>
    public Action ClientDisconnect { get; set; }

    /// <summary>
    /// Called when host is stared or stopped.
    /// </summary>
    public Action<bool> HostStarted { get; set; }

    /// <summary>
    /// The different mechanisms for discovering partcipating games to choose from.
    /// </summary>
    public Dictionary<GameDiscoveryServiceType, IGameDiscoveryService> GameDiscoveryServices
    {
        get { return m_GameDiscoveryServices; }
    }

    #region Lan Systems
    public bool IsNetworkActive
    {
        get { return isNetworkActive; }
    }

    /// <summary>
    /// Read from the command line on each access, so a value passed at launch replaces the 30
    /// second default for WaitForLocalPlayerRoutine.
    /// </summary>
    public static float ConnectTimeout
    {
        get
        {
            return Utils.ReadArg(CommandLineOptions.ConnectTimeout, DefaultConnectTimeout);
        }
    }

    protected static float PunchThroughTimeout
    {
        get
        {
            return Utils.ReadArg(CommandLineOptions.PunchThroughTimeout, DefaultPunchThroughTimeout);
        }
    }

    protected static float DirectConnectTimeout
    {
        get
        {
            return Utils.ReadArg(CommandLineOptions.DirectConnectTimeout, DefaultDirectConnectTimeout);
        }
    }

    /// <summary>
    /// If currently connected to a unity relay server this is the NodeID assigned to this application.  (Local NodeID known by server).
    /// </summary>
    public NodeID ClientRelayNode
    {
        get
        {
            // The stored value is narrowed back to ushort before becoming a NodeID, so NodeID
            // values written through the setter read back unchanged.
            return (NodeID)(ushort)m_ClientRelayNode;
        }
        set
        {
            m_ClientRelayNode = (uint)value;
        }
    }

    public static readonly int ServerOptionsMask = Utils.GenerateEnumMask(typeof(BroadcastServerOptions));

    #endregion
    /// <summary>
    /// Linear search of the registered spawn prefabs by name; the first match wins and null is
    /// returned when none matches.
    /// </summary>
    public GameObject GetPrefabByName(string _name)
    {
        for (int i = 0; i < spawnPrefabs.Count; i++)
        {
            if (spawnPrefabs[i].name == _name)
            {
                return spawnPrefabs[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The connection settings are changed before base.Start so the base manager builds its
    /// configuration with them; Unity matchmaking is switched off in the base because relay matches
    /// are handled by UnityMatchMakerService here.
    /// </summary>
    public override void Start()
    {
        connectionConfig.IsAcksLong = true;
        connectionConfig.MaxSentMessageQueueSize = 512;
        connectionConfig.NetworkDropThreshold = 80;
        useUnityMatchmaking = false;
        SetLoggingLevels();
        
        base.Start();
    }

    /// <summary>
    /// Must run once before any hosting or joining. A second call would instantiate the already
    /// instantiated player manager again and throw when adding the discovery services a second
    /// time.
    /// </summary>
    public void Initialize()
    {
        m_MpEnabled = true;

        
        m_PlayerManager = Instantiate(m_PlayerManager);
        m_PlayerManager.transform.SetParent(transform, false);

        // Default match until SetMatch is given the game a client should join.
        m_GameMatch = TcpIpGameMatch.LocalHostMatch; 
        
        InitializeDiscoveryServices();

        // Some of our network managers are to be registered during the server scene load and otherwise contain
        // references to network objects themselves.  We don't need to take any action with prefabs, they'll be auto
        // regsitered but without the network object references.
        RegisterPrefab(m_NetworkItemManagerTemplate.gameObject);
        RegisterPrefab(m_NetworkProgressionManagerTemplate.gameObject);
        RegisterPrefab(m_NetworkGameManagerTemplate.gameObject);
        RegisterPrefab(m_NetworkDoorManagerTemplate.gameObject);
        RegisterPrefab(m_NetworkMessageManagerTemplate.gameObject);
        RegisterPrefab(m_NetworkNetworkEventPopupManagerTemplate.gameObject);
        RegisterPrefab(m_SkillManagerTemplate.gameObject);
        RegisterPrefab(m_CloneManagerTemplate.gameObject);
        RegisterPrefab(m_NetworkHealthManagerTemplate.gameObject);        
    }

    public static void RegisterPrefab(GameObject _prefab)
    {
        ClientScene.RegisterPrefab(_prefab);
    }

    public static bool TryGetLogLevelFromCommandLine(out LogFilter.FilterLevel _logLevel)
    {
        string logLevelString;
        if (Utils.TryReadArg(CommandLineOptions.NetLogLevel, out logLevelString, string.Empty))
        {
            object logLevel = null;
            if (Utils.TryParseEnum(typeof(LogFilter.FilterLevel), logLevelString, ref logLevel))
            {
                LogFilter.FilterLevel newLevel = (LogFilter.FilterLevel)logLevel;
                Debug.LogFormat("Setting network log level to {0}", newLevel);
                _logLevel = newLevel;
                return true;
            }
        }
        _logLevel = LogFilter.FilterLevel.Info;
        return false;
    }

    public static void SetGlobalNetLoggingLevel()
    {
        LogFilter.FilterLevel logLevel;
        if (TryGetLogLevelFromCommandLine(out logLevel))
        {
            LogFilter.currentLogLevel = (int)logLevel;
        }

        if (Utils.IsOnCommandLine(CommandLineOptions.NetLogEnabled))
        {
            // The options mirror their field into the static every frame, so both are set.
            DebugOptions.ms_DebugNetEnabled = DebugOptions.Get().m_DebugNetEnabled = true;
            Debug.Log("Setting DebugNetEnabled to true");
        }
    }

    public void SetLoggingLevels()
    {
        LogFilter.FilterLevel logLevel;
        if (TryGetLogLevelFromCommandLine(out logLevel))
        {
            this.logLevel = logLevel;
            LogFilter.currentLogLevel = (int)this.logLevel;
        }
    }

    /// <summary>
    /// The Steam service exists only when the Steam API started; LAN and Unity discovery are added
    /// in every case.
    /// </summary>
    private void InitializeDiscoveryServices()
    {
        m_UnityMatchMakerService = UnityMatchMakerService.Construct();
        m_LanGameDiscovery = SrNetworkDiscovery.Construct();

        if (SteamManager.Initialized)
        {
            SteamMatchMakerService = global::SteamMatchMakerService.Construct();
            GameDiscoveryServices.Add(GameDiscoveryServiceType.Steam, SteamMatchMakerService);
        }

        GameDiscoveryServices.Add(GameDiscoveryServiceType.SimpleLan, SrNetworkDiscovery.Construct());
        GameDiscoveryServices.Add(GameDiscoveryServiceType.Unity, m_UnityMatchMakerService);
    }

    /// <summary>
    /// The base adds the player object first, then the player manager builds the SrGamePlayer for
    /// it. Remote players get an immediate live update of the AI world, and setup finishes once the
    /// player reports ready.
    /// </summary>
    public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
    {
        base.OnServerAddPlayer(conn, playerControllerId);
        SrGamePlayer newPlayer = m_PlayerManager.OnServerAddPlayer(conn, playerControllerId);
        if (!newPlayer.isLocalPlayer)
        {
            SendLiveUpdate(newPlayer);
        }

        WaitUntilReady(newPlayer);
    }

    private void WaitUntilReady(SrGamePlayer newPlayer)
    {
    	Debug.LogFormat("Waiting for {0} to become ready", newPlayer);
        // The condition also holds once the player object is destroyed, so the wait cannot outlive
        // the player; the callback then checks it still exists before finishing setup.
        this.DoWhenTrue(()=>newPlayer == null || newPlayer.IsReady(), () =>
        {
            if (newPlayer)
            {
                ReadyPlayerAdded(newPlayer);
            }
        });
    }

    /// <summary>
    /// Called server side to finish player setup after they have sent all player details.
    /// </summary>
    /// <param name="_gamePlayer"></param>
    protected void ReadyPlayerAdded(SrGamePlayer _gamePlayer)
    {
		Debug.LogFormat("{0} is ready to play", _gamePlayer.PlayerIdent);
    }

    public void SetMatch(IGameMatch gameMatch)
    {
        m_GameMatch = gameMatch;
    }

    public IGameMatch GetMatch()
    {
        return m_GameMatch;
    }

    /// <summary>
    /// Uses &gt;= so a match whose count already exceeds its maximum is also full; 4 of 4 players
    /// is full, 3 of 4 is not.
    /// </summary>
    public static bool MatchFull(IGameMatch _gameMatch)
    {
        return _gameMatch.GetCurrentPlayers() >= _gameMatch.GetMaxPlayers();
    }

    /// <summary>
    /// The connection class is set before the base starts the client so its connections are
    /// SRNetworkConnection, whose stats OutgoingBps reads on the server.
    /// </summary>
    public override void OnStartClient(NetworkClient client)
    {
        client.SetNetworkConnectionClass<SRNetworkConnection>();
        base.OnStartClient(client);
    }

    /// <summary>
    /// Only records the error; ClientConnectRoutine sees the flag on its next frame and stops the
    /// client.
    /// </summary>
    public override void OnClientError(NetworkConnection conn, int errorCode)
    {
        Debug.LogErrorFormat("OnClientError conn={0} errorCode={1}", conn, errorCode);
        m_ConnectError = true;
        base.OnClientError(conn, errorCode);
    }

    private IGameMatch m_GameMatch;

    /// <summary>
    /// Handling the ClientConnected event for NetworkManager
    /// </summary>
    /// <param name="conn"></param>
    public override void OnClientConnect(NetworkConnection conn)
    {
        // Handlers are registered before the base handles the connect so they exist by the time
        // messages arrive.
        RegisterMessageIds(conn);
        base.OnClientConnect(conn);
        NotifyMultiplayerActive();
    }

    /// <summary>
    /// Each connection needs to have handlers registered for all incoming msgs, otherwise unity assumes the msg id is unused
    /// and boots the client.
    /// </summary>
    /// <remarks>CarAI messages are registered in CarAI when send first cab update is called.</remarks>
    /// <param name="conn"></param>
    private void RegisterMessageIds(NetworkConnection conn)
    {
        // The stub does nothing; registering it only marks this message id as handled on the
        // connection.
        conn.RegisterHandler(1002, MessageHandlerStub);
    }

    private void MessageHandlerStub(NetworkMessage netmsg)
    {
      
    }

    private void NotifyMultiplayerActive()
    {
        // Listeners get the combined server and client state at the moment of the event.
        MultiplayerActive.SafeInvoke(IsMultiplayerActive());
    }

    public bool IsMultiplayerActive()
    {
        return IsMultiplayerServer() || IsMultiplayerClient();
    }

    /// <summary>
    /// On a host the local client counts only when the server is a multiplayer one, so a single
    /// player host with MaxConnections 1 returns false; without a server any active client counts.
    /// </summary>
    public bool IsMultiplayerClient()
    {
        if (IsServerActive())
        {
            return IsMultiplayerServer() && NetworkClient.active;
        }
        return NetworkClient.active;
    }

    public bool IsServerActive()
    {
        return NetworkServer.active;
    }

    /// <summary>
    /// The route is reset first so status text stops naming it, then listeners and the Steam lobby
    /// are updated and the game state is reinitialised for networking.
    /// </summary>
    public override void OnClientDisconnect(NetworkConnection conn)
    {
        m_ClientConnectionType = ClientConnectionType.None;
        Debug.LogFormat("OnClientDisconnect({0})", conn);
        base.OnClientDisconnect(conn);
        NotifyMultiplayerActive();
        LeaveSteamLobby();
        ClientDisconnect.SafeInvoke();
        State.InitForNetwork();
    }

    /// <summary>
    /// The auto-kick component is added once and started again on every server start, so repeated
    /// host starts reuse it.
    /// </summary>
    public override void OnStartServer()
    {
        base.OnStartServer();
        NotifyMultiplayerActive();
        // Start autokick routine
        if (!m_AutoKickRoutine){
            m_AutoKickRoutine = CoroutineBehaviour.Add(gameObject, AutoKickRoutine);
        }
        
        m_AutoKickRoutine.Invoke();
    }

    public override void OnStopServer()
    {
        base.OnStopServer();
        NotifyMultiplayerActive();
        if (m_AutoKickRoutine != null) m_AutoKickRoutine.Stop();
    }

    /// <summary>
    /// The relay match is left before the base stops the client, while ClientRelayNode still holds
    /// the node to drop.
    /// </summary>
    public override void OnStopClient()
    {
        DoDisconnectFromMatch();
        m_ClientConnectionType = ClientConnectionType.None;
        base.OnStopClient();

        LeaveSteamLobby();


        NotifyMultiplayerActive();
    }

    public IGameDiscoveryService GetGameDiscoveryService(GameDiscoveryServiceType serviceType)
    {
        IGameDiscoveryService service;
        return GameDiscoveryServices.TryGetValue(serviceType, out service) ? service : null;
    }

    /// <summary>
    /// Does nothing when Steam is not running.
    /// </summary>
    public void LeaveSteamLobby()
    {
        if (SteamMatchMakerService)
        {
            SteamMatchMakerService.LeaveLobby();
        }
    }

    public Coroutine DoJoinSteamLobby(CSteamID steamLobbyId)
    {
        return StartCoroutine(JoinSteamLobbyRoutine(steamLobbyId));
    }

    /// <summary>
    /// Prefers the Steam persona name, then the machine name, and only then the given default when
    /// both are empty.
    /// </summary>
    public string TryGetDefaultPlayerName(string defaultName)
    {
        if (SteamManager.Initialized && !String.IsNullOrEmpty(SteamFriends.GetPersonaName()))
        {
            return SteamFriends.GetPersonaName();
        }
        if (!String.IsNullOrEmpty(Environment.MachineName))
        {
            return Environment.MachineName;
        }
        return defaultName;
    }

    /// <summary>
    /// Renames the live local player when one exists and stores the name in the user options so it
    /// is used again next run.
    /// </summary>
    public void SetPlayerName(String playerName)
    {
        if (PlayerManager.GetLocalPlayer())
        {
            PlayerManager.GetLocalPlayer().ClientSetPlayerName(playerName);
        }
        DebugOptions.GetUser().m_MPPlayerName = playerName;
        DebugOptions.Get().SaveOptions();
    }

    /// <summary>
    /// Each spawned manager is destroyed on the network; fields that are already null are skipped
    /// by RemoveNetworkedManager.
    /// </summary>
    public override void OnStopHost()
    {
        base.OnStopHost();
        HostStarted.SafeInvoke(false);
        

        RemoveNetworkedManager(ref m_NetworkItemManager);
        RemoveNetworkedManager(ref m_NetworkProgressionManager);
        RemoveNetworkedManager(ref m_NetworkGameManager);
        RemoveNetworkedManager(ref m_NetworkDoorManager);
        RemoveNetworkedManager(ref m_NetworkMessageManager);
        RemoveNetworkedManager(ref m_NetworkEventPopupManager);
        RemoveNetworkedManager(ref m_SkillManager);
        RemoveNetworkedManager(ref m_CloneManager);
        RemoveNetworkedManager(ref m_NetworkHealthManager);
    }

    /// <summary>
    /// Takes the field by ref so it is nulled in place after the network destroy.
    /// </summary>
    private void RemoveNetworkedManager(ref GameObject networkedManager)
    {
        if (networkedManager)
        {
            NetworkServer.Destroy(networkedManager);
            networkedManager = null;
        }
    }

    /// <summary>
    /// Component overload of the method above: the component's GameObject is destroyed and the
    /// field nulled.
    /// </summary>
    private void RemoveNetworkedManager<T>(ref T networkedManager) where T : Component
    {
        if (networkedManager)
        {
            NetworkServer.Destroy(networkedManager.gameObject);
            networkedManager = null;
        }
    }

    /// <summary>
    /// A server whose MaxConnections is 0 or 1 does not count as multiplayer.
    /// </summary>
    public bool IsMultiplayerServer()
    {
        return NetworkServer.active && MaxConnections > 1;
    }

    /// <summary>
    /// Stops only the LAN broadcast and the Steam lobby; a created relay match is removed by
    /// StopHostRoutine or ShutDownImmediate.
    /// </summary>
    private void StopBroadcasting()
    {
        if (m_LanGameDiscovery)
        {
            m_LanGameDiscovery.StopServerBroadcast();    
        }
        
        LeaveSteamLobby();
    }

    private void OnApplicationQuit()
    {
        ShutDownImmediate();
    }

    /// <summary>
    /// Also true before a match exists when hosting with the matchmaker option on, which lets
    /// PublishGameRoutine wait for the match that StartHostRoutine is creating.
    /// </summary>
    public bool UsingRelayServer()
    {
        return (m_UnityMatchMakerService && m_UnityMatchMakerService.CreatedMatchId != NetworkID.Invalid) || (EnableHost && DebugOptions.GetUser().m_MPEnableMatchmaker);
    }

    /// <summary>
    /// Returns null after logging when Steam is not running, so callers cannot yield on a search
    /// result.
    /// </summary>
    public Coroutine DoFindSteamMatch(ulong lobbyId, ValueWrapper<IGameMatch> matchValue)
    {
        if (SteamMatchMakerService)
        {
            return SteamMatchMakerService.DoFindSteamMatch(new CSteamID(lobbyId), matchValue);
        }
        Debug.LogError("SteamMatchMakerService not initialized.");
        return null;
    }

    public int GetRelayPing()
    {
        // Reads the ping the matchmaker service measures to the relay; StartRelayServerPing and
        // StopRelayServerPing control that measurement.
        return UnityMatchMakerService.Instance.PingToRelay;
    }

    #region INetworkManager for match making support
    public System.Version GetServerVersion()
    {
        return GetProtocolVersion();
    }

    public string GetInternalIp()
    {
        return hostInternalIP;
    }

    public string GetExternalIp()
    {
        return hostExternalIP;
    }

    /// <summary>
    /// Reports 0 when punch-through is switched off, and clients treat 0 as having no punch-through
    /// details.
    /// </summary>
    public NatGuid GetNatGuid()
    {
        return connectPunchthrough ? (NatGuid)natHelper.guid : 0;
    }

    /// <summary>
    /// Call this to publish a game listing once host has be succefully started.
    /// </summary>
    /// <returns></returns>
    public Coroutine DoPublishGame()
    {
        // Returns null without hosting enabled, so there is nothing to yield on in that case.
        return (EnableHost) ? StartCoroutine(PublishGameRoutine()) : null;
    }

    /// <summary>
    /// Call this when ready to start game to disable new connections into the game.
    /// </summary>
    public void DisableNewConnections()
    {
        // With 0, CanAcceptConnection rejects every new connection.
        MaxConnections = 0;
    }

    /// <summary>
    /// A relay-listed game is published once the match id becomes valid; otherwise the LAN
    /// broadcast starts. The Steam lobby is created in either case.
    /// </summary>
    private IEnumerator PublishGameRoutine()
    {
        if (UsingRelayServer())
        {
            yield return this.WaitUntilFalse(() => UnityMatchMakerService.Instance.CreatedMatchId == NetworkID.Invalid);
        }
        else{
            m_LanGameDiscovery.StartServerBroadcast(this);
        }
        yield return StartCoroutine(StartSteamBroadcastRoutine());
    }

    /// <summary>
    /// After the lobby exists its id is stored on the networked game manager, which therefore must
    /// already be spawned by OnHostStarted.
    /// </summary>
    private IEnumerator StartSteamBroadcastRoutine()
    {
        if (SteamMatchMakerService)
        {
            yield return SteamMatchMakerService.DoCreateLobbyRoutine(this);
            NetworkGameManager.Get().SteamLobbyId = SteamMatchMakerService.CreatedLobby;
        }
    }

    /// <summary>
    /// Explicit interface members expose the base manager's address and port to matchmaking code.
    /// </summary>
    string INetworkManager.networkAddress
    {
        get { return networkAddress; }
    }

    int INetworkManager.networkPort
    {
        get { return networkPort; }
        set { networkPort = value; }
    }

    #endregion
    #region NetworkManager Overrides

    /// <summary>
    /// Players of the leaving connection are destroyed before its proxy relay client is removed.
    /// </summary>
    public override void OnServerDisconnect(NetworkConnection conn)
    {
        NetworkServer.DestroyPlayersForConnection(conn);

        if (DebugOptions.ms_DebugNetEnabled == true)
        {
            Debug.LogWarning("OnServerDisconnect " + conn.connectionId);
        }

        RemoveProxyRelayClientForConnection(conn);
    }

    /// <summary>
    /// One proxy relay client per direct external connection while a relay match is hosted.
    /// </summary>
    private readonly List<ProxyRelayNetworkClient> m_ProxyRelayConnections = new List<ProxyRelayNetworkClient>();

    /// <summary>
    /// Also sweeps proxies whose external connection has gone null. The matches are copied to a
    /// list first because the loop removes them from m_ProxyRelayConnections.
    /// </summary>
    private void RemoveProxyRelayClientForConnection(NetworkConnection _conn)
    {
        List<ProxyRelayNetworkClient> purgatory = m_ProxyRelayConnections
            .Where(_rc => _rc.ExternalConnection == null || _rc.ExternalConnection == _conn)
            .ToList();
        foreach (ProxyRelayNetworkClient relayClient in purgatory)
        {
            if (relayClient.ExternalConnection == null)
                Debug.LogFormat("Removing proxy relay client for null connection");
            else
                Debug.LogFormat("Removing proxy relay client for external connection id {0}",
                    relayClient.ExternalConnection.connectionId);

            relayClient.Shutdown();

            // The proxy joined the hosted match as its own node, so that node is dropped from the
            // match as well.
            if (UnityMatchMakerService.Instance && UnityMatchMakerService.Instance.CreatedMatchId != NetworkID.Invalid)
            {
                DoDisconnectFromMatch(UnityMatchMakerService.Instance.CreatedMatchId, relayClient.NodeId);
            }

            m_ProxyRelayConnections.Remove(relayClient);
        }
    }
    
    /// <summary>
    /// Starts the matchmaker's drop request for one node and returns its coroutine; the outcome is
    /// only logged. Returns null when there is no matchmaker instance.
    /// </summary>
    private Coroutine DoDisconnectFromMatch(NetworkID _networkId, NodeID _nodeId)
    {
        UnityMatchMakerService unityMatchMaker = UnityMatchMakerService.Instance;
        if (unityMatchMaker)
        {
            Debug.LogFormat("Disconnecting from match maker");
            return unityMatchMaker.UnityNetworkMatch.DropConnection(_networkId, _nodeId,
                (BasicResponse _disconnectResponse) =>
                {
                    if (_disconnectResponse.success)
                        Debug.LogFormat("NodeID: {0} successfully disconnected from match {1}: ", _nodeId, _networkId);
                    else
                        Debug.LogWarningFormat("NodeID: {0} failed to disconnect from match {1}: ", _nodeId, _networkId);
                });
        }
        return null;
    }

    public override void OnServerError(NetworkConnection conn, int errorCode)
    {
        Debug.LogErrorFormat("OnServerError conn={0} errorCode={1}", conn, errorCode);
        base.OnServerError(conn, errorCode);
    }

    /// <summary>
    /// Connection id 0 is treated as the host's own local connection.
    /// </summary>
    private bool IsLocalConnection(NetworkConnection _conn)
    {
        return _conn != null && _conn.connectionId == 0;
    }

    private bool IsHostingRelayServerMatch()
    {
        // Hosting a relay match means the matchmaker holds a created match.
        return UnityMatchMakerService.Instance && UnityMatchMakerService.Instance.CreatedMatch != null;
    }

    /// <summary>
    /// A connection counts as coming from the relay server when its address equals the address of
    /// the hosted match.
    /// </summary>
    private bool IsRelayServerConnection(NetworkConnection _conn)
    {
        if (IsHostingRelayServerMatch() && _conn != null &&
            NetworkUtils.SameAddress(_conn.address, UnityMatchMakerService.Instance.CreatedMatch.address))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The base handles the connect first, then the limit check may close it again.
    /// </summary>
    public override void OnServerConnect(NetworkConnection _conn)
    {
        if (DebugOptions.ms_DebugNetEnabled == true)
        {
            Debug.LogWarning("OnServerConnect " + _conn.connectionId);
        }

        base.OnServerConnect(_conn);

        if (!CanAcceptConnection(_conn))
        {
            Debug.LogWarningFormat("Rejecting connection from {0}", _conn.address);
            Disconnect(_conn);
            return;
        }

        // If we are hosting a relay server match, the connection might be a direct client
        // we need to create a proxy relay connection to the relay server to communicate with it
        // Connection to myself doesn't need a proxy
        // Connection from the relay server doesn't need a proxy
        if (IsHostingRelayServerMatch() && !IsLocalConnection(_conn) && !IsRelayServerConnection(_conn))
        {
            Debug.LogFormat("Received direct connection from {0}", _conn.address);
            AddProxyRelayClientForConnection(_conn);
        }
    }

    /// <summary>
    /// Null entries, the new connection and the local connection are left out. When relaying, only
    /// relay-server connections plus proxies whose client is not yet connected count: with
    /// MaxConnections 3, two relay connections and one pending proxy give 3, which is not below 3,
    /// so the connection is rejected. Otherwise two external connections give 2 &lt; 3 and it is
    /// accepted.
    /// </summary>
    private bool CanAcceptConnection(NetworkConnection _newConnection)
    {
        if (MaxConnections == 0)
        {
            return false;
        }
        IEnumerable<NetworkConnection> externalConnections = NetworkServer.connections.Where(_c => _c != null && _c != _newConnection && !IsLocalConnection(_c));
        if (IsHostingRelayServerMatch())
        {
            int relayCount = externalConnections.Where(IsRelayServerConnection).Count();
            int pendingProxyCount = m_ProxyRelayConnections.Count(_relayClient => _relayClient.ExternalConnection != null && !_relayClient.ExternalConnection.isConnected);
            Debug.LogFormat("Relay connection count = {0} pending proxy connection count = {1}", relayCount, pendingProxyCount);
            return relayCount + pendingProxyCount < MaxConnections;
        }
        return (externalConnections.Count() < MaxConnections);
    }

    /// <summary>
    /// The proxy is configured with the server's topology and added to the list before joining, so
    /// the limit check and the disconnect sweep see it right away. The node id from the join
    /// response is stored so the node can later be dropped from the match.
    /// </summary>
    private void AddProxyRelayClientForConnection(NetworkConnection _conn)
    {
        ProxyRelayNetworkClient proxyRelayClient = new ProxyRelayNetworkClient(_conn);
        proxyRelayClient.Configure(topo);
        m_ProxyRelayConnections.Add(proxyRelayClient);

        // Join the match we just created
        UnityMatchMakerService.Instance.UnityNetworkMatch.JoinMatch(UnityMatchMakerService.Instance.CreatedMatchId, string.Empty,
            delegate (JoinMatchResponse _response)
            {
                Debug.LogFormat("JoinMatch response {0}", _response);
                if (_response.success)
                {
                    Debug.Log("Succesfully connected proxy client to match");
                    if (proxyRelayClient != null)
                    {
                        proxyRelayClient.NodeId = _response.nodeId;
                        proxyRelayClient.Connect(new MatchInfo(_response));
                    }
                    else
                        Debug.LogWarning("Proxy RelayClient destroyed before match joined.");
                }
                else
                {
                    Debug.LogError("Failed to join match as proxy for client");
                }
            });
    }

    /// <summary>
    /// External connections close through DisconnectExternal and all other connections through
    /// Disconnect; a null argument is only logged.
    /// </summary>
    public static void Disconnect(NetworkConnection _networkConnection)
    {
        if (_networkConnection != null)
        {
            Debug.LogFormat("Disconnecting external connection {0} type {1}", _networkConnection, _networkConnection.GetType());
            ExternalNetworkConnection externalConnection = _networkConnection as ExternalNetworkConnection;
            if (externalConnection != null)
            {
                externalConnection.DisconnectExternal();
            }
            else
            {
                _networkConnection.Disconnect();
            }
        }
        else
        {
            Debug.LogWarning("Attempt to disconnect null connection");
        }
    }

    /// <summary>
    /// For a remote player, AI is paused until four seconds past the current level time while
    /// entities from the seven groups are gathered and sent.
    /// </summary>
    private void SendLiveUpdate(SrGamePlayer _player)
    {
        if (_player.isLocalPlayer)
        {
            Debug.LogErrorFormat(" no live update because _player.isLocalPlayer is {0}", _player.isLocalPlayer);
        }
        else
        {
            AIEntity.ms_PauseForNewConnection = Time.timeSinceLevelLoad + 4;
            LinkedList<UID> aiEntities = new LinkedList<UID>();

            AppendGroup(aiEntities, GroupID.Resistance);
            AppendGroup(aiEntities, GroupID.Russian);
            AppendGroup(aiEntities, GroupID.Eternals);
            AppendGroup(aiEntities, GroupID.Police);
            AppendGroup(aiEntities, GroupID.Civs);
            AppendGroup(aiEntities, GroupID.Corporate);
            AppendGroup(aiEntities, GroupID.Vehicle);

            SendLiveUpdate(aiEntities, _player);
        }
    }
    
    /// <summary>
    /// Only entries that carry both a NetworkIdentity and an AIEntity are added, so other group
    /// members are left out.
    /// </summary>
    private static void AppendGroup(LinkedList<UID> aiEntities, GroupID groupId)
    {
        LinkedList<UID> group = AIWorld.Get().GetGroup(groupId);
        // AIEntity ?? adding all manner of things we dont want.
        if (group != null)
        {
            foreach (UID uid in group)
            {
                if (uid != null && uid.GetComponent<NetworkIdentity>() != null && uid.GetComponent<AIEntity>() != null)
                {
                    if (DebugOptions.ms_DebugNetEnabled)
                    {
                         Debug.Log("add DelayedLiveUpdate  " + uid.name);
                    }
                    aiEntities.AddLast(uid);
                }
            }
        }
    }

    /// <summary>
    /// Sets the next teleport dump two seconds ahead. Cars run their own LiveUpdateCar coroutine,
    /// which takes no player, while other AI entities send their update to this player only.
    /// </summary>
    private void SendLiveUpdate(LinkedList<UID> _aiEntities, SrGamePlayer _player)
    {
        AIEntity.ms_NextTeleportDump = Time.timeSinceLevelLoad + 2;

        foreach (UID uid in _aiEntities)
        {
            if (uid != null)
            {
                CarAI carAI = uid.GetComponent<CarAI>();
                if (carAI != null)
                {
                    carAI.StartCoroutine(carAI.LiveUpdateCar());
                }
                else
                {
                    AIEntity ai = uid.GetComponent<AIEntity>();
                    if (ai != null)
                    {
                        ai.SendLiveUpdateToPlayer(_player);
                    }
                }
            }
        }
    }
    #endregion

    #region Start/Stop Server/Host
    /// <summary>
    /// The host is stopped before the client so remote players are kicked while the server is still
    /// running.
    /// </summary>
    public IEnumerator DoShutDown()
    {
        yield return DoStopHost();
        yield return DoStopClient();
    }

    /// <summary>
    /// Stop network host or server, call if disconnecting player.
    /// Does nothing if there is no running server.
    /// </summary>
    /// <returns></returns>
    public Coroutine DoStopHost()
    {
        return StartCoroutine(StopHostRoutine());
    }

    /// <summary>
    /// Broadcasting stops first so the game is no longer listed, then remote players are kicked and
    /// the routine polls once per frame until the player manager holds none.
    /// </summary>
    private IEnumerator StopHostRoutine()
    {
        StopBroadcasting();
        
        if (IsMultiplayerServer())
        {
            PlayerManager.KickAll();
            Debug.Log("Waiting for all remote players to be destroyed");
            while (PlayerManager.RemotePlayers.Count > 0)
            {
                yield return null;
            }
        }
        if (UsingRelayServer())
        {
            // The relay match is removed before the host stops.
            yield return m_UnityMatchMakerService.DoRemoveMatch();
        }

		if(NetworkServer.active)
		{
			Debug.Log("Stopping host");		
			// The frame waits around the stop and the reset let the network layer finish each step
			// before the next runs.
			StopHost();
			yield return Utils.WaitForEndOfFrame;

			// Don't understand the race condition here, don't understand why we repeat reset/new player messages,
			// but when you stop and restart host in the same game instance, there are major probs without this.
            Debug.Log("Resetting NetworkServer");
			NetworkServer.Reset();
			yield return Utils.WaitForEndOfFrame;

            // Listeners are told about the change only after the reset.
            NotifyMultiplayerActive();
		}
    }

    /// <summary>
    /// Instantiates the template and spawns it on the network; the out field is set even when Spawn
    /// only logs an error.
    /// </summary>
    protected void InitializeNetworkedManager(GameObject networkedManagerTemplate, out GameObject theGameObject)
    {
        theGameObject = Instantiate(networkedManagerTemplate);
        Spawn(theGameObject);
    }

    /// <summary>
    /// Generic form of the method above that keeps the component type for the out field.
    /// </summary>
    protected void InitializeNetworkedManager<T>(T networkedManagerTemplate, out T theObj) where T : MonoBehaviour
    {
        theObj = Instantiate(networkedManagerTemplate);
        Spawn(theObj.gameObject);
    }

    private void OnHostStarted()
    {
        Debug.Log("OnHostStarted");
        
		// Spawned in this order; the templates were registered as client prefabs in Initialize,
		// which Spawn checks.
		InitializeNetworkedManager(m_NetworkItemManagerTemplate.gameObject, out m_NetworkItemManager);
        InitializeNetworkedManager(m_NetworkProgressionManagerTemplate.gameObject, out m_NetworkProgressionManager);
        InitializeNetworkedManager(m_NetworkGameManagerTemplate.gameObject, out m_NetworkGameManager);
        InitializeNetworkedManager(m_NetworkDoorManagerTemplate.gameObject, out m_NetworkDoorManager);
        InitializeNetworkedManager(m_NetworkMessageManagerTemplate.gameObject, out m_NetworkMessageManager);
        InitializeNetworkedManager(m_NetworkNetworkEventPopupManagerTemplate.gameObject, out m_NetworkEventPopupManager);
        InitializeNetworkedManager(m_SkillManagerTemplate, out m_SkillManager);
        InitializeNetworkedManager(m_CloneManagerTemplate, out m_CloneManager);
        InitializeNetworkedManager(m_NetworkHealthManagerTemplate, out m_NetworkHealthManager);

        // Money and quest managers switch to host mode after the networked managers exist, and
        // only then are HostStarted listeners told.
        Manager.GetMoneyManager().StartHost();
        Manager.GetQuestManager().StartHost();
        HostStarted.SafeInvoke(true);
    }

    public override void OnDoneConnectingToFacilitator(ulong guid)
    {
        base.OnDoneConnectingToFacilitator(guid);
        Debug.LogFormat("Connected to facilitator {0}", guid);
    }

    /// <summary>
    /// The user's port is used only when it parses as a nonzero number; "0" or an unreadable value
    /// leaves the current networkPort unchanged.
    /// </summary>
    private void ConfigurePort()
    {
        int userPort;
        if (int.TryParse(DebugOptions.GetUser().m_MPPort, out userPort) && userPort != 0)
        {
            networkPort = userPort;
        }
    }

    /// <summary>
    /// Start network host or server,
    /// </summary>
    /// <returns></returns>
    public Coroutine DoStartHost()
    {
        // Returns the coroutine so callers can yield until the host is up or has failed.
        Debug.Log("DoStartHost");
        return StartCoroutine(StartHostRoutine());
    }

    private IEnumerator StartHostRoutine()
    {
        // Only logs networked objects found in the scene; it does not stop the host from starting.
        SceneCheck();
        // Only a multiplayer host takes outside players; any other host allows one connection,
        // which keeps IsMultiplayerServer false.
        MaxConnections = EnableHost ? (int)m_MaxMultiplayerConnections : 1;
        // The port is chosen before StartHost so the server listens on it.
        ConfigurePort();
        if (EnableHost)
        {
            // The addresses are advertised with the game so that clients can connect directly.
            yield return StartCoroutine(WaitForExternalAddressRoutine());
            hostExternalIP = externalIP;
            hostInternalIP = NetworkUtils.GetLocalIpAddress();
        }
        // The connection settings are also used by the proxy relay clients made later.
        initConfig();

        Debug.LogFormat("Starting host on port {0}", networkPort);
        // A null client from StartHost means the host did not start, and the routine ends without
        // spawning managers.
        if (StartHost() == null)
        {
            Debug.LogError("Failed to start host");
            yield break;
        }
        // The host's own local client has to be connected before the networked managers are
        // spawned. The wait also ends if the server goes down meanwhile.
        yield return this.WaitUntilTrue(() => ClientConnected || !NetworkServer.active);
        if (!NetworkServer.active)
        {
            Debug.LogError("Host stopped while starting");
            yield break;
        }
        // Runs only when the server is still active with its local client connected.
        OnHostStarted();

        if (EnableHost && DebugOptions.GetUser().m_MPEnableMatchmaker)
        {
            // The relay match is listed once it is created; PublishGameRoutine waits for it.
            ValueWrapper<MatchInfo> createMatchResult = new ValueWrapper<MatchInfo>(null);
            yield return m_UnityMatchMakerService.DoCreateMatch(this, createMatchResult);
            if (createMatchResult.Value == null)
            {
                Debug.LogError("Failed to create relay match, the game can only be joined directly");
            }
        }
    }

    /// <summary>
    /// Polls the base flag once per frame until the external address lookup ends. An empty result
    /// only gives a warning, since the game can still be joined by other routes.
    /// </summary>
    private IEnumerator WaitForExternalAddressRoutine()
    {
        if (!isDoneFetchingExternalIP)
        {
            Debug.Log("Waiting for external IP");
            while (!isDoneFetchingExternalIP)
            {
                yield return null;
            }
        }
        if (externalIP == string.Empty && LogFilter.logWarn)
        {
            Debug.LogWarning("NATTraveral: Unable to determine public IP. Direct connect will fail.");
        }
    }

    private void SceneCheck()
    {
        // FindObjectsOfTypeAll also returns assets and hidden objects; those with NotEditable or
        // HideAndDontSave flags are skipped, and any other object with a scene id is reported.
        NetworkIdentity[] networkids = Resources.FindObjectsOfTypeAll<NetworkIdentity>();
        foreach (NetworkIdentity objectId in networkids)
        {
            if (objectId.gameObject.hideFlags != HideFlags.NotEditable && objectId.gameObject.hideFlags != HideFlags.HideAndDontSave)
            {
                if (!objectId.sceneId.IsEmpty())
                {
                    Debug.LogErrorFormat("Scene contains illegal networked object {0}.", objectId.gameObject.name);
                }
            }
        }
    }

    #endregion
    #region Start/Stop Client
    /// <summary>
    /// Clears the relay node first. A connect while a client is active is refused: the result is
    /// set to false and null is returned, so there is nothing to yield on.
    /// </summary>
    public Coroutine DoClientConnect(ValueWrapper<bool> connectionResult, Func<bool> abortFunc)
    {
        ClientRelayNode = NodeID.Invalid;
        if (!NetworkClient.active)
        {
            return StartCoroutine(ClientConnectRoutine(connectionResult, abortFunc));
        }
        Debug.LogError("Cannot connect to new game until disconneted from current game");
        connectionResult.Value = false;
        return null;
    }

    /// <summary>
    /// Empty while no match is set; otherwise the localised connecting line with the server name,
    /// followed by the route code once a route is chosen.
    /// </summary>
    public string GetConnectionProgressMsg()
    {
        string logMsg = string.Empty;
        if (GetMatch() != null)
        {
            Utils.AddLine(ref logMsg, string.Format(TextManager.GetLoc("CONNECTING_TO"), GetMatch().GetServerName()));
            if (ClientConnectionType != ClientConnectionType.None)
            {
                logMsg += GetConnectionTypeTxt(ClientConnectionType);
            }
        }
        return logMsg;
    }

    public string GetCurrentConnectionTypeTxt()
    {
        return GetConnectionTypeTxt(ClientConnectionType);
    }

    private IEnumerator ClientConnectRoutine(ValueWrapper<bool> connectionResult, Func<bool> abortFunc)
    {
        // The user options choose which routes StartClientRoutine may try; relay use depends on
        // the base connectRelay flag.
        connectDirectly = !DebugOptions.Get().m_MPNoDirectConnect;
        connectPunchthrough = !DebugOptions.Get().m_MPNoPunchThroughConnect;
        // A client keeps a single connection, which also keeps IsMultiplayerServer false.
        MaxConnections = 1;
        if (m_GameDiscoveryServices.Values.Any(s => s.IsListening()))
        {
            Debug.LogWarning("Game discovery services running while performing client connection");
        }

        // Allow any lingering connections, network discovery messages etc to flush before tring to connect.
        // Seems to generate odd errors after host quit, rejoin without delay.
        yield return this.WaitForSeconds(2);
        ValueWrapper<bool> startClientResult = new ValueWrapper<bool>(false);

        m_ConnectError = false;
        // StartClientRoutine only starts a client; the loop below then waits for it to connect.
        yield return StartCoroutine(StartClientRoutine(startClientResult));

        if (startClientResult.Value == true)
        {
            Debug.Log("Succesfully started client, wait for connection to be established");
            bool aborted = false;
            while (true)
            {
                // Each frame a completed connection is tested first, so a connection that arrives
                // in the same frame as an abort is still used.
                if (ClientConnected)
                {
                    Debug.Log("Connection established");
                    Debug.Log("Waiting for local player object");
                    // The connection counts as successful only after the local player arrives and
                    // passes the version check; otherwise the client is stopped.
                    yield return StartCoroutine(WaitForLocalPlayerRoutine(connectionResult));
                    if (!connectionResult.Value)
                    {
                        yield return DoStopClient();
                    }
                    else
                    {
                        // Log player reached game screen
						string logMsg = String.Format("Client connected to: {0} Connection type: {1} Platform: {2}", FormatMatch(m_GameMatch), ClientConnectionType, Application.platform);
						VelleZo.LogSQL(logMsg);
                    }
                    break;
                }
                // The abort is read at the end of the previous frame, so it takes effect one frame
                // later.
                if (aborted)
                {
                    Debug.LogWarning("User abortted connection attempt.");
                    yield return DoStopClient();
                    break;
                }
                if (!NetworkClient.active)
                {
                    Debug.LogWarning("Client has been shutdown while waiting for connection.");
                    connectionResult.Value = false;
                    break;
                }

                if (m_ConnectError)
                {
                    Debug.LogError("Client error during connection");
                    connectionResult.Value = false;
                    yield return DoStopClient();
                    break;
                }

                // A null abortFunc means the attempt can only end by connecting, shutting down or
                // failing.
                aborted = abortFunc != null && abortFunc();
                yield return null;
            }
        }
        else
        {
            connectionResult.Value = false;
        }
    }

    public static string FormatMatch(IGameMatch _match)
    {
        string matchInfo = "NAME=" + _match.GetServerName();
        if (!string.IsNullOrEmpty(_match.GetExternalIp()))
        {
            matchInfo += " EIP=" + _match.GetExternalIp();
        }
        if (!string.IsNullOrEmpty(_match.GetInternalIp()))
        {
            matchInfo += " IIP=" + _match.GetInternalIp();
        }
        if ((ulong)_match.GetNatGuid() != 0)
        {
            matchInfo += " NATGUID=" + _match.GetNatGuid();
        }
        if (_match.GetNetworkID() != NetworkID.Invalid)
        {
            matchInfo += " NETID=" + _match.GetNetworkID();
        }
        if (!string.IsNullOrEmpty(_match.GetServerAddress()))
        {
            matchInfo += " ADDR=" + _match.GetServerAddress();
        }
        return matchInfo;
    }

    /// <summary>
    /// Stop network host or server, call if disconnecting player.
    /// </summary>
    /// <returns></returns>
    private Coroutine DoStopClient()
    {
        return StartCoroutine(StopClientRoutine());
    }

    /// <summary>
    /// Wait for the network to shutdown, don't kick off new connection routine too soon after stopping the last one
    /// </summary>
    /// <returns></returns>
    public Coroutine DoWaitForNetworkDeactivation()
    {
        // Returns a coroutine that ends at once when the network is already inactive.
        return StartCoroutine(WaitForInactiveNetworkRoutine());
    }

    private IEnumerator WaitForInactiveNetworkRoutine()
    {
        if (IsNetworkActive)
        {
            Debug.Log("Waiting for network to become inactive");
            yield return this.WaitUntilFalse(() => IsNetworkActive);
        }
    }

    /// <summary>
    /// Leaves the relay match before stopping the client, then waits until the client is no longer
    /// active so a new connection does not overlap.
    /// </summary>
    private IEnumerator StopClientRoutine()
    {
        if (NetworkClient.active)
        {
            yield return DoDisconnectFromMatch();
            Debug.Log("Shutting down client");
            StopClient();

            yield return this.WaitUntilFalse(() => NetworkClient.active);
        }
    }

    /// <summary>
    /// Destruction and application quit both shut networking down at once, since coroutines cannot
    /// run from them.
    /// </summary>
    private void OnDestroy()
    {
        ShutDownImmediate();
    }

    /// <summary>
    /// Nothing here waits: the relay drop is started without yielding, then either the host or the
    /// client is stopped, the created match is removed at once and broadcasting stops.
    /// </summary>
    private void ShutDownImmediate()
    {
        DoDisconnectFromMatch();
        if (NetworkServer.active)
        {
            StopHost();
        }
        else
        {
            StopClient();
        }

        if (m_UnityMatchMakerService)
        {
            m_UnityMatchMakerService.RemoveMatchImmediate();
        }
        StopBroadcasting();
    }

    /// <summary>
    /// Disconnect from relay
    /// </summary>
    private Coroutine DoDisconnectFromMatch()
    {
        // The node is cleared before the drop request, so a second call finds NodeID.Invalid and
        // sends nothing.
        NodeID node = ClientRelayNode;
        ClientRelayNode = NodeID.Invalid;

        // A drop is needed only when the match is a relay match and this client joined it as a
        // node.
        if (m_GameMatch != null && m_GameMatch.GetNetworkID() != NetworkID.Invalid && node != NodeID.Invalid)
        {
            return DoDisconnectFromMatch(m_GameMatch.GetNetworkID(), node);
        }
        return null;
    }

    #endregion

    private IEnumerator JoinSteamLobbyRoutine(CSteamID steamLobbyId)
    {
        // Skipped without Steam or for the nil lobby id.
        if (SteamMatchMakerService && steamLobbyId != CSteamID.Nil)
        {
            Debug.LogFormat("Joining steam lobby {0}", steamLobbyId);
            yield return SteamMatchMakerService.DoJoinLobby(steamLobbyId);
        }
    }

    /// <summary>
    /// Routes are tried in order direct, punch-through, relay and plain address, and the first to
    /// succeed ends the routine. A route whose details are missing leaves the result false, so the
    /// next route is tried.
    /// </summary>
    private IEnumerator StartClientRoutine(ValueWrapper<bool> _startClientResult)
    {
        if (m_GameMatch == null)
        {
            Debug.LogError("No game match to connect to");
            _startClientResult.Value = false;
            yield break;
        }

        if (connectDirectly)
        {
            yield return StartCoroutine(DirectConnectRoutine(_startClientResult));
            if (_startClientResult.Value)
            {
                yield break;
            }
        }

        if (connectPunchthrough)
        {
            yield return StartCoroutine(PunchThroughConnectRoutine(_startClientResult));
            if (_startClientResult.Value)
            {
                yield break;
            }
        }

        if (connectRelay)
        {
            yield return StartCoroutine(ConnectToRelayServerRoutine(_startClientResult));
            if (_startClientResult.Value)
            {
                yield break;
            }
        }

        // The plain address route counts as started once StartClient is called; whether it
        // connects is judged later by ClientConnectRoutine.
        if (!string.IsNullOrEmpty(m_GameMatch.GetServerAddress()))
        {
            ConnectToAddress(m_GameMatch.GetServerAddress());
            _startClientResult.Value = true;
            yield break;
        }

        _startClientResult.Value = false;
    }

    /// <summary>
    /// Needs both addresses. They are copied into the host fields before initConfig so the direct
    /// connect uses them.
    /// </summary>
    private IEnumerator DirectConnectRoutine(ValueWrapper<bool> _startClientResult)
    {
        if (!string.IsNullOrEmpty(m_GameMatch.GetInternalIp()) && !string.IsNullOrEmpty(m_GameMatch.GetExternalIp()))
        {
            Debug.LogFormat("Attempting direct connection via NAT to {0}:{1}", m_GameMatch.GetInternalIp(), m_GameMatch.GetExternalIp());
            hostExternalIP = m_GameMatch.GetExternalIp();
            hostInternalIP = m_GameMatch.GetInternalIp();
            initConfig();
            Utils.Timeout timeout = new Utils.Timeout(DirectConnectTimeout);
			m_ClientConnectionType = ClientConnectionType.Direct;
            directConnect(m_GameMatch.GetExternalIp(), m_GameMatch.GetInternalIp());
            // The base client is pointed at the direct client so ClientConnected and the base
            // manager track it.
            client = directClient;
            yield return this.WaitUntilTrue(() => directClient.isConnected || timeout.TimedOut);
            if (directClient != null && directClient.isConnected)
            {
                Debug.LogFormat("Direct connection successful after {0} seconds", timeout.Elapsed);
                _startClientResult.Value = true;
            }
            else
            {
                Debug.LogWarningFormat("Timed out after {0} seconds attempting direct connection", timeout.Elapsed);
                // On timeout the client is stopped so the next route starts from no active client.
                StopClient();
                _startClientResult.Value = false;
            }
        }
        else
        {
            Debug.LogFormat("No direct connection details provided");
        }
    }

    private IEnumerator PunchThroughConnectRoutine(ValueWrapper<bool> _startClientResult)
    {
        _startClientResult.Value = false;
        // Needs both a NAT guid and an external address; without either the result stays false and
        // the next route is tried.
        if (m_GameMatch.GetNatGuid() == 0 || string.IsNullOrEmpty(m_GameMatch.GetExternalIp()))
        {
            Debug.LogFormat("No punch-through connection details provided");
            yield break;
        }
        Debug.LogFormat("Attempting punch-through connection to {0}", m_GameMatch.GetNatGuid());
        m_ClientConnectionType = ClientConnectionType.PunchThrough;
        hostExternalIP = m_GameMatch.GetExternalIp();
        Utils.Timeout timeout = new Utils.Timeout(PunchThroughTimeout);
        // Cleared before each attempt so an earlier outcome is not read as this one's.
        m_HolePunched = null;
        // The add-on punches the hole with the facilitator's help and answers in OnHolePunchedClient.
        punchThroughToHost((ulong)m_GameMatch.GetNatGuid());
        yield return this.WaitUntilTrue(() => m_HolePunched != null || timeout.TimedOut);
        // A timeout leaves the flag null, which counts as failure.
        _startClientResult.Value = m_HolePunched == true;
        if (!_startClientResult.Value)
        {
            Debug.LogWarningFormat("Punch-through to {0} failed after {1} seconds", m_GameMatch.GetNatGuid(), timeout.Elapsed);
            m_ClientConnectionType = ClientConnectionType.None;
        }
    }

    /// <summary>
    /// Runs when the NAT add-on reports the result of punchThroughToHost.
    /// </summary>
    public override void OnHolePunchedClient(int natListenPort, int natConnectPort, bool success)
    {
        Debug.LogFormat("OnHolePunchedClient natListenPort={0} natConnectPort={1} success={2}", natListenPort, natConnectPort, success);
        base.OnHolePunchedClient(natListenPort, natConnectPort, success);
        if (success)
        {
            // The host is reached at its public address, through the port the hole was punched to.
            networkAddress = hostExternalIP;
            networkPort = natConnectPort;
            StartClient();
        }
        // Set after StartClient so the waiting routine resumes with the client already started.
        m_HolePunched = success;
    }

    /// <summary>
    /// Parses the match address with DefaultPort as the fallback port and starts the singleton
    /// client on it as a LAN connection.
    /// </summary>
    private void ConnectToAddress(string serverAddress)
    {
        string networkAddress;
        int networkPort;
        NetworkUtils.ParseNetworkAddress(serverAddress, out networkAddress, out networkPort, DefaultPort);
        UnityEngine.Networking.NetworkManager.singleton.networkPort = networkPort;
        UnityEngine.Networking.NetworkManager.singleton.networkAddress = networkAddress;
		m_ClientConnectionType = ClientConnectionType.Lan;
        Debug.LogFormat("StartClient connect to {0}:{1}", UnityEngine.Networking.NetworkManager.singleton.networkAddress, UnityEngine.Networking.NetworkManager.singleton.networkPort);
        UnityEngine.Networking.NetworkManager.singleton.StartClient();
    }

    /// <summary>
    /// The response callback starts the client with the match info, keeps the node id so the client
    /// can later be dropped from the match, and sets the access token for the network.
    /// </summary>
    private IEnumerator ConnectToRelayServerRoutine(ValueWrapper<bool> _joinMatchResult)
    {
        if (m_GameMatch.GetNetworkID() != NetworkID.Invalid)
        {
			m_ClientConnectionType = ClientConnectionType.Relay;
            Debug.LogFormat("Joining relay server networkId = {0}", m_GameMatch.GetNetworkID());
            yield return UnityMatchMakerService.Instance.UnityNetworkMatch.JoinMatch(m_GameMatch.GetNetworkID(), string.Empty,
                delegate (JoinMatchResponse _response)
                {
                    Debug.LogFormat("JoinMatch response {0}", _response);
                    if (_response.success)
                    {
                        Debug.Log("Succesfully connected to match");
                        UnityEngine.Networking.NetworkManager.singleton.StartClient(new MatchInfo(_response));
                        ClientRelayNode = _response.nodeId;
                        Utility.SetAccessTokenForNetwork(_response.networkId, new NetworkAccessToken(_response.accessTokenString));
                        _joinMatchResult.Value = true;
                    }
                    else
                    {
                        Debug.LogError("Failed to join match");
                        _joinMatchResult.Value = false;
                    }
                });
        }
        else
        {
            Debug.Log("No relay server network id found");
        }
    }

    /// <summary>
    /// Parsing is delegated to UnityGameMatch, and the only return in this method reports success.
    /// </summary>
    public override bool ParseConnectionInfoFromMatchName(string _matchName, out string _externalIp, out string _internalIp,
        out ulong _guid)
    {
        if (LogFilter.logDebug == true)
        {
            Debug.Log("NATTraveral: Match name to parse=" + _matchName);
        }

        UnityGameMatch unityMatch = new UnityGameMatch(_matchName);
        _externalIp = unityMatch.GetExternalIp();
        _internalIp = unityMatch.GetInternalIp();
        _guid = (ulong)unityMatch.GetNatGuid();
        return true;
    }

    /// <summary>
    /// First waits for the local player object, giving up on timeout or when the client shuts down.
    /// It then waits with no time limit until the player's version is verified or denied; the
    /// result is true only when it is verified.
    /// </summary>
    private IEnumerator WaitForLocalPlayerRoutine(ValueWrapper<bool> _connectionResult)
    {
        Utils.Timeout timeout = new Utils.Timeout(ConnectTimeout);
        Debug.LogFormat("Waiting for local player to arrive timeout = {0}", timeout.Value);
        while (true)
        {
            if (!NetworkClient.active)
            {
                Debug.LogWarning("Network client shutdown while waiting for player object.");
                break;
            }
            if (timeout.TimedOut)
            {
                Debug.LogErrorFormat("Timed out waiting for local player to arrive after {0} seconds", timeout.Elapsed);
                break;
            }
            if (m_PlayerManager.GetLocalPlayer())
            {
                Debug.LogFormat("Local player object arrived after {0} seconds", timeout.Elapsed);
                break;
            }
            yield return null;
        }

        SrGamePlayer localPlayer = m_PlayerManager.GetLocalPlayer();
        if (localPlayer)
        {
            Debug.Log("Waiting for version verification");
            while (localPlayer != null && !localPlayer.IsVersionVerified() && !localPlayer.IsVersionDenied())
            {
                yield return null;
            }

            if (localPlayer)
            {
                if (localPlayer.IsVersionVerified())
                {
                    Debug.Log("Client version verified");
                    _connectionResult.Value = true;
                    yield break;
                }
                Debug.LogError("Client not compatible with server");
            }
        }
        _connectionResult.Value = false;
    }

    public static string GetHostPassword()
    {
        return DebugOptions.GetUser().m_MPHostPassword;
    }

    /// <summary>
    /// Sets one bit per game option in the mask, so listings can show each option without further
    /// messages.
    /// </summary>
    public static int GetGameServerFlags()
    {
        int mask = 0;
        Utils.Set((int) BroadcastServerOptions.IronmanMode, Manager.IronmanMode, ref mask);
        Utils.Set((int) BroadcastServerOptions.UberDamage, Manager.UberDamage, ref mask);
		Utils.Set((int) BroadcastServerOptions.RealtimeWithPause, Manager.RealtimeWithPause, ref mask);
        Utils.Set((int)BroadcastServerOptions.RequiresPassword, PasswordProtected, ref mask);
        Utils.Set((int) BroadcastServerOptions.Modded, Manager.Modded, ref mask);
        return mask;
    }

    public static bool IsSet(BroadcastServerOptions option, int mask)
    {
        // Tests one option bit in a mask made by GetGameServerFlags.
        return Utils.IsSet((int) option, mask);
    }

    /// <summary>
    /// Uses the legacy Network API and only its first connection; 0 when there is none.
    /// </summary>
    internal static int GetPing()
    {
        if (Network.connections != null && Network.connections.Length > 0)
        {
            return Network.GetAveragePing(Network.connections[0]);
        }
        return 0;
    }

    /// <summary>
    /// Prefers the server address, then the external address when direct or punch-through connect
    /// is allowed. For a relay match the result is set at once as this machine's relay ping plus
    /// the match's relay ping (40 ms and 60 ms give 100), and null is returned.
    /// </summary>
    public Coroutine DoGetPing(IGameMatch gameMatch, int timeoutMs, ValueWrapper<int> pingResult)
    {
        if (!string.IsNullOrEmpty(gameMatch.GetServerAddress()))
        {
            return DoGetPing(gameMatch.GetServerAddress(), timeoutMs, pingResult);
        }
        if (!string.IsNullOrEmpty(gameMatch.GetExternalIp()) && !DebugOptions.Get().m_MPNoDirectConnect)
        {
            return DoGetPing(gameMatch.GetExternalIp(), timeoutMs, pingResult);
        }
        if (!string.IsNullOrEmpty(gameMatch.GetExternalIp()) && gameMatch.GetNatGuid() != 0 && !DebugOptions.Get().m_MPNoPunchThroughConnect)
        {
            return DoGetPing(gameMatch.GetExternalIp(), timeoutMs, pingResult);
        }
        if (gameMatch.GetNetworkID() != NetworkID.Invalid)
        {
            pingResult.Value = GetRelayPing() + gameMatch.GetRelayPing();
            return null;
        }
        Debug.LogError("Unable to determine ping time for game match, no network id or server address implemented");
        return null;
    }

    /// <summary>
    /// Runs until stopped through m_AutoKickRoutine in OnStopServer.
    /// </summary>
    private IEnumerator AutoKickRoutine()
    {
        while (true)
        {
            PlayerManager.AutoKick();
            yield return this.WaitForSeconds(KickRoutinePeriod);
        }
    }

    /// <summary>
    /// The port is parsed but only the address is pinged, since a ping takes no port.
    /// </summary>
    public Coroutine DoGetPing(string serverAddress, int timeoutMs, ValueWrapper<int> pingResult)
    {
        string networkAddress;
        int networkPort;
        NetworkUtils.ParseNetworkAddress(serverAddress, out networkAddress, out networkPort, 0);
        return StartCoroutine(GetPingRoutine(networkAddress, timeoutMs, pingResult));
    }

    public void StartRelayServerPing()
    {
        UnityMatchMakerService.Instance.StartRelayServerPing();
    }

    public void StopRelayServerPing()
    {
        UnityMatchMakerService.Instance.StopRelayServerPing();
    }

    /// <summary>
    /// The millisecond timeout becomes seconds, so 500 waits 0.5 s; -1 means no reply came in time.
    /// </summary>
    private IEnumerator GetPingRoutine(string ipAddress, int timeoutMs, ValueWrapper<int> pingResult)
    {
        Ping ping = new Ping(ipAddress);
        Utils.Timeout timeOut = new Utils.Timeout(timeoutMs / 1000f);
        while (!ping.isDone && !timeOut.TimedOut)
        {
            yield return null;
        }
        pingResult.Value = ping.isDone ? ping.time : -1;
    }
    #region IGameMatch
    /// <summary>
    /// These members describe the game this manager hosts as a match, so the same listing code can
    /// publish it.
    /// </summary>
    public string GetServerName()
    {
        return DebugOptions.GetUser().m_MPServerName;
    }

    public string GetServerId()
    {
        return "local";
    }

    /// <summary>
    /// Counts ready players only, so players still joining are not included.
    /// </summary>
    public uint GetCurrentPlayers()
    {
        return (uint) PlayerManager.ReadyPlayers.Count;
    }

    public uint GetMaxPlayers()
    {
        //-1 for host + 1 for unity wants at least 2 players in a room to enable matchmaking
		return m_MaxMultiplayerConnections + 1;
    }

    public int GetServerFlags()
    {
        return GetGameServerFlags();
    }

    /// <summary>
    /// A local address and port are given only when no relay match exists; relay-listed games give
    /// null.
    /// </summary>
    public string GetServerAddress()
    {
		if(GetNetworkID() == NetworkID.Invalid)
        {
            return NetworkUtils.ToNetworkString(NetworkUtils.GetLocalIpAddress(), UnityEngine.Networking.NetworkManager.singleton.networkPort);
		}
		return null;
    }

    public NetworkID GetNetworkID()
    {
       // The matchmaker's created match id, which is NetworkID.Invalid while none exists.
       return UnityMatchMakerService.Instance.CreatedMatchId;
    }
    #endregion IGameMatch

    public static List<AgentControlRequest> GetAgentControlRequests()
    {
        // Without a local player no agents are owned, so no requests are returned.
        AgentAI.AgentClass[] ownedAgents = Manager.LocalPlayer != null ? Manager.LocalPlayer.GetOwnedAgents() : new AgentAI.AgentClass[0];
        List<IGamePlayer> remotePlayers = Manager.GetNetworkManager().PlayerManager.RemotePlayers;
        List<AgentControlRequest> AgentControlRequests = new List<AgentControlRequest>();
        foreach (IGamePlayer remotePlayer in remotePlayers)
        {
            AgentAI.AgentClass[] requestedAgents = remotePlayer.GetRequestedAgents();
            // Each requested agent the local player owns gives one request: a remote player asking
            // for two agents, one of them owned locally, adds one request.
            IEnumerable<AgentAI.AgentClass> agentRequests = requestedAgents.Where(requestedAgent => ownedAgents.Contains(requestedAgent));
            foreach (AgentAI.AgentClass agentRequest in agentRequests)
            {
                AgentAI.AgentClass agent = agentRequest;
                IGamePlayer player = remotePlayer;
                AgentControlRequests.Add(new AgentControlRequest(agent, player));
            }
        }
        return AgentControlRequests;
    }

	/// <summary>
	/// Check if the game object has a valid network identity component with a prefab assetid that has been registered.
	/// </summary>
	/// <param name="_gameObject"></param>
	public static bool IsRegistered(GameObject _gameObject)
	{
		// False for objects without a NetworkIdentity.
		NetworkIdentity networkId = _gameObject.GetComponent<NetworkIdentity>();
		if (networkId != null){
			NetworkHash128 assetGuid = networkId.assetId;
			return ClientScene.prefabs.ContainsKey(assetGuid);
        }
		return false;
	}
	
    /// <summary>
    /// Spawn a previously registered game object on all derivative games.
    /// </summary>
    /// <param name="_gameObject"></param>
    public static void Spawn(GameObject _gameObject)
    {
        // Without an active server nothing is spawned and the attempt is logged. An object lacking
        // a NetworkIdentity is not spawned, while an unregistered one is logged and still spawned.
        if (NetworkServer.active)
        {
			NetworkIdentity networkId = _gameObject.GetComponent<NetworkIdentity>();
			if (!networkId){
				Debug.LogErrorFormat("Attempting to spawn gameObject {0} with no NetworkIdentity", _gameObject);
				return;
			}

			NetworkHash128 assetGuid = networkId.assetId;
			if (!ClientScene.prefabs.ContainsKey(assetGuid))
			{
				Debug.LogErrorFormat("Spawning network object which has not been registered in ClientScene: {0} assetId {1}", _gameObject.name, assetGuid);
			}

            NetworkServer.Spawn(_gameObject);
        }
        else
        {
            VelleZo.LogErrorSQL("Spawning object without an active server." + _gameObject);
        }
    }

	#region VersionCompatibility
	/// <summary>
	/// Two null versions match and a null on either side alone does not; otherwise the versions
	/// must be equal, so 1.2.3 and 1.2.4 do not match.
	/// </summary>
	public static bool Compatible(System.Version _server, System.Version _client)
	{
		if (_server == null && _client == null)
		{
			return true;
		}
		if (_server != null && _client == null)
		{
			return false;
		}
		if (_server == null)
		{
			return false;
		}
        return _server.Equals(_client);
	}

    public static bool Compatible(IGameMatch _serverMatch)
    {
        // Compares the match's advertised version with this build's protocol version.
        return Compatible(_serverMatch.GetServerVersion(), GetProtocolVersion());
    }

    public static System.Version GetProtocolVersion()
    {
        // A fake version set in the debug options replaces the real one, so compatibility checks
        // can be tested.
        return (DebugOptions.m_FakeVersion != Manager.VersionNone) ? DebugOptions.m_FakeVersion : Manager.Version;
    }
	#endregion
}
