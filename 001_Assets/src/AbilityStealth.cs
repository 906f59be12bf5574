/*
 * Runs a cloaking ability with three states: idle, trying to stealth and stealthed. Activation
 * requests the trying state. ActiveLogic then flickers the stealth material and, once the entity
 * has gone unseen for 3.75 seconds, requests the stealthed state. Requests go through the input
 * client's UpdateCloakState, while DoSetStealthState applies a state locally. Applying a state
 * swaps audio loops, marks the owner's UID as ignored and cloaked, stops energy regen, and sends
 * STEALTH_ON or STEALTH_OFF messages to nearby AI. Energy drains only while stealthed, and firing
 * or melee while active ends the ability after half a second.
 */
using System;
using System.Collections;
using UnityEngine;

public class AbilityStealth : Ability
{
	[Serializable]
	public class AbilityData : Ability.AbilityData
	{
		public Material m_StealthMaterial;

		public Material m_StealthAttemptMaterial;

		public SECTR_AudioCue m_StealthTryingToStartLoop;

		public SECTR_AudioCue m_StealthLoop;

		public SECTR_AudioCue m_StealthActivate;

		public AbilityData()
		{
		}

		public AbilityData(int uid)
			: base(uid)
		{
		}

		public override Ability Create(UID owner)
		{
			return new AbilityStealth(this, owner);
		}
	}

	public enum StealthState
	{
		idle = 0,
		tryingToStealth = 1,
		stealthed = 2
	}

	private StealthState m_StealthState;

	private Material m_StealthMaterial;

	private Material m_StealthAttemptMaterial;

	public SECTR_AudioCue m_StealthTryingToStartLoop;

	public SECTR_AudioCue m_StealthLoop;

	public SECTR_AudioCue m_StealthActivate;

	private SECTR_AudioCueInstance m_SFX;

	private Coroutine m_CancelCoroutine;

	/// <summary>
	/// Which material the owner currently shows, tracked apart from m_StealthState so the flicker
	/// can toggle it.
	/// </summary>
	private StealthState m_StealthFXState;

	/// <summary>
	/// Seconds unseen before cloaking; e.g. last seen at 10.0 means cloaking once Time.time passes
	/// 13.75.
	/// </summary>
	private float m_TimeToBeHiddenBeforeCloaking = 3.75f;

	public AbilityStealth(Ability.AbilityData _data, UID _owner)
		: base(_data, _owner)
	{
		AbilityData abilityData = (AbilityData)_data;
		m_StealthMaterial = abilityData.m_StealthMaterial;
		m_StealthAttemptMaterial = abilityData.m_StealthAttemptMaterial;
		m_StealthTryingToStartLoop = abilityData.m_StealthTryingToStartLoop;
		m_StealthLoop = abilityData.m_StealthLoop;
		m_StealthActivate = abilityData.m_StealthActivate;
	}

	protected override bool DoEnergyDrainPerSec()
	{
		float num = 1f;
		if (m_Mods != null)
		{
			num = m_Mods.GetModifier(ModifierType.StealthEnergyDrainPercent);
		}
		// Drain triples while jammed; e.g. a cost of 10 per second with a modifier of 1 gives 30.
		if (m_AIEntity.IsJammed)
		{
			num *= 3f;
		}
		// Nothing drains while idle or still trying to stealth.
		if (m_StealthState != StealthState.stealthed)
		{
			num = 0f;
		}
		DEBUG_text.SetText(m_Owner.transform, "Stelth energy drain: " + (m_EnergyCostPerSecond * num));
		bool result = m_Energy.DrainEnergy(m_EnergyCostPerSecond * num);
		// Remote clients always report success, regardless of the drain result.
		if (SrNetworkManager.RemoteClient)
		{
			return true;
		}
		return result;
	}

	protected override void ActiveStart()
	{
		base.ActiveStart();
		StartStealth();
	}

	protected override void ActiveFinished(Transform _targetWas)
	{
		base.ActiveFinished(_targetWas);
		StopStealth();
	}

