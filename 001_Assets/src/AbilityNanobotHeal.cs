/*
 * Implements a heal buff during which the AI entity ignores being shot, plays its interact
 * animation and has its weapon stowed. Activation runs Start, and finishing or cancelling runs
 * Stop. m_SuccessfullyStarted makes each of these a no-op when the buff is already in that state.
 * While healing, the server ends the buff on firing, death, knockback, stun or drawing a weapon,
 * and the energy cost reads as zero.
 */
using UnityEngine;

public class AbilityNanobotHeal : AbilityBuff
{
	[System.Serializable]
	public class AbilityData : AbilityBuff.AbilityData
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
			return new AbilityNanobotHeal(this, owner);
		}
	}

	/// <summary>
	/// True between Start and Stop. It guards against repeated setup or teardown and makes
	/// GetEnergyCost report zero.
	/// </summary>
	private bool m_SuccessfullyStarted;
	/// <summary>
	/// Remembers whether a weapon was out, so that Stop draws it again only in that case.
	/// </summary>
	private bool m_HadWeaponOut;

	public AbilityNanobotHeal(AbilityNanobotHeal.AbilityData _data, UID _owner) 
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
	
	private bool IsHealing()
	{
		return m_SuccessfullyStarted;
	}
	
	private void Start()
	{
		if (!m_SuccessfullyStarted)
		{
			m_SuccessfullyStarted = true;
			
			m_AIEntity.m_AIAbilities |= AIAbilities.IgnoreBeingShot;
		
			m_HadWeaponOut = m_AIEntity.HasWeaponOut();
			// Weapon changes are issued only on the server, but the flag is recorded on every
			// instance.
			if (m_HadWeaponOut && isServer)
			{
				m_AIEntity.PutWeaponAway( false );
			}

			m_AIEntity.SetAnimValue(AIEntity.m_APPDAInteract, true, false);
			
			// Each of these five events ends the heal through the callback, and Stop unregisters
			// the same set.
			m_AIEntity.RegisterEventCallback(AIEventNotification.FiredWeapon,   AIEntityEventCallbackDelegate);
			m_AIEntity.RegisterEventCallback(AIEventNotification.Killed,   AIEntityEventCallbackDelegate);
			m_AIEntity.RegisterEventCallback(AIEventNotification.KnockedBack,   AIEntityEventCallbackDelegate);
			m_AIEntity.RegisterEventCallback(AIEventNotification.Stunned,   AIEntityEventCallbackDelegate);
			m_AIEntity.RegisterEventCallback(AIEventNotification.GetWeaponOut,   AIEntityEventCallbackDelegate);
		}
		
	}
	
	
	public void StatePopped(State _state)
	{
		// Ends the buff with the current target, which in turn runs Stop.
		ActiveFinished(m_Target);
	}
	
	
	private void Stop()
	{
		if (m_SuccessfullyStarted)
		{
			m_SuccessfullyStarted = false;
			m_AIEntity.m_AIAbilities &= ~AIAbilities.IgnoreBeingShot;
		
			m_AIEntity.UnRegisterEventCallback(AIEventNotification.FiredWeapon,   AIEntityEventCallbackDelegate);
			m_AIEntity.UnRegisterEventCallback(AIEventNotification.Killed,   AIEntityEventCallbackDelegate);
			m_AIEntity.UnRegisterEventCallback(AIEventNotification.KnockedBack,   AIEntityEventCallbackDelegate);
			m_AIEntity.UnRegisterEventCallback(AIEventNotification.Stunned,   AIEntityEventCallbackDelegate);
			m_AIEntity.UnRegisterEventCallback(AIEventNotification.GetWeaponOut,   AIEntityEventCallbackDelegate);

			m_AIEntity.SetAnimValue(AIEntity.m_APPDAInteract, false, false);

			if (m_HadWeaponOut)
			{
				if (isServer)
				{
					m_AIEntity.GetWeaponOut(true);
				}
				m_HadWeaponOut = false;
			}
		}
	}
	
	void AIEntityEventCallbackDelegate(AIEntity _target, AIEventNotification _event)
	{
		if (_event == AIEventNotification.FiredWeapon || 
		    _event == AIEventNotification.Killed ||
		    _event == AIEventNotification.KnockedBack || 
		    _event == AIEventNotification.Stunned || 
		    _event == AIEventNotification.GetWeaponOut)
		{
			if ( isServer )
			{
				// On the server, sends the finish over the network and then finishes locally.
				// Non-server instances ignore the event here.
				ActiveFinishedSendNet(m_Target);
				ActiveFinished(m_Target);
			}
		}
	}
	
	public override bool CheckValidDelegate(UID _uid)
	{
		// Adds a check to the base rule that the candidate is not a FlyingSimpleDroneAI.
		return base.CheckValidDelegate(_uid) &&
			_uid.GetComponent<FlyingSimpleDroneAI>() == null;
	}
	
	protected override float GetEnergyCost()
	{
		// Returns zero while healing, so any cost read during an active heal is zero.
		if (IsHealing())
		{
			return 0;
		}
		else
		{
			return base.GetEnergyCost();
		}
	}
}
