/*
 * Describes a game server reached directly by host and port as an IGameMatch. Every value is fixed
 * when the object is built. GetServerId and GetServerAddress both format host and port through
 * NetworkUtils.ToNetworkString. Values with no meaning for a direct connection return fixed
 * placeholders: an invalid network ID, no NAT guid, null IPs and zero ping. ParseAddress builds a
 * match from typed text, and LocalHostMatch is a ready entry for the local machine.
 */
using System;
using Assets.Standard_Assets.Scripts.Utility_Scripts;
using UnityEngine.Networking.Types;

namespace Assets.Scripts.Multiplayer
{
    public class TcpIpGameMatch : IGameMatch
    {
        /// <summary>
        /// Shared with SrNetworkManager, so parsed addresses that carry no port and the localhost
        /// entry both fall back to SrNetworkManager.DefaultPort.
        /// </summary>
        public static readonly int DefaultPort = SrNetworkManager.DefaultPort;

        private readonly string m_IpAddress;
        private readonly int m_Port;
        private readonly string m_ServerName;
        private readonly int m_MaxPlayers;
        private readonly int m_CurrentPlayers;
        private readonly int m_ServerFlags;
        private readonly Version m_ServerVersion;

        public TcpIpGameMatch(string _address, int _port, int _currentPlayers, int _maxPlayers, string _serverName, int _serverFlags, Version _serverVersion)
        {
            m_IpAddress = _address;
            m_Port = _port;
            m_MaxPlayers = _maxPlayers;
            m_CurrentPlayers = _currentPlayers;
            m_ServerName = _serverName;
            m_ServerFlags = _serverFlags;
            m_ServerVersion = _serverVersion;
        }
        
        /// <summary>
        /// Static initializers run in text order, so DefaultPort is already set here. The user's
        /// debug server name and Manager.Version are read once, when the type is initialized. The
        /// entry reports 0 of 4 players.
        /// </summary>
        public static readonly TcpIpGameMatch LocalHostMatch =
            new TcpIpGameMatch("localhost", DefaultPort, 0, 4, DebugOptions.GetUser().m_MPServerName, 0,
                Manager.Version);

        public static TcpIpGameMatch ParseAddress(string _address)
        {
            string ip;
            int port;
            // DefaultPort is passed as the fallback port for text that names only a host.
            NetworkUtils.ParseNetworkAddress(_address, out ip, out port, DefaultPort);
            // A typed address has no known player counts, so current is 0 and max is int.MaxValue
            // (2147483647 after the uint cast in GetMaxPlayers). The raw text serves as the
            // display name.
            return new TcpIpGameMatch(ip, port, 0, int.MaxValue, _address, 0, Manager.Version);
        }

        public string IpAddress
        {
            get { return m_IpAddress; }
        }

        public int Port
        {
            get { return m_Port; }
        }

        public string GetServerName()
        {
            return m_ServerName;
        }

        /// <summary>
        /// The ID is the formatted address, so two entries for the same host and port share one ID.
        /// </summary>
        public string GetServerId()
        {
            return GetFullAddress();
        }

        public uint GetCurrentPlayers()
        {
            return (uint)m_CurrentPlayers;
        }

        public uint GetMaxPlayers()
        {
            return (uint) m_MaxPlayers;
        }

        public int GetServerFlags()
        {
            return m_ServerFlags;
        }

        public string GetServerAddress()
        {
            return GetFullAddress();
        }

        /// <summary>
        /// No relay network ID exists for an address-based match.
        /// </summary>
        public NetworkID GetNetworkID()
        {
            return NetworkID.Invalid;
        }

        public int GetRelayPing()
        {
            return 0; //We don't know and we don't want the match browser to complain
        }

        public Version GetServerVersion()
        {
            return m_ServerVersion;
        }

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

        private string GetFullAddress()
        {
            return NetworkUtils.ToNetworkString(IpAddress, m_Port);
        }
    }
}
