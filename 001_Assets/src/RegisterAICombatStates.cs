using System.Collections.Generic;

/// <summary>
/// What the Corporate AIs are doing, for the music: whether any of them fights, searches for an
/// enemy it lost (alert) or looks into something suspicious (speculation). Get reads the register
/// afresh from the Corporate group of AIWorld. Combat lasts a while after the last shot, as
/// AIEntity.IsInCombat counts it.
/// </summary>
public class RegisterAICombatStates
{
	public class CorporateAI
	{
		AIEntity m_AIEntity;

		public CorporateAI(AIEntity _ai)
		{
			m_AIEntity = _ai;
		}

		public bool IsBoss
		{
			get { return m_AIEntity.IsSquadBoss(); }
		}

		public bool IsInCombatMode
		{
			get { return m_AIEntity.IsInCombat(); }
		}

		public bool IsInAlertMode
		{
			get { return m_AIEntity.m_Stack != null && m_AIEntity.m_Stack.Find<StateSearch>(true) != null; }
		}

		public bool IsInSpeculationMode
		{
			get
			{
				return m_AIEntity.m_Stack != null && (m_AIEntity.m_Stack.Find<StateInvestigateSuspect>(true) != null
					|| m_AIEntity.m_Stack.Find<StateInvestigateTarget>(true) != null);
			}
		}
	}

	static RegisterAICombatStates ms_Inst = new RegisterAICombatStates();

	public List<CorporateAI> m_CorporateAIRegister = new List<CorporateAI>();

	/// <summary>
	/// Throws while there is no AIWorld; the music then falls back to idle.
	/// </summary>
	public static RegisterAICombatStates Get()
	{
		ms_Inst.m_CorporateAIRegister.Clear();
		foreach (UID uid in AIWorld.Get().GetGroup(GroupID.Corporate))
		{
			AIEntity ai = uid != null ? uid.GetComponent<AIEntity>() : null;
			if (ai != null && !ai.m_Dead)
			{
				ms_Inst.m_CorporateAIRegister.Add(new CorporateAI(ai));
			}
		}
		return ms_Inst;
	}

	public bool IsAnyCorporateInCombatMode
	{
		get { return m_CorporateAIRegister.Exists(ai => ai.IsInCombatMode); }
	}

	public bool IsAnyCorporateInAlertMode
	{
		get { return m_CorporateAIRegister.Exists(ai => ai.IsInAlertMode); }
	}

	public bool IsAnyCorporateInSpeculationMode
	{
		get { return m_CorporateAIRegister.Exists(ai => ai.IsInSpeculationMode); }
	}
}
