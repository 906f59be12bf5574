// Part of the engine stand-in: UnityEngine.Networking.NetworkClient, a client of a server. There is no
// transport: connecting to an address or a match reaches no one and ends in a disconnect; only a
// host's own local client (ClientScene.ConnectLocalServer) connects, to the server of this process; what that
// server sends it is handled in the client's update, once a frame.
using System;
using System.Collections.Generic;
using UnityEngine.Networking.Match;

namespace UnityEngine.Networking
{
	public class NetworkClient
	{
		private static readonly List<NetworkClient> ms_Clients = new List<NetworkClient>();
		private static bool ms_IsActive;

		private Type m_NetworkConnectionClass = typeof(NetworkConnection);
		private readonly Dictionary<short, NetworkMessageDelegate> m_MessageHandlers = new Dictionary<short, NetworkMessageDelegate>();
		private NetworkConnection m_Connection;
		private bool m_Connected;
		private string m_ServerIp = string.Empty;
		private int m_ServerPort;
		private HostTopology m_HostTopology;

		public NetworkClient()
		{
			ms_Clients.Add(this);
		}

		public static bool active { get { return ms_IsActive; } }

		public bool isConnected { get { return m_Connected; } }

		public void SetNetworkConnectionClass<T>() where T : NetworkConnection
		{
			m_NetworkConnectionClass = typeof(T);
		}

		public bool Configure(HostTopology topology)
		{
			m_HostTopology = topology;
			return true;
		}

		public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
		{
			m_MessageHandlers[msgType] = handler;
		}

		public void Connect(string serverIp, int serverPort)
		{
			ms_IsActive = true;
			m_ServerIp = serverIp;
			m_ServerPort = serverPort;
		}

		public void Connect(MatchInfo matchInfo)
		{
			Connect(matchInfo.address, matchInfo.port);
		}

		private NetworkConnection NewConnection(string address, int hostId)
		{
			NetworkConnection conn = (NetworkConnection)Activator.CreateInstance(m_NetworkConnectionClass);
			conn.SetHandlers(m_MessageHandlers);
			conn.Initialize(address, hostId, 0, m_HostTopology);
			return conn;
		}

		// A remote server is never reached: the attempt ends as a lost connection.
		internal void FailConnect()
		{
			if (m_Connected)
			{
				return;
			}
			Debug.LogWarningFormat("NetworkClient: cannot connect to {0}:{1}, there is no network transport", m_ServerIp, m_ServerPort);
			m_Connection = NewConnection(m_ServerIp, -1);
			m_Connection.InvokeEvent(MsgType.Disconnect);
		}

		// The host's own client: its connection is paired with one on the server of this process.
		internal void ConnectLocal(NetworkConnection serverSide)
		{
			ms_IsActive = true;
			m_ServerIp = "localServer";
			m_Connection = NewConnection("localServer", 0);
			m_Connection.QueueIncoming();
			NetworkConnection.Pair(m_Connection, serverSide);
			NetworkServer.AddLocalClient(serverSide);
		}

		// The client's own connect message, run once its manager has been told the client started.
		internal void FinishLocalConnect()
		{
			if (m_Connection == null || m_Connection.peer == null)
			{
				return;
			}
			m_Connected = true;
			m_Connection.InvokeEvent(MsgType.Connect);
		}

		// Once a frame, between the scripts' Update and LateUpdate as in the engine, each client handles what reached it.
		internal static void UpdateClients()
		{
			foreach (NetworkClient client in ms_Clients.ToArray())
			{
				if (client.m_Connection != null)
				{
					client.m_Connection.HandleQueued();
				}
			}
		}

		public void Disconnect()
		{
			m_Connected = false;
			if (m_Connection != null)
			{
				if (m_Connection.peer != null)
				{
					NetworkServer.RemoveConnection(m_Connection.peer);
				}
				m_Connection.Drop();
			}
			ClientScene.HandleClientDisconnect(m_Connection);
		}

		public void Shutdown()
		{
			Disconnect();
			ms_Clients.Remove(this);
			if (ms_Clients.Count == 0)
			{
				ms_IsActive = false;
			}
		}
	}
}
