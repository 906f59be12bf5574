/*
 * Keeps an AI character's replicated state and server-to-client calls in step over UNET. Each
 * property setter routes its write through SetSyncVar, which marks that field's dirty bit so the
 * next serialization sends it; six of them also run a change hook on the spot when the server
 * hosts a local client. The static Invoke methods are the client-side receivers: each checks that
 * a client is active, reads its arguments from the NetworkReader in a fixed order, and forwards
 * them to the matching Rpc method or SyncList on the cast AIEntity. A direct write to an m_ field
 * skips these setters and marks no dirty bit here.
 */
using Unity;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.Networking.Types;




public partial class AIEntity : NetworkBehaviour, IVisibility, Abilities.IAbilitiesToAllowQuery, IStunable, IPickupHandler, IDespawnInstadOfTeleport, UID.IInputActionQuery, IEffectCanHazSome, Talkable.IGetBribeAmount, ISendRemoveMessages, IMessageHandler, IRespawnable, ILoadSave, ValueListener, IEntityUi, ITrackerIconQuery, ITrackerQuery, UIEntityInfo.IInfoProvider
{
    /// <summary>
    /// Wraps m_SyncedFlags under dirty bit 16 (bit 4). On a host, the server and a local client
    /// share one object, so that client never receives this update over the network; the setter
    /// calls OnSyncedFlagsChanged directly with the incoming value instead.
    /// </summary>
    public byte Networkm_SyncedFlags
    {
        get
        {
            return this.m_SyncedFlags;
        }
        set
        {
            uint dirtyBit = 16U;
            // The hook runs only when this process is both server and local client, and only if no
            // other hook is already running on this object.
            if (NetworkServer.localClientActive && !base.syncVarHookGuard)
            {
                // syncVarHookGuard is one flag shared by every hooked property on this behaviour.
                // While one hook runs, a nested write to this property or to any other hooked
                // property assigns the field without calling its hook.
                base.syncVarHookGuard = true;
                // The hook runs before SetSyncVar, so m_SyncedFlags still holds the old value
                // while it runs and can be compared with the new one.
                this.OnSyncedFlagsChanged(value);
                base.syncVarHookGuard = false;
            }
            // SetSyncVar assigns the field and sets the bit only when the value differs, so
            // writing 5 over 5 sends nothing. The hook above still ran in that case, because it is
            // called before the comparison.
            base.SetSyncVar<byte>(value, ref this.m_SyncedFlags, dirtyBit);
        }
    }

    /// <summary>
    /// Same pattern as the flags, under dirty bit 32 (bit 5), with OnSyncedMoveType as the
    /// host-side hook.
    /// </summary>
    public byte Networkm_SyncedMoveType
    {
        get
        {
            return this.m_SyncedMoveType;
        }
        set
        {
            uint dirtyBit = 32U;
            if (NetworkServer.localClientActive && !base.syncVarHookGuard)
            {
                base.syncVarHookGuard = true;
                this.OnSyncedMoveType(value);
                base.syncVarHookGuard = false;
            }
            base.SetSyncVar<byte>(value, ref this.m_SyncedMoveType, dirtyBit);
        }
    }

    /// <summary>
    /// Bribe amount under dirty bit 64. This setter calls no hook, so on a host nothing reacts at
    /// write time. The short range is -32768 to 32767.
    /// </summary>
    public short Networkm_BribeAmount
    {
        get
        {
            return this.m_BribeAmount;
        }
        set
        {
            uint dirtyBit = 64U;
            base.SetSyncVar<short>(value, ref this.m_BribeAmount, dirtyBit);
        }
    }

    /// <summary>
    /// Trespass flag under dirty bit 128, with no hook.
    /// </summary>
    public bool Networkm_IsTrespassingInSecureArea
    {
        get
        {
            return this.m_IsTrespassingInSecureArea;
        }
        set
        {
            uint dirtyBit = 128U;
            base.SetSyncVar<bool>(value, ref this.m_IsTrespassingInSecureArea, dirtyBit);
        }
    }

    /// <summary>
    /// Name id under dirty bit 256, with no hook. Like the bribe amount, it is limited to the short
    /// range.
    /// </summary>
    public short Networkm_NameID
    {
        get
        {
            return this.m_NameID;
        }
        set
        {
            uint dirtyBit = 256U;
            base.SetSyncVar<short>(value, ref this.m_NameID, dirtyBit);
        }
    }

