/*
 * Lists the match discovery backends and the contract each one meets: it reports found servers
 * through a callback, filters by name, measures ping into a ValueWrapper, and refreshes.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using Action = System.Action;

public enum GameDiscoveryServiceType
{
    None,
    SimpleLan,
    Fake,
    Unity,
    Steam
}


public interface IGameDiscoveryService
{
    Action<IGameMatch> GameServerFound { get; set; }

    void SetServerNameFilter(string serverName);
    Coroutine DoGetPing(IGameMatch gameMatch, int timeoutMs, ValueWrapper<int> pingResult);

    bool IsListening();
    void Refresh();

}
