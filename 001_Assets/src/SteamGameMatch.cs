/*
 * Holds a read-only description of a game server advertised through a Steam lobby and exposes it
 * to matchmaking code through IGameMatch getters. The constructor stores every value as given with
 * no checks; the only getters that convert anything are those for the network ID and the NAT GUID.
 * The static strings hold the parameter names for these values.
 */
using System;
using Steamworks;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;

public class SteamGameMatch : IGameMatch
{
    /// <summary>
    /// Static string fields, so every user reads the same spelling of each parameter name.
    /// </summary>
    public static readonly string ServerNameParam = "ServerName";
    public static readonly string ServerFlagsParam = "ServerFlags";
    public static readonly string ServerRelayPingParam = "RelayPing";
    public static readonly string ServerPlayerCountParam = "PlayerCount";
    public static readonly string ServerVersionParam = "ServerVersion";
    public static readonly string ServerAddressParam = "ServerAddress";
    public static readonly string ServerNetworkIdParam = "NetworkId";
    public static readonly string ServerInternalIp = "ServerInternalIp";
    public static readonly string ServerExternalIp = "ServerExternalIp";
    public static readonly string ServerNatGuid = "NatGuid";

    private readonly string m_ServerName;
    private readonly uint m_CurrentPlayers;
    private readonly uint m_MaxPlayers;
    private readonly int m_ServerFlags;
    /// <summary>
    /// The lobby ID also serves as the server ID, through its string form in GetServerId.
    /// </summary>
    private readonly CSteamID m_LobbyId;

    private readonly string m_ServerAddress;
    private readonly string m_ServerNetworkId;
    private readonly int m_RelayPing;
    private readonly Version m_Version;
    private readonly string m_InternalIp;
    private readonly string m_ExternalIp;
    private readonly string m_NatTraversalId;

    public SteamGameMatch(string _serverName, CSteamID _lobbyId, uint _currentPlayers, uint _maxPlayers, int _serverFlags, string _serverAddress, string _serverNetworkId, int _relayPing, Version _serverVersion, string _internalIp, string _externalIp, string _natTraversalId)
    {
        m_ServerName = _serverName;
        m_LobbyId = _lobbyId;
        m_CurrentPlayers = _currentPlayers;
        m_MaxPlayers = _maxPlayers;
        m_ServerFlags = _serverFlags;
        m_ServerAddress = _serverAddress;
        m_ServerNetworkId = _serverNetworkId;
        m_RelayPing = _relayPing;
        m_Version = _serverVersion;
        m_InternalIp = _internalIp;
        m_ExternalIp = _externalIp;
        m_NatTraversalId = _natTraversalId;
    }

    public string GetServerAddress()
    {
        return m_ServerAddress;
    }

    public NetworkID GetNetworkID()
    {
        // A null or empty ID gives NetworkID.Invalid. Any other text must parse as an unsigned
        // 64-bit number, or ulong.Parse throws.
        return string.IsNullOrEmpty(m_ServerNetworkId) ? NetworkID.Invalid : (NetworkID) ulong.Parse(m_ServerNetworkId);
    }

    public string GetServerName()
    {
        return m_ServerName;
    }

    public string GetServerId()
    {
        return m_LobbyId.ToString();
    }

    public uint GetCurrentPlayers()
    {
        return m_CurrentPlayers;
    }

    public uint GetMaxPlayers()
    {
        return m_MaxPlayers;
    }

    public int GetServerFlags()
    {
        return m_ServerFlags;
    }

    public CSteamID GetLobbyId()
    {
        return m_LobbyId;
    }

    public int GetRelayPing()
    {
        return m_RelayPing;
    }

    public Version GetServerVersion()
    {
        return m_Version;
    }

    public string GetInternalIp()
    {
        return m_InternalIp;
    }

    public string GetExternalIp()
    {
        return m_ExternalIp;
    }

    public NatGuid GetNatGuid()
    {
        // The stored traversal string is parsed again on every call rather than once in the
        // constructor.
        return NatGuidEnum.ParseNatGuid(m_NatTraversalId);
    }
}
