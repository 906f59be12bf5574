/*
 * Packs server-side AI events for this entity into UNet RPC messages and sends them to clients.
 * Each public Call method first checks that NetworkServer is active. It then builds a new
 * NetworkWriter with the same header: a zero short, the short 2 that UNet uses as the RPC message
 * type, a packed RPC id taken from an AIEntity constant, and the netId of this object's
 * NetworkIdentity. The method's arguments follow in parameter order, written raw, packed or
 * through a helper. SendRPCInternal then sends the buffer on channel 0 under the RPC's name. Calls
 * share no state besides the NetworkIdentity, so the only ordering rule is the field order inside
 * each message, which the receiving handler must read back in exactly the same order and types.
 */
using UnityEngine;
using UnityEngine.Networking;
using static UID;
using static Abilities;

public partial class AIEntity : NetworkBehaviour, IVisibility, IAbilitiesToAllowQuery, IStunable, IPickupHandler, IDespawnInstadOfTeleport, IInputActionQuery, IEffectCanHazSome, Talkable.IGetBribeAmount, ISendRemoveMessages, IMessageHandler, IRespawnable, ILoadSave, ValueListener, IEntityUi, ITrackerIconQuery, ITrackerQuery, UIEntityInfo.IInfoProvider {

    /// <summary>
    /// Sends ID and _targetNID as packed uints and conversationStarter as one byte. A negative ID
    /// is cast to a large uint (for example, -1 becomes 4294967295, which takes five packed bytes),
    /// so the receiver must cast it back to int to recover the sign.
    /// </summary>
    public void CallRpcIDStateTalk(int ID, uint _targetNID, bool conversationStarter)
    {
        // Every sender here has this guard. On a client, or when no server is running, it logs an
        // error and returns, so nothing is written or sent and the caller gets no exception.
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcIDStateTalk called on client.");
            return;
        }

