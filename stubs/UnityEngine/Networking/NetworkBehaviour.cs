// Part of the engine stand-in: UnityEngine.Networking.NetworkBehaviour, the base of networked
// scripts: the object's network state (isServer, isClient, isLocalPlayer, hasAuthority, netId,
// connections), the sync-var dirty bits, and the commands, client RPCs and sync-list messages that
// the weaver-generated code writes with NetworkWriter and registers handlers for. A command or RPC
// is sent as those bytes and run by reading them back with NetworkReader on the receiving side.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	[RequireComponent(typeof(NetworkIdentity))]
	public class NetworkBehaviour : MonoBehaviour
	{
		public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);

		private enum InvokeType
		{
			Command,
			ClientRpc,
			SyncList,
		}

		private class Invoker
		{
			public InvokeType invokeType;
			public Type invokeClass;
			public CmdDelegate invokeFunction;
		}

		private static readonly Dictionary<int, Invoker> ms_CmdHandlerDelegates = new Dictionary<int, Invoker>();

		private uint m_SyncVarDirtyBits;
		private NetworkIdentity m_MyView;

		private NetworkIdentity myView
		{
			get
			{
				if (m_MyView == null)
				{
					m_MyView = GetComponent<NetworkIdentity>();
				}
				return m_MyView;
			}
		}

		public bool isServer { get { return myView != null && myView.isServer; } }
		public bool isClient { get { return myView != null && myView.isClient; } }
		public bool isLocalPlayer { get { return myView != null && myView.isLocalPlayer; } }
		public bool hasAuthority { get { return myView != null && myView.hasAuthority; } }
		public NetworkInstanceId netId { get { return myView != null ? myView.netId : NetworkInstanceId.Zero; } }
		public NetworkConnection connectionToServer { get { return myView != null ? myView.connectionToServer : null; } }
		public NetworkConnection connectionToClient { get { return myView != null ? myView.connectionToClient : null; } }

		protected uint syncVarDirtyBits { get { return m_SyncVarDirtyBits; } }

		// Set by the generated property setters while a sync-var hook runs on the host.
		protected bool syncVarHookGuard { get; set; }

		// The generated property setters go through here: a changed value is stored and its bit raised.
		protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
		{
			bool changed;
			if (value == null)
			{
				changed = fieldValue != null;
			}
			else
			{
				changed = !value.Equals(fieldValue);
			}
			if (changed)
			{
				fieldValue = value;
				m_SyncVarDirtyBits |= dirtyBit;
			}
		}

		public virtual bool OnSerialize(NetworkWriter writer, bool initialState)
		{
			if (!initialState)
			{
				writer.WritePackedUInt32(0);
			}
			return false;
		}

		public virtual void OnDeserialize(NetworkReader reader, bool initialState)
		{
			if (!initialState)
			{
				reader.ReadPackedUInt32();
			}
		}

		public virtual void OnStartServer()
		{
		}

		public virtual void OnStartClient()
		{
		}

		public virtual void OnNetworkDestroy()
		{
		}

		public virtual int GetNetworkChannel()
		{
			NetworkSettingsAttribute settings = (NetworkSettingsAttribute)Attribute.GetCustomAttribute(GetType(), typeof(NetworkSettingsAttribute));
			return settings != null ? settings.channel : Channels.DefaultReliable;
		}

		public virtual float GetNetworkSendInterval()
		{
			NetworkSettingsAttribute settings = (NetworkSettingsAttribute)Attribute.GetCustomAttribute(GetType(), typeof(NetworkSettingsAttribute));
			return settings != null ? settings.sendInterval : 0.1f;
		}

		protected static void RegisterCommandDelegate(Type invokeClass, int cmdHash, CmdDelegate func)
		{
			RegisterDelegate(InvokeType.Command, invokeClass, cmdHash, func);
		}

		protected static void RegisterRpcDelegate(Type invokeClass, int cmdHash, CmdDelegate func)
		{
			RegisterDelegate(InvokeType.ClientRpc, invokeClass, cmdHash, func);
		}

		protected static void RegisterSyncListDelegate(Type invokeClass, int cmdHash, CmdDelegate func)
		{
			RegisterDelegate(InvokeType.SyncList, invokeClass, cmdHash, func);
		}

		private static void RegisterDelegate(InvokeType invokeType, Type invokeClass, int cmdHash, CmdDelegate func)
		{
			if (ms_CmdHandlerDelegates.ContainsKey(cmdHash))
			{
				return;
			}
			ms_CmdHandlerDelegates[cmdHash] = new Invoker { invokeType = invokeType, invokeClass = invokeClass, invokeFunction = func };
		}

		// A client asks the server to run a command on this object: the finished message goes to the
		// server on the client's connection.
		protected void SendCommandInternal(NetworkWriter writer, int channelId, string cmdName)
		{
			if (!isLocalPlayer && !hasAuthority)
			{
				Debug.LogWarning("Trying to send command for object without authority.");
				return;
			}
			if (ClientScene.readyConnection == null)
			{
				Debug.LogError("Send command attempted with no client running [client=" + connectionToServer + "].");
				return;
			}
			writer.FinishMessage();
			ClientScene.readyConnection.SendWriter(writer, channelId);
		}

		// The server runs an RPC on this object on every ready client, the host's own client included.
		protected void SendRPCInternal(NetworkWriter writer, int channelId, string rpcName)
		{
			if (!isServer)
			{
				Debug.LogWarning("ClientRpc call on un-spawned object " + rpcName);
				return;
			}
			writer.FinishMessage();
			NetworkServer.SendWriterToReady(writer, channelId, true);
		}

		// The receiving side of a command, RPC or sync-list message: the registered handler of the given
		// kind and hash, run on the behaviour of its class on this object.
		internal bool InvokeHandler(int invokeKind, int cmdHash, NetworkReader reader)
		{
			Invoker invoker;
			if (!ms_CmdHandlerDelegates.TryGetValue(cmdHash, out invoker) || (int)invoker.invokeType != invokeKind)
			{
				return false;
			}
			if (!invoker.invokeClass.IsInstanceOfType(this))
			{
				return false;
			}
			invoker.invokeFunction(this, reader);
			return true;
		}

		internal const int InvokeKindCommand = (int)InvokeType.Command;
		internal const int InvokeKindRpc = (int)InvokeType.ClientRpc;
	}
}
