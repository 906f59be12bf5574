// Part of the engine stand-in: UnityEngine.Networking.MessageBase, a network message that writes
// itself to a NetworkWriter and reads itself back from a NetworkReader.
namespace UnityEngine.Networking
{
	public abstract class MessageBase
	{
		public virtual void Deserialize(NetworkReader reader)
		{
		}

		public virtual void Serialize(NetworkWriter writer)
		{
		}
	}
}
