// Part of the engine stand-in: UnityEngine.Networking.HostTopology, a connection config and the
// number of connections a transport host takes. There is no transport to give them to.
namespace UnityEngine.Networking
{
	public class HostTopology
	{
		public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
		{
		}
	}
}
