/*
 * Keeps the list of networked players on the server and on clients, gives each a slot ID, waits
 * for each to become ready, and decides which player owns each agent class. New players come in
 * through OnServerAddPlayer on the server or OnClientPlayerAdded on a pure client, and both paths
 * go through AddPlayer. Once a player is ready, the server names a default controller and gives
 * the player the first free agent, and both sides then raise ReadyPlayerAdded. Ownership events
 * and removals only set a dirty flag, which LateUpdate handles in one batch: on the server it
 * grants requested agents and spawns missing ones, then AiControllerChanged is raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Standard_Assets.Scripts.Utility_Scripts;
using UnityEngine;
using UnityEngine.Networking;

public class SrPlayerManager : MonoBehaviour, INetworkPlayerManager
{
    [Tooltip("Amount of time in seconds after which an unready player is booted. A player is ready once, they have entered the correct password if any, and have entered their player name if required.")]
    public float m_UnreadyKickTime = 30f;

    public Action AiControllerChanged { get; set; }

    public Action PlayerNameChanged { get; set; }

    public Action<IGamePlayer> ReadyPlayerAdded { get; set; }

    public Action<IGamePlayer> PlayerRemoved { get; set; }

    public Action<IGamePlayer> PlayerAdded { get; set; }

    /// <summary>
    /// Builds a new list on every read, so callers can change the result without touching the
    /// internal list.
    /// </summary>
    public List<IGamePlayer> AllPlayers => m_AllPlayers.Cast<IGamePlayer>().ToList();

    public List<IGamePlayer> RemotePlayers
        => m_AllPlayers.Where(_x => !_x.isLocalPlayer).Cast<IGamePlayer>().ToList();

    /// <summary>
    /// Also a fresh list each time, so repeated reads in one method run the readiness check again.
    /// </summary>
    public IList<SrGamePlayer> ReadyPlayers => m_AllPlayers.Where(_p => _p.IsReady()).ToList();

    private Transform m_Players;

    private readonly List<SrGamePlayer> m_AllPlayers = new List<SrGamePlayer>();

    protected bool m_OwneshipDirty;

    private void Awake()
    {
        m_Players = transform.AddChild("Players");
    }

    protected bool IsServer() => NetworkServer.active;

    protected bool IsClient() => NetworkClient.active;

    public SrGamePlayer GetLocalPlayer()
    {
        // Returns null when there is no local player, or when the first local player's GameObject
        // has already been destroyed.
        return ClientScene.localPlayers.Count <= 0 || !ClientScene.localPlayers[0].gameObject
            ? null
            : ClientScene.localPlayers[0].gameObject.GetComponent<SrGamePlayer>();
    }

    public void OnClientPlayerAdded(SrGamePlayer _srGamePlayer)
    {
        // On a host the server path has already added this player, so only pure clients add it
        // here, which keeps it from being added twice.
        if (!IsServer())
        {
            _srGamePlayer.transform.SetParent(m_Players);
            _srGamePlayer.OwnershipChange += DirtyOwnership;

            WaitForReadyOnClient(_srGamePlayer);

            AddPlayer(_srGamePlayer);
        }
    }

    private void WaitForReadyOnClient(SrGamePlayer _srGamePlayer)
    {
        // The condition also becomes true once the player is destroyed (Unity's null check), so
        // the wait still ends; the callback then skips the destroyed player.
        this.DoWhenTrue(
            () => _srGamePlayer == null || _srGamePlayer.IsReady(),
            () =>
            {
                if (_srGamePlayer)
                {
                    NotifyReadyPlayerAdded(_srGamePlayer);
                }
            });
    }

    public void OnClientPlayerDestroyed(SrGamePlayer _srGamePlayer)
    {
        if (!IsServer())
        {
            OnRemovePlayer(_srGamePlayer);
        }
    }

    public void OnPlayerDestroyed(SrGamePlayer _srGamePlayer)
    {
        OnRemovePlayer(_srGamePlayer);
    }

    public SrGamePlayer FindPlayer(NetworkInstanceId _playerInstanceId)
    {
        // Looks up server-side objects only, so on a pure client this finds nothing, logs a
        // warning and returns null.
        var obj = NetworkServer.FindLocalObject(_playerInstanceId);
        if (obj)
        {
            return obj.GetComponent<SrGamePlayer>();
        }

        Debug.LogWarningFormat("Could not find player identified by {0}", _playerInstanceId);
        return null;
    }

    public void KickPlayer(NetworkInstanceId _kicker, IGamePlayer _kicked)
    {
        var kicker = FindPlayer(_kicker);
        var kicked = _kicked as SrGamePlayer;

        // Stops quietly if either player can't be resolved or the kicker is not the host's local
        // player (see HasKickAuthority).
        if (!kicker || !kicked || !HasKickAuthority(kicker))
        {
            return;
        }

        if (kicked.gameObject == kicker.gameObject)
        {
            Debug.LogWarningFormat("Player {0} attempted to can't kick themselves from the game", kicker.name);
        }
        else if (kicker)
        {
            SrNetworkManager.Disconnect(kicked.connectionToClient);
            Debug.LogFormat(
                "{0} has kicked player {1}",
                kicker.PlayerName,
                kicked.PlayerName);
        }
    }

    public void KickAll()
    {
        // The local player is skipped because it is the host's own player and has no remote
        // connection to drop.
        foreach (var player in m_AllPlayers)
        {
            if (player.isLocalPlayer)
            {
                continue;
            }

            SrNetworkManager.Disconnect(player.connectionToClient);
        }
    }

    public void CycleAgentOwners(List<AgentAI> _selectedAgents)
    {
        if (IsServer())
        {
            foreach (var agent in _selectedAgents)
            {
                // The current controller is the owner, or the default controller if no one owns
                // the class. Example: with players [A, B, C], an agent held by B moves to C, and
                // one held by C wraps round to A.
                var currentPlayer = GetController(agent.GetClass()) as SrGamePlayer;
                var nextPlayer = GetNextPlayer(currentPlayer);
                // When no controller exists, GetNextPlayer(null) returns null, so nothing changes.
                if (nextPlayer != currentPlayer)
                {
                    SetOwner(agent.GetClass(), nextPlayer);
                }
            }
        }
    }

    public void SetOwner(AgentAI.AgentClass _agentClass, SrGamePlayer _srGamePlayer)
    {
        if (IsServer())
        {
            var currentPlayer = GetCurrentOwner(_agentClass);
            if (currentPlayer != _srGamePlayer)
            {
                // The old owner drops control first so that two players never hold the same class
                // at once.
                if (currentPlayer)
                {
                    currentPlayer.DropControl(_agentClass);
                }

                _srGamePlayer.SetOwner(_agentClass);
            }
        }
    }

    public IGamePlayer GetOwner(AgentAI.AgentClass _agentClass)
    {
        return m_AllPlayers.FirstOrDefault(_x => _x.IsOwner(_agentClass));
    }

    public IGamePlayer GetController(AgentAI.AgentClass _agentClass)
    {
        var player = GetOwner(_agentClass);
        // An unowned class falls back to the default controller, so it can still be controlled.
        return player ?? GetDefaultController();
    }

    private SrGamePlayer GetNextPlayer(SrGamePlayer _player)
    {
        var current = m_AllPlayers.IndexOf(_player);
        // A player that isn't in the list (including null) maps to itself, and CycleAgentOwners
        // treats that as no change.
        if (current == -1)
        {
            return _player;
        }

        current = current + 1;
        return m_AllPlayers[current == AllPlayers.Count ? 0 : current];
    }

    public IGamePlayer GetDefaultController()
    {
        return m_AllPlayers.FirstOrDefault(_x => _x.IsDefaultController());
    }

    public void AutoKick()
    {
        // Only remote players that are not ready are checked; the host's own player is never
        // auto-kicked.
        var unityPlayers = RemotePlayers.Where(_p => !_p.IsReady()).ToList();
        foreach (var player in unityPlayers)
        {
            var srPlayer = player as SrGamePlayer;
            if (!srPlayer)
            {
                continue;
            }

            // The comparison is strict: with the default 30 s, a player at 30 s stays and a player
            // at 31 s is kicked. A player that is still inside that time is kicked early if its
            // version is denied.
            if (player.ConnectionAge > m_UnreadyKickTime)
            {
                Debug.LogFormat("Auto kicking idle player {0}", player.PlayerIdent);
                srPlayer.KickPlayer();
            }
            else if (srPlayer.IsVersionDenied())
            {
                Debug.LogFormat("Kicking player with incorrect client version {0}", player.PlayerIdent);
                srPlayer.KickPlayer();
            }
        }
    }

    public void KickUnReadyPlayers()
    {
        // Unlike AutoKick, this ignores connection age and kicks every remote player that isn't
        // ready.
        var unityPlayers = RemotePlayers.Where(_p => !_p.IsReady()).ToList();
        foreach (var player in unityPlayers)
        {
            var srPlayer = player as SrGamePlayer;
            if (srPlayer)
            {
                Debug.LogFormat("Kicking unready player {0}", player.PlayerIdent);
                srPlayer.KickPlayer();
            }
        }
    }

    public bool HasKickAuthority(IGamePlayer _kickerPlayer)
    {
        var srPlayer = _kickerPlayer as SrGamePlayer;
        // Only a player that is both the local player and running on the server, which is the
        // host's own player, may kick others.
        return srPlayer ? srPlayer.isLocalPlayer && srPlayer.isServer : false;
    }

    public SrGamePlayer OnServerAddPlayer(NetworkConnection _conn, short _playerControllerId)
    {
        var controller = _conn.playerControllers[_playerControllerId];
        var player = controller.gameObject.GetComponent<SrGamePlayer>();
        // AddPlayer runs first so the player already has its slot ID before it is parented,
        // subscribed and watched for readiness.
        AddPlayer(player);

        player.transform.SetParent(m_Players);
        player.OwnershipChange += DirtyOwnership;

        WaitForReadyServer(player);

        return player;
    }

    private void AddPlayer(SrGamePlayer _gamePlayer)
    {
        // Marks the slot IDs already in use and takes the lowest free one. Example: with IDs 0 and
        // 2 taken, the new player gets 1. If all four are taken, the player's ID is left as it
        // was.
        var slots = new bool[4];

        foreach (var player in m_AllPlayers)
        {
            slots[player.m_PlayerID] = true;
        }

        for (var slot = 0; slot < 4; slot++)
        {
            if (!slots[slot])
            {
                _gamePlayer.Networkm_PlayerID = slot;
                break;
            }
        }

        m_AllPlayers.Add(_gamePlayer);

        _gamePlayer.PlayerNameChange += OnPlayerNameChanged;

        PlayerAdded.SafeInvoke(_gamePlayer);
    }

    private void OnPlayerNameChanged()
    {
        PlayerNameChanged.SafeInvoke();
    }

    private void WaitForReadyServer(SrGamePlayer _gamePlayer)
    {
        this.DoWhenTrue(
            () => _gamePlayer == null || _gamePlayer.IsReady(),
            () =>
            {
                if (_gamePlayer != null)
                {
                    OnServerPlayerReady(_gamePlayer);
                }
            });
    }

    private void OnServerPlayerReady(SrGamePlayer _gamePlayer)
    {
        // The default controller is chosen after the player is ready, so the new player counts
        // among ReadyPlayers and can be chosen if no default exists yet.
        AssignDefaultController();
        AssignPlayerToFirstFreeAgent(_gamePlayer);
        NotifyReadyPlayerAdded(_gamePlayer);
    }

    private void NotifyReadyPlayerAdded(SrGamePlayer _gamePlayer)
    {
        ReadyPlayerAdded.SafeInvoke(_gamePlayer);
    }

    private void AssignDefaultController()
    {
        var defaultPlayer = GetDefaultController() as SrGamePlayer;
        if (defaultPlayer)
        {
            return;
        }

        // Prefers the host's local player as default controller and falls back to a random ready
        // player. With no ready players, nothing is assigned.
        if (ReadyPlayers.Any())
        {
            var localPlayer = ReadyPlayers.FirstOrDefault(_p => _p.isLocalPlayer);
            if (localPlayer)
            {
                localPlayer.SetDefaultController(true);
            }
            else
            {
                ReadyPlayers.RandomElement().SetDefaultController(true);
            }
        }
    }

    private void AssignPlayerToFirstFreeAgent(SrGamePlayer _gamePlayer)
    {
        if (_gamePlayer)
        {
            // Gives the player the first class in MpAgentSpawnOrder that has no owner. If every
            // class is owned, the player gets none.
            foreach (var agentClass in AgentAI.MpAgentSpawnOrder)
            {
                if (GetOwner(agentClass) == null)
                {
                    _gamePlayer.SetOwner(agentClass);
                    break;
                }
            }
        }
    }

    private void DirtyOwnership()
    {
        // Only sets a flag, so several ownership changes in one frame are handled by a single pass
        // in LateUpdate.
        m_OwneshipDirty = true;
    }

    public SrGamePlayer GetCurrentOwner(AgentAI.AgentClass _agentClass)
    {
        return m_AllPlayers.FirstOrDefault(_srGamePlayer => _srGamePlayer.IsOwner(_agentClass));
    }

    private void ReassignAgents()
    {
        // A requested class that is free goes to the player; a class the player already owns just
        // has its request cleared. A class owned by someone else keeps the request pending for a
        // later pass.
        foreach (var player in ReadyPlayers)
        {
            foreach (var agent in player.GetRequestedAgents())
            {
                var current = GetCurrentOwner(agent);
                if (current == null)
                {
                    player.SetOwner(agent);
                }
                else if (current == player)
                {
                    player.ClearAgentRequest(agent);
                }
            }
        }

        SpawnRequiredAgents();
    }

    private void SpawnRequiredAgents()
    {
        // Uses the position of a random live agent, or the world origin if there is none, to pick
        // the nearest active relay beacon.
        var startPosition = Vector3.zero;
        if (AgentAI.GetAgents().Count > 0)
        {
            var agent = AgentAI.GetAgents().RandomElement();
            var agentTransform = agent.transform;
            startPosition = agentTransform.position;
        }

        var relayBeacon = RelayBeaconManager.Get().GetClosestActiveBeacon(startPosition);
        if (relayBeacon)
        {
            foreach (var agentClass in AgentAI.MpAgentSpawnOrder)
            {
                // Spawns only classes that have an owner but no live agent. Each one is placed at
                // the beacon's best teleport point for its prefab and then gets the initial-spawn
                // RPC.
                if (GetOwner(agentClass) != null && AgentAI.GetAgent(agentClass) == null)
                {
                    if (relayBeacon)
                    {
                        var prefab = AIWorld.AgentPrefabs[agentClass];
                        var spawnPoint = relayBeacon.GetBestTeleportPointTransform(prefab.transform);
                        var agent = AgentAI.Spawn(prefab.gameObject, spawnPoint.position, spawnPoint.rotation);
                        agent.CallRpcInitialSpawn();
                    }
                }
            }
        }
        else
        {
            Debug.Log("Could not locate spawn point for new agent. First agent should be spawned with level spawn point.");
        }
    }

    public void OnRemovePlayer(SrGamePlayer _srGamePlayer)
    {
        // Also clears entries for players that were destroyed but never removed. Either kind of
        // removal marks ownership dirty, so their agents get reassigned. If RemovePlayer succeeds,
        // the null sweep is skipped for this call.
        if (RemovePlayer(_srGamePlayer) || m_AllPlayers.RemoveAll(_x => _x == null) > 0)
        {
            DirtyOwnership();
        }
    }

    private bool RemovePlayer(SrGamePlayer _srGamePlayer)
    {
        if (_srGamePlayer)
        {
            // Unsubscribes only while the object still exists; PlayerRemoved is raised only when
            // the player was really in the list and is still alive.
            _srGamePlayer.PlayerNameChange -= OnPlayerNameChanged;
        }

        var ret = m_AllPlayers.Remove(_srGamePlayer);
        if (ret && _srGamePlayer)
        {
            PlayerRemoved.SafeInvoke(_srGamePlayer);
        }

        return ret;
    }

    private void LateUpdate()
    {
        HandleOwnershipChange();
    }

    private void HandleOwnershipChange()
    {
        if (m_OwneshipDirty)
        {
            // Clients also get AiControllerChanged, but only the server reassigns and spawns
            // agents. The flag is cleared after this.
            if (IsServer())
            {
                ReassignAgents();
            }

            AiControllerChanged.SafeInvoke();
            m_OwneshipDirty = false;
        }
    }
}
