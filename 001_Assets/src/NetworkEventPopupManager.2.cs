using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The network code of NetworkEventPopupManager's RPCs: the Call methods write a call on the
/// server, the Invoke methods read it on a client and run the RPC.
/// </summary>
public partial class NetworkEventPopupManager
{
	private static int kRpcRpcBluePrintAwardedEvent;
	private static int kRpcRpcPrototypeAwardedEvent;
	private static int kRpcRpcResearchCompleteEvent;
	private static int kRpcRpcGenericEventMessage;
	private static int kRpcRpcQuestBroadcastMessageEvent;

	static NetworkEventPopupManager()
	{
		kRpcRpcBluePrintAwardedEvent = 1390777985;
		RegisterRpcDelegate(typeof(NetworkEventPopupManager), kRpcRpcBluePrintAwardedEvent, InvokeRpcRpcBluePrintAwardedEvent);
		kRpcRpcPrototypeAwardedEvent = -2023303265;
		RegisterRpcDelegate(typeof(NetworkEventPopupManager), kRpcRpcPrototypeAwardedEvent, InvokeRpcRpcPrototypeAwardedEvent);
		kRpcRpcResearchCompleteEvent = -258311100;
		RegisterRpcDelegate(typeof(NetworkEventPopupManager), kRpcRpcResearchCompleteEvent, InvokeRpcRpcResearchCompleteEvent);
		kRpcRpcGenericEventMessage = -698823096;
		RegisterRpcDelegate(typeof(NetworkEventPopupManager), kRpcRpcGenericEventMessage, InvokeRpcRpcGenericEventMessage);
		kRpcRpcQuestBroadcastMessageEvent = -55035625;
		RegisterRpcDelegate(typeof(NetworkEventPopupManager), kRpcRpcQuestBroadcastMessageEvent, InvokeRpcRpcQuestBroadcastMessageEvent);
		NetworkCRC.RegisterBehaviour("NetworkEventPopupManager", 0);
	}

	private NetworkWriter StartRpc(int hash)
	{
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)2);
		networkWriter.WritePackedUInt32((uint)hash);
		networkWriter.Write(GetComponent<NetworkIdentity>().netId);
		return networkWriter;
	}

	public void CallRpcBluePrintAwardedEvent(int itemId)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("RPC Function RpcBluePrintAwardedEvent called on client.");
			return;
		}
		NetworkWriter networkWriter = StartRpc(kRpcRpcBluePrintAwardedEvent);
		networkWriter.WritePackedUInt32((uint)itemId);
		SendRPCInternal(networkWriter, 0, "RpcBluePrintAwardedEvent");
	}

	protected static void InvokeRpcRpcBluePrintAwardedEvent(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcBluePrintAwardedEvent called on server.");
			return;
		}
		((NetworkEventPopupManager)obj).RpcBluePrintAwardedEvent((int)reader.ReadPackedUInt32());
	}

	public void CallRpcPrototypeAwardedEvent(int itemId)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("RPC Function RpcPrototypeAwardedEvent called on client.");
			return;
		}
		NetworkWriter networkWriter = StartRpc(kRpcRpcPrototypeAwardedEvent);
		networkWriter.WritePackedUInt32((uint)itemId);
		SendRPCInternal(networkWriter, 0, "RpcPrototypeAwardedEvent");
	}

	protected static void InvokeRpcRpcPrototypeAwardedEvent(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcPrototypeAwardedEvent called on server.");
			return;
		}
		((NetworkEventPopupManager)obj).RpcPrototypeAwardedEvent((int)reader.ReadPackedUInt32());
	}

	public void CallRpcResearchCompleteEvent(int itemId)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("RPC Function RpcResearchCompleteEvent called on client.");
			return;
		}
		NetworkWriter networkWriter = StartRpc(kRpcRpcResearchCompleteEvent);
		networkWriter.WritePackedUInt32((uint)itemId);
		SendRPCInternal(networkWriter, 0, "RpcResearchCompleteEvent");
	}

	protected static void InvokeRpcRpcResearchCompleteEvent(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcResearchCompleteEvent called on server.");
			return;
		}
		((NetworkEventPopupManager)obj).RpcResearchCompleteEvent((int)reader.ReadPackedUInt32());
	}

	public void CallRpcGenericEventMessage(string text)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("RPC Function RpcGenericEventMessage called on client.");
			return;
		}
		NetworkWriter networkWriter = StartRpc(kRpcRpcGenericEventMessage);
		networkWriter.Write(text);
		SendRPCInternal(networkWriter, 0, "RpcGenericEventMessage");
	}

	protected static void InvokeRpcRpcGenericEventMessage(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcGenericEventMessage called on server.");
			return;
		}
		((NetworkEventPopupManager)obj).RpcGenericEventMessage(reader.ReadString());
	}

	public void CallRpcQuestBroadcastMessageEvent(int questBitID)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("RPC Function RpcQuestBroadcastMessageEvent called on client.");
			return;
		}
		NetworkWriter networkWriter = StartRpc(kRpcRpcQuestBroadcastMessageEvent);
		networkWriter.WritePackedUInt32((uint)questBitID);
		SendRPCInternal(networkWriter, 0, "RpcQuestBroadcastMessageEvent");
	}

	protected static void InvokeRpcRpcQuestBroadcastMessageEvent(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcQuestBroadcastMessageEvent called on server.");
			return;
		}
		((NetworkEventPopupManager)obj).RpcQuestBroadcastMessageEvent((int)reader.ReadPackedUInt32());
	}
}
