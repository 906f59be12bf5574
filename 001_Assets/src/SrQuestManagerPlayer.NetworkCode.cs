/*
 * Each remote call has a fixed id that the static constructor ties to its invoke handler. A
 * client's command and the server's RPC both send the quest id as a packed unsigned integer, and
 * the handler on the other side reads it back as an int and runs it. The writer and the reader
 * must encode the argument the same way.
 */
using UnityEngine;
using UnityEngine.Networking;
using Unity;

/// <summary>
/// The network code of SrQuestManagerPlayer's command and RPC: the Call methods write a call,
/// the Invoke methods read it on the other side and run it.
/// </summary>
public partial class SrQuestManagerPlayer
{
	private static int kCmdCmdPurchaseInfo;
	private static int kRpcRpcCompleteQuest;

	static SrQuestManagerPlayer()
	{
		kCmdCmdPurchaseInfo = 1697655640;
		// The id written by CallCmdPurchaseInfo must match this registration, or incoming commands
		// never reach the handler.
		RegisterCommandDelegate(typeof(SrQuestManagerPlayer), kCmdCmdPurchaseInfo, InvokeCmdCmdPurchaseInfo);
		kRpcRpcCompleteQuest = 1151078407;
		RegisterRpcDelegate(typeof(SrQuestManagerPlayer), kRpcRpcCompleteQuest, InvokeRpcRpcCompleteQuest);
		NetworkCRC.RegisterBehaviour("SrQuestManagerPlayer", 0);
	}

	public void CallCmdPurchaseInfo(int id)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("Command function CmdPurchaseInfo called on server.");
			return;
		}
		// On a host the command runs locally and no message is sent.
		if (isServer)
		{
			CmdPurchaseInfo(id);
			return;
		}
		NetworkWriter networkWriter = GeneratedNetworkCode._StartMessage(this, 5, kCmdCmdPurchaseInfo);
		// A negative id is sent as its unsigned bit pattern, and the cast back to int in the
		// handler restores it.
		networkWriter.WritePackedUInt32((uint)id);
		SendCommandInternal(networkWriter, 0, "CmdPurchaseInfo");
	}

	public void CallRpcCompleteQuest(int id)
	{
		NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcCompleteQuest, "RpcCompleteQuest");
		// When no writer is returned, nothing is sent.
		if (networkWriter == null)
			return;
		networkWriter.WritePackedUInt32((uint)id);
		SendRPCInternal(networkWriter, 0, "RpcCompleteQuest");
	}

	protected static void InvokeCmdCmdPurchaseInfo(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("Command CmdPurchaseInfo called on client.");
			return;
		}
		((SrQuestManagerPlayer)obj).CmdPurchaseInfo((int)reader.ReadPackedUInt32());
	}

	protected static void InvokeRpcRpcCompleteQuest(NetworkBehaviour obj, NetworkReader reader)
	{
		// Does not run the RPC when this check reports it was invoked on the server.
		if (GeneratedNetworkCode._RpcOnServer("RpcCompleteQuest"))
			return;
		((SrQuestManagerPlayer)obj).RpcCompleteQuest((int)reader.ReadPackedUInt32());
	}
}
