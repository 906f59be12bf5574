// Part of the engine stand-in: UnityEngine.Networking.NetworkIdentity, the component that makes a
// game object networked: its net id once spawned, the asset id of its prefab, whether this process
// runs it as server and/or client, whether it is a local player or has authority, and its
// connections. Spawning (NetworkServer.Spawn) gives it its id and puts it in the registry of spawned
// objects.
namespace UnityEngine.Networking
{
	public class NetworkIdentity : MonoBehaviour
	{
		private const string CloneSuffix = "(Clone)";

		private NetworkInstanceId m_NetId;
		private NetworkHash128 m_AssetId;
		private NetworkSceneId m_SceneId;
		private bool m_IsServer;
		private bool m_IsClient;
		private bool m_IsLocalPlayer;
		private bool m_HasAuthority;
		private NetworkConnection m_ConnectionToServer;
		private NetworkConnection m_ConnectionToClient;

		public NetworkInstanceId netId { get { return m_NetId; } }
		public NetworkSceneId sceneId { get { return m_SceneId; } }
		public bool isServer { get { return m_IsServer && NetworkServer.active; } }
		public bool isClient { get { return m_IsClient; } }
		public bool isLocalPlayer { get { return m_IsLocalPlayer; } }
		public bool hasAuthority { get { return m_HasAuthority; } }
		public NetworkConnection connectionToServer { get { return m_ConnectionToServer; } }
		public NetworkConnection connectionToClient { get { return m_ConnectionToClient; } }

		// A prefab's id comes from its name, so a copy made from it (named "...(Clone)") has the same id.
		public NetworkHash128 assetId
		{
			get
			{
				if (!m_AssetId.IsValid())
				{
					string prefabName = gameObject.name;
					while (prefabName.EndsWith(CloneSuffix))
					{
						prefabName = prefabName.Substring(0, prefabName.Length - CloneSuffix.Length).TrimEnd();
					}
					m_AssetId = NetworkHash128.FromName(prefabName);
				}
				return m_AssetId;
			}
		}

		private NetworkBehaviour[] NetworkBehaviours
		{
			get { return GetComponents<NetworkBehaviour>(); }
		}

		internal void SetConnectionToClient(NetworkConnection conn)
		{
			m_ConnectionToClient = conn;
		}

		// The server's side of spawning: the object gets its id and runs as a server object.
		internal void OnStartServer(NetworkInstanceId netId)
		{
			if (m_IsServer)
			{
				return;
			}
			m_NetId = netId;
			m_IsServer = true;
			if (m_ConnectionToClient == null)
			{
				m_HasAuthority = true;
			}
			foreach (NetworkBehaviour behaviour in NetworkBehaviours)
			{
				behaviour.OnStartServer();
			}
		}

		// The client's side of spawning, on the host's own client the same object as the server's.
		internal void OnStartClient(NetworkConnection connectionToServer)
		{
			if (m_IsClient)
			{
				return;
			}
			m_IsClient = true;
			m_ConnectionToServer = connectionToServer;
			foreach (NetworkBehaviour behaviour in NetworkBehaviours)
			{
				behaviour.OnStartClient();
			}
		}

		internal void SetLocalPlayer()
		{
			m_IsLocalPlayer = true;
			m_HasAuthority = true;
		}

		internal void OnNetworkDestroy()
		{
			foreach (NetworkBehaviour behaviour in NetworkBehaviours)
			{
				behaviour.OnNetworkDestroy();
			}
			m_IsServer = false;
			m_IsClient = false;
			m_IsLocalPlayer = false;
			m_HasAuthority = false;
			m_NetId = NetworkInstanceId.Zero;
			m_ConnectionToServer = null;
			m_ConnectionToClient = null;
		}

		// Runs a received command, RPC or sync-list message on the behaviour it was registered for.
		internal void HandleInvoke(int invokeKind, int cmdHash, NetworkReader reader)
		{
			foreach (NetworkBehaviour behaviour in NetworkBehaviours)
			{
				if (behaviour.InvokeHandler(invokeKind, cmdHash, reader))
				{
					return;
				}
			}
			Debug.LogError("Found no behaviour on " + gameObject.name + " for network call hash " + cmdHash);
		}
	}
}
