/*
 * Sends NetworkEventPopupManager's five popup RPCs from the server and runs them on clients. Each
 * RPC has a fixed int id, which the static constructor sets and registers. Its Call method starts
 * a message under that id, writes the arguments and sends it on channel 0. Its static Invoke
 * method, registered against the same id, reads the arguments back in the same order and calls the
 * matching Rpc method on the receiving object. Four RPCs carry one int, packed as an unsigned
 * number, and the generic message carries a string.
 */
using UnityEngine;
using UnityEngine.Networking;
using Unity;

/// <summary>
/// The network code of NetworkEventPopupManager's RPCs: the Call methods write a call on the
/// server, the Invoke methods read it on a client and run the RPC.
/// </summary>
public partial class NetworkEventPopupManager
{
	/// <summary>
	/// Ids that tie a sent call to its Invoke handler. Sender and receiver must use the same number
	/// for each RPC, so changing one breaks delivery of that call.
	/// </summary>
	private static int kRpcRpcBluePrintAwardedEvent;
	private static int kRpcRpcPrototypeAwardedEvent;
	private static int kRpcRpcResearchCompleteEvent;
	private static int kRpcRpcGenericEventMessage;
	private static int kRpcRpcQuestBroadcastMessageEvent;

	/// <summary>
	/// Runs once, before the type is first used, so every Invoke handler is registered before any
	/// RPC for this class can be dispatched.
	/// </summary>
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

	public void CallRpcBluePrintAwardedEvent(int itemId)
	{
		NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcBluePrintAwardedEvent, "RpcBluePrintAwardedEvent");
		// With no writer the call is not started, so nothing is written or sent.
		if (networkWriter == null)
			return;
		// The int is cast to uint for packing and cast back on read, so negative ids survive: -1
		// goes out as 4294967295 and comes back as -1, though such values take the longest packed
		// form.
		networkWriter.WritePackedUInt32((uint)itemId);
		SendRPCInternal(networkWriter, 0, "RpcBluePrintAwardedEvent");
	}

	protected static void InvokeRpcRpcBluePrintAwardedEvent(NetworkBehaviour obj, NetworkReader reader)
	{
		// When _RpcOnServer reports true for this name, the RPC body is not run here.
		if (GeneratedNetworkCode._RpcOnServer("RpcBluePrintAwardedEvent"))
			return;
		((NetworkEventPopupManager)obj).RpcBluePrintAwardedEvent((int)reader.ReadPackedUInt32());
	}

	public void CallRpcPrototypeAwardedEvent(int itemId)
	{
		NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcPrototypeAwardedEvent, "RpcPrototypeAwardedEvent");
		if (networkWriter == null)
			return;
		networkWriter.WritePackedUInt32((uint)itemId);
		SendRPCInternal(networkWriter, 0, "RpcPrototypeAwardedEvent");
	}

	protected static void InvokeRpcRpcPrototypeAwardedEvent(NetworkBehaviour obj, NetworkReader reader)
	{
		if (GeneratedNetworkCode._RpcOnServer("RpcPrototypeAwardedEvent"))
			return;
		((NetworkEventPopupManager)obj).RpcPrototypeAwardedEvent((int)reader.ReadPackedUInt32());
	}

	public void CallRpcResearchCompleteEvent(int itemId)
	{
		NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcResearchCompleteEvent, "RpcResearchCompleteEvent");
		if (networkWriter == null)
			return;
		networkWriter.WritePackedUInt32((uint)itemId);
		SendRPCInternal(networkWriter, 0, "RpcResearchCompleteEvent");
	}

	protected static void InvokeRpcRpcResearchCompleteEvent(NetworkBehaviour obj, NetworkReader reader)
	{
		if (GeneratedNetworkCode._RpcOnServer("RpcResearchCompleteEvent"))
			return;
		((NetworkEventPopupManager)obj).RpcResearchCompleteEvent((int)reader.ReadPackedUInt32());
	}

	public void CallRpcGenericEventMessage(string text)
	{
		NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcGenericEventMessage, "RpcGenericEventMessage");
		if (networkWriter == null)
			return;
		// Unlike the ids, the string is written as is and read back with ReadString.
		networkWriter.Write(text);
		SendRPCInternal(networkWriter, 0, "RpcGenericEventMessage");
	}

	protected static void InvokeRpcRpcGenericEventMessage(NetworkBehaviour obj, NetworkReader reader)
	{
		if (GeneratedNetworkCode._RpcOnServer("RpcGenericEventMessage"))
			return;
		((NetworkEventPopupManager)obj).RpcGenericEventMessage(reader.ReadString());
	}

	public void CallRpcQuestBroadcastMessageEvent(int questBitID)
	{
		NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcQuestBroadcastMessageEvent, "RpcQuestBroadcastMessageEvent");
		if (networkWriter == null)
			return;
		networkWriter.WritePackedUInt32((uint)questBitID);
		SendRPCInternal(networkWriter, 0, "RpcQuestBroadcastMessageEvent");
	}

	protected static void InvokeRpcRpcQuestBroadcastMessageEvent(NetworkBehaviour obj, NetworkReader reader)
	{
		if (GeneratedNetworkCode._RpcOnServer("RpcQuestBroadcastMessageEvent"))
			return;
		((NetworkEventPopupManager)obj).RpcQuestBroadcastMessageEvent((int)reader.ReadPackedUInt32());
	}
}
