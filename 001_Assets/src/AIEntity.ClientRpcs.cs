/*
 * Rebuilds on clients the states the server runs and replays what it does. Each RpcID method
 * builds a state and registers it through NetState under the server's id. Later RPCs for that id
 * find it through FindNetState: push, add child, replace, pop and the updates. A state's creating
 * RPC must therefore arrive before any RPC that uses its id, or the lookup logs a miss and the
 * call does nothing. Targets arrive as compact ids, resolved through m_AIWorld or CoverManager,
 * with zero meaning none. Many handlers first call SyncStart so the client starts from the
 * server's place.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The client side of the RPCs: each one rebuilds on a client the state that the server made under
/// the same network id, or replays on a client what the server did. A host already runs the
/// server's states, so the state RPCs do nothing there.
/// </summary>
public partial class AIEntity
{
    /// <summary>
    /// Gives a state made from an RPC the server's network id and records it, so that later RPCs
    /// for that id (push, add child, pop, replace, updates) find it.
    /// </summary>
    State NetState(int _id, State _state)
    {
        // Marks the state as networked and as made from the network before registering it under
        // the server's id.
        _state.m_NID = _id;
        _state.m_Networked = true;
        _state.m_SpawnedFromNetwork = true;
        ReplaceActiveState(_id, _state);
        return _state;
    }

    public void ReplaceActiveState(int _id, State _state)
    {
        // Stored in the shared static table and in this entity's own table; a repeated id
        // overwrites the older entry in both.
        State.ms_ActiveNetworkStates[_id] = _state;
        m_RecentCreatedNetworkStates[_id] = _state;
    }

    State FindNetState(int _id)
    {
        State state;
        // The shared table is checked first. On a miss the log is written and null returned, and
        // every caller treats null as a reason to do nothing.
        if (State.ms_ActiveNetworkStates.TryGetValue(_id, out state) || m_RecentCreatedNetworkStates.TryGetValue(_id, out state))
            return state;
        NetLog("no network state " + _id);
        return null;
    }

    T FindNetState<T>(int _id) where T : State
    {
        return FindNetState(_id) as T;
    }

    UID NidUID(uint _nid)
    {
        // A zero id or a missing world both give null.
        return _nid == 0 || m_AIWorld == null ? null : m_AIWorld.GetNID(_nid);
    }

    UID SuidUID(uint _suid)
    {
        return _suid == 0 || m_AIWorld == null ? null : m_AIWorld.GetUID(_suid);
    }

    UID SnidUID(long _snid)
    {
        return _snid == 0 || m_AIWorld == null ? null : m_AIWorld.GetSNID(_snid);
    }

    T NidComponent<T>(uint _nid) where T : Component
    {
        return _nid == 0 || m_AIWorld == null ? null : m_AIWorld.FindFromNid<T>(_nid);
    }

    T SuidComponent<T>(uint _suid) where T : Component
    {
        UID uid = SuidUID(_suid);
        return uid == null ? null : uid.GetComponent<T>();
    }

    CoverNode CoverFromID(int _coverID)
    {
        // Cover id 0 means no cover node.
        return _coverID == 0 ? null : CoverManager.Get().GetCoverNode(_coverID);
    }

    /// <summary>
    /// Puts a client where the server had the entity when it sent an order, if it drifted too far.
    /// </summary>
    void SyncStart(Vector3 _pos, float _eulerY)
    {
        // Compares squared values: with a threshold of 0.5, a drift of 0.6 gives 0.36 > 0.25 and
        // teleports. Rotation is always set, but yaw only.
        if ((transform.position - _pos).sqrMagnitude > m_ClientThreshold * m_ClientThreshold)
            ImplementTeleport(_pos, false);
        transform.rotation = Quaternion.Euler(0f, _eulerY, 0f);
    }

    public static byte GetGotoPointMoveTypeAndIgnore(MoveType _moveType, bool _ignoreNavMesh)
    {
        // Packs the move type in the low 7 bits and the ignore-nav-mesh flag in bit 0x80;
        // RpcIDGotoPoint unpacks with 0x7F and 0x80. Move type 3 with the flag becomes 0x83 (131).
        // Only move types below 128 survive the mask.
        return (byte)((int)_moveType | (_ignoreNavMesh ? 0x80 : 0));
    }

    // ---- the state stack ----

    public void RpcPushNewState(int childID, bool _dropInAndOut)
    {
        // Pushes only a state that an earlier RpcID call registered.
        State state = NetworkServer.active ? null : FindNetState(childID);
        if (state != null)
            m_Stack.Push(state);
    }

    public void RpcAddChildState(int parentID, int childID, bool _dropInAndOut)
    {
        if (NetworkServer.active)
            return;
        State parent = FindNetState(parentID), child = FindNetState(childID);
        // Both parent and child must already be registered, or nothing is linked.
        if (parent != null && child != null)
            parent.AddChild(child, true);
    }

    public void RpcReplaceState(int oldStateID, int newStateID)
    {
        if (NetworkServer.active)
            return;
        State old = FindNetState(oldStateID), replacement = FindNetState(newStateID);
        if (old != null && replacement != null)
            old.ReplaceState(replacement);
    }

    public void RpcPopState(int childID, ExtraExitInfo _exitInfo)
    {
        State state = NetworkServer.active ? null : FindNetState(childID);
        if (state == null)
            return;
        // Exit info is applied before the forced stop. Afterwards only this entity's table drops
        // the id; the shared table keeps it.
        state.UseExitInfo(_exitInfo);
        state.ForceStop(true);
        m_RecentCreatedNetworkStates.Remove(childID);
    }

    public void RpcSetStateFloat(int stateID, float f)
    {
        // The float is used only as a basic interaction's start time; other state types are
        // ignored.
        StateBasicInteraction bi = NetworkServer.active ? null : FindNetState<StateBasicInteraction>(stateID);
        if (bi != null)
            bi.DoSetInteractionStartTime(f);
    }

    public void RpcIDStateNetworkDummy(int ID)
    {
        if (!NetworkServer.active) NetState(ID, new StateNetworkDummy(this));
    }

    // ---- states made on the client ----

    public void RpcIDStateInvestigateSuspect(int ID, Vector3 _pos, bool _extended, bool _causedByNoise)
    {
        if (!NetworkServer.active) NetState(ID, new StateInvestigateSuspect(transform, _pos, _extended, _causedByNoise));
    }

    public void RpcIDStateInvestigateSuspectPosList(int ID, Vector3[] _positions)
    {
        // A null array becomes an empty list.
        if (!NetworkServer.active) NetState(ID, new StateInvestigateSuspect(transform, new List<Vector3>(_positions ?? new Vector3[0])));
    }

    public void RpcIDStateInvestigateSuspectTarget(int ID, uint _causeNID, bool _extended, bool _causedByNoise)
    {
        if (!NetworkServer.active) NetState(ID, new StateInvestigateSuspect(transform, NidComponent<AIEntity>(_causeNID), _extended, _causedByNoise));
    }

    public void RpcIDStateTerminateDownedTarget(int ID, uint _targetNID, bool _sprint)
    {
        if (!NetworkServer.active) NetState(ID, new StateTerminateDownedTarget(transform, NidComponent<Health>(_targetNID), _sprint));
    }

    public void RpcIDStateInvestigateTarget(int ID, uint _targetSUID)
    {
        if (NetworkServer.active)
            return;
        UID target = SuidUID(_targetSUID);
        // An unresolved target falls back to the constructor without a target.
        NetState(ID, target == null ? new StateInvestigateTarget(transform) : new StateInvestigateTarget(transform, target));
    }

    public void RpcIDRunToCover(int ID, bool _fromCover, MoveType _mt, bool _unused, int _coverID)
    {
        if (NetworkServer.active)
            return;
        // The cover node comes as an id and is stored on the entity before the state is made; the
        // state gets the entity, not the node.
        m_CoverNode = CoverFromID(_coverID);
        NetState(ID, new StateRunToCover(this, _fromCover, _mt));
    }

    public void RpcIDGotoPoint(int ID, Vector3Compressed5cm _delta, int _rangeCompressed, byte _moveTypeAndIgnore, byte _canSeeFail, Vector3 _startPos, byte _eulerY, int _energy)
    {
        if (NetworkServer.active)
            return;
        // The facing byte goes through Utils.UintCompressedBitsToDegrees with 8 bits. The fail
        // byte maps to 0..1, so 51 gives 0.2. The destination is the server's start position plus
        // the compressed delta.
        SyncStart(_startPos, Utils.UintCompressedBitsToDegrees(_eulerY, 8));
        m_RandomFailValue = _canSeeFail / 255f;
        Vector3 dest = _startPos + (Vector3)_delta;
        // The range arrives as an int and is divided by Nearest20cm; the move type and the ignore
        // flag are split out of one byte.
        NetState(ID, new GoToPoint(transform, m_Locomotion, dest, _rangeCompressed / Nearest20cm, (MoveType)(_moveTypeAndIgnore & 0x7F), (_moveTypeAndIgnore & 0x80) != 0));
    }

    public void RpcIDGotoPointEndFacing(int ID, Vector3 _dir)
    {
        GoToPoint gp = NetworkServer.active ? null : FindNetState<GoToPoint>(ID);
        if (gp != null)
            gp.EndFacing(_dir);
    }

    public void RpcIDGotoPointUpdateDestCheap(int ID, Vector3Compressed5cm _delta)
    {
        GoToPoint gp = NetworkServer.active ? null : FindNetState<GoToPoint>(ID);
        // The delta here is added to the client's current destination rather than to a start
        // position, so it relies on both sides holding the same m_Dest.
        if (gp != null)
            gp.UpdateDestination(gp.m_Dest + (Vector3)_delta, true);
    }

    public void RpcIDGotoPointUpdateDest(int ID, Vector3 _newDest, Vector3 _pos, float _eulerY, float _energy)
    {
        GoToPoint gp = NetworkServer.active ? null : FindNetState<GoToPoint>(ID);
        if (gp == null)
            return;
        SyncStart(_pos, _eulerY);
        gp.UpdateDestination(_newDest, true);
    }

    public void RpcIDUpdateGotoPoint(int oldStateID, Vector3Compressed5cm _posCompressed, MoveType _speed, int _rangeCompressed, Vector3 _startPos, byte _eulerYCompressed)
    {
        GoToPoint gp = NetworkServer.active ? null : FindNetState<GoToPoint>(oldStateID);
        if (gp == null)
            return;
        SyncStart(_startPos, Utils.UintCompressedBitsToDegrees(_eulerYCompressed, 8));
        gp.UpdateMoveType(_speed);
        gp.UpdateRange(_rangeCompressed / Nearest20cm);
        // Move type and range change first; the new destination is then built from the start
        // position plus the delta.
        gp.UpdateDestination(_startPos + (Vector3)_posCompressed, true);
    }

    public void RpcIDStateLerpToPoint(int ID, Vector3 _pos, float _initSpeed, float _accel)
    {
        if (!NetworkServer.active) NetState(ID, new StateLerpToPoint(transform, m_Locomotion, _pos, _initSpeed, _accel, false));
    }

    public void RpcIDGoToTransform(int ID, uint _targetNID, float _range, float _renavDiff, Vector3 _offset, MoveType _moveType, bool _pauseWhenTargetTurns, float _runIfFurther, Vector3 _pos, float _eulerY, float _energy, float _unused)
    {
        if (NetworkServer.active)
            return;
        SyncStart(_pos, _eulerY);
        // A target not found for its id gives a null transform.
        NetState(ID, new GoToTransform(transform, m_Locomotion, NidComponent<Transform>(_targetNID), _range, _renavDiff, _offset, _moveType, _pauseWhenTargetTurns, false, _runIfFurther));
    }

    public void RpcIDGoToTransformP(int ID, uint _targetNID, float _range, float _renavDiff, MoveType _moveType, bool _pauseWhenTargetTurns, Vector3 _pos, float _eulerY, float _energy)
    {
        if (NetworkServer.active)
            return;
        SyncStart(_pos, _eulerY);
        NetState(ID, new GoToTransform(transform, m_Locomotion, NidComponent<Transform>(_targetNID), _range, _renavDiff, Vector3.zero, _moveType, _pauseWhenTargetTurns, false));
    }

    public void RpcIDUpdateGotoTransform(int oldStateID, Vector3 _dest, Vector3 _startPos, float _eulerY)
    {
        GoToTransform gt = NetworkServer.active ? null : FindNetState<GoToTransform>(oldStateID);
        if (gt == null)
            return;
        SyncStart(_startPos, _eulerY);
        gt.SetDestFromNetwork(_dest);
    }

    public void RpcIDStateDroneFollow(int ID, uint _followNID)
    {
        if (!NetworkServer.active) NetState(ID, new StateDroneFollow(transform, NidComponent<AIEntity>(_followNID)));
    }

    public void RpcIDStateGotoAndHeadShot(int ID, uint _targetNID)
    {
        if (!NetworkServer.active) NetState(ID, new StateGotoAndHeadShot(transform, NidUID(_targetNID)));
    }

    public void RpcIDStateDroneTransitionInOut(int ID, uint _followNID)
    {
        if (!NetworkServer.active) NetState(ID, new StateDroneTransitionInOut(transform, NidComponent<AIEntity>(_followNID)));
    }

    public void RpcIDStatePatrolGraph(int ID, uint _destID, uint _prevID, bool _canInvestigate, bool _civ, bool _startInWaitState)
    {
        // Both patrol nodes are found by SUID; zero gives null.
        if (!NetworkServer.active) NetState(ID, new StatePatrolGraph(transform, SuidComponent<GraphNode>(_destID), SuidComponent<GraphNode>(_prevID), _canInvestigate, _civ, _startInWaitState));
    }

    public void RpcIDSStateCoverCombat(int ID, GroupID _group, Vector3 _lastPos, int _coverID, bool _sprint, uint _enemyNID, bool _prepare)
    {
        if (!NetworkServer.active) NetState(ID, new StateCoverCombat(_group, this, _lastPos, CoverFromID(_coverID), _sprint, NidUID(_enemyNID), _prepare));
    }

    public void RpcIDStateDowned(int ID, float _reviveAmount)
    {
        if (!NetworkServer.active) NetState(ID, new StateDowned(transform));
    }

    public void RpcIDStateStunned(int ID, float _time)
    {
        if (!NetworkServer.active) NetState(ID, new StateStunned(transform, _time));
    }

    public void RpcIDStateCall(int ID, CallType _ct)
    {
        if (!NetworkServer.active) NetState(ID, new StateCall(this, _ct));
    }

    public void RpcIDStateCheckSmoke(int ID, Vector3 _pos, float _radius, float _timer, bool _isSmoke)
    {
        if (!NetworkServer.active) NetState(ID, new StateCheckSmoke(this, _pos, _radius, _timer, _isSmoke));
    }

    public void RpcIDSquadMemberState(int ID)
    {
        if (!NetworkServer.active) NetState(ID, new SquadMemberState(transform));
    }

    public void RpcIDStateGotoAndKill(int ID, long _targetSNID, bool _onlyThisTarget, bool _canMove)
    {
        // Targets for kill states arrive as long SNIDs, resolved with SnidUID.
        if (!NetworkServer.active) NetState(ID, new StateGotoAndKill(transform, SnidUID(_targetSNID), _onlyThisTarget, _canMove));
    }

    public void RpcIDUpdateStateGotoAndKill(int oldStateID, bool _canMove, long _targetSNID)
    {
        StateGotoAndKill gk = NetworkServer.active ? null : FindNetState<StateGotoAndKill>(oldStateID);
        if (gk != null)
            gk.SetCanMove(_canMove, SnidUID(_targetSNID), true);
    }

    public void RpcIDStateValrafenGotoAndKill(int ID, uint _targetNID)
    {
        if (!NetworkServer.active) NetState(ID, new StateValrafenGotoAndKill(transform, NidUID(_targetNID)));
    }

    public void RpcIDStateMeleeAttack(int ID, uint _targetNID, float _damage)
    {
        if (!NetworkServer.active) NetState(ID, new StateMeleeAttack(transform, NidComponent<AIEntity>(_targetNID), _damage));
    }

    public void RpcStateMeleeAttackDoAttack(int oldStateID, bool _networked, Vector3 _startPos, byte _eulerYCompressed, uint _targetNID, Vector3 _targetPos, byte _eulerYCompressedTarget)
    {
        StateMeleeAttack melee = NetworkServer.active ? null : FindNetState<StateMeleeAttack>(oldStateID);
        if (melee == null)
            return;
        SyncStart(_startPos, Utils.UintCompressedBitsToDegrees(_eulerYCompressed, 8));
        // Both attacker and target are put where the server had them before the blow plays.
        AIEntity target = NidComponent<AIEntity>(_targetNID);
        if (target != null)
            target.SyncStart(_targetPos, Utils.UintCompressedBitsToDegrees(_eulerYCompressedTarget, 8));
        melee.DoAttack();
    }

    public void RpcIDStateEscortToPoint(int ID, uint _targetNID, float _radius)
    {
        if (!NetworkServer.active) NetState(ID, new StateEscortToPoint(this, NidComponent<AIEntity>(_targetNID), _radius, null));
    }

    public void RpcIDUpdateStateEscortToPointWithAttack(int oldStateID, Vector3 _pos, byte _eulerYCompressed)
    {
        // Only repositions; the escort state itself is left unchanged.
        if (!NetworkServer.active && FindNetState(oldStateID) != null)
            SyncStart(_pos, Utils.UintCompressedBitsToDegrees(_eulerYCompressed, 8));
    }

    public void RpcIDStateArrested(int ID, Vector3 _pos, float _range, uint _copNID, bool _wait, bool _andClearCommands)
    {
        if (!NetworkServer.active) NetState(ID, new StateArrestedDummy(transform, m_Locomotion, _pos, _range, null, NidComponent<AIEntity>(_copNID), _wait, null, _andClearCommands));
    }

    public void RpcIDStateArrestSecure(int ID, uint _followNID)
    {
        if (!NetworkServer.active) NetState(ID, new StateArrestSecure(transform, null, NidComponent<AIEntity>(_followNID)));
    }

    public void RpcIDStateAttackedByMiniMech(int ID, uint _mechNID)
    {
        if (!NetworkServer.active) NetState(ID, new StateAttackedByMiniMech(transform, NidComponent<AIEntity>(_mechNID)));
    }

    public void RpcIDStateMiniMechAttack(int ID, uint _targetNID)
    {
        if (!NetworkServer.active) NetState(ID, new StateMiniMechAttack(transform, m_Locomotion, NidComponent<Transform>(_targetNID)));
    }

    public void RpcIDUpdateMiniMechAttackStartAttack(int oldStateID, Vector3 _pos)
    {
        // Starting the attack only eases the entity to the server's position over 0.1.
        if (!NetworkServer.active && FindNetState<StateMiniMechAttack>(oldStateID) != null)
            LerpToPos(_pos, 0.1f, false);
    }

    public void RpcIDStateMiniMechExplosiveAttack(int ID, uint _targetNID)
    {
        if (!NetworkServer.active) NetState(ID, new StateMiniMechExplosiveAttack(transform, m_Locomotion, NidComponent<Transform>(_targetNID), GetComponent<ExplodeOnDeath>()));
    }

    public void RpcIDStateCoverShoot(int ID, long _targetSNID, int _coverID)
    {
        if (NetworkServer.active)
            return;
        m_CoverNode = CoverFromID(_coverID);
        UID target = SnidUID(_targetSNID);
        // An unresolved target gives a null transform.
        NetState(ID, new StateCoverShoot(this, target == null ? null : target.transform));
    }

    public void RpcIDStateCoverShootPos(int ID, uint _targetNID, Vector3 _targetPos, bool _targetIsPos, int _coverID)
    {
        if (NetworkServer.active)
            return;
        m_CoverNode = CoverFromID(_coverID);
        NetState(ID, new StateCoverShoot(this, NidComponent<Transform>(_targetNID), _targetPos, _targetIsPos));
    }

    public void RpcIDThrowProjectilePos(int ID, Vector3 _pos, int _abilityID, float _range)
    {
        AbilityThrowProjectile ability = m_Abilities == null ? null : m_Abilities.GetAbility(_abilityID) as AbilityThrowProjectile;
        // The ability must exist on this entity and be a throw ability; the projectile template
        // comes from the ability manager under the same id.
        if (!NetworkServer.active && ability != null)
            NetState(ID, new ThrowProjectile(transform, _pos, ProjectileTemplate(_abilityID), _range, ability));
    }

    public void RpcIDThrowProjectileTransform(int ID, uint _targetNID, int _abilityID, float _range)
    {
        AbilityThrowProjectile ability = m_Abilities == null ? null : m_Abilities.GetAbility(_abilityID) as AbilityThrowProjectile;
        if (!NetworkServer.active && ability != null)
            NetState(ID, new ThrowProjectile(transform, NidComponent<Transform>(_targetNID), ProjectileTemplate(_abilityID), _range, ability));
    }

    static Transform ProjectileTemplate(int _abilityID)
    {
        // Gives null when the data for the id is not throw-projectile data.
        AbilityThrowProjectile.AbilityData data = Manager.GetAbilityManager().GetData(_abilityID) as AbilityThrowProjectile.AbilityData;
        return data == null ? null : data.m_ProjectileTemplate;
    }

    public void RpcIDStateFlee(int ID, uint _targetNID, float _minDistToFlee)
    {
        if (!NetworkServer.active) NetState(ID, new StateFlee(transform, NidUID(_targetNID), _minDistToFlee));
    }

    public void RpcIDStateFleePos(int ID, Vector3 _pos, float _forTime, float _minDistToFlee)
    {
        if (!NetworkServer.active) NetState(ID, new StateFlee(transform, _pos, _forTime, _minDistToFlee));
    }

    public void RpcIDStateTalk(int ID, uint _targetNID, bool conversationStarter)
    {
        UID target = NidUID(_targetNID);
        // Without a resolved target, no talk state is made.
        if (!NetworkServer.active && target != null)
            NetState(ID, new StateTalk(transform, target.GetComponent<Talkable>(), conversationStarter));
    }

    public void RpcIDFollowState(int ID, uint _followNID, Vector3 _offset, bool _alwaysWalk, bool _addToParentsSPG)
    {
        if (!NetworkServer.active) NetState(ID, new FollowState(transform, NidComponent<Transform>(_followNID), _offset, _alwaysWalk, _addToParentsSPG));
    }

    public void RpcIDStateAquireTarget(int ID, bool _stayLockedOnTargetWhenShooting, WeaponType _weaponType)
    {
        if (!NetworkServer.active) NetState(ID, new StateAquireTarget(transform, GetWeapon(_weaponType), _stayLockedOnTargetWhenShooting));
    }

    public void RpcIDStateAttackMove(int ID)
    {
        if (!NetworkServer.active) NetState(ID, new StateAttackMove(transform, m_Locomotion));
    }

    public void RpcIDStateBasicInteraction(int ID, uint _targetSUID, bool _teleportToStart, MoveType _moveType, StateBasicInteraction.NetworkData _data, Vector3 _pos, float _eulerY)
    {
        if (NetworkServer.active)
            return;
        SyncStart(_pos, _eulerY);
        // The state is built first, then filled from the network data, and only then registered.
        StateBasicInteraction bi = new StateBasicInteraction(transform, SuidComponent<BasicInteractable>(_targetSUID), _teleportToStart, _moveType, null, false);
        _data.UpdateBI(bi);
        NetState(ID, bi);
    }

    public void RpcIDStateBasicInteractUpdateMoveType(int ID, MoveType _moveType)
    {
        StateBasicInteraction bi = NetworkServer.active ? null : FindNetState<StateBasicInteraction>(ID);
        if (bi != null)
            bi.SetMoveType(_moveType, true);
    }

    public void RpcStartInteractionForBasicInteract(uint _targetSUID)
    {
        if (NetworkServer.active)
            return;
        BasicInteractable bi = SuidComponent<BasicInteractable>(_targetSUID);
        // Records this entity's own network id as the one that started the interaction.
        if (bi != null)
            bi.SetNIDHasStartedInteraction(m_UID.m_NetID.Value);
    }

    public void RpcIDStateDoJob(int ID, uint _jobSUID)
    {
        if (!NetworkServer.active) NetState(ID, new StateDoJob(transform, SuidComponent<JobAddOn>(_jobSUID)));
    }

    public void RpcIDStateGiantMechAI(int ID)
    {
        // Made only when this entity is a GiantMechAI.
        GiantMechAI mech = this as GiantMechAI;
        if (!NetworkServer.active && mech != null)
            NetState(ID, new StateGiantMechAI(mech));
    }

    public void RpcIDStateGuard(int ID, uint _guardSUID, int _hash, float _animTime, bool _animValue)
    {
        if (!NetworkServer.active) NetState(ID, new StateGuard(transform, SuidComponent<GuardNode>(_guardSUID), _hash, _animTime, _animValue));
    }

    public void RpcIDStateHackTarget(int ID, uint _targetNID, int _hackerLevel, float _hackTimeMultiplier)
    {
        if (!NetworkServer.active) NetState(ID, new StateHackTarget(transform, NidComponent<Hackable>(_targetNID), _hackerLevel, _hackTimeMultiplier));
    }

    public void RpcIDStateInCover(int ID, AIAbilities _abilities, int _coverID, bool _liveUpdate)
    {
        if (NetworkServer.active)
            return;
        m_CoverNode = CoverFromID(_coverID);
        NetState(ID, new StateInCover(this, _abilities, _liveUpdate));
    }

    public void RpcIDStateKnockBack(int ID, Vector3 _dir, float _downTime)
    {
        if (!NetworkServer.active) NetState(ID, new StateKnockBack(transform, _dir, _downTime));
    }

    public void RpcIDStateLookAt(int ID, uint _targetNID, float _time, bool _thenFlee)
    {
        if (!NetworkServer.active) NetState(ID, new StateLookAt(transform, NidUID(_targetNID), _time, _thenFlee));
    }

    public void RpcIDStateLookAtPos(int ID, Vector3 _pos, float _time, bool _thenFlee)
    {
        if (!NetworkServer.active) NetState(ID, new StateLookAt(transform, _pos, _time, _thenFlee));
    }

    public void RpcIDStatePickupItem(int ID, uint _targetNID)
    {
        // Resolves the pickup through the client scene by network instance id; zero gives null.
        GameObject target = _targetNID == 0 ? null : ClientScene.FindLocalObject(new NetworkInstanceId(_targetNID));
        if (!NetworkServer.active) NetState(ID, new StatePickupItem(transform, target == null ? null : target.transform));
    }

    public void RpcIDStatePopBackToCover(int ID, int _coverID)
    {
        if (NetworkServer.active)
            return;
        m_CoverNode = CoverFromID(_coverID);
        NetState(ID, new StatePopBackToCover(this));
    }

    public void RpcIDStatePopOutOfCover(int ID, bool _aimAtPos, Vector3 _targetPos, int _coverID)
    {
        if (NetworkServer.active)
            return;
        m_CoverNode = CoverFromID(_coverID);
        NetState(ID, new StatePopOutOfCover(this, _aimAtPos, _targetPos));
    }

    public void RpcIDStateReload(int ID, WeaponType _weaponType)
    {
        if (!NetworkServer.active) NetState(ID, new StateReload(transform, GetWeapon(_weaponType)));
    }

    public void RpcIDStateReturnToBase(int ID, uint _targetSUID, MoveType _moveType, StateReturnToBase.Why _why)
    {
        if (!NetworkServer.active) NetState(ID, new StateReturnToBase(transform, SuidComponent<SpawnData>(_targetSUID), _moveType, _why));
    }

    public void RpcIDStateReviveTarget(int ID, uint _targetNID, bool _sprint)
    {
        if (!NetworkServer.active) NetState(ID, new StateReviveTarget(transform, NidComponent<Health>(_targetNID), _sprint));
    }

    public void RpcIDStateRevived(int ID)
    {
        if (!NetworkServer.active) NetState(ID, new StateRevived(transform));
    }

    public void RpcIDStateScrambled(int ID)
    {
        if (!NetworkServer.active) NetState(ID, new StateScrambled(transform));
    }

    public void RpcIDStateSearch(int ID, float _howLong)
    {
        if (!NetworkServer.active) NetState(ID, new StateSearch(this, _howLong));
    }

    public void RpcIDStateZipWire(int ID, uint _zipSUID, bool _getWeaponOut, bool _forceFall)
    {
        if (!NetworkServer.active) NetState(ID, new StateZipwire(transform, SuidComponent<zipwire>(_zipSUID), _getWeaponOut, _forceFall, false));
    }

    public void RpcIDShootTransform(int ID, long _targetSNID, WeaponType _weaponType, bool _stopOnDeath, float _stopOnWeaponAccuracy, float _maxTime, int _stopOnShotCount, bool _addSquadAction, Vector3 _position, float _eulerY, float _bulletCount, float weaponChargeTime)
    {
        if (NetworkServer.active)
            return;
        SyncStart(_position, _eulerY);
        UID target = SnidUID(_targetSNID);
        // The weapon is looked up by type and cast to Weapon; an unresolved target gives a null
        // transform.
        NetState(ID, new Shoot(transform, target == null ? null : target.transform, (Weapon)GetWeapon(_weaponType), _stopOnDeath, _stopOnWeaponAccuracy, _maxTime, _stopOnShotCount, _addSquadAction, _bulletCount));
    }

    public void RpcIDShootPos(int ID, Vector3 _pos, WeaponType _weaponType, bool _stopOnDeath, float _stopOnWeaponAccuracy, float _maxTime, int _stopOnShotCount, bool _addSquadAction, float _suppressionRadius, Vector3 _position, float _eulerY, float _bulletCount, float weaponChargeTime)
    {
        if (NetworkServer.active)
            return;
        SyncStart(_position, _eulerY);
        NetState(ID, new Shoot(transform, _pos, GetWeapon(_weaponType), _stopOnDeath, _stopOnWeaponAccuracy, _maxTime, _stopOnShotCount, _addSquadAction, _suppressionRadius, _bulletCount));
    }

    // ---- weapons ----

    public void RpcStopShooting(WeaponType _weaponType, float _ammoCount)
    {
        // Shooting calls go only to the weapon of the named type; the ammo counts are not applied.
        Weapon weapon = NetworkServer.active ? null : GetWeapon(_weaponType);
        if (weapon != null)
            weapon.StopShooting();
    }

    public void RpcStartShootingPos(WeaponType _weaponType, Vector3 _pos, int _bulCount, float _ammoCount, byte _randomSeed)
    {
        Weapon weapon = NetworkServer.active ? null : GetWeapon(_weaponType);
        if (weapon != null)
            weapon.Start_shootingInternal(_pos, _bulCount, _randomSeed);
    }

    public void RpcStartShootingTransform(WeaponType _weaponType, long _targetSNID, int _bulCount, float _ammoCount, byte _randomSeed)
    {
        Weapon weapon = NetworkServer.active ? null : GetWeapon(_weaponType);
        UID target = SnidUID(_targetSNID);
        // A target that does not resolve means no shot starts.
        if (weapon != null && target != null)
            weapon.Start_shootingInternal(target.transform, _bulCount, _randomSeed);
    }

    public void RpcSetWeaponTarget(WeaponType _weaponType, long _targetSNID)
    {
        Weapon weapon = NetworkServer.active ? null : GetWeapon(_weaponType);
        UID target = SnidUID(_targetSNID);
        if (weapon != null)
            weapon.SetTargetInternal(target == null ? null : target.transform);
    }

    /// <summary>
    /// The clip is refilled here on every peer, a host's own included: the server's states that
    /// reload (a turret's, a reload animation's end) only send this.
    /// </summary>
    public void RpcReloadClip(int ID, bool _allWeapons, WeaponType _weaponType)
    {
        // Either every weapon finishes reloading or only the one of the given type.
        if (_allWeapons && m_Weapons != null)
            m_Weapons.ReloadFinished();
        else
        {
            Weapon weapon = GetWeapon(_weaponType);
            if (weapon != null)
                weapon.ReloadFinished();
        }
    }

    public void RpcOutOfAmmo()
    {
        if (!NetworkServer.active)
            OnOutOfAmmo();
    }

    public void RpcNetworkItemPlaced(int abilityId, NetworkInstanceId itemNetworkId)
    {
        AbilityPlaceItem ability = m_Abilities == null ? null : m_Abilities.GetAbility(abilityId) as AbilityPlaceItem;
        GameObject item = ClientScene.FindLocalObject(itemNetworkId);
        if (!NetworkServer.active && ability != null && item != null)
            ability.ItemPlaced(item.transform);
    }

    // ---- animation, movement and facing ----

    public void RpcSetAnimNormalizedFloat(int nameHash, byte _animFloatAsByte)
    {
        // Scales the byte to 0..1: 0 gives 0, 255 gives 1, 128 gives about 0.502.
        if (!NetworkServer.active && m_Animator != null)
            m_Animator.SetFloat(nameHash, _animFloatAsByte / 255f);
    }

    public void RpcSetAnimNormalizedFloatDupe(int nameHash, byte _animFloatAsByte)
    {
        // Applies the same value through RpcSetAnimNormalizedFloat.
        RpcSetAnimNormalizedFloat(nameHash, _animFloatAsByte);
    }

    public void RpcSetAnimFloat(int nameHash, float _animValue)
    {
        if (!NetworkServer.active && m_Animator != null)
            m_Animator.SetFloat(nameHash, _animValue);
    }

    public void RpcSetAnimInt(int nameHash, int _value)
    {
        if (!NetworkServer.active && m_Animator != null)
            m_Animator.SetInteger(nameHash, _value);
    }

    public void RpcSetAnimBool(int nameHash, bool _value)
    {
        if (!NetworkServer.active && m_Animator != null)
            m_Animator.SetBool(nameHash, _value);
    }

    public void RpcSetAnimTrigger(int nameHash)
    {
        if (!NetworkServer.active && m_Animator != null)
            m_Animator.SetTrigger(nameHash);
    }

    public void RpcResetAnimTrigger(int nameHash)
    {
        if (!NetworkServer.active && m_Animator != null)
            m_Animator.ResetTrigger(nameHash);
    }

    public void RpcSetRootMotion(bool _enable)
    {
        if (!NetworkServer.active)
            SetRootMotion(_enable, true);
    }

    public void RpcSetMoveSpeed(float _speed)
    {
        if (!NetworkServer.active)
            SetMoveSpeed(_speed, false);
    }

    public void RpcLerpTo(Vector3 _pos, float _time)
    {
        if (!NetworkServer.active)
            LerpToPos(_pos, _time, false);
    }

    public void RpcFaceDirectionInstant(Vector3 _dir, Vector3 _pos)
    {
        if (NetworkServer.active)
            return;
        // Position is set directly, with no threshold, before facing.
        transform.position = _pos;
        FaceDirectionInstant(_dir, false);
    }

    public void RpcSetForceFaceDir(Vector3 _dir, float _turnRate)
    {
        if (!NetworkServer.active)
            SetForceFaceDir(_dir, _turnRate, false);
    }

    public void RpcSetForceFacePos(Vector3 _pos)
    {
        if (!NetworkServer.active)
            SetForceFacePos(_pos, false);
    }

    public void RpcSetPosAndYaw(Vector3 _pos, float _yaw)
    {
        if (NetworkServer.active)
            return;
        ImplementTeleport(_pos, false);
        transform.rotation = Quaternion.Euler(0f, _yaw, 0f);
    }

    public void RpcLocomotionStop()
    {
        if (!NetworkServer.active && m_Locomotion != null)
            m_Locomotion.ForceStop();
    }

    public void RpcTeleport(Vector3 _pos, bool _clearStack)
    {
        if (!NetworkServer.active)
            Teleport(_pos, _clearStack, false);
    }

    public void RpcDumpTeleportNeeded(Vector3 _serverPos, Vector3 _clientPos)
    {
        // The timer is static, so across all entities at most one dump happens per 10 seconds of
        // level time. A dump at 5 s blocks all others until 15 s. It runs on the host too.
        if (Time.timeSinceLevelLoad < ms_NextTeleportDump)
            return;
        ms_NextTeleportDump = Time.timeSinceLevelLoad + 10f;
        Debug.LogWarning(name + " teleport needed: server " + _serverPos + " client " + _clientPos, this);
        DumpLog();
    }

    public void RpcRequestDespawn()
    {
        if (!NetworkServer.active)
            RequestDespawn();
    }

    public void RpcChangeCoverNode(int _coverID)
    {
        if (!NetworkServer.active)
            ChangeCoverNode(CoverFromID(_coverID), false);
    }

    public void RpcClearCommands()
    {
        if (!NetworkServer.active)
            ClearCommands(false);
    }

    public void RpcClearCommandsExceptGoto()
    {
        if (!NetworkServer.active)
            ClearCommands(true);
    }

    public void RpcStartHijacking(Vector3 _from, Vector3 _to)
    {
        if (NetworkServer.active)
            return;
        // Snaps to the start point and faces the end point at once.
        transform.position = _from;
        FacePositionInstant(_to);
    }

    public void RpcStartSelfExplodeFuse()
    {
        ExplodeOnDeath explode = NetworkServer.active ? null : GetComponent<ExplodeOnDeath>();
        if (explode != null)
            explode.StartFuse();
    }
}
