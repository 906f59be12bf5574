// Part of the engine stand-in: UnityEngine.Networking.NetworkConnection, one end of a connection
// between a server and a client. There is no transport to other machines: only the in-process pair
// that joins a host's server to its own local client carries bytes. A message is framed by
// NetworkWriter (length, type, content), handed to the other end and read there with NetworkReader,
// then given to the handler registered for its type: at once on the server, while the host's own client
// queues what its server sends and handles it in its next update (NetworkClient.UpdateClients), as the engine's
// local client does.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public class NetworkConnection
	{
		public int hostId = -1;
		public int connectionId = -1;
		public bool isReady;
		public string address;

		private readonly List<PlayerController> m_PlayerControllers = new List<PlayerController>();
		private Dictionary<short, NetworkMessageDelegate> m_MessageHandlers = new Dictionary<short, NetworkMessageDelegate>();
		private NetworkConnection m_Peer;
		private List<KeyValuePair<byte[], int>> m_Queued;

		public List<PlayerController> playerControllers { get { return m_PlayerControllers; } }

		public bool isConnected { get { return hostId != -1; } }

		public virtual void Initialize(string networkAddress, int networkHostId, int networkConnectionId, HostTopology hostTopology)
		{
			address = networkAddress;
			hostId = networkHostId;
			connectionId = networkConnectionId;
		}

		// There are no transport channels to configure.
		public bool SetChannelOption(int channelId, ChannelOption option, int value)
		{
			return false;
		}

		internal void SetHandlers(Dictionary<short, NetworkMessageDelegate> handlers)
		{
			m_MessageHandlers = handlers;
		}

		// Joins two connections of this process so that what one sends the other receives.
		internal static void Pair(NetworkConnection a, NetworkConnection b)
		{
			a.m_Peer = b;
			b.m_Peer = a;
		}

		internal NetworkConnection peer { get { return m_Peer; } }

		// The host's own client's end: what reaches it waits for the client's update.
		internal void QueueIncoming()
		{
			m_Queued = new List<KeyValuePair<byte[], int>>();
		}

		// Handles what was queued before this update; what these handlers bring waits for the next one.
		internal void HandleQueued()
		{
			if (m_Queued == null || m_Queued.Count == 0)
			{
				return;
			}
			List<KeyValuePair<byte[], int>> due = m_Queued;
			m_Queued = new List<KeyValuePair<byte[], int>>();
			foreach (KeyValuePair<byte[], int> message in due)
			{
				TransportReceive(message.Key, message.Key.Length, message.Value);
			}
		}

		public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
		{
			m_MessageHandlers[msgType] = handler;
		}

		internal void SetPlayerController(PlayerController player)
		{
			while (player.playerControllerId >= m_PlayerControllers.Count)
			{
				m_PlayerControllers.Add(new PlayerController());
			}
			m_PlayerControllers[player.playerControllerId] = player;
		}

		public virtual bool Send(short msgType, MessageBase msg)
		{
			return SendByChannel(msgType, msg, Channels.DefaultReliable);
		}

		public virtual bool SendByChannel(short msgType, MessageBase msg, int channelId)
		{
			NetworkWriter writer = new NetworkWriter();
			writer.StartMessage(msgType);
			msg.Serialize(writer);
			writer.FinishMessage();
			return SendWriter(writer, channelId);
		}

		public virtual bool SendWriter(NetworkWriter writer, int channelId)
		{
			return SendBytes(writer.AsArray(), writer.Position, channelId);
		}

		// Only an in-process pair delivers; with no transport anything else is not sent.
		public virtual bool SendBytes(byte[] bytes, int numBytes, int channelId)
		{
			if (m_Peer == null)
			{
				return false;
			}
			byte[] copy = new byte[numBytes];
			System.Array.Copy(bytes, copy, numBytes);
			if (m_Peer.m_Queued != null)
			{
				m_Peer.m_Queued.Add(new KeyValuePair<byte[], int>(copy, channelId));
				return true;
			}
			m_Peer.TransportReceive(copy, numBytes, channelId);
			return true;
		}

		// Splits the bytes into messages (ushort length, short type, content) and runs each one's handler.
		internal void TransportReceive(byte[] bytes, int numBytes, int channelId)
		{
			NetworkReader reader = new NetworkReader(bytes, numBytes);
			while (reader.Position < numBytes)
			{
				ushort size = reader.ReadUInt16();
				short msgType = reader.ReadInt16();
				InvokeHandler(msgType, new NetworkReader(reader.ReadBytes(size)), channelId);
			}
		}

		internal bool InvokeHandler(short msgType, NetworkReader reader, int channelId)
		{
			NetworkMessageDelegate handler;
			if (!m_MessageHandlers.TryGetValue(msgType, out handler))
			{
				if (LogFilter.logWarn)
				{
					Debug.LogWarning("Unknown message ID " + msgType + " connId:" + connectionId);
				}
				return false;
			}
			handler(new NetworkMessage { msgType = msgType, conn = this, reader = reader, channelId = channelId });
			return true;
		}

		// A connect or disconnect, which carries no content.
		internal void InvokeEvent(short msgType)
		{
			InvokeHandler(msgType, new NetworkReader(new byte[0]), Channels.DefaultReliable);
		}

		// Ends the connection: its own disconnect handler runs, as on the transport's disconnect event, and the
		// other end of an in-process pair is told too.
		public void Disconnect()
		{
			NetworkConnection peer = m_Peer;
			bool connected = isConnected;
			Drop();
			if (peer != null)
			{
				peer.InvokeEvent(MsgType.Disconnect);
			}
			if (peer != null || connected)
			{
				InvokeEvent(MsgType.Disconnect);
			}
		}

		// Ends the connection at both ends of an in-process pair without telling any handler, as when
		// the server or client of this process shuts down; what was queued is not handled.
		internal void Drop()
		{
			isReady = false;
			hostId = -1;
			m_Queued?.Clear();
			if (m_Peer != null)
			{
				m_Peer.isReady = false;
				m_Peer.hostId = -1;
				m_Peer.m_Queued?.Clear();
				m_Peer.m_Peer = null;
				m_Peer = null;
			}
		}

		public override string ToString()
		{
			return string.Format("hostId: {0} connectionId: {1} isReady: {2}", hostId, connectionId, isReady);
		}
	}
}
