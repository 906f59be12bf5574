/*
 * Finds and publishes multiplayer games through Steam lobbies. While a GameServerFound listener is
 * attached, a coroutine refreshes at most every 30 seconds. Each refresh collects the lobbies that
 * friends and the local user are in, then requests the public lobby list. OnLobbyFound rebuilds
 * each lobby's key/value data into a SteamGameMatch and passes the listener only those that match
 * the name filter and are friend lobbies. For hosting, DoCreateLobbyRoutine stores the match
 * details, OnLobbyCreated writes them into the new lobby, and UpdateLobbyDataRoutine keeps its
 * ping and player count current. Steam callbacks are registered in OnEnable and removed in
 * OnDisable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Standard_Assets.Scripts.Utility_Scripts;
using Steamworks;
using UnityEngine;

public class SteamMatchMakerService : MonoBehaviour, IGameDiscoveryService
{
    public static AppId_t AppId = new AppId_t(0u);
    /// <summary>
    /// Seconds of unscaled time between automatic lobby searches, compared against
    /// TimeSinceLastRefresh.
    /// </summary>
    private const float RefreshTime = 30f;
    /// <summary>
    /// These three limits are handed to Utils.Timeout by FindSteamMatchRoutine, JoinLobbyRoutine
    /// and CreateLobbyRoutine.
    /// </summary>
    private const double FindGameTimeout = 20d;
    private const double JoinLobbyTimeout = 10d;
    private const double CreateLobbyTimeout = 10d;

    private Callback<LobbyCreated_t> m_LobbyCreatedCallback;
    private Callback<GameLobbyJoinRequested_t> m_LobbyJoinedRequestCallback;
    private Callback<LobbyMatchList_t> m_RequestLobbyListCallback;
    private Callback<LobbyEnter_t> m_LobbyJoinedCallback;

    /// <summary>
    /// The lobby this client joined, set by OnLobbyJoined; Nil means none. m_CreatedLobby is
    /// separate: it is the lobby this client created and publishes data to.
    /// </summary>
    private CSteamID m_CurrentLobby = CSteamID.Nil;
    private CSteamID m_CreatedLobby = CSteamID.Nil;

    public Action<CSteamID> JoinLobbyRequest { get; set; }

    private Action<IGameMatch> m_GameServerFound;
    private IGameMatch m_CurrentMatchDetails;
    /// <summary>
    /// Lobby IDs occupied by friends or the local user, rebuilt just before each lobby-list
    /// request. Only lobbies in this list pass MatchOk.
    /// </summary>
    protected List<CSteamID> m_FriendLobbyList = new List<CSteamID>();
    private SteamAPICall_t m_CreateSteamLobbyCallback;
    private CoroutineBehaviour m_GetFriendGamesRoutine;
    /// <summary>
    /// Set before a lobby-list request and cleared by OnLobbyFound, so the refresh loop waits for
    /// the results before timing its next cycle.
    /// </summary>
    private bool m_SearchingForLobbies;
    private string m_ServerNameFilter;

    private float TimeSinceLastRefresh
    {
        get { return Time.unscaledTime - m_LastRefreshTime; }
    }

    /// <summary>
    /// float.MinValue makes TimeSinceLastRefresh huge, so the first loop pass, and the first pass
    /// after Refresh, searches at once.
    /// </summary>
    private float m_LastRefreshTime = float.MinValue;

    public static SteamMatchMakerService Instance { get; set; }

    private void Awake()
    {
        // The friend-game loop is only wrapped here, not started; StartListening runs it once a
        // listener is attached.
        m_GetFriendGamesRoutine = CoroutineBehaviour.Add(gameObject, GetFriendGames);
    }

    private IEnumerator GetFriendGames()
    {
        while (true)
        {
            // Example: after a refresh at unscaled time 60, a check at 95 gives 35 > 30 and
            // searches again. Otherwise the loop idles in one-second steps.
            if (TimeSinceLastRefresh > RefreshTime)
            {
                m_LastRefreshTime = Time.unscaledTime;
                m_SearchingForLobbies = true;
                UpdateFriendLobbyList();
                SteamMatchmaking.RequestLobbyList();
                // Stays here until OnLobbyFound clears the flag, so a second request is never sent
                // before the first has answered.
                while (m_SearchingForLobbies)
                {
                    yield return null;
                }
            }
            yield return this.WaitForSeconds(1);
        }
    }

    private void UpdateFriendLobbyList()
    {
        m_FriendLobbyList = GetAllFriendLobbies(EFriendFlags.k_EFriendFlagAll);
    }

    public List<CSteamID> GetAllFriendLobbies(EFriendFlags friendFilter)
    {
        var friends = GetAllFriends(friendFilter);
        // The local user is added, so a lobby they are already in also counts as a friend lobby.
        friends.Add(SteamUser.GetSteamID());
        List<CSteamID> lobbyIds = new List<CSteamID>();
        foreach (var friend in friends)
        {
            FriendGameInfo_t gameInfo;
            // Only friends who are in a game with a non-Nil lobby contribute. A lobby shared by
            // several friends appears once per friend.
            if (SteamFriends.GetFriendGamePlayed(friend, out gameInfo) && (gameInfo.m_steamIDLobby != CSteamID.Nil))
            {
                lobbyIds.Add(gameInfo.m_steamIDLobby);
            }
        }
        return lobbyIds;
    }

    public List<CSteamID> GetAllFriends(EFriendFlags friendFilter)
    {
        var friendCount = SteamFriends.GetFriendCount(friendFilter);
        List<CSteamID> friendIdList = new List<CSteamID>(friendCount);
        for (var i = 0; i < friendCount; i++)
        {
            friendIdList.Add(SteamFriends.GetFriendByIndex(i, friendFilter));
        }
        return friendIdList;
    }

    private void OnEnable()
    {
        // Register Steam Callbacks
        m_LobbyCreatedCallback = Callback<LobbyCreated_t>.Create(OnLobbyCreated);
        m_LobbyJoinedRequestCallback = Callback<GameLobbyJoinRequested_t>.Create(OnLobbyJoinRequested);
        m_RequestLobbyListCallback = Callback<LobbyMatchList_t>.Create(OnLobbyFound);
        m_LobbyJoinedCallback = Callback<LobbyEnter_t>.Create(OnLobbyJoined);
        StartCoroutine(UpdateLobbyDataRoutine());
    }

    private IEnumerator UpdateLobbyDataRoutine()
    {
        // -1 differs from any real player count, so the first pass after a lobby exists pushes the
        // count. Both markers reset while no lobby is created, so a new lobby gets fresh values.
        int sentPlayerCount = -1;
        int sentPingValue = -1;

        while (true)
        {
            if (CreatedLobby == CSteamID.Nil)
            {
                sentPlayerCount = -1;
                sentPingValue = -1;
            }
            else
            {
                // Ping is published only while a relay is in use, and only when it changes: 80
                // followed by 80 sends once.
                if (Manager.GetNetworkManager().UsingRelayServer())
                {
                    int currentPing = Manager.GetNetworkManager().GetRelayPing();
                    if (sentPingValue != currentPing)
                    {
                        sentPingValue = currentPing;
                        SendPingToLobby(currentPing);
                    }
                }

                // Relies on m_CurrentMatchDetails set by DoCreateLobbyRoutine, the call that leads
                // to a created lobby. The count is re-sent only when it differs from the last
                // value sent.
                if (sentPlayerCount != m_CurrentMatchDetails.GetCurrentPlayers())
                {
                    sentPlayerCount = (int) m_CurrentMatchDetails.GetCurrentPlayers();
                    SendCurrentPlayerCountToLobby(sentPlayerCount);
                }
            }

            yield return this.WaitForSeconds(LobbyDataUpdatePeriod);
        }
    }

    private void SendCurrentPlayerCountToLobby(int currentPlayerCount)
    {
        SteamMatchmaking.SetLobbyData(CreatedLobby, SteamGameMatch.ServerPlayerCountParam, currentPlayerCount.ToString());
    }

    private const float LobbyDataUpdatePeriod = 3;

    private void OnLobbyJoined(LobbyEnter_t param)
    {
        // Only a successful response records the lobby; JoinLobbyRoutine polls m_CurrentLobby to
        // learn that the join finished.
        if (param.m_EChatRoomEnterResponse == (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
        {
            m_CurrentLobby = new CSteamID(param.m_ulSteamIDLobby);
            Debug.LogFormat("Joined lobby {0}", m_CurrentLobby);
        }
        else
        {
            Debug.LogErrorFormat("Failed to join lobby {0}", param.m_ulSteamIDLobby);
        }
    }

    private void OnLobbyFound(LobbyMatchList_t param)
    {
        // Each result is rebuilt from its lobby data, and lobbies that fail MatchOk are dropped
        // without notice.
        for (int i = 0; i < param.m_nLobbiesMatching; i++)
        {
            CSteamID lobbyId = SteamMatchmaking.GetLobbyByIndex(i);
            var matchDetails = GetSteamGameMatch(lobbyId);
            if (matchDetails != null && MatchOk(matchDetails))
            {
                GameServerFound.SafeInvoke(matchDetails);
            }
        }
        // Clearing the flag lets GetFriendGames resume its refresh timing.
        m_SearchingForLobbies = false;
    }

    /// <summary>
    /// A lobby must pass both the name filter and the friend check.
    /// </summary>
    private bool MatchOk(SteamGameMatch steamGameMatch)
    {
        if (!NameMatchOk(steamGameMatch))
        {
            return false;
        }
        if (!FriendMatchOk(steamGameMatch))
        {
            return false;
        }
        return true;
    }

    private bool FriendMatchOk(SteamGameMatch steamGameMatch)
    {
        // Checked against the friend list taken just before the lobby request.
        return m_FriendLobbyList.Contains(steamGameMatch.GetLobbyId());
    }

    private bool NameMatchOk(SteamGameMatch steamGameMatch)
    {
        // A null or empty filter accepts every name. Otherwise a case-insensitive substring test
        // applies, so the filter "dust" accepts "Dusty Arena".
        return string.IsNullOrEmpty(m_ServerNameFilter)
               || steamGameMatch.GetServerName()
                   .ContainsIgnoreCase(m_ServerNameFilter);
    }

    protected SteamGameMatch GetSteamGameMatch(CSteamID lobbyId)
    {
        string serverAddress = SteamMatchmaking.GetLobbyData(lobbyId, SteamGameMatch.ServerAddressParam);
        string serverName = SteamMatchmaking.GetLobbyData(lobbyId, SteamGameMatch.ServerNameParam);
        string serverFlagsStr = SteamMatchmaking.GetLobbyData(lobbyId, SteamGameMatch.ServerFlagsParam);
        // Missing keys come back empty and default to 0; text that is not a number makes int.Parse
        // throw.
        int serverFlags = !string.IsNullOrEmpty(serverFlagsStr) ? int.Parse(serverFlagsStr) : 0;
        string serverNetworkId = SteamMatchmaking.GetLobbyData(lobbyId, SteamGameMatch.ServerNetworkIdParam);
        string relayPing = SteamMatchmaking.GetLobbyData(lobbyId, SteamGameMatch.ServerRelayPingParam);
        int relayPingInt = !string.IsNullOrEmpty(relayPing) ? int.Parse(relayPing) : 0;
        string playerCountStr = SteamMatchmaking.GetLobbyData(lobbyId, SteamGameMatch.ServerPlayerCountParam);
        int playerCount = !string.IsNullOrEmpty(playerCountStr) ? int.Parse(playerCountStr) : 0;
        // Max players come from the lobby's member limit, which CreateLobbyRoutine set from
        // GetMaxPlayers, not from lobby data.
        int maxPlayers = SteamMatchmaking.GetLobbyMemberLimit(lobbyId);
        Version serverVersion;
        string serverVersionStr = SteamMatchmaking.GetLobbyData(lobbyId, SteamGameMatch.ServerVersionParam);
        // Manager.VersionNone is passed as the fallback for a missing or unreadable version.
        Utils.TryParseVersion(serverVersionStr, out serverVersion, Manager.VersionNone);

        string hostInternalIp = SteamMatchmaking.GetLobbyData(lobbyId, SteamGameMatch.ServerInternalIp);
        string hostExternalIp = SteamMatchmaking.GetLobbyData(lobbyId, SteamGameMatch.ServerExternalIp);
        string natGuidStr = SteamMatchmaking.GetLobbyData(lobbyId, SteamGameMatch.ServerNatGuid);

        var matchDetails = new SteamGameMatch(serverName, lobbyId, (uint) playerCount, (uint) maxPlayers, serverFlags,
            serverAddress, serverNetworkId, relayPingInt, serverVersion, hostInternalIp, hostExternalIp, natGuidStr);
        
        return matchDetails;
    }

    public Coroutine DoFindSteamMatch(CSteamID lobbyId, ValueWrapper<IGameMatch> matchValue)
    {
        return StartCoroutine(FindSteamMatchRoutine(lobbyId, matchValue));
    }

    private IEnumerator FindSteamMatchRoutine(CSteamID lobbyId, ValueWrapper<IGameMatch> matchValue)
    {
        IGameMatch lobbyGameMatch = null;
        // A temporary listener that keeps only the match whose lobby ID equals the requested one.
        // Adding it through GameServerFound also starts listening if nothing else was.
        Action<IGameMatch> gameServerFound = match =>
        {
            var steamMatch = match as SteamGameMatch;
            if (steamMatch.GetLobbyId() == lobbyId)
            {
                Debug.LogFormat("Found matching steam game for lobby {0}.", lobbyId);
                lobbyGameMatch = steamMatch;
            }
        };
        GameServerFound += gameServerFound;

        var timeOut = new Utils.Timeout(FindGameTimeout, true);

        // Waits one frame at a time until a refresh reports the lobby or the timeout elapses.
        // RefreshTime (30) exceeds FindGameTimeout (20), so a search started just after a refresh
        // can time out unless Refresh has reset the timer.
        while (lobbyGameMatch == null && !timeOut.TimedOut)
        {
            yield return null;
        }

        if (lobbyGameMatch != null)
        {
            // On timeout matchValue is left untouched, so callers detect failure by its unchanged
            // value.
            matchValue.Value = lobbyGameMatch;
        }
        else
        {
            Debug.LogErrorFormat("Timed out searching for game match identified by lobby id {0}", lobbyId);
        }

        // If this was the only listener, removing it leaves GameServerFound null and stops the
        // search loop.
        GameServerFound -= gameServerFound;
    }

    private void OnLobbyJoinRequested(GameLobbyJoinRequested_t param)
    {
        Debug.Log("Request to join lobby received");
        // Steam raises this when the user asks through Steam itself to join a lobby; the lobby ID
        // is only forwarded.
        JoinLobbyRequest.SafeInvoke(param.m_steamIDLobby);
    }

    private void OnLobbyCreated(LobbyCreated_t param)
    {
        if (param.m_eResult == EResult.k_EResultOK)
        {
            // Setting m_CreatedLobby ends CreateLobbyRoutine's wait and lets
            // UpdateLobbyDataRoutine start publishing.
            m_CreatedLobby = new CSteamID(param.m_ulSteamIDLobby);
            Debug.LogFormat("Lobby {0} created owned by {1}", CreatedLobby, SteamMatchmaking.GetLobbyOwner(CreatedLobby));
            SteamMatchmaking.SetLobbyData(CreatedLobby, SteamGameMatch.ServerNameParam,
                m_CurrentMatchDetails.GetServerName());
            SteamMatchmaking.SetLobbyData(CreatedLobby, SteamGameMatch.ServerFlagsParam,
                m_CurrentMatchDetails.GetServerFlags().ToString());
            SteamMatchmaking.SetLobbyData(CreatedLobby, SteamGameMatch.ServerVersionParam,
                m_CurrentMatchDetails.GetServerVersion().ToString());
            SteamMatchmaking.SetLobbyJoinable(CreatedLobby, true);

            SteamMatchmaking.SetLobbyData(CreatedLobby, SteamGameMatch.ServerInternalIp,
                m_CurrentMatchDetails.GetInternalIp());
            SteamMatchmaking.SetLobbyData(CreatedLobby, SteamGameMatch.ServerExternalIp,
                m_CurrentMatchDetails.GetExternalIp());
            SteamMatchmaking.SetLobbyData(CreatedLobby, SteamGameMatch.ServerNatGuid,
                m_CurrentMatchDetails.GetNatGuid().ToString());

            // Only one of these two keys is written: the relay network ID while a relay is in use,
            // the direct address otherwise.
            if (Manager.GetNetworkManager().UsingRelayServer())
            {
                SteamMatchmaking.SetLobbyData(CreatedLobby, SteamGameMatch.ServerNetworkIdParam,
                    m_CurrentMatchDetails.GetNetworkID().ToString());
            }
            else
            {
                SteamMatchmaking.SetLobbyData(CreatedLobby, SteamGameMatch.ServerAddressParam,
                    m_CurrentMatchDetails.GetServerAddress());
            }
        }
        else
        {
            Debug.LogError("Failed to create lobby");
        }
    }

    private void SendPingToLobby(int currentPing)
    {
        SteamMatchmaking.SetLobbyData(CreatedLobby, SteamGameMatch.ServerRelayPingParam, currentPing.ToString());
    }

    private void OnDisable()
    {
        // Leaving clears both lobby IDs, so UpdateLobbyDataRoutine stops publishing.
        LeaveLobby();
        m_LobbyCreatedCallback.Unregister();
        m_LobbyJoinedRequestCallback.Unregister();
        m_RequestLobbyListCallback.Unregister();
        m_LobbyJoinedCallback.Unregister();
        m_CurrentLobby = CSteamID.Nil;
    }

    public Coroutine DoCreateLobbyRoutine(IGameMatch matchDetails)
    {
        // Stored before the coroutine starts, because OnLobbyCreated and UpdateLobbyDataRoutine
        // read these details later.
        m_CurrentMatchDetails = matchDetails;
        return StartCoroutine(CreateLobbyRoutine(matchDetails));
    }

    private IEnumerator CreateLobbyRoutine(IGameMatch matchDetails)
    {
        Debug.LogFormat("Creating steam lobby");
        var createLobbyTimeout = new Utils.Timeout(CreateLobbyTimeout, true);
        // Public lobby whose member limit is the match's max players. The call handle is kept, but
        // the result arrives through OnLobbyCreated.
        m_CreateSteamLobbyCallback = SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePublic,
            (int) matchDetails.GetMaxPlayers());
        while (CreatedLobby == CSteamID.Nil && !createLobbyTimeout.TimedOut)
        {
            yield return null;
        }
        // Nothing is retried here; a late OnLobbyCreated would still set the lobby, since its
        // callback stays registered.
        if (CreatedLobby == CSteamID.Nil && createLobbyTimeout.TimedOut)
        {
            Debug.LogWarning("Timeout waiting for lobby to be created");
        }
    }

    public void LeaveLobby()
    {
        if (m_CurrentLobby != CSteamID.Nil)
        {
            Debug.LogFormat("Leaving lobby {0}", m_CurrentLobby);
            SteamMatchmaking.LeaveLobby(m_CurrentLobby);
            m_CurrentLobby = CSteamID.Nil;
        }
        // The created lobby ID is cleared even when no joined lobby was recorded, which stops
        // lobby data updates.
        m_CreatedLobby = CSteamID.Nil;
    }

    public Coroutine DoJoinLobby(CSteamID steamLobbyId)
    {
        return StartCoroutine(JoinLobbyRoutine(steamLobbyId));
    }

    private IEnumerator JoinLobbyRoutine(CSteamID steamLobbyId)
    {
        // Leaving first resets m_CurrentLobby to Nil, so the wait below ends only on the new join.
        LeaveLobby();
        var joinLobbyTimeout = new Utils.Timeout(JoinLobbyTimeout, true);
        SteamMatchmaking.JoinLobby(steamLobbyId);
        Debug.Log("Wait for steam lobby to be created");
        while (m_CurrentLobby == CSteamID.Nil && !joinLobbyTimeout.TimedOut)
        {
            yield return null;
        }
        if (m_CurrentLobby == CSteamID.Nil)
        {
            Debug.LogErrorFormat("Timed out trying to join lobby {0}", steamLobbyId);
        }
    }

    /// <summary>
    /// Every assignment, including += and -=, goes through this setter and starts or stops the
    /// search loop and relay pinging, depending on whether any listener remains.
    /// </summary>
    public Action<IGameMatch> GameServerFound
    {
        get { return m_GameServerFound; }
        set
        {
            m_GameServerFound = value;
            OnListenerChanged();
        }
    }

    public CSteamID CreatedLobby
    {
        get { return m_CreatedLobby; }
    }

    private void OnListenerChanged()
    {
        if (m_GameServerFound == null)
        {
            StopListening();
        }
        else if (m_GameServerFound != null)
        {
            StartListening();
        }
    }

    private void StartListening()
    {
        // Keeps a second listener from restarting the loop and the relay ping.
        if (!m_GetFriendGamesRoutine.Running())
        {
            Manager.GetNetworkManager().StartRelayServerPing();
            m_GetFriendGamesRoutine.Invoke();
        }
    }

    private void StopListening()
    {
        Manager.GetNetworkManager().StopRelayServerPing();
        m_GetFriendGamesRoutine.Stop();
    }

    public void SetServerNameFilter(string serverName)
    {
        m_ServerNameFilter = serverName;
    }

    public Coroutine DoGetPing(IGameMatch gameMatch, int timeoutMs, ValueWrapper<int> pingResult)
    {
        return Manager.GetNetworkManager().DoGetPing(gameMatch, timeoutMs, pingResult);
    }

    public bool IsListening()
    {
        return m_GameServerFound != null;
    }

    public void Refresh()
    {
        // Forces the next loop check to search at once instead of waiting out RefreshTime.
        m_LastRefreshTime = float.MinValue;
    }

    public static SteamMatchMakerService Construct()
    {
        // Creates a dedicated GameObject named after the type; Awake and OnEnable run as the
        // component is added.
        Instance = new GameObject(typeof (SteamMatchMakerService).Name).AddComponent<SteamMatchMakerService>();
        return Instance;
    }
}