	protected override void ActiveCanceled()
	{
		base.ActiveCanceled();
		StopStealth();
	}

	private float GetLastSeenTime()
	{
		if (m_AIEntity.IsBeingArrested())
		{
			// Being arrested counts as being seen now, so cloaking can't complete during an
			// arrest.
			return Time.time;
		}
		float lastSeenTimeFromWanted = FactionManager.Get().GetLastSeenTimeFromWanted(m_AIEntity.m_UID.GetID());
		return lastSeenTimeFromWanted;
	}

	protected override bool ActiveLogic()
	{
		bool result = base.ActiveLogic();
		if (m_StealthState == StealthState.tryingToStealth)
		{
			float lastSeenTime = GetLastSeenTime();
			FlickerStealthFXLogic();
			if (lastSeenTime < Time.time - m_TimeToBeHiddenBeforeCloaking)
			{
				SetStealthState(StealthState.stealthed);
			}
		}
		return result;
	}

	private void FlickerStealthFXLogic()
	{
		// True for the second half of each 0.3 second period, e.g. at 0.2 seconds. The FX switches
		// only when it disagrees with this, so the material changes twice per period.
		bool flag = Time.time % 0.3f > 0.15f;
		if (m_StealthFXState == StealthState.idle && flag)
		{
			SetStealthFX(StealthState.tryingToStealth);
		}
		else if (m_StealthFXState != StealthState.idle && !flag)
		{
			SetStealthFX(StealthState.idle);
		}
	}

	private void SetStealthState(StealthState s)
	{
		// Sends the request through the input client with the entity's network ID and this
		// ability's ID, rather than setting the state directly.
		Manager.GetInputControl().m_Client.UpdateCloakState(m_AIEntity.m_UID.GetNID(), GetID(), s);
	}

	public void DoSetStealthState(StealthState s)
	{
		if (s == StealthState.idle)
		{
			m_SFX.Stop(false);
			m_StealthState = StealthState.idle;
			// Attack callbacks registered when trying to stealth stay in place through the
			// stealthed state and are removed here.
			m_AIEntity.UnRegisterEventCallback(AIEventNotification.FiredWeapon, AttackCallback);
			m_AIEntity.UnRegisterEventCallback(AIEventNotification.MeleeAttack, AttackCallback);
			// Removes the zero regen multiplier added on entering the stealthed state.
			m_Mods.RemoveModifier(ModifierType.EnergyRegenRateMultiplier, m_UID);
			UID component = m_Owner.GetComponent<UID>();
			component.m_IgnoreMe = false;
			component.m_IsCloaked = false;
			SetStealthFX(StealthState.idle);
			// STEALTH_OFF is sent only if the owner's UID is added to the world.
			if (component.IsAddedToWorld)
			{
				AIWorld.Get().AddMessage(Message.CreateMessageCause(EventMessageType.STEALTH_OFF, m_Owner.transform, m_Owner.transform, AIWorld.ms_StandardEnemyVisionRange));
			}
		}
		else if (s == StealthState.tryingToStealth)
		{
			m_SFX.Stop(false);
			m_SFX = SECTR_AudioSystem.Play(m_StealthTryingToStartLoop, m_Owner.transform, Vector3.zero, true);
			m_StealthState = StealthState.tryingToStealth;
			m_AIEntity.RegisterEventCallback(AIEventNotification.FiredWeapon, AttackCallback);
			m_AIEntity.RegisterEventCallback(AIEventNotification.MeleeAttack, AttackCallback);
			SetStealthFX(StealthState.tryingToStealth);
		}
		else if (s == StealthState.stealthed)
		{
			m_SFX.Stop(false);
			m_SFX = SECTR_AudioSystem.Play(m_StealthLoop, m_Owner.transform, Vector3.zero, true);
			SECTR_AudioSystem.Play(m_StealthActivate, m_Owner.transform, Vector3.zero, false);
			m_StealthState = StealthState.stealthed;
			// A regen multiplier of 0 stops energy regeneration while cloaked.
			m_Mods.AddModifier(ModifierType.EnergyRegenRateMultiplier, 0f, 0f, m_UID);
			UID component2 = m_Owner.GetComponent<UID>();
			// m_IgnoreMe and m_IsCloaked are set together here and cleared together in the idle
			// branch.
			component2.m_IgnoreMe = true;
			component2.m_IsCloaked = true;
			SetStealthFX(StealthState.stealthed);
			AIWorld.Get().AddMessage(Message.CreateMessageCause(EventMessageType.STEALTH_ON, m_Owner.transform, m_Owner.transform, AIWorld.ms_StandardEnemyVisionRange));
		}
	}

