using UnityEngine;
using System;
using System.Collections.Generic;

public class AbilityEquippedWeaponMods : Ability
{
	[Serializable]
	public class AbilityData : Ability.AbilityData
	{
		// the types of weapons that can activate the ability.
		public int m_WeaponTypesMask;
		
		// the modifiers we apply when they have the weapon.
		public ModifierData5L[] m_OutModifiers = new ModifierData5L[0];

		public AbilityData() {}
		public AbilityData(int uid) : base(uid) {}
		public override Ability Create(UID owner) {return new AbilityEquippedWeaponMods(this, owner);}
	}

	// the types of weapons that can activate the ability. Transient copy of AbilityData for faster access.
	int m_WeaponTypesMask;
	
	// the modifiers we apply when they have the weapon.
	public ModifierData5L[] m_OutModifiers = new ModifierData5L[0];
	
	
//	Functions:
	
	public AbilityEquippedWeaponMods (Ability.AbilityData _data, UID _owner) : base (_data, _owner)
	{
		// The cast throws if the data is not this ability's own AbilityData.
		AbilityEquippedWeaponMods.AbilityData ourData = (AbilityEquippedWeaponMods.AbilityData)_data;
		
		Weapons weapons = m_Owner.GetComponent<Weapons>();
		
		m_OutModifiers = ourData.m_OutModifiers;
		
		m_WeaponTypesMask = ourData.m_WeaponTypesMask;
		// Subscribes to both events because the same handler covers drawing and holstering. Remove
		// must unsubscribe both.
		m_AIEntity.m_Weapons.OnWeaponAway += WeaponChanged;
		m_AIEntity.m_Weapons.OnWeaponOut += WeaponChanged;
	}
	
	private void WeaponChanged()
	{
		WeaponChanged(m_AIEntity.m_Weapons.GetWeapon());
	}
	
	protected override bool ActiveLogic ()
	{
		bool ret = base.ActiveLogic();
		return ret;
	}

	bool IsInList(WeaponType w)
	{
		// Each weapon type is one bit of the mask. For example, type 3 is tested with 1 << 3 = 8.
		if (((1 << ((int)w)) & m_WeaponTypesMask) > 0)
		return true;
		return false;
	}
	
	void WeaponChanged(Weapon w)
	{
		// A null weapon means nothing is drawn, so the modifiers come off. A drawn weapon outside
		// the mask leaves the modifiers as they are.
		if (w == null)
			RemoveModifiers(m_OutModifiers);
		else if (IsInList(w.GetWeaponType()))
			AddModifiers(m_OutModifiers);
	}
	
	public override void Remove()
	{
		base.Remove ();
		// Modifiers come off before unsubscribing so nothing stays applied after removal.
		RemoveModifiers(m_OutModifiers);
		m_AIEntity.m_Weapons.OnWeaponAway -= WeaponChanged;
		m_AIEntity.m_Weapons.OnWeaponOut -= WeaponChanged;
	}
}
