// Part of the engine stand-in: UnityEngine.Networking.NetworkSystem.EmptyMessage, a message with no
// content (the client's "ready").
namespace UnityEngine.Networking.NetworkSystem
{
	public class EmptyMessage : MessageBase
	{
	}
}