	private void StartStealth()
	{
		// Reactivating while already stealthed leaves the state as it is.
		if (m_StealthState != StealthState.stealthed)
		{
			SetStealthState(StealthState.tryingToStealth);
		}
	}

	private void SetStealthFX(StealthState s)
	{
		Wardrobe component = m_Owner.GetComponent<Wardrobe>();
		if (s != StealthState.idle)
		{
			// Any volume decal children are returned to the TrashMan pool before the material
			// swap.
			FX_VolumeDecalProperties[] componentsInChildren = m_AIEntity.GetComponentsInChildren<FX_VolumeDecalProperties>();
			foreach (FX_VolumeDecalProperties fX_VolumeDecalProperties in componentsInChildren)
			{
				TrashMan.despawn(fX_VolumeDecalProperties.gameObject);
			}
			// The attempt material is used while trying to stealth and the stealth material once
			// stealthed.
			component.ReplaceWithTempMaterial((s != StealthState.stealthed) ? m_StealthAttemptMaterial : m_StealthMaterial);
		}
		else
		{
			component.RevertMaterials();
		}
		m_StealthFXState = s;
	}

	private void StopStealth()
	{
		if (m_StealthState != StealthState.idle)
		{
			SetStealthState(StealthState.idle);
		}
		// A pending attack-triggered cancel is stopped so it can't advance the ability later.
		if (m_CancelCoroutine != null)
		{
			m_AIEntity.StopCoroutine(m_CancelCoroutine);
			m_CancelCoroutine = null;
		}
	}

	protected override void HandleButtonPressSuccessReady(bool uiButton)
	{
		// The UI flag holds only for the duration of the AdvanceAbility call.
		m_DoesntRequireAgentSelectedWhenUIInitiated = uiButton;
		AdvanceAbility(null, uiButton);
		m_DoesntRequireAgentSelectedWhenUIInitiated = false;
	}

	protected override void HandleButtonPressSuccessActive()
	{
		// A press while active ends the ability both over the network and locally.
		ActiveFinishedSendNet(m_Target);
		ActiveFinished(m_Target);
	}

	protected override bool GetDesiredEnabledValue()
	{
		// Stays enabled while active even if the base check says otherwise.
		return base.GetDesiredEnabledValue() || m_State == AbilityState.active;
	}

	public void AttackCallback(AIEntity _target, AIEventNotification _event)
	{
		if (_event == AIEventNotification.FiredWeapon || _event == AIEventNotification.MeleeAttack)
		{
			// Only one cancel coroutine runs at a time; further attacks during the delay are
			// ignored.
			if (IsActive() && m_CancelCoroutine == null)
			{
				m_CancelCoroutine = m_AIEntity.StartCoroutine(CancelStealthAfterDelay());
			}
		}
	}

	private IEnumerator CancelStealthAfterDelay()
	{
		yield return new WaitForSeconds(0.5f);
		// Rechecks activity, since the ability may have ended during the wait.
		if (IsActive())
		{
			AdvanceAbility(null, false);
		}
		m_CancelCoroutine = null;
	}

	protected override bool FinishOverNet()
	{
		return true;
	}

	public override void Remove()
	{
		base.Remove();
		// Forces the idle state so materials, flags and audio are reset on removal.
		DoSetStealthState(StealthState.idle);
	}
}
