/// <summary>
/// Kind of damage a shot does. The value indexes the WeaponManager's damage multiplier tables and
/// the bits of damage masks, and is sent over the network as a number.
/// </summary>
public enum WeaponAmmoType
{
	standard,
	armorPierce,
	magnetic,
	laser,
	plasma,
	fire,
	melee,
	explosive,
	fatal
}
