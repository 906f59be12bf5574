// Part of the engine stand-in: UnityEngine.Networking.NetworkDiscovery, finding games on the local
// network by broadcast. There is no transport: broadcasting reaches no one and listening hears no
// broadcast, so OnReceivedBroadcast is never called.
namespace UnityEngine.Networking
{
	public class NetworkDiscovery : MonoBehaviour
	{
		public int broadcastInterval = 1000;
		public string broadcastData = "HELLO";
		public bool showGUI = true;
		public bool useNetworkManager = true;

		private bool m_IsServer;
		private bool m_IsClient;
		private bool m_Initialized;

		public bool running { get { return m_IsServer || m_IsClient; } }
		public bool isServer { get { return m_IsServer; } }
		public bool isClient { get { return m_IsClient; } }

		public bool Initialize()
		{
			m_Initialized = true;
			return true;
		}

		public bool StartAsClient()
		{
			if (!m_Initialized || running)
			{
				return false;
			}
			m_IsClient = true;
			return true;
		}

		public bool StartAsServer()
		{
			if (!m_Initialized || running)
			{
				return false;
			}
			m_IsServer = true;
			return true;
		}

		public void StopBroadcast()
		{
			m_IsServer = false;
			m_IsClient = false;
			m_Initialized = false;
		}

		public virtual void OnReceivedBroadcast(string fromAddress, string data)
		{
		}
	}
}