        // Each call builds its own writer, so messages never share a buffer and a failed send
        // cannot leak bytes into the next message.
        NetworkWriter networkWriter = new NetworkWriter();
        // Zero short placeholder at the front of the buffer, where the UNet message length goes
        // when the message is finished for sending. Removing it shifts every later field by two
        // bytes.
        networkWriter.Write((short)0);
        // 2 is UNet's RPC message type (MsgType.Rpc), which routes the buffer to RPC dispatch on
        // the receiving side.
        networkWriter.Write((short)2);
        // The packed RPC id selects which handler runs on clients. Each sender uses its own
        // constant, so a copied method that keeps the old constant would dispatch its payload to
        // the wrong handler.
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcIDStateTalk);
        // netId selects the target object on each client. GetComponent runs on every send, and the
        // object must carry a NetworkIdentity: a missing one gives null, and reading netId from it
        // throws.
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.WritePackedUInt32(_targetNID);
        networkWriter.Write(conversationStarter);
        // SendRPCInternal finishes the message and sends it on channel 0 to the ready clients
        // observing this object. The string names the RPC for UNet's own logging.
        this.SendRPCInternal(networkWriter, 0, "RpcIDStateTalk");
    }

    /// <summary>
    /// Writes the weapon type as a full 4-byte int rather than packed, and the ammo count as a raw
    /// 4-byte float, so the payload after the header is always 8 bytes.
    /// </summary>
    public void CallRpcStopShooting(WeaponType _weaponType, float _ammoCount)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcStopShooting called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcStopShooting);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        // The enum goes through an int cast and the receiver casts the same int back to
        // WeaponType, so renumbering the enum's members changes what clients decode.
        networkWriter.Write((int)_weaponType);
        networkWriter.Write(_ammoCount);
        this.SendRPCInternal(networkWriter, 0, "RpcStopShooting");
    }

    /// <summary>
    /// The position travels as three raw floats (12 bytes). Bullet count and seed are packed.
    /// </summary>
    public void CallRpcStartShootingPos(WeaponType _weaponType, Vector3 _pos, int _bulCount, float _ammoCount, byte _randomSeed)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcStartShootingPos called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcStartShootingPos);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.Write((int)_weaponType);
        networkWriter.Write(_pos);
        // _bulCount is cast to uint before packing. A negative count would wrap to a value above
        // four billion and take five bytes.
        networkWriter.WritePackedUInt32((uint)_bulCount);
        networkWriter.Write(_ammoCount);
        // The byte seed is widened to uint and packed. Values up to 240 take one byte and 241 to
        // 255 take two, so a seed of 200 costs one byte and 250 costs two.
        networkWriter.WritePackedUInt32((uint)_randomSeed);
        this.SendRPCInternal(networkWriter, 0, "RpcStartShootingPos");
    }

    /// <summary>
    /// Same layout as CallRpcStartShootingPos, except that a packed 64-bit target id replaces the
    /// 12-byte position.
    /// </summary>
    public void CallRpcStartShootingTransform(WeaponType _weaponType, long _targetSNID, int _bulCount, float _ammoCount, byte _randomSeed)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcStartShootingTransform called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcStartShootingTransform);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.Write((int)_weaponType);
        // The long is reinterpreted as ulong for packing. Non-negative ids keep their value, but
        // -1 becomes 18446744073709551615 and takes nine bytes, so the receiver must cast back to
        // long.
        networkWriter.WritePackedUInt64((ulong)_targetSNID);
        networkWriter.WritePackedUInt32((uint)_bulCount);
        networkWriter.Write(_ammoCount);
        networkWriter.WritePackedUInt32((uint)_randomSeed);
        this.SendRPCInternal(networkWriter, 0, "RpcStartShootingTransform");
    }

    /// <summary>
    /// Carries only the weapon type and target id, using the same int-then-packed-ulong encoding as
    /// the two StartShooting senders.
    /// </summary>
    public void CallRpcSetWeaponTarget(WeaponType _weaponType, long _targetSNID)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcSetWeaponTarget called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcSetWeaponTarget);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.Write((int)_weaponType);
        networkWriter.WritePackedUInt64((ulong)_targetSNID);
        this.SendRPCInternal(networkWriter, 0, "RpcSetWeaponTarget");
    }

    /// <summary>
    /// Sends all twelve parameters in order. _bulletCount is a raw float here, unlike the packed
    /// int bullet counts of the StartShooting senders, so the two message kinds cannot share a
    /// reader.
    /// </summary>
    public void CallRpcIDShootTransform(int ID, long _targetSNID, WeaponType _weaponType, bool _stopOnDeath, float _stopOnWeaponAccuracy, float _maxTime, int _stopOnShotCount, bool _addSquadAction, Vector3 _position, float _eulerY, float _bulletCount, float weaponChargeTime)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcIDShootTransform called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcIDShootTransform);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.WritePackedUInt64((ulong)_targetSNID);
        networkWriter.Write((int)_weaponType);
        networkWriter.Write(_stopOnDeath);
        networkWriter.Write(_stopOnWeaponAccuracy);
        networkWriter.Write(_maxTime);
        // _stopOnShotCount is packed, so zero and other small counts take one byte.
        networkWriter.WritePackedUInt32((uint)_stopOnShotCount);
        networkWriter.Write(_addSquadAction);
        // _position and _eulerY go raw, costing 12 and 4 bytes. The state-update senders below
        // send headings as one packed byte instead.
        networkWriter.Write(_position);
        networkWriter.Write(_eulerY);
        networkWriter.Write(_bulletCount);
        networkWriter.Write(weaponChargeTime);
        this.SendRPCInternal(networkWriter, 0, "RpcIDShootTransform");
    }

    /// <summary>
    /// Same fields as CallRpcIDShootTransform with two changes: a Vector3 aim point replaces the
    /// packed target id right after ID, and _suppressionRadius is inserted after _addSquadAction.
    /// _pos and _position are both Vector3, so swapping them at a call site compiles but sends them
    /// reversed.
    /// </summary>
    public void CallRpcIDShootPos(int ID, Vector3 _pos, WeaponType _weaponType, bool _stopOnDeath, float _stopOnWeaponAccuracy, float _maxTime, int _stopOnShotCount, bool _addSquadAction, float _suppressionRadius, Vector3 _position, float _eulerY, float _bulletCount, float weaponChargeTime)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcIDShootPos called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcIDShootPos);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.Write(_pos);
        networkWriter.Write((int)_weaponType);
        networkWriter.Write(_stopOnDeath);
        networkWriter.Write(_stopOnWeaponAccuracy);
        networkWriter.Write(_maxTime);
        networkWriter.WritePackedUInt32((uint)_stopOnShotCount);
        networkWriter.Write(_addSquadAction);
        networkWriter.Write(_suppressionRadius);
        networkWriter.Write(_position);
        networkWriter.Write(_eulerY);
        networkWriter.Write(_bulletCount);
        networkWriter.Write(weaponChargeTime);
        this.SendRPCInternal(networkWriter, 0, "RpcIDShootPos");
    }

    /// <summary>
    /// Both ids are packed with parentID written first. The receiver relies on that order to tell
    /// parent from child, since both are plain ints.
    /// </summary>
    public void CallRpcAddChildState(int parentID, int childID, bool _dropInAndOut)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcAddChildState called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcAddChildState);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)parentID);
        networkWriter.WritePackedUInt32((uint)childID);
        networkWriter.Write(_dropInAndOut);
        this.SendRPCInternal(networkWriter, 0, "RpcAddChildState");
    }

    /// <summary>
    /// Sends the old state id packed, followed by the position as 12 raw bytes.
    /// </summary>
    public void CallRpcIDUpdateMiniMechAttackStartAttack(int oldStateID, Vector3 _pos)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcIDUpdateMiniMechAttackStartAttack called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcIDUpdateMiniMechAttackStartAttack);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)oldStateID);
        networkWriter.Write(_pos);
        this.SendRPCInternal(networkWriter, 0, "RpcIDUpdateMiniMechAttackStartAttack");
    }

    /// <summary>
    /// The heading arrives already squeezed into a byte by the caller. It is widened and packed, so
    /// values from 0 to 240 cost one byte and 241 to 255 cost two.
    /// </summary>
    public void CallRpcIDUpdateStateEscortToPointWithAttack(int oldStateID, Vector3 _pos, byte _eulerYCompressed)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcIDUpdateStateEscortToPointWithAttack called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcIDUpdateStateEscortToPointWithAttack);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)oldStateID);
        networkWriter.Write(_pos);
        networkWriter.WritePackedUInt32((uint)_eulerYCompressed);
        this.SendRPCInternal(networkWriter, 0, "RpcIDUpdateStateEscortToPointWithAttack");
    }

    /// <summary>
    /// Wire order: state id, _networked flag, start position, compressed heading, target net id,
    /// target position, compressed target heading. _targetNID is a uint packed without a cast,
    /// unlike the long ids of the shooting senders, so the two id kinds are not interchangeable.
    /// </summary>
    public void CallRpcStateMeleeAttackDoAttack(int oldStateID, bool _networked, Vector3 _startPos, byte _eulerYCompressed, uint _targetNID, Vector3 _targetPos, byte _eulerYCompressedTarget)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcStateMeleeAttackDoAttack called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcStateMeleeAttackDoAttack);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)oldStateID);
        networkWriter.Write(_networked);
        networkWriter.Write(_startPos);
        networkWriter.WritePackedUInt32((uint)_eulerYCompressed);
        networkWriter.WritePackedUInt32(_targetNID);
        networkWriter.Write(_targetPos);
        networkWriter.WritePackedUInt32((uint)_eulerYCompressedTarget);
        this.SendRPCInternal(networkWriter, 0, "RpcStateMeleeAttackDoAttack");
    }

    /// <summary>
    /// The _posCompressed layout is defined by the Unity.GeneratedNetworkCode helper for
    /// Vector3Compressed5cm, so changing that type's fields changes this message too.
    /// </summary>
    public void CallRpcIDUpdateGotoPoint(int oldStateID, Vector3Compressed5cm _posCompressed, MoveType _speed, int _rangeCompressed, Vector3 _startPos, byte _eulerYCompressed)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcIDUpdateGotoPoint called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcIDUpdateGotoPoint);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)oldStateID);
        Unity.GeneratedNetworkCode._WriteVector3Compressed5cm_None(networkWriter, _posCompressed);
        // MoveType goes as a 4-byte int while _rangeCompressed is packed. A negative range would
        // wrap to a large uint and take five bytes.
        networkWriter.Write((int)_speed);
        networkWriter.WritePackedUInt32((uint)_rangeCompressed);
        networkWriter.Write(_startPos);
        networkWriter.WritePackedUInt32((uint)_eulerYCompressed);
        this.SendRPCInternal(networkWriter, 0, "RpcIDUpdateGotoPoint");
    }

    /// <summary>
    /// Unlike CallRpcIDUpdateGotoPoint, both destination and start are raw Vector3 values and the
    /// heading is a full float. That gives 28 fixed bytes after the packed state id.
    /// </summary>
    public void CallRpcIDUpdateGotoTransform(int oldStateID, Vector3 _dest, Vector3 _startPos, float _eulerY)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcIDUpdateGotoTransform called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcIDUpdateGotoTransform);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)oldStateID);
        networkWriter.Write(_dest);
        networkWriter.Write(_startPos);
        networkWriter.Write(_eulerY);
        this.SendRPCInternal(networkWriter, 0, "RpcIDUpdateGotoTransform");
    }

    /// <summary>
    /// _canMove takes one byte. The target id uses the same long-to-packed-ulong encoding as the
    /// shooting senders.
    /// </summary>
    public void CallRpcIDUpdateStateGotoAndKill(int oldStateID, bool _canMove, long _targetSNID)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcIDUpdateStateGotoAndKill called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcIDUpdateStateGotoAndKill);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)oldStateID);
        networkWriter.Write(_canMove);
        networkWriter.WritePackedUInt64((ulong)_targetSNID);
        this.SendRPCInternal(networkWriter, 0, "RpcIDUpdateStateGotoAndKill");
    }

    /// <summary>
    /// Two packed ids with oldStateID first. Both are ints, so swapped arguments compile and invert
    /// the replacement without any error.
    /// </summary>
    public void CallRpcReplaceState(int oldStateID, int newStateID)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcReplaceState called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcReplaceState);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)oldStateID);
        networkWriter.WritePackedUInt32((uint)newStateID);
        this.SendRPCInternal(networkWriter, 0, "RpcReplaceState");
    }

    /// <summary>
    /// Carries only the child id and the _dropInAndOut flag, with no parent id, unlike
    /// CallRpcAddChildState.
    /// </summary>
    public void CallRpcPushNewState(int childID, bool _dropInAndOut)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcPushNewState called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcPushNewState);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)childID);
        networkWriter.Write(_dropInAndOut);
        this.SendRPCInternal(networkWriter, 0, "RpcPushNewState");
    }

    /// <summary>
    /// The ExtraExitInfo is written by its own helper after the child id, so the payload size
    /// depends on that helper.
    /// </summary>
    public void CallRpcPopState(int childID, ExtraExitInfo _exitInfo)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcPopState called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcPopState);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)childID);
        Unity.GeneratedNetworkCode._WriteExtraExitInfo_None(networkWriter, _exitInfo);
        this.SendRPCInternal(networkWriter, 0, "RpcPopState");
    }

    /// <summary>
    /// Sends one raw float. The value crosses the wire bit for bit, so NaN or infinity reach
    /// clients unchanged.
    /// </summary>
    public void CallRpcSetStateFloat(int stateID, float f)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcSetStateFloat called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcSetStateFloat);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)stateID);
        networkWriter.Write(f);
        this.SendRPCInternal(networkWriter, 0, "RpcSetStateFloat");
    }

    /// <summary>
    /// The animator parameter is named by its int hash, cast to uint and packed. Only hashes from 0
    /// to 240 fit in one byte; a negative hash such as -1 wraps to 4294967295 and takes five.
    /// </summary>
    public void CallRpcSetAnimNormalizedFloat(int nameHash, byte _animFloatAsByte)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcSetAnimNormalizedFloat called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcSetAnimNormalizedFloat);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)nameHash);
        networkWriter.WritePackedUInt32((uint)_animFloatAsByte);
        this.SendRPCInternal(networkWriter, 0, "RpcSetAnimNormalizedFloat");
    }

    /// <summary>
    /// Writes exactly the same fields as CallRpcSetAnimNormalizedFloat. Only the RPC id and name
    /// differ, so clients dispatch it to a separate handler.
    /// </summary>
    public void CallRpcSetAnimNormalizedFloatDupe(int nameHash, byte _animFloatAsByte)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcSetAnimNormalizedFloatDupe called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcSetAnimNormalizedFloatDupe);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)nameHash);
        networkWriter.WritePackedUInt32((uint)_animFloatAsByte);
        this.SendRPCInternal(networkWriter, 0, "RpcSetAnimNormalizedFloatDupe");
    }

    /// <summary>
    /// Sends the parameter value as a raw 4-byte float, where the normalised senders above send one
    /// byte packed into one or two bytes.
    /// </summary>
    public void CallRpcSetAnimFloat(int nameHash, float _animValue)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcSetAnimFloat called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcSetAnimFloat);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)nameHash);
        networkWriter.Write(_animValue);
        this.SendRPCInternal(networkWriter, 0, "RpcSetAnimFloat");
    }

    /// <summary>
    /// _thisTurn is packed after a uint cast, so any negative value costs five bytes.
    /// </summary>
    public void CallRpcSetAnimInt(int nameHash, int _thisTurn)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcSetAnimInt called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcSetAnimInt);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)nameHash);
        networkWriter.WritePackedUInt32((uint)_thisTurn);
        this.SendRPCInternal(networkWriter, 0, "RpcSetAnimInt");
    }

    /// <summary>
    /// Sends the hash and then the bool as a single byte.
    /// </summary>
    public void CallRpcSetAnimBool(int nameHash, bool _thisTurn)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcSetAnimBool called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcSetAnimBool);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)nameHash);
        networkWriter.Write(_thisTurn);
        this.SendRPCInternal(networkWriter, 0, "RpcSetAnimBool");
    }

    /// <summary>
    /// Setting and resetting a trigger send the same payload, one packed hash, so only the RPC id
    /// tells the two messages apart.
    /// </summary>
    public void CallRpcSetAnimTrigger(int nameHash)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcSetAnimTrigger called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcSetAnimTrigger);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)nameHash);
        this.SendRPCInternal(networkWriter, 0, "RpcSetAnimTrigger");
    }

    /// <summary>
    /// Mirror of CallRpcSetAnimTrigger under its own RPC id.
    /// </summary>
    public void CallRpcResetAnimTrigger(int nameHash)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcResetAnimTrigger called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcResetAnimTrigger);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)nameHash);
        this.SendRPCInternal(networkWriter, 0, "RpcResetAnimTrigger");
    }

    /// <summary>
    /// The payload is a single one-byte bool after the header.
    /// </summary>
    public void CallRpcSetRootMotion(bool _enable)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcSetRootMotion called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcSetRootMotion);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(_enable);
        this.SendRPCInternal(networkWriter, 0, "RpcSetRootMotion");
    }

    /// <summary>
    /// No arguments, so the message is only the header: the RPC id and netId alone carry the
    /// meaning.
    /// </summary>
    public void CallRpcClearCommands()
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcClearCommands called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcClearCommands);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        this.SendRPCInternal(networkWriter, 0, "RpcClearCommands");
    }

    /// <summary>
    /// Header-only like CallRpcClearCommands, differing only in the RPC id.
    /// </summary>
    public void CallRpcClearCommandsExceptGoto()
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcClearCommandsExceptGoto called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcClearCommandsExceptGoto);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        this.SendRPCInternal(networkWriter, 0, "RpcClearCommandsExceptGoto");
    }

    /// <summary>
    /// ID is packed, _allWeapons is one byte and _weaponType a 4-byte int. The weapon type is
    /// written even when _allWeapons is true, so the receiver always has to read it.
    /// </summary>
    public void CallRpcReloadClip(int ID, bool _allWeapons, WeaponType _weaponType)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcReloadClip called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcReloadClip);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)ID);
        networkWriter.Write(_allWeapons);
        networkWriter.Write((int)_weaponType);
        this.SendRPCInternal(networkWriter, 0, "RpcReloadClip");
    }

    /// <summary>
    /// abilityId is packed, and itemNetworkId uses NetworkWriter's NetworkInstanceId overload,
    /// which the receiver must read with the matching overload.
    /// </summary>
    public void CallRpcNetworkItemPlaced(int abilityId, NetworkInstanceId itemNetworkId)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcNetworkItemPlaced called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcNetworkItemPlaced);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)abilityId);
        networkWriter.Write(itemNetworkId);
        this.SendRPCInternal(networkWriter, 0, "RpcNetworkItemPlaced");
    }

    /// <summary>
    /// Single raw float payload of 4 bytes.
    /// </summary>
    public void CallRpcSetMoveSpeed(float _speed)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcSetMoveSpeed called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcSetMoveSpeed);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(_speed);
        this.SendRPCInternal(networkWriter, 0, "RpcSetMoveSpeed");
    }

    /// <summary>
    /// Header-only message; the RPC id alone carries the meaning.
    /// </summary>
    public void CallRpcOutOfAmmo()
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcOutOfAmmo called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcOutOfAmmo);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        this.SendRPCInternal(networkWriter, 0, "RpcOutOfAmmo");
    }

    /// <summary>
    /// Target position then duration, both raw: 16 bytes after the header.
    /// </summary>
    public void CallRpcLerpTo(Vector3 _pos, float _time)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcLerpTo called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcLerpTo);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(_pos);
        networkWriter.Write(_time);
        this.SendRPCInternal(networkWriter, 0, "RpcLerpTo");
    }

    /// <summary>
    /// Direction is written before position. Both are Vector3, so swapped arguments compile but
    /// reach clients reversed.
    /// </summary>
    public void CallRpcFaceDirectionInstant(Vector3 _dir, Vector3 _pos)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcFaceDirectionInstant called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcFaceDirectionInstant);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(_dir);
        networkWriter.Write(_pos);
        this.SendRPCInternal(networkWriter, 0, "RpcFaceDirectionInstant");
    }

    /// <summary>
    /// Raw direction plus turn rate: 16 bytes after the header.
    /// </summary>
    public void CallRpcSetForceFaceDir(Vector3 _dir, float _turnRate)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcSetForceFaceDir called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcSetForceFaceDir);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(_dir);
        networkWriter.Write(_turnRate);
        this.SendRPCInternal(networkWriter, 0, "RpcSetForceFaceDir");
    }

    /// <summary>
    /// Only a raw position: 12 bytes after the header.
    /// </summary>
    public void CallRpcSetForceFacePos(Vector3 _pos)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcSetForceFacePos called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)AIEntity.kRpcRpcSetForceFacePos);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(_pos);
        this.SendRPCInternal(networkWriter, 0, "RpcSetForceFacePos");
    }
}
