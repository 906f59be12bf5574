/*
 * Builds one game-server listing with random contents and returns it through the IGameMatch
 * getters. The constructor draws an id, a name, player counts, option flags and a version once, so
 * every getter returns the same values for the life of the object. The caller sets the public
 * address field after construction. The port is fixed, and the network, ping, IP and NAT getters
 * return defaults.
 */
using System;
using UnityEngine;
using UnityEngine.Internal;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;
using Random = UnityEngine.Random;

public class FakeGameMatch : IGameMatch
{

    public string m_ServerName;
    public string m_ServerAddress;

    private readonly uint m_MaxPlayers;
    private readonly uint m_CurrentPlayers;
    private readonly int m_ServerFlags;
    protected readonly string m_Id;
    private Version m_Version;

    public FakeGameMatch()
    {
        // This must come before the id is drawn, because the field itself is declared further down
        // and would otherwise still be 0. The int overload excludes its upper bound, so ids run
        // from 0 to 99.
        m_MaxServers = 100;
        m_Id = Random.Range(0, m_MaxServers).ToString();
        // The int overload with (2, 5) yields 2, 3 or 4.
        m_MaxPlayers = (uint)Random.Range(2, 5); ;
        // The float overload is used with max + 1 so that truncation to uint spreads counts from 0
        // up to the maximum. For example, 3.7 becomes 3.
        m_CurrentPlayers = (uint)Random.Range(0f, m_MaxPlayers + 1);
        m_ServerName = string.Format("{0} - {1}", IdentityManager.RandomFirstName(), m_Id);
        // Flags start at zero, and each Utils.Set call below writes one option into this field by
        // ref, using a random condition.
        m_ServerFlags = 0;
        Utils.Set((int)ServerOptions.HasFriendlyFire, Random.value > 0.5, ref m_ServerFlags);
        Utils.Set((int)ServerOptions.HasDynamicTeams, Random.value > 0.5, ref m_ServerFlags);
        Utils.Set((int)ServerOptions.HasEconomy, Random.value > 0.5, ref m_ServerFlags);
        Utils.Set((int)ServerOptions.HasDebris, Random.value > 0.5, ref m_ServerFlags);
        // Tabletop is set only when Random.value exceeds 0.8, so roughly one listing in five has
        // it.
        Utils.Set((int)ServerOptions.HasTabletop, Random.value > 0.8, ref m_ServerFlags);
        // Matches the running version except that Range(0, 2) adds 0 or 1 to the minor number, so
        // about half of the listings report a newer minor version.
        m_Version = new Version(Manager.Version.Major, Manager.Version.Minor + Random.Range(0, 2), Manager.Version.Build, Manager.Version.Revision);
    }

    public int m_MaxServers;

    public string GetServerName()
    {
        return m_ServerName;
    }

    public int GetServerPort()
    {
        return 7777;
    }

    public string GetServerId()
    {
        return m_Id;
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

    public string GetServerAddress()
    {
        return m_ServerAddress;
    }

    public NetworkID GetNetworkID()
    {
        return default(NetworkID);
    }

    public int GetRelayPing()
    {
        return 0;
    }

    public Version GetServerVersion() { return m_Version; }

    public string GetInternalIp()
    {
        return null;
    }

    public string GetExternalIp()
    {
        return null;
    }

    public NatGuid GetNatGuid()
    {
        return NatGuid.None;
    }
}
