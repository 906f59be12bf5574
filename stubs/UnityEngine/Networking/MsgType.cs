// Part of the engine stand-in: UnityEngine.Networking.MsgType, the engine's own message type ids.
namespace UnityEngine.Networking
{
	public class MsgType
	{
		public const short ObjectDestroy = 1;
		public const short Rpc = 2;
		public const short ObjectSpawn = 3;
		public const short Command = 5;
		public const short SyncList = 9;
		public const short Connect = 32;
		public const short Disconnect = 33;
		public const short Ready = 35;
		public const short AddPlayer = 37;
	}
}
