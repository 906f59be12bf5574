// Part of the engine stand-in: UnityEngine.Networking.NetworkManager, the component that starts and
// stops the server, the client or both (a host) and tells its subclass of each step through the
// engine's virtual callbacks, in the engine's order. A host's client is its own local client in this
// process; a client of another machine never connects, as there is no transport.
using System.Collections.Generic;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
	public class NetworkManager : MonoBehaviour
	{
		public static NetworkManager singleton;

		public int networkPort = 7777;
		public string networkAddress = "localhost";
		public int maxConnections = 4;
		public GameObject playerPrefab;
		public bool autoCreatePlayer = true;
		public List<GameObject> spawnPrefabs = new List<GameObject>();
		public LogFilter.FilterLevel logLevel = LogFilter.FilterLevel.Info;
		public NetworkClient client;
		public bool isNetworkActive;

		private readonly ConnectionConfig m_ConnectionConfig = new ConnectionConfig();

		public ConnectionConfig connectionConfig { get { return m_ConnectionConfig; } }

		private void Awake()
		{
			InitializeSingleton();
		}

		/// <summary>
		/// Only the first manager becomes singleton in this stub, and none is destroyed as a
		/// duplicate or kept across scene loads, as the engine's manager does by its
		/// dontDestroyOnLoad setting.
		/// </summary>
		private void InitializeSingleton()
		{
			if (singleton == null)
			{
				singleton = this;
			}
		}

		public bool StartServer()
		{
			InitializeSingleton();
			if (!NetworkServer.Listen(networkPort))
			{
				return false;
			}
			NetworkServer.RegisterHandler(MsgType.Connect, OnServerConnectInternal);
			NetworkServer.RegisterHandler(MsgType.Disconnect, OnServerDisconnectInternal);
			NetworkServer.RegisterHandler(MsgType.Ready, OnServerReadyMessageInternal);
			NetworkServer.RegisterHandler(MsgType.AddPlayer, OnServerAddPlayerMessageInternal);
			isNetworkActive = true;
			OnStartServer();
			return true;
		}

		public NetworkClient StartClient()
		{
			return StartClient(null);
		}

		public NetworkClient StartClient(MatchInfo matchInfo)
		{
			InitializeSingleton();
			isNetworkActive = true;
			client = new NetworkClient();
			RegisterClientMessages(client);
			if (matchInfo != null)
			{
				client.Connect(matchInfo);
			}
			else
			{
				client.Connect(networkAddress, networkPort);
			}
			NetworkClient started = client;
			OnStartClient(started);
			// In this stub the connect fails at once. FailConnect runs the client's disconnect
			// handler, so the default OnClientDisconnect has already called StopClient and cleared
			// client before the kept client is returned. The engine instead connects over its
			// transport.
			started.FailConnect();
			return started;
		}

		public virtual NetworkClient StartHost()
		{
			OnStartHost();
			if (StartServer())
			{
				NetworkClient localClient = ClientScene.ConnectLocalServer();
				client = localClient;
				RegisterClientMessages(localClient);
				OnStartClient(localClient);
				localClient.FinishLocalConnect();
				return localClient;
			}
			return null;
		}

		// The client's handlers, and the prefabs that the server may spawn: the player's and the listed ones.
		private void RegisterClientMessages(NetworkClient netClient)
		{
			netClient.RegisterHandler(MsgType.Connect, OnClientConnectInternal);
			netClient.RegisterHandler(MsgType.Disconnect, OnClientDisconnectInternal);
			if (playerPrefab != null)
			{
				ClientScene.RegisterPrefab(playerPrefab);
			}
			foreach (GameObject prefab in spawnPrefabs)
			{
				if (prefab != null)
				{
					ClientScene.RegisterPrefab(prefab);
				}
			}
		}

		public void StopHost()
		{
			OnStopHost();
			StopServer();
			StopClient();
		}

		public void StopServer()
		{
			if (!NetworkServer.active)
			{
				return;
			}
			OnStopServer();
			NetworkServer.Shutdown();
			isNetworkActive = false;
		}

		public void StopClient()
		{
			OnStopClient();
			if (client != null)
			{
				client.Shutdown();
				client = null;
			}
			ClientScene.DestroyAllClientObjects();
			isNetworkActive = false;
		}

		private void OnServerConnectInternal(NetworkMessage netMsg)
		{
			OnServerConnect(netMsg.conn);
		}

		private void OnServerDisconnectInternal(NetworkMessage netMsg)
		{
			NetworkServer.RemoveConnection(netMsg.conn);
			OnServerDisconnect(netMsg.conn);
		}

		private void OnServerReadyMessageInternal(NetworkMessage netMsg)
		{
			OnServerReady(netMsg.conn);
		}

		private void OnServerAddPlayerMessageInternal(NetworkMessage netMsg)
		{
			AddPlayerMessage msg = netMsg.ReadMessage<AddPlayerMessage>();
			OnServerAddPlayer(netMsg.conn, msg.playerControllerId);
		}

		private void OnClientConnectInternal(NetworkMessage netMsg)
		{
			OnClientConnect(netMsg.conn);
		}

		private void OnClientDisconnectInternal(NetworkMessage netMsg)
		{
			OnClientDisconnect(netMsg.conn);
		}

		public virtual void OnServerConnect(NetworkConnection conn)
		{
		}

		public virtual void OnServerDisconnect(NetworkConnection conn)
		{
			NetworkServer.DestroyPlayersForConnection(conn);
		}

		public virtual void OnServerReady(NetworkConnection conn)
		{
			NetworkServer.SetClientReady(conn);
		}

		public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
		{
			if (playerPrefab == null)
			{
				Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object.");
				return;
			}
			// The player always spawns at the origin here. The engine's manager uses a start
			// position when the scene has one.
			GameObject player = Instantiate(playerPrefab, Vector3.zero, Quaternion.identity);
			NetworkServer.AddPlayerForConnection(conn, player, playerControllerId);
		}

		public virtual void OnServerError(NetworkConnection conn, int errorCode)
		{
		}

		public virtual void OnClientConnect(NetworkConnection conn)
		{
			ClientScene.Ready(conn);
			if (autoCreatePlayer)
			{
				ClientScene.AddPlayer(conn, 0);
			}
		}

		public virtual void OnClientDisconnect(NetworkConnection conn)
		{
			StopClient();
		}

		public virtual void OnClientError(NetworkConnection conn, int errorCode)
		{
		}

		public virtual void OnStartHost()
		{
		}

		public virtual void OnStartServer()
		{
		}

		public virtual void OnStartClient(NetworkClient client)
		{
		}

		public virtual void OnStopServer()
		{
		}

		public virtual void OnStopClient()
		{
		}

		public virtual void OnStopHost()
		{
		}
	}
}
