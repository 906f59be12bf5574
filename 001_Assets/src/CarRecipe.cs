using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ability that sends its owner into a StateSuppress toward a unit or ground point and flags the
/// owner's weapon to fire suppression bullets while it runs. The cooldown is scaled by how much of
/// the active time was used.
/// </summary>
[System.Serializable]
public class AbilitySuppression : Ability
{
    [System.Serializable]
    public new class AbilityData : Ability.AbilityData
    {
        public AbilityData()
        {
        }

        public AbilityData(int uid)
            : base(uid)
        {
        }

        /// <summary>
        /// Factory used by the data asset to build the runtime ability for a given owner.
        /// </summary>
        public override Ability Create(UID owner)
        {
            return new AbilitySuppression(this, owner);
        }
    }

    private UIGroundCircle m_GroundSuppressCircle;

    private StateSuppress m_StateSuppress;

    /// <summary>
    /// Fraction of the active timer still remaining. It is reset to 1 at activation, refreshed on
    /// every ActiveLogic tick, and read by GetCooldownTime after the run ends.
    /// </summary>
    private float m_Percentage = 1f;

    public AbilitySuppression(AbilityData _data, UID _owner)
        : base(_data, _owner)
    {
        m_MouseOutRevertsState = false;
    }

    /// <summary>
    /// Steps the ability forward twice: first with no target, then with the given position, so the
    /// position becomes the ground target.
    /// </summary>
    public override void AutoActivateAt(Vector3 _pos)
    {
        AdvanceAbility(null, false, false);
        AdvanceAbility(_pos, null, false, false);
    }

    /// <summary>
    /// The AI never chooses this ability by itself; it only runs through player input or
    /// AutoActivateAt.
    /// </summary>
    public override bool ShouldAIPerformAbility()
    {
        return false;
    }

    /// <summary>
    /// A clicked object carrying both Health and DamageReciever becomes a transform target that is
    /// tracked as it moves. Anything else falls back to the raw hit point as a fixed ground target.
    /// </summary>
    protected override void HandleMouseClickPrepped(RaycastHit hit, MouseButton mBtn, int clickCount)
    {
        Transform transform = GetTransform(hit);
        if ((bool)transform.GetComponent<Health>() && (bool)transform.GetComponent<DamageReciever>())
        {
            AdvanceAbility(transform, false, false);
        }
        else
        {
            AdvanceAbility(hit.point);
        }
    }

    /// <summary>
    /// The percentage is reset before the base call so a value left over from a previous, shorter
    /// run cannot shrink this run's cooldown. Queued commands are cleared before the state is
    /// pushed, so the suppress state becomes the entity's current behaviour.
    /// </summary>
    protected override void ActivatingStart()
    {
        m_Percentage = 1f;
        base.ActivatingStart();
        if (m_Target != null)
        {
            m_StateSuppress = new StateSuppress(m_AIEntity.transform, m_Target, m_TargetRange, this);
            m_AIEntity.ClearCommands(true);
            m_AIEntity.m_Stack.Push(m_StateSuppress);
        }
        else
        {
            m_StateSuppress = new StateSuppress(m_AIEntity.transform, m_TargetPos, m_TargetRange, this);
            m_AIEntity.ClearCommands(true);
            m_AIEntity.m_Stack.Push(m_StateSuppress);
        }
        if (m_AIEntity.GetWeapon() != null)
        {
            m_AIEntity.GetWeapon().m_FireMagicPlaceboSuppressionBullets = true;
        }
    }

    /// <summary>
    /// Task importance is dropped and the suppress state is stopped before the base cancel, so the
    /// entity is not left running a state whose ability has already ended.
    /// </summary>
    public override void Cancel()
    {
        m_AIEntity.SetTaskImportance(0f);
        EndState();
        base.Cancel();
    }

    /// <summary>
    /// The remaining fraction is sampled before the finished check, so the last value stored
    /// reflects the moment the ability ended. A true result from the base means the active phase is
    /// over, which stops the state.
    /// </summary>
    protected override bool ActiveLogic()
    {
        bool result = base.ActiveLogic();
        m_Percentage = GetTimeRemainingPct();
        if (result)
        {
            EndState();
        }
        return result;
    }

    /// <summary>
    /// Cooldown scales with the share of active time that was used. For example, a full run leaves
    /// m_Percentage at 0, so the multiplier is 1. Stopping with 70% left gives 0.3. Stopping with
    /// 98% left gives 0.02, which is raised to the 0.1 floor. Stopping with exactly 100% left gives
    /// 0, which is not raised, so there is no cooldown.
    /// </summary>
    protected override float GetCooldownTime()
    {
        float num = 1f - m_Percentage;
        if (num > 0f)
        {
            num = Mathf.Max(0.1f, num);
        }
        return base.GetCooldownTime() * num;
    }

    /// <summary>
    /// Setting the field to null after stopping makes repeated calls (from Cancel and ActiveLogic)
    /// harmless.
    /// </summary>
    private void EndState()
    {
        if (m_StateSuppress != null)
        {
            m_StateSuppress.ForceStop(false);
        }
        m_StateSuppress = null;
    }

