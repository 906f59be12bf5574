/*
 * Runs a slow-time ability that lowers the global time scale through a TimeManager scaler while
 * active and sets audio pitch to the same factor. It also grants every agent speed, accuracy,
 * cooldown and damage modifiers. Start and Stop are guarded by m_TimerIsActive. Start applies the
 * boosts with a time of 0 and fires the start effect broadcasts. Stop removes the scaler, resets
 * pitch and reapplies the boosts with a time derived from the speed modifier. Energy drain and
 * timer length are both scaled by the energy drain multiplier modifier.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AbilitySlowTime : Ability
{
	[Serializable]
	public class AbilityData : Ability.AbilityData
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
			return new AbilitySlowTime(this, owner);
		}
	}

	private const bool m_ModifyTimeInMultiplayerGame = true;

	private bool m_TimerIsActive;

	private TimeManager.TimeScaler m_ActiveTimeScaler;

	private int m_BroadcastIDFx_TeamStimulantStage = -1;

	private int m_BroadcastIDFx_TeamStimulantStart = -1;

	public AbilitySlowTime(Ability.AbilityData _data, UID _owner)
		: base(_data, _owner)
	{
	}

	private bool ShouldModifyTime()
	{
		// m_ModifyTimeInMultiplayerGame is true, so this returns true whatever the player count.
		return Manager.GetNetworkManager().PlayerManager.AllPlayers.Count <= 1 || m_ModifyTimeInMultiplayerGame;
	}

	protected override bool ActiveLogic()
	{
		bool flag = base.ActiveLogic();
		float num = 1f;
		if (m_Mods != null)
		{
			num *= m_Mods.GetModifier(ModifierType.ASlowTime_TimeSpeedMultiplier);
		}
		// When the base logic reports true the scaler is removed; otherwise the time scale is set
		// from the modifier. Pitch is set to the modifier value in both cases.
		if (flag)
		{
			RestoreTimeScale();
		}
		else
		{
			SetNewTimeScale(num);
		}
		AudioManager.Get().m_WantPitch = num;
		return flag;
	}

	private void SetNewTimeScale(float newTimeScale)
	{
		if (ShouldModifyTime())
		{
			// A single scaler is created lazily and reused each frame, so repeated calls only
			// update its value.
			if (m_ActiveTimeScaler == null)
			{
				m_ActiveTimeScaler = TimeManager.AddTimeScaler(1f);
			}
			m_ActiveTimeScaler.TimeScale = newTimeScale;
		}
	}

	private void RestoreTimeScale()
	{
		if (m_ActiveTimeScaler != null)
		{
			TimeManager.RemoveTimeScaler(m_ActiveTimeScaler);
			// Clearing the field lets the next SetNewTimeScale create a fresh scaler.
			m_ActiveTimeScaler = null;
		}
	}

	public override float GetTimerAmount()
	{
		float num = 1f;
		if (m_Mods != null)
		{
			// The multiplier replaces 1 rather than compounding it; e.g. 0.5 halves the timer
			// amount.
			num = m_Mods.GetModifier(ModifierType.ASlowTime_EnergyDrainMultiplier);
		}
		return base.GetTimerAmount() * num;
	}

	private void Start()
	{
		if (!m_TimerIsActive)
		{
			m_TimerIsActive = true;
			ApplyBoosts(0f);
			// Broadcast IDs are looked up once and cached, with -1 meaning not yet resolved.
			if (m_BroadcastIDFx_TeamStimulantStage == -1)
			{
				m_BroadcastIDFx_TeamStimulantStage = ValueBroadcaster.GetIDIndex("_Fx_TeamStimulantStage");
			}
			ValueBroadcaster._Broadcast(m_BroadcastIDFx_TeamStimulantStage, 1);
			if (m_BroadcastIDFx_TeamStimulantStart == -1)
			{
				m_BroadcastIDFx_TeamStimulantStart = ValueBroadcaster.GetIDIndex("_Fx_TeamStimulantStart");
			}
			ValueBroadcaster._Broadcast(m_BroadcastIDFx_TeamStimulantStart, true);
		}
	}

	private void ApplyBoosts(float time)
	{
		List<AgentAI> agents = AgentAI.GetAgents();
		for (int i = 0; i < agents.Count; i++)
		{
			Modifiers modifiers = agents[i].m_Modifiers;
			// Each modifier is tagged with this ability's UID, and its value comes from the
			// matching ASlowTime modifier on this ability.
			modifiers.AddModifier(ModifierType.SpeedMultiplier, m_Mods.GetModifier(ModifierType.ASlowTime_SpeedMultiplier), time, m_UID);
			modifiers.AddModifier(ModifierType.AccuracyOffset, m_Mods.GetModifier(ModifierType.ASlowTime_AccuracyOffset), time, m_UID);
			modifiers.AddModifier(ModifierType.AbilityCooldownSpeedMultiplier, m_Mods.GetModifier(ModifierType.ASlowTime_AbilityCooldownMultiplier), time, m_UID);
			modifiers.AddModifier(ModifierType.DamageMultiplier, m_Mods.GetModifier(ModifierType.ASlowTime_DamageMultiplier), time, m_UID);
		}
	}

	private void Stop()
	{
		if (m_TimerIsActive)
		{
			m_TimerIsActive = false;
			RestoreTimeScale();
			AudioManager.Get().m_WantPitch = 1f;
			// The time passed to the boosts is 2 scaled by the speed multiplier modifier, e.g. 2 ×
			// 1.5 = 3.
			float value = 2f;
			if (m_Mods != null)
			{
				value *= m_Mods.GetModifier(ModifierType.ASlowTime_SpeedMultiplier);
			}
			ApplyBoosts(value);
			if (m_BroadcastIDFx_TeamStimulantStage == -1)
			{
				m_BroadcastIDFx_TeamStimulantStage = ValueBroadcaster.GetIDIndex("_Fx_TeamStimulantStage");
			}
			// Stage 1 is sent on start and stage 3 on stop.
			ValueBroadcaster._Broadcast(m_BroadcastIDFx_TeamStimulantStage, 3);
		}
	}

	public void ModifierTimeoutCallback(ModifierType _type)
	{
		// Re-evaluates the entity's speed when a modifier expires.
		m_AIEntity.UpdateSpeedAdjust();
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

	protected override bool DoEnergyDrainPerSec()
	{
		float num = 1f;
		if (m_Mods != null)
		{
			num = m_Mods.GetModifier(ModifierType.ASlowTime_EnergyDrainMultiplier);
		}
		// Drain per second is the base cost times the energy drain multiplier, the same factor
		// used in GetTimerAmount.
		return m_Energy.DrainEnergy(m_EnergyCostPerSecond * num);
	}

	public override void OnStartClientActive()
	{
		// On a client the ability is put straight into the active state.
		SetState(AbilityState.active);
	}
}
