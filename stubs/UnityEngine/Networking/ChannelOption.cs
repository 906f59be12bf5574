// Part of the engine stand-in: UnityEngine.Networking.ChannelOption, a per-channel setting of a
// connection.
namespace UnityEngine.Networking
{
	public enum ChannelOption
	{
		MaxPendingBuffers = 1,
	}
}