    /// <summary>
    /// Public so other code can step the ability forward; it makes the same call as SetFinished.
    /// </summary>
    public void Started()
    {
        AdvanceAbility(null, false, true);
    }

    public void SetFinished()
    {
        AdvanceAbility(null, false, true);
    }

    protected override void ActiveStart()
    {
        base.ActiveStart();
    }

    /// <summary>
    /// The weapon flag set in ActivatingStart is cleared here so later ordinary shots are not
    /// affected.
    /// </summary>
    protected override void ActiveFinished(Transform _targetWas)
    {
        m_AIEntity.SetTaskImportance(0f);
        base.ActiveFinished(_targetWas);
        if (m_AIEntity.GetWeapon() != null)
        {
            m_AIEntity.GetWeapon().m_FireMagicPlaceboSuppressionBullets = false;
        }
    }

    /// <summary>
    /// Wrong clicks only cancel the ability while its owner is the selected unit.
    /// </summary>
    protected override bool CancelOnWrongMouseClick()
    {
        return m_CancelOnWrongMouseClick && m_AIEntity.IsSelected();
    }

    /// <summary>
    /// Always reports the first hit as the valid one, so any click while prepped or active counts
    /// as a target.
    /// </summary>
    protected override int FindValidTargetPrepped(RaycastHit[] hits)
    {
        return 0;
    }

    protected override int FindValidTargetActive(RaycastHit[] hits)
    {
        return 0;
    }
}
public class AbilityTalk : Ability
{
    public delegate void AttackCompleteDelegate(bool wasInterrupted);

    [Serializable]
    public new class AbilityData : Ability.AbilityData
    {
        public int m_AttackAnimIndex;

        public AbilityData()
        {
        }

        public AbilityData(int uid)
            : base(uid)
        {
        }

        public override Ability Create(UID owner)
        {
            return new AbilityTalk(this, owner);
        }
    }

    public AbilityTalk(Ability.AbilityData _data, UID _owner)
        : base(_data, _owner)
    {
    }

    /// <summary>
    /// The target is expected to carry a Talkable; FindValidTargetReady only accepts hits that have
    /// one.
    /// </summary>
    private void Start(Transform target)
    {
        m_AIEntity.m_Stack.Push(new StateTalk(m_Owner.transform, target.GetComponent<Talkable>(), true));
    }

    private void Stop()
    {
    }

    /// <summary>
    /// Energy drain and cooldown happen only when the talk completed without interruption. An
    /// interrupted talk costs nothing and leaves the ability ready.
    /// </summary>
    public void AttackComplete(bool wasInterrupted)
    {
        if (!wasInterrupted)
        {
            DoEnergyDrain();
            StartCooldown();
            UpdateEnabled();
        }
    }

    protected override void PreppedStart()
    {
        base.PreppedStart();
    }

    protected override void ActiveStart()
    {
        base.ActiveStart();
        Start(m_Target);
    }

    /// <summary>
    /// Hovering over any hit while ready immediately steps the ability to prepped with that
    /// transform.
    /// </summary>
    protected override void HandleMouseOverReady(RaycastHit hit)
    {
        AdvanceAbility(GetTransform(hit), false, false);
    }

    /// <summary>
    /// Moving the mouse off the target while prepped cancels the ability rather than leaving it
    /// primed.
    /// </summary>
    protected override void HandleMouseOutPrepped(Transform target)
    {
        Cancel();
    }

