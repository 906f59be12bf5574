// Part of the engine stand-in: UnityEngine.Networking.ConnectionConfig, the transport settings of a
// connection. Kept as values only: there is no transport.
namespace UnityEngine.Networking
{
	public class ConnectionConfig
	{
		public bool IsAcksLong { get; set; }
		public ushort MaxSentMessageQueueSize { get; set; } = 128;
		public byte NetworkDropThreshold { get; set; } = 5;
	}
}
