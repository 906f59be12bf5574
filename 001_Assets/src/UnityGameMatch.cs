/*
 * Wraps a Unity matchmaking MatchDesc as an IGameMatch and carries extra server details packed
 * into the match name. EncodeMatchName joins name, flags, ping, version, internal IP, external IP
 * and NAT guid with commas, replacing any comma inside a value with an underscore. ParseServerName
 * reads the same fields back by position. Player counts and the network ID come from the
 * MatchDesc.
 */
using UnityEngine;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;
using System;
using Assets.Standard_Assets.Scripts.Utility_Scripts;

public class UnityGameMatch : IGameMatch
{
    /// <summary>
    /// EncodeMatchName rejects any encoded name longer than this.
    /// </summary>
    public const int MaxNameLen = 256;
    private const char Delim = ',';
    private const char DelimReplacement = '_'; //Value to replace any Delim when inserting strings into matchmaking server records

    private readonly MatchDesc m_MatchDesc;
    private string m_PublicMatchName;
    private int m_ServerFlags;
    private int m_RelayPing;
    private Version m_ServerVersion = Manager.VersionNone;
    private NatGuid m_NatUid;
    private string m_HostExternalIp;
    private string m_HostInternalIp;

    public UnityGameMatch(MatchDesc _response)
    {
        m_MatchDesc = _response;
        ParseServerName(m_MatchDesc.name);
    }

    /// <summary>
    /// Holds no MatchDesc, so only the values parsed from the name are filled in.
    /// </summary>
    public UnityGameMatch(string _matchName)
    {
        m_MatchDesc = null;
        ParseServerName(_matchName);
    }

    /// <summary>
    /// Builds a placeholder from a bare network ID: the largest max size and the display name
    /// "NetworkId=&lt;id&gt;", since no encoded name exists. Flags, ping and version keep their
    /// defaults.
    /// </summary>
    private UnityGameMatch(ulong _matchid)
    {
        m_MatchDesc = new MatchDesc();
        MatchDesc.networkId = (NetworkID) _matchid;
        m_MatchDesc.maxSize = int.MaxValue;
        m_PublicMatchName = string.Format("NetworkId={0}", _matchid);
    }

    public MatchDesc MatchDesc
    {
        get { return m_MatchDesc; }
    }

    public static UnityGameMatch ParseUnityGameMatch(string _matchId)
    {
        ulong networkId;
        // Text that is not an unsigned integer, such as "-5" or an empty string, returns null.
        if (ulong.TryParse(_matchId, out networkId))
        {
            return new UnityGameMatch(networkId);
        }
        else
        {
            Debug.LogErrorFormat("Could not parse unity match id {0}", _matchId);
            return null;
        }
    }

    private void ParseServerName(string _serverName)
    {
        var strings = _serverName.Split(Delim);
        if (strings.Length > 1)
        {
            m_PublicMatchName = strings[0];
            // A failed parse leaves the field at 0.
            int.TryParse(strings[1], out m_ServerFlags);
        }
        if (strings.Length > 2)
        {
            int.TryParse(strings[2], out m_RelayPing);
        }
        if (strings.Length > 3)
        {
            Utils.TryParseVersion(strings[3], out m_ServerVersion, Manager.VersionNone);
        }
        if (strings.Length > 4)
        {
            m_HostInternalIp = strings[4];
        }
        if (strings.Length > 5)
        {
            m_HostExternalIp = strings[5];
        }
        if (strings.Length > 6)
        {
            m_NatUid = NatGuidEnum.ParseNatGuid(strings[6]);
        }
    }

    public static string EncodeMatchName(string _serverName, int _serverFlags, int _ping, Version _version, NatGuid _natGuid, string _internalIp, string _externalIp)
    {
        string encoded = NetworkUtils.ToDelimitedString(Delim, DelimReplacement, _serverName, _serverFlags.ToString(),
                _ping.ToString(), _version.ToString(4), _internalIp, _externalIp, _natGuid.ToString()); 
        // Returns null so the caller cannot use the name; nothing is truncated.
        if (encoded.Length > MaxNameLen)
        {
            Debug.LogErrorFormat("Encoded match name {0} exceeds maximum length of {1} characters", encoded, MaxNameLen);
            return null;
        }
        return encoded;
    }

    public string GetServerName()
    {
        return m_PublicMatchName;
    }

    public string GetServerId()
    {
        return GetNetworkID().ToString();
    }

    public uint GetCurrentPlayers()
    {
        return (uint) m_MatchDesc.currentSize;
    }

    public uint GetMaxPlayers()
    {
        // Reports one less than the descriptor's max size, so maxSize 5 gives 4.
        return (uint) (m_MatchDesc.maxSize-1); 
    }

    public int GetServerFlags()
    {
        return m_ServerFlags;
    }

    public string GetServerAddress()
    {
        // No direct address is kept for these matches.
        return null;
    }

    public NetworkID GetNetworkID()
    {
        return MatchDesc.networkId;
    }

    public int GetRelayPing()
    {
        return m_RelayPing;
    }

    public Version GetServerVersion()
    {
        return m_ServerVersion;
    }

    public string GetInternalIp()
    {
        return m_HostInternalIp;
    }

    public string GetExternalIp()
    {
        return m_HostExternalIp;
    }

    public NatGuid GetNatGuid()
    {
        return m_NatUid;
    }
}
