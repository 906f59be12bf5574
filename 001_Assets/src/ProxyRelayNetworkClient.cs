using UnityEngine.Networking;
using UnityEngine.Networking.Types;

/// <summary>
/// Represent a NetworkClient connection for proxy server (for relay TCP/UDP traffic)
/// </summary>
public class ProxyRelayNetworkClient : NetworkClient
{
	private readonly NetworkConnection m_ExternalConnection;

	private ulong m_NodeId;

	public ProxyRelayNetworkClient(NetworkConnection _networkConnection)
	{
		m_ExternalConnection = _networkConnection;
	}

	public NetworkConnection ExternalConnection
	{
		get
		{
			return m_ExternalConnection;
		}
	}

	public NodeID NodeId
	{
		get
		{
			// The stored value is truncated to 32 bits by the setter, so larger node IDs do not
			// round-trip.
			return (NodeID)m_NodeId;
		}

		set
		{
			m_NodeId = (uint)value;
		}
	}
}
