/*
 * Sends NetworkHealthManager's five health RPCs from the server and runs them on clients: applying
 * damage, reviving, dying, a forced kill and a sync of health, shield and armor. The static
 * constructor sets each RPC's id and registers its static Invoke handler. The Call method starts a
 * message under that id, writes its arguments and sends it on channel 0. The handler reads the
 * arguments back in the same order and calls the matching Rpc method. Every call leads with the
 * long suid, and Damage_dataNet values go through GeneratedNetworkCode's own write and read pair.
 */
using UnityEngine;
using UnityEngine.Networking;
using Unity;

/// <summary>
/// The network code of NetworkHealthManager's RPCs: the Call methods write a call on the server,
/// the Invoke methods read it on a client and run the RPC.
/// </summary>
public partial class NetworkHealthManager
{
	/// <summary>
	/// Ids that pair each Call with its Invoke handler; both ends must agree on each number.
	/// </summary>
	private static int kRpcRpcActuallyApplyDamage;
	private static int kRpcRpcRevive;
	private static int kRpcRpcDie;
	private static int kRpcRpcForceKill;
	private static int kRpcRpcSyncState;

	static NetworkHealthManager()
	{
		kRpcRpcActuallyApplyDamage = 1358766173;
		RegisterRpcDelegate(typeof(NetworkHealthManager), kRpcRpcActuallyApplyDamage, InvokeRpcRpcActuallyApplyDamage);
		kRpcRpcRevive = -237457601;
		RegisterRpcDelegate(typeof(NetworkHealthManager), kRpcRpcRevive, InvokeRpcRpcRevive);
		kRpcRpcDie = -558772136;
		RegisterRpcDelegate(typeof(NetworkHealthManager), kRpcRpcDie, InvokeRpcRpcDie);
		kRpcRpcForceKill = -381794970;
		RegisterRpcDelegate(typeof(NetworkHealthManager), kRpcRpcForceKill, InvokeRpcRpcForceKill);
		kRpcRpcSyncState = 1715362010;
		RegisterRpcDelegate(typeof(NetworkHealthManager), kRpcRpcSyncState, InvokeRpcRpcSyncState);
		NetworkCRC.RegisterBehaviour("NetworkHealthManager", 0);
	}

	public void CallRpcActuallyApplyDamage(long suid, Damage_dataNet dmgNet)
	{
		NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcActuallyApplyDamage, "RpcActuallyApplyDamage");
		// A null writer drops the call before anything is written.
		if (networkWriter == null)
			return;
		// The long is cast to ulong for packing and back on read, so a negative suid such as -5
		// goes out as 18446744073709551611 and returns as -5.
		networkWriter.WritePackedUInt64((ulong)suid);
		GeneratedNetworkCode._WriteDamage_dataNet_None(networkWriter, dmgNet);
		SendRPCInternal(networkWriter, 0, "RpcActuallyApplyDamage");
	}

	public void CallRpcRevive(long suid, bool _reviveSuccess)
	{
		NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcRevive, "RpcRevive");
		if (networkWriter == null)
			return;
		networkWriter.WritePackedUInt64((ulong)suid);
		networkWriter.Write(_reviveSuccess);
		SendRPCInternal(networkWriter, 0, "RpcRevive");
	}

	public void CallRpcDie(long suid, uint perpNID, Damage_dataNet causeNet, bool _reviveFail)
	{
		NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcDie, "RpcDie");
		if (networkWriter == null)
			return;
		networkWriter.WritePackedUInt64((ulong)suid);
		networkWriter.WritePackedUInt32(perpNID);
		GeneratedNetworkCode._WriteDamage_dataNet_None(networkWriter, causeNet);
		// The write order here (suid, perpetrator id, damage, flag) must match the read order in
		// InvokeRpcRpcDie.
		networkWriter.Write(_reviveFail);
		SendRPCInternal(networkWriter, 0, "RpcDie");
	}

	public void CallRpcForceKill(long suid, bool gib)
	{
		NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcForceKill, "RpcForceKill");
		if (networkWriter == null)
			return;
		networkWriter.WritePackedUInt64((ulong)suid);
		networkWriter.Write(gib);
		SendRPCInternal(networkWriter, 0, "RpcForceKill");
	}

	public void CallRpcSyncState(long suid, float health, float shield, float armor)
	{
		NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcSyncState, "RpcSyncState");
		if (networkWriter == null)
			return;
		networkWriter.WritePackedUInt64((ulong)suid);
		// Health, shield and armor are written as plain floats, four bytes each, and are read back
		// with ReadSingle in the same order.
		networkWriter.Write(health);
		networkWriter.Write(shield);
		networkWriter.Write(armor);
		SendRPCInternal(networkWriter, 0, "RpcSyncState");
	}

	protected static void InvokeRpcRpcActuallyApplyDamage(NetworkBehaviour obj, NetworkReader reader)
	{
		// If _RpcOnServer reports true, the handler returns without touching the object.
		if (GeneratedNetworkCode._RpcOnServer("RpcActuallyApplyDamage"))
			return;
		((NetworkHealthManager)obj).RpcActuallyApplyDamage((long)reader.ReadPackedUInt64(), GeneratedNetworkCode._ReadDamage_dataNet_None(reader));
	}

	protected static void InvokeRpcRpcRevive(NetworkBehaviour obj, NetworkReader reader)
	{
		if (GeneratedNetworkCode._RpcOnServer("RpcRevive"))
			return;
		((NetworkHealthManager)obj).RpcRevive((long)reader.ReadPackedUInt64(), reader.ReadBoolean());
	}

	/// <summary>
	/// C# evaluates arguments left to right, so the reads below take suid, perpetrator id, damage
	/// and flag in the order CallRpcDie wrote them.
	/// </summary>
	protected static void InvokeRpcRpcDie(NetworkBehaviour obj, NetworkReader reader)
	{
		if (GeneratedNetworkCode._RpcOnServer("RpcDie"))
			return;
		((NetworkHealthManager)obj).RpcDie((long)reader.ReadPackedUInt64(), reader.ReadPackedUInt32(), GeneratedNetworkCode._ReadDamage_dataNet_None(reader), reader.ReadBoolean());
	}

	protected static void InvokeRpcRpcForceKill(NetworkBehaviour obj, NetworkReader reader)
	{
		if (GeneratedNetworkCode._RpcOnServer("RpcForceKill"))
			return;
		((NetworkHealthManager)obj).RpcForceKill((long)reader.ReadPackedUInt64(), reader.ReadBoolean());
	}

	protected static void InvokeRpcRpcSyncState(NetworkBehaviour obj, NetworkReader reader)
	{
		if (GeneratedNetworkCode._RpcOnServer("RpcSyncState"))
			return;
		((NetworkHealthManager)obj).RpcSyncState((long)reader.ReadPackedUInt64(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
	}
}
