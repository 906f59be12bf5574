/*
 * Sends an AI entity after one target until it has fired at it. The constructor spawns a headshot
 * marker on the target, parents it there and adds the entity to Battles. Update checks the
 * target's state; within 20 units it pushes a Shoot child when there is line of sight, or a
 * GoToTransform chase otherwise. When Shoot ends, the state reloads if the shot requested it and
 * stops otherwise. DoPop plays the marker's exit animation, despawns it after two seconds and
 * restores the cover and in-combat animation values. Being shot, ACTION_STOP,
 * ACTION_SHOOT_AT_TRANSFORM, and the target being killed or going stealthy all end the state.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public class StateValrafenGotoAndKill : State
{
	public StateValrafenGotoAndKill(Transform _owner, UID _target) : base(_owner, false, 0f)
	{
		if (NetworkServer.active)
		{
			this.m_AIEntity.CallRpcIDStateValrafenGotoAndKill(this.m_NID, (!(_target == null)) ? _target.GetNID() : 0U);
            this.m_Networked = true;
		}
		Transform template = Manager.GetEffectManager().GetTemplate(EffectManager.EffectID.HeadShotTarget);
        // The marker is spawned at the target's position and rotation. It is animated and parented
        // only if the spawn returns it.
        this.m_TargetUI = TrashMan.spawn(template, _target.transform.position, _target.transform.rotation);
        this.m_TargetAIE = _target.GetComponent<AIEntity>();
        if (this.m_TargetUI != null)
		{
			this.m_TargetUI.SetParent(_target.transform);
            this.m_TargetUI.GetComponent<Animation>().Play("Enter");
            this.m_TargetUI.GetComponent<Animation>().PlayQueued("Loop");
        }
		Battles.Get().Add(this.m_AIEntity);
		this.m_Target = _target;
		// Targeting its own owner is logged, but construction carries on.
		if (this.m_Target.transform == this.m_Owner)
		{
			Debug.LogError("trying to shoot self");
		}
		this.SetTaskImportance(1f);
		if (this.m_AIEntity.GetBestWeapon() == null)
		{
			Debug.LogError(this.m_Owner.name + " has no Weapon but is in goto and kill state");
		}
	}

	public override bool HandleMessage(Message _msg)
	{
		EventMessageType type = _msg.m_Type;
		switch (type)
		{
		// Being shot ends the state and returns false.
		case EventMessageType.BEEN_SHOT:
			this.ForceStop(false);
			return false;
		case EventMessageType.SHOT_FIRED:
			break;
		case EventMessageType.PERSON_SHOT:
			break;
		case EventMessageType.PERSON_KILLED:
			// Only the death of the current target ends the state. The target is then cleared, so
			// Update sees it as null.
			if (this.m_Target != null && _msg.m_Source == this.m_Target.transform)
			{
				this.ForceStop(false);
				this.m_Target = null;
			}
			return true;
		default:
			// Types missing from both switches return false, as does STEALTH_ON from any source
			// other than the target.
			switch (type)
			{
			case EventMessageType.ACTION_STOP:
				this.ForceStop(false);
				return false;
			case EventMessageType.SQUAD_MEMBER_ENTERS_COMBAT:
				return true;
			case EventMessageType.ACTION_SHOOT_AT_TRANSFORM:
				this.ForceStop(false);
				return true;
			case EventMessageType.ACTION_MECH_STOP_AND_SHOOT:
				return true;
			case EventMessageType.STEALTH_ON:
				// A target that turns on stealth ends the chase.
				if (_msg.m_Source == this.m_Target.transform)
				{
					this.ForceStop(false);
					return false;
				}
				break;
			}
			return false;
		}
		return true;
	}

	public override string ExtraDebugInfo()
	{
		Weapon weapon = this.m_AIEntity.GetWeapon();
		if (weapon != null)
		{
			return string.Concat(new object[]
			{
				"m_BulletsMissed ",
				weapon.BulletsMissed,
				" m_BulletsHit ",
				weapon.BulletsHit,
				" health perc: ",
				this.m_Owner.GetComponent<Health>().GetHealthPercentage(true),
				" < ? ",
				1f - this.m_AIEntity.m_Stats.m_Bravery,
				" extra debug  target ",
				this.m_Target
			});
		}
		return string.Empty;
	}

    public override void OnReplaced(State _state)
    {
        
    }

	public override void OnPush()
	{
		this.m_AIEntity.SetAnimValueInt(AIEntity.m_APcoverState, 5, false);
		this.m_AIEntity.m_Locomotion.Stop(true, null, false);
		// The earlier in-combat blend value is saved so DoPop can blend back to it.
		this.m_InCombatWas = this.m_AIEntity.AddAnimBlend(AIEntity.m_APInCombat, 1f, 0.25f, 0f);
		if (DebugOptions.ms_DebugEnabled)
		{
			this.Log(" InCombat was " + this.m_InCombatWas);
		}
		// Non-civilian squad members tell their squad, with the target as subject, that they are
		// entering combat.
		if (!(this.m_AIEntity is CivilianAI) && this.m_AIEntity.m_SquadID != 0)
		{
			AIWorld.Get().AddMessage(Message.CreateMessageToSquad(EventMessageType.SQUAD_MEMBER_ENTERS_COMBAT, this.m_Owner, this.m_Target.transform, this.m_AIEntity.m_SquadID, 80f, 0.9f, false));
		}
	}

    protected override void DoPop()
    {
        this.m_TargetUI.GetComponent<Animation>().Play("Exit");
        TrashMan.despawnAfterDelay(this.m_TargetUI.gameObject, 2f);
        if (this.m_AIEntity.GetWeapon() != null)
        {
            this.m_AIEntity.GetWeapon().m_NextBulletHits = false;
        }
        this.m_AIEntity.SetAnimValueInt(AIEntity.m_APcoverState, 0, false);
        // Aim is cleared here if the entity was not in combat before the state was pushed.
        if (this.m_InCombatWas == 0f)
        {
            this.m_AIEntity.ClearAim();
        }
        this.m_AIEntity.AddAnimBlend(AIEntity.m_APInCombat, this.m_InCombatWas, 0.25f, 0f);
        if (this.m_AIEntity == null)
        {
            Debug.LogError(" m_AIEntity=null");
        }
        this.m_Target = null;
        this.m_AIEntity.ClearAim();
        this.m_GotoPoint = null;
        this.m_Shoot = null;
        this.m_Reload = null;
        // The owner is cleared last, so nothing that runs after DoPop can reach it through this
        // state.
        this.m_Owner = null;
    }

	private void Reload()
	{
		// Giant mechs reload in place. Other entities push a StateReload child, and Update waits
		// on it until OnChildComplete clears m_Reload.
		if (this.m_AIEntity is GiantMechAI)
		{
			this.m_AIEntity.Reload();
		}
		else
		{
			this.AddChild(this.m_Reload = new StateReload(this.m_Owner, null), true);
		}
	}

	public override void OnChildComplete(State _state)
	{
		if (_state == this.m_GotoPoint)
		{
			Vector3 targetOffset = Vector3.back * 3f;
            // A chase that ends before any shot starts again, so the entity keeps following a
            // moving target. Once a shot has been pushed, no new chase begins.
            if (!this.m_DidShoot)
            {
                this.AddChild(this.m_GotoPoint = new GoToTransform(this.m_Owner, this.m_AIEntity.m_Locomotion, this.m_Target.transform, 0.5f, 3f, targetOffset, MoveType.RUN, true, true, 0f), true);
            }
		}
		else if (_state == this.m_Reload)
		{
			this.m_Reload = null;
		}
		else if (_state == this.m_Shoot)
		{
			// After a Shoot child, the state either reloads or ends. m_Shoot is cleared so Update
			// can push a new Shoot after the reload.
			if (this.m_Shoot.m_Reload)
			{
				this.Reload();
			}
			else
			{
				this.ForceStop(false);
			}
			this.m_Shoot = null;
		}
	}

	public override bool Update()
	{
		// A target without an AIEntity makes Update return false at once.
		if (this.m_TargetAIE == null)
		{
			return false;
		}
        // m_TimeOutIn at 0 means no timeout is armed. Once armed, it counts down and Update
        // returns false when it drops below 0.
        if (this.m_TimeOutIn > 0f)
        {
            this.m_TimeOutIn -= Time.deltaTime;
            if (this.m_TimeOutIn < 0f)
            {
                return false;
            }
        }
        if (this.m_Target == null || this.m_Target.m_Dead || !this.m_Target.m_Concious || this.m_Target.m_IgnoreMe)
        {
            this.m_AIEntity.m_Locomotion.Stop(true, null, false);
            if (DebugOptions.ms_DebugEnabled)
            {
                this.Log(" end GotoAndKill target dead");
            }
            // This branch covers a null target, or a dead or unconscious target when the owner is
            // not controllable. It arms the timeout once, and a null target keeps returning true
            // until that time runs out. An ignored target, or a dead one when the owner is
            // controllable, returns false at once.
            if (this.m_Target == null || ((this.m_Target.m_Dead || !this.m_Target.m_Concious) && !this.m_AIEntity.m_IsControllable))
            {
                if (this.m_TimeOutIn <= 0f)
                {
                    // The timeout lasts 5 to 10 seconds; for example, a random value of 0.4 gives
                    // 5 + 2 = 7 seconds.
                    this.m_TimeOutIn = 5f + UnityEngine.Random.value * 5f;
                    if (DebugOptions.ms_DebugEnabled)
                    {
                        this.Log(" end GotoAndKill target dead set timeout " + this.m_TimeOutIn);
                    }
                }
                if (this.m_Target == null)
                {
                    return true;
                }
            }
            else
            {
                if (DebugOptions.ms_DebugEnabled)
                {
                    this.Log(" end GotoAndKill target dead");
                }
                return false;
            }
        }
        // Nothing else happens while a reload child runs.
        if (this.m_Reload != null)
        {
            return true;
        }
        float num2 = 4f;
        if (this.m_Shoot == null)
        {
            bool mainTorso = true;
            float magnitude = (this.m_Target.transform.position - this.m_Owner.position).magnitude;
            // At 20 units or more nothing new is pushed: a running chase continues, but no shot or
            // chase starts.
            if (magnitude < 20f)
            {
                if (this.m_AIEntity.HasLOS(this.m_Target.transform, num2, 314.94467f, false, mainTorso, true, false))
                {
                    if (DebugOptions.ms_DebugEnabled)
                    {
                        this.Log("StateGotoAndKill Push Shoot and stop goto ?" + this.m_GotoPoint);
                    }
                    this.m_AIEntity.GetWeaponOut(true);
                    this.m_Shoot = new Shoot(this.m_AIEntity.transform, this.m_Target.transform, this.m_AIEntity.GetWeapon(), false, 0f, 0f, 1, true, -1f);
                    this.m_DidShoot = true;
                    this.AddChild(this.m_Shoot, true);
                    this.m_AIEntity.AddAnimBlend(AIEntity.m_APInCombat, 1f, 0.1f, 0f);
                    this.m_AIEntity.SetAnimValueInt(AIEntity.m_APcoverState, 0, false);
                    // The chase is stopped as soon as shooting starts.
                    if (this.m_GotoPoint != null)
                    {
                        this.m_GotoPoint.ForceStop(false);
                        this.m_AIEntity.m_Locomotion.Stop(true, null, false);
                    }
                }
                else if (this.m_GotoPoint == null)
                {
                    Vector3 targetOffset = Vector3.back * 3f;
                    this.AddChild(this.m_GotoPoint = new GoToTransform(this.m_Owner, this.m_AIEntity.m_Locomotion, this.m_Target.transform, 0.5f, 3f, targetOffset, MoveType.RUN, true, true, 0f), true);
                }
            }
        }
        else
        {
            // While Shoot runs, the in-combat blend is driven toward 1 on every update.
            this.m_AIEntity.AddAnimBlend(AIEntity.m_APInCombat, 1f, 0.1f, 0f);
        }
        return true;
    }

	public UID m_Target;

	private AIEntity m_TargetAIE;

	private State m_GotoPoint;

	private Shoot m_Shoot;

	private StateReload m_Reload;

	private float m_InCombatWas;

	private float m_TimeOutIn;

    /// <summary>
    /// This flag is set when the first Shoot is pushed; after that, OnChildComplete no longer
    /// restarts the chase.
    /// </summary>
    public bool m_DidShoot;

    private Transform m_TargetUI;
}
