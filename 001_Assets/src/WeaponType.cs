/// <summary>
/// Kind of weapon. Values 0 to Max - 1 index the weapon data of the WeaponManager and the item
/// definitions, and are sent over the network and used as bits of weapon masks; the markers below
/// stand for no weapon.
/// </summary>
public enum WeaponType
{
	INVALID_WEAPON = -1,
	NONE = INVALID_WEAPON,
	None = INVALID_WEAPON,
	Max = 29
}
