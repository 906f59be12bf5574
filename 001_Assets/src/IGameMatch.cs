/*
 * Read-only view of one discoverable match, giving its name, IDs, player counts, version,
 * addresses, relay ping and NAT details in one backend-neutral form.
 */
using System;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;

public interface IGameMatch
{
    string GetServerName();
    string GetServerId();
    uint GetCurrentPlayers();
    uint GetMaxPlayers();
    int GetServerFlags();
    string GetServerAddress();
    NetworkID GetNetworkID();
    int GetRelayPing();
    Version GetServerVersion();
    string GetInternalIp();
    string GetExternalIp();
    NatGuid GetNatGuid();
}
