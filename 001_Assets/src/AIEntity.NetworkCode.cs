/*
 * Keeps an AI entity's state in step between server and clients through UnityEngine.Networking.
 * Synced fields change through the Networkm_ properties, which set a dirty bit. OnSerialize then
 * writes either every field or only the dirty ones behind a bit mask, and OnDeserialize reads them
 * back in the same order, running change hooks on the receiving side. Commands travel as RPCs:
 * each CallRpc method packs its arguments under an id, and the static constructor maps that id to
 * an Invoke method that unpacks them in the same order and calls the matching Rpc method.
 */
using System.Collections.Generic;
using Unity;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Networking of the entity as the weaver lays it out: the RPC ids and their registration, the
/// senders and receivers of the RPCs, the remaining synced fields and their hooks, and the
/// serialization of every synced field with its dirty bit.
/// </summary>
public partial class AIEntity
{
    /// <summary>
    /// Dirty-bit masks for the named synced members. Each is one bit of the 32-bit syncVarDirtyBits
    /// word, and the same bit selects the field in both OnSerialize and OnDeserialize. Bits 16
    /// through 1024 and 16384 through 524288 appear there as literals instead of named constants.
    /// </summary>
    const uint DirtyRandomFailValueNet = 1U;
    const uint DirtySpeedAdjust = 2U;
    const uint DirtyHijackerSnuid = 4U;
    const uint DirtyInitialRandomSeed = 8U;
    /// <summary>
    /// The three sync lists take bits 2048, 4096 and 8192, between the scalar fields at 1024 and
    /// 16384. That position fixes where their data sits in the write and read order.
    /// </summary>
    const uint DirtySyncedAbilities = 2048U;
    const uint DirtyQueuedCommandDisplay = 4096U;
    const uint DirtyAbilityStates = 8192U;

    /// <summary>
    /// Assigning through this property rather than the field is what sets DirtyRandomFailValueNet,
    /// so the value goes out in the next delta. SetSyncVar leaves the bit alone when the new value
    /// equals the stored one.
    /// </summary>
    public float Networkm_RandomFailValueNet
    {
        get { return m_RandomFailValueNet; }
        set { SetSyncVar<float>(value, ref m_RandomFailValueNet, DirtyRandomFailValueNet); }
    }

    /// <summary>
    /// Same pattern with DirtySpeedAdjust. The float travels as a raw four-byte single in both
    /// serialize paths.
    /// </summary>
    public float Networkm_SpeedAdjust
    {
        get { return m_SpeedAdjust; }
        set { SetSyncVar<float>(value, ref m_SpeedAdjust, DirtySpeedAdjust); }
    }

    /// <summary>
    /// On a host, NetworkServer.localClientActive is true and one object serves both server and
    /// local client. The hook therefore runs from the setter, before SetSyncVar, so
    /// OnHijackerChanged still sees the old m_HijackerSnuid.
    /// </summary>
    public long Networkm_HijackerSnuid
    {
        get { return m_HijackerSnuid; }
        set
        {
            // syncVarHookGuard stops re-entry. If the hook assigns this property again, the inner
            // call skips the hook and only stores the value.
            if (NetworkServer.localClientActive && !syncVarHookGuard)
            {
                syncVarHookGuard = true;
                OnHijackerChanged(value);
                syncVarHookGuard = false;
            }
            SetSyncVar<long>(value, ref m_HijackerSnuid, DirtyHijackerSnuid);
        }
    }

    /// <summary>
    /// Same host-side hook pattern as Networkm_HijackerSnuid. Here the seed is copied into
    /// m_RandomSeed before the synced field changes.
    /// </summary>
    public int Networkm_InitialRandomSeed
    {
        get { return m_InitialRandomSeed; }
        set
        {
            if (NetworkServer.localClientActive && !syncVarHookGuard)
            {
                syncVarHookGuard = true;
                OnInitialRandomSeedChanged(value);
                syncVarHookGuard = false;
            }
            SetSyncVar<int>(value, ref m_InitialRandomSeed, DirtyInitialRandomSeed);
        }
    }

    /// <summary>
    /// Read-only view. In this part m_CurrentWeaponTypeSynced is written only in OnDeserialize,
    /// after OnCurrentWeaponTypeChanged has seen the incoming value.
    /// </summary>
    public WeaponType CurrentWeaponTypeSynced { get { return m_CurrentWeaponTypeSynced; } }

    /// <summary>
    /// Binds each sync list to this behaviour under the kListm id that the static constructor also
    /// registers. A list's network messages and its owning behaviour are tied together through that
    /// shared id.
    /// </summary>
    void InitSyncLists()
    {
        m_SyncedAbilities.InitializeBehaviour(this, kListm_SyncedAbilities);
        m_QueuedCommandDisplay.InitializeBehaviour(this, kListm_QueuedCommandDisplay);
        m_AbilityStates.InitializeBehaviour(this, kListm_AbilityStates);
        // Only the abilities list gets a change callback. The queued command display and ability
        // state lists change without notifying this class.
        GetSyncedAbilities().Callback = OnSyncedAbilitiesChanged;
    }

    /// <summary>
    /// A client brings its abilities in line with the synced list on its next update.
    /// </summary>
    void OnSyncedAbilitiesChanged(SyncList<int>.Operation _op, int _index)
    {
        // The operation and index are ignored, so an add, remove or clear all raise the same flag.
        // Several list changes before the next update therefore collapse into a single pass.
        m_DirtyAbilities = true;
    }

    // ---- sync var hooks: each reacts to the new value before it is stored (the field still holds
    // the old one), so that the setter on a host still sees the change and marks it dirty ----

    void OnHijackerChanged(long _snuid)
    {
        // The hijacker entity is looked up only for a non-zero id that is not
        // LocalControllerSnuid, and only when m_AIWorld exists; every other case leaves it null.
        // Example: id 0 gives null with m_IsHijacked false, while the local controller's own id
        // gives null with m_IsHijacked true.
        AIEntity hijacker = null;
        if (_snuid != 0 && _snuid != LocalControllerSnuid && m_AIWorld != null)
            hijacker = m_AIWorld.FindFromSnid<AIEntity>(_snuid);
        // Without m_UID nothing is stored, but the tracker is still marked dirty below.
        if (m_UID != null)
        {
            m_UID.m_Hijacker = hijacker;
            m_UID.m_IsHijacked = _snuid != 0;
        }
        SetTrackerDirty();
    }

    /// <summary>
    /// The byte is cast straight to MoveType, so both ends must share the enum's numbering. With no
    /// m_Locomotion the hook does nothing, and the caller still stores the byte in
    /// m_SyncedMoveType.
    /// </summary>
    void OnSyncedMoveType(byte _moveType)
    {
        if (m_Locomotion != null)
            m_Locomotion.m_MoveType = (MoveType)_moveType;
    }

    /// <summary>
    /// Runs before m_InitialRandomSeed is stored, both from the host setter and from the delta path
    /// of OnDeserialize. m_RandomSeed follows every seed that arrives by either route.
    /// </summary>
    void OnInitialRandomSeedChanged(int _seed)
    {
        m_RandomSeed = _seed;
    }

    void OnSyncedFlagsChanged(byte _flags)
    {
        // XOR against the still-old field yields exactly the bits that flip. Example: old
        // 0b0000_0101 and new 0b0000_0100 give changed 0b0000_0001, so only the flag at index 0
        // reacts. An identical value gives 0, and nothing fires.
        byte changed = (byte)(m_SyncedFlags ^ _flags);
        // The warning event fires on the bit turning either on or off, and only when something has
        // subscribed.
        if ((changed & (1 << WarningActiveIdx)) != 0 && m_WarningActiveChanged != null)
            m_WarningActiveChanged();
        // A flip of any of the JammedIdx, HasBeenScannedIdx and PuchasedInfoIdx bits dirties the
        // tracker once, however many of the three change together.
        if ((changed & ((1 << JammedIdx) | (1 << HasBeenScannedIdx) | (1 << PuchasedInfoIdx))) != 0)
            SetTrackerDirty();
        // Only the InvisibleForWonkaIdx bit reaches DirtyXRay; the other flag bits never call it.
        if ((changed & (1 << InvisibleForWonkaIdx)) != 0)
            DirtyXRay();
    }

    /// <summary>
    /// The incoming health byte is not read here. Only the tracker is marked dirty, and
    /// OnDeserialize assigns m_HealthSync after this returns.
    /// </summary>
    void OnHealthSyncChanged(byte _health)
    {
        SetTrackerDirty();
    }

    /// <summary>
    /// Same as the health hook: the byte is ignored and only the tracker is dirtied before the
    /// caller stores m_HealthState.
    /// </summary>
    void OnHealthStateChanged(byte _state)
    {
        SetTrackerDirty();
    }

    void OnCurrentWeaponTypeChanged(WeaponType _type)
    {
        // The weapon is applied only on a pure client: NetworkServer.active is false, so this
        // excludes a host. It also requires the entity to have started, and skips WeaponType.Max.
        if (!NetworkServer.active && m_HasStarted && _type != WeaponType.Max)
            SetWeapon(_type);
    }

    void WantedTotalSyncHook(byte _wanted)
    {
        // The comparison runs against the synced field before the caller overwrites it, so changed
        // is true only for a real change. Example: synced 2 and incoming 3 fires
        // m_WantedLevelChanged, while incoming 2 again fires nothing.
        bool changed = m_WantedTotalSynced != _wanted;
        // Clients copy the value into m_WantedTotal. A server or host leaves its own m_WantedTotal
        // untouched.
        if (!NetworkServer.active)
            m_WantedTotal = _wanted;
        if (changed && m_WantedLevelChanged != null)
            m_WantedLevelChanged();
    }

    /// <summary>
    /// Reads one bit of m_SyncedFlags. Example: flags 0b0000_0110 give true for index 2 and false
    /// for index 0. Indices 0 to 7 map onto the byte; higher ones test bits a byte never holds and
    /// give false.
    /// </summary>
    bool GetSyncedFlag(int _idx)
    {
        return (m_SyncedFlags & (1 << _idx)) != 0;
    }

    void SetSyncedFlag(int _idx, bool _value)
    {
        // Goes through Networkm_SyncedFlags rather than the field, so the change is flagged for
        // the next delta. Example: flags 0b0000_0001 with index 2 set to true give 0b0000_0101,
        // and clearing index 0 of that gives 0b0000_0100. An index of 8 or more is lost in the
        // byte cast and leaves the flags unchanged.
        Networkm_SyncedFlags = (byte)(_value ? (m_SyncedFlags | (1 << _idx)) : (m_SyncedFlags & ~(1 << _idx)));
    }

