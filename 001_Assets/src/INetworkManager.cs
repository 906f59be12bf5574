/*
 * Facade over multiplayer networking: hosting, client connection, match selection, discovery
 * services per backend, Steam lobbies, relay ping and player naming. Long operations return
 * Coroutine handles and hand back results through ValueWrapper arguments, not return values.
 * Action properties publish client disconnect, multiplayer-active and host-started changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Steamworks;

public interface INetworkManager
{
    INetworkPlayerManager PlayerManager { get; }
    string networkAddress { get; }
    int networkPort { get; set; }

    bool IsNetworkActive { get; }
	GameObject GetPrefabByName(string _name);
    bool ClientSceneReady { get; }

    Action ClientDisconnect { get; set; }
    Action<bool> MultiplayerActive { get; set; }
    Action<bool> HostStarted { get; set; }
	
	int OutgoingBps { get; }

    Coroutine DoStartHost();
    Coroutine DoStopHost();
    /// <summary>
    /// Connection success is written to _connectionResult; the optional _abortFunc defaults to
    /// null.
    /// </summary>
    Coroutine DoClientConnect(ValueWrapper<bool> _connectionResult, Func<bool> _abortFunc = null);

    /// <summary>
    /// Discovery services are keyed by GameDiscoveryServiceType, and GetGameDiscoveryService looks
    /// one up by type.
    /// </summary>
    Dictionary<GameDiscoveryServiceType, IGameDiscoveryService> GameDiscoveryServices { get; }
    void SetMatch(IGameMatch _gameMatch);
    IGameMatch GetMatch();
    void StopClient();
    IGameDiscoveryService GetGameDiscoveryService(GameDiscoveryServiceType _serviceType);
    bool IsMultiplayerActive();
    bool IsMultiplayerServer();
	bool IsMultiplayerClient();
    bool IsServerActive();
    void SetPlayerName(string _playerName);


    bool UsingRelayServer();

    Coroutine DoFindSteamMatch(ulong _lobbyId, ValueWrapper<IGameMatch> _matchValue);
    int GetRelayPing();
    /// <summary>
    /// Ping can be measured against an IGameMatch or against a raw server address; both overloads
    /// take a millisecond timeout.
    /// </summary>
    Coroutine DoGetPing(IGameMatch _gameMatch, int _timeoutMs,  ValueWrapper<int> _pingResult);

    Coroutine DoGetPing(string _serverAddress, int _timeoutMs, ValueWrapper<int> _pingResult);
    void StartRelayServerPing();
    void StopRelayServerPing();
    string TryGetDefaultPlayerName(string _defaultName);
    void LeaveSteamLobby();
    Coroutine DoJoinSteamLobby(CSteamID _steamLobbyId);
    Coroutine DoPublishGame();
    void DisableNewConnections();
    Coroutine DoWaitForNetworkDeactivation();
}
