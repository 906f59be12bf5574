/*
 * Ability whose activation interrupts the owner's basic interaction: after the base activation it
 * looks up a StateBasicInteraction on the owner's AI state stack and stops it if one is found,
 * otherwise it does nothing more.
 */
using UnityEngine;
using System;

public class AbilityEvacuateBuilding : Ability
{
	[Serializable]
	public class AbilityData : Ability.AbilityData
	{
		public AbilityData() {}
		public AbilityData(int uid) : base(uid) {}
		public override Ability Create(UID owner) {return new AbilityEvacuateBuilding(this, owner);}
	}

	public delegate void AttackCompleteDelegate (bool wasInterrupted);
	
//	Functions:
	
	public AbilityEvacuateBuilding (Ability.AbilityData _data, UID _owner) : base (_data, _owner)
	{
	}

	
	// Called when the ability has been activated and moved into the Active phase.
	protected override void ActiveStart ()
	{
		base.ActiveStart();
		
		StateBasicInteraction state = m_AIEntity.m_Stack.Find(typeof(StateBasicInteraction), false) as StateBasicInteraction;
		if (state != null) state.StopInteraction();
	}
}