    /// <summary>
    /// Writes the synced state into writer. The bool tells the library whether anything was
    /// written.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        // Full snapshot: every field in a fixed order with no mask in front, which is the layout
        // OnDeserialize reads when initialState is true. Adding or moving a field here without the
        // same change there shifts every later read.
        if (forceAll)
        {
            writer.Write(m_RandomFailValueNet);
            writer.Write(m_SpeedAdjust);
            // The long goes through a ulong cast so a negative value survives. For example, -1
            // becomes 0xFFFFFFFFFFFFFFFF and casts back to -1 on read, though it takes the longest
            // packed form.
            writer.WritePackedUInt64((ulong)m_HijackerSnuid);
            writer.WritePackedUInt32((uint)m_InitialRandomSeed);
            // Byte and short fields are widened to uint and packed, so small values take fewer
            // bytes; the reader narrows each back with the matching cast.
            writer.WritePackedUInt32((uint)m_SyncedFlags);
            writer.WritePackedUInt32((uint)m_SyncedMoveType);
            // A negative m_BribeAmount sign-extends to a large uint, for example -1 to 0xFFFFFFFF,
            // and the (short) cast on read restores -1.
            writer.WritePackedUInt32((uint)m_BribeAmount);
            writer.Write(m_IsTrespassingInSecureArea);
            writer.WritePackedUInt32((uint)m_NameID);
            writer.WritePackedUInt32((uint)m_EnemyDataID);
            writer.WritePackedUInt32((uint)m_SpawnCount);
            // Each list is written by its own writer inside the same stream, between m_SpawnCount
            // and m_HealthSync. Its encoded length must therefore match what the paired reader
            // consumes, or every later field misreads.
            SyncListInt.WriteInstance(writer, m_SyncedAbilities);
            GeneratedNetworkCode._WriteStructSyncListVector_AIEntity(writer, m_QueuedCommandDisplay);
            GeneratedNetworkCode._WriteStructSyncListAbilityStates_AIEntity(writer, m_AbilityStates);
            writer.WritePackedUInt32((uint)m_HealthSync);
            writer.WritePackedUInt32((uint)m_ReviveAmount);
            writer.Write(m_MaxHealth);
            writer.WritePackedUInt32((uint)m_HealthState);
            // The weapon type goes as a fixed four-byte int rather than packed, and the reader
            // uses ReadInt32 to match.
            writer.Write((int)m_CurrentWeaponTypeSynced);
            writer.WritePackedUInt32((uint)m_WantedTotalSynced);
            // Returning true makes the full snapshot count as written even when every field holds
            // its default.
            return true;
        }
        // Delta path: the dirty mask goes first, then each dirty field in ascending bit order,
        // which is the same order as the full snapshot.
        uint bits = syncVarDirtyBits;
        // 0xFFFFF covers the 20 bits from 1 through 524288, one per field or list, so wrote is
        // true when any of them is dirty. Example: bits 5 (1 and 4) writes mask 5, then the
        // fail-value float and the packed snuid, and returns true.
        bool wrote = (bits & 0xFFFFFU) != 0;
        // The mask is written even when it is 0, so the reader always has one to consume.
        writer.WritePackedUInt32(bits);
        if ((bits & DirtyRandomFailValueNet) != 0) writer.Write(m_RandomFailValueNet);
        if ((bits & DirtySpeedAdjust) != 0) writer.Write(m_SpeedAdjust);
        if ((bits & DirtyHijackerSnuid) != 0) writer.WritePackedUInt64((ulong)m_HijackerSnuid);
        if ((bits & DirtyInitialRandomSeed) != 0) writer.WritePackedUInt32((uint)m_InitialRandomSeed);
        // The literal masks 16 through 1024 continue the sequence after DirtyInitialRandomSeed:
        // flags, move type, bribe amount, trespass bool, name id, enemy data id and spawn count,
        // each a single bit.
        if ((bits & 16U) != 0) writer.WritePackedUInt32((uint)m_SyncedFlags);
        if ((bits & 32U) != 0) writer.WritePackedUInt32((uint)m_SyncedMoveType);
        if ((bits & 64U) != 0) writer.WritePackedUInt32((uint)m_BribeAmount);
        if ((bits & 128U) != 0) writer.Write(m_IsTrespassingInSecureArea);
        if ((bits & 256U) != 0) writer.WritePackedUInt32((uint)m_NameID);
        if ((bits & 512U) != 0) writer.WritePackedUInt32((uint)m_EnemyDataID);
        if ((bits & 1024U) != 0) writer.WritePackedUInt32((uint)m_SpawnCount);
        if ((bits & DirtySyncedAbilities) != 0) SyncListInt.WriteInstance(writer, m_SyncedAbilities);
        if ((bits & DirtyQueuedCommandDisplay) != 0) GeneratedNetworkCode._WriteStructSyncListVector_AIEntity(writer, m_QueuedCommandDisplay);
        if ((bits & DirtyAbilityStates) != 0) GeneratedNetworkCode._WriteStructSyncListAbilityStates_AIEntity(writer, m_AbilityStates);
        // From 16384 up to 524288 the sequence resumes after the three list bits: health, revive
        // amount, max health, health state, weapon type and wanted total.
        if ((bits & 16384U) != 0) writer.WritePackedUInt32((uint)m_HealthSync);
        if ((bits & 32768U) != 0) writer.WritePackedUInt32((uint)m_ReviveAmount);
        if ((bits & 65536U) != 0) writer.Write(m_MaxHealth);
        if ((bits & 131072U) != 0) writer.WritePackedUInt32((uint)m_HealthState);
        if ((bits & 262144U) != 0) writer.Write((int)m_CurrentWeaponTypeSynced);
        if ((bits & 524288U) != 0) writer.WritePackedUInt32((uint)m_WantedTotalSynced);
        return wrote;
    }

    /// <summary>
    /// Mirror of OnSerialize: the same fields, types and order are read, so the two methods have to
    /// change together.
    /// </summary>
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        // The initial state carries no mask and every field. Values are stored directly, without
        // calling any change hook.
        if (initialState)
        {
            m_RandomFailValueNet = reader.ReadSingle();
            m_SpeedAdjust = reader.ReadSingle();
            // Read back through the casts the writer used, which restore negative longs and ints
            // bit for bit.
            m_HijackerSnuid = (long)reader.ReadPackedUInt64();
            m_InitialRandomSeed = (int)reader.ReadPackedUInt32();
            // Narrowing casts keep the low bits, so a byte written as 0 to 255 comes back
            // unchanged.
            m_SyncedFlags = (byte)reader.ReadPackedUInt32();
            m_SyncedMoveType = (byte)reader.ReadPackedUInt32();
            m_BribeAmount = (short)reader.ReadPackedUInt32();
            m_IsTrespassingInSecureArea = reader.ReadBoolean();
            m_NameID = (short)reader.ReadPackedUInt32();
            m_EnemyDataID = (int)reader.ReadPackedUInt32();
            m_SpawnCount = (int)reader.ReadPackedUInt32();
            SyncListInt.ReadReference(reader, m_SyncedAbilities);
            GeneratedNetworkCode._ReadStructSyncListVector_AIEntity(reader, m_QueuedCommandDisplay);
            GeneratedNetworkCode._ReadStructSyncListAbilityStates_AIEntity(reader, m_AbilityStates);
            m_HealthSync = (byte)reader.ReadPackedUInt32();
            m_ReviveAmount = (byte)reader.ReadPackedUInt32();
            m_MaxHealth = reader.ReadSingle();
            m_HealthState = (byte)reader.ReadPackedUInt32();
            // ReadInt32 pairs with the writer's fixed-size int. Reading this field packed would
            // misalign every field after it.
            m_CurrentWeaponTypeSynced = (WeaponType)reader.ReadInt32();
            m_WantedTotalSynced = (byte)reader.ReadPackedUInt32();
            return;
        }
        // In a delta the mask comes first and decides which fields follow, in the writer's order.
        uint bits = reader.ReadPackedUInt32();
        if ((bits & DirtyRandomFailValueNet) != 0) m_RandomFailValueNet = reader.ReadSingle();
        if ((bits & DirtySpeedAdjust) != 0) m_SpeedAdjust = reader.ReadSingle();
        // A field with a hook is read into a local, passed to the hook while the field still holds
        // the old value, and only then stored. The XOR in OnSyncedFlagsChanged and the comparison
        // in WantedTotalSyncHook rely on that order.
        if ((bits & DirtyHijackerSnuid) != 0) { long v = (long)reader.ReadPackedUInt64(); OnHijackerChanged(v); m_HijackerSnuid = v; }
        if ((bits & DirtyInitialRandomSeed) != 0) { int v = (int)reader.ReadPackedUInt32(); OnInitialRandomSeedChanged(v); m_InitialRandomSeed = v; }
        if ((bits & 16U) != 0) { byte v = (byte)reader.ReadPackedUInt32(); OnSyncedFlagsChanged(v); m_SyncedFlags = v; }
        if ((bits & 32U) != 0) { byte v = (byte)reader.ReadPackedUInt32(); OnSyncedMoveType(v); m_SyncedMoveType = v; }
        // Bribe amount, trespass bool, name id, enemy data id and spawn count have no hook and are
        // stored immediately.
        if ((bits & 64U) != 0) m_BribeAmount = (short)reader.ReadPackedUInt32();
        if ((bits & 128U) != 0) m_IsTrespassingInSecureArea = reader.ReadBoolean();
        if ((bits & 256U) != 0) m_NameID = (short)reader.ReadPackedUInt32();
        if ((bits & 512U) != 0) m_EnemyDataID = (int)reader.ReadPackedUInt32();
        if ((bits & 1024U) != 0) m_SpawnCount = (int)reader.ReadPackedUInt32();
        // The three lists are read into the existing list objects passed in, at the same stream
        // position the writer used.
        if ((bits & DirtySyncedAbilities) != 0) SyncListInt.ReadReference(reader, m_SyncedAbilities);
        if ((bits & DirtyQueuedCommandDisplay) != 0) GeneratedNetworkCode._ReadStructSyncListVector_AIEntity(reader, m_QueuedCommandDisplay);
        if ((bits & DirtyAbilityStates) != 0) GeneratedNetworkCode._ReadStructSyncListAbilityStates_AIEntity(reader, m_AbilityStates);
        // Health and health state each dirty the tracker before the new byte is stored. Revive
        // amount and max health are stored without a hook.
        if ((bits & 16384U) != 0) { byte v = (byte)reader.ReadPackedUInt32(); OnHealthSyncChanged(v); m_HealthSync = v; }
        if ((bits & 32768U) != 0) m_ReviveAmount = (byte)reader.ReadPackedUInt32();
        if ((bits & 65536U) != 0) m_MaxHealth = reader.ReadSingle();
        if ((bits & 131072U) != 0) { byte v = (byte)reader.ReadPackedUInt32(); OnHealthStateChanged(v); m_HealthState = v; }
        // The weapon hook sees the old synced type, but it acts only on clients after start and
        // skips WeaponType.Max.
        if ((bits & 262144U) != 0) { WeaponType v = (WeaponType)reader.ReadInt32(); OnCurrentWeaponTypeChanged(v); m_CurrentWeaponTypeSynced = v; }
        // Wanted total is last in both orders. A field added after it would need the next bit,
        // 1048576, which lies outside the 0xFFFFF test in OnSerialize.
        if ((bits & 524288U) != 0) { byte v = (byte)reader.ReadPackedUInt32(); WantedTotalSyncHook(v); m_WantedTotalSynced = v; }
    }

    /// <summary>
    /// RPC ids. Each pairs one RPC name with the Invoke delegate registered in the static
    /// constructor, and the sender's _StartRpc call uses the same id. Both ends must hold identical
    /// values for a message to reach its receiver.
    /// </summary>
    private static int kRpcRpcDumpTeleportNeeded = 551422444;
    private static int kRpcRpcRequestDespawn = -1554252123;
    private static int kRpcRpcTeleport = -1049566843;
    private static int kRpcRpcChangeCoverNode = -55385711;
    private static int kRpcRpcIDStateNetworkDummy = -1216144098;
    private static int kRpcRpcIDStateInvestigateSuspect = -2058368676;
    private static int kRpcRpcIDStateInvestigateSuspectPosList = 1326360988;
    private static int kRpcRpcIDStateInvestigateSuspectTarget = -1895830993;
    private static int kRpcRpcIDStateTerminateDownedTarget = -1421652489;
    private static int kRpcRpcIDStateInvestigateTarget = -1913813782;
    private static int kRpcRpcIDRunToCover = 219844388;
    private static int kRpcRpcIDGotoPointEndFacing = 842977149;
    private static int kRpcRpcSetPosAndYaw = 125713722;
    private static int kRpcRpcIDGotoPointUpdateDestCheap = 897287426;
    private static int kRpcRpcIDGotoPointUpdateDest = -1375412595;
    private static int kRpcRpcIDStateBasicInteractUpdateMoveType = 1992532786;
    private static int kRpcRpcStartInteractionForBasicInteract = 617980165;
    private static int kRpcRpcIDGotoPoint = -1284556360;
    private static int kRpcRpcIDStateLerpToPoint = 1104885592;
    private static int kRpcRpcIDGoToTransform = 1334714108;
    private static int kRpcRpcIDGoToTransformP = 743382930;
    private static int kRpcRpcIDStateDroneFollow = -691614515;
    private static int kRpcRpcIDStateGotoAndHeadShot = 1585317608;
    private static int kRpcRpcIDStateDroneTransitionInOut = -4692904;
    private static int kRpcRpcIDStatePatrolGraph = 2025772868;
    private static int kRpcRpcIDSStateCoverCombat = -1578810216;
    private static int kRpcRpcIDStateDowned = -749850777;
    private static int kRpcRpcIDStateStunned = -158116073;
    private static int kRpcRpcIDStateCall = -1542561446;
    private static int kRpcRpcIDStateCheckSmoke = -739481747;
    private static int kRpcRpcIDSquadMemberState = -605695320;
    private static int kRpcRpcIDStateGotoAndKill = -729391372;
    private static int kRpcRpcIDStateValrafenGotoAndKill = -1296956425;
    private static int kRpcRpcIDStateMeleeAttack = -1365153570;
    private static int kRpcRpcIDStateEscortToPoint = 1865795101;
    private static int kRpcRpcIDStateArrested = 1711897920;
    private static int kRpcRpcIDStateArrestSecure = -8639144;
    private static int kRpcRpcIDStateAttackedByMiniMech = 1942626038;
    private static int kRpcRpcIDStateMiniMechAttack = -748578792;
    private static int kRpcRpcIDStateMiniMechExplosiveAttack = 985121149;
    private static int kRpcRpcIDStateCoverShoot = -1440917044;
    private static int kRpcRpcIDStateCoverShootPos = 554636974;
    private static int kRpcRpcIDThrowProjectilePos = -1148697168;
    private static int kRpcRpcIDThrowProjectileTransform = 985656808;
    private static int kRpcRpcIDStateFlee = -1540298814;
    private static int kRpcRpcIDStateTalk = -1539921272;
    private static int kRpcRpcStopShooting = -560602497;
    private static int kRpcRpcStartShootingPos = -429500543;
    private static int kRpcRpcStartShootingTransform = -1224913223;
    private static int kRpcRpcSetWeaponTarget = -1449569697;
    private static int kRpcRpcIDShootTransform = -200052136;
    private static int kRpcRpcIDShootPos = 156505824;
    private static int kRpcRpcAddChildState = 834391812;
    private static int kRpcRpcIDUpdateMiniMechAttackStartAttack = 503660880;
    private static int kRpcRpcIDUpdateStateEscortToPointWithAttack = 343993386;
    private static int kRpcRpcStateMeleeAttackDoAttack = 147463126;
    private static int kRpcRpcIDUpdateGotoPoint = -818269967;
    private static int kRpcRpcIDUpdateGotoTransform = 1538002133;
    private static int kRpcRpcIDUpdateStateGotoAndKill = -642851873;
    private static int kRpcRpcReplaceState = -1589108425;
    private static int kRpcRpcPushNewState = -1010272283;
    private static int kRpcRpcPopState = 1243616304;
    private static int kRpcRpcSetStateFloat = 2103293213;
    private static int kRpcRpcSetAnimNormalizedFloat = -1837829598;
    private static int kRpcRpcSetAnimNormalizedFloatDupe = -1375535352;
    private static int kRpcRpcSetAnimFloat = 660779899;
    private static int kRpcRpcSetAnimInt = 382477460;
    private static int kRpcRpcSetAnimBool = 222904717;
    private static int kRpcRpcSetAnimTrigger = 1343969375;
    private static int kRpcRpcResetAnimTrigger = -1677632280;
    private static int kRpcRpcSetRootMotion = -1889542432;
    private static int kRpcRpcClearCommands = -1830758491;
    private static int kRpcRpcClearCommandsExceptGoto = 1834487289;
    private static int kRpcRpcReloadClip = -546276933;
    private static int kRpcRpcNetworkItemPlaced = 792994604;
    private static int kRpcRpcSetMoveSpeed = 559758988;
    private static int kRpcRpcOutOfAmmo = -2003822469;
    private static int kRpcRpcLerpTo = -1220748830;
    private static int kRpcRpcFaceDirectionInstant = 789926609;
    private static int kRpcRpcSetForceFaceDir = -293358313;
    private static int kRpcRpcSetForceFacePos = -293379108;
    private static int kRpcRpcIDFollowState = -500835275;
    private static int kRpcRpcIDStateAquireTarget = -435521460;
    private static int kRpcRpcIDStateAttackMove = 1764755071;
    private static int kRpcRpcIDStateBasicInteraction = -1340920736;
    private static int kRpcRpcIDStateDoJob = -1477152908;
    private static int kRpcRpcIDStateFleePos = -1261104664;
    private static int kRpcRpcIDStateGiantMechAI = -444492052;
    private static int kRpcRpcIDStateGuard = -1484572735;
    private static int kRpcRpcIDStateHackTarget = -1424696234;
    private static int kRpcRpcIDStateInCover = -728318956;
    private static int kRpcRpcIDStateKnockBack = 1584146847;
    private static int kRpcRpcIDStateLookAt = -845991690;
    private static int kRpcRpcIDStateLookAtPos = 1451305060;
    private static int kRpcRpcIDStatePickupItem = 898955509;
    private static int kRpcRpcIDStatePopBackToCover = 539152544;
    private static int kRpcRpcIDStatePopOutOfCover = 1538834247;
    private static int kRpcRpcIDStateReload = -1004511649;
    private static int kRpcRpcIDStateReturnToBase = 2054393656;
    private static int kRpcRpcIDStateReviveTarget = -2106803934;
    private static int kRpcRpcIDStateRevived = 85862411;
    private static int kRpcRpcIDStateScrambled = -1753626893;
    private static int kRpcRpcIDStateSearch = -93294004;
    private static int kRpcRpcIDStateZipWire = 1470757536;
    private static int kRpcRpcLocomotionStop = 1196306937;
    private static int kRpcRpcStartHijacking = 87376880;
    private static int kRpcRpcStartSelfExplodeFuse = 315155468;
    /// <summary>
    /// Ids for the three sync lists. The same value binds a list in InitSyncLists and registers its
    /// InvokeSyncList delegate.
    /// </summary>
    private static int kListm_SyncedAbilities = 930347625;
    private static int kListm_QueuedCommandDisplay = -805944727;
    private static int kListm_AbilityStates = 2000047823;

    /// <summary>
    /// Runs once for the type before first use and fills the library's table that maps each id to a
    /// static Invoke method. A message whose id is not registered here finds no delegate in this
    /// class.
    /// </summary>
    static AIEntity()
    {
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcDumpTeleportNeeded, InvokeRpcRpcDumpTeleportNeeded);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcRequestDespawn, InvokeRpcRpcRequestDespawn);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcTeleport, InvokeRpcRpcTeleport);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcChangeCoverNode, InvokeRpcRpcChangeCoverNode);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateNetworkDummy, InvokeRpcRpcIDStateNetworkDummy);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateInvestigateSuspect, InvokeRpcRpcIDStateInvestigateSuspect);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateInvestigateSuspectPosList, InvokeRpcRpcIDStateInvestigateSuspectPosList);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateInvestigateSuspectTarget, InvokeRpcRpcIDStateInvestigateSuspectTarget);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateTerminateDownedTarget, InvokeRpcRpcIDStateTerminateDownedTarget);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateInvestigateTarget, InvokeRpcRpcIDStateInvestigateTarget);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDRunToCover, InvokeRpcRpcIDRunToCover);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDGotoPointEndFacing, InvokeRpcRpcIDGotoPointEndFacing);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcSetPosAndYaw, InvokeRpcRpcSetPosAndYaw);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDGotoPointUpdateDestCheap, InvokeRpcRpcIDGotoPointUpdateDestCheap);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDGotoPointUpdateDest, InvokeRpcRpcIDGotoPointUpdateDest);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateBasicInteractUpdateMoveType, InvokeRpcRpcIDStateBasicInteractUpdateMoveType);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcStartInteractionForBasicInteract, InvokeRpcRpcStartInteractionForBasicInteract);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDGotoPoint, InvokeRpcRpcIDGotoPoint);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateLerpToPoint, InvokeRpcRpcIDStateLerpToPoint);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDGoToTransform, InvokeRpcRpcIDGoToTransform);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDGoToTransformP, InvokeRpcRpcIDGoToTransformP);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateDroneFollow, InvokeRpcRpcIDStateDroneFollow);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateGotoAndHeadShot, InvokeRpcRpcIDStateGotoAndHeadShot);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateDroneTransitionInOut, InvokeRpcRpcIDStateDroneTransitionInOut);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStatePatrolGraph, InvokeRpcRpcIDStatePatrolGraph);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDSStateCoverCombat, InvokeRpcRpcIDSStateCoverCombat);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateDowned, InvokeRpcRpcIDStateDowned);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateStunned, InvokeRpcRpcIDStateStunned);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateCall, InvokeRpcRpcIDStateCall);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateCheckSmoke, InvokeRpcRpcIDStateCheckSmoke);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDSquadMemberState, InvokeRpcRpcIDSquadMemberState);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateGotoAndKill, InvokeRpcRpcIDStateGotoAndKill);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateValrafenGotoAndKill, InvokeRpcRpcIDStateValrafenGotoAndKill);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateMeleeAttack, InvokeRpcRpcIDStateMeleeAttack);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateEscortToPoint, InvokeRpcRpcIDStateEscortToPoint);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateArrested, InvokeRpcRpcIDStateArrested);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateArrestSecure, InvokeRpcRpcIDStateArrestSecure);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateAttackedByMiniMech, InvokeRpcRpcIDStateAttackedByMiniMech);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateMiniMechAttack, InvokeRpcRpcIDStateMiniMechAttack);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateMiniMechExplosiveAttack, InvokeRpcRpcIDStateMiniMechExplosiveAttack);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateCoverShoot, InvokeRpcRpcIDStateCoverShoot);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateCoverShootPos, InvokeRpcRpcIDStateCoverShootPos);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDThrowProjectilePos, InvokeRpcRpcIDThrowProjectilePos);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDThrowProjectileTransform, InvokeRpcRpcIDThrowProjectileTransform);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateFlee, InvokeRpcRpcIDStateFlee);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateTalk, InvokeRpcRpcIDStateTalk);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcStopShooting, InvokeRpcRpcStopShooting);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcStartShootingPos, InvokeRpcRpcStartShootingPos);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcStartShootingTransform, InvokeRpcRpcStartShootingTransform);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcSetWeaponTarget, InvokeRpcRpcSetWeaponTarget);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDShootTransform, InvokeRpcRpcIDShootTransform);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDShootPos, InvokeRpcRpcIDShootPos);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcAddChildState, InvokeRpcRpcAddChildState);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDUpdateMiniMechAttackStartAttack, InvokeRpcRpcIDUpdateMiniMechAttackStartAttack);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDUpdateStateEscortToPointWithAttack, InvokeRpcRpcIDUpdateStateEscortToPointWithAttack);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcStateMeleeAttackDoAttack, InvokeRpcRpcStateMeleeAttackDoAttack);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDUpdateGotoPoint, InvokeRpcRpcIDUpdateGotoPoint);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDUpdateGotoTransform, InvokeRpcRpcIDUpdateGotoTransform);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDUpdateStateGotoAndKill, InvokeRpcRpcIDUpdateStateGotoAndKill);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcReplaceState, InvokeRpcRpcReplaceState);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcPushNewState, InvokeRpcRpcPushNewState);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcPopState, InvokeRpcRpcPopState);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcSetStateFloat, InvokeRpcRpcSetStateFloat);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcSetAnimNormalizedFloat, InvokeRpcRpcSetAnimNormalizedFloat);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcSetAnimNormalizedFloatDupe, InvokeRpcRpcSetAnimNormalizedFloatDupe);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcSetAnimFloat, InvokeRpcRpcSetAnimFloat);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcSetAnimInt, InvokeRpcRpcSetAnimInt);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcSetAnimBool, InvokeRpcRpcSetAnimBool);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcSetAnimTrigger, InvokeRpcRpcSetAnimTrigger);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcResetAnimTrigger, InvokeRpcRpcResetAnimTrigger);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcSetRootMotion, InvokeRpcRpcSetRootMotion);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcClearCommands, InvokeRpcRpcClearCommands);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcClearCommandsExceptGoto, InvokeRpcRpcClearCommandsExceptGoto);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcReloadClip, InvokeRpcRpcReloadClip);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcNetworkItemPlaced, InvokeRpcRpcNetworkItemPlaced);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcSetMoveSpeed, InvokeRpcRpcSetMoveSpeed);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcOutOfAmmo, InvokeRpcRpcOutOfAmmo);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcLerpTo, InvokeRpcRpcLerpTo);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcFaceDirectionInstant, InvokeRpcRpcFaceDirectionInstant);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcSetForceFaceDir, InvokeRpcRpcSetForceFaceDir);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcSetForceFacePos, InvokeRpcRpcSetForceFacePos);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDFollowState, InvokeRpcRpcIDFollowState);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateAquireTarget, InvokeRpcRpcIDStateAquireTarget);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateAttackMove, InvokeRpcRpcIDStateAttackMove);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateBasicInteraction, InvokeRpcRpcIDStateBasicInteraction);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateDoJob, InvokeRpcRpcIDStateDoJob);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateFleePos, InvokeRpcRpcIDStateFleePos);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateGiantMechAI, InvokeRpcRpcIDStateGiantMechAI);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateGuard, InvokeRpcRpcIDStateGuard);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateHackTarget, InvokeRpcRpcIDStateHackTarget);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateInCover, InvokeRpcRpcIDStateInCover);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateKnockBack, InvokeRpcRpcIDStateKnockBack);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateLookAt, InvokeRpcRpcIDStateLookAt);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateLookAtPos, InvokeRpcRpcIDStateLookAtPos);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStatePickupItem, InvokeRpcRpcIDStatePickupItem);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStatePopBackToCover, InvokeRpcRpcIDStatePopBackToCover);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStatePopOutOfCover, InvokeRpcRpcIDStatePopOutOfCover);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateReload, InvokeRpcRpcIDStateReload);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateReturnToBase, InvokeRpcRpcIDStateReturnToBase);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateReviveTarget, InvokeRpcRpcIDStateReviveTarget);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateRevived, InvokeRpcRpcIDStateRevived);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateScrambled, InvokeRpcRpcIDStateScrambled);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateSearch, InvokeRpcRpcIDStateSearch);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcIDStateZipWire, InvokeRpcRpcIDStateZipWire);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcLocomotionStop, InvokeRpcRpcLocomotionStop);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcStartHijacking, InvokeRpcRpcStartHijacking);
        RegisterRpcDelegate(typeof(AIEntity), kRpcRpcStartSelfExplodeFuse, InvokeRpcRpcStartSelfExplodeFuse);
        // The list registrations use the kListm ids, the same ones InitSyncLists passes when
        // binding the instances.
        RegisterSyncListDelegate(typeof(AIEntity), kListm_SyncedAbilities, InvokeSyncListm_SyncedAbilities);
        RegisterSyncListDelegate(typeof(AIEntity), kListm_QueuedCommandDisplay, InvokeSyncListm_QueuedCommandDisplay);
        RegisterSyncListDelegate(typeof(AIEntity), kListm_AbilityStates, InvokeSyncListm_AbilityStates);
        // Registers the behaviour name with NetworkCRC, the library's script-compatibility check,
        // with 0 as its channel value.
        NetworkCRC.RegisterBehaviour("AIEntity", 0);
    }

    /// <summary>
    /// Argument-free RPC. _StartRpc prepares a writer for kRpcRpcRequestDespawn, a null writer
    /// means nothing is sent, and SendRPCInternal ships the message. Every Call method below
    /// follows this shape, differing only in what is written between those two calls.
    /// </summary>
    public void CallRpcRequestDespawn()
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcRequestDespawn, "RpcRequestDespawn");
        // When no writer comes back the method simply returns, so the caller gets no sign that the
        // RPC was not sent.
        if (networkWriter == null)
            return;

        // Channel 0 is passed for every RPC in this part.
        SendRPCInternal(networkWriter, 0, "RpcRequestDespawn");
    }
    /// <summary>
    /// Payload: the position as three raw floats (12 bytes), then one bool byte. The receiving Rpc
    /// method gets them in that order.
    /// </summary>
    public void CallRpcTeleport(Vector3 _p0, bool _p1)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcTeleport, "RpcTeleport");
        if (networkWriter == null)
            return;
        networkWriter.Write(_p0);
        networkWriter.Write(_p1);
        SendRPCInternal(networkWriter, 0, "RpcTeleport");
    }
    /// <summary>
    /// The int is packed through a uint cast. A value of -1 becomes 0xFFFFFFFF and takes the
    /// longest packed form, while small non-negative ids take the fewest bytes.
    /// </summary>
    public void CallRpcChangeCoverNode(int _p0)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcChangeCoverNode, "RpcChangeCoverNode");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)_p0);
        SendRPCInternal(networkWriter, 0, "RpcChangeCoverNode");
    }
    /// <summary>
    /// Every RpcID sender writes ID first as a packed uint, and the matching Invoke reads it first
    /// and casts it back to int; this one sends nothing else.
    /// </summary>
    public void CallRpcIDStateNetworkDummy(int ID)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateNetworkDummy, "RpcIDStateNetworkDummy");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        SendRPCInternal(networkWriter, 0, "RpcIDStateNetworkDummy");
    }
    /// <summary>
    /// Layout: packed ID, a Vector3, then two bools. Swapping _p2 and _p3 at a call site would not
    /// show on the wire, since both are one-byte bools.
    /// </summary>
    public void CallRpcIDStateInvestigateSuspect(int ID, Vector3 _p1, bool _p2, bool _p3)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateInvestigateSuspect, "RpcIDStateInvestigateSuspect");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.Write(_p1);
        networkWriter.Write(_p2);
        networkWriter.Write(_p3);
        SendRPCInternal(networkWriter, 0, "RpcIDStateInvestigateSuspect");
    }
    /// <summary>
    /// The array is written by _WriteArrayVector3_None after the packed ID, and its length encoding
    /// is handled inside that helper.
    /// </summary>
    public void CallRpcIDStateInvestigateSuspectPosList(int ID, Vector3[] _p1)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateInvestigateSuspectPosList, "RpcIDStateInvestigateSuspectPosList");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        GeneratedNetworkCode._WriteArrayVector3_None(networkWriter, _p1);
        SendRPCInternal(networkWriter, 0, "RpcIDStateInvestigateSuspectPosList");
    }
    /// <summary>
    /// The target is already a uint and is packed without a cast. Two bools follow, as in
    /// CallRpcIDStateInvestigateSuspect.
    /// </summary>
    public void CallRpcIDStateInvestigateSuspectTarget(int ID, uint _p1, bool _p2, bool _p3)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateInvestigateSuspectTarget, "RpcIDStateInvestigateSuspectTarget");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.WritePackedUInt32(_p1);
        networkWriter.Write(_p2);
        networkWriter.Write(_p3);
        SendRPCInternal(networkWriter, 0, "RpcIDStateInvestigateSuspectTarget");
    }
    /// <summary>
    /// Packed ID, packed target uint, then one bool.
    /// </summary>
    public void CallRpcIDStateTerminateDownedTarget(int ID, uint _p1, bool _p2)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateTerminateDownedTarget, "RpcIDStateTerminateDownedTarget");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.WritePackedUInt32(_p1);
        networkWriter.Write(_p2);
        SendRPCInternal(networkWriter, 0, "RpcIDStateTerminateDownedTarget");
    }
    /// <summary>
    /// Two packed values only: the state ID and the uint target.
    /// </summary>
    public void CallRpcIDStateInvestigateTarget(int ID, uint _p1)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateInvestigateTarget, "RpcIDStateInvestigateTarget");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.WritePackedUInt32(_p1);
        SendRPCInternal(networkWriter, 0, "RpcIDStateInvestigateTarget");
    }
    /// <summary>
    /// MoveType is written as a fixed four-byte int while the final int is packed. The receiver
    /// must use ReadInt32 for the third field and a packed read for the last.
    /// </summary>
    public void CallRpcIDRunToCover(int ID, bool _p1, MoveType _p2, bool _p3, int _p4)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDRunToCover, "RpcIDRunToCover");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.Write(_p1);
        networkWriter.Write((int)_p2);
        networkWriter.Write(_p3);
        networkWriter.WritePackedUInt32((uint)_p4);
        SendRPCInternal(networkWriter, 0, "RpcIDRunToCover");
    }
    /// <summary>
    /// Packed ID, then the Vector3 as three raw floats.
    /// </summary>
    public void CallRpcIDGotoPointEndFacing(int ID, Vector3 _p1)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDGotoPointEndFacing, "RpcIDGotoPointEndFacing");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.Write(_p1);
        SendRPCInternal(networkWriter, 0, "RpcIDGotoPointEndFacing");
    }
    /// <summary>
    /// Not tied to a state ID: a raw Vector3 and a yaw float, 16 bytes in all.
    /// </summary>
    public void CallRpcSetPosAndYaw(Vector3 _p0, float _p1)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcSetPosAndYaw, "RpcSetPosAndYaw");
        if (networkWriter == null)
            return;
        networkWriter.Write(_p0);
        networkWriter.Write(_p1);
        SendRPCInternal(networkWriter, 0, "RpcSetPosAndYaw");
    }
    /// <summary>
    /// CallRpcIDGotoPointUpdateDest sends two full Vector3s and two floats. This one sends the
    /// packed ID and one Vector3Compressed5cm value written by its helper on GeneratedNetworkCode.
    /// </summary>
    public void CallRpcIDGotoPointUpdateDestCheap(int ID, Vector3Compressed5cm _p1)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDGotoPointUpdateDestCheap, "RpcIDGotoPointUpdateDestCheap");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        GeneratedNetworkCode._WriteVector3Compressed5cm_None(networkWriter, _p1);
        SendRPCInternal(networkWriter, 0, "RpcIDGotoPointUpdateDestCheap");
    }
    /// <summary>
    /// After the packed ID come two Vector3s and two floats: eight floats, or 32 bytes.
    /// </summary>
    public void CallRpcIDGotoPointUpdateDest(int ID, Vector3 _p1, Vector3 _p2, float _p3, float _p4)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDGotoPointUpdateDest, "RpcIDGotoPointUpdateDest");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.Write(_p1);
        networkWriter.Write(_p2);
        networkWriter.Write(_p3);
        networkWriter.Write(_p4);
        SendRPCInternal(networkWriter, 0, "RpcIDGotoPointUpdateDest");
    }
    /// <summary>
    /// MoveType goes as a fixed four-byte int after the packed ID.
    /// </summary>
    public void CallRpcIDStateBasicInteractUpdateMoveType(int ID, MoveType _p1)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateBasicInteractUpdateMoveType, "RpcIDStateBasicInteractUpdateMoveType");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.Write((int)_p1);
        SendRPCInternal(networkWriter, 0, "RpcIDStateBasicInteractUpdateMoveType");
    }
    /// <summary>
    /// One packed uint and no state ID.
    /// </summary>
    public void CallRpcStartInteractionForBasicInteract(uint _p0)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcStartInteractionForBasicInteract, "RpcStartInteractionForBasicInteract");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32(_p0);
        SendRPCInternal(networkWriter, 0, "RpcStartInteractionForBasicInteract");
    }
    /// <summary>
    /// Eight values. The three byte arguments are widened and packed, the ints are packed through
    /// uint casts, and _p5 stays a raw Vector3. The receiving end must narrow the bytes back at the
    /// same positions.
    /// </summary>
    public void CallRpcIDGotoPoint(int ID, Vector3Compressed5cm _p1, int _p2, byte _p3, byte _p4, Vector3 _p5, byte _p6, int _p7)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDGotoPoint, "RpcIDGotoPoint");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        GeneratedNetworkCode._WriteVector3Compressed5cm_None(networkWriter, _p1);
        networkWriter.WritePackedUInt32((uint)_p2);
        networkWriter.WritePackedUInt32((uint)_p3);
        networkWriter.WritePackedUInt32((uint)_p4);
        networkWriter.Write(_p5);
        networkWriter.WritePackedUInt32((uint)_p6);
        networkWriter.WritePackedUInt32((uint)_p7);
        SendRPCInternal(networkWriter, 0, "RpcIDGotoPoint");
    }
    /// <summary>
    /// Packed ID, the target Vector3, then _p2 and _p3 as floats in that order.
    /// </summary>
    public void CallRpcIDStateLerpToPoint(int ID, Vector3 _p1, float _p2, float _p3)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateLerpToPoint, "RpcIDStateLerpToPoint");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.Write(_p1);
        networkWriter.Write(_p2);
        networkWriter.Write(_p3);
        SendRPCInternal(networkWriter, 0, "RpcIDStateLerpToPoint");
    }
    /// <summary>
    /// Twelve values. ID and _p1 are packed, then come floats and Vector3s, with MoveType as a
    /// four-byte int in sixth place. Any reordering here has to be repeated in the reader.
    /// </summary>
    public void CallRpcIDGoToTransform(int ID, uint _p1, float _p2, float _p3, Vector3 _p4, MoveType _p5, bool _p6, float _p7, Vector3 _p8, float _p9, float _p10, float _p11)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDGoToTransform, "RpcIDGoToTransform");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.WritePackedUInt32(_p1);
        networkWriter.Write(_p2);
        networkWriter.Write(_p3);
        networkWriter.Write(_p4);
        networkWriter.Write((int)_p5);
        networkWriter.Write(_p6);
        networkWriter.Write(_p7);
        networkWriter.Write(_p8);
        networkWriter.Write(_p9);
        networkWriter.Write(_p10);
        networkWriter.Write(_p11);
        SendRPCInternal(networkWriter, 0, "RpcIDGoToTransform");
    }
    /// <summary>
    /// Two packed values: the ID and one uint.
    /// </summary>
    public void CallRpcIDStateDroneFollow(int ID, uint _p1)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateDroneFollow, "RpcIDStateDroneFollow");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.WritePackedUInt32(_p1);
        SendRPCInternal(networkWriter, 0, "RpcIDStateDroneFollow");
    }
    /// <summary>
    /// Same two-value layout as CallRpcIDStateDroneFollow.
    /// </summary>
    public void CallRpcIDStateGotoAndHeadShot(int ID, uint _p1)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateGotoAndHeadShot, "RpcIDStateGotoAndHeadShot");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.WritePackedUInt32(_p1);
        SendRPCInternal(networkWriter, 0, "RpcIDStateGotoAndHeadShot");
    }
    /// <summary>
    /// Two packed uints follow the ID, then three one-byte bools in parameter order.
    /// </summary>
    public void CallRpcIDStatePatrolGraph(int ID, uint _p1, uint _p2, bool _p3, bool _p4, bool _p5)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStatePatrolGraph, "RpcIDStatePatrolGraph");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.WritePackedUInt32(_p1);
        networkWriter.WritePackedUInt32(_p2);
        networkWriter.Write(_p3);
        networkWriter.Write(_p4);
        networkWriter.Write(_p5);
        SendRPCInternal(networkWriter, 0, "RpcIDStatePatrolGraph");
    }
    /// <summary>
    /// GroupID travels as a fixed four-byte int through a cast, so its numbering must agree on both
    /// ends; the ints and the uint around it are packed.
    /// </summary>
    public void CallRpcIDSStateCoverCombat(int ID, GroupID _p1, Vector3 _p2, int _p3, bool _p4, uint _p5, bool _p6)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDSStateCoverCombat, "RpcIDSStateCoverCombat");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.Write((int)_p1);
        networkWriter.Write(_p2);
        networkWriter.WritePackedUInt32((uint)_p3);
        networkWriter.Write(_p4);
        networkWriter.WritePackedUInt32(_p5);
        networkWriter.Write(_p6);
        SendRPCInternal(networkWriter, 0, "RpcIDSStateCoverCombat");
    }
    /// <summary>
    /// Packed ID plus one raw four-byte float.
    /// </summary>
    public void CallRpcIDStateDowned(int ID, float _p1)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateDowned, "RpcIDStateDowned");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.Write(_p1);
        SendRPCInternal(networkWriter, 0, "RpcIDStateDowned");
    }
    /// <summary>
    /// Same layout as CallRpcIDStateDowned: packed ID, then a float.
    /// </summary>
    public void CallRpcIDStateStunned(int ID, float _p1)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateStunned, "RpcIDStateStunned");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.Write(_p1);
        SendRPCInternal(networkWriter, 0, "RpcIDStateStunned");
    }
    /// <summary>
    /// CallType goes as a four-byte int after the ID.
    /// </summary>
    public void CallRpcIDStateCall(int ID, CallType _p1)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateCall, "RpcIDStateCall");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.Write((int)_p1);
        SendRPCInternal(networkWriter, 0, "RpcIDStateCall");
    }
    /// <summary>
    /// After the packed ID come a Vector3, two floats and a bool: 12 + 8 + 1 = 21 bytes.
    /// </summary>
    public void CallRpcIDStateCheckSmoke(int ID, Vector3 _p1, float _p2, float _p3, bool _p4)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateCheckSmoke, "RpcIDStateCheckSmoke");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.Write(_p1);
        networkWriter.Write(_p2);
        networkWriter.Write(_p3);
        networkWriter.Write(_p4);
        SendRPCInternal(networkWriter, 0, "RpcIDStateCheckSmoke");
    }
    /// <summary>
    /// Only the packed state ID is sent.
    /// </summary>
    public void CallRpcIDSquadMemberState(int ID)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDSquadMemberState, "RpcIDSquadMemberState");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        SendRPCInternal(networkWriter, 0, "RpcIDSquadMemberState");
    }
    /// <summary>
    /// The long target is packed through a ulong cast, as m_HijackerSnuid is in OnSerialize, and
    /// two bools follow.
    /// </summary>
    public void CallRpcIDStateGotoAndKill(int ID, long _p1, bool _p2, bool _p3)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateGotoAndKill, "RpcIDStateGotoAndKill");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.WritePackedUInt64((ulong)_p1);
        networkWriter.Write(_p2);
        networkWriter.Write(_p3);
        SendRPCInternal(networkWriter, 0, "RpcIDStateGotoAndKill");
    }
    /// <summary>
    /// Two packed values. A uint of 0 takes a single byte, like any small value.
    /// </summary>
    public void CallRpcIDStateValrafenGotoAndKill(int ID, uint _p1)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateValrafenGotoAndKill, "RpcIDStateValrafenGotoAndKill");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.WritePackedUInt32(_p1);
        SendRPCInternal(networkWriter, 0, "RpcIDStateValrafenGotoAndKill");
    }
    /// <summary>
    /// Packed ID, packed uint, then a four-byte float.
    /// </summary>
    public void CallRpcIDStateMeleeAttack(int ID, uint _p1, float _p2)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateMeleeAttack, "RpcIDStateMeleeAttack");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.WritePackedUInt32(_p1);
        networkWriter.Write(_p2);
        SendRPCInternal(networkWriter, 0, "RpcIDStateMeleeAttack");
    }
    /// <summary>
    /// Same layout as CallRpcIDStateMeleeAttack.
    /// </summary>
    public void CallRpcIDStateEscortToPoint(int ID, uint _p1, float _p2)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateEscortToPoint, "RpcIDStateEscortToPoint");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.WritePackedUInt32(_p1);
        networkWriter.Write(_p2);
        SendRPCInternal(networkWriter, 0, "RpcIDStateEscortToPoint");
    }
    /// <summary>
    /// After the ID come a Vector3, a float, a packed uint, then two bools that keep their
    /// parameter order.
    /// </summary>
    public void CallRpcIDStateArrested(int ID, Vector3 _p1, float _p2, uint _p3, bool _p4, bool _p5)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateArrested, "RpcIDStateArrested");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.Write(_p1);
        networkWriter.Write(_p2);
        networkWriter.WritePackedUInt32(_p3);
        networkWriter.Write(_p4);
        networkWriter.Write(_p5);
        SendRPCInternal(networkWriter, 0, "RpcIDStateArrested");
    }
    /// <summary>
    /// Packed ID and packed uint only.
    /// </summary>
    public void CallRpcIDStateArrestSecure(int ID, uint _p1)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateArrestSecure, "RpcIDStateArrestSecure");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.WritePackedUInt32(_p1);
        SendRPCInternal(networkWriter, 0, "RpcIDStateArrestSecure");
    }
    /// <summary>
    /// Packed ID and packed uint only.
    /// </summary>
    public void CallRpcIDStateMiniMechAttack(int ID, uint _p1)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateMiniMechAttack, "RpcIDStateMiniMechAttack");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.WritePackedUInt32(_p1);
        SendRPCInternal(networkWriter, 0, "RpcIDStateMiniMechAttack");
    }
    /// <summary>
    /// Packed ID and packed uint only.
    /// </summary>
    public void CallRpcIDStateMiniMechExplosiveAttack(int ID, uint _p1)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateMiniMechExplosiveAttack, "RpcIDStateMiniMechExplosiveAttack");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.WritePackedUInt32(_p1);
        SendRPCInternal(networkWriter, 0, "RpcIDStateMiniMechExplosiveAttack");
    }
    /// <summary>
    /// The long is packed through ulong, then the int through uint, so a negative _p2 takes the
    /// longest packed form.
    /// </summary>
    public void CallRpcIDStateCoverShoot(int ID, long _p1, int _p2)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateCoverShoot, "RpcIDStateCoverShoot");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.WritePackedUInt64((ulong)_p1);
        networkWriter.WritePackedUInt32((uint)_p2);
        SendRPCInternal(networkWriter, 0, "RpcIDStateCoverShoot");
    }
    /// <summary>
    /// After the ID: a packed uint, a Vector3, a bool, then the int packed through uint.
    /// </summary>
    public void CallRpcIDStateCoverShootPos(int ID, uint _p1, Vector3 _p2, bool _p3, int _p4)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateCoverShootPos, "RpcIDStateCoverShootPos");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.WritePackedUInt32(_p1);
        networkWriter.Write(_p2);
        networkWriter.Write(_p3);
        networkWriter.WritePackedUInt32((uint)_p4);
        SendRPCInternal(networkWriter, 0, "RpcIDStateCoverShootPos");
    }
    /// <summary>
    /// Packed ID, packed uint, then a float.
    /// </summary>
    public void CallRpcIDStateFlee(int ID, uint _p1, float _p2)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateFlee, "RpcIDStateFlee");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.WritePackedUInt32(_p1);
        networkWriter.Write(_p2);
        SendRPCInternal(networkWriter, 0, "RpcIDStateFlee");
    }
    /// <summary>
    /// After the ID come the packed _followNID, the _offset Vector3, then _alwaysWalk before
    /// _addToParentsSPG.
    /// </summary>
    public void CallRpcIDFollowState(int ID, uint _followNID, Vector3 _offset, bool _alwaysWalk, bool _addToParentsSPG)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDFollowState, "RpcIDFollowState");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.WritePackedUInt32(_followNID);
        networkWriter.Write(_offset);
        networkWriter.Write(_alwaysWalk);
        networkWriter.Write(_addToParentsSPG);
        SendRPCInternal(networkWriter, 0, "RpcIDFollowState");
    }
    /// <summary>
    /// The bool comes before the weapon type, which is written as a four-byte int.
    /// </summary>
    public void CallRpcIDStateAquireTarget(int ID, bool _stayLockedOnTargetWhenShooting, WeaponType _weaponType)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateAquireTarget, "RpcIDStateAquireTarget");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.Write(_stayLockedOnTargetWhenShooting);
        networkWriter.Write((int)_weaponType);
        SendRPCInternal(networkWriter, 0, "RpcIDStateAquireTarget");
    }
    /// <summary>
    /// Only the packed state ID.
    /// </summary>
    public void CallRpcIDStateAttackMove(int ID)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateAttackMove, "RpcIDStateAttackMove");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        SendRPCInternal(networkWriter, 0, "RpcIDStateAttackMove");
    }
    /// <summary>
    /// NetworkData is written by its helper between the move type and the position. The reader must
    /// call the matching helper at exactly that point, or the Vector3 and float after it misread.
    /// </summary>
    public void CallRpcIDStateBasicInteraction(int ID, uint _targetSUID, bool _teleportToStart, MoveType _moveType, StateBasicInteraction.NetworkData _data, Vector3 _pos, float _eulerY)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateBasicInteraction, "RpcIDStateBasicInteraction");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.WritePackedUInt32(_targetSUID);
        networkWriter.Write(_teleportToStart);
        networkWriter.Write((int)_moveType);
        GeneratedNetworkCode._WriteNetworkData_StateBasicInteraction(networkWriter, _data);
        networkWriter.Write(_pos);
        networkWriter.Write(_eulerY);
        SendRPCInternal(networkWriter, 0, "RpcIDStateBasicInteraction");
    }
    /// <summary>
    /// Packed ID and the packed _jobSUID.
    /// </summary>
    public void CallRpcIDStateDoJob(int ID, uint _jobSUID)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateDoJob, "RpcIDStateDoJob");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.WritePackedUInt32(_jobSUID);
        SendRPCInternal(networkWriter, 0, "RpcIDStateDoJob");
    }
    /// <summary>
    /// Packed ID, the position, then _forTime and _minDistToFlee as floats in that order.
    /// </summary>
    public void CallRpcIDStateFleePos(int ID, Vector3 _pos, float _forTime, float _minDistToFlee)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateFleePos, "RpcIDStateFleePos");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.Write(_pos);
        networkWriter.Write(_forTime);
        networkWriter.Write(_minDistToFlee);
        SendRPCInternal(networkWriter, 0, "RpcIDStateFleePos");
    }
    /// <summary>
    /// Only the packed state ID.
    /// </summary>
    public void CallRpcIDStateGiantMechAI(int ID)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateGiantMechAI, "RpcIDStateGiantMechAI");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        SendRPCInternal(networkWriter, 0, "RpcIDStateGiantMechAI");
    }
    /// <summary>
    /// The hash int is packed through a uint cast, so a negative hash takes the longest packed
    /// form. The time float and the bool follow it.
    /// </summary>
    public void CallRpcIDStateGuard(int ID, uint _guardSUID, int _hash, float _animTime, bool _animValue)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateGuard, "RpcIDStateGuard");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.WritePackedUInt32(_guardSUID);
        networkWriter.WritePackedUInt32((uint)_hash);
        networkWriter.Write(_animTime);
        networkWriter.Write(_animValue);
        SendRPCInternal(networkWriter, 0, "RpcIDStateGuard");
    }
    /// <summary>
    /// _hackerLevel is packed after the target id, then the multiplier goes as a float.
    /// </summary>
    public void CallRpcIDStateHackTarget(int ID, uint _targetNID, int _hackerLevel, float _hackTimeMultiplier)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateHackTarget, "RpcIDStateHackTarget");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.WritePackedUInt32(_targetNID);
        networkWriter.WritePackedUInt32((uint)_hackerLevel);
        networkWriter.Write(_hackTimeMultiplier);
        SendRPCInternal(networkWriter, 0, "RpcIDStateHackTarget");
    }
    /// <summary>
    /// AIAbilities is cast to a fixed four-byte int, so any value of the enum fits. The cover id is
    /// packed, and the bool closes the payload.
    /// </summary>
    public void CallRpcIDStateInCover(int ID, AIAbilities _abilities, int _coverID, bool _liveUpdate)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateInCover, "RpcIDStateInCover");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.Write((int)_abilities);
        networkWriter.WritePackedUInt32((uint)_coverID);
        networkWriter.Write(_liveUpdate);
        SendRPCInternal(networkWriter, 0, "RpcIDStateInCover");
    }
    /// <summary>
    /// A direction Vector3, then the down time as a float, after the ID.
    /// </summary>
    public void CallRpcIDStateKnockBack(int ID, Vector3 _dir, float _downTime)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateKnockBack, "RpcIDStateKnockBack");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.Write(_dir);
        networkWriter.Write(_downTime);
        SendRPCInternal(networkWriter, 0, "RpcIDStateKnockBack");
    }
    /// <summary>
    /// Target id, time, then _thenFlee. CallRpcIDStateLookAtPos differs only in sending a 12-byte
    /// position in place of the packed id.
    /// </summary>
    public void CallRpcIDStateLookAt(int ID, uint _targetNID, float _time, bool _thenFlee)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateLookAt, "RpcIDStateLookAt");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.WritePackedUInt32(_targetNID);
        networkWriter.Write(_time);
        networkWriter.Write(_thenFlee);
        SendRPCInternal(networkWriter, 0, "RpcIDStateLookAt");
    }
    /// <summary>
    /// The position goes as three raw floats where CallRpcIDStateLookAt sends a packed id.
    /// </summary>
    public void CallRpcIDStateLookAtPos(int ID, Vector3 _pos, float _time, bool _thenFlee)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateLookAtPos, "RpcIDStateLookAtPos");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.Write(_pos);
        networkWriter.Write(_time);
        networkWriter.Write(_thenFlee);
        SendRPCInternal(networkWriter, 0, "RpcIDStateLookAtPos");
    }
    /// <summary>
    /// Packed ID and the packed target id.
    /// </summary>
    public void CallRpcIDStatePickupItem(int ID, uint _targetNID)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStatePickupItem, "RpcIDStatePickupItem");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.WritePackedUInt32(_targetNID);
        SendRPCInternal(networkWriter, 0, "RpcIDStatePickupItem");
    }
    /// <summary>
    /// The cover id is packed through a uint cast after the ID.
    /// </summary>
    public void CallRpcIDStatePopBackToCover(int ID, int _coverID)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStatePopBackToCover, "RpcIDStatePopBackToCover");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.WritePackedUInt32((uint)_coverID);
        SendRPCInternal(networkWriter, 0, "RpcIDStatePopBackToCover");
    }
    /// <summary>
    /// After the ID: a bool, a Vector3, then the cover id packed.
    /// </summary>
    public void CallRpcIDStatePopOutOfCover(int ID, bool _aimAtPos, Vector3 _targetPos, int _coverID)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStatePopOutOfCover, "RpcIDStatePopOutOfCover");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.Write(_aimAtPos);
        networkWriter.Write(_targetPos);
        networkWriter.WritePackedUInt32((uint)_coverID);
        SendRPCInternal(networkWriter, 0, "RpcIDStatePopOutOfCover");
    }
    /// <summary>
    /// WeaponType as a four-byte int after the ID.
    /// </summary>
    public void CallRpcIDStateReload(int ID, WeaponType _weaponType)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateReload, "RpcIDStateReload");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.Write((int)_weaponType);
        SendRPCInternal(networkWriter, 0, "RpcIDStateReload");
    }
    /// <summary>
    /// Both enums, MoveType and StateReturnToBase.Why, go as four-byte ints after the packed SUID.
    /// </summary>
    public void CallRpcIDStateReturnToBase(int ID, uint _targetSUID, MoveType _moveType, StateReturnToBase.Why _why)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateReturnToBase, "RpcIDStateReturnToBase");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.WritePackedUInt32(_targetSUID);
        networkWriter.Write((int)_moveType);
        networkWriter.Write((int)_why);
        SendRPCInternal(networkWriter, 0, "RpcIDStateReturnToBase");
    }
    /// <summary>
    /// Packed target id, then _sprint.
    /// </summary>
    public void CallRpcIDStateReviveTarget(int ID, uint _targetNID, bool _sprint)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateReviveTarget, "RpcIDStateReviveTarget");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.WritePackedUInt32(_targetNID);
        networkWriter.Write(_sprint);
        SendRPCInternal(networkWriter, 0, "RpcIDStateReviveTarget");
    }
    /// <summary>
    /// Only the packed state ID.
    /// </summary>
    public void CallRpcIDStateRevived(int ID)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateRevived, "RpcIDStateRevived");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        SendRPCInternal(networkWriter, 0, "RpcIDStateRevived");
    }
    /// <summary>
    /// Only the packed state ID.
    /// </summary>
    public void CallRpcIDStateScrambled(int ID)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateScrambled, "RpcIDStateScrambled");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        SendRPCInternal(networkWriter, 0, "RpcIDStateScrambled");
    }
    /// <summary>
    /// Packed ID and the _howLong float.
    /// </summary>
    public void CallRpcIDStateSearch(int ID, float _howLong)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateSearch, "RpcIDStateSearch");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.Write(_howLong);
        SendRPCInternal(networkWriter, 0, "RpcIDStateSearch");
    }
    /// <summary>
    /// The packed _zipSUID, then _getWeaponOut before _forceFall.
    /// </summary>
    public void CallRpcIDStateZipWire(int ID, uint _zipSUID, bool _getWeaponOut, bool _forceFall)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcIDStateZipWire, "RpcIDStateZipWire");
        if (networkWriter == null)
            return;
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.WritePackedUInt32(_zipSUID);
        networkWriter.Write(_getWeaponOut);
        networkWriter.Write(_forceFall);
        SendRPCInternal(networkWriter, 0, "RpcIDStateZipWire");
    }
    /// <summary>
    /// No payload beyond what _StartRpc prepares.
    /// </summary>
    public void CallRpcLocomotionStop()
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcLocomotionStop, "RpcLocomotionStop");
        if (networkWriter == null)
            return;

        SendRPCInternal(networkWriter, 0, "RpcLocomotionStop");
    }
    /// <summary>
    /// Two Vector3s, _from before _to, 24 bytes, with no state ID.
    /// </summary>
    public void CallRpcStartHijacking(Vector3 _from, Vector3 _to)
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcStartHijacking, "RpcStartHijacking");
        if (networkWriter == null)
            return;
        networkWriter.Write(_from);
        networkWriter.Write(_to);
        SendRPCInternal(networkWriter, 0, "RpcStartHijacking");
    }
    /// <summary>
    /// No payload; it shares the early return on a null writer.
    /// </summary>
    public void CallRpcStartSelfExplodeFuse()
    {
        NetworkWriter networkWriter = GeneratedNetworkCode._StartRpc(this, kRpcRpcStartSelfExplodeFuse, "RpcStartSelfExplodeFuse");
        if (networkWriter == null)
            return;

        SendRPCInternal(networkWriter, 0, "RpcStartSelfExplodeFuse");
    }

    /// <summary>
    /// Receiving side of the talk RPC. It returns at once when _RpcOnServer reports true, and
    /// otherwise casts obj and calls the Rpc method. C# evaluates arguments left to right, so the
    /// reads run in written order (packed ID, packed uint, bool), and that order is the wire
    /// layout.
    /// </summary>
    protected static void InvokeRpcRpcIDStateTalk(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcIDStateTalk"))
            return;
        ((AIEntity)obj).RpcIDStateTalk((int)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), reader.ReadBoolean());
    }
    /// <summary>
    /// Weapon type via ReadInt32, then a float. The cast of obj holds because the delegate is
    /// registered for typeof(AIEntity).
    /// </summary>
    protected static void InvokeRpcRpcStopShooting(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcStopShooting"))
            return;
        ((AIEntity)obj).RpcStopShooting((WeaponType)reader.ReadInt32(), reader.ReadSingle());
    }
    /// <summary>
    /// Five reads: weapon type, Vector3, packed int, float, and a packed value narrowed to byte,
    /// which keeps its low 8 bits.
    /// </summary>
    protected static void InvokeRpcRpcStartShootingPos(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcStartShootingPos"))
            return;
        ((AIEntity)obj).RpcStartShootingPos((WeaponType)reader.ReadInt32(), reader.ReadVector3(), (int)reader.ReadPackedUInt32(), reader.ReadSingle(), (byte)reader.ReadPackedUInt32());
    }
    /// <summary>
    /// Like the position variant, but a packed long, cast back from ulong, takes the Vector3's
    /// place.
    /// </summary>
    protected static void InvokeRpcRpcStartShootingTransform(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcStartShootingTransform"))
            return;
        ((AIEntity)obj).RpcStartShootingTransform((WeaponType)reader.ReadInt32(), (long)reader.ReadPackedUInt64(), (int)reader.ReadPackedUInt32(), reader.ReadSingle(), (byte)reader.ReadPackedUInt32());
    }
    /// <summary>
    /// Weapon type, then a packed long.
    /// </summary>
    protected static void InvokeRpcRpcSetWeaponTarget(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcSetWeaponTarget"))
            return;
        ((AIEntity)obj).RpcSetWeaponTarget((WeaponType)reader.ReadInt32(), (long)reader.ReadPackedUInt64());
    }
    /// <summary>
    /// Twelve reads in fixed order, from the packed ID and the packed long target through to three
    /// trailing floats. The sender's writes must line up step for step.
    /// </summary>
    protected static void InvokeRpcRpcIDShootTransform(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcIDShootTransform"))
            return;
        ((AIEntity)obj).RpcIDShootTransform((int)reader.ReadPackedUInt32(), (long)reader.ReadPackedUInt64(), (WeaponType)reader.ReadInt32(), reader.ReadBoolean(), reader.ReadSingle(), reader.ReadSingle(), (int)reader.ReadPackedUInt32(), reader.ReadBoolean(), reader.ReadVector3(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
    }
    /// <summary>
    /// Thirteen reads. Unlike the transform variant it starts with a Vector3 target and reads one
    /// extra float before the second Vector3.
    /// </summary>
    protected static void InvokeRpcRpcIDShootPos(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcIDShootPos"))
            return;
        ((AIEntity)obj).RpcIDShootPos((int)reader.ReadPackedUInt32(), reader.ReadVector3(), (WeaponType)reader.ReadInt32(), reader.ReadBoolean(), reader.ReadSingle(), reader.ReadSingle(), (int)reader.ReadPackedUInt32(), reader.ReadBoolean(), reader.ReadSingle(), reader.ReadVector3(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
    }
    /// <summary>
    /// Two packed ints and a bool.
    /// </summary>
    protected static void InvokeRpcRpcAddChildState(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcAddChildState"))
            return;
        ((AIEntity)obj).RpcAddChildState((int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), reader.ReadBoolean());
    }
    /// <summary>
    /// Packed ID and a Vector3.
    /// </summary>
    protected static void InvokeRpcRpcIDUpdateMiniMechAttackStartAttack(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcIDUpdateMiniMechAttackStartAttack"))
            return;
        ((AIEntity)obj).RpcIDUpdateMiniMechAttackStartAttack((int)reader.ReadPackedUInt32(), reader.ReadVector3());
    }
    /// <summary>
    /// Packed ID, a Vector3, then a byte narrowed from its packed form.
    /// </summary>
    protected static void InvokeRpcRpcIDUpdateStateEscortToPointWithAttack(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcIDUpdateStateEscortToPointWithAttack"))
            return;
        ((AIEntity)obj).RpcIDUpdateStateEscortToPointWithAttack((int)reader.ReadPackedUInt32(), reader.ReadVector3(), (byte)reader.ReadPackedUInt32());
    }
    /// <summary>
    /// Seven reads. Each of the two Vector3s is followed by a byte narrowed from packed, and the
    /// fifth value stays an unsigned packed uint.
    /// </summary>
    protected static void InvokeRpcRpcStateMeleeAttackDoAttack(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcStateMeleeAttackDoAttack"))
            return;
        ((AIEntity)obj).RpcStateMeleeAttackDoAttack((int)reader.ReadPackedUInt32(), reader.ReadBoolean(), reader.ReadVector3(), (byte)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), reader.ReadVector3(), (byte)reader.ReadPackedUInt32());
    }
    /// <summary>
    /// The compressed vector uses its own reader on GeneratedNetworkCode, and MoveType is a
    /// ReadInt32 right after it.
    /// </summary>
    protected static void InvokeRpcRpcIDUpdateGotoPoint(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcIDUpdateGotoPoint"))
            return;
        ((AIEntity)obj).RpcIDUpdateGotoPoint((int)reader.ReadPackedUInt32(), GeneratedNetworkCode._ReadVector3Compressed5cm_None(reader), (MoveType)reader.ReadInt32(), (int)reader.ReadPackedUInt32(), reader.ReadVector3(), (byte)reader.ReadPackedUInt32());
    }
    /// <summary>
    /// Packed ID, two Vector3s, then a float.
    /// </summary>
    protected static void InvokeRpcRpcIDUpdateGotoTransform(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcIDUpdateGotoTransform"))
            return;
        ((AIEntity)obj).RpcIDUpdateGotoTransform((int)reader.ReadPackedUInt32(), reader.ReadVector3(), reader.ReadVector3(), reader.ReadSingle());
    }
    /// <summary>
    /// The bool precedes the packed long here.
    /// </summary>
    protected static void InvokeRpcRpcIDUpdateStateGotoAndKill(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcIDUpdateStateGotoAndKill"))
            return;
        ((AIEntity)obj).RpcIDUpdateStateGotoAndKill((int)reader.ReadPackedUInt32(), reader.ReadBoolean(), (long)reader.ReadPackedUInt64());
    }
    /// <summary>
    /// Two packed ints.
    /// </summary>
    protected static void InvokeRpcRpcReplaceState(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcReplaceState"))
            return;
        ((AIEntity)obj).RpcReplaceState((int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }
    /// <summary>
    /// A packed int and a bool.
    /// </summary>
    protected static void InvokeRpcRpcPushNewState(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcPushNewState"))
            return;
        ((AIEntity)obj).RpcPushNewState((int)reader.ReadPackedUInt32(), reader.ReadBoolean());
    }
    /// <summary>
    /// ExtraExitInfo is read by its own helper after the packed int.
    /// </summary>
    protected static void InvokeRpcRpcPopState(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcPopState"))
            return;
        ((AIEntity)obj).RpcPopState((int)reader.ReadPackedUInt32(), GeneratedNetworkCode._ReadExtraExitInfo_None(reader));
    }
    /// <summary>
    /// A packed int and a float.
    /// </summary>
    protected static void InvokeRpcRpcSetStateFloat(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcSetStateFloat"))
            return;
        ((AIEntity)obj).RpcSetStateFloat((int)reader.ReadPackedUInt32(), reader.ReadSingle());
    }
    /// <summary>
    /// The value arrives as a byte narrowed from packed, so only 0 to 255 survive the trip.
    /// </summary>
    protected static void InvokeRpcRpcSetAnimNormalizedFloat(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcSetAnimNormalizedFloat"))
            return;
        ((AIEntity)obj).RpcSetAnimNormalizedFloat((int)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
    }
    /// <summary>
    /// Same layout as RpcSetAnimNormalizedFloat; only the target method differs.
    /// </summary>
    protected static void InvokeRpcRpcSetAnimNormalizedFloatDupe(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcSetAnimNormalizedFloatDupe"))
            return;
        ((AIEntity)obj).RpcSetAnimNormalizedFloatDupe((int)reader.ReadPackedUInt32(), (byte)reader.ReadPackedUInt32());
    }
    /// <summary>
    /// A packed int, then a raw float.
    /// </summary>
    protected static void InvokeRpcRpcSetAnimFloat(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcSetAnimFloat"))
            return;
        ((AIEntity)obj).RpcSetAnimFloat((int)reader.ReadPackedUInt32(), reader.ReadSingle());
    }
    /// <summary>
    /// Both ints are packed, and negative values round-trip through the uint cast.
    /// </summary>
    protected static void InvokeRpcRpcSetAnimInt(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcSetAnimInt"))
            return;
        ((AIEntity)obj).RpcSetAnimInt((int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }
    /// <summary>
    /// A packed int, then a bool.
    /// </summary>
    protected static void InvokeRpcRpcSetAnimBool(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcSetAnimBool"))
            return;
        ((AIEntity)obj).RpcSetAnimBool((int)reader.ReadPackedUInt32(), reader.ReadBoolean());
    }
    /// <summary>
    /// A single packed int.
    /// </summary>
    protected static void InvokeRpcRpcSetAnimTrigger(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcSetAnimTrigger"))
            return;
        ((AIEntity)obj).RpcSetAnimTrigger((int)reader.ReadPackedUInt32());
    }
    /// <summary>
    /// Same single packed int as the set-trigger receiver.
    /// </summary>
    protected static void InvokeRpcRpcResetAnimTrigger(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcResetAnimTrigger"))
            return;
        ((AIEntity)obj).RpcResetAnimTrigger((int)reader.ReadPackedUInt32());
    }
    /// <summary>
    /// Only a bool is read.
    /// </summary>
    protected static void InvokeRpcRpcSetRootMotion(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcSetRootMotion"))
            return;
        ((AIEntity)obj).RpcSetRootMotion(reader.ReadBoolean());
    }
    /// <summary>
    /// Nothing is read; the reader goes unused.
    /// </summary>
    protected static void InvokeRpcRpcClearCommands(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcClearCommands"))
            return;
        ((AIEntity)obj).RpcClearCommands();
    }
    /// <summary>
    /// Nothing is read; only the guard and the call run.
    /// </summary>
    protected static void InvokeRpcRpcClearCommandsExceptGoto(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcClearCommandsExceptGoto"))
            return;
        ((AIEntity)obj).RpcClearCommandsExceptGoto();
    }
    /// <summary>
    /// A packed int, a bool, and the weapon type as four bytes.
    /// </summary>
    protected static void InvokeRpcRpcReloadClip(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcReloadClip"))
            return;
        ((AIEntity)obj).RpcReloadClip((int)reader.ReadPackedUInt32(), reader.ReadBoolean(), (WeaponType)reader.ReadInt32());
    }
    /// <summary>
    /// The second value is read with ReadNetworkId, so the sender must write a NetworkInstanceId at
    /// that point.
    /// </summary>
    protected static void InvokeRpcRpcNetworkItemPlaced(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcNetworkItemPlaced"))
            return;
        ((AIEntity)obj).RpcNetworkItemPlaced((int)reader.ReadPackedUInt32(), reader.ReadNetworkId());
    }
    /// <summary>
    /// One float.
    /// </summary>
    protected static void InvokeRpcRpcSetMoveSpeed(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcSetMoveSpeed"))
            return;
        ((AIEntity)obj).RpcSetMoveSpeed(reader.ReadSingle());
    }
    /// <summary>
    /// No payload is read.
    /// </summary>
    protected static void InvokeRpcRpcOutOfAmmo(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcOutOfAmmo"))
            return;
        ((AIEntity)obj).RpcOutOfAmmo();
    }
    /// <summary>
    /// A Vector3, then a float.
    /// </summary>
    protected static void InvokeRpcRpcLerpTo(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcLerpTo"))
            return;
        ((AIEntity)obj).RpcLerpTo(reader.ReadVector3(), reader.ReadSingle());
    }
    /// <summary>
    /// Two Vector3s, read in order.
    /// </summary>
    protected static void InvokeRpcRpcFaceDirectionInstant(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcFaceDirectionInstant"))
            return;
        ((AIEntity)obj).RpcFaceDirectionInstant(reader.ReadVector3(), reader.ReadVector3());
    }
    /// <summary>
    /// A direction Vector3, then a float. The position variant below reads only a Vector3.
    /// </summary>
    protected static void InvokeRpcRpcSetForceFaceDir(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcSetForceFaceDir"))
            return;
        ((AIEntity)obj).RpcSetForceFaceDir(reader.ReadVector3(), reader.ReadSingle());
    }
    /// <summary>
    /// A single Vector3.
    /// </summary>
    protected static void InvokeRpcRpcSetForceFacePos(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcSetForceFacePos"))
            return;
        ((AIEntity)obj).RpcSetForceFacePos(reader.ReadVector3());
    }
    /// <summary>
    /// Matches CallRpcIDFollowState: packed ID, packed uint, Vector3, then the two bools in sender
    /// order.
    /// </summary>
    protected static void InvokeRpcRpcIDFollowState(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcIDFollowState"))
            return;
        ((AIEntity)obj).RpcIDFollowState((int)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), reader.ReadVector3(), reader.ReadBoolean(), reader.ReadBoolean());
    }
    /// <summary>
    /// Matches CallRpcIDStateAquireTarget: the bool comes before the four-byte weapon type.
    /// </summary>
    protected static void InvokeRpcRpcIDStateAquireTarget(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcIDStateAquireTarget"))
            return;
        ((AIEntity)obj).RpcIDStateAquireTarget((int)reader.ReadPackedUInt32(), reader.ReadBoolean(), (WeaponType)reader.ReadInt32());
    }
    /// <summary>
    /// Only the ID is read.
    /// </summary>
    protected static void InvokeRpcRpcIDStateAttackMove(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcIDStateAttackMove"))
            return;
        ((AIEntity)obj).RpcIDStateAttackMove((int)reader.ReadPackedUInt32());
    }
    /// <summary>
    /// The NetworkData helper runs between MoveType and the Vector3, as on the sending side.
    /// </summary>
    protected static void InvokeRpcRpcIDStateBasicInteraction(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcIDStateBasicInteraction"))
            return;
        ((AIEntity)obj).RpcIDStateBasicInteraction((int)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), reader.ReadBoolean(), (MoveType)reader.ReadInt32(), GeneratedNetworkCode._ReadNetworkData_StateBasicInteraction(reader), reader.ReadVector3(), reader.ReadSingle());
    }
    /// <summary>
    /// The ID and the job uint, both packed.
    /// </summary>
    protected static void InvokeRpcRpcIDStateDoJob(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcIDStateDoJob"))
            return;
        ((AIEntity)obj).RpcIDStateDoJob((int)reader.ReadPackedUInt32(), reader.ReadPackedUInt32());
    }
    /// <summary>
    /// Packed ID, a Vector3, then two floats in sender order.
    /// </summary>
    protected static void InvokeRpcRpcIDStateFleePos(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcIDStateFleePos"))
            return;
        ((AIEntity)obj).RpcIDStateFleePos((int)reader.ReadPackedUInt32(), reader.ReadVector3(), reader.ReadSingle(), reader.ReadSingle());
    }
    /// <summary>
    /// Only the ID is read.
    /// </summary>
    protected static void InvokeRpcRpcIDStateGiantMechAI(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcIDStateGiantMechAI"))
            return;
        ((AIEntity)obj).RpcIDStateGiantMechAI((int)reader.ReadPackedUInt32());
    }
    /// <summary>
    /// The hash is read packed and cast back to int, so a negative hash comes back intact.
    /// </summary>
    protected static void InvokeRpcRpcIDStateGuard(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcIDStateGuard"))
            return;
        ((AIEntity)obj).RpcIDStateGuard((int)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), reader.ReadSingle(), reader.ReadBoolean());
    }
    /// <summary>
    /// The level is read packed and cast to int, then the multiplier as a float.
    /// </summary>
    protected static void InvokeRpcRpcIDStateHackTarget(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcIDStateHackTarget"))
            return;
        ((AIEntity)obj).RpcIDStateHackTarget((int)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), reader.ReadSingle());
    }
    /// <summary>
    /// AIAbilities comes from ReadInt32, matching the sender's fixed-size write.
    /// </summary>
    protected static void InvokeRpcRpcIDStateInCover(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcIDStateInCover"))
            return;
        ((AIEntity)obj).RpcIDStateInCover((int)reader.ReadPackedUInt32(), (AIAbilities)reader.ReadInt32(), (int)reader.ReadPackedUInt32(), reader.ReadBoolean());
    }
    /// <summary>
    /// Packed ID, a direction Vector3, then a float.
    /// </summary>
    protected static void InvokeRpcRpcIDStateKnockBack(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcIDStateKnockBack"))
            return;
        ((AIEntity)obj).RpcIDStateKnockBack((int)reader.ReadPackedUInt32(), reader.ReadVector3(), reader.ReadSingle());
    }
    /// <summary>
    /// A packed target id, a float, then a bool.
    /// </summary>
    protected static void InvokeRpcRpcIDStateLookAt(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcIDStateLookAt"))
            return;
        ((AIEntity)obj).RpcIDStateLookAt((int)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), reader.ReadSingle(), reader.ReadBoolean());
    }
    /// <summary>
    /// Like RpcIDStateLookAt, but with a Vector3 in place of the packed id.
    /// </summary>
    protected static void InvokeRpcRpcIDStateLookAtPos(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcIDStateLookAtPos"))
            return;
        ((AIEntity)obj).RpcIDStateLookAtPos((int)reader.ReadPackedUInt32(), reader.ReadVector3(), reader.ReadSingle(), reader.ReadBoolean());
    }
    /// <summary>
    /// The ID and the packed target id.
    /// </summary>
    protected static void InvokeRpcRpcIDStatePickupItem(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcIDStatePickupItem"))
            return;
        ((AIEntity)obj).RpcIDStatePickupItem((int)reader.ReadPackedUInt32(), reader.ReadPackedUInt32());
    }
    /// <summary>
    /// Two packed ints.
    /// </summary>
    protected static void InvokeRpcRpcIDStatePopBackToCover(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcIDStatePopBackToCover"))
            return;
        ((AIEntity)obj).RpcIDStatePopBackToCover((int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }
    /// <summary>
    /// A bool, a Vector3, then the packed cover id.
    /// </summary>
    protected static void InvokeRpcRpcIDStatePopOutOfCover(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcIDStatePopOutOfCover"))
            return;
        ((AIEntity)obj).RpcIDStatePopOutOfCover((int)reader.ReadPackedUInt32(), reader.ReadBoolean(), reader.ReadVector3(), (int)reader.ReadPackedUInt32());
    }
    /// <summary>
    /// The weapon type via ReadInt32 after the ID.
    /// </summary>
    protected static void InvokeRpcRpcIDStateReload(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcIDStateReload"))
            return;
        ((AIEntity)obj).RpcIDStateReload((int)reader.ReadPackedUInt32(), (WeaponType)reader.ReadInt32());
    }
    /// <summary>
    /// Two ReadInt32 calls restore MoveType and StateReturnToBase.Why in the sender's order.
    /// </summary>
    protected static void InvokeRpcRpcIDStateReturnToBase(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcIDStateReturnToBase"))
            return;
        ((AIEntity)obj).RpcIDStateReturnToBase((int)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), (MoveType)reader.ReadInt32(), (StateReturnToBase.Why)reader.ReadInt32());
    }
    /// <summary>
    /// A packed target id, then a bool.
    /// </summary>
    protected static void InvokeRpcRpcIDStateReviveTarget(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcIDStateReviveTarget"))
            return;
        ((AIEntity)obj).RpcIDStateReviveTarget((int)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), reader.ReadBoolean());
    }
    /// <summary>
    /// Only the ID is read.
    /// </summary>
    protected static void InvokeRpcRpcIDStateRevived(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcIDStateRevived"))
            return;
        ((AIEntity)obj).RpcIDStateRevived((int)reader.ReadPackedUInt32());
    }
    /// <summary>
    /// Only the ID is read.
    /// </summary>
    protected static void InvokeRpcRpcIDStateScrambled(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcIDStateScrambled"))
            return;
        ((AIEntity)obj).RpcIDStateScrambled((int)reader.ReadPackedUInt32());
    }
    /// <summary>
    /// The ID, then a float.
    /// </summary>
    protected static void InvokeRpcRpcIDStateSearch(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcIDStateSearch"))
            return;
        ((AIEntity)obj).RpcIDStateSearch((int)reader.ReadPackedUInt32(), reader.ReadSingle());
    }
    /// <summary>
    /// A packed uint, then two bools in sender order.
    /// </summary>
    protected static void InvokeRpcRpcIDStateZipWire(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcIDStateZipWire"))
            return;
        ((AIEntity)obj).RpcIDStateZipWire((int)reader.ReadPackedUInt32(), reader.ReadPackedUInt32(), reader.ReadBoolean(), reader.ReadBoolean());
    }
    /// <summary>
    /// No payload is read.
    /// </summary>
    protected static void InvokeRpcRpcLocomotionStop(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcLocomotionStop"))
            return;
        ((AIEntity)obj).RpcLocomotionStop();
    }
    /// <summary>
    /// Two Vector3s, the first one sent being the first argument.
    /// </summary>
    protected static void InvokeRpcRpcStartHijacking(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcStartHijacking"))
            return;
        ((AIEntity)obj).RpcStartHijacking(reader.ReadVector3(), reader.ReadVector3());
    }
    /// <summary>
    /// No payload is read; only the guard and the call run.
    /// </summary>
    protected static void InvokeRpcRpcStartSelfExplodeFuse(NetworkBehaviour obj, NetworkReader reader)
    {
        if (GeneratedNetworkCode._RpcOnServer("RpcStartSelfExplodeFuse"))
            return;
        ((AIEntity)obj).RpcStartSelfExplodeFuse();
    }
}
