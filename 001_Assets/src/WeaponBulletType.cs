/// <summary>
/// Physical weapons fire bullets; beam weapons keep a beam on the target while firing.
/// </summary>
public enum WeaponBulletType
{
	Physical,
	Beam
}
