// Part of the engine stand-in: the engine's destroy message, which tells a client that a spawned
// object is gone.
namespace UnityEngine.Networking.NetworkSystem
{
	internal class ObjectDestroyMessage : MessageBase
	{
		public NetworkInstanceId netId;

		public override void Deserialize(NetworkReader reader)
		{
			netId = reader.ReadNetworkId();
		}

		public override void Serialize(NetworkWriter writer)
		{
			writer.Write(netId);
		}
	}
}
