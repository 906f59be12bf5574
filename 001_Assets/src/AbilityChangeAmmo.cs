using UnityEngine;

/// <summary>
/// Ability that carries an ammo type and, when it goes active, loads the owner's weapon with it.
/// </summary>
public class AbilityChangeAmmo : Ability
{
	[System.Serializable]
	public class AbilityData : Ability.AbilityData
	{
		public WeaponAmmoType m_AmmoType;

		public AbilityData()
		{
		}

		public AbilityData(int uid)
			: base(uid)
		{
		}

		public override Ability Create(UID owner)
		{
			return new AbilityChangeAmmo(this, owner);
		}
	}

	public WeaponAmmoType m_AmmoType;

	public AbilityChangeAmmo(Ability.AbilityData _data, UID _owner)
		: base(_data, _owner)
	{
		AbilityData abilityData = (AbilityData)_data;
		m_AmmoType = abilityData.m_AmmoType;
	}

	protected override void ActiveStart()
	{
		base.ActiveStart();
		m_AIEntity.GetWeapon().SetAmmo(m_AmmoType);
	}
}
