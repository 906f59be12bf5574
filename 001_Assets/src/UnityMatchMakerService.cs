/*
 * Provides game discovery and match hosting through Unity's matchmaker. Assigning GameServerFound
 * starts or stops a coroutine that lists matches every 30 seconds and passes each one that fits
 * the name filter to the listener. A second coroutine, started in OnEnable, pings the relay server
 * at most every 30 seconds while its listener count is above zero. Searching raises that count and
 * stopping lowers it. Hosting pings the relay first, encodes the ping into the match name, creates
 * the match, and keeps its MatchInfo until DoRemoveMatch or RemoveMatchImmediate clears it.
 */
using Assets.Standard_Assets.Scripts.Utility_Scripts;
using System;
using System.Collections;
using System.Net;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;

internal class UnityMatchMakerService : MonoBehaviour, IGameDiscoveryService
{
    private const float RefreshTime = 30f;
    private const int PingRefreshTime = 30;
    private const int PingTimeoutMs = 5000;

    private Action<IGameMatch> m_GameServerFound;

    /// <summary>
    /// Created in Awake, so searching cannot start before Awake has run.
    /// </summary>
    private Assets.Standard_Assets.Scripts.Utility_Scripts.CoroutineBehaviour m_GetServersRoutine;
    private NetworkMatch m_MatchMaker;
    private MatchInfo m_CreatedMatch;

    /// <summary>
    /// Starting at float.MinValue makes the first elapsed-time check pass at once: unscaledTime
    /// minus MinValue is about 3.4e38, far over 30.
    /// </summary>
    private float m_LastRefreshTime = float.MinValue;
    private float m_LastPingTime = float.MinValue;

    /// <summary>
    /// Set by the most recently woken instance.
    /// </summary>
    private static UnityMatchMakerService _instance;

    private string m_ServerNameFilter;
    private int m_PingToRelay;
    private int m_RelayServerListeners;

    public NetworkMatch UnityNetworkMatch { get { return m_MatchMaker; } }
    public NetworkClient UnityNetworkClient { get { return NetworkManager.singleton.client; } }

    private float TimeSinceLastRefresh { get { return UnityEngine.Time.unscaledTime - m_LastRefreshTime; } }
    private int PingRefreshTimeMs { get { return 30000; } } // 30s

    private float TimeSinceLastPing { get { return Time.unscaledTime - m_LastPingTime; } }

    public static UnityMatchMakerService Instance { get { return _instance; } }

    public Action<IGameMatch> GameServerFound
    {
        get
        {
            return m_GameServerFound;
        }
        // Every assignment re-checks searching: null stops it, and non-null starts it unless it is
        // already running.
        set
        {
            m_GameServerFound = value;
            OnListenerChanged();
        }
    }

    public string ServerNameFilter { get { return m_ServerNameFilter ?? string.Empty; } }

    private string RelayServerIpAddress
    {
        get
        {
            // Uses the created match's address if there is one. Otherwise it resolves the
            // matchmaker's base URI host through DNS and takes the first address, or null when
            // none comes back.
            if (CreatedMatch != null)
            {
                return CreatedMatch.address;
            }

            string address = null;
            var hostEntry = Dns.GetHostEntry(UnityNetworkMatch.baseUri.DnsSafeHost);
            if(hostEntry.AddressList.Length > 0)
            {
                address = hostEntry.AddressList[0].ToString();
            }
            return address;
        }
    }

    public NetworkID CreatedMatchId { get { return CreatedMatch != null ? CreatedMatch.networkId : NetworkID.Invalid; } }
    public int PingToRelay { get { return m_PingToRelay; } }
    public MatchInfo CreatedMatch { get { return m_CreatedMatch; } }

    public void SetServerNameFilter(string serverName)
    {
        m_ServerNameFilter = serverName;
    }

    public Coroutine DoGetPing(IGameMatch gameMatch, int timeoutMs,
        ValueWrapper<int> pingResult)
    {
        return Manager.GetNetworkManager().DoGetPing(gameMatch, timeoutMs, pingResult);
    }