    /// <summary>
    /// Enemy data id under dirty bit 512, with no hook.
    /// </summary>
    public int Networkm_EnemyDataID
    {
        get
        {
            return this.m_EnemyDataID;
        }
        set
        {
            uint dirtyBit = 512U;
            base.SetSyncVar<int>(value, ref this.m_EnemyDataID, dirtyBit);
        }
    }

    /// <summary>
    /// Spawn count under dirty bit 1024, with no hook. Each setter's bit must stay distinct, or two
    /// fields would be marked and sent together.
    /// </summary>
    public int Networkm_SpawnCount
    {
        get
        {
            return this.m_SpawnCount;
        }
        set
        {
            uint dirtyBit = 1024U;
            base.SetSyncVar<int>(value, ref this.m_SpawnCount, dirtyBit);
        }
    }

    /// <summary>
    /// Synced health under dirty bit 16384 (bit 14). It is a byte, so anything stored here lies
    /// between 0 and 255. OnHealthSyncChanged is the host-side hook.
    /// </summary>
    public byte Networkm_HealthSync
    {
        get
        {
            return this.m_HealthSync;
        }
        set
        {
            uint dirtyBit = 16384U;
            if (NetworkServer.localClientActive && !base.syncVarHookGuard)
            {
                base.syncVarHookGuard = true;
                this.OnHealthSyncChanged(value);
                base.syncVarHookGuard = false;
            }
            base.SetSyncVar<byte>(value, ref this.m_HealthSync, dirtyBit);
        }
    }

    /// <summary>
    /// Revive amount under dirty bit 32768, also a 0 to 255 byte, with no hook.
    /// </summary>
    public byte Networkm_ReviveAmount
    {
        get
        {
            return this.m_ReviveAmount;
        }
        set
        {
            uint dirtyBit = 32768U;
            base.SetSyncVar<byte>(value, ref this.m_ReviveAmount, dirtyBit);
        }
    }

    /// <summary>
    /// Max health under dirty bit 65536. Float comparison in SetSyncVar is exact, so a change from
    /// 100f to 100.0001f still marks the field dirty.
    /// </summary>
    public float Networkm_MaxHealth
    {
        get
        {
            return this.m_MaxHealth;
        }
        set
        {
            uint dirtyBit = 65536U;
            base.SetSyncVar<float>(value, ref this.m_MaxHealth, dirtyBit);
        }
    }

    /// <summary>
    /// Health state under dirty bit 131072 (bit 17), with OnHealthStateChanged run first on a host,
    /// following the same guard rules as the flags.
    /// </summary>
    public byte Networkm_HealthState
    {
        get
        {
            return this.m_HealthState;
        }
        set
        {
            uint dirtyBit = 131072U;
            if (NetworkServer.localClientActive && !base.syncVarHookGuard)
            {
                base.syncVarHookGuard = true;
                this.OnHealthStateChanged(value);
                base.syncVarHookGuard = false;
            }
            base.SetSyncVar<byte>(value, ref this.m_HealthState, dirtyBit);
        }
    }

    /// <summary>
    /// Current weapon type under dirty bit 262144. The host-side hook OnCurrentWeaponTypeChanged
    /// receives the new WeaponType before the field changes.
    /// </summary>
    public WeaponType Networkm_CurrentWeaponTypeSynced
    {
        get
        {
            return this.m_CurrentWeaponTypeSynced;
        }
        set
        {
            uint dirtyBit = 262144U;
            if (NetworkServer.localClientActive && !base.syncVarHookGuard)
            {
                base.syncVarHookGuard = true;
                this.OnCurrentWeaponTypeChanged(value);
                base.syncVarHookGuard = false;
            }
            base.SetSyncVar<WeaponType>(value, ref this.m_CurrentWeaponTypeSynced, dirtyBit);
        }
    }

    /// <summary>
    /// Wanted total under dirty bit 524288 (bit 19). WantedTotalSyncHook is the host-side hook.
    /// </summary>
    public byte Networkm_WantedTotalSynced
    {
        get
        {
            return this.m_WantedTotalSynced;
        }
        set
        {
            uint dirtyBit = 524288U;
            if (NetworkServer.localClientActive && !base.syncVarHookGuard)
            {
                base.syncVarHookGuard = true;
                this.WantedTotalSyncHook(value);
                base.syncVarHookGuard = false;
            }
            base.SetSyncVar<byte>(value, ref this.m_WantedTotalSynced, dirtyBit);
        }
    }

