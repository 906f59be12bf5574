// Part of the engine stand-in: UnityEngine.Networking.NetworkServer, the server of this process.
// There is no transport: the server listens for no one outside; its connections are the host's own
// local client (connection id 0), joined in the same process, and those added from outside
// (AddExternalConnection). Spawning gives an object its net id, registers it and tells the ready
// clients; commands from the client run on the server's objects through the registered handlers.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
	public class NetworkServer
	{
		private static bool ms_Active;
		private static bool ms_LocalClientActive;
		private static uint ms_NextNetworkId = 1;
		private static NetworkConnection ms_LocalConnection;
		private static readonly List<NetworkConnection> ms_Connections = new List<NetworkConnection>();
		private static readonly Dictionary<short, NetworkMessageDelegate> ms_MessageHandlers = new Dictionary<short, NetworkMessageDelegate>();
		private static readonly Dictionary<NetworkInstanceId, NetworkIdentity> ms_Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();

		public static bool active { get { return ms_Active; } }
		public static bool localClientActive { get { return ms_LocalClientActive; } }
		public static ReadOnlyCollection<NetworkConnection> connections { get { return ms_Connections.AsReadOnly(); } }

		// No transport: listening only starts the server of this process.
		public static bool Listen(int serverPort)
		{
			ms_Active = true;
			ms_MessageHandlers[MsgType.Command] = OnCommandMessage;
			return true;
		}

		public static void RegisterHandler(short msgType, NetworkMessageDelegate handler)
		{
			ms_MessageHandlers[msgType] = handler;
		}

		// The server's end of the host's own client; the connect handler runs at once.
		internal static void AddLocalClient(NetworkConnection localConnection)
		{
			localConnection.Initialize("localClient", 0, 0, null);
			ms_LocalConnection = localConnection;
			ms_LocalClientActive = true;
			AddExternalConnection(localConnection);
		}

		// A connection that came in by another way than the server's own listening (the engine's accepting one
		// does the same): it takes the server's handlers and its connect handler runs. Its id must be free.
		public static bool AddExternalConnection(NetworkConnection conn)
		{
			if (conn.connectionId < 0 || ms_Connections.Exists(c => c.connectionId == conn.connectionId))
			{
				return false;
			}
			conn.SetHandlers(ms_MessageHandlers);
			ms_Connections.Add(conn);
			conn.InvokeEvent(MsgType.Connect);
			return true;
		}

		internal static void RemoveConnection(NetworkConnection conn)
		{
			ms_Connections.Remove(conn);
			if (conn == ms_LocalConnection)
			{
				ms_LocalConnection = null;
				ms_LocalClientActive = false;
			}
		}

		public static GameObject FindLocalObject(NetworkInstanceId netId)
		{
			NetworkIdentity identity;
			if (ms_Objects.TryGetValue(netId, out identity) && identity != null)
			{
				return identity.gameObject;
			}
			return null;
		}

		public static void Spawn(GameObject obj)
		{
			if (!ms_Active)
			{
				Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server.");
				return;
			}
			NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
			if (identity == null)
			{
				Debug.LogError("SpawnObject " + obj + " has no NetworkIdentity. Please add a NetworkIdentity to " + obj);
				return;
			}
			if (!identity.netId.IsEmpty())
			{
				return;
			}
			NetworkInstanceId netId = new NetworkInstanceId(ms_NextNetworkId++);
			ms_Objects[netId] = identity;
			identity.OnStartServer(netId);
			foreach (NetworkConnection conn in ms_Connections.ToArray())
			{
				if (conn.isReady)
				{
					SendSpawnMessage(identity, conn);
				}
			}
		}

		private static void SendSpawnMessage(NetworkIdentity identity, NetworkConnection conn)
		{
			if (conn == ms_LocalConnection)
			{
				ClientScene.SetLocalObject(identity, conn.peer);
				return;
			}
			ObjectSpawnMessage msg = new ObjectSpawnMessage { netId = identity.netId, assetId = identity.assetId };
			conn.Send(MsgType.ObjectSpawn, msg);
		}

		public static void Destroy(GameObject obj)
		{
			NetworkIdentity identity = obj != null ? obj.GetComponent<NetworkIdentity>() : null;
			if (identity == null || identity.netId.IsEmpty() || !ms_Objects.ContainsKey(identity.netId))
			{
				return;
			}
			ms_Objects.Remove(identity.netId);
			ObjectDestroyMessage msg = new ObjectDestroyMessage { netId = identity.netId };
			foreach (NetworkConnection conn in ms_Connections.ToArray())
			{
				if (conn == ms_LocalConnection)
				{
					ClientScene.RemoveLocalObject(identity.netId);
				}
				else if (conn.isReady)
				{
					conn.Send(MsgType.ObjectDestroy, msg);
				}
			}
			identity.OnNetworkDestroy();
			Object.Destroy(obj);
		}

		public static void DestroyPlayersForConnection(NetworkConnection conn)
		{
			foreach (PlayerController player in conn.playerControllers)
			{
				if (player.gameObject != null)
				{
					Destroy(player.gameObject);
				}
			}
			conn.playerControllers.Clear();
		}

		// The player object goes to the connection under its controller id and is spawned; on the host's
		// own client it becomes that client's local player.
		public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
		{
			NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
			if (identity == null)
			{
				Debug.LogError("AddPlayer: playerGameObject has no NetworkIdentity. Please add a NetworkIdentity to " + player);
				return false;
			}
			PlayerController controller = new PlayerController(player, playerControllerId);
			conn.SetPlayerController(controller);
			identity.SetConnectionToClient(conn);
			Spawn(player);
			if (conn == ms_LocalConnection)
			{
				identity.SetLocalPlayer();
				ClientScene.localPlayers.Add(controller);
			}
			return true;
		}

		// A ready client is told of every object already spawned.
		public static void SetClientReady(NetworkConnection conn)
		{
			if (conn.isReady)
			{
				return;
			}
			conn.isReady = true;
			foreach (NetworkIdentity identity in new List<NetworkIdentity>(ms_Objects.Values))
			{
				if (identity != null)
				{
					SendSpawnMessage(identity, conn);
				}
			}
		}

		// Sends a finished message to every ready client.
		internal static void SendWriterToReady(NetworkWriter writer, int channelId, bool includeLocalClient)
		{
			foreach (NetworkConnection conn in ms_Connections.ToArray())
			{
				if (conn.isReady && (includeLocalClient || conn != ms_LocalConnection))
				{
					conn.SendWriter(writer, channelId);
				}
			}
		}

		// A command from a client: the hash and net id, then the arguments the command's handler reads.
		private static void OnCommandMessage(NetworkMessage netMsg)
		{
			int cmdHash = (int)netMsg.reader.ReadPackedUInt32();
			NetworkInstanceId netId = netMsg.reader.ReadNetworkId();
			NetworkIdentity identity;
			if (!ms_Objects.TryGetValue(netId, out identity) || identity == null)
			{
				Debug.LogWarning("Instance not found when handling Command message [netId=" + netId + "]");
				return;
			}
			identity.HandleInvoke(NetworkBehaviour.InvokeKindCommand, cmdHash, netMsg.reader);
		}

		public static void Shutdown()
		{
			foreach (NetworkConnection conn in ms_Connections)
			{
				conn.Drop();
			}
			ms_Connections.Clear();
			ms_LocalConnection = null;
			ms_LocalClientActive = false;
			ms_Active = false;
		}

		// Forgets everything: handlers, spawned objects and the id count start again.
		public static void Reset()
		{
			Shutdown();
			ms_MessageHandlers.Clear();
			ms_Objects.Clear();
			ms_NextNetworkId = 1;
		}
	}
}
