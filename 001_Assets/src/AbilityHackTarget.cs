using UnityEngine;
using System;

[Obsolete]
public class AbilityHackTarget : Ability
{
	[Serializable]
	public class AbilityData : Ability.AbilityData
	{
		/// <summary>
		/// With a proxy, the Hacker agent's level and readiness are used in place of the owner's.
		/// </summary>
		public bool m_ProxyHacker = false;	// if true, we will use the skills of the Hacker rather than those of the agent we are attached to.
		public AbilityData() {}
		public AbilityData(int uid) : base(uid) {}
		public override Ability Create(UID owner) {return new AbilityHackTarget(this, owner);}
	}

	bool m_ProxyHacker;						// local cache copy of AbilityData variable of same name.

	
	//	Functions:
	
	public AbilityHackTarget (Ability.AbilityData _data, UID _owner) : base (_data, _owner)
	{
		AbilityHackTarget.AbilityData ourData = (AbilityHackTarget.AbilityData)_data;
		m_ProxyHacker = ourData.m_ProxyHacker;
	}
	
	
	bool IsValidTarget(Transform target)
	{
		Hackable hackTarget = target.GetComponent<Hackable>();
		// A valid target is a Hackable that is not yet hacked, whose required level is at most the
		// hacker's level, while the hacker is alive and conscious.
		if (hackTarget != null && !hackTarget.IsHacked() && hackTarget.m_hackerLevelRequired <= GetHackerLevel() && IsHackerReady()) return true;
		return false;
	}
	
	// are we currently able to hack? -> Hacker needs to be concious & alive
	bool IsHackerReady()
	{
		AIEntity hacker = this.m_AIEntity;
		// Readiness is checked on the proxy Hacker, not on the agent that holds this ability.
		if (m_ProxyHacker) hacker = AgentAI.GetAgent(AgentAI.AgentClass.Hacker);
		return (!hacker.m_Dead && hacker.m_Concious);
	}
	
	// inherited methods:
	protected override int FindValidTargetReady (RaycastHit[] hits)
	{
		// Returns the first valid hit in array order, or -1.
		for (int i = 0; i < hits.Length; ++i)
			if (IsValidTarget(GetTransform(hits[i]))) return i;
		
		return -1;
	}
	
	protected override int FindValidTargetPrepped (RaycastHit[] hits)
	{
		return FindValidTargetReady(hits);
	}
	
	protected override void PreppedStart ()
	{
		base.PreppedStart ();
	}
	
	protected override void ActiveStart ()
	{
		base.ActiveStart();
		HackTarget(m_Target);
	}
	
	// call this when you would be ready to execute the ability.
	void HackTarget (Transform target)
	{
		Hackable hack = target.GetComponent<Hackable>();
		UID targetUID = target.GetComponent<UID>();
		if (hack != null && targetUID != null)
		{
			// Clears the entity's commands before pushing the hack state so other queued orders do
			// not run alongside it.
			m_AIEntity.ClearCommands(false);
			// Starts at 1 and is scaled by the HackTimeMultiplier modifier if modifiers exist. For
			// example, a multiplier of 0.5 gives 0.5.
			float timeMult = 1;
			if (m_Mods != null) timeMult *= m_Mods.GetModifier(ModifierType.HackTimeMultiplier);
			m_AIEntity.m_Stack.Push(new StateHackTarget(m_Owner.transform, hack, GetHackerLevel(), timeMult), null);
		}
	}
	
	// gets the hacking level of the appropriate hacker
	int GetHackerLevel()
	{
		// Must match the hacker used in IsHackerReady so that level and readiness come from the
		// same agent.
		if (m_ProxyHacker)
		{
			AgentAI hacker = AgentAI.GetAgent(AgentAI.AgentClass.Hacker);
			return hacker.GetHackerLevel();
		}
		else
			return m_AIEntity.GetHackerLevel();
	}
	
	protected override void HandleMouseOverReady (RaycastHit hit)
	{
		AdvanceAbility(GetTransform(hit), false, false);
	}
	
	protected override void HandleMouseOutPrepped (Transform target)
	{
		Cancel();
	}
	
	protected override void HandleMouseClickReady (RaycastHit hit, MouseButton mBtn, int clickCount)
	{
		// Only a click with at least one count advances. Moving off the target while Prepped
		// cancels.
		if (clickCount > 0)
			AdvanceAbility(GetTransform(hit), false, false);
	}
	
	public override void Cancel()
	{
		base.Cancel();
	}
}
