/*
 * Deploys the owner's drones while active and recalls them on finish or cancel; pressing the
 * button again while active ends the ability. Cooldown values come from DroneOwner's respawn
 * timers instead of the base timer. Once the last drone dies, the ability shows that respawn
 * countdown until it reaches zero and then re-enables.
 */
using UnityEngine;

public class AbilityDeployDrones : Ability
{
	[System.Serializable]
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
			return new AbilityDeployDrones(this, owner);
		}
	}

	private DroneOwner m_DroneOwner;

	/// <summary>
	/// Set by the last-drone-dead event and cleared when the respawn timer runs out; it gates the
	/// drone-based cooldown display.
	/// </summary>
	private bool m_AllDronesAreDead;

	private bool m_SuccessfullyStarted;

	public AbilityDeployDrones(AbilityData _data, UID _owner)
		: base(_data, _owner)
	{
		m_DroneOwner = m_AIEntity.GetComponent<DroneOwner>();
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
			m_SuccessfullyStarted = true;
			m_DroneOwner.DeployDrones(true);
			m_AIEntity.RegisterEventCallback(AIEventNotification.LastDroneDead, DronesAllDead);
		}
	}

	protected override void HandleButtonPressSuccessActive()
	{
		ActiveFinishedSendNet(m_Target);
		ActiveFinished(m_Target);
	}

	protected override bool GetDesiredEnabledValue()
	{
		// Stays enabled while active so the button can still be pressed to recall the drones.
		return base.GetDesiredEnabledValue() || m_State == AbilityState.active;
	}

	public void DronesAllDead(AIEntity _target, AIEventNotification _event)
	{
		m_AIEntity.UnRegisterEventCallback(AIEventNotification.LastDroneDead, DronesAllDead);
		m_AllDronesAreDead = true;
	}

	private void Stop()
	{
		if (m_SuccessfullyStarted)
		{
			m_SuccessfullyStarted = false;
			m_DroneOwner.DeployDrones(false);
			m_AIEntity.UnRegisterEventCallback(AIEventNotification.LastDroneDead, DronesAllDead);
		}
	}

	public override float GetTimerAmount()
	{
		return GetCooldownTime();
	}

	public override float GetTimeRemainingPct()
	{
		if (m_DroneOwner != null && m_AllDronesAreDead)
		{
			// Shows respawn progress; for example, 3 seconds left of a 10-second respawn gives
			// 0.3.
			return Mathf.Clamp01(GetCooldownTimer() / GetCooldownTime());
		}
		return base.GetTimeRemainingPct();
	}

	protected override bool DoTimerLogic(bool finished)
	{
		if (m_DroneOwner != null && m_AllDronesAreDead)
		{
			if (GetCooldownTimer() <= 0f)
			{
				m_AllDronesAreDead = false;
				UpdateEnabled();
			}
			NotifyChanged();
		}
		// Always returns false; the drone respawn check above takes the place of the base timer
		// handling.
		return false;
	}

	protected override float GetCooldownTime()
	{
		if (m_DroneOwner != null)
		{
			return m_DroneOwner.RespawnTime;
		}
		return 1f;
	}

	protected override float GetCooldownTimer()
	{
		if (m_DroneOwner != null)
		{
			return m_DroneOwner.TimeToNextRespawn;
		}
		return 0f;
	}

	/// <summary>
	/// Same check as DoTimerLogic, so either path re-enables the ability once the respawn countdown
	/// ends.
	/// </summary>
	protected override void DoCooldownLogic()
	{
		if (m_DroneOwner != null && m_AllDronesAreDead)
		{
			if (GetCooldownTimer() <= 0f)
			{
				m_AllDronesAreDead = false;
				UpdateEnabled();
			}
			NotifyChanged();
		}
	}
}
