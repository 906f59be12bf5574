// Part of the engine stand-in: UnityEngine.Networking.ClientScene, the client side of this process:
// the registered prefabs, the spawned objects this client knows, its local players and its ready
// connection. A host's own client shares the server's objects, so the server makes an object known to
// the client and starts its client side when it spawns it.
using System.Collections.Generic;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
	public class ClientScene
	{
		private static readonly List<PlayerController> ms_LocalPlayers = new List<PlayerController>();
		private static readonly Dictionary<NetworkHash128, GameObject> ms_GuidToPrefab = new Dictionary<NetworkHash128, GameObject>();
		private static readonly Dictionary<NetworkInstanceId, NetworkIdentity> ms_Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();
		private static bool ms_IsReady;
		private static NetworkConnection ms_ReadyConnection;

		public static List<PlayerController> localPlayers { get { return ms_LocalPlayers; } }
		public static bool ready { get { return ms_IsReady; } }
		public static NetworkConnection readyConnection { get { return ms_ReadyConnection; } }
		public static Dictionary<NetworkInstanceId, NetworkIdentity> objects { get { return ms_Objects; } }
		public static Dictionary<NetworkHash128, GameObject> prefabs { get { return ms_GuidToPrefab; } }

		public static void RegisterPrefab(GameObject prefab)
		{
			NetworkIdentity identity = prefab.GetComponent<NetworkIdentity>();
			if (identity == null)
			{
				Debug.LogError("Could not register '" + prefab.name + "' since it contains no NetworkIdentity component");
				return;
			}
			ms_GuidToPrefab[identity.assetId] = prefab;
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

		// The host's own client joins the server of this process.
		internal static NetworkClient ConnectLocalServer()
		{
			NetworkClient client = new NetworkClient();
			client.RegisterHandler(MsgType.Rpc, OnRPCMessage);
			client.ConnectLocal(new NetworkConnection());
			return client;
		}

		public static bool Ready(NetworkConnection conn)
		{
			if (ms_IsReady)
			{
				Debug.LogError("A connection has already been set as ready. There can only be one.");
				return false;
			}
			if (conn == null)
			{
				return false;
			}
			ms_ReadyConnection = conn;
			ms_IsReady = true;
			conn.isReady = true;
			conn.Send(MsgType.Ready, new EmptyMessage());
			return true;
		}

		public static bool AddPlayer(NetworkConnection readyConn, short playerControllerId)
		{
			NetworkConnection conn = readyConn ?? ms_ReadyConnection;
			if (conn == null)
			{
				Debug.LogError("No ready connection found for adding player.");
				return false;
			}
			return conn.Send(MsgType.AddPlayer, new AddPlayerMessage { playerControllerId = playerControllerId });
		}

		// On a host the server starts and ends its objects' client side at once, with no message to its own client,
		// as the engine does.
		internal static void SetLocalObject(NetworkIdentity identity, NetworkConnection connectionToServer)
		{
			ms_Objects[identity.netId] = identity;
			identity.OnStartClient(connectionToServer);
		}

		internal static void RemoveLocalObject(NetworkInstanceId netId)
		{
			ms_Objects.Remove(netId);
			ms_LocalPlayers.RemoveAll(player => player.unetView != null && player.unetView.netId == netId);
		}

		// An RPC from the server: the hash and net id, then the arguments the RPC's handler reads.
		private static void OnRPCMessage(NetworkMessage netMsg)
		{
			int cmdHash = (int)netMsg.reader.ReadPackedUInt32();
			NetworkInstanceId netId = netMsg.reader.ReadNetworkId();
			NetworkIdentity identity;
			if (!ms_Objects.TryGetValue(netId, out identity) || identity == null)
			{
				Debug.LogWarning("Did not find target for RPC message for " + netId);
				return;
			}
			identity.HandleInvoke(NetworkBehaviour.InvokeKindRpc, cmdHash, netMsg.reader);
		}

		internal static void HandleClientDisconnect(NetworkConnection conn)
		{
			if (ms_ReadyConnection == conn && ms_IsReady)
			{
				ms_IsReady = false;
				ms_ReadyConnection = null;
			}
		}

		// A stopped client destroys the spawned objects it knows and forgets its players.
		internal static void DestroyAllClientObjects()
		{
			foreach (NetworkIdentity identity in ms_Objects.Values)
			{
				if (identity != null && identity.sceneId.IsEmpty())
				{
					Object.Destroy(identity.gameObject);
				}
			}
			ms_Objects.Clear();
			ms_LocalPlayers.Clear();
		}
	}
}
