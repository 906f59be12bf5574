/*
 * Runs a sniper setup stance. On activation the entity is locked in place, draws a weapon if it
 * has none, blends into a combat pose and spawns a sniper effect that follows it. After a short
 * delay, ActiveLogic applies the stance animation flag, the setup speed and the modifiers. Leaving
 * the stance is split in two. Stop undoes the flags, but if the setup animation already began,
 * movement stays locked until PackupAnimComplete runs, with a backup animation event as a
 * fallback. While active it also reports which abilities may still be used alongside it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AbilitySniperSetup : Ability, Abilities.IAbilitiesToAllowQuery
{
	[Serializable]
	public class AbilityData : Ability.AbilityData
	{
		public string m_AnimBoolName = "Crouch";

		public int[] m_AbilitiesToAllow = new int[0];

		public AbilityData()
		{
		}

		public AbilityData(int uid)
			: base(uid)
		{
		}

		public override Ability Create(UID owner)
		{
			return new AbilitySniperSetup(this, owner);
		}
	}

	private float m_DelayStart;

	private HashString m_AnimBoolName;

	/// <summary>
	/// Set by SetupAnimStarted and cleared by PackupAnimComplete; decides whether Stop can unlock
	/// movement at once.
	/// </summary>
	private bool m_IsSetup;

	/// <summary>
	/// Guards Start and Stop so each does its work only once per activation.
	/// </summary>
	private bool m_SuccessfullyStarted;

	private Transform m_SniperEffect;

	private Animation m_SniperEffectAnim;

	private int[] m_AbilitiesToAllow = new int[0];

	public AbilitySniperSetup(AbilityData _data, UID _owner)
		: base(_data, _owner)
	{
		m_AnimBoolName = new HashString(_data.m_AnimBoolName);
		m_AbilitiesToAllow = _data.m_AbilitiesToAllow;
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

	public override void Cancel()
	{
		base.Cancel();
		Stop();
	}

	private void Start()
	{
		if (!m_SuccessfullyStarted)
		{
			// Refreshes the allowed-ability set at the start; Stop and the end paths refresh it
			// again once the state changes.
			m_AIEntity.m_Abilities.UpdateAbilitiesToAllow();
			m_AIEntity.m_AIAbilities |= AIAbilities.CantMove;
			m_SuccessfullyStarted = true;
			m_AIEntity.RegisterEventCallback(AIEventNotification.KnockedBack, AIEntityEventCallbackDelegate);
			m_AIEntity.RegisterEventCallback(AIEventNotification.PutWeaponAway, AIEntityEventCallbackDelegate);
			m_AIEntity.StopAction(false);
			// If a weapon must be drawn first, the pose flags wait 1 second; otherwise they wait
			// only 0.01 seconds.
			if (m_AIEntity.GetWeapon() == null)
			{
				m_AIEntity.GetWeaponOut();
				m_DelayStart = 1f;
			}
			else
			{
				m_DelayStart = 0.01f;
			}
			m_AIEntity.AddAnimBlend(AIEntity.m_APInCombat, 1f, 0.5f);
			Transform template = Manager.GetEffectManager().GetTemplate(EffectManager.EffectID.SniperSetup);
			m_SniperEffect = UnityEngine.Object.Instantiate(template, m_AIEntity.transform.position, Quaternion.identity) as Transform;
			m_SniperEffectAnim = m_SniperEffect.GetComponent<Animation>();
		}
	}

	protected override bool ActiveLogic()
	{
		bool result = base.ActiveLogic();
		if (m_SniperEffectAnim != null && !m_SniperEffectAnim.IsPlaying("Setup") && !m_SniperEffectAnim.IsPlaying("Idle"))
		{
			m_SniperEffectAnim.Play("Idle");
		}
		if (m_SniperEffect != null)
		{
			m_SniperEffect.transform.position = m_AIEntity.transform.position;
		}
		if (m_DelayStart > 0f)
		{
			m_DelayStart -= Time.deltaTime;
			// Runs once, on the frame the countdown drops below zero.
			if (m_DelayStart < 0f)
			{
				m_AIEntity.SetAnimValue(AIEntity.m_APInCombat, true);
				m_AIEntity.SetAnimValue(m_AnimBoolName, true);
				// The animation speed is the inverse of the setup time multiplier; e.g. a
				// multiplier of 2 gives 0.5.
				float num = 1f / m_Mods.GetModifier(ModifierType.SniperSetupTimeMultiplier);
				m_AIEntity.SetAnimValueFloat(AIEntity.m_APSniperSetupCoolDownModifier, num);
				AddModifiers(null);
			}
		}
		return result;
	}

	public override bool OnWeaponChange()
	{
		// Remote clients defer to the base behaviour.
		if (SrNetworkManager.RemoteClient)
		{
			return base.OnWeaponChange();
		}
		// In any non-zero state, a weapon change cancels the stance, blends out the combat pose,
		// requests weapons away and refuses the change; otherwise it is allowed unless cooling
		// down.
		if (State != 0)
		{
			Cancel();
			m_AIEntity.AddAnimBlend(AIEntity.m_APInCombat, 0f, 0.1f);
			m_AIEntity.m_Flags |= EntityFlags.RequestWeaponsAway;
			StartPackupCompleteAnimEventBackup();
			return false;
		}
		return !IsCoolingDown();
	}

	public override void OnStartClientActive()
	{
		SetState(AbilityState.active);
	}

	public List<int> GetAbilitiesToAllow()
	{
		// Returns this ability's own ID plus the configured list while active, and null otherwise.
		if (m_State == AbilityState.active)
		{
			List<int> list = new List<int>();
			list.Add(GetID());
			list.AddRange(m_AbilitiesToAllow);
			return list;
		}
		return null;
	}

	public void StatePopped(State _state)
	{
		ActiveFinished(m_Target);
		m_AIEntity.m_Abilities.UpdateAbilitiesToAllow();
	}

	private void StartPackupCompleteAnimEventBackup()
	{
		if (m_AIEntity.gameObject.activeInHierarchy)
		{
			m_AIEntity.BackupAnimEventIn(5f, "sniperPackupEnd");
		}
	}

	private void Stop()
	{
		if (m_SuccessfullyStarted)
		{
			m_SuccessfullyStarted = false;
			if (m_IsSetup)
			{
				// Movement stays locked here; PackupAnimComplete clears it, with a backup event
				// scheduled 5 seconds out if the entity is active in the hierarchy.
				StartPackupCompleteAnimEventBackup();
			}
			else
			{
				m_AIEntity.m_AIAbilities &= ~AIAbilities.CantMove;
			}
			m_AIEntity.UnRegisterEventCallback(AIEventNotification.KnockedBack, AIEntityEventCallbackDelegate);
			m_AIEntity.UnRegisterEventCallback(AIEventNotification.PutWeaponAway, AIEntityEventCallbackDelegate);
			m_AIEntity.AddAnimBlend(AIEntity.m_APInCombat, 0f, 0.5f);
			RemoveModifiers(null);
			m_AIEntity.SetAnimValue(m_AnimBoolName, false);
			if (m_SniperEffectAnim != null)
			{
				m_SniperEffectAnim.Play("Packup");
			}
			// If the effect has a DelayedDestroySimple component, enabling it hands destruction to
			// that component; otherwise the effect is destroyed at once.
			DelayedDestroySimple component = m_SniperEffect.GetComponent<DelayedDestroySimple>();
			if (component != null)
			{
				component.enabled = true;
			}
			else
			{
				Manager.Destroy(m_SniperEffect.gameObject);
			}
			m_AIEntity.m_Abilities.UpdateAbilitiesToAllow();
		}
	}

	public void SetupAnimStarted()
	{
		if (m_SuccessfullyStarted)
		{
			m_IsSetup = true;
		}
	}

	public void PackupAnimComplete()
	{
		m_AIEntity.m_AIAbilities &= ~AIAbilities.CantMove;
		m_IsSetup = false;
	}

	private void AIEntityEventCallbackDelegate(AIEntity _target, AIEventNotification _event)
	{
		// Stunned advances the ability and KnockedBack ends it; PutWeaponAway, which Start also
		// registers, matches neither branch.
		if (_event == AIEventNotification.Stunned)
		{
			AdvanceAbility(null, false);
		}
		else if (_event == AIEventNotification.KnockedBack)
		{
			ActiveFinished(m_Target);
			m_AIEntity.m_Abilities.UpdateAbilitiesToAllow();
		}
	}
}
