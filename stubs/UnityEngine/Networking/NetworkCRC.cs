// Part of the engine stand-in: UnityEngine.Networking.NetworkCRC, the table of networked behaviours
// that a server and a remote client compare on connect. No remote client connects here, so nothing
// is compared.
namespace UnityEngine.Networking
{
	public class NetworkCRC
	{
		public static void RegisterBehaviour(string name, int channel)
		{
		}
	}
}