    public bool IsListening()
    {
        return m_GameServerFound != null;
    }

    public void Refresh()
    {
        // Resetting to MinValue makes the next one-second tick of GetServersRoutine list matches
        // straight away.
        m_LastRefreshTime = float.MinValue;
    }

    private void OnEnable()
    {
        StartCoroutine(UpdateRelayServerPingRoutine());
    }

    private IEnumerator UpdateRelayServerPingRoutine()
    {
        while (true)
        {
            if (RelayServerPingRequired())
            {
                yield return DoRelayServerPing();
            }
            else
            {
                // Any tick that does not ping sets the stored ping back to 0.
                m_PingToRelay = 0;
            }

            yield return this.WaitForSeconds(1.0f, true);
        }
    }
    public Coroutine DoRelayServerPing()
    {
        return StartCoroutine(RelayServerPingRoutine());
    }

    private IEnumerator RelayServerPingRoutine()
    {
        var ipAddress = RelayServerIpAddress;
        if (!string.IsNullOrEmpty(ipAddress))
        {
            var pingResult = new ValueWrapper<int>(0);
            yield return Manager.GetNetworkManager().DoGetPing(ipAddress, PingTimeoutMs, pingResult);
            // -1 marks a timeout, and the earlier ping value is kept.
            if (pingResult.Value == -1)
            {
                UnityEngine.Debug.LogWarningFormat("Timed out pinging unity relay server {0}", ipAddress);
            }
            else
            {
                m_PingToRelay = pingResult.Value;
            }
            // The time advances even after a timeout, so the next try waits another 30 seconds.
            // When no address was found it is not updated, and the check repeats on the next tick.
            m_LastPingTime = UnityEngine.Time.unscaledTime;
        }
    }
    private bool RelayServerPingRequired()
    {
        // Both conditions must hold: more than 30 seconds since the last ping and at least one
        // listener.
        return TimeSinceLastPing > RefreshTime && m_RelayServerListeners > 0;
    }

    /// <summary>
    /// Works as a reference count, where each start is balanced by a stop.
    /// </summary>
    public void StartRelayServerPing()
    {
        if (m_RelayServerListeners == 0)
        {
            UnityEngine.Debug.Log("Begin relay server ping");
        }
        m_RelayServerListeners++;
    }
    public void StopRelayServerPing()
    {

        // The count never drops below zero, so extra stops leave it at zero.
        if (m_RelayServerListeners > 0)
        {
            if (m_RelayServerListeners == 1)
            {
                UnityEngine.Debug.Log("Stop pinging relay server");
            }
            m_RelayServerListeners--;
        }
    }

    private void OnListenerChanged()
    {
        if (m_GameServerFound == null)
        {
            StopSearching();
        }
        else if (m_GameServerFound != null)
        {
            StartSearching();
        }
    }

    private void StartSearching()
    {
        // Adds a relay listener only when it actually starts the routine, so repeated assignments
        // do not raise the count.
        if (!m_GetServersRoutine.Running())
        {
            StartRelayServerPing();
            m_GetServersRoutine.Invoke();
        }
    }

    private void StopSearching()
    {
        // Decrements even when the routine was not running; the clamp in StopRelayServerPing holds
        // the count at zero.
        StopRelayServerPing();
        m_GetServersRoutine.Stop();
    }

    private void Awake()
    {
        m_GetServersRoutine = CoroutineBehaviour.Add(gameObject, GetServersRoutine);
        m_MatchMaker = gameObject.AddComponent<NetworkMatch>();

        _instance = this;
    }

    private IEnumerator GetServersRoutine()
    {
        while (true)
        {
            if (TimeSinceLastRefresh > RefreshTime)
            {
                // The refresh clock is set before the request is sent.
                m_LastRefreshTime = UnityEngine.Time.unscaledTime;

                // Asks for page 0 with up to 100 results, passing the name filter to the
                // matchmaker.
                yield return UnityNetworkMatch.ListMatches(0, 100, ServerNameFilter, ResponseHandlerListMatches);
            }
            yield return this.WaitForSeconds(1.0f, true);
        }
    }

