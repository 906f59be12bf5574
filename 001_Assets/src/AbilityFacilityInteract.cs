/*
 * Ability that targets interactable facilities. In both the ready and prepped phases it picks the
 * first raycast hit whose Facility component reports itself interactable for the owner. Hovering
 * or clicking a hit while ready advances the ability, leaving the target while prepped cancels it,
 * and activation passes the chosen target to InteractWithFacility.
 */
using UnityEngine;
using System;

public class AbilityFacilityInteract : Ability
{
	[Serializable]
	public class AbilityData : Ability.AbilityData
	{
		public Facility.FacilityInteractionType m_InteractionType;

		public AbilityData() {}
		public AbilityData(int uid) : base(uid) {}
		public override Ability Create(UID owner) {return new AbilityFacilityInteract(this, owner);}
	}
	
	
	//	Functions:
	
	public AbilityFacilityInteract (Ability.AbilityData _data, UID _owner) : base (_data, _owner)
	{
	}
	
	
	bool IsValidTarget(Transform target)
	{
		Facility facTarget = target.GetComponent<Facility>();
		return (facTarget != null && facTarget.IsInteractable(m_AIEntity));
	}
	
	protected override int FindValidTargetReady (RaycastHit[] hits)
	{
		// Returns the index of the first valid hit, so hit order decides the pick; an empty array
		// or no match gives -1.
		for (int i = 0; i < hits.Length; ++i)
			if (IsValidTarget(GetTransform(hits[i]))) return i;
		
		return -1;
	}
	
	protected override int FindValidTargetPrepped (RaycastHit[] hits)
	{
		return FindValidTargetReady(hits);
	}
	
	
	protected override void ActiveStart ()
	{
		base.ActiveStart();
		InteractWithFacility(m_Target);
	}
	
	void InteractWithFacility (Transform target)
	{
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
