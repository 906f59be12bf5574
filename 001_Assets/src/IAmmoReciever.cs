/// <summary>
/// Contract for objects that accept ammo, counted in packs with a default of one.
/// </summary>
public interface IAmmoReciever
{
	void AddAmmo (float ammoPacks = 1f);
}
