/*
 * Chooses the attacks this entity starts and pushes each as a state onto m_Stack: plain or cover
 * shooting, melee, projectile throws, area blows, and a fight against another entity. It also
 * hides and shows renderers through the m_VisFlags bit field, picks x-ray and tracker colours from
 * whether the entity is allied or hostile to the Resistance group, and answers the tracker's and
 * info panel's queries. Respawning empties every state queue before the base state is added back.
 * Loading only records the save and a two-count delay, while ApplySavedState does the teleport and
 * rotation. A late-joining player gets a LiveUpdateAIEntity message, which ReceiveLiveUpdate
 * applies once the entity has started.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Attacks that the AI chooses, visibility and rendering, the tracker and info UI, saving and
/// loading, and the answers to the engine's and the game's messages.
/// </summary>
public partial class AIEntity
{
    /// <summary>
    /// Raised with EventArgs.Empty by SetTrackerDirty, and so also by UpdateIcon and Respawned;
    /// with no subscriber, raising it does nothing.
    /// </summary>
    public event EventHandler TrackerDirty;

    // ---- attacks ----

    public virtual State ShootAtTransform(Transform _trans, bool _replace = false)
    {
        // Forwards with cover not preferred, so this overload always builds a plain Shoot state.
        return ShootAtTransform(_trans, _replace, false);
    }

    /// <summary>
    /// Shoots at the target, from cover when preferred and there is cover near by.
    /// </summary>
    public State ShootAtTransform(Transform _trans, bool _replace = false, bool _preferCover = false)
    {
        // With no target or no weapon from GetBestWeapon, nothing is pushed and the caller gets
        // null.
        if (_trans == null || GetBestWeapon() == null)
            return null;
        State state;
        // Cover is used only when it is asked for and the entity already holds a cover node;
        // otherwise the Shoot state takes its burst length from GetWeaponBurstTime.
        if (_preferCover && m_CoverNode != null)
            state = new StateCoverShoot(this, _trans);
        else
            state = new Shoot(transform, _trans, null, true, 0f, GetWeaponBurstTime(), 0, true);
        // Replacing clears the whole stack before the push, so the new state is not left running
        // above earlier ones.
        if (_replace)
            m_Stack.Clear();
        PushState(state);
        return state;
    }

    /// <summary>
    /// The state this entity fights the enemy with, keeping its own sight of that enemy; null with
    /// allreadyFighting set when it is already fighting it.
    /// </summary>
    public virtual State CreateAIAttackState(AIEntity enemy, out bool allreadyFighting)
    {
        // The fighting test runs before the null check, so the out value is set even for a null
        // enemy.
        allreadyFighting = m_Stack.Find<StateGotoAndKill>(true) != null || m_Stack.Find<StateCoverCombat>(true) != null;
        if (allreadyFighting || enemy == null)
            return null;
        // Entities with FindBetterCover fight from cover, aimed at the enemy's group and current
        // position; all others close in with StateGotoAndKill.
        if ((m_AIAbilities & AIAbilities.FindBetterCover) != 0)
            return new StateCoverCombat(enemy.m_UID.m_Group, this, enemy.transform.position, null, false, enemy.m_UID, false);
        return new StateGotoAndKill(transform, enemy.m_UID, true, true);
    }

    /// <summary>
    /// Returns true when a new attack is pushed, with m_BattleTime stamped, and also when already
    /// fighting; returns false when no state is made and the entity is not fighting, as for a null
    /// enemy.
    /// </summary>
    public virtual bool AIAttack(AIEntity enemy)
    {
        bool allreadyFighting;
        State attack = CreateAIAttackState(enemy, out allreadyFighting);
        if (attack == null)
            return allreadyFighting;
        m_BattleTime = Time.time;
        PushState(attack);
        return true;
    }

    /// <summary>
    /// Refuses with false for a null victim or a dead or unconscious attacker; otherwise it
    /// optionally clears commands and pushes a StateMeleeAttack that carries every parameter.
    /// </summary>
    public bool DoMeleeAttack(float _attackRange, float _chargeRange, UID _victim, int _animIndex, int _chargeAnimIndex, MoveType _moveType, float _damage, float _knockback, AbilityMeleeAttack.AttackCompleteDelegate _complete, bool _clearCommands)
    {
        if (_victim == null || m_Dead || !m_Concious)
            return false;
        if (_clearCommands)
            ClearCommands(false);
        PushState(new StateMeleeAttack(transform, _victim, _attackRange, _chargeRange, _animIndex, _chargeAnimIndex, _moveType, _damage, _knockback, _complete));
        return true;
    }

    /// <summary>
    /// With an area attack to hand, uses it when enough enemies stand close together.
    /// </summary>
    public bool EvaluateAOEAttack()
    {
        float range, radius;
        Ability ability;
        // Needs the AOEAttack flag, an ability set, and a best ability that supplies range and
        // blast radius.
        if ((m_AIAbilities & AIAbilities.AOEAttack) == 0 || m_Abilities == null || !m_Abilities.GetBestAIAbility(AIAbilities.AOEAttack, out range, out radius, out ability))
            return false;
        // Each nearby enemy is tried in turn as the blast centre. The inner count includes the
        // centre itself at distance zero. Squared distances avoid a square root: with radius 4 and
        // two enemies 3 apart, 9 <= 16 gives near = 2, and the throw goes at the first one.
        foreach (UID enemy in GetMyEnemiesNearby(range, true, null, true))
        {
            int near = 0;
            foreach (UID other in GetMyEnemiesNearby(range, true, null, true))
                if ((other.transform.position - enemy.transform.position).sqrMagnitude <= radius * radius)
                    near++;
            // Only a throwing ability can be used, so when the best ability is of another kind the
            // loop ends without a throw and the method returns false.
            AbilityThrowProjectile thrower = ability as AbilityThrowProjectile;
            if (near >= 2 && thrower != null)
            {
                ThrowProjectile(enemy.transform, ProjectileTemplate(thrower.GetID()), range, thrower, false);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Aims at a moving transform; the overload below aims at a fixed point.
    /// </summary>
    public void ThrowProjectile(Transform _target, Transform _template, float _range, AbilityThrowProjectile _ability, bool _clearCommands)
    {
        if (_clearCommands)
            ClearCommands(false);
        PushState(new ThrowProjectile(transform, _target, _template, _range, _ability));
    }

    public void ThrowProjectile(Vector3 _pos, Transform _template, float _range, AbilityThrowProjectile _ability, bool _clearCommands)
    {
        if (_clearCommands)
            ClearCommands(false);
        PushState(new ThrowProjectile(transform, _pos, _template, _range, _ability));
    }

    /// <summary>
    /// A heavy melee blow knocks back every enemy close in front of the attacker.
    /// </summary>
    public void TriggerMeleeAOEDamage()
    {
        // Takes enemies within 3 units. A positive dot product with the attacker's forward keeps
        // only those ahead. An enemy 2 units straight ahead gets a push of 5 along its direction;
        // one directly behind (dot -1) or standing exactly on the attacker (zero vector) is
        // skipped.
        foreach (UID uid in GetMyEnemiesNearby(3f, false, null, true))
        {
            AIEntity other = uid.GetComponent<AIEntity>();
            Vector3 dir = uid.transform.position - transform.position;
            if (other != null && Vector3.Dot(dir.normalized, transform.forward) > 0f)
                other.Knockback(dir.normalized * 5f);
        }
    }

    public void TriggerMeleeAOEEffect()
    {
        SetAnimTrigger(m_APMeleeTrigger, true);
    }

    public void MoveSwordToBack()
    {
        if (m_Weapons != null)
            m_Weapons.ShowAllWeapons(false);
    }

    public void CancelCallReinforcements()
    {
        // A missing stack or no StateCall leaves nothing to stop.
        StateCall call = m_Stack == null ? null : m_Stack.Find<StateCall>(true);
        if (call != null)
            call.ForceStop();
    }

    /// <summary>
    /// A mini mech pounces; true if this entity is taken down by it.
    /// </summary>
    public bool AttackedByMiniMech(AIEntity _mech)
    {
        // Only a living human that is not already being pounced on is taken, so a second pounce
        // returns false.
        if (m_Dead || !IsHuman() || m_Stack.Find<StateAttackedByMiniMech>(true) != null)
            return false;
        PushState(new StateAttackedByMiniMech(transform, _mech));
        return true;
    }

    public void EnableShields()
    {
        if (m_Health != null)
            m_Health.SetShieldFull();
    }

    public void DisableShields()
    {
        if (m_Modifiers != null)
            m_Modifiers.Reset();
    }

    public void SetShoulderLightColour(Color _colour)
    {
        if (m_ShoulderTorch != null)
            m_ShoulderTorch.SetColour(_colour);
    }

    public void RestoreShoulderLightColour()
    {
        if (m_ShoulderTorch != null)
            m_ShoulderTorch.RestoreColour();
    }

    public bool InteractingWith(BasicInteractable _target)
    {
        StateBasicInteraction bi = m_Stack == null ? null : m_Stack.Find<StateBasicInteraction>(true);
        // A null target matches any running interaction.
        return bi != null && (_target == null || bi.m_Target == _target);
    }

    public bool IsDowned { get { return m_Stack != null && m_Stack.Find<StateDowned>(true) != null; } }

    public float GetSquadThreat()
    {
        // Adds each other squad member's threat to this entity's own; a negative m_SquadID counts
        // only the own threat. Own 2 plus members 3 and 1 gives 6.
        float threat = GetThreat();
        if (m_SquadID >= 0)
            foreach (UID uid in SquadManager.Get().GetSquadMembers(m_SquadID))
            {
                AIEntity member = uid == null ? null : uid.GetComponent<AIEntity>();
                if (member != null && member != this)
                    threat += member.GetThreat();
            }
        return threat;
    }

    public bool TogglePrimaryWeapon()
    {
        // SyncWeaponType runs even when nothing was toggled.
        bool toggled = m_Weapons != null && m_Weapons.TogglePrimaryWeapon();
        SyncWeaponType();
        return toggled;
    }

    public void DoDespawn(float _delay)
    {
        RequestDespawn(_delay);
    }

    // ---- visibility and rendering ----

    public int VisFlags
    {
        get { return m_VisFlags; }
        set
        {
            // Any set bit hides every child renderer, inactive ones included; renderers show only
            // when all bits are clear. Clearing Fog while another reason is set keeps the entity
            // hidden.
            m_VisFlags = value;
            foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
                r.enabled = value == 0;
        }
    }

    public virtual void SetRenderEnable(RenderDisable _flag)
    {
        // Writes only when the bit changes, so the renderer walk is skipped when nothing changes.
        if ((m_VisFlags & (int)_flag) != 0)
            VisFlags = m_VisFlags & ~(int)_flag;
    }

    public virtual void SetRenderDisable(RenderDisable _flag)
    {
        if ((m_VisFlags & (int)_flag) == 0)
            VisFlags = m_VisFlags | (int)_flag;
    }

    public virtual void ChangeFogVisibility(bool _vis)
    {
        if (_vis)
            SetRenderEnable(RenderDisable.Fog);
        else
            SetRenderDisable(RenderDisable.Fog);
        // Only the server writes the synced flag; on clients only local rendering changes.
        if (NetworkServer.active)
            SetSyncedFlag(InvisibleForWonkaIdx, !_vis);
    }

    protected virtual void BecomeVisible()
    {
        // While on screen, the cheap movement mode is off; BecomeInvisible turns it back on.
        m_CheapMovement = false;
    }

    protected virtual void BecomeInvisible()
    {
        m_CheapMovement = true;
    }

    public void IOnBecameVisible()
    {
        // m_IsVisible also gates ShouldTrackerBeVisible.
        m_IsVisible = true;
        BecomeVisible();
        CallBackAIEvents(AIEventNotification.VisibilityChange);
    }

    public void IOnBecameInvisible()
    {
        m_IsVisible = false;
        BecomeInvisible();
        CallBackAIEvents(AIEventNotification.VisibilityChange);
    }

    public void DirtyXRay()
    {
        UpdateXrayColor();
    }

    /// <summary>
    /// X-ray outlines show the side the entity looks like it is on: the wardrobe's colour where
    /// there is one, which the weapons take too.
    /// </summary>
    public void UpdateXrayColor()
    {
        // With a wardrobe, its colour wins and the weapons copy it; the group-based colour below
        // is skipped.
        if (m_Wardrobe != null)
        {
            m_Wardrobe.UpdateXrayColor();
            if (m_Weapons != null)
                m_Weapons.XrayColor = m_Wardrobe.XrayColor;
            return;
        }
        if (m_UID == null)
            return;
        // Resistance allies are green, its enemies red, and others white; the tracker icon uses
        // yellow for that last case instead.
        Color color = m_UID.IsAlly(GroupID.Resistance) ? Color.green : (m_UID.IsEnemy(GroupID.Resistance) ? Color.red : Color.white);
        if (m_Weapons != null)
            m_Weapons.XrayColor = color;
        Xray.SetAllXrayColor(gameObject, color);
    }

    // ---- tracker and info UI ----

    public void SetTrackerDirty()
    {
        if (TrackerDirty != null)
            TrackerDirty(this, EventArgs.Empty);
    }

    public virtual void UpdateIcon()
    {
        SetTrackerDirty();
    }

    public virtual bool ShouldTrackerBeVisible()
    {
        // Shown only while the entity is alive, on screen and not despawned.
        return !m_Dead && m_IsVisible && (m_Flags & EntityFlags.Despawned) == 0;
    }

    public virtual bool ShowAndFadeTrackerOnMouseOver()
    {
        return true;
    }

    public virtual bool ShowAndFadeTrackerOnStatusChange()
    {
        return true;
    }

    public bool ShowAndFadeTrackerOnAiEvent(AIEventNotification aiEvent)
    {
        // Only firing, scanning and hijacking flash the tracker; every other event returns false.
        return aiEvent == AIEventNotification.FiredWeapon || aiEvent == AIEventNotification.Scanned || aiEvent == AIEventNotification.Hijacked;
    }

    public virtual bool HideTracker()
    {
        return m_Dead;
    }

    protected virtual bool RequiresOffScreenPointer()
    {
        return m_IsControllable;
    }

    public virtual Sprite GetTrackerIconSprite()
    {
        return null;
    }

    public Color GetTrackerIconColor()
    {
        if (m_UID == null)
            return Color.white;
        return m_UID.IsAlly(GroupID.Resistance) ? Color.green : (m_UID.IsEnemy(GroupID.Resistance) ? Color.red : Color.yellow);
    }

    public Color GetTrackerIconBackgroundColor()
    {
        return IsWarningActive ? Color.red : Color.black;
    }

    public bool GetTrackerShowCarryingItems()
    {
        return m_Items != null && InfoVisible();
    }

    public virtual string GetDescription()
    {
        return m_Identity != null ? m_Identity.GetDescription() : string.Empty;
    }

    public virtual string GetSummary()
    {
        return m_Identity != null ? m_Identity.GetSummary() : GetName();
    }

    public virtual int GetOrderOffset()
    {
        return m_Identity != null ? m_Identity.GetOrderOffset() : 0;
    }

    public RectTransform CreateUi()
    {
        // Links the new info panel to this entity and hands back its RectTransform for layout.
        AIEntityInfoUi ui = Instantiate(Manager.GetUIManager().m_AiEntityInfoUi);
        if (ui == null)
            return null;
        ui.AIEntity = this;
        return ui.GetComponent<RectTransform>();
    }

    // ---- broadcasts, respawn, districts ----

    public void ReceiveValueBroadcast(int v, int id)
    {
        // Only int broadcasts act, and only for the two ability IDs, where the value is the
        // ability to add or remove.
        if (id == m_BroadcastIDAddAbility)
            ServerAddAbility(v);
        else if (id == m_BroadcastIDRemoveAbility)
            ServerRemoveAbility(v);
    }

    public void ReceiveValueBroadcast(float v, int id)
    {
    }

    public void ReceiveValueBroadcast(string v, int id)
    {
    }

    public void ReceiveValueBroadcast(bool v, int id)
    {
    }

    /// <summary>
    /// A respawned entity starts over: standing, with empty states, at full health, no longer wanted.
    /// </summary>
    public void Respawned(bool _fromNetwork)
    {
        // Clears the stack, queue and aim before AddBaseState, so the base state starts on an
        // empty stack. The health state is written only on the server.
        if (m_Stack != null)
            m_Stack.Clear();
        ClearQueue();
        ClearAim();
        WantedTotal = 0f;
        m_BaseSuspicious = 0f;
        SetAnimValue(m_APDead, false);
        SetAnimValue(m_APDowned, false);
        if (NetworkServer.active)
            Networkm_HealthState = 0;
        m_SpawnTime = Time.time;
        AddBaseState();
        SetTrackerDirty();
    }

    protected void OnDistrictChange(District _district)
    {
        m_SpawnDistrict = _district;
    }

    // ---- saving and loading ----

    public virtual SaveComponentBase CreateSave()
    {
        return new SaveStateAIEntity(this);
    }

    /// <summary>
    /// The saved place is applied a couple of frames later, once the entity's components are set up.
    /// </summary>
    public virtual void FromSave(SaveComponentBase _saved)
    {
        // A save of any other type leaves null here.
        m_DeferredStateSaved = _saved as SaveStateAIEntity;
        m_DelaySavedState = 2;
    }

    void ApplySavedState(SaveStateAIEntity _saved)
    {
        // Teleports first and then sets the full saved rotation.
        ImplementTeleport(_saved.m_Position, true);
        transform.rotation = _saved.m_Rotation;
    }

    // ---- live updates to joining players ----

    /// <summary>
    /// Message 1002: where an entity stands, which way it faces and its health state, sent to a
    /// player who joins late.
    /// </summary>
    public class LiveUpdateAIEntity : MessageBase
    {
        /// <summary>
        /// Serialize and Deserialize must keep the same field order: packed id, position, yaw,
        /// health byte.
        /// </summary>
        public uint m_NID;
        public Vector3 m_Position;
        public float m_Yaw;
        public byte m_HealthState;

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32(m_NID);
            writer.Write(m_Position);
            writer.Write(m_Yaw);
            writer.Write(m_HealthState);
        }

        public override void Deserialize(NetworkReader reader)
        {
            m_NID = reader.ReadPackedUInt32();
            m_Position = reader.ReadVector3();
            m_Yaw = reader.ReadSingle();
            m_HealthState = reader.ReadByte();
        }
    }

    const short LiveUpdateMsgType = 1002;

    /// <summary>
    /// Brings a player who joins late up to date: where the entity is, whether it is down, and
    /// the states it runs.
    /// </summary>
    public void SendLiveUpdateToPlayer(SrGamePlayer _player)
    {
        if (!NetworkServer.active || _player == null || _player.connectionToClient == null)
            return;
        // Only the yaw is sent; the client rebuilds a level rotation from it.
        LiveUpdateAIEntity msg = new LiveUpdateAIEntity { m_NID = GetNID(), m_Position = transform.position, m_Yaw = transform.eulerAngles.y, m_HealthState = m_HealthState };
        _player.connectionToClient.Send(LiveUpdateMsgType, msg);
        // A dead entity syncs its death; a live one recreates the networked state at the top of
        // its movement layer.
        if (m_Dead)
            SyncDeathAtJoin();
        else if (m_Stack != null)
        {
            State top = m_Stack.Peek(StateLayer.MOVEMENT);
            if (top != null && top.m_Networked)
                top.RecreateRecursive();
        }
    }

    public IEnumerator ReceiveLiveUpdate(LiveUpdateAIEntity _msg)
    {
        // Runs as a coroutine and waits until the entity has started, so the fields below are set
        // after startup.
        while (!m_HasStarted)
            yield return null;
        m_ReceivedLiveUpdate = true;
        m_LastServerPositionRecievedTime = Time.time;
        // Teleports only past the threshold: with a threshold of 1, an error of 0.4 is left alone.
        // Rotation and health state are always applied.
        m_Error = (transform.position - _msg.m_Position).magnitude;
        if (m_Error > m_ClientThreshold)
            ImplementTeleport(_msg.m_Position, false);
        transform.rotation = Quaternion.Euler(0f, _msg.m_Yaw, 0f);
        m_HealthState = _msg.m_HealthState;
    }
}
