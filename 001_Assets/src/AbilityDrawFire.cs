/*
 * Makes its owner a focus for enemy attention while the ability is active. Start broadcasts a
 * DRAW_FIRE message to the owner's enemy factions, sets the DrawFire entity flag and registers a
 * knockback callback. ActiveLogic then repeats the broadcast. Finishing, cancelling, StatePopped
 * or the callback all lead to Stop, which clears the flag, drops the callback and broadcasts
 * DRAW_FIRE_STOP.
 */
using UnityEngine;
using System;

public class AbilityDrawFire : Ability
{
	[Serializable]
	public class AbilityData : AbilityBuff.AbilityData
	{
		public AbilityData() {}
		public AbilityData(int uid) : base(uid) {}
		public override Ability Create(UID owner) {return new AbilityDrawFire(this, owner);}
	}
	
//local

	private float m_LocalTimer;
	/// <summary>
	/// Guards Start and Stop, so repeated activation or repeated finish and cancel calls neither
	/// register the callback twice nor send a second stop message.
	/// </summary>
	private bool m_SuccessfullyStarted;
	
//	Functions:
	
	public AbilityDrawFire (AbilityDrawFire.AbilityData _data, UID _owner) : base (_data, _owner)
	{
	}
	
	protected override void ActiveStart ()
	{
		base.ActiveStart();
		
		Start();
	}
	
	protected override void ActiveFinished (Transform _targetWas)
	{
		base.ActiveFinished (_targetWas);
		
		Stop();
	}
	
	public override void Cancel ()
	{
		base.Cancel();
		Stop();
	}

	void Start()
	{
		if (!m_SuccessfullyStarted)
		{
			m_SuccessfullyStarted = true;
			m_AIEntity.RegisterEventCallback(AIEventNotification.KnockedBack, AIEntityEventCallbackDelegate);
			AIWorld.Get().AddMessage(Message.CreateMessageCause(EventMessageType.DRAW_FIRE, m_Owner.transform, m_Owner.transform, AIWorld.ms_StandardEnemyVisionRange * 1.5F, AIWorld.ms_InfinityHearingRange*1000, FactionManager.Get().GetEnemiesMask(m_AIEntity.m_Group), false));
			m_Owner.GetComponent<AIEntity>().m_Flags |= EntityFlags.DrawFire;
			m_LocalTimer = 1.0F;
		}
	}

	protected override bool ActiveLogic ()
	{
		// Counts down by frame time and is reset to 1.0 once it drops below zero. The DRAW_FIRE
		// message, at the plain vision range rather than the 1.5 times range used in Start, is
		// therefore re-sent just over once a second.
		m_LocalTimer -= Time.deltaTime;
		
		if (m_LocalTimer < 0.0F)
		{
			m_LocalTimer = 1.0F;
			AIWorld.Get().AddMessage(Message.CreateMessageCause(EventMessageType.DRAW_FIRE, m_Owner.transform, m_Owner.transform, AIWorld.ms_StandardEnemyVisionRange, AIWorld.ms_InfinityHearingRange*1000, FactionManager.Get().GetEnemiesMask(m_AIEntity.m_Group), false));
		}
		
		bool ret = base.ActiveLogic();
		return ret;
	}

	public void StatePopped(State _state)
	{
		this.ActiveFinished(this.m_Target);
	}

	private void Stop ()
	{
		if (m_SuccessfullyStarted)
		{
			m_Owner.GetComponent<AIEntity>().m_Flags &= ~EntityFlags.DrawFire;
			m_SuccessfullyStarted = false;
			m_AIEntity.UnRegisterEventCallback(AIEventNotification.KnockedBack, AIEntityEventCallbackDelegate);
			AIWorld.Get().AddMessage(Message.CreateMessageCause(EventMessageType.DRAW_FIRE_STOP, m_Owner.transform, m_Owner.transform, AIWorld.ms_StandardEnemyVisionRange, AIWorld.ms_InfinityHearingRange*1000, 393228, true));
		}
	}
	
	void AIEntityEventCallbackDelegate(AIEntity _target, AIEventNotification _event)
	{
		if (_event == AIEventNotification.Stunned)
			ActiveFinished(this.m_Target);
	}
}
