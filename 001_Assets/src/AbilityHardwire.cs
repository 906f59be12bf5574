/*
 * Ability that targets interactable objects and hands the work to the owner's basic-interaction
 * state. Raycast hits are scanned in order for the first one whose BasicInteractable reports
 * itself interactable for the owner. Hovering or clicking advances the ability, and leaving the
 * target while prepped cancels it. On activation, a target carrying both Hardwireable and UID
 * components gets a basic interaction pushed with running movement and StartInteractCallback,
 * which plays the activation cue at the agent's position when one is set.
 */
using UnityEngine;
using System;

public class AbilityHardwire : Ability
{
	[Serializable]
	public class AbilityData : Ability.AbilityData
	{
		public AbilityData() {}
		public AbilityData(int uid) : base(uid) {}
		public override Ability Create(UID owner) {return new AbilityHardwire(this, owner);}
	}
	
	//	Functions:
	
	public AbilityHardwire (Ability.AbilityData _data, UID _owner) : base (_data, _owner)
	{
	}
	
	
	bool IsValidTarget(Transform target)
	{
		BasicInteractable hackTarget = target.GetComponent<BasicInteractable>();
		if (hackTarget != null && hackTarget.IsInteractable(m_AIEntity)) return true;
		return false;
	}
	
	// is the agent currently able to act? -> needs to be concious & alive
	bool IsAgentReady()
	{
		return (!m_Owner.m_Dead && m_Owner.m_Concious);
	}
	
	// inherited methods:
	protected override int FindValidTargetReady (RaycastHit[] hits)
	{
		for (int i = 0; i < hits.Length; ++i)
			if (IsValidTarget(GetTransform(hits[i]))) return i;
		
		// -1 signals that no hit is a valid target, which includes an empty hits array.
		return -1;
	}
	
	protected override int FindValidTargetPrepped (RaycastHit[] hits)
	{
		return FindValidTargetReady(hits);
	}
	
	protected override void ActiveStart ()
	{
		base.ActiveStart();
		HardwireTarget(m_Target);
	}
	
	public void StartInteractCallback()
	{
		if (m_CueActivate != null)
			SECTR_AudioSystem.Play (m_CueActivate, this.m_AIEntity.transform.position, false);
	}
	
	// call this when you would be ready to execute the ability.
	void HardwireTarget (Transform target)
	{
		Hardwireable wire = target.GetComponent<Hardwireable>();
		UID targetUID = target.GetComponent<UID>();
		// If either component is missing, no state is pushed and nothing happens for that target.
		if (wire != null && targetUID != null)
		{
			float timeMult = 1;
			if (m_Mods != null) timeMult *= m_Mods.GetModifier(ModifierType.HardwireTimeMultiplier);
			m_AIEntity.PushStateBasicInteract(target.GetComponent<BasicInteractable>(), true, false, MoveType.RUN, StartInteractCallback);
		}
	}
	
	// gets the hardwire level of this agent
	int GetHardwireLevel()
	{
		return m_AIEntity.GetHardwireLevel();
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
		if (clickCount > 0)
			AdvanceAbility(GetTransform(hit), false, false);
	}
}
