// Stand-in for NAT Traversal (an add-on to the engine's network manager that connects players behind routers:
// directly by their public and local addresses, by punching a hole through the router with a facilitator's help,
// or through a relay). There is no network to other machines here: the public address is never found, the
// facilitator never answers and a direct connection never gets through.
using UnityEngine.Networking;

namespace NATTraversal
{
	public class NetworkManager : UnityEngine.Networking.NetworkManager
	{
		public bool useUnityMatchmaking = true;
		public bool connectDirectly = true;
		public bool connectPunchthrough = true;
		public bool connectRelay = true;

		public NATHelper natHelper = new NATHelper();

		// This machine's public address, once fetched ("" when it could not be found).
		public string externalIP = "";
		public bool isDoneFetchingExternalIP;

		// The addresses of the host that a client connects to.
		public string hostExternalIP;
		public string hostInternalIP;

		// The client of the last direct connection attempt.
		public NetworkClient directClient;

		// The connection settings that the NAT connections use, made by initConfig.
		public HostTopology topo;

		public virtual void Start()
		{
			// No address service can be reached, so the fetch ends at once with no address.
			isDoneFetchingExternalIP = true;
		}

		public void initConfig()
		{
			topo = new HostTopology(connectionConfig, maxConnections);
		}

		// Connects a new client to the host's public address. No transport reaches another machine here, so the
		// client never gets connected.
		public void directConnect(string externalAddress, string internalAddress)
		{
			hostExternalIP = externalAddress;
			hostInternalIP = internalAddress;
			directClient = new NetworkClient();
			directClient.Configure(topo);
			directClient.Connect(externalAddress, networkPort);
		}

		// Asks the facilitator to punch a hole through the routers to the host with that id; the answer comes to
		// OnHolePunchedClient. The facilitator is never reached here, so the answer is that no hole was punched.
		public void punchThroughToHost(ulong hostGuid)
		{
			OnHolePunchedClient(0, 0, false);
		}

		public virtual void OnDoneConnectingToFacilitator(ulong guid)
		{
		}

		public virtual void OnHolePunchedClient(int natListenPort, int natConnectPort, bool success)
		{
		}

		// Reads the host's addresses and facilitator id from a match name; this form of the name carries none.
		public virtual bool ParseConnectionInfoFromMatchName(string matchName, out string externalIp, out string internalIp, out ulong guid)
		{
			externalIp = "";
			internalIp = "";
			guid = 0;
			return false;
		}
	}
}
