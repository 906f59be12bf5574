// Part of the engine stand-in: the legacy Network and Ping of namespace UnityEngine (plain: there is no network, so
// there are no connections and a ping is never answered).
namespace UnityEngine
{
	public struct NetworkPlayer { }

	public static class Network
	{
		public static NetworkPlayer[] connections => new NetworkPlayer[0];
		public static int GetAveragePing(NetworkPlayer player) => -1;
	}

	public sealed class Ping
	{
		public Ping(string address) { }

		public bool isDone => false;
		public int time => -1;
	}
}
