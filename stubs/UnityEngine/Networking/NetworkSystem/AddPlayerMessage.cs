// Part of the engine stand-in: UnityEngine.Networking.NetworkSystem.AddPlayerMessage, a client's
// request that the server add a player object for it under a player controller id.
namespace UnityEngine.Networking.NetworkSystem
{
	public class AddPlayerMessage : MessageBase
	{
		public short playerControllerId;

		public override void Deserialize(NetworkReader reader)
		{
			playerControllerId = (short)reader.ReadUInt16();
		}

		public override void Serialize(NetworkWriter writer)
		{
			writer.Write((ushort)playerControllerId);
		}
	}
}
