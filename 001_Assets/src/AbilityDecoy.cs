/*
 * While active, the decoy roots its entity in place, readies a weapon and blends into the combat
 * pose. After a short delay it sets the combat animation and fills the shield. Start and Stop are
 * guarded by m_SuccessfullyStarted, so finishing and cancelling undo the setup only once.
 */
using UnityEngine;

public class AbilityDecoy : Ability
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
			return new AbilityDecoy(this, owner);
		}
	}

	/// <summary>
	/// Seconds left before the combat flag is set and the shield is refilled; 2 when a weapon must
	/// be drawn first, otherwise 0.1.
	/// </summary>
	private float m_DelayStart;

	private bool m_SuccessfullyStarted;

	public AbilityDecoy(AbilityData _data, UID _owner)
		: base(_data, _owner)
	{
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
			m_AIEntity.m_AIAbilities |= AIAbilities.CantMove;
			m_SuccessfullyStarted = true;
			m_AIEntity.RegisterEventCallback(AIEventNotification.KnockedBack, AIEntityEventCallbackDelegate);
			if (m_AIEntity.GetWeapon() == null)
			{
				m_AIEntity.GetWeaponOut();
				m_DelayStart = 2f;
			}
			else
			{
				m_DelayStart = 0.1f;
			}
			m_AIEntity.AddAnimBlend(AIEntity.m_APInCombat, 1f, 0.5f);
		}
	}

	protected override bool ActiveLogic()
	{
		bool result = base.ActiveLogic();
		if (m_DelayStart > 0f)
		{
			m_DelayStart -= Time.deltaTime;
			// Fires once, on the frame the countdown drops below zero; after that the outer check
			// skips the block.
			if (m_DelayStart < 0f)
			{
				m_AIEntity.SetAnimValue(AIEntity.m_APInCombat, true);
				m_AIEntity.GetComponent<Health>().SetShieldFull();
			}
		}
		return result;
	}

	public void StatePopped(State _state)
	{
		ActiveFinished(m_Target);
	}

	private void Stop()
	{
		if (m_SuccessfullyStarted)
		{
			m_SuccessfullyStarted = false;
			// Clears only the CantMove bit and leaves the other ability flags as they were.
			m_AIEntity.m_AIAbilities &= ~AIAbilities.CantMove;
			m_AIEntity.UnRegisterEventCallback(AIEventNotification.KnockedBack, AIEntityEventCallbackDelegate);
			m_AIEntity.AddAnimBlend(AIEntity.m_APInCombat, 0f, 0.5f);
		}
	}

	private void AIEntityEventCallbackDelegate(AIEntity _target, AIEventNotification _event)
	{
		if (_event == AIEventNotification.Stunned)
		{
			ActiveFinished(m_Target);
		}
	}
}