    /// <summary>
    /// Returns the index of the first hit, other than the owner itself, whose Talkable reports that
    /// it is available to talk to this entity, or -1 if no hit qualifies.
    /// </summary>
    protected override int FindValidTargetReady(RaycastHit[] hits)
    {
        for (int i = 0; i < hits.Length; i++)
        {
            Transform transform = GetTransform(hits[i]);
            if (transform != m_Owner.transform)
            {
                Talkable component = transform.GetComponent<Talkable>();
                if (component != null && component.IsAvailableToTalk(m_AIEntity))
                {
                    return i;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Prepped targeting uses exactly the same rule as ready targeting.
    /// </summary>
    protected override int FindValidTargetPrepped(RaycastHit[] hits)
    {
        return FindValidTargetReady(hits);
    }

    public override void Cancel()
    {
        base.Cancel();
    }
}
public class AbilityThrowProjectile : Ability
{
    [Serializable]
    public new class AbilityData : Ability.AbilityData
    {
        public Transform m_ProjectileTemplate;

        public AbilityData()
        {
        }

        public AbilityData(int uid)
            : base(uid)
        {
        }

        public override Ability Create(UID owner)
        {
            return new AbilityThrowProjectile(this, owner);
        }
    }

    private Transform m_ProjectileTemplate;

    /// <summary>
    /// Registers the AOE attack capability on the owning entity as soon as the ability is built, so
    /// AI logic can query it.
    /// </summary>
    public AbilityThrowProjectile(Ability.AbilityData _data, UID _owner)
        : base(_data, _owner)
    {
        m_AIEntity.m_AIAbilities |= AIAbilities.AOEAttack;
        AbilityData abilityData = (AbilityData)_data;
        m_ProjectileTemplate = abilityData.m_ProjectileTemplate;
        m_MouseOutRevertsState = false;
        m_ProvidesAIAbility = AIAbilities.AOEAttack;
    }

    /// <summary>
    /// Range is how far the projectile can be thrown; radius is the explosion radius taken from the
    /// projectile template.
    /// </summary>
    public override void GetAOEData(out float range, out float radius)
    {
        range = m_Range;
        radius = GetTargetRange();
    }

    /// <summary>
    /// Requires the template to carry a Projectile component.
    /// </summary>
    public override float GetTargetRange()
    {
        return m_ProjectileTemplate.GetComponent<Projectile>().m_ExplosionRadius;
    }

    /// <summary>
    /// Schedules a squad-wide AOE_ATTACK event at a random delay between 30 and 90 (for example,
    /// Random.value 0.5 gives 60). The ability is then stepped with no target, followed by the
    /// given position.
    /// </summary>
    public override void AutoActivateAt(Vector3 _pos)
    {
        float num = 30f + UnityEngine.Random.value * 60f;
        SquadManager.Get().AddSquadEventFuture(m_Owner, (int)m_Owner.m_Group, SquadEvents.AOE_ATTACK, num);
        AdvanceAbility(null, false, false);
        AdvanceAbility(_pos, null, false, false);
    }

    /// <summary>
    /// Decides whether the AI throws now. Cooldown or low energy rule it out. So does a negative
    /// age for the group's AOE_ATTACK event, which AutoActivateAt can cause by scheduling one
    /// ahead.
    /// </summary>
    public override bool ShouldAIPerformAbility()
    {
        if (IsCoolingDown() || !HasEnoughEnergy(GetEnergyCost()))
        {
            return false;
        }
        float eventAge = SquadManager.Get().GetEventAge((int)m_Owner.m_Group, SquadEvents.AOE_ATTACK);
        if (eventAge < 0f)
        {
            LogDebug(" no grenade because age " + eventAge + " <0)");
            return false;
        }
        float eventAge2 = SquadManager.Get().GetEventAge((int)m_Owner.m_Group, SquadEvents.SHOT_ENEMY);
        // Chance grows with the sum of both event ages. For example, ages 5 and 3 give (5+3)*0.015
        // = 0.12, a 12% chance. Any sum above about 13.3 is capped at 20%.
        float num = (eventAge2 + eventAge) * 0.015f;
        if (num > 0.2f)
        {
            num = 0.2f;
        }
        float value = UnityEngine.Random.value;
        if (value > num)
        {
            LogDebug(" no grenade because rand < sinceShot " + eventAge2 + " + age " + eventAge + "... prob " + num);
            return false;
        }
        LogDebug(" Grenade because rand > sinceShot " + eventAge2 + " + age " + eventAge + "... prob " + num);
        return true;
    }

    /// <summary>
    /// Same rule as for suppression: damageable objects are tracked as transform targets, and
    /// anything else is used as a ground point.
    /// </summary>
    protected override void HandleMouseClickPrepped(RaycastHit hit, MouseButton mBtn, int clickCount)
    {
        Transform transform = GetTransform(hit);
        if ((bool)transform.GetComponent<Health>() && (bool)transform.GetComponent<DamageReciever>())
        {
            AdvanceAbility(transform, false, false);
        }
        else
        {
            AdvanceAbility(hit.point);
        }
    }

    /// <summary>
    /// Throws at the tracked transform when there is one, otherwise at the stored ground position.
    /// The owner's controllable flag is passed along to ThrowProjectile.
    /// </summary>
    protected override void ActivatingStart()
    {
        base.ActivatingStart();
        if (m_Target != null)
        {
            m_AIEntity.ThrowProjectile(m_Target, m_ProjectileTemplate, m_Range, this, m_Owner.m_IsControllable);
        }
        else
        {
            m_AIEntity.ThrowProjectile(m_TargetPos, m_ProjectileTemplate, m_Range, this, m_Owner.m_IsControllable);
        }
    }

    protected override int FindValidTargetPrepped(RaycastHit[] hits)
    {
        return 0;
    }

    protected override int FindValidTargetActive(RaycastHit[] hits)
    {
        return 0;
    }

    /// <summary>
    /// Knockback, stun or death cancels any throw in progress, and the message is then reported as
    /// handled whatever the base returned.
    /// </summary>
    public override bool HandleMessage(Message _msg)
    {
        bool result = base.HandleMessage(_msg);
        switch (_msg.m_Type)
        {
        case EventMessageType.KNOCKEDBACK:
        case EventMessageType.STUNNED:
        case EventMessageType.KILLED:
            Cancel();
            result = true;
            break;
        }
        return result;
    }
}
public class AbilityTriggerItem : Ability
{
	/// <summary>
	/// Items this ability can set off. Each item reports back through the explosion delegate it is
	/// given, so the ability can drop it from its list.
	/// </summary>
	public interface IAbilityTriggerItem
	{
		void TriggerItem();

		void AddExplosionDelegate(Explosive.ExplosionDelegate e);
	}

	[Serializable]
	public new class AbilityData : Ability.AbilityData
	{
		/// <summary>
		/// When true, each activation sets off only the oldest item; when false, one activation
		/// sets off every item.
		/// </summary>
		public bool m_TriggerOneAtATime = true;

		public AbilityData()
		{
		}

		public AbilityData(int uid)
			: base(uid)
		{
		}

		public override Ability Create(UID owner)
		{
			return new AbilityTriggerItem(this, owner);
		}
	}

	private bool m_TriggerOneAtATime = true;

	/// <summary>
	/// Items in the order they were added. The ability is only enabled while this list is
	/// non-empty.
	/// </summary>
	private List<IAbilityTriggerItem> m_Items = new List<IAbilityTriggerItem>();

	public AbilityTriggerItem(Ability.AbilityData _data, UID _owner)
		: base(_data, _owner)
	{
		AbilityData abilityData = (AbilityData)_data;
		m_TriggerOneAtATime = abilityData.m_TriggerOneAtATime;
	}

	/// <summary>
	/// Hooks Explosion so an item that goes off by any route removes itself. UpdateEnabled follows
	/// because the count changed.
	/// </summary>
	public void AddItem(IAbilityTriggerItem _item)
	{
		m_Items.Add(_item);
		_item.AddExplosionDelegate(Explosion);
		UpdateEnabled();
	}

	protected override void ActiveStart()
	{
		base.ActiveStart();
		if (m_TriggerOneAtATime)
		{
			TriggerAnItem();
		}
		else
		{
			// Terminates because TriggerAnItem removes one item on every pass while the list is
			// non-empty.
			while (m_Items.Count > 0)
			{
				TriggerAnItem();
			}
		}
		UpdateEnabled();
	}

	/// <summary>
	/// The item is removed before TriggerItem runs. If triggering makes it explode straight away
	/// and call Explosion, the list is already consistent.
	/// </summary>
	private void TriggerAnItem()
	{
		if (m_Items.Count > 0)
		{
			IAbilityTriggerItem abilityTriggerItem = m_Items[0];
			m_Items.RemoveAt(0);
			abilityTriggerItem.TriggerItem();
		}
	}

	/// <summary>
	/// Removes every occurrence of the item. The i-- keeps the scan from skipping the entry that
	/// shifts into the freed slot. For example, [A, A, B] minus A checks index 0 twice and ends as
	/// [B].
	/// </summary>
	public void Explosion(IAbilityTriggerItem _item)
	{
		for (int i = 0; i < m_Items.Count; i++)
		{
			if (m_Items[i] == _item)
			{
				m_Items.RemoveAt(i);
				i--;
			}
		}
		UpdateEnabled();
	}

	protected override bool GetDesiredEnabledValue()
	{
		return base.GetDesiredEnabledValue() && m_Items.Count > 0;
	}

	/// <summary>
	/// When no items remain, a localized line is appended explaining why the ability is
	/// unavailable.
	/// </summary>
	public override string GetToolTip()
	{
		string toolTip = base.GetToolTip();
		if (m_Items.Count <= 0)
		{
			toolTip = toolTip + "\n" + TextManager.GetLoc("TOOLTIP_TRIGGER_ITEM_HAS_NO_ITEMS", true, false);
		}
		return toolTip;
	}
}
public class AbilityUnHijack : Ability
{
    [Serializable]
    public new class AbilityData : Ability.AbilityData
    {
        public AbilityData()
        {
        }

        public AbilityData(int uid)
            : base(uid)
        {
        }

        public override Ability Create(UID owner)
        {
            return new AbilityUnHijack(this, owner);
        }

        /// <summary>
        /// The ability can only belong to an owner that is currently hijacked.
        /// </summary>
        public override bool IsValidOwner(UID owner)
        {
            return owner.m_IsHijacked;
        }
    }

    public AbilityUnHijack(AbilityData _data, UID _owner)
        : base(_data, _owner)
    {
    }

    protected override void ActiveStart()
    {
        base.ActiveStart();
        m_AIEntity.Unhijack();
    }
}
public class AbilityWeaponModification : Ability
{
    [Serializable]
    public new class AbilityData : Ability.AbilityData
    {
        /// <summary>
        /// When set, the weapon is given the temporary ammo in m_Ammo2 while the ability runs.
        /// </summary>
        public bool m_UseReplacementAmmo;

        public bool m_StopAfterShooting;

        /// <summary>
        /// A positive count makes the entity actually shoot at the target. A count of exactly 1
        /// also turns on the cover line-of-sight test in target validation.
        /// </summary>
        public int m_ShotCount;

        public WeaponAttachmentAmmo m_Ammo2 = new WeaponAttachmentAmmo();

        public AbilityData()
        {
        }

        public AbilityData(int uid)
            : base(uid)
        {
        }

        public override Ability Create(UID owner)
        {
            return new AbilityWeaponModification(this, owner);
        }
    }

    private Weapons m_Weapons;

    private Weapon m_Weapon;

    public bool m_UseReplacementAmmo;

    private WeaponAttachmentAmmo m_Ammo2;

    private int m_ShotCount;

    private bool m_StopAfterShooting;

    /// <summary>
    /// Guards the FiredWeapon callback so it is registered at most once. Start can run from both
    /// ActivatingStart and ActiveStart, and Stop only unregisters when this is set.
    /// </summary>
    private bool m_WaitingForWeaponFiredNotification;

    private bool m_TargetRequiresHealth = true;

    public AbilityWeaponModification(Ability.AbilityData _data, UID _owner)
        : base(_data, _owner)
    {
        m_Weapons = m_Owner.GetComponent<Weapons>();
        AbilityData abilityData = (AbilityData)_data;
        m_UseReplacementAmmo = abilityData.m_UseReplacementAmmo;
        m_Ammo2 = abilityData.m_Ammo2;
        m_ShotCount = abilityData.m_ShotCount;
        m_StopAfterShooting = abilityData.m_StopAfterShooting;
    }

    /// <summary>
    /// Range is copied from the equipped weapon before the base prepped logic runs, so targeting
    /// uses the weapon's reach.
    /// </summary>
    protected override void PreppedStart()
    {
        if (m_AIEntity.GetWeapon() != null)
        {
            m_Range = m_AIEntity.GetWeapon().Get_range();
        }
        base.PreppedStart();
    }

    protected override void ActivatingStart()
    {
        base.ActivatingStart();
        Start(m_Target);
    }

    /// <summary>
    /// With a wait-for-position or wait-for-target delay, reaching active only steps the ability on
    /// again with the stored target. Otherwise shooting starts here.
    /// </summary>
    protected override void ActiveStart()
    {
        base.ActiveStart();
        if (m_Delay == AbilityDelayType.waitForPosition || m_Delay == AbilityDelayType.waitForTarget)
        {
            Log("*** ActiveStart to finish weapon shot state " + m_State, 0);
            AdvanceAbility(m_TargetPos, m_Target, false, false);
        }
        else
        {
            Start(m_Target);
        }
    }

    /// <summary>
    /// Does nothing if no weapon is equipped. Each step is safe to repeat because the callback
    /// registration is guarded.
    /// </summary>
    private void Start(Transform target)
    {
        m_Weapon = m_Weapons.GetWeapon();
        if (m_Weapon != null)
        {
            if (m_ShotCount > 0)
            {
                m_AIEntity.ShootAtTransform(target, _preferCover: true);
            }
            m_Weapon.m_FireMagicPlaceboSuppressionBullets = true;
            if (m_UseReplacementAmmo)
            {
                m_Weapon.SetTempAmmo(m_Ammo2, 0);
            }
            if (!m_WaitingForWeaponFiredNotification)
            {
                m_WaitingForWeaponFiredNotification = true;
                m_AIEntity.RegisterEventCallback(AIEventNotification.FiredWeapon, ShootingFinishedDelegate);
            }
        }
    }

    /// <summary>
    /// Ignores notifications for other entities or event types and logs an error for them. A
    /// matching shot marks the ability as performed, and optionally stops the entity's current
    /// action.
    /// </summary>
    private void ShootingFinishedDelegate(AIEntity _peep, AIEventNotification _event)
    {
        Log("*** ShootingFinishedDelegate , state " + m_State, 0);
        if (_peep != m_AIEntity || _event != AIEventNotification.FiredWeapon)
        {
            Debug.LogError(m_AIEntity + " we arent interested in this event" + _peep + " event " + _event);
            return;
        }
        AbilityPerformed();
        if (m_StopAfterShooting)
        {
            m_AIEntity.StopAction(false);
        }
    }

    /// <summary>
    /// UpdateEnabled runs before the base cancel, and Stop runs after it to undo the weapon
    /// changes.
    /// </summary>
    public override void Cancel()
    {
        UpdateEnabled();
        Log("*** Cancel", 0);
        base.Cancel();
        Stop();
    }

    protected override void ActiveFinished(Transform _targetWas)
    {
        base.ActiveFinished(_targetWas);
        Stop();
    }

    /// <summary>
    /// Temporary ammo is cleared through the Weapons component, so this happens even when no single
    /// weapon was cached. The callback and bullet flag are only reset when Start found a weapon.
    /// </summary>
    private void Stop()
    {
        if (m_UseReplacementAmmo)
        {
            m_Weapons.ClearTempAmmo();
        }
        if (m_Weapon != null)
        {
            if (m_WaitingForWeaponFiredNotification)
            {
                m_WaitingForWeaponFiredNotification = false;
                m_AIEntity.UnRegisterEventCallback(AIEventNotification.FiredWeapon, ShootingFinishedDelegate);
            }
            m_Weapon.m_FireMagicPlaceboSuppressionBullets = false;
        }
        UIDirty = true;
    }

    /// <summary>
    /// Returns the index of the first hit that passes IsValidTarget, or -1 if none do.
    /// </summary>
    protected override int FindValidTargetReady(RaycastHit[] hits)
    {
        for (int i = 0; i < hits.Length; i++)
        {
            if (IsValidTargetReady(hits[i]))
            {
                return i;
            }
        }
        return -1;
    }

    private bool IsValidTargetReady(RaycastHit hit)
    {
        return IsValidTarget(hit);
    }

    protected override int FindValidTargetPrepped(RaycastHit[] hits)
    {
        for (int i = 0; i < hits.Length; i++)
        {
            if (IsValidTargetReady(hits[i]))
            {
                return i;
            }
        }
        return -1;
    }

    private bool TargetRequiresCoverHitTest => m_ShotCount == 1;

    /// <summary>
    /// A hit is rejected if it is the owner or has no Health. With a single-shot setup and
    /// m_AIEntity.IsInCover true for the target's position, it is also rejected in two cases: when
    /// the entity's own cover node is neither half-height, left nor right, or when both raycasts
    /// below are blocked.
    /// </summary>
    private bool IsValidTarget(RaycastHit hit)
    {
        bool flag = true;
        Transform transform = GetTransform(hit);
        if (m_Owner.transform == transform)
        {
            flag = false;
        }
        if (flag && m_TargetRequiresHealth && transform.GetComponent<Health>() == null)
        {
            flag = false;
        }
        if (flag && TargetRequiresCoverHitTest && m_AIEntity.IsInCover(transform.position))
        {
            if (!m_AIEntity.m_CoverNode.IsHalfHeight() && !m_AIEntity.m_CoverNode.IsLeftCover() && !m_AIEntity.m_CoverNode.IsRightCover())
            {
                flag = false;
            }
            else
            {
                AIEntity component = transform.GetComponent<AIEntity>();
                Vector3 position = transform.position;
                if (component != null && component.m_CoverNode != null)
                {
                    // A target sitting at a cover node is aimed at from its step-out position
                    // rather than its current one.
                    position = component.m_CoverNode.GetStepOutPos();
                }
                position += Vector3.up * 2f;
                RaycastHit hitInfo;
                Vector3 stepOutPos = m_AIEntity.m_CoverNode.GetStepOutPos();
                stepOutPos += Vector3.up * 2f;
                Vector3 vector = m_AIEntity.transform.position + Vector3.up * 2f;
                float maxDistance = (position - stepOutPos).magnitude;
                float maxDistance2 = (position - vector).magnitude;
                // The ray mask is built from four named layers. Only hits on these layers block
                // the shot.
                int mask = (1 << LayerMaskSafe.NameToLayer("DynamicObjects")) | (1 << LayerMaskSafe.NameToLayer("Default")) | (1 << LayerMaskSafe.NameToLayer("Scenery")) | (1 << LayerMaskSafe.NameToLayer("SceneryYawEnabled"));
                // Both rays start 2 units up: one from the entity's cover step-out point, one from
                // where it stands. The target is rejected only when both are blocked; a single
                // clear line keeps it valid.
                if (Physics.Raycast(stepOutPos, (position - stepOutPos).normalized, out hitInfo, maxDistance, mask) && Physics.Raycast(vector, (position - vector).normalized, out hitInfo, maxDistance2, mask))
                {
                    flag = false;
                }
            }
        }
        return flag;
    }

    protected override void SetEnabled(bool val)
    {
        base.SetEnabled(val);
    }
}
public class AbilityWorldScan : Ability
{
    [Serializable]
    public new class AbilityData : Ability.AbilityData
    {
        public Shader m_ReplacementShader;

        public FaceScan m_ScanImage;

        public AbilityData()
        {
        }

        public AbilityData(int uid)
            : base(uid)
        {
        }

        public override Ability Create(UID owner)
        {
            return new AbilityWorldScan(this, owner);
        }
    }

    public delegate void WorldScanOnDelegate(bool enabled);

    /// <summary>
    /// Public constant layer index exposed by the ability; nothing in this class reads it.
    /// </summary>
    public const int WorldScanLayer = 21;

    /// <summary>
    /// Static, so it is shared by every instance. Start invokes it with true and Stop invokes it
    /// with false.
    /// </summary>
    protected static Action<bool> m_OnWorldScan;

    /// <summary>
    /// Count of running scans across all instances. Start and Stop change it only behind the
    /// m_active guard, which keeps increments and decrements paired.
    /// </summary>
    protected static int m_WorldScanInProgress;

    private sCamera m_Camera;

    private Shader m_ReplacementShader;

    public FaceScan m_ScanImage;

    public static Action<bool> OnWorldScanEvent
    {
        get
        {
            return m_OnWorldScan;
        }
        set
        {
            m_OnWorldScan = value;
        }
    }

    private Fx_Ping fx_Ping;

    public static bool WorldScanInProgress => m_WorldScanInProgress > 0;

    public bool Active => m_active;

    /// <summary>
    /// Stores the square so OnAiEntityUpdate can compare against sqrMagnitude without taking a
    /// square root.
    /// </summary>
    public float Radius
    {
        set
        {
            m_RadiusSquared = value * value;
        }
    }

    private List<UID> potentialTargets;

    private bool m_active;

    private float m_RadiusSquared;

    private float m_StartTime;

    /// <summary>
    /// Overwritten by GetTimerAmount with the modified timer length; ActiveLogic reads it.
    /// </summary>
    private float m_ScanTime = 5000f;

    private float m_PulseExpandTime = 1.5f;

    private float m_ScanRange = 1f;

    /// <summary>
    /// Cached broadcaster IDs; -1 means the name has not been looked up yet.
    /// </summary>
    private int m_BroadcastIDFx_WorldScanOverideStage = -1;

    private int m_BroadcastIDFx_WorldScanOverideStart = -1;

    /// <summary>
    /// Resolves the camera and its Fx_Ping component once here. Start later enables the effect
    /// without checking it again.
    /// </summary>
    public AbilityWorldScan(Ability.AbilityData _data, UID _owner)
        : base(_data, _owner)
    {
        AbilityData abilityData = (AbilityData)_data;
        m_Camera = Manager.GetCamera();
        m_ScanImage = abilityData.m_ScanImage;
        if (!fx_Ping)
        {
            fx_Ping = m_Camera.GetComponent<Fx_Ping>();
        }
    }

    /// <summary>
    /// Scales the base timer by the WorldScanTime modifier (1 when there are no mods) and caches
    /// the result in m_ScanTime, which the pulse maths depends on.
    /// </summary>
    public override float GetTimerAmount()
    {
        float num = 1f;
        if (m_Mods != null)
        {
            num = m_Mods.GetModifier(ModifierType.WorldScanTime);
        }
        m_ScanTime = base.GetTimerAmount() * num;
        return m_ScanTime;
    }

    /// <summary>
    /// While still active, drives the ping effect from the time left. When m_ActiveTime equals
    /// m_ScanTime = 10 and 0.75 has elapsed, remaining is 9.25. The radius is then 0.75 / 1.5 * 120
    /// = 60, capped by the scan range. Fade is 9.25 / 10 = 0.925. The stage is CalcStage(0.75, 0.5,
    /// 9), which is 2.
    /// </summary>
    protected override bool ActiveLogic()
    {
        bool result = base.ActiveLogic();
        if (!result)
        {
            float num = Time.unscaledTime - m_StartTime;
            num = Mathf.Clamp(m_ActiveTime - num, 0f, m_ActiveTime);
            float num2 = (m_ScanTime - num) / m_PulseExpandTime * 120f;
            float num3 = m_ScanRange;
            if (m_Mods != null)
            {
                num3 *= m_Mods.GetModifier(ModifierType.WorldScanRadiusMultiplier);
            }
            // The pulse grows at 80 per second of elapsed time but never exceeds the
            // modifier-scaled scan range.
            num2 = Mathf.Min(num2, num3);
            float num4 = 1f - (m_ScanTime - num) / m_ScanTime;
            Vector4 vector = m_Owner.transform.position;
            vector.w = num2;
            if (!fx_Ping)
            {
                fx_Ping = m_Camera.GetComponent<Fx_Ping>();
            }
            fx_Ping.MaxRadius = num3;
            fx_Ping.Radius = num2;
            fx_Ping.TargetPosition = new Vector3(vector.x, vector.y, vector.z);
            fx_Ping._Fade = num4;
            if (m_BroadcastIDFx_WorldScanOverideStage == -1)
            {
                m_BroadcastIDFx_WorldScanOverideStage = ValueBroadcaster.GetIDIndex("_Fx_WorldScanOverideStage");
            }
            int value = CalcStage((1f - num4) * m_ScanTime, 0.5f, m_ScanTime - 1f);
            ValueBroadcaster._Broadcast(m_BroadcastIDFx_WorldScanOverideStage, value);
            // Updates the squared radius that OnAiEntityUpdate uses, so detection follows the
            // visible pulse.
            Radius = num2;
        }
        return result;
    }

    /// <summary>
    /// Called by AIWorld for each entity update while Start's subscription is live. A valid entity
    /// inside the current pulse radius gets a face scan.
    /// </summary>
    public void OnAiEntityUpdate(AIEntity aiEntityUpdate)
    {
        if (ValidScanTarget(aiEntityUpdate) && (m_RadiusSquared > (aiEntityUpdate.transform.position - m_Owner.transform.position).sqrMagnitude))
        {
            PerformFacialRecongition(aiEntityUpdate.m_UID);
        }
    }

    public override float GetCooldownMultiplier()
    {
        float num = base.GetCooldownMultiplier();
        if (m_Mods != null)
        {
            num *= m_Mods.GetModifier(ModifierType.WorldScanCooldownMultiplier);
        }
        return num;
    }

    /// <summary>
    /// The m_active guard makes repeated starts harmless. The AIWorld subscription made last here
    /// is what lets scanning reach entities.
    /// </summary>
    private void Start()
    {
        if (!m_active)
        {
            m_active = true;
            m_WorldScanInProgress++;
            m_StartTime = Time.unscaledTime;
            if (NetworkedNode.ms_AllNodes != null)
            {
                NetworkedNode.ms_AllNodes.SetActive(value: true);
            }
            if (OnWorldScanEvent != null)
            {
                OnWorldScanEvent(obj: true);
            }
            fx_Ping.enabled = true;
            if (m_BroadcastIDFx_WorldScanOverideStart == -1)
            {
                m_BroadcastIDFx_WorldScanOverideStart = ValueBroadcaster.GetIDIndex("_Fx_WorldScanOverideStart");
            }
            ValueBroadcaster._Broadcast(m_BroadcastIDFx_WorldScanOverideStart, true);
            AIWorld aIWorld = Manager.GetAIWorld();
            aIWorld.AiEntityUpdate = (Action<AIEntity>)Delegate.Combine(aIWorld.AiEntityUpdate, new Action<AIEntity>(OnAiEntityUpdate));
        }
    }

    /// <summary>
    /// An entity is rejected if it is dead, is the owner, has already been scanned, or is being
    /// scanned. Otherwise it needs a Wardrobe with a head bone for the scan overlay to follow.
    /// </summary>
    public bool ValidScanTarget(AIEntity aiEntity)
    {
        if (aiEntity.m_Dead)
        {
            return false;
        }
        if (aiEntity.m_UID == m_Owner)
        {
            return false;
        }
        if (aiEntity.HasBeenScanned || aiEntity.ScanInProgress)
        {
            return false;
        }
        Wardrobe component = aiEntity.GetComponent<Wardrobe>();
        return component != null && (bool)component.GetBodySlotBone(WardrobeManager.BodySlot.Head);
    }

    /// <summary>
    /// Spawns the scan overlay on the UI canvas, attaches it to the entity's head bone, and links
    /// it to the entity's AIEntity.
    /// </summary>
    private void PerformFacialRecongition(UID uid)
    {
        FaceScan faceScan = Manager.GetUIManager().InstantiateOnCanvas<FaceScan>(m_ScanImage, true);
        UIFollower component = faceScan.GetComponent<UIFollower>();
        Transform bodySlotBone = uid.GetComponent<Wardrobe>().GetBodySlotBone(WardrobeManager.BodySlot.Head);
        component.FollowObject(bodySlotBone);
        FaceScan component2 = faceScan.GetComponent<FaceScan>();
        component2.m_AIEntity = uid.GetComponent<AIEntity>();
    }

    /// <summary>
    /// Returns stage 1 before s2, stage 3 from s3 on, and stage 2 in between. For example, with a
    /// scan time of 10, the boundaries are at 0.5 and 9.
    /// </summary>
    private int CalcStage(float timer, float s2, float s3)
    {
        if (timer < s2)
        {
            return 1;
        }
        if (timer >= s3)
        {
            return 3;
        }
        return 2;
    }

    /// <summary>
    /// Guarded by m_active so effects are undone and the counter is decremented only once. Stage 3
    /// is broadcast so listeners finish their effect.
    /// </summary>
    private void Stop()
    {
        if (m_active)
        {
            if (NetworkedNode.ms_AllNodes != null)
            {
                NetworkedNode.ms_AllNodes.SetActive(value: false);
            }
            ValueBroadcaster._Broadcast(m_BroadcastIDFx_WorldScanOverideStage, 3);
            if (OnWorldScanEvent != null)
            {
                OnWorldScanEvent(obj: false);
            }
            m_active = false;
            m_WorldScanInProgress--;
            fx_Ping.enabled = false;
            AIWorld aIWorld = Manager.GetAIWorld();
            // Removing with a fresh delegate works because delegates compare equal by target and
            // method.
            aIWorld.AiEntityUpdate = (Action<AIEntity>)Delegate.Remove(aIWorld.AiEntityUpdate, new Action<AIEntity>(OnAiEntityUpdate));
        }
    }

    protected override void ActiveStart()
    {
        base.ActiveStart();
        Start();
    }

    protected override void ActiveFinished(Transform _targetWas)
    {
        base.ActiveFinished(_targetWas);
        Stop();
    }

    protected override void ActiveCanceled()
    {
        base.ActiveCanceled();
        Stop();
    }

    public override void Cancel()
    {
        base.Cancel();
        Stop();
    }

    /// <summary>
    /// Pressing the button while active ends the scan early, notifying the network before finishing
    /// locally.
    /// </summary>
    protected override void HandleButtonPressSuccessActive()
    {
        ActiveFinishedSendNet(m_Target);
        ActiveFinished(m_Target);
    }

    /// <summary>
    /// Stays enabled while active, even when the base would disable it, so the button can still end
    /// the scan.
    /// </summary>
    protected override bool GetDesiredEnabledValue()
    {
        return base.GetDesiredEnabledValue() || m_State == AbilityState.active;
    }

    protected override float GetEnergyCost()
    {
        float num = base.GetEnergyCost();
        if (m_Mods != null)
        {
            num *= m_Mods.GetModifier(ModifierType.WorldScanEnergyCostMultiplier);
        }
        return num;
    }

    /// <summary>
    /// On clients the active state is set directly rather than stepped through the usual sequence.
    /// </summary>
    public override void OnStartClientActive()
    {
        SetState(AbilityState.active);
    }
}
/// <summary>
/// Empty marker. As a PropertyAttribute it is placed on serialized fields, where its only meaning
/// is its type.
/// </summary>
public class AgentMaskAttribute : PropertyAttribute
{
}
