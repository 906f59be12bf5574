/*
 * Wires up three networked calls of Client. The static constructor registers each call's id with
 * its Invoke reader. Each Call method either runs the command directly on a host or writes its
 * arguments into a message and sends it. Each Invoke method reads the arguments back in the same
 * order and runs the matching method on the receiving Client, so writer and reader must list the
 * fields identically.
 */
using UnityEngine;
using UnityEngine.Networking;
using Unity;

/// <summary>
/// The network code of the Client commands and RPC that other classes send: the Call methods
/// write a call, the Invoke methods read it on the other side and run it.
/// </summary>
public partial class Client
{
	/// <summary>
	/// These ids tag each message so that the receiver picks the matching registered Invoke method.
	/// </summary>
	private static int kCmdCmdSetClientFocusPos;
	private static int kCmdCmdUpdateCoverNode;
	private static int kRpcRpcCreateNewCoverNode;

	static Client()
	{
		kCmdCmdSetClientFocusPos = -928807706;
		RegisterCommandDelegate(typeof(Client), kCmdCmdSetClientFocusPos, InvokeCmdCmdSetClientFocusPos);
		kCmdCmdUpdateCoverNode = -466199699;
		RegisterCommandDelegate(typeof(Client), kCmdCmdUpdateCoverNode, InvokeCmdCmdUpdateCoverNode);
		kRpcRpcCreateNewCoverNode = 1800807075;
		RegisterRpcDelegate(typeof(Client), kRpcRpcCreateNewCoverNode, InvokeRpcRpcCreateNewCoverNode);
		NetworkCRC.RegisterBehaviour("Client", 0);
	}

	public void CallCmdSetClientFocusPos(Vector3 _clientPos)
	{
		// Commands travel from a client to the server, so the call is refused when no client is
		// active.
		if (!NetworkClient.active)
		{
			Debug.LogError("Command function CmdSetClientFocusPos called on server.");
			return;
		}
		// On a host the client is also the server, so the command runs at once without a message.
		if (isServer)
		{
			CmdSetClientFocusPos(_clientPos);
			return;
		}
		// The 5 is the command message type, and the 0 given to SendCommandInternal is the
		// channel.
		NetworkWriter networkWriter = GeneratedNetworkCode._StartMessage(this, 5, kCmdCmdSetClientFocusPos);
		networkWriter.Write(_clientPos);
		SendCommandInternal(networkWriter, 0, "CmdSetClientFocusPos");
	}

	public void CallCmdUpdateCoverNode(int _id, FakeTransform _fakeTrans, Vector3 _soPos, bool _valid, int _coverFlags, int _playerID)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("Command function CmdUpdateCoverNode called on server.");
			return;
		}
		if (isServer)
		{
			CmdUpdateCoverNode(_id, _fakeTrans, _soPos, _valid, _coverFlags, _playerID);
			return;
		}
		NetworkWriter networkWriter = GeneratedNetworkCode._StartMessage(this, 5, kCmdCmdUpdateCoverNode);
		// Ints are sent as packed unsigned values and cast back with (int) on read, so negative
		// ids, flags or player ids come back unchanged.
		networkWriter.WritePackedUInt32((uint)_id);
		GeneratedNetworkCode._WriteFakeTransform_None(networkWriter, _fakeTrans);
		networkWriter.Write(_soPos);
		networkWriter.Write(_valid);
		networkWriter.WritePackedUInt32((uint)_coverFlags);
		networkWriter.WritePackedUInt32((uint)_playerID);
		SendCommandInternal(networkWriter, 0, "CmdUpdateCoverNode");
	}

	public void CallRpcCreateNewCoverNode(int[] firstIndex, int groupIndex, FakeTransform[] _trans)
	{
		NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcCreateNewCoverNode, "RpcCreateNewCoverNode");
		// When _StartRpc returns no writer, nothing is sent.
		if (networkWriter == null)
			return;
		GeneratedNetworkCode._WriteArrayInt32_None(networkWriter, firstIndex);
		networkWriter.WritePackedUInt32((uint)groupIndex);
		GeneratedNetworkCode._WriteArrayFakeTransform_None(networkWriter, _trans);
		SendRPCInternal(networkWriter, 0, "RpcCreateNewCoverNode");
	}

	protected static void InvokeCmdCmdSetClientFocusPos(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("Command CmdSetClientFocusPos called on client.");
			return;
		}
		((Client)obj).CmdSetClientFocusPos(reader.ReadVector3());
	}

	protected static void InvokeCmdCmdUpdateCoverNode(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("Command CmdUpdateCoverNode called on client.");
			return;
		}
		((Client)obj).CmdUpdateCoverNode((int)reader.ReadPackedUInt32(), GeneratedNetworkCode._ReadFakeTransform_None(reader), reader.ReadVector3(), reader.ReadBoolean(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
	}

	protected static void InvokeRpcRpcCreateNewCoverNode(NetworkBehaviour obj, NetworkReader reader)
	{
		// The call stops when _RpcOnServer reports true. Otherwise the arrays and group index are
		// read in the order they were written.
		if (GeneratedNetworkCode._RpcOnServer("RpcCreateNewCoverNode"))
			return;
		((Client)obj).RpcCreateNewCoverNode(GeneratedNetworkCode._ReadArrayInt32_None(reader), (int)reader.ReadPackedUInt32(), GeneratedNetworkCode._ReadArrayFakeTransform_None(reader));
	}
}
