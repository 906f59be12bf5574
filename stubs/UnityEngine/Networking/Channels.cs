// Part of the engine stand-in: UnityEngine.Networking.Channels, the default channel ids.
namespace UnityEngine.Networking
{
	public class Channels
	{
		public const int DefaultReliable = 0;
	}
}