    private void ResponseHandlerListMatches(ListMatchResponse response)
    {
        foreach (var matchDesc in response.matches)
        {
            var gsl = NewGameServerListing(matchDesc);
            // Filtered again on this side. An empty filter passes everything; otherwise the server
            // name must contain the filter, ignoring case.
            if (string.IsNullOrEmpty(ServerNameFilter) || gsl.GetServerName().ContainsIgnoreCase(ServerNameFilter))
            {
                m_GameServerFound.SafeInvoke(gsl);
            }
        }
    }

    private IGameMatch NewGameServerListing(MatchDesc matchDesc)
    {
        return new UnityGameMatch(matchDesc);
    }

    public Coroutine DoCreateMatch(IGameMatch matchDetails, ValueWrapper<MatchInfo> createMatchResult)
    {
        // Only one match at a time; a second call logs an error and returns null instead of a
        // coroutine.
        if (CreatedMatchId != NetworkID.Invalid)
        {
            UnityEngine.Debug.LogError("Match already created, must be removed with RemoveMatch first");
            return null;
        }

        return StartCoroutine(CreateMatchRoutine(matchDetails, createMatchResult));
    }

    private IEnumerator CreateMatchRoutine(IGameMatch matchDetails, ValueWrapper<MatchInfo> createMatchResult)
    {
        // Pings first so the current PingToRelay goes into the encoded match name.
        yield return DoRelayServerPing();

        string encodedMatchName = UnityGameMatch.EncodeMatchName(matchDetails.GetServerName(),
            matchDetails.GetServerFlags(), PingToRelay, matchDetails.GetServerVersion(),
            matchDetails.GetNatGuid(), matchDetails.GetInternalIp(), matchDetails.GetExternalIp());
        if (encodedMatchName == null)
        {
            UnityEngine.Debug.LogError("Failed to create match");
            yield break;
        }

        // Example: GetMaxPlayers of 4 creates a match with 5 slots.
        var maxPlayers = matchDetails.GetMaxPlayers() + 1;

        yield return UnityNetworkMatch.CreateMatch(encodedMatchName, maxPlayers, true, string.Empty,
            response =>
            {
                // On failure nothing is written, so createMatchResult keeps whatever value it
                // held.
                if (response.success)
                {
                    createMatchResult.Value = m_CreatedMatch = new MatchInfo(response);
                    Utility.SetAccessTokenForNetwork(response.networkId, new NetworkAccessToken(response.accessTokenString));
                    UnityEngine.Debug.LogFormat("Match successfully created, network id = {0}", response.networkId);
                }
            });
    }

    public Coroutine DoRemoveMatch()
    {
        if(CreatedMatchId == NetworkID.Invalid)
        {
            UnityEngine.Debug.LogWarning("No match created");
            return null;
        }
        // The callback clears the match and drops a relay listener whether or not the destroy
        // succeeded.
        return UnityNetworkMatch.DestroyMatch(CreatedMatchId, response => {
            if (!response.success)
            {
                UnityEngine.Debug.LogErrorFormat("Failed to destroy match NetworkID = {0} ", CreatedMatchId);
            }
            StopRelayServerPing();
            m_CreatedMatch = null;
        });
    }

    public void OnDestroy()
    {
        // Not using coroutines, because they are destroyed automatically
        // when calling OnDestroy
        RemoveMatchImmediate();
    }

    public void RemoveMatchImmediate()
    {
        if (CreatedMatchId != NetworkID.Invalid)
        {
            // Sent with no callback; the local state below is cleared at once.
            UnityNetworkMatch.DestroyMatch(CreatedMatchId, null);
        }
        StopRelayServerPing();
        m_CreatedMatch = null;
    }

    public static UnityMatchMakerService Construct()
    {
        // AddComponent runs Awake, so Instance and the matchmaker component are set before this
        // returns.
        var result = new GameObject(typeof(UnityMatchMakerService).ToString())
            .AddComponent<UnityMatchMakerService>();
        result.gameObject.SetActive(true);
        return result;
    }
}