    /// <summary>
    /// Applies one incoming list-change message to the client's copy of m_SyncedAbilities through
    /// SyncList.HandleMsg.
    /// </summary>
    protected static void InvokeSyncListm_SyncedAbilities(NetworkBehaviour obj, NetworkReader reader)
    {
        // When no client is active, the message is logged as an error and dropped without reading
        // anything from the reader.
        if (!NetworkClient.active)
        {
            Debug.LogError("SyncList m_SyncedAbilities called on server.");
            return;
        }
        ((AIEntity)obj).m_SyncedAbilities.HandleMsg(reader);
    }

    /// <summary>
    /// Applies a list-change message to m_QueuedCommandDisplay, with the same client-only guard.
    /// </summary>
    protected static void InvokeSyncListm_QueuedCommandDisplay(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("SyncList m_QueuedCommandDisplay called on server.");
            return;
        }
        ((AIEntity)obj).m_QueuedCommandDisplay.HandleMsg(reader);
    }

    /// <summary>
    /// Applies a list-change message to m_AbilityStates, with the same client-only guard.
    /// </summary>
    protected static void InvokeSyncListm_AbilityStates(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("SyncList m_AbilityStates called on server.");
            return;
        }
        ((AIEntity)obj).m_AbilityStates.HandleMsg(reader);
    }

    /// <summary>
    /// C# evaluates arguments left to right, so the first Vector3 on the wire becomes the first
    /// parameter. Swapping the writer's order would silently swap the two positions.
    /// </summary>
    protected static void InvokeRpcRpcDumpTeleportNeeded(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcDumpTeleportNeeded called on server.");
            return;
        }
        ((AIEntity)obj).RpcDumpTeleportNeeded(reader.ReadVector3(), reader.ReadVector3());
    }

    /// <summary>
    /// Carries no payload, so nothing is read before the call.
    /// </summary>
    protected static void InvokeRpcRpcRequestDespawn(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcRequestDespawn called on server.");
            return;
        }
        ((AIEntity)obj).RpcRequestDespawn();
    }

    /// <summary>
    /// Reads a Vector3 and then a bool. The writer must send them in that order.
    /// </summary>
    protected static void InvokeRpcRpcTeleport(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcTeleport called on server.");
            return;
        }
        ((AIEntity)obj).RpcTeleport(reader.ReadVector3(), reader.ReadBoolean());
    }

    /// <summary>
    /// The packed uint is cast to int unchecked, so 4294967295 on the wire arrives as -1.
    /// </summary>
    protected static void InvokeRpcRpcChangeCoverNode(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcChangeCoverNode called on server.");
            return;
        }
        ((AIEntity)obj).RpcChangeCoverNode((int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads only the leading packed integer.
    /// </summary>
    protected static void InvokeRpcRpcIDStateNetworkDummy(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDStateNetworkDummy called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDStateNetworkDummy((int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads a packed integer, a Vector3 and two bools, in that order; the bools reach the call in
    /// wire order.
    /// </summary>
    protected static void InvokeRpcRpcIDStateInvestigateSuspect(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDStateInvestigateSuspect called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDStateInvestigateSuspect((int)reader.ReadPackedUInt32(), reader.ReadVector3(), reader.ReadBoolean(), reader.ReadBoolean());
    }

    /// <summary>
    /// The position list is read in one call to the _ReadArrayVector3_None helper, after the
    /// leading packed integer.
    /// </summary>
    protected static void InvokeRpcRpcIDStateInvestigateSuspectPosList(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDStateInvestigateSuspectPosList called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDStateInvestigateSuspectPosList((int)reader.ReadPackedUInt32(), GeneratedNetworkCode._ReadArrayVector3_None(reader));
    }

    /// <summary>
    /// Only the first packed value is cast to int. The second stays a uint, so large values keep
    /// their full unsigned range.
    /// </summary>
    protected static void InvokeRpcRpcIDStateInvestigateSuspectTarget(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDStateInvestigateSuspectTarget called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDStateInvestigateSuspectTarget((int)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), reader.ReadBoolean(), reader.ReadBoolean());
    }

    /// <summary>
    /// Reads a packed int, a packed uint and a bool.
    /// </summary>
    protected static void InvokeRpcRpcIDStateTerminateDownedTarget(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDStateTerminateDownedTarget called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDStateTerminateDownedTarget((int)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), reader.ReadBoolean());
    }

    /// <summary>
    /// Reads two packed values; only the first is cast to int.
    /// </summary>
    protected static void InvokeRpcRpcIDStateInvestigateTarget(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDStateInvestigateTarget called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDStateInvestigateTarget((int)reader.ReadPackedUInt32(), reader.ReadPackedUInt32());
    }

    /// <summary>
    /// MoveType is read as a fixed four-byte Int32, not packed. A writer that packed it would shift
    /// every later field, so the two bools and the last integer would come out wrong.
    /// </summary>
    protected static void InvokeRpcRpcIDRunToCover(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDRunToCover called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDRunToCover((int)reader.ReadPackedUInt32(), reader.ReadBoolean(), (MoveType)reader.ReadInt32(), reader.ReadBoolean(), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads a packed integer and the end-facing Vector3.
    /// </summary>
    protected static void InvokeRpcRpcIDGotoPointEndFacing(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDGotoPointEndFacing called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDGotoPointEndFacing((int)reader.ReadPackedUInt32(), reader.ReadVector3());
    }

    /// <summary>
    /// Reads a plain position and one float for yaw; there is no leading packed integer in this
    /// message.
    /// </summary>
    protected static void InvokeRpcRpcSetPosAndYaw(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcSetPosAndYaw called on server.");
            return;
        }
        ((AIEntity)obj).RpcSetPosAndYaw(reader.ReadVector3(), reader.ReadSingle());
    }

    /// <summary>
    /// The destination is read with _ReadVector3Compressed5cm_None rather than ReadVector3, so its
    /// wire encoding differs from the plain positions in the other messages.
    /// </summary>
    protected static void InvokeRpcRpcIDGotoPointUpdateDestCheap(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDGotoPointUpdateDestCheap called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDGotoPointUpdateDestCheap((int)reader.ReadPackedUInt32(), GeneratedNetworkCode._ReadVector3Compressed5cm_None(reader));
    }

    /// <summary>
    /// Reads a packed integer, two Vector3 values and two floats, strictly in that order.
    /// </summary>
    protected static void InvokeRpcRpcIDGotoPointUpdateDest(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDGotoPointUpdateDest called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDGotoPointUpdateDest((int)reader.ReadPackedUInt32(), reader.ReadVector3(), reader.ReadVector3(), reader.ReadSingle(), reader.ReadSingle());
    }

    /// <summary>
    /// Reads a packed integer and a four-byte MoveType.
    /// </summary>
    protected static void InvokeRpcRpcIDStateBasicInteractUpdateMoveType(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDStateBasicInteractUpdateMoveType called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDStateBasicInteractUpdateMoveType((int)reader.ReadPackedUInt32(), (MoveType)reader.ReadInt32());
    }

    /// <summary>
    /// Reads a single packed uint that is passed on uncast, with no leading int, unlike the RpcID
    /// messages.
    /// </summary>
    protected static void InvokeRpcRpcStartInteractionForBasicInteract(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcStartInteractionForBasicInteract called on server.");
            return;
        }
        ((AIEntity)obj).RpcStartInteractionForBasicInteract(reader.ReadPackedUInt32());
    }

    /// <summary>
    /// The three byte arguments are read as packed uints and cast, which keeps only the low 8 bits,
    /// so 300 on the wire becomes 44. The second argument uses the compressed vector reader, while
    /// the sixth uses the plain one.
    /// </summary>
    protected static void InvokeRpcRpcIDGotoPoint(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDGotoPoint called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDGotoPoint((int)reader.ReadPackedUInt32(), GeneratedNetworkCode._ReadVector3Compressed5cm_None(reader), (int)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32(), reader.ReadVector3(), (byte)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads a packed integer, a target Vector3 and two floats.
    /// </summary>
    protected static void InvokeRpcRpcIDStateLerpToPoint(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDStateLerpToPoint called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDStateLerpToPoint((int)reader.ReadPackedUInt32(), reader.ReadVector3(), reader.ReadSingle(), reader.ReadSingle());
    }

    /// <summary>
    /// Twelve values are read in a fixed order: two packed values, two floats, a Vector3, a
    /// MoveType, a bool, a float, a Vector3 and three floats. Any change to the writer must keep
    /// this exact sequence.
    /// </summary>
    protected static void InvokeRpcRpcIDGoToTransform(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDGoToTransform called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDGoToTransform((int)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadVector3(), (MoveType)reader.ReadInt32(), reader.ReadBoolean(), reader.ReadSingle(), reader.ReadVector3(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
    }

    /// <summary>
    /// The layout differs from RpcIDGoToTransform. MoveType comes right after the two floats, and
    /// only one Vector3 follows the bool, so the two readers cannot be swapped.
    /// </summary>
    protected static void InvokeRpcRpcIDGoToTransformP(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDGoToTransformP called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDGoToTransformP((int)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), reader.ReadSingle(), reader.ReadSingle(), (MoveType)reader.ReadInt32(), reader.ReadBoolean(), reader.ReadVector3(), reader.ReadSingle(), reader.ReadSingle());
    }

    /// <summary>
    /// Reads a packed int followed by an uncast packed uint.
    /// </summary>
    protected static void InvokeRpcRpcIDStateDroneFollow(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDStateDroneFollow called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDStateDroneFollow((int)reader.ReadPackedUInt32(), reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Same two-value layout as the drone follow message.
    /// </summary>
    protected static void InvokeRpcRpcIDStateGotoAndHeadShot(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDStateGotoAndHeadShot called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDStateGotoAndHeadShot((int)reader.ReadPackedUInt32(), reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Same two-value layout, forwarded to the transition handler.
    /// </summary>
    protected static void InvokeRpcRpcIDStateDroneTransitionInOut(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDStateDroneTransitionInOut called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDStateDroneTransitionInOut((int)reader.ReadPackedUInt32(), reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads a packed int, two uncast packed uints and then three bools.
    /// </summary>
    protected static void InvokeRpcRpcIDStatePatrolGraph(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDStatePatrolGraph called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDStatePatrolGraph((int)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), reader.ReadBoolean(), reader.ReadBoolean(), reader.ReadBoolean());
    }

    /// <summary>
    /// GroupID is read as a fixed Int32 before the Vector3. The later bools and packed values
    /// follow it in wire order.
    /// </summary>
    protected static void InvokeRpcRpcIDSStateCoverCombat(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDSStateCoverCombat called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDSStateCoverCombat((int)reader.ReadPackedUInt32(), (GroupID)reader.ReadInt32(), reader.ReadVector3(), (int)reader.ReadPackedUInt32(), reader.ReadBoolean(), reader.ReadPackedUInt32(), reader.ReadBoolean());
    }

    /// <summary>
    /// Reads a packed integer and one float.
    /// </summary>
    protected static void InvokeRpcRpcIDStateDowned(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDStateDowned called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDStateDowned((int)reader.ReadPackedUInt32(), reader.ReadSingle());
    }

    /// <summary>
    /// Same layout as the downed message: a packed integer and a float.
    /// </summary>
    protected static void InvokeRpcRpcIDStateStunned(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDStateStunned called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDStateStunned((int)reader.ReadPackedUInt32(), reader.ReadSingle());
    }

    /// <summary>
    /// CallType is read as a fixed four-byte Int32 and cast to the enum without a range check, so
    /// an undefined number passes through as is.
    /// </summary>
    protected static void InvokeRpcRpcIDStateCall(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDStateCall called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDStateCall((int)reader.ReadPackedUInt32(), (CallType)reader.ReadInt32());
    }

    /// <summary>
    /// Reads a packed integer, a Vector3, two floats and a bool.
    /// </summary>
    protected static void InvokeRpcRpcIDStateCheckSmoke(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDStateCheckSmoke called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDStateCheckSmoke((int)reader.ReadPackedUInt32(), reader.ReadVector3(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadBoolean());
    }

    /// <summary>
    /// Reads only the leading packed integer.
    /// </summary>
    protected static void InvokeRpcRpcIDSquadMemberState(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDSquadMemberState called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDSquadMemberState((int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// The 64-bit packed value is cast to long unchecked, so 18446744073709551615 on the wire
    /// arrives as -1.
    /// </summary>
    protected static void InvokeRpcRpcIDStateGotoAndKill(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDStateGotoAndKill called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDStateGotoAndKill((int)reader.ReadPackedUInt32(), (long)reader.ReadPackedUInt64(), reader.ReadBoolean(), reader.ReadBoolean());
    }

    /// <summary>
    /// Reads a packed int and an uncast packed uint.
    /// </summary>
    protected static void InvokeRpcRpcIDStateValrafenGotoAndKill(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDStateValrafenGotoAndKill called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDStateValrafenGotoAndKill((int)reader.ReadPackedUInt32(), reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads two packed values and a trailing float.
    /// </summary>
    protected static void InvokeRpcRpcIDStateMeleeAttack(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDStateMeleeAttack called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDStateMeleeAttack((int)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), reader.ReadSingle());
    }

    /// <summary>
    /// Same layout as the melee attack: a packed int, a packed uint and a float.
    /// </summary>
    protected static void InvokeRpcRpcIDStateEscortToPoint(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDStateEscortToPoint called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDStateEscortToPoint((int)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), reader.ReadSingle());
    }

    /// <summary>
    /// Reads six values: a packed int, a Vector3, a float, a packed uint and two bools.
    /// </summary>
    protected static void InvokeRpcRpcIDStateArrested(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDStateArrested called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDStateArrested((int)reader.ReadPackedUInt32(), reader.ReadVector3(), reader.ReadSingle(), reader.ReadPackedUInt32(), reader.ReadBoolean(), reader.ReadBoolean());
    }

    /// <summary>
    /// Reads a packed int and a packed uint.
    /// </summary>
    protected static void InvokeRpcRpcIDStateArrestSecure(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDStateArrestSecure called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDStateArrestSecure((int)reader.ReadPackedUInt32(), reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads a packed int and a packed uint.
    /// </summary>
    protected static void InvokeRpcRpcIDStateAttackedByMiniMech(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDStateAttackedByMiniMech called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDStateAttackedByMiniMech((int)reader.ReadPackedUInt32(), reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Same two-value layout as the message before it.
    /// </summary>
    protected static void InvokeRpcRpcIDStateMiniMechAttack(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDStateMiniMechAttack called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDStateMiniMechAttack((int)reader.ReadPackedUInt32(), reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Same two-value layout again.
    /// </summary>
    protected static void InvokeRpcRpcIDStateMiniMechExplosiveAttack(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDStateMiniMechExplosiveAttack called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDStateMiniMechExplosiveAttack((int)reader.ReadPackedUInt32(), reader.ReadPackedUInt32());
    }

    /// <summary>
    /// The middle value goes through the same unchecked 64-bit cast as the goto-and-kill message,
    /// and the last packed value is cast to int.
    /// </summary>
    protected static void InvokeRpcRpcIDStateCoverShoot(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDStateCoverShoot called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDStateCoverShoot((int)reader.ReadPackedUInt32(), (long)reader.ReadPackedUInt64(), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads a packed int, a packed uint, a Vector3, a bool and another packed int.
    /// </summary>
    protected static void InvokeRpcRpcIDStateCoverShootPos(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDStateCoverShootPos called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDStateCoverShootPos((int)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), reader.ReadVector3(), reader.ReadBoolean(), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// Reads a packed int, a target Vector3, a packed int and a float.
    /// </summary>
    protected static void InvokeRpcRpcIDThrowProjectilePos(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDThrowProjectilePos called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDThrowProjectilePos((int)reader.ReadPackedUInt32(), reader.ReadVector3(), (int)reader.ReadPackedUInt32(), reader.ReadSingle());
    }

    /// <summary>
    /// Reads the same order as the position throw, except that an uncast packed uint replaces the
    /// Vector3.
    /// </summary>
    protected static void InvokeRpcRpcIDThrowProjectileTransform(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDThrowProjectileTransform called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDThrowProjectileTransform((int)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), reader.ReadSingle());
    }

    /// <summary>
    /// Reads a packed int, a packed uint and a float, in that order.
    /// </summary>
    protected static void InvokeRpcRpcIDStateFlee(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcIDStateFlee called on server.");
            return;
        }
        ((AIEntity)obj).RpcIDStateFlee((int)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), reader.ReadSingle());
    }
}
